/*
 * Sends a list of user-entered entries over the serial link one after another, each as text or hex
 * bytes with an optional CR LF, and waits each entry's own delay between sends. MultiSendPara
 * holds one entry, and MultiSendSet holds settings laid out for XML serialization. MultiSendPro
 * copies the entry list and runs a background task. That task waits on a manual-reset event, sends
 * the next selected entry through Execute, clears the event, and arms a one-shot timer whose
 * elapse sets the event again. PauseSend, ContinueSend and CancelSend steer the loop through that
 * event, a pause flag and a cancellation token, and every way out of the loop publishes an event
 * that re-enables single send.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.Collections.Generic;
using GoodixBle;
using System.Threading.Tasks;
using EventAggregator;
using System.Timers;
using System.Xml.Serialization;

namespace GUart
{
    /// <summary>
    /// One entry of the list: bSel marks it for sending, bHex makes strData be read as hex text,
    /// and delayMs is the wait after it is sent, 10 ms unless changed.
    /// </summary>
    public class MultiSendPara
    {
        public bool bSel;
        public bool bHex;
        public string strData;
        public int delayMs;

        public MultiSendPara()
        {
            this.bSel = false;
            this.bHex = false;
            this.strData = "";
            this.delayMs = 10;
        }

    }

    /// <summary>
    /// Saved settings: the properties tagged XmlAttribute are written as XML attributes, while the
    /// untagged public list fields become child elements under XmlSerializer.
    /// </summary>
    public class MultiSendSet
    {
        [XmlAttribute("LoopSend")]
        public bool bLoopSend { get; set; }

        [XmlAttribute("NewLine")]
        public bool bNewLine { get; set; }
        public List<string> MultiSendDataList;
        public List<string> MultiSendHexList;
        public List<string> MultiSendSelList;
        public List<string> MultiSendTimeList;

        [XmlAttribute("bFileLoopSend")]
        public bool bFileLoopSend { get; set; }
        [XmlAttribute("FileLoopInterval")]
        public int FileLoopInterval { get; set; }
        [XmlAttribute("FileSendFrameLen")]
        public int FileSendFrameLen { get; set; }
        [XmlAttribute("FileSendPath")]
        public string FileSendPath { get; set; }
        [XmlAttribute("MultiSendPath")]
        public string MultiSendPath { get; set; }

        public MultiSendSet()
        {
            this.bLoopSend = false;
            this.bNewLine = false;
            this.MultiSendDataList = new List<string>();
            this.MultiSendHexList = new List<string>();
            this.MultiSendSelList = new List<string>();
            this.MultiSendTimeList = new List<string>();
            this.bFileLoopSend = false;
            this.FileLoopInterval = 0;
            this.FileSendFrameLen = 0;
            this.FileSendPath = "";
            this.MultiSendPath = "";
        }
    }

    public class MultiSendPro
    {
        #region MultiThread
        private CancellationTokenSource tokenSource;
        private CancellationToken token;
        /// <summary>
        /// Gate for the send loop: while it is set, the task may send. It starts set, so the first
        /// send happens at once.
        /// </summary>
        private ManualResetEvent resetEvent;
        // While set, the delay timer no longer wakes the send loop; ContinueSend clears it.
        private bool bPause;
        #endregion
        /// <summary>
        /// Index where the next search for a selected entry begins; Execute moves it one past each
        /// entry it sends.
        /// </summary>
        int SendIdx;
        bool bLoopSend;
        bool bNewLine;
        public List<MultiSendPara> multiParaList;

        /// <summary>
        /// One-shot timer (AutoReset false), armed after each send with that entry's delay; when it
        /// elapses it reopens the gate.
        /// </summary>
        System.Timers.Timer timLoopCtrl;
        int _interval;
        private void timLoopCtrl_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                timLoopCtrlCallback();
            }
            catch (Exception ex)
            {
                DebugCheck.WriteErrLog("timLoopCtrlCallback", ex);
            }
        }

        private void timLoopCtrlCallback()
        {
            // Taking the same lock as PauseSend means a timer that fires during a pause cannot set
            // the event after PauseSend has reset it.
            lock (_objLock)
            {
                if (resetEvent != null && !bPause)
                    resetEvent.Set();
            }
        }

        public UartEventNotifier SendEvent = new UartEventNotifier();
        public UiEventNotifier UiEvent = new UiEventNotifier();

        private readonly object _objLock = new object();

        Stopwatch stw = new Stopwatch();
        Thread loop_send_thread = null;

        public MultiSendPro(List<MultiSendPara> multi, bool loopsend, bool newline)
        {
            tokenSource = new CancellationTokenSource();
            resetEvent = new ManualResetEvent(true);
            token = tokenSource.Token;

            // The list itself is copied, so later changes to the caller's list do not reach a
            // running send, but the entry objects are shared.
            multiParaList = new List<MultiSendPara>(multi);
            SendIdx = 0;
            bLoopSend = loopsend;
            bNewLine = newline;

            timLoopCtrl = new System.Timers.Timer();
            timLoopCtrl.AutoReset = false;
            timLoopCtrl.Enabled = false;
            timLoopCtrl.Interval = 20;
            timLoopCtrl.Elapsed += new ElapsedEventHandler(timLoopCtrl_Elapsed);
        }

        public int Interval
        {
            get
            {
                return _interval;
            }
            set
            {
                _interval = value;
            }
        }

        public void StartLoopSend()
        {
            // This thread only starts the task in StartTask and then ends; the sending itself runs
            // on the task.
            loop_send_thread = new Thread(new ThreadStart(() => StartTask()));
            loop_send_thread.Start();
            stw.Start();
        }

        public void PauseSend()
        {
            if (stw != null)
                stw.Stop();
            // The flag and the event change together under the lock, so timLoopCtrlCallback always
            // sees them in a consistent state.
            lock (_objLock)
            {
                bPause = true;
                if (resetEvent != null)
                    resetEvent.Reset();
            }
        }

        public void ContinueSend()
        {
            if (stw != null)
                stw.Start();
            lock (_objLock)
            {
                bPause = false;
                if (resetEvent != null)
                    resetEvent.Set();
            }
        }

        public void CancelSend()
        {
            if (stw != null)
                stw.Stop();
            // Cancelling wakes the task's WaitAny through token.WaitHandle, so the task exits even
            // while paused or waiting out a delay.
            if (tokenSource != null)
                tokenSource.Cancel();

            if (loop_send_thread != null)
                loop_send_thread.Abort();
        }

        public byte[] GetByte(MultiSendPara para)
        {
            try
            {
                byte[] data1 = null;
                byte[] data2 = null;
                byte[] data3 = null;


                if (para.bHex)
                    data1 = StringPro.HexStringToByte(para.strData, " ");
                else
                    data1 = StringPro.StringToByte(para.strData);

                // With bNewLine, CR LF is appended to the bytes: a 3-byte payload yields 5 bytes,
                // with 0x0D at index 3 and 0x0A at index 4.
                if (bNewLine)
                {
                    data2 = new byte[2];
                    data2[0] = 0x0D;
                    data2[1] = 0x0A;

                    data3 = new byte[data2.Length + data1.Length];
                    data1.CopyTo(data3, 0);
                    data2.CopyTo(data3, data1.Length);
                }
                else
                {
                    data3 = new byte[data1.Length];
                    data1.CopyTo(data3, 0);
                }

                return data3;

            }
            catch (Exception ex)
            {
                // Any conversion error is logged and null is returned; Execute treats null as a
                // failed send, which ends the loop.
                DebugCheck.WriteErrLog("GetByte", ex);
                return null;
            }
        }

        /// <summary>
        /// Returns the first selected entry at or after SendIdx, or, when none is left and
        /// bLoopSend is set, the first selected entry from the start; 65535 means there is nothing
        /// to send. With four entries where 1 and 3 are selected and SendIdx is 2, it returns 3;
        /// with SendIdx 4 it returns 1 when looping and 65535 otherwise.
        /// </summary>
        int SelectSendIdx()
        {
            int sendIdx = 65535;
            int i = 0;
            int j = 0;

            if (multiParaList != null)
            {
                i = SendIdx;
                for (; i < multiParaList.Count; i++)
                {
                    if (multiParaList[i].bSel)
                    {
                        sendIdx = i;
                        Interval = multiParaList[i].delayMs;
                        break;
                    }
                }
                //发送结束
                if (i == multiParaList.Count)
                {
                    //是否需要回头发送
                    if (bLoopSend)
                    {
                        for (j = 0; j < multiParaList.Count; j++)
                        {
                            if (multiParaList[j].bSel)
                            {
                                Interval = multiParaList[j].delayMs;
                                sendIdx = j;
                                break;
                            }

                        }
                    }
                }
            }
            return sendIdx;
        }

        /// <summary>
        /// Sends one entry and reports whether the loop should go on. It returns false when there
        /// is no entry to send, when the byte buffer is null, or when SendPureData returns false.
        /// </summary>
        public bool Execute()
        {
            int sendIdx = SelectSendIdx();

            if (sendIdx == 65535)
                return false;

            SendIdx = sendIdx;
            byte[] dataBuf = GetByte(multiParaList[sendIdx]);
            Interval = multiParaList[sendIdx].delayMs;

            if (dataBuf != null && Global.serialproc.SendPureData(dataBuf, 0, dataBuf.Length))
            {
                SendEvent.EventType = (byte)UART_EVENT.DATA_COMPONY_SEND;
                Global.eventAggregator.Publish(SendEvent);
                // Moving past the sent entry makes the next SelectSendIdx start at the entry that
                // follows it.
                SendIdx++;
                return true;
            }
            else
            {
                return false;
            }
        }

        public void StartTask()
        {
            // The lock covers only starting the task; the loop body runs outside it.
            lock (_objLock) //Lock发送命令
            {
                Task t = Task.Factory.StartNew(
            () =>
            {
                while (true)
                {
                    // Each exit path disposes the gate event and publishes UI_ENABLE_SINGLE_SEND,
                    // so the UI is told whenever the loop stops, whatever the reason.
                    if (token.IsCancellationRequested)
                    {
                        resetEvent.Dispose();
                        UiEvent.EventType = (byte)UI_EVENT.UI_ENABLE_SINGLE_SEND;
                        Global.eventAggregator.Publish(UiEvent);
                        break;
                    }
                    // Blocks while paused or while the delay runs. ContinueSend sets the event at
                    // once, so a resume does not wait out the rest of a delay; a cancel ends it too.
                    WaitHandle.WaitAny(new WaitHandle[] { resetEvent, token.WaitHandle });
                    // Checked again because WaitAny also returns when the token is cancelled, and
                    // no send should follow a cancel.
                    if (token.IsCancellationRequested)
                    {
                        resetEvent.Dispose();
                        UiEvent.EventType = (byte)UI_EVENT.UI_ENABLE_SINGLE_SEND;
                        Global.eventAggregator.Publish(UiEvent);
                        break;
                    }
                    if (Execute() == false)
                    {
                        resetEvent.Dispose();
                        UiEvent.EventType = (byte)UI_EVENT.UI_ENABLE_SINGLE_SEND;
                        Global.eventAggregator.Publish(UiEvent);
                        break;
                    }
                    // Closing the gate before arming the timer makes the next wait last the
                    // entry's delay. Without it the event would stay set and entries would go out
                    // back to back.
                    resetEvent.Reset();

                    timLoopCtrl.Interval = Interval;
                    timLoopCtrl.Start();
                }
            }, token);
            }
        }
    }
}
