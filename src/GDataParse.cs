/*
 * Turns raw serial bytes into coloured display entries. Received bytes build up in a large byte
 * buffer, are cut at CR LF pairs when time-stamped logging is on, and each piece is rendered as
 * hex, UTF-8 or GB2312 text and queued on Global.GdataPro and Global.logStream. There are two
 * receive paths. GDataRcvPackage emits leftover bytes only after RevProTimer sets
 * Global.bPushFlag. NewGDataRcvPackage emits them at once in plain mode, or after 20 reads without
 * a line end. The flags bLastFindRN and bCurFindRN carry between calls whether the previous output
 * ended a line, which decides whether the next entry gets a timestamp.
 */
using System;
using System.Data;
using System.Threading;
using System.Windows.Forms;

using System.Drawing;
namespace GUart
{
    public class GDataParse
    {
        private object lockobj;
        /// <summary>
        /// Count of valid bytes in AspenInBuffer, and also the index where the next serial read is
        /// written; every path that consumes bytes lowers it or sets it to 0.
        /// </summary>
        public int AspenInRxIdx;
        /// <summary>
        /// Receive buffer of 307200 bytes; an unfinished line stays at its start between calls.
        /// </summary>
        private byte[] AspenInBuffer;

        public bool bLastFlush;
        /// <summary>
        /// True when the previous output ended a line, so the next entry is prefixed with a
        /// timestamp; it starts true so the first entry is stamped.
        /// </summary>
        public bool bLastFindRN;
        /// <summary>
        /// Set while a pass finds a CR LF. FlushPro clears it and then copies it into bLastFindRN,
        /// so a flushed fragment leaves the next entry unstamped.
        /// </summary>
        public bool bCurFindRN;
        /// <summary>
        /// Colour of the entry being built, chosen again from bWhiteBack before each entry.
        /// </summary>
        public Color fontColor;

        /// <summary>
        /// Counts consecutive TimeLogPro calls whose buffer held no CR LF; at 20 the partial data
        /// is flushed.
        /// </summary>
        public uint iNoDataCnt;

        /// <summary>
        /// One-shot timer (AutoReset false) whose expiry sets Global.bPushFlag. System.Timers.Timer
        /// raises Elapsed on a thread-pool thread, so the flag is shared across threads.
        /// </summary>
        private System.Timers.Timer RevProTimer = new System.Timers.Timer();
        /// <summary>
        /// One-shot timer that, in time-log mode, marks the next entry for a timestamp.
        /// </summary>
        private System.Timers.Timer RevTimerReset = new System.Timers.Timer();


        private System.Timers.Timer RevDataTimer = new System.Timers.Timer();
        public GDataParse()
        {
            AspenInRxIdx = 0;
            AspenInBuffer = new byte[(307200)];
            lockobj = new object();
            // All three timers stay disabled until started; StartRevTimerRN and
            // StartRevResetTimerRN replace the first two intervals set here.
            RevProTimer.AutoReset = false;
            RevProTimer.Enabled = false;
            RevProTimer.Interval = 5;
            RevProTimer.Elapsed += new System.Timers.ElapsedEventHandler(RevTimer_Elapsed);

            RevTimerReset.AutoReset = false;
            RevTimerReset.Enabled = false;
            RevTimerReset.Interval = 105;
            RevTimerReset.Elapsed += new System.Timers.ElapsedEventHandler(RevTimerReset_Elapsed);


            RevDataTimer.AutoReset = false;
            RevDataTimer.Enabled = false;
            RevDataTimer.Interval = 500;
            RevDataTimer.Elapsed += new System.Timers.ElapsedEventHandler(RevDataTimer_Elapsed);

            // A cleared push flag means nothing is flushed before a timer fires, and bLastFindRN
            // true stamps the first line received.
            Global.bPushFlag = false;
            bLastFlush = false;
            bLastFindRN = true;
            bCurFindRN = false;
            iNoDataCnt = 0;
        }
        // pData中的部分数据搬到第一个字节开始的地方
        public void BufMove(byte[] pData, int offset, int len)
        {
            // Copies len bytes from offset down to index 0 and zeroes each source byte. The
            // ascending order works because the destination index is always below the source
            // index. len is clipped to what fits after offset, and offset 0 returns at once.
            // Example: offset 4 and len 2 move bytes 4 and 5 to 0 and 1, then zero 4 and 5.
            try
            {
                if (offset == 0) return;

                len = (len > pData.Length - offset) ? (pData.Length - offset) : len;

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
        /// Restarts RevProTimer with RNTimeOut milliseconds, with 2 as the lowest value, so a
        /// setting of 1 still gives 2 ms. Disabling first makes the countdown start again from
        /// zero.
        /// </summary>
        public void StartRevTimerRN()
        {
            this.RevProTimer.Enabled = false;
            if (Global.usersets.seriacfg.RNTimeOut > 2)
                this.RevProTimer.Interval = Global.usersets.seriacfg.RNTimeOut;
            else
                this.RevProTimer.Interval = 2;
            this.RevProTimer.Enabled = true;
            this.RevProTimer.Start();
        }

        /// <summary>
        /// Returns the index just past the first CR LF found at or after offset within the valid
        /// bytes, or 0 when there is none. 0 cannot be confused with a match, since any match gives
        /// at least 2. The loop stops one byte short so k + 1 stays inside the data. Example: bytes
        /// a, b, CR, LF, c, d with offset 0 match at k = 2 and return 4.
        /// </summary>
        public int FindRNPro(int offset)
        {
            int pos = 0, k = 0;
            // Fewer than two bytes left after offset cannot hold a CR LF.
            if (offset >= (AspenInRxIdx-1)) 
                return 0 ;
            
            for (k = offset; k < AspenInRxIdx - 1; k++)
            {
                if (AspenInBuffer[k] == 0x0d && AspenInBuffer[k + 1] == 0x0a)
                {
                    pos = k + 2;
                    break;
                }

            }
            return pos;
        }


        /// <summary>
        /// Sets RevTimerReset to 50 + 20 × RNTimeOut ms, for example 150 ms for RNTimeOut 5, or to
        /// 90 ms when RNTimeOut is 2 or less, and restarts it.
        /// </summary>
        public void StartRevResetTimerRN()
        {
            this.RevTimerReset.Enabled = false;
            if (Global.usersets.seriacfg.RNTimeOut > 2)
                this.RevTimerReset.Interval = 50 + Global.usersets.seriacfg.RNTimeOut * 20;
            else
                this.RevTimerReset.Interval = 90;
            this.RevTimerReset.Enabled = true;
            this.RevTimerReset.Start();
        }

        public void StopRevTimerRN()
        {
            this.RevProTimer.Enabled = false;
            this.RevProTimer.Stop();
        }


        /// <summary>
        /// Stops the one-shot timer and raises Global.bPushFlag, the signal FlushPro waits for
        /// before it emits bytes that never received a CR LF.
        /// </summary>
        private void RevTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            StopRevTimerRN();
            if (Global.TestItem == Const.TEST_RN)
               System.Console.WriteLine("RevTimer_Elapsed" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss fff"));
            Global.bPushFlag = true;
        }


        /// <summary>
        /// Has effect only in time-log mode; it marks the next entry for a timestamp, the same as
        /// SetRNFlag.
        /// </summary>
        private void RevTimerReset_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (Global.usersets.seriacfg.bTimeLog)
            {
                bLastFindRN = true;
            }
        }
        public void SetRNFlag()
        {
            if (Global.usersets.seriacfg.bTimeLog)
            {
                bLastFindRN = true;
            }
        }

        /// <summary>
        /// Drops all buffered data, resets the no-line-end count and zeroes each of the 307200
        /// bytes.
        /// </summary>
        public void ClearRev()
        {
            iNoDataCnt = 0;
            AspenInRxIdx = 0;
            for (int i = 0; i < AspenInBuffer.Length; i++)
                AspenInBuffer[i] = 0x00;

        }

        //当前接收到的buffer字符串
        public string GetCurMsg(byte[] arrayRev)
        {
            // Hex mode writes each byte as two uppercase digits plus a space, so 0x0D, 0x0A
            // becomes "0D 0A ". Otherwise the bytes are decoded as UTF-8 or GB2312, chosen by
            // bUtf8. An empty array gives an empty string.
            string strMsg="";
            if (arrayRev.Length == 0)
                return strMsg;

            if (Global.usersets.seriacfg.bRevHex)
            {
                for (int i = 0; i < arrayRev.Length; i++)
                {
                    strMsg += arrayRev[i].ToString("X2");
                    strMsg += " ";
                }

            }
            else
            {
                if (Global.usersets.seriacfg.bUtf8)
                    strMsg += System.Text.Encoding.UTF8.GetString(arrayRev);
                else
                    strMsg += System.Text.Encoding.GetEncoding("gb2312").GetString(arrayRev);
            }


            return strMsg;
        }

        /// <summary>
        /// Copies the bytes from lastOffset up to, but not including, curOffset and renders them
        /// with GetCurMsg; an empty or reversed range gives an empty string.
        /// </summary>
        public string FindCurMsg(int lastOffset, int curOffset)
        {
            string strMsg = "";
            int i = 0;
            int k = 0;

            if (lastOffset >= curOffset)
                return strMsg;

            byte[] arraySend=null;

            // In text mode a leading LF is dropped, so the entry does not start with a line break.
            // In hex mode it is kept, so every received byte is shown.
            if (AspenInBuffer[lastOffset] == 0x0a)
            {
                if (Global.TestItem == Const.TEST_RN)
                    System.Console.WriteLine("*************first is n, delete n   ");
                if (Global.usersets.seriacfg.bRevHex)
                {
                    arraySend = new byte[curOffset - lastOffset];
                    for (i = lastOffset; i < curOffset; i++)
                    {

                        arraySend[k++] = AspenInBuffer[i];
                    }
                }
                else
                {
                    arraySend = new byte[curOffset - lastOffset - 1];
                    for (i = lastOffset+1; i < curOffset; i++)
                    {

                        arraySend[k++] = AspenInBuffer[i];
                    }
                }
            }
            else 
            {
                arraySend = new byte[curOffset - lastOffset];
                for (i = lastOffset; i < curOffset; i++)
                {

                    arraySend[k++] = AspenInBuffer[i];
                }
            }
            strMsg = GetCurMsg(arraySend);
            return strMsg;

        }

        /// <summary>
        /// Renders like GetCurMsg, but on len bytes taken from offset; callers pass ranges inside
        /// arrayRev. An empty arrayRev returns before any copy.
        /// </summary>
        public string GetCurMsgFlush(byte[] arrayRev, int offset, int len)
        {
            string strMsg = "";
          
            if (arrayRev.Length == 0)
                return strMsg;

                  byte[] arraySend = new byte[len];


                    for (int i = 0; i < len; i++)
                    {

                        arraySend[i] = arrayRev[offset+i];
                    }

            if (Global.usersets.seriacfg.bRevHex)
            {
                for (int i = 0; i < arraySend.Length; i++)
                {
                    strMsg += arraySend[i].ToString("X2");
                    strMsg += " ";
                }

            }
            else
            {
                if (Global.usersets.seriacfg.bUtf8)
                    strMsg += System.Text.Encoding.UTF8.GetString(arraySend);
                else
                    strMsg += System.Text.Encoding.GetEncoding("gb2312").GetString(arraySend);
            }


            return strMsg;
        }
        //超时超过100ms，上一次有rn，最后只有10的情况
        public void FlushPro( )
        {

            // Runs only once RevProTimer has raised Global.bPushFlag and bytes are waiting. The
            // whole buffer then becomes one entry and the index returns to 0.
            if (Global.bPushFlag && AspenInRxIdx !=0)
                {


                string strData = "";
         
                string strDataLog = "";
            string strStandTime = "";

                byte[] arrayRev = null;
                int count = 0;

                // bCurFindRN is cleared here, so the copy into bLastFindRN at the end leaves the
                // next entry unstamped unless it starts with LF or SetRNFlag runs.
                bCurFindRN = false;
                arrayRev = new byte[AspenInRxIdx];
                for (count = 0; count < AspenInRxIdx; count++)
                    arrayRev[count] = AspenInBuffer[count];

                // In text mode a leading LF is dropped and treated as the end of the previous
                // line, so this entry is timestamped.
                if (!Global.usersets.seriacfg.bRevHex && arrayRev[0] == 0x0a)
                {
                  bLastFindRN = true;
                    strData = GetCurMsgFlush(arrayRev, 1, arrayRev.Length - 1);
                }
                else
                    strData = GetCurMsgFlush(arrayRev, 0, arrayRev.Length); 

                AspenInRxIdx = 0;


                strStandTime = "[" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss fff") + "]";
                // A timestamp is added only when the previous output ended a line; otherwise the
                // fragment continues that line.
                if (Global.usersets.seriacfg.bTimeLog)
                {
                    if (!bLastFindRN)
                    {
                        strDataLog = strData;
                      
                        if (Global.TestItem == Const.TEST_TIME_LOG)
                            System.Console.WriteLine("F  Last_NO_RN   " + strDataLog);
                    }
                    else
                    {
                        strDataLog = strStandTime + strData;

                        if (Global.TestItem == Const.TEST_TIME_LOG)
                            System.Console.WriteLine("F  Last_RN   " + strDataLog);
                    }
                    
    
                }
                else
                    strDataLog = strData;
                System.Console.WriteLine("FlushPro Time   " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss fff") + strDataLog);
   
            // Black text on a white background, SpringGreen otherwise.
            if (Global.usersets.seriacfg.bWhiteBack)
                fontColor = System.Drawing.Color.Black;
            else
                fontColor = System.Drawing.Color.SpringGreen;
            cDisplayInfo tempInfo = new cDisplayInfo(fontColor, strDataLog);

                    // Each entry is appended to Global.GdataPro's queue and its text is passed to
                    // Global.logStream.
                    Global.GdataPro.UpdateLogInfo(true, tempInfo);
                    Global.logStream.UpdateLogInfo(false, tempInfo.info);

                // Clearing the flag makes one timer expiry produce one flush.
                Global.bPushFlag = false;
                
                //覆盖上次为本次，但是rn不一定能反应出来
                bLastFindRN = bCurFindRN;
            }
        }

        /// <summary>
        /// Older receive path. It first emits any fragment flagged by the timer, then reads new
        /// serial bytes after the buffered ones. In time-log mode it splits out every complete CR
        /// LF line as its own entry.
        /// </summary>
        public void GDataRcvPackage()
        {
            int pos = 0;
            int preOffset = 0;
            string strDataBuild = "";
            string strDataLog = "";
            string strStandTime = "";

            //另一个线程刷新js信息，一个线程接收串口信息
            //超时，刷新，为true，lastFindRN肯定为正确值
            FlushPro();

            //这里去接收串口数据
            
            int iGetLen = Global.serialproc.GetDataFromSerial(AspenInBuffer, AspenInRxIdx);
                    // No new bytes means no parsing, and the buffer stays as it is.
                    if (iGetLen == 0)
                        return;


                    // The read's return value is taken as the count of bytes written starting at
                    // AspenInRxIdx.
                    AspenInRxIdx += iGetLen;
            
            //有打时间戳情况
            //	FindRN找到\r\n,返回\r\n下一位置
            //	lastFindRN为收到的上一包是否有\r\n

                    bCurFindRN = false;
                    // Example: the 6-byte buffer a, b, CR, LF, c, d gives pos 4 and emits "ab"
                    // plus CR LF, and FindRNPro(4) then returns 0. preOffset 4 moves "cd" to the
                    // front and leaves AspenInRxIdx at 2.
                    if (Global.usersets.seriacfg.bTimeLog)
                    {
                        pos = FindRNPro(0);
                        while (pos != 0)
                        {
                            //何为第一次：preOffset==0
                            //何为最后一次？pos为当前包最后一个字符
                            //上一次为正确中间\r\n,存在错误情况，\r之前的\r\n丢失，在LastFindRN没有更新情况下，更新了一次错误数值
                            //例子：.......\n\r...........\n\r  上一次FindRn,断开时刻正好出现在\n后面\r前面
                            if (AspenInBuffer[preOffset] == 0x0a)
                            {
                                if (Global.TestItem == Const.TEST_RN)
                                    System.Console.WriteLine("*************first is n, make lastFindRN true   ");
                                bLastFindRN = true;
                            }

                                strDataBuild = FindCurMsg(preOffset, pos);

                            strStandTime = "[" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss fff") + "]";

                            if (bLastFindRN)
                            {
                                strDataLog = strStandTime + strDataBuild;
                                // Hex output shows the line end only as the text "0D 0A ", so a
                                // real line break is appended to end the entry.
                                if (Global.usersets.seriacfg.bRevHex)
                                    strDataLog += "\r\n";
                            }
                            else
                            {
                                strDataLog = strDataBuild;
                                if (Global.usersets.seriacfg.bRevHex)
                                    strDataLog += "\r\n";
                            }

                            // Every later line in this pass is timestamped, because it follows a
                            // CR LF.
                            bCurFindRN = true;
                            bLastFindRN = bCurFindRN;

                                if (Global.usersets.seriacfg.bWhiteBack)
                                    fontColor = System.Drawing.Color.Black;
                                else
                                    fontColor = System.Drawing.Color.SpringGreen;
                                cDisplayInfo tempInfo = new cDisplayInfo(fontColor, strDataLog);
                                Global.GdataPro.UpdateLogInfo(true, tempInfo);
                                Global.logStream.UpdateLogInfo(false, tempInfo.info);
                            preOffset = pos;
                        //继续下一次
                            pos = FindRNPro(preOffset);


                        }
                    }
                    else
                    {
                        // Without time-logging nothing is cut here, and the bytes wait until
                        // FlushPro emits them after the timer fires.
                        preOffset = 0;
                    }


            //移动数据到第一个字符
            //	lastOffset-终止，上一次处理的位置，移动数据后index=0
                    if (preOffset > 0)
                    {
                        // Moves the unfinished tail to index 0 and clears the push flag, so a
                        // flush flagged before this read is dropped and the tail waits for the
                        // next one.
                        BufMove(AspenInBuffer, preOffset, AspenInRxIdx - preOffset);
                        AspenInRxIdx -= preOffset;
                        Global.bPushFlag = false;
                    }


        }

        private void RevDataTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
        }

        /// <summary>
        /// Emits every buffered byte as one entry without waiting for a timer, and resets the
        /// index. Unlike FlushPro, it leaves bLastFindRN and bCurFindRN unchanged, even when it
        /// drops a leading LF.
        /// </summary>
        public void NewFlushPro()
        {

            if ( AspenInRxIdx != 0)
            {

                string strData = "";
                string strDataLog = "";
                string strStandTime = "";


                byte[] arrayRev = null;
                int count = 0;

                arrayRev = new byte[AspenInRxIdx];
                for (count = 0; count < AspenInRxIdx; count++)
                    arrayRev[count] = AspenInBuffer[count];

                if (!Global.usersets.seriacfg.bRevHex && arrayRev[0] == 0x0a)
                {
                    strData = GetCurMsgFlush(arrayRev, 1, arrayRev.Length - 1);
                }
                else
                    strData = GetCurMsgFlush(arrayRev, 0, arrayRev.Length);

                AspenInRxIdx = 0;


                strStandTime = "[" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss fff") + "]";
                // The entry is timestamped only if the previous output ended a line.
                if (Global.usersets.seriacfg.bTimeLog)
                {
                    if (!bLastFindRN)
                    {
                        strDataLog = strData;

                    }
                    else
                    {
                        strDataLog = strStandTime + strData;
                    }


                }
                else
                    strDataLog = strData;

                if (Global.usersets.seriacfg.bWhiteBack)
                    fontColor = System.Drawing.Color.Black;
                else
                    fontColor = System.Drawing.Color.SpringGreen;
                cDisplayInfo tempInfo = new cDisplayInfo(fontColor, strDataLog);

                Global.GdataPro.UpdateLogInfo(true, tempInfo);
                Global.logStream.UpdateLogInfo(false, tempInfo.info);
            }
        }

        /// <summary>
        /// Time-log handling for NewGDataRcvPackage: each complete CR LF line becomes its own
        /// entry, and partial text is flushed when reads keep arriving without a line end.
        /// </summary>
        public void TimeLogPro ()
        {
            int pos = 0;

            int preOffset = 0;
            string strDataBuild = "";
            string strDataLog = "";
            string strStandTime = "";
            bCurFindRN = false;
            pos = FindRNPro(0);
            
            //有function=0情况，多次文件接受，后面都是无rn情况
            if(pos==0)
            {
                iNoDataCnt++;
                // After 20 consecutive reads with no CR LF, the fragment is flushed and
                // bLastFindRN is cleared, so the next bytes continue that line without a
                // timestamp. The count is not reset here, so later reads without a CR LF flush at
                // once until a line end arrives.
                if (iNoDataCnt >= 20)
                {
                   NewFlushPro();
                   bLastFindRN = false;
                }

                
            }
            else
            {
            // Any line end restarts the no-line-end count.
            iNoDataCnt=0;
            
            while (pos != 0)
            {
                //何为第一次：preOffset==0
                //何为最后一次？pos为当前包最后一个字符
                //上一次为正确中间\r\n,存在错误情况，\r之前的\r\n丢失，在LastFindRN没有更新情况下，更新了一次错误数值
                //例子：.......\n\r...........\n\r  上一次FindRn,断开时刻正好出现在\n后面\r前面
                if (AspenInBuffer[preOffset] == 0x0a)
                {
                    bLastFindRN = true;
                }

                strDataBuild = FindCurMsg(preOffset, pos);
                strStandTime = "[" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss fff") + "]";

                // The first line is stamped only if the previous output ended a line; each
                // following line is stamped because bLastFindRN is set true below.
                if (bLastFindRN)
                {
                    strDataLog = strStandTime + strDataBuild;
                    if (Global.usersets.seriacfg.bRevHex)
                        strDataLog += "\r\n";
                }
                else
                {
                    
                    strDataLog = strDataBuild;
                    if (Global.usersets.seriacfg.bRevHex)
                        strDataLog += "\r\n";
                }

                bCurFindRN = true;
                bLastFindRN = bCurFindRN;

                    if (Global.usersets.seriacfg.bWhiteBack)
                        fontColor = System.Drawing.Color.Black;
                    else
                        fontColor = System.Drawing.Color.SpringGreen;
                    cDisplayInfo tempInfo = new cDisplayInfo(fontColor, strDataLog);
                    Global.GdataPro.UpdateLogInfo(true, tempInfo);
                    Global.logStream.UpdateLogInfo(false, tempInfo.info);
                preOffset = pos;
                //继续下一次
                pos = FindRNPro(preOffset);


            }


            // Keeps the unfinished tail at index 0 for the next read and clears Global.bPushFlag.
            if (preOffset > 0)
            {
                BufMove(AspenInBuffer, preOffset, AspenInRxIdx - preOffset);
                AspenInRxIdx -= preOffset;
                Global.bPushFlag = false;
            }
           }
        }
        //超时超过100ms，上一次有rn，最后只有10的情况
        public void NewGDataRcvPackage()
        {
            //这里去接收串口数据

            int iGetLen = Global.serialproc.GetDataFromSerial(AspenInBuffer, AspenInRxIdx);
            // An empty read changes nothing, so it is not counted in iNoDataCnt either.
            if (iGetLen == 0)
                return;


            AspenInRxIdx += iGetLen;

      

            // Time-log mode cuts at line ends; otherwise each read is shown at once as one entry.
            if (Global.usersets.seriacfg.bTimeLog)
            {
                TimeLogPro();
            }
            else
            {
                NewFlushPro();
            }
        }
    }
}
