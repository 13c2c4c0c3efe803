/*
 * Parses the log stream from the serial port as it arrives. Each GLogRcvPackage call appends new
 * bytes to a 30 KB buffer, then keeps taking either the text before the next header or one
 * complete frame from the front, shifting the rest down with BufMove. Bytes too few to judge stay
 * buffered for the next call. A valid frame is copied into the shared Global.glog_packinfo and
 * passed to glog_dispatch_package, which names its parts from Global.log_cfg_data and forwards the
 * line to Global.GlogPro and Global.logStream. ClearRev discards whatever is buffered.
 */
using System;
using System.Text;
using System.Windows.Forms;

namespace GUart
{
    public class GLogParse
    {
        private Object lockobj;
        /// <summary>
        /// Count of buffered bytes not yet parsed, starting at index 0. GetDataFromSerial writes
        /// new bytes from this position on.
        /// </summary>
        private int AspenInRxIdx;
        private byte[] AspenInBuffer;
        
        public GLogParse()
        {
            AspenInRxIdx = 0;
            // Bytes wait here across calls until a complete frame or a text run can be cut from
            // the front.
            AspenInBuffer = new byte[30 * 1024];/*增大接收buf*/
            lockobj = new Object();
        }
        /// <summary>
        /// Moves len bytes from offset down to index 0, zeroing each source byte once it has been
        /// read; the ascending order keeps overlapping moves correct. An offset of 0 returns at
        /// once, and len is limited to the bytes that follow offset. Example: offset 1 and len 2 on
        /// [x,y,z] gives [y,z,0].
        /// </summary>
        public void BufMove(byte[] pData, int offset, int len)
        {
            try
            {
                if (offset == 0)
                {
                    return;
                }
                if (len > (pData.Length - offset))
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
                DebugCheck.WriteErrLog("BufMove", ex);
            }
        }
        /// <summary>
        /// Builds the bracketed line for one frame, sets its visibility from the user's choice for
        /// that type, and hands it on. The type value gives a type name, the type name picks an
        /// info list, and both names pick a field layout. Errors are logged and the frame's line is
        /// dropped.
        /// </summary>
        public void glog_dispatch_package(cUartLogProtocol p_pkg_info)
        {
            try
            {
                //串口協議為類似 [Type :0x超时关断][Info :0x5642][下次首包前等待时间调整=20530][raw data :c8da02525642423750]
                //BLE 协议为 类似[Type :0x超时关断(0x03)][Info :0x5629(0x5629)][下次首包前等待时间调整(0x5124)=40980][定制章节,在OTA升级成功后,可否擦除定制章(0x26)=38][raw data: cb0703295629245124015126a51f1f5bda]
                //生成字符串数据格式 格式个交叉类似[Type :0x超时关断(0x03)][Info :0x5629(0x5629)][下次首包前等待时间调整(0x5124)=40980][定制章节,在OTA升级成功后,可否擦除定制章(0x26)=38][raw data: cb0703295629245124015126a51f1f5bda]
                string str_Type = "";
                string str_Info = "";
                string str_Field = "";
                string str_rawdata = "";

                int i = 0;
                int j = 0;
                int k = 0;
                string strTypeTitle = "";/*tab*/
                string strInfoDescription = "";/*tab*/

                /*info*/
                str_Type = "[Type :0x" + p_pkg_info.Type.ToString("X2") + "]";
                for (i = 0; i < Global.log_cfg_data.auto.logtype.listLogTypeItem.Count; i++)
                {
                    if (p_pkg_info.Type == Global.log_cfg_data.auto.logtype.listLogTypeItem[i].value)
                    {
                        str_Type = "[" + Global.log_cfg_data.auto.logtype.listLogTypeItem[i].key + "]";
                        strTypeTitle = Global.log_cfg_data.auto.logtype.listLogTypeItem[i].key;
                        break;
                    }
                }
                // Info is padded to four hex digits, e.g. 0x29 gives "0029".
                str_Info = "[Info :0x" + p_pkg_info.Info.ToString("X2").PadLeft(4, '0') + "]";
                for (i = 0; i < Global.log_cfg_data.auto.listLogInfo.Count; i++)
                {
                    if (Global.log_cfg_data.auto.listLogInfo[i].name == strTypeTitle)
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
                    // Each layout whose type and info names both match is applied in turn and
                    // rewrites str_Field, so the last matching layout is the one shown.
                    for (i = 0; i < Global.log_cfg_data.auto.listPara.Count; i++)
                    {
                        // Index 5 skips the header (2 bytes), the type/info word (2) and the
                        // length byte (1) in DataArr.
                        byte iArrIdx = 5;/*Start*/
                        if ((strTypeTitle == Global.log_cfg_data.auto.listPara[i].logtype) && (strInfoDescription == Global.log_cfg_data.auto.listPara[i].loginfo))
                        {
                            /*check data leg */
                            byte txtLen = 0;
                            for (k = 0; k < Global.log_cfg_data.auto.listPara[i].listField.Count; k++)
                            {
                                txtLen += Global.log_cfg_data.auto.listPara[i].listField[k].len;
                            }
                            // When the summed widths differ from DataLen, an error marker is
                            // printed instead of fields. Example: widths 2 and 2 against DataLen
                            // 3.
                            if (txtLen == p_pkg_info.DataLen)
                            {
                                str_Field = "[";
                                for (j = 0; j < Global.log_cfg_data.auto.listPara[i].listField.Count; j++)
                                {
                                    str_Field_Detail = "";
                                    // Only widths 1, 2 and 4 are decoded; other widths print
                                    // nothing and are stepped over.
                                    if (Global.log_cfg_data.auto.listPara[i].listField[j].len == 1)/*1Byte*/
                                    {
                                        byte byTxt = p_pkg_info.DataArr[iArrIdx];
                                        if (Global.log_cfg_data.auto.listPara[i].listField[j].listFieldItem.Count == 0)
                                        {
                                            str_Field_Detail = Global.log_cfg_data.auto.listPara[i].listField[j].description + byTxt.ToString() + "( 0x" + byTxt.ToString("X2") + ")";
                                        }
                                        else
                                        {
                                            // When named values exist and none match, the field
                                            // prints nothing.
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
                                        // The low byte comes first: DataArr bytes 0x29 0x56 give
                                        // 0x5629 = 22057, shown as "22057( 0x5629)".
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
                                        // The four bytes are assembled lowest first: 10 27 00 00
                                        // gives 0x2710 = 10000, shown as "00010000( 0x2710)".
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
                                        iArrIdx += Global.log_cfg_data.auto.listPara[i].listField[j].len;
                                    }
                                    // Field details are joined with no separator between them.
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
                // The frame length is 5 without a length byte and DataLen + 6 with one. The raw
                // dump stops before the last byte, which is the checksum.
                int lenofAll = 0;
                if (p_pkg_info.DataLen == 0)
                {
                    lenofAll = 5;/*no Len-byte add Len-byte*/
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
                // LogTypeColorList is indexed by the raw 6-bit type.
                cDisplayInfo chk = new cDisplayInfo(Global.GlogPro.LogTypeColorList[p_pkg_info.Type], info);
                // GLogTypeSelList is indexed by the type value and compared with the exact text
                // "true"; any other text sets bDis false. A type beyond the end of the list
                // throws, and the catch drops the line.
                bool value = false;
                if (Global.usersets.glogcfg.GLogTypeSelList[p_pkg_info.Type]=="true")
                {
                  value = true;
                }
                chk.bDis = value;
                // The finished line goes both to Global.GlogPro as an entry and to
                // Global.logStream as text.
                Global.GlogPro.UpdateLogInfo(true, chk);
                Global.logStream.UpdateLogInfo(false, chk.info);

                Console.WriteLine(DateTime.Now.ToString("HH:mm:ss fff") + " Log: " + info);
            }
            catch (Exception ex)
            {
                DebugCheck.WriteErrLog("glog_dispatch_package", ex);
            }
        }
        /// <summary>
        /// Zeroes the whole buffer, not just its used part, so no stale frame bytes remain after
        /// the count is reset.
        /// </summary>
        public void ClearRev()
        {
            AspenInRxIdx = 0;
            for (int j = 0; j < AspenInBuffer.Length; j++)
            {
                AspenInBuffer[j] = 0;
            }
        }
        /// <summary>
        /// Adds the count returned by GetDataFromSerial, which fills the buffer from AspenInRxIdx.
        /// It then parses from the front while at least GLOG_REVPKG_MINLEN bytes are buffered.
        /// Fewer bytes, a header with too little behind it, or an unfinished data frame end the
        /// pass, and those bytes stay for the next call.
        /// </summary>
        public void GLogRcvPackage()
        {
            int i = 0;
            byte error_check = 0;
            string lo_str = "";
            AspenInRxIdx += Global.serialproc.GetDataFromSerial(AspenInBuffer,AspenInRxIdx);
            while (AspenInRxIdx >= Const.GLOG_REVPKG_MINLEN)
            {
                // Finds the first header. If there is none, i ends at AspenInRxIdx - 1.
                for (i = 0; i < (AspenInRxIdx - 1); i++)
                {
                    if ((AspenInBuffer[i] == Const.GLOG_HEADER_FIRST) && ((AspenInBuffer[i + 1] == Const.GLOG_HEADER_SECOND) || (AspenInBuffer[i + 1] == 0xD9)))
                    {
                        break;
                    }
                }
                // Bytes in front of a header are shown as user text.
                if (i != 0)/*no ack is log*/
                {
                    byte[] arr;
                    // With no header anywhere, a trailing GLOG_HEADER_FIRST byte is held back
                    // because the second header byte may come in the next read. Otherwise all
                    // bytes are text, and i becomes the full count. Example: with 20 bytes whose
                    // last is that byte, 19 are shown and 1 stays.
                    if (i == (AspenInRxIdx - 1))
                    {
                        if (AspenInBuffer[AspenInRxIdx - 1] == Const.GLOG_HEADER_FIRST)
                        {
                            arr = new byte[AspenInRxIdx - 1];
                        }
                        else
                        {
                            arr = new byte[AspenInRxIdx];
                            i = i + 1;
                        }
                    }
                    else
                    {
                        arr = new byte[i];
                    }
                    for (int j = 0; j < arr.Length; j++)
                    {
                        arr[j] = AspenInBuffer[j];
                        AspenInBuffer[j] = 0;
                    }
                    string s = "";
                    {
                        // Hex mode prints two hex digits and a space per byte. Otherwise the bytes
                        // are decoded as UTF-8 or GB2312, as the serial setting selects.
                        if (Global.usersets.glogcfg.bGLogUserHex==true)
                        {
                            for (int k = 0; k < arr.Length; k++)
                            {
                                s += arr[k].ToString("X2");
                                s += " ";
                            }
                        }
                        else
                        {
                            if (Global.usersets.seriacfg.bUtf8)
                                s += Encoding.UTF8.GetString(arr);
                            else
                                s += Encoding.GetEncoding("gb2312").GetString(arr);

                        }
                    }

                    // Slot 64 is the color just past the 64 possible frame types.
                    cDisplayInfo info = new cDisplayInfo(Global.GlogPro.LogTypeColorList[64],s);

                    // Text visibility follows the last entry of GLogTypeSelList; when the list is
                    // empty, text is shown.
                    if (Global.usersets.glogcfg.GLogTypeSelList.Count>0)
                    {
                       String val=Global.usersets.glogcfg.GLogTypeSelList[Global.usersets.glogcfg.GLogTypeSelList.Count-1];
                       if (val=="true")
                        info.bDis = true;
                       else
                           info.bDis = false;
                    }
                    else
                    {
                        info.bDis = true;
                    }
                    Global.GlogPro.UpdateLogInfo(true, info);
                    Global.logStream.UpdateLogInfo(false, info.info);

                    Console.WriteLine(DateTime.Now.ToString("HH:mm:ss fff") + " User log: " + s);
                }
                else
                {
                    // A header at the front with too few bytes behind it waits for more data.
                    if ((AspenInRxIdx - i) < Const.GLOG_REVPKG_MINLEN)
                    {
                        break;
                    }
                    // Bytes 2 and 3 form a word whose top 6 bits are the type and low 10 bits the
                    // info. Example: 0xFC 0x00 gives type 63 and info 0.
                    ushort frameHeader = (ushort)((AspenInBuffer[i + 0] << 8) | AspenInBuffer[i + 1]);
                    int typeInfo = (AspenInBuffer[i + 2] << 8) | AspenInBuffer[i + 3];
                    byte dataType = (byte)(typeInfo >> 10);
                    ushort dataInfo = (ushort)(typeInfo & 0x03FF);
                    byte dataCheckSum = 0;
                    int dataLen = 0;
                    int fullLen = 0;
                    byte checkSum = 0;
                    // A data frame is 6 + DataLen bytes with its checksum last; any other header
                    // is a fixed 5-byte frame.
                    if (frameHeader == Const.GLOG_HEADER_DATA)
                    {
                        /*ble*/
                        dataLen = AspenInBuffer[i + 4];
                        // An unfinished data frame leaves the while loop without cutting, so its
                        // bytes stay at the front until the rest arrives.
                        if (i + dataLen + 5 + 1 > AspenInRxIdx)
                        {
                            error_check = 1;
                            break;
                        }
                        checkSum = AspenInBuffer[i + dataLen + 5];
                        fullLen = dataLen + 5 + 1;
                        for (int j = 0; j < fullLen; j++)
                        {
                            dataCheckSum += AspenInBuffer[i + j];
                        }
                    }
                    else
                    {
                        /*uart*/
                        dataLen = 0;
                        checkSum = AspenInBuffer[i + 5 - 1];
                        fullLen = 5;
                        for (int j = 0; j < fullLen; j++)
                        {
                            // A frame is valid when all its bytes, the checksum included, add to 0
                            // modulo 256.
                            dataCheckSum += AspenInBuffer[i + j];
                        }
                    }
                    if (dataCheckSum == 0x00)
                    {
                        error_check = 2;
                        // Global.glog_packinfo is overwritten for each frame, and the dispatch
                        // call below reads the frame from it.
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
                        glog_dispatch_package(Global.glog_packinfo);
                        if (frameHeader == Const.GLOG_HEADER_DATA)
                        {
                            i += (5 + dataLen + 1);/*add Len-res*/
                        }
                        else
                        {
                            i += (5 + dataLen);
                        }
                    }
                    else
                    {
                        // Dropping only the two header bytes lets the next pass find a header
                        // inside the rejected bytes.
                        error_check = 3;
                        i += 2;
                    }
                }
                {/*cut data*/
                    // Moves the unparsed rest to the front and lowers the count by the bytes
                    // consumed.
                    BufMove(AspenInBuffer, i, (AspenInRxIdx - i));
                    AspenInRxIdx = AspenInRxIdx - i;
                    if (error_check == 1)
                    {
                        break;/*this data rtx*/
                    }
                }            
            }
        }
    }
}
