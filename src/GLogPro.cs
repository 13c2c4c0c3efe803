/*
 * Defines the record for one log frame and a delegate type for appending colored text.
 * cUartLogProtocol holds a frame's header, type, info, length, raw bytes and checksum.
 */
using System;
using System.Drawing;


namespace GUart
{
    public class UartLogPro
    {

        public delegate void LogAppendDelegate(Color color, string text);
    }
    public class cUartLogProtocol
    {
        public UInt16 Header;
        public byte Type;
        public UInt16 Info;
        public byte DataLen;
        public byte[] DataArr;
        public byte CheckSum;
        public string msg;
        public cUartLogProtocol()
        {
            Header = 0xC7D8;
            Type = 0x00;
            Info = 0x0000;
            DataLen = 0x00;
            // 261 bytes fit the longest data frame: 255 payload bytes plus 6.
            DataArr = new byte[256 + 5];
            CheckSum = 0;
            msg = "";
        }
        /// <summary>
        /// Sums the first DataLen + 5 bytes and keeps the low 8 bits; a sum of 0x1F2 gives 0xF2.
        /// </summary>
        public void GetCheckSum()
        {
            int crc_value = 0;
            for (int i = 0; i < (DataLen + 5); i++)
            {
                crc_value += DataArr[i];
            }
            CheckSum = (byte)crc_value;
        }

    }

    class GlogTestData
    {
        public GlogTestData()
        {
        }

    }

}
