using System;
using System.Collections.Generic;
using System.Text;
using GUart;

namespace GoodixBle
{
    /// <summary>
    /// Conversions between the text the user types and the bytes on the port.
    /// </summary>
    public class StringPro
    {
        /// <summary>
        /// Hex text of the bytes, "44 47 01 " style, ending with CR LF.
        /// </summary>
        public static string GetArrayLog(byte[] arrData)
        {
            return GetArrayLog(arrData, true);
        }

        /// <summary>
        /// Hex text of the bytes; bNewLine adds CR LF at the end.
        /// </summary>
        public static string GetArrayLog(byte[] arrData, bool bNewLine)
        {
            StringBuilder str = new StringBuilder();
            foreach (byte b in arrData)
                str.Append(b.ToString("X2") + " ");
            if (bNewLine)
                str.Append("\r\n");
            return str.ToString();
        }

        /// <summary>
        /// "01 02 0A" or "01020A" to bytes: the text is cut at the separator, and each piece is read
        /// two hex digits at a time, an odd piece with a leading 0. Bad hex throws FormatException.
        /// </summary>
        public static byte[] HexStringToByte(string strHex, string strSeparator)
        {
            List<byte> listByte = new List<byte>();
            foreach (string strPart in strHex.Split(new string[] { strSeparator }, StringSplitOptions.RemoveEmptyEntries))
            {
                string strDigits = (strPart.Length % 2 == 1) ? "0" + strPart : strPart;
                for (int i = 0; i < strDigits.Length; i += 2)
                    listByte.Add(Convert.ToByte(strDigits.Substring(i, 2), 16));
            }
            return listByte.ToArray();
        }

        /// <summary>
        /// Text to bytes in the encoding the receive side uses: UTF-8 when bUtf8 is set, else GB2312.
        /// </summary>
        public static byte[] StringToByte(string strText)
        {
            if (Global.usersets.seriacfg.bUtf8)
                return Encoding.UTF8.GetBytes(strText);
            else
                return Encoding.GetEncoding("gb2312").GetBytes(strText);
        }
    }

    public class FilePro
    {
        /// <summary>
        /// The whole file, or null when it does not exist.
        /// </summary>
        public static byte[] BinFileRead(string path)
        {
            if (!System.IO.File.Exists(path))
                return null;
            return System.IO.File.ReadAllBytes(path);
        }

        /// <summary>
        /// Writes the data to fileName in folder, creating the folder first.
        /// </summary>
        public static void SaveDumpFile(byte[] data, string folder, string fileName)
        {
            if (!System.IO.Directory.Exists(folder))
                System.IO.Directory.CreateDirectory(folder);
            System.IO.File.WriteAllBytes(folder + "\\" + fileName, data);
        }
    }

    /// <summary>
    /// What a DFU call did: strRet holds the frames sent and received, strErrInfo the outcome.
    /// </summary>
    public class FunRetInfo
    {
        public string strErrInfo = "";
        public string strRet = "";
    }
}
