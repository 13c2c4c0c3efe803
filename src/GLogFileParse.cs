/*
 * Reads a whole binary log file and splits it into display entries: runs of bytes outside frames
 * become plain text entries, and frames that begin with the header pair and pass the byte-sum
 * check are decoded through GetDisInfo. ParseFile holds the file in AspenInBuffer, with
 * AspenInRxIdx counting the bytes not yet parsed. Each pass takes one text run or one frame from
 * the front, then BufMove shifts the rest down. ParseFile fills the shared Global.glog_packinfo
 * just before calling GetDisInfo, which reads the frame from there and names its type, info and
 * payload from Global.log_cfg_data. Results collect in GLogInfo, which every ParseFile call clears
 * and refills.
 */
using System;
using System.Collections.Generic;
using System.Text;
using GoodixBle;
namespace GUart
{
    public class GLogFileParse
    {
        /// <summary>
        /// ParseFile returns this same list instance each time, so a caller that keeps it sees it
        /// cleared and refilled by the next parse.
        /// </summary>
        public List<cDisplayInfo> GLogInfo;
        /// <summary>
        /// Number of bytes at the front of AspenInBuffer still waiting to be parsed; it shrinks as
        /// each text run or frame is cut off.
        /// </summary>
        private int AspenInRxIdx;
        /// <summary>
        /// Holds the file as read. Parsed bytes are zeroed, and the unparsed rest is shifted to
        /// index 0.
        /// </summary>
        private byte[] AspenInBuffer;
        public GLogFileParse()
        {
            GLogInfo = new List<cDisplayInfo>();
            AspenInBuffer = null;
            AspenInRxIdx = 0;
        }
        /// <summary>
        /// Moves len bytes starting at offset down to index 0 and zeroes each source byte after
        /// reading it. Copying upward from index 0 keeps an overlapping move correct, because no
        /// source byte is overwritten before it is read. Example: [a,b,c,d,e] with offset 2 and len
        /// 3 becomes [c,d,e,0,0].
        /// </summary>
        public void BufMove(byte[] pData, int offset, int len)
        {
            try
            {
                if (offset == 0)
                {
                    return;
                }
                // A len reaching past the array end is cut to the bytes that remain after offset.
                if (len> (pData.Length- offset))
                {
                    len = pData.Length - offset;
                }
                for (int i = 0; i < len; i++)
                {
                    pData[i] = pData[offset + i];
                    pData[offset + i] = 0;
                }
            }
            catch (Exception ex)
            {
                // An exception, such as one from a null array, is logged and swallowed, so the
                // caller carries on.
                DebugCheck.WriteErrLog("GLogFileParse BufMove", ex);
            }
        }
        /// <summary>
        /// Builds one bracketed line from a decoded frame (type, info, fields, raw bytes), passes
        /// it to Global.GlogPro.UpdateLogInfo and returns it. The type value gives a type name, the
        /// type name selects which info list is searched, and type and info names together select a
        /// field layout. Any exception is logged and gives null, which ParseFile skips.
        /// </summary>
        public cDisplayInfo GetDisInfo(cUartLogProtocol p_pkg_info)
        {
            try
            {
                //串口協議為類似 [Type :0x超时关断][Info :0x5642][下次首包前等待时间调整=20530][raw data :c8da02525642423750]
                //BLE 协议为 类似[Type :0x超时关断(0x03)][Info :0x5629(0x5629)][下次首包前等待时间调整(0x5124)=40980][定制章节,在OTA升级成功后,可否擦除定制章(0x26)=38][raw data: cb0703295629245124015126a51f1f5bda]
                //生成字符串数据格式                 
                string str_Type = "";
                string str_Info = "";
                string str_Field = "";
                string str_rawdata = "";

                int i = 0;
                int j = 0;
                int k = 0;
                string strTypeDescription = "";
                string strInfoDescription = "";               

                /*info*/
                str_Type = "[Type :0x" + p_pkg_info.Type.ToString("X2") + "]";
                // Falls back to the hex type when no configured type matches; strTypeDescription
                // then stays empty and no info or field lookup can match by name.
                for (i = 0; i < Global.log_cfg_data.auto.logtype.listLogTypeItem.Count; i++)
                {
                    if (p_pkg_info.Type == Global.log_cfg_data.auto.logtype.listLogTypeItem[i].value)
                    {
                        str_Type = "[" + Global.log_cfg_data.auto.logtype.listLogTypeItem[i].key + "]";
                        strTypeDescription = Global.log_cfg_data.auto.logtype.listLogTypeItem[i].key;
                        break;
                    }
                }
                // Info holds 10 bits. "X2" gives two or three hex digits and PadLeft makes four,
                // e.g. 0x5 gives "0005" and 0x3FF gives "03FF".
                str_Info = "[Info :0x" + p_pkg_info.Info.ToString("X2").PadLeft(4, '0') + "]";
                // Only info lists named after the type are searched. The break leaves only the
                // inner loop, so a later list with the same name and a matching value replaces the
                // earlier match.
                for (i = 0; i < Global.log_cfg_data.auto.listLogInfo.Count; i++)
                {
                    if (Global.log_cfg_data.auto.listLogInfo[i].name == strTypeDescription)
                    {
                        for (j = 0; j < Global.log_cfg_data.auto.listLogInfo[i].listLogInfoItem.Count; j++)
                        {
                            if (p_pkg_info.Info == Global.log_cfg_data.auto.listLogInfo[i].listLogInfoItem[j].value)
                            {
                                str_Info = "[" + Global.log_cfg_data.auto.listLogInfo[i].listLogInfoItem[j].key + "]";
                                strInfoDescription = Global.log_cfg_data.auto.listLogInfo[i].listLogInfoItem[j].key;
                                break;
                            }
                        }
                    }
                }
                /*filed*/
                if (p_pkg_info.DataLen != 0)
                {
                    str_Field = "";
                    string str_Field_Detail = "";
                    for (i = 0; i < Global.log_cfg_data.auto.listPara.Count; i++)
                    {
                        // The payload starts at index 5 of DataArr, after two header bytes, two
                        // type/info bytes and the length byte.
                        byte iArrIdx = 5;/*Start*/
                        // If several configured entries match the same type and info, the last one
                        // that matches wins, since str_Field is overwritten each time.
                        if ((strTypeDescription == Global.log_cfg_data.auto.listPara[i].logtype) && (strInfoDescription == Global.log_cfg_data.auto.listPara[i].loginfo))
                        {
                            /*check data leg */
                            byte txtLen = 0;
                            // A layout is used only when its field widths add up to DataLen;
                            // otherwise an error marker replaces the fields. Example: widths 1, 2
                            // and 4 need DataLen 7.
                            for (k = 0; k < Global.log_cfg_data.auto.listPara[i].listField.Count; k++)
                            {
                                txtLen += Global.log_cfg_data.auto.listPara[i].listField[k].len;
                            }
                            if (txtLen == p_pkg_info.DataLen)
                            {
                                str_Field = "[";
                                for (j = 0; j < Global.log_cfg_data.auto.listPara[i].listField.Count; j++)
                                {
                                    str_Field_Detail = "";
                                    // Only widths 1, 2 and 4 are decoded; any other width prints
                                    // nothing and iArrIdx steps over it.
                                    if (Global.log_cfg_data.auto.listPara[i].listField[j].len == 1)/*1Byte*/
                                    {
                                        // A plain one-byte field prints its description, then the
                                        // decimal value and the hex value, e.g. 0x26 gives "38(
                                        // 0x26)".
                                        byte byTxt = p_pkg_info.DataArr[iArrIdx];
                                        if (Global.log_cfg_data.auto.listPara[i].listField[j].listFieldItem.Count == 0)
                                        {
                                            str_Field_Detail = Global.log_cfg_data.auto.listPara[i].listField[j].description + byTxt.ToString() + "( 0x" + byTxt.ToString("X2") + ")";
                                        }
                                        else
                                        {
                                            // When a field has named values and none match, the
                                            // field prints nothing.
                                            for (k = 0; k < Global.log_cfg_data.auto.listPara[i].listField[j].listFieldItem.Count; k++)
                                            {
                                                if (Global.log_cfg_data.auto.listPara[i].listField[j].listFieldItem[k].value == byTxt)
                                                {
                                                    str_Field_Detail = Global.log_cfg_data.auto.listPara[i].listField[j].description + Global.log_cfg_data.auto.listPara[i].listField[j].listFieldItem[k].key + ";";
                                                    break;
                                                }
                                            }
                                        }
                                        iArrIdx += 1;
                                    }
                                    else if (Global.log_cfg_data.auto.listPara[i].listField[j].len == 2)/*2Byte*/
                                    {
                                        // Two-byte fields are little-endian: bytes 0x34 0x12 give
                                        // 0x1234, printed "4660( 0x1234)". The decimal is padded
                                        // to four digits, so 5 prints "0005( 0x05)".
                                        int byTxt_h8 = p_pkg_info.DataArr[iArrIdx + 1];
                                        int byTxt_l8 = p_pkg_info.DataArr[iArrIdx + 0];
                                        ushort iTxt = (ushort)(byTxt_h8 << 8 | byTxt_l8);

                                        if (Global.log_cfg_data.auto.listPara[i].listField[j].listFieldItem.Count == 0)
                                        {
                                            str_Field_Detail = Global.log_cfg_data.auto.listPara[i].listField[j].description + iTxt.ToString().PadLeft(4, '0') + "( 0x" + iTxt.ToString("X2") + ")";
                                        }
                                        else
                                        {
                                            for (k = 0; k < Global.log_cfg_data.auto.listPara[i].listField[j].listFieldItem.Count; k++)
                                            {
                                                if (Global.log_cfg_data.auto.listPara[i].listField[j].listFieldItem[k].value == iTxt)
                                                {
                                                    str_Field_Detail = Global.log_cfg_data.auto.listPara[i].listField[j].description + Global.log_cfg_data.auto.listPara[i].listField[j].listFieldItem[k].key + ";";
                                                    break;
                                                }
                                            }
                                        }
                                        iArrIdx += 2;
                                    }
                                    else if (Global.log_cfg_data.auto.listPara[i].listField[j].len == 4)/*4Byte*/
                                    {
                                        // Four-byte fields also put the lowest byte first, and the
                                        // decimal is padded to eight digits: bytes 01 00 00 00
                                        // print "00000001( 0x01)".
                                        uint iTxt = ((uint)p_pkg_info.DataArr[iArrIdx + 0] | (uint)p_pkg_info.DataArr[iArrIdx + 1] << 8 | (uint)p_pkg_info.DataArr[iArrIdx + 2] << 16 | (uint)p_pkg_info.DataArr[iArrIdx + 3] << 24);


                                        if (Global.log_cfg_data.auto.listPara[i].listField[j].listFieldItem.Count == 0)
                                        {
                                            str_Field_Detail = Global.log_cfg_data.auto.listPara[i].listField[j].description + iTxt.ToString().PadLeft(8, '0') + "( 0x" + iTxt.ToString("X2") + ")";
                                        }
                                        else
                                        {
                                            for (k = 0; k < Global.log_cfg_data.auto.listPara[i].listField[j].listFieldItem.Count; k++)
                                            {
                                                if (Global.log_cfg_data.auto.listPara[i].listField[j].listFieldItem[k].value == iTxt)
                                                {
                                                    str_Field_Detail = Global.log_cfg_data.auto.listPara[i].listField[j].description + Global.log_cfg_data.auto.listPara[i].listField[j].listFieldItem[k].key + ";";
                                                    break;
                                                }
                                            }
                                        }
                                        iArrIdx += 4;
                                    }
                                    else
                                    {
                                        // Stepping over the configured width keeps the fields that
                                        // follow aligned with the payload.
                                        iArrIdx += Global.log_cfg_data.auto.listPara[i].listField[j].len;
                                    }
                                    // Details are joined with no separator; only named values add
                                    // a trailing ";".
                                    str_Field += str_Field_Detail;
                                }
                                str_Field += "]";
                            }
                            else
                            {
                                str_Field = "[Field Para Error !]";
                            }
                        }
                    }
                }
                else
                {
                    str_Field = "";
                }
                /*rawdata*/
                str_rawdata = "[raw data: ";
                // lenofAll is the whole frame length: 5 without a length byte, DataLen plus 6 with
                // one. The loop stops one byte short, so the trailing checksum is never printed.
                // Example: DataLen 3 gives lenofAll 9 and prints bytes 0 to 7.
                int lenofAll = 0;
                if (p_pkg_info.DataLen == 0)
                {
                    lenofAll = 5;
                }
                else
                {
                    lenofAll = p_pkg_info.DataLen + 5 + 1;
                }
                for (i = 0; i < (lenofAll - 1); i++)
                {
                    str_rawdata += p_pkg_info.DataArr[i].ToString("X2");
                }
                str_rawdata += "]";
                /*show glog*/
                string info = str_Type + str_Info + str_Field + str_rawdata + "\n";
                // LogTypeColorList is indexed by the raw type, so it needs an entry for every
                // 6-bit type value (0 to 63).
                cDisplayInfo chk = new cDisplayInfo(Global.GlogPro.LogTypeColorList[p_pkg_info.Type], info);
                // The entry goes to Global.GlogPro here as well as being returned for ParseFile to
                // store.
                Global.GlogPro.UpdateLogInfo(true, chk);

                Console.WriteLine(DateTime.Now.ToString("HH:mm:ss fff") + " Log: " + info);
                return chk;
            }
            catch (Exception ex)
            {
                DebugCheck.WriteErrLog("glog_dispatch_package", ex);
                return null;
            }
        }
        /// <summary>
        /// Reads the whole file, then on each pass takes either the text before the next header or
        /// one frame from the front of the buffer. Parsing stops when the buffer is used up, when
        /// too few bytes follow a header, or when a data frame runs past the end. Returns GLogInfo,
        /// which is empty when the file is missing or holds no header.
        /// </summary>
        public List<cDisplayInfo> ParseFile(string strFilePath)
        {
            GLogInfo.Clear();
            AspenInBuffer = FilePro.BinFileRead(strFilePath);
            // A missing file gives null and nothing to parse.
            AspenInRxIdx = AspenInBuffer == null ? 0 : AspenInBuffer.Length;
            int i = 0;
            int c_header_num = 0;

            cDisplayInfo chk = null;
            if (AspenInBuffer != null)
            {
                // The pre-scan checks only positions with at least GLOG_REVPKG_MINLEN bytes after
                // them, so a header in the last few bytes does not count. A file with no counted
                // header gives an empty list, and none of its bytes are shown as text.
                for (i = 0; i <= (AspenInBuffer.Length - Const.GLOG_REVPKG_MINLEN); i++)
                {
                    // A header is GLOG_HEADER_FIRST followed by either GLOG_HEADER_SECOND or 0xD9.
                    if ((AspenInBuffer[i] == Const.GLOG_HEADER_FIRST) && ((AspenInBuffer[i + 1] == Const.GLOG_HEADER_SECOND) || (AspenInBuffer[i + 1] == 0xD9)))
                    {
                        c_header_num++;
                        break;
                    }
                }
                if (c_header_num == 0)/*not-find c7d8*/
                {
                    return GLogInfo;
                }
            }


            byte error_check = 0;
            string lo_str = "";
            // Unlike the live parser, no more data will come, so a short tail of text is shown too.
            while (AspenInRxIdx > 0)
            {
                // The search stops at AspenInRxIdx - 2 so that i + 1 stays in range. When no
                // header is found, i ends at AspenInRxIdx - 1.
                for (i = 0; i < (AspenInRxIdx - 1); i++)
                {
                    if ((AspenInBuffer[i] == Const.GLOG_HEADER_FIRST) && ((AspenInBuffer[i + 1] == Const.GLOG_HEADER_SECOND) || (AspenInBuffer[i + 1] == 0xD9)))
                    {
                        break;
                    }
                }
                // Bytes before a header, or the whole buffer when no header is found, become one
                // text entry.
                if (i != 0)/*no ack is log*/
                {
                    byte[] arr;
                    // With no header found, a last byte equal to GLOG_HEADER_FIRST is held back
                    // and the rest is text. Otherwise i moves up to AspenInRxIdx so that all bytes
                    // are taken. Example: 10 bytes ending in that byte give 9 bytes of text and 1
                    // kept.
                    if (i == (AspenInRxIdx - 1))/*x....c7*/
                    {
                        if (AspenInBuffer[AspenInRxIdx - 1] == Const.GLOG_HEADER_FIRST)
                        {
                            arr = new byte[AspenInRxIdx - 1];
                        }
                        else
                        {
                            arr = new byte[AspenInRxIdx];
                            i = i + 1;/*uart tx*/
                        }
                    }
                    else
                    {
                        arr = new byte[i];
                    }
                    // The copied bytes are zeroed in place, and the cut step below removes them
                    // from the front.
                    for (int j = 0; j < arr.Length; j++)
                    {
                        arr[j] = AspenInBuffer[j];
                        AspenInBuffer[j] = 0;
                    }
                    //print rx not c7d8 data                    
                    string s = "";
                    {
                        // Hex mode prints each byte as two hex digits and a space, with a CRLF at
                        // the end. Otherwise the bytes are decoded as UTF-8 or GB2312, as the
                        // serial setting selects.
                        if (Global.usersets.glogcfg.bGLogUserHex == true)
                        {
                            for (int k = 0; k < arr.Length; k++)
                            {
                                s += arr[k].ToString("X2");
                                s += " ";
                            }
                            s += "\r\n";
                        }
                        else
                        {
                            if (Global.usersets.seriacfg.bUtf8)
                                s += Encoding.UTF8.GetString(arr);
                            else
                                s += Encoding.GetEncoding("gb2312").GetString(arr);
                        }
                    }

                    // Color slot 64 lies just past the 64 values a 6-bit type can take, so text
                    // entries use their own slot instead of a frame type's.
                    cDisplayInfo info = new cDisplayInfo(Global.GlogPro.LogTypeColorList[64], s);
                    GLogInfo.Add(info);

                    Console.WriteLine(DateTime.Now.ToString("HH:mm:ss fff") + " User log: " + s);
                }
                else
                {
                    // A header with fewer than GLOG_REVPKG_MINLEN bytes from it to the end stops
                    // the parse, and those bytes are not shown.
                    if ((AspenInRxIdx - i) < Const.GLOG_REVPKG_MINLEN)
                    {
                        break;
                    }
                    // The header is big-endian in bytes 0 and 1. Bytes 2 and 3 form a word whose
                    // top 6 bits are the type and whose low 10 bits are the info. Example: 0x0C
                    // 0x05 gives 0x0C05, so the type is 3 and the info is 0x005.
                    ushort frameHeader = (ushort)((AspenInBuffer[i + 0] << 8) | AspenInBuffer[i + 1]);
                    int typeInfo = (AspenInBuffer[i + 2] << 8) | AspenInBuffer[i + 3];
                    byte dataType = (byte)(typeInfo >> 10);
                    ushort dataInfo = (ushort)(typeInfo & 0x03FF);
                    byte dataCheckSum = 0;
                    int dataLen = 0;
                    int fullLen = 0;
                    byte checkSum = 0;
                    // A frame with header GLOG_HEADER_DATA has a length byte at offset 4, then
                    // DataLen payload bytes, then the checksum: 6 + DataLen bytes in all. Any
                    // other header means a 5-byte frame with its checksum at offset 4.
                    if (frameHeader == Const.GLOG_HEADER_DATA)
                    {
                        dataLen = AspenInBuffer[i + 4];
                        // A data frame that runs past the buffer end leaves the while loop here,
                        // before the cut step.
                        if (i + dataLen + 5 + 1 > AspenInRxIdx)
                        {
                            error_check = 1;
                            break;
                        }
                        checkSum = AspenInBuffer[i + dataLen + 5];
                        fullLen = dataLen + 5 + 1;
                        // The checksum byte is included in the sum, so a frame is valid when all
                        // its bytes add to 0 modulo 256. Example: bytes summing to 0x1F2 before
                        // the checksum need checksum 0x0E.
                        for (int j = 0; j < fullLen; j++)
                        {
                            dataCheckSum += AspenInBuffer[i + j];
                        }
                    }
                    else
                    {
                        dataLen = 0;
                        checkSum = AspenInBuffer[i + 5 - 1];
                        fullLen = 5;
                        for (int j = 0; j < fullLen; j++)
                        {
                            dataCheckSum += AspenInBuffer[i + j];
                        }
                    }
                    if (dataCheckSum == 0x00)
                    {
                        // The frame is copied into the shared Global.glog_packinfo, which
                        // GetDisInfo reads. Its 261-byte DataArr fits the longest data frame, 255
                        // + 6 bytes.
                        error_check = 2;
                        Global.glog_packinfo.Header = frameHeader;
                        Global.glog_packinfo.Type = dataType;
                        Global.glog_packinfo.Info = dataInfo;
                        Global.glog_packinfo.DataLen = (byte)dataLen;
                        for (int j = 0; j < fullLen; j++)
                        {
                            Global.glog_packinfo.DataArr[j] = AspenInBuffer[i + j];
                            AspenInBuffer[i + j] = 0;
                        }
                        Global.glog_packinfo.CheckSum = checkSum;

                        //print log raw data
                        lo_str = "";
                        {
                            for (int j = 0; j < fullLen; j++)
                            {
                                lo_str += Global.glog_packinfo.DataArr[j].ToString("X2");
                                lo_str += " ";
                            }
                            lo_str += "\r\n";
                            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss fff") + " CheckSumOK: " + lo_str);
                        }
                        Global.glog_packinfo.msg = lo_str;
                        chk = GetDisInfo(Global.glog_packinfo);
                        if (chk != null)
                            GLogInfo.Add(chk);
                        // i is 0 at this point, so after this step it equals the frame length, and
                        // the cut step removes exactly the frame.
                        if (frameHeader == Const.GLOG_HEADER_DATA)
                        {
                            i += (5 + dataLen + 1);
                        }
                        else
                        {
                            i += (5 + dataLen);
                        }
                    }
                    else
                    {
                        // On a checksum failure only the two header bytes are dropped, so the
                        // search can pick up a header that lies inside the rejected bytes.
                        error_check = 3;
                        i += 2;
                    }
                }
                {/*cut data*/
                    // Moves the unparsed rest to the front and lowers AspenInRxIdx by i, so the
                    // loop ends once every byte has been taken.
                    BufMove(AspenInBuffer,i, (AspenInRxIdx - i));
                    AspenInRxIdx = AspenInRxIdx - i;
                    if (error_check == 1)
                    {
                        break;
                    }
                }            
            }
            return GLogInfo;
        }
    }
}
