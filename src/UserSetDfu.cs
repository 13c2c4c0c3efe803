using System.Xml.Serialization;
using GUart;

namespace GoodixBle
{
    /// <summary>
    /// Serial port parameters, kept as the strings SeriaDataPro switches on. The defaults are the
    /// ones SetSeriaPara falls back to.
    /// </summary>
    public class UartPara
    {
        [XmlAttribute("PortName")]
        public string strPortName { get; set; }

        [XmlAttribute("BaudRate")]
        public string strBaudRate { get; set; }

        [XmlAttribute("DataBits")]
        public string strDataBits { get; set; }

        [XmlAttribute("StopBits")]
        public string strStopBits { get; set; }

        [XmlAttribute("Parity")]
        public string strParity { get; set; }

        [XmlAttribute("DtrEnable")]
        public bool bDtrEnable { get; set; }

        [XmlAttribute("RtsEnable")]
        public bool bRtsEnable { get; set; }

        public UartPara()
        {
            this.strPortName = "";
            this.strBaudRate = "115200";
            this.strDataBits = "8";
            this.strStopBits = "1";
            this.strParity = "None";
            this.bDtrEnable = true;
            this.bRtsEnable = true;
        }
    }

    /// <summary>
    /// DFU settings: the chip type, and the external flash that the flash-config frame sets up.
    /// </summary>
    public class UserSetDfu
    {
        [XmlAttribute("ChipType")]
        public byte ChipType { get; set; }

        /// <summary>
        /// Const.FLASH_TYPE_SPI or Const.FLASH_TYPE_QSPI.
        /// </summary>
        [XmlAttribute("FlashType")]
        public byte FlashType { get; set; }

        /// <summary>
        /// Const.QSPI_ID0 to QSPI_ID2: which QSPI block the flash hangs on.
        /// </summary>
        [XmlAttribute("QspiId")]
        public byte QspiId { get; set; }

        public UserSetDfu()
        {
            this.ChipType = 0;
            this.FlashType = Const.FLASH_TYPE_QSPI;
            this.QspiId = Const.QSPI_ID0;
        }
    }
}
