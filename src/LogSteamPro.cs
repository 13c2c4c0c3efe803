/*
 * Log strings are gathered in memory by UpdateLogInfo and appended to a .log file by a background
 * loop that runs about once every three seconds. StartSaveLog starts a thread that starts that
 * loop as a pool task. Each pass waits on resetEvent or the cancel token, calls Execute and then
 * restarts the one-shot timer, whose callback sets the event again unless paused. UpdateLogInfo's
 * disobj lock guards the two lists and the flag that picks between them, and SaveLogStream's
 * logobj lock keeps the file work to one caller at a time. After CancelSend the loop disposes
 * resetEvent and ends.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.IO.Ports;
using System.Xml.Serialization;
using System.Timers;
using System.Drawing;
using System.IO;

/// <summary>
/// One display entry holding a colour, its text and a flag for whether it is shown.
/// </summary>
public class cDisplayInfo
{
    /// <summary>
    /// Entries made with this overload are always shown.
    /// </summary>
    public cDisplayInfo(Color disColor, String strInfo)
    {
        color = disColor;
        info = strInfo;
        bDis = true;
    }

    public cDisplayInfo(Color disColor, String strInfo,bool disFlag)
    {
        color = disColor;
        info = strInfo;
        bDis = disFlag;
    }

    public bool bDis;
    public Color color;
    public String info;
};

namespace GUart
{
    public class LogSteamPro
    {    //任务取消源
        private CancellationTokenSource tokenSource;
        //取消操作对象
        private CancellationToken token;
        //线程池控制
        private ManualResetEvent resetEvent;

        //定时器，用于自动控制
        private System.Timers.Timer timLoopCtrl;
        // While set, the timer no longer wakes the save loop; ContinueSend clears it.
        private bool bPause;
        public string strBaseFolder;
        public string strLogStreamName;

        public List<string> strLogListBack;
        public List<string> strLogListMain;
        /// <summary>
        /// True while new entries go into strLogListMain and false while they go into
        /// strLogListBack; each call of UpdateLogInfo with bWrite flips it.
        /// </summary>
        public bool curIdxMain;

        /// <summary>
        /// Guards strLogListMain, strLogListBack and curIdxMain in UpdateLogInfo.
        /// </summary>
        object disobj;

        readonly object _objLock = new object();
        object logobj = new object();
        public LogSteamPro(string strFolder, int interval)
        {
            //创建一个新的取消源
            tokenSource = new CancellationTokenSource();
            //创建一个线程池控制实例
            resetEvent = new ManualResetEvent(true);
            //初始化取消操作对象
            token = tokenSource.Token;
            timLoopCtrl = new System.Timers.Timer();
            // One-shot timer, so each tick comes three seconds after the loop restarts it at the
            // end of a pass, never while a pass is running.
            timLoopCtrl.AutoReset = false;
            timLoopCtrl.Enabled = false;
            timLoopCtrl.Interval = 3 * 1000;
            timLoopCtrl.Elapsed += new System.Timers.ElapsedEventHandler(timLoopCtrl_Elapsed);

            //初始化数据文件名
            string dt = System.IO.Path.GetFileName(Global.usersets.seriacfg.stUartPara.strPortName) + "_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
            strLogStreamName = dt;
         
            //初始化数据文件文件夹
            strBaseFolder = strFolder;
            
            //初始化日志显示
            disobj = new object();
            

            if (!System.IO.Directory.Exists(strBaseFolder))
                System.IO.Directory.CreateDirectory(strBaseFolder);

            //初始化数据
            strLogListBack = new List<string>();
            strLogListMain = new List<string>();
            // New entries start in strLogListMain.
            curIdxMain = true;
        }

        /// <summary>
        /// With bWrite false, adds strinfo to the current list and returns null. With bWrite true,
        /// switches the current list and returns a copy of the other list, which is then cleared.
        /// The copy lets the caller write it out after the lock is released.
        /// </summary>
        public List<string> UpdateLogInfo(bool bWrite, String strinfo)
        {
            lock (disobj)
            {
                List<string> retList = null;
                if (true == bWrite)
                {
                    // The list returned is the one that was not taking entries. Trace: A and B are
                    // added to Main; the first write call returns the empty Back and switches to
                    // Back; C goes into Back; the next write call returns A and B and switches to
                    // Main.
                    if (true == curIdxMain)
                    {
                        curIdxMain = false;
                        retList = new List<string>(strLogListBack);
                        strLogListBack.Clear();
                    }
                    else
                    {
                        curIdxMain = true;
                        retList = new List<string>(strLogListMain);
                        strLogListMain.Clear();
                    }
                    
                    return retList;
                }
                if (true == curIdxMain)
                {
                    strLogListMain.Add(strinfo);
                }
                else
                {
                    strLogListBack.Add(strinfo);
                }

                return retList;
            }
        }

        private void timLoopCtrl_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                timLoopCtrlCallback();
            }
            catch (System.Exception ex)
            {
                DebugCheck.WriteErrLog("timLoopCtrlCallback", ex);
            }
        }

        Thread save_thread = null;

        private void timLoopCtrlCallback()
        {
            lock (_objLock)
            {
                if (null != resetEvent && !bPause)
                    resetEvent.Set();
            }
        }

        /// <summary>
        /// Reads the whole file into memory, and a null return means the file does not exist.
        /// </summary>
        public byte[] BinFileRead(string path)
        {
            // SaveLogStream's logobj lock is what serialises callers.
            if (System.IO.File.Exists(path) == false)
                return null;
            using (FileStream fs = new FileStream(path, FileMode.Open))
            {
                BinaryReader br = new BinaryReader(fs);
                long numBytes = new FileInfo(path).Length;
                return br.ReadBytes((int)numBytes);
            }
        }  

        /// <summary>
        /// Writes the entries handed back by UpdateLogInfo, one batch per call.
        /// </summary>
        public void SaveLogStream()
        {
            lock (logobj)
            {
                if (!System.IO.Directory.Exists(strBaseFolder))
                    System.IO.Directory.CreateDirectory(strBaseFolder);
                string path = string.Format(@"{0}\{1}.log", strBaseFolder, strLogStreamName);
                if (System.IO.File.Exists(path) == false)
                {
                    using (System.IO.File.Create(path))
                    { }
                }
                // The file is read here only so its length can be checked against the size limit.
                byte[] ori_data_arr = BinFileRead(path);
                // Above 200 MiB, a new file named from the port and the current time takes the
                // next writes, and the old file is left as it is.
                if (ori_data_arr.Length > 200 * 1024 * 1024)
                {
                    strLogStreamName = System.IO.Path.GetFileName(Global.usersets.seriacfg.stUartPara.strPortName) + "_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
                    path = string.Format(@"{0}\{1}.log", strBaseFolder, strLogStreamName);
                    if (System.IO.File.Exists(path) == false)
                    {
                        using (System.IO.File.Create(path))
                        { }
                    }
                    ori_data_arr = null;
                }

                // Calling this switches the list even when nothing is written after it.
                List<string> w_buffer = UpdateLogInfo(true, "");
                if (null == w_buffer)
                    return;
                // An empty batch leaves the file untouched.
                if (w_buffer.Count == 0)
                    return;
                StringBuilder outputBuilder = new StringBuilder();
                for (int i = 0; i < w_buffer.Count; i++)
                {
                    // Entries are joined with no separator, so each must carry its own line
                    // ending.
                    outputBuilder.Append(w_buffer[i]);
                }

                // AppendText adds to the end of the file and creates it if needed.
                using (StreamWriter outputFile = File.AppendText(path))
                {
                    outputFile.Write(outputBuilder);
                    outputFile.Flush();
                    outputFile.Close();
                }
            }
                

        }

        public int Interval { set { _interval = value; } get { return _interval; } }
        private int _interval;

        public void StartSaveLog()
        {
            // This thread only runs StartTask, which returns once the loop task has been started.
            save_thread = new Thread(new ThreadStart(() => StartTask()));
            save_thread.Start();
        }

        /// <summary>
        /// 暂停任务
        /// </summary>
        public void PauseSend()
        {
            lock (_objLock)
            {
                bPause = true;
                if (null != resetEvent)
                    resetEvent.Reset();
            }
        }
        /// <summary>
        /// 继续任务
        /// </summary>
        public void ContinueSend()
        {
            lock (_objLock)
            {
                bPause = false;
                if (null != resetEvent)
                    resetEvent.Set();
            }
        }
        /// <summary>
        /// 取消任务(无法恢复)
        /// </summary>
        public void CancelSend()
        {
            // Cancelling wakes a loop that is waiting, including a paused one, through the token's
            // wait handle. It cannot be undone, and after it the loop disposes resetEvent.
            if (null != tokenSource)
                tokenSource.Cancel();
            if (null != save_thread)
                save_thread.Abort();
        }


        /// <summary>
        /// 任务实际执行的方法
        /// </summary>
        public bool Execute()
        {
            
            // The flag is read on each pass. While it is false nothing is drained, so entries keep
            // building up in the lists.
            if (true == Global.usersets.seriacfg.bSaveLogStream)
                SaveLogStream();
            return true;
        }

        /// <summary>
        /// 开启任务(多任务)
        /// </summary>
        public void StartTask()
        {
            lock (_objLock)
            {
                // resetEvent starts set, so the first pass runs at once, and later passes wait for
                // the timer.
                var task = Task.Factory.StartNew(() =>
                {
                    while (true)
                    {
                        //同下（防止关闭前又触发事件）
                        if (token.IsCancellationRequested == true)
                        {
                            // Disposed here because the loop is its last user once cancelled, so
                            // the timer callback and Pause or Continue must not touch it after
                            // this.
                            resetEvent.Dispose();
                            return;
                        }

                        //线程池阻东; a cancel also ends the wait
                        WaitHandle.WaitAny(new WaitHandle[] { resetEvent, token.WaitHandle });

                        // Checked again because the wait also ends when the token is cancelled,
                        // and the pass must not run after that.
                        if (token.IsCancellationRequested == true)
                        {
                            resetEvent.Dispose();
                            return;
                        }

                        // 执行方法; an error such as a full disk is logged and the next pass tries again
                        try
                        {
                            // An exception is logged and the loop goes on, so a failed write is
                            // tried again on a later pass with whatever entries are current then.
                            Execute();
                        }
                        catch (System.Exception ex)
                        {
                            DebugCheck.WriteErrLog("LogSteamPro Execute", ex);
                        }

                        //复位
                        resetEvent.Reset();
                        //开启定时器
                        timLoopCtrl.Start();
                    }
                }, token);
            }
        }
    }
}
