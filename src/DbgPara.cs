/*
 * Holds three byte settings, each written as an XML attribute of the same name when serialized
 * with XmlSerializer, and all zero after construction.
 */
using System.Windows.Forms;
using System.Xml.Serialization;

namespace GUart
{
    public class DbgPara
    {
        [XmlAttribute("DataStreamFlag")]
        public byte DataStreamFlag { get; set; }
        [XmlAttribute("SeriaDataDest")]
        public byte SeriaDataDest { get; set; }
        [XmlAttribute("HidDataDest")]
        public byte HidDataDest { get; set; }

        public DbgPara()
        {
            DataStreamFlag = 0;
            HidDataDest = 0;
            SeriaDataDest = 0;
        }
    }
}
