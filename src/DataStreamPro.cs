using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.IO.Ports;
using System.Xml.Serialization;
using System.Timers;
using System.IO;
using GoodixBle;
using EventAggregator;

namespace GUart
{
    public class DataStreamPro
    {
        int AspenInRxIdx;
        byte[] AspenInBuffer;
        byte ReadCnt;

        //任务取消源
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
        public string strDataStreamName;
        public string strLogStreamName;

        //事件汇总
        public UartEventNotifier SendEvent = new UartEventNotifier();
        public UiEventNotifier UiEvent = new UiEventNotifier();

        readonly object _objLock = new object();
        object dataobj = new object();
        object logobj = new object();

        public DataStreamPro(string strFolder, int interval)
        {
            //创建一个新的取消源
            tokenSource = new CancellationTokenSource();
            //创建一个线程池控制实例
            resetEvent = new ManualResetEvent(true);
            //初始化取消操作对象
            token = tokenSource.Token;
            timLoopCtrl = new System.Timers.Timer();
            // AutoReset is off, so the timer fires only once per Start. The save loop restarts it
            // after each pass, so passes never overlap even when a save takes longer than 500 ms.
            timLoopCtrl.AutoReset = false;
            timLoopCtrl.Enabled = false;
            // This fixed 500 ms period sets the poll rate. The interval argument and the Interval
            // property are not used by the timer.
            timLoopCtrl.Interval = 500;
            timLoopCtrl.Elapsed += new System.Timers.ElapsedEventHandler(timLoopCtrl_Elapsed);

            //初始化数据文件名
            string dt = System.IO.Path.GetFileName(Global.usersets.seriacfg.stUartPara.strPortName) + "_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
            strDataStreamName = dt;
            strLogStreamName = dt;

            //初始化数据文件文件夹
            strBaseFolder = strFolder;

            //初始化数据
            AspenInRxIdx = 0;
            // Receive buffer of 4 MB (4 * 1024 * 1024 = 4194304 bytes). GetSaveData appends at
            // AspenInRxIdx, and Execute flushes and resets the index whenever any bytes arrived.
            AspenInBuffer = new byte[4 * 1024 * 1024];
            ReadCnt = 0;

            if (!System.IO.Directory.Exists(strBaseFolder))
                System.IO.Directory.CreateDirectory(strBaseFolder);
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

        /// <summary>
        /// Runs on a timer thread. Setting the event lets the save loop in StartTask run one more
        /// pass. The loop resets it again after each pass, so each pass waits out one timer period.
        /// While paused the event stays reset until ContinueSend.
        /// </summary>
        private void timLoopCtrlCallback()
        {
            lock (_objLock)
            {
                if (null != resetEvent && !bPause)
                    resetEvent.Set();
            }
        }

        public void BufMove(byte[] pData, int offset, int len)
        {
            try
            {
                // With offset 0 the data is already at the front, so nothing is moved.
                if (0 == offset)
                    return;
                // Caps len so the read never passes the end. For example, with a length of 10,
                // offset 4 and len 8, len becomes 6.
                if (len > (pData.Length - offset))
                    len = pData.Length - offset;

                for (int i = 0; i < len; i++)
                {
                    // Copies forward one byte at a time and zeroes each source slot after copying
                    // it. When the ranges overlap, a later source byte may already have been
                    // overwritten by an earlier copy.
                    pData[i] = pData[offset + i];
                    pData[offset + i] = 0;
                }
            }
            catch (System.Exception ex)
            {
                DebugCheck.WriteErrLog("BufMove", ex);
            }
        }

        public byte[] BinFileRead(string path)
        {
            // Callers must serialise access themselves, as SaveDataStream does with dataobj.
            if (System.IO.File.Exists(path) == false)
                return null;
            using (FileStream fs = new FileStream(path, FileMode.Open))
            {
                BinaryReader br = new BinaryReader(fs);
                long numBytes = new FileInfo(path).Length;
                // ReadBytes takes an int count, so numBytes is cast.
                return br.ReadBytes((int)numBytes);
            }
        }

        public void SaveDataStream(byte[] data_arr, int len)
        {
            lock (dataobj)
            {
                if (!System.IO.Directory.Exists(strBaseFolder))
                    System.IO.Directory.CreateDirectory(strBaseFolder);
                string path = string.Format(@"{0}\{1}.Bin", strBaseFolder, strDataStreamName);
                if (System.IO.File.Exists(path) == false)
                {
                    using (System.IO.File.Create(path))
                    { }
                }
                // The whole existing file is read into memory on every save, and the new bytes are
                // appended to that copy. Cost grows with file size up to the 200 MB limit.
                byte[] ori_data_arr = BinFileRead(path);
                // Past 200 MB (209715200 bytes), a new time-stamped file is started. If the new
                // name matches the current file, because it is the same second, the write still
                // lands on the old file with ori_data_arr dropped.
                if (ori_data_arr.Length > 200 * 1024 * 1024)
                {
                    strDataStreamName = System.IO.Path.GetFileName(Global.usersets.seriacfg.stUartPara.strPortName) + "_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
                    path = string.Format(@"{0}\{1}.Bin", strBaseFolder, strDataStreamName);
                    if (System.IO.File.Exists(path) == false)
                    {
                        using (System.IO.File.Create(path))
                        { }
                    }
                    ori_data_arr = null;
                }

                // Takes the smaller of len and the array length, so a len past the buffer end
                // cannot overrun.
                int tmplen = data_arr.Length > len ? len : data_arr.Length;
                byte[] samp_arr;

                if (null != ori_data_arr)
                {
                    samp_arr = new byte[tmplen + ori_data_arr.Length];
                    ori_data_arr.CopyTo(samp_arr, 0);
                    Array.Copy(data_arr, 0, samp_arr, ori_data_arr.Length, tmplen);
                }
                else
                {
                    samp_arr = new byte[tmplen];
                    Array.Copy(data_arr, 0, samp_arr, 0, tmplen);
                }

                // OpenOrCreate without truncation writes samp_arr from offset 0. This is correct
                // only because samp_arr holds the old content plus the new bytes and is never
                // shorter than the file.
                using (FileStream fs1 = new FileStream(path, FileMode.OpenOrCreate, System.IO.FileAccess.Write))
                {
                    fs1.Write(samp_arr, 0, samp_arr.Length);
                }
            }
        }

        public int Interval { set { _interval = value; } get { return _interval; } }
        private int _interval;

        public void StartSaveData()
        {
            // StartTask only schedules the task and returns, so this thread ends at once. Aborting
            // it in CancelSend does not stop the save loop; the token does.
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
            // Cancelling is final, and wakes a paused loop. The loop disposes resetEvent when it
            // sees the token, so Pause and Continue must not be called after that.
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
            if (true == Global.usersets.seriacfg.bSaveDataStream)
            {
                // GetSaveData returns the number of bytes it wrote from AspenInRxIdx onward. The
                // sum must stay within the 4 MB buffer.
                AspenInRxIdx += Global.serialproc.GetSaveData(AspenInBuffer, AspenInRxIdx);
                ReadCnt++;

                // The buffer is flushed on any pass that received data. AspenInRxIdx is then back
                // to 0 for the next pass, so data never piles up across passes.
                if (AspenInRxIdx > 0)
                {
                    SaveDataStream(AspenInBuffer, AspenInRxIdx);
                    ReadCnt = 0;
                    AspenInRxIdx = 0;
                }
            }

            return true;
        }

        /// <summary>
        /// 开启任务(多任务)
        /// </summary>
        public void StartTask()
        {
            lock (_objLock)
            {
                // The token is checked at the top of each pass and after the wait, which the token
                // also ends. A pass that is running finishes its Execute before the loop exits.
                var task = Task.Factory.StartNew(() =>
                {
                    while (true)
                    {
                        //同下（防止关闭前又触发事件）
                        if (token.IsCancellationRequested == true)
                        {
                            resetEvent.Dispose();
                            return;
                        }

                        //线程池阻东
                        WaitHandle.WaitAny(new WaitHandle[] { resetEvent, token.WaitHandle });

                        if (token.IsCancellationRequested == true)
                        {
                            resetEvent.Dispose();
                            return;
                        }

                        // 执行方法; an error such as a full disk is logged and the next pass tries again
                        try
                        {
                            Execute();
                        }
                        catch (System.Exception ex)
                        {
                            DebugCheck.WriteErrLog("DataStreamPro Execute", ex);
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
