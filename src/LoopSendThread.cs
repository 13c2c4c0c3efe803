/*
 * Sends a byte array over the serial link on a repeating schedule that can be paused, resumed and
 * cancelled. StartLoopSend starts a thread that launches a background task; each round the task
 * waits on a manual-reset gate or the cancel token, sends once, closes the gate and starts a
 * one-shot timer whose tick reopens it. Pause and resume flip the gate under a shared lock, and
 * every way the loop ends publishes a UI cancel event.
 */
using EventAggregator;
using GoodixBle;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace GUart
{
    public class LoopSendThread
    {
        private CancellationTokenSource tokenSource;
        private CancellationToken token;
        /// <summary>
        /// Gate for the next round: signaled means the loop may send. It starts signaled, so the
        /// first send happens without waiting for the timer.
        /// </summary>
        private ManualResetEvent resetEvent;

        private byte[] arrSingle;
        private List<string> strMulti;

        private int SendIdx;
        private bool bCurSingleSend;
        /// <summary>
        /// When false, Execute reports each round as the last one, so a single send is made and the
        /// loop then ends.
        /// </summary>
        private bool bLoopSend;
        // While set, the timer no longer wakes the send loop; ContinueSend clears it.
        private bool bPause;

        /// <summary>
        /// One-shot timer (AutoReset false) started after each send; the gap between rounds is
        /// therefore the interval plus the time the send itself took.
        /// </summary>
        private System.Timers.Timer timLoopCtrl;

        /// <summary>
        /// Runs on a timer thread; exceptions from the callback are logged instead of escaping.
        /// </summary>
        private void timLoopCtrl_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                timLoopCtrlCallback();
            }
            catch (Exception er)
            {
                DebugCheck.WriteErrLog("timLoopCtrlCallback", er);
            }
        }

        private void timLoopCtrlCallback()
        {
            // Releases the send loop for the next round once the interval has elapsed, unless paused.
            lock (_objLock)
            {
                if (resetEvent != null && !bPause)
                    resetEvent.Set();
            }
        }

        #region interface

        private int _interval;

        #endregion

        #region event

        /// <summary>
        /// Published after each successful send; UiEvent carries the cancel notice when the loop
        /// stops.
        /// </summary>
        public UartEventNotifier SendEvent = new UartEventNotifier();
        public UiEventNotifier UiEvent = new UiEventNotifier();
        #endregion

        #region lock
        /// <summary>
        /// Serializes pause, resume and timer ticks, so a tick cannot reopen the gate after
        /// PauseSend has closed it.
        /// </summary>
        private readonly object _objLock = new object(); 
        #endregion 

        /// <summary>
        /// 用于测量一次发送的总时间
        /// </summary>
        Stopwatch stw = new Stopwatch();
        System.Threading.Thread loop_send_thread = null;        
        /// <summary>
        /// Byte-array mode: interval is in milliseconds, as used by the timer, and loopsend chooses
        /// repeated versus single sending.
        /// </summary>
        public LoopSendThread(byte[] arrsingle,int interval,bool loopsend)
        {
            tokenSource = new CancellationTokenSource();
            resetEvent = new ManualResetEvent(true);
            token = tokenSource.Token;
            arrSingle = arrsingle;

            SendIdx = 0;

            _interval = interval;

            bCurSingleSend = true;
            bLoopSend = loopsend;

            timLoopCtrl = new System.Timers.Timer();
            timLoopCtrl.AutoReset = false;
            timLoopCtrl.Enabled = false;
            timLoopCtrl.Interval = interval;
            timLoopCtrl.Elapsed += new System.Timers.ElapsedEventHandler(timLoopCtrl_Elapsed);            
        }
        


        public LoopSendThread(List<string> strmulti,int interval,bool loopsend)
        {
            tokenSource = new CancellationTokenSource();
            resetEvent = new ManualResetEvent(true);
            token = tokenSource.Token;

            strMulti = strmulti;

            SendIdx = 0;
            Interval = interval;

            bCurSingleSend = false;
            bLoopSend = loopsend;

            timLoopCtrl = new System.Timers.Timer();
            timLoopCtrl.AutoReset = false;
            timLoopCtrl.Enabled = false;
            timLoopCtrl.Interval = interval;
            timLoopCtrl.Elapsed += new System.Timers.ElapsedEventHandler(timLoopCtrl_Elapsed);
            
        }

        /// <summary>
        /// Changes take effect from the next round, because StartTask copies the value into the
        /// timer before each start.
        /// </summary>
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

        /// <summary>
        /// start loop send
        /// </summary>
        public void StartLoopSend()
        {
            loop_send_thread = new System.Threading.Thread(() => StartTask());
            loop_send_thread.Start();
            // Timing begins together with the thread; it is stopped on pause and cancel and
            // resumed on continue, so it counts only active sending time.
            stw.Start();
        }

        /// <summary>
        /// pause loop send
        /// </summary>
        public void PauseSend()
        {
            if(stw != null)
                stw.Stop();
            lock (_objLock)
            {
                // Both the flag and the closed gate are needed: closing the gate holds a round
                // that has not yet been released, and the flag keeps a pending timer tick from
                // reopening it.
                bPause = true;
                if (resetEvent != null)
                    resetEvent.Reset();
            }
        }
        /// <summary>
        /// continue loop send
        /// </summary>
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
        /// <summary>
        /// cancel loop send
        /// </summary>
        public void CancelSend()
        {
            if(stw != null)
                stw.Stop();
            // The cancel request also ends the loop's wait, so a paused loop stops too.
            if (tokenSource != null)
                tokenSource.Cancel();
            if (loop_send_thread != null)
                loop_send_thread.Abort();
        }

        /// <summary>
        /// string to byte[]
        /// </summary>
        /// <param name="strSend"></param>
        public byte[] GetByte(string strSend)
        {
            try
            {
                byte[] bSend = null;
                byte[] bNewLine = null;
                byte[] bSendNew = null;

                // Text is parsed as hex with a space separator when the send-as-hex setting is on,
                // otherwise converted as plain text.
                if (Global.usersets.seriacfg.bSendHex)
                    bSend = StringPro.HexStringToByte(strSend, " ");
                else
                    bSend = StringPro.StringToByte(strSend);
                //发送区换行
                if (Global.usersets.seriacfg.bNewLine)
                {
                    // Appends CR LF, so a 3-byte payload becomes 5 bytes ending in 0x0D 0x0A.
                    bNewLine = new byte[2];
                    bNewLine[0] = 0x0D;
                    bNewLine[1] = 0x0A;
                    bSendNew = new byte[bNewLine.Length + bSend.Length];
                    bSend.CopyTo(bSendNew, 0);
                    bNewLine.CopyTo(bSendNew, bSend.Length);
                }
                else
                {
                    bSendNew = new byte[bSend.Length];
                    bSend.CopyTo(bSendNew, 0);
                }

                return bSendNew;
            }
            catch (Exception ex)
            {
                // Any conversion failure is logged and yields null instead of throwing.
                DebugCheck.WriteErrLog("GetByte", ex);
                return null;
            }
        }

        public bool Execute()
        {
            if (bCurSingleSend)
            {
                // Sends the whole array in one call; a failed send returns false, which makes
                // StartTask stop the loop.
                if (Global.serialproc.SendPureData(arrSingle, 0, arrSingle.Length))
                {
                    SendEvent.EventType = (byte)Uart_Send_Event_Types.Send_Event_Seria;
                    Global.eventAggregator.Publish(SendEvent);
                }
                else
                {
                    return false;
                }

                // Returning true asks StartTask for another round.
                if (bLoopSend)
                    return true;
                else
                    return false;
            }
            else
                return false;
        }

        public void StartTask()
        {
            lock (_objLock)
            {
                // The lock covers only starting the task; the loop itself runs on the task after
                // StartTask has returned.
                Task task = Task.Factory.StartNew(() =>
                {
                    while (true)
                    {
                        // Checked before waiting, so a cancel that arrived during the previous
                        // round ends the loop without another wait.
                        if (token.IsCancellationRequested)
                        {
                            resetEvent.Dispose();

                            UiEvent.EventType = (byte)UI_Event_Types.L_CANCEL;
                            Global.eventAggregator.Publish(UiEvent);
                            return;
                        }
                        WaitHandle.WaitAny(new WaitHandle[] { resetEvent, token.WaitHandle });
                        // The wait returns for either handle, so this check tells a cancel apart
                        // from a reopened gate.
                        if (token.IsCancellationRequested)
                        {
                            resetEvent.Dispose();

                            UiEvent.EventType = (byte)UI_Event_Types.L_CANCEL;
                            Global.eventAggregator.Publish(UiEvent);
                            return;
                        }
                        if (!Execute())
                        {
                            // Every exit path disposes the gate and publishes L_CANCEL, so the UI
                            // gets the same notice whether the loop was cancelled, the send failed
                            // or the last single send finished.
                            resetEvent.Dispose();

                            UiEvent.EventType = (byte)UI_Event_Types.L_CANCEL;
                            Global.eventAggregator.Publish(UiEvent);
                            return;
                        }
                        // The gate is closed before the timer starts, so the next round waits
                        // until the tick or ContinueSend reopens it; with an interval of 200, each
                        // send is followed by at least 200 ms of waiting.
                        resetEvent.Reset();
                        timLoopCtrl.Interval = _interval;
                        timLoopCtrl.Start();
                    }

                }, token);
            }
        }
    }
}
