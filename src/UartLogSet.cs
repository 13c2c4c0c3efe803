using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace GUart
{
    /// <summary>
    /// Names for the board's log frames, read with XmlSerializer from the file in
    /// UserSetGLog.GLogXmlPath (see GLogSample.xml): the log types, the infos of each type, and the
    /// field layout of each type and info.
    /// </summary>
    [XmlRoot("UartLogSet")]
    public class UartLogSet
    {
        public LogAuto auto = new LogAuto();

        /// <summary>
        /// The config in the file, or null when it is missing or cannot be read.
        /// </summary>
        public static UartLogSet Load(string path)
        {
            try
            {
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    return (UartLogSet)new XmlSerializer(typeof(UartLogSet)).Deserialize(fs);
                }
            }
            catch (Exception ex)
            {
                DebugCheck.WriteErrLog("UartLogSet.Load", ex);
                return null;
            }
        }
    }

    public class LogAuto
    {
        public LogTypeSet logtype = new LogTypeSet();

        [XmlElement("logInfo")]
        public List<LogInfoSet> listLogInfo = new List<LogInfoSet>();

        [XmlElement("para")]
        public List<LogParaSet> listPara = new List<LogParaSet>();
    }

    /// <summary>
    /// A name and the value it stands for: a log type (0 to 63), an info (0 to 1023) or a field
    /// value.
    /// </summary>
    public class LogKeyValue
    {
        [XmlAttribute]
        public string key = "";

        [XmlAttribute]
        public uint value;
    }

    public class LogTypeSet
    {
        [XmlElement("item")]
        public List<LogKeyValue> listLogTypeItem = new List<LogKeyValue>();
    }

    /// <summary>
    /// The infos of the log type whose key is name.
    /// </summary>
    public class LogInfoSet
    {
        [XmlAttribute]
        public string name = "";

        [XmlElement("item")]
        public List<LogKeyValue> listLogInfoItem = new List<LogKeyValue>();
    }

    /// <summary>
    /// The data fields of the frames with this type and info key, in order.
    /// </summary>
    public class LogParaSet
    {
        [XmlAttribute]
        public string logtype = "";

        [XmlAttribute]
        public string loginfo = "";

        [XmlElement("field")]
        public List<LogFieldSet> listField = new List<LogFieldSet>();
    }

    /// <summary>
    /// A field of len bytes (1, 2 or 4, little-endian) shown after description, as a number or,
    /// when items are given, as the key of the matching value.
    /// </summary>
    public class LogFieldSet
    {
        [XmlAttribute]
        public byte len;

        [XmlAttribute]
        public string description = "";

        [XmlElement("item")]
        public List<LogKeyValue> listFieldItem = new List<LogKeyValue>();
    }
}
