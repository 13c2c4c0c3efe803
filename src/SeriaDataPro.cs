/*
 * Drives a device over one serial port: it configures and opens the port, stores incoming bytes in
 * a static ring buffer, parses framed replies and runs blocking request/reply commands. The
 * DataReceived handler appends to RevBuffer. A processing loop, woken by a 1 ms one-shot timer or
 * polling every 10 ms, pulls those bytes through GetDataFromSerial into AspenInBuffer, where
 * DFURcvPackage finds checksum-valid frames, stores the latest in dfuReply and wakes the matching
 * waiter through UpdateRes. The command methods reset their ManualResetEvent, send a frame
 * returned by Global.dfu through SendPureData, arm a 3000 ms one-shot timer and block until the
 * reply callback or the timer sets the event, then read their flag and dfuReply. A separate task
 * resends a fixed handshake frame every 15 ms until a reply of frame type 0 pauses it, and
 * SetSeriaPara must run before OpenSeriaPort because it attaches the receive handler and creates
 * the processing timer.
 */
using EventAggregator;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Windows.Forms;
using System.Threading.Tasks;
using System.Threading;
using GoodixBle;

namespace GUart
{
    /// <summary>
    /// Holds the port, the receive buffers and, per command kind, a flag, a ManualResetEvent and a
    /// one-shot timer. The flag tells a woken caller whether the event was set by a reply (true) or
    /// by the timeout (false). Because the flag and the event belong to the command kind and not to
    /// the call, two requests of the same kind must not be in flight at once, and a reply is
    /// matched to its waiter only by frame type.
    /// </summary>
    public class SeriaDataPro
    {
        /// <summary>
        /// Size of RevBuffer, SaveBuffer and AspenInBuffer. The ring indexes wrap modulo this
        /// value, so after exactly 512000 received bytes RxIdx is back where it started.
        /// </summary>
        public const int MAX_REV_LENGTH = 512000;
        public const int MAX_SEND_LENGTH = 300;
        /// <summary>
        /// Fixed overhead of a reply frame: two header bytes, two type bytes, two length bytes and
        /// two checksum bytes, so a frame with an N-byte payload takes N + 8 bytes. The parsers do
        /// not look at the buffer until at least this many bytes are held.
        /// </summary>
        public const int DFU_REVPKG_MINLEN = 8;

        /// <summary>
        /// Frame type of the handshake reply. DFURcvPackage treats it specially: it adds one to the
        /// declared length and acknowledges the handshake as soon as eight bytes from the header
        /// are buffered, before the checksum is tested.
        /// </summary>
        public const byte BLE_DFU_ISP_CHECK = 0x00;
        /// <summary>
        /// Header pair every parsed frame starts with: BLE_DFU_D first, BLE_DFU_G second. The
        /// outgoing handshake frame arrIspCheck starts with the same two bytes.
        /// </summary>
        public const byte BLE_DFU_G = 0x47;
        public const byte BLE_DFU_D = 0x44;

        /// <summary>
        /// Frame type UpdateRes routes to SysCfgResCallback, which releases the boot info, image
        /// info and system config requests that share one wait trio.
        /// </summary>
        public const byte BLE_DFU_PROGRAM_CONFIG = 0x27;

        public const byte REV = 1;
        /// <summary>
        /// Results CheckChipEnc(ref byte) reports: BIN_UNKNOWN when the efuse read fails, otherwise
        /// encrypted or unencrypted, decided from two efuse bytes.
        /// </summary>
        public const byte BIN_UNKNOWN = 0xFF;
        public const byte BIN_ENCRYPTED = 1;
        public const byte BIN_UNENCRYPTED = 2;

        /// <summary>
        /// Write index into RevBuffer, advanced only by the DataReceived handlers. It is static, so
        /// every instance shares it, and each constructor call resets it.
        /// </summary>
        private static int RxIdx = 0;
        /// <summary>
        /// Read index into RevBuffer, advanced by GetDataFromSerial. The ring counts as empty
        /// whenever this equals RxIdx.
        /// </summary>
        private static int ProcIdx = 0;

        /// <summary>
        /// SaveIdx is where GetDataFromSerial puts its copy of the next consumed byte in
        /// SaveBuffer, and SaveProIdx is where GetSaveData reads next. OpenSeriaPort does not reset
        /// these two, so the saved copy survives reopening the port.
        /// </summary>
        private static int SaveIdx = 0;
        private static int SaveProIdx = 0;

        /// <summary>
        /// Ring filled by the receive handlers. The constructor reallocates it, so creating a new
        /// instance discards what any earlier instance had received.
        /// </summary>
        private static byte[] RevBuffer;

        /// <summary>
        /// Second ring holding a copy of every byte GetDataFromSerial has handed out. GetSaveData
        /// drains it on its own schedule, independent of the frame parser.
        /// </summary>
        private static byte[] SaveBuffer;

        private static byte[] SendBuffer;

        /// <summary>
        /// Linear buffer, not a ring, in which DFURcvPackage and HeightRcvPackage gather bytes
        /// until a whole frame is present. AspenInRxIdx counts the valid bytes from index 0, and
        /// consumed bytes are shifted out with BufMove.
        /// </summary>
        private byte[] AspenInBuffer;
        private int AspenInRxIdx;

        public int AckStation;
        /// <summary>
        /// Number of reset-DUT replies counted since the last ResetDutInit. It is volatile because
        /// the parsing thread increments it while a timer thread reads it to decide whether the
        /// timeout still applies.
        /// </summary>
        public static volatile int AckCnt = 0;

        /// <summary>
        /// Chooses the processing path in OpenSeriaPort: true runs the timer-driven StartDataTask
        /// loop, false runs the SeriaDataProc polling loop.
        /// </summary>
        public static bool bNewDataThread = true;
        public static byte revMode = 0;
        /// <summary>
        /// With Const.SEND_HEX, SendSerialData shows sent bytes as hex pairs. Any other value shows
        /// them as text decoded as UTF-8 or GB2312.
        /// </summary>
        public static byte sendMode = 0;
        /// <summary>
        /// When true, SaveSeriaStream appends sent and received text to a per-port daily log.
        /// SeriaStreamPath then holds the path of the file last written.
        /// </summary>
        public static bool bSaveDataStream = false;
        public static string SeriaStreamPath = "";
        /// <summary>
        /// Busy flags for SendPureData and SendData, holding 0 or 1 and swapped with
        /// Interlocked.Exchange. A second concurrent caller is turned away instead of interleaving
        /// its bytes with the first caller's on the port.
        /// </summary>
        private static int inSendPureData = 0;
        private static int inSendData = 0;

        /// <summary>
        /// Set by the first SetSeriaPara call of either overload, so the receive handler is
        /// attached and the processing timer is created only once.
        /// </summary>
        private bool bInited;
        /// <summary>
        /// Evaluated once, when the type loads, by probing for the Mono.Runtime type.
        /// ExecuteDataPro reads it on every pass.
        /// </summary>
        private static readonly bool bMonoRuntime = Type.GetType("Mono.Runtime") != null;
        public UartEventNotifier UartEvent;
        /// <summary>
        /// One shared notifier for outgoing data. Its DataArray, EventType and Str are overwritten
        /// and republished on each send, so a subscriber must copy what it needs before the next
        /// send.
        /// </summary>
        public UartEventNotifier UartSendEvent;

        /// <summary>
        /// DFU数据发送进程的线程管理
        /// </summary>
        private CancellationTokenSource tokenSourceData;
        /// <summary>
        /// Cancellation and wake-up for the receive processing loop. StartDataProInit creates them,
        /// CancelDataPro cancels the token, and the loop disposes resetEventData when it sees the
        /// cancellation.
        /// </summary>
        private CancellationToken tokenData;
        private ManualResetEvent resetEventData;

        /// <summary>
        /// One-shot 1 ms timer whose handler sets resetEventData and then restarts itself. This
        /// gives the processing loop a steady tick for as long as the timer runs.
        /// </summary>
        private System.Timers.Timer DataProTimer;

        /// <summary>
        /// Isp 握手线程的线程管理
        /// </summary>
        private CancellationTokenSource tokenSource;
        /// <summary>
        /// Cancellation and gate for the handshake resend loop in StartTask. ContinueSend sets
        /// resetEvent to let the loop send, and PauseSend resets it.
        /// </summary>
        private CancellationToken token;
        private ManualResetEvent resetEvent;
        /// <summary>
        /// Isp握手的重发定时器
        /// </summary>
        private System.Timers.Timer timIsp;
        /// <summary>
        /// Isp 重发的时间间隔
        /// </summary>
        private int _interval;

        /// <summary>
        /// 进入DFU相关变量
        /// </summary>
        private bool bEnterDfu;
        /// <summary>
        /// Each command kind below uses the same trio of a flag, a ManualResetEvent and a 3000 ms
        /// one-shot timer, built in ResetEventInit (the reset-DUT trio in ResetDutInit). The caller
        /// resets the event, sets the flag true and starts the timer. The reply callback then
        /// leaves the flag true and stops the timer, or the timer clears the flag, and whichever
        /// comes first sets the event.
        /// </summary>
        private ManualResetEvent resetEventEnterDfu;
        private System.Timers.Timer timEnterDfu;

        /// <summary>
        /// 获取版本信息相关变量
        /// </summary>
        private bool bGetInfo;
        private ManualResetEvent resetEventGetInfo;
        private System.Timers.Timer timGetInfo;

        /// <summary>
        /// 复位相关变量
        /// </summary>
        private bool bReset;
        private ManualResetEvent resetEventReset;
        private System.Timers.Timer timReset;


        /// <summary>
        /// 写内存相关变量
        /// </summary>
        private bool bWram;
        private ManualResetEvent resetEventWram;
        private System.Timers.Timer timWram;


        /// <summary>
        /// 读内存相关变量
        /// </summary>
        private bool bRram;
        private ManualResetEvent resetEventRram;
        private System.Timers.Timer timRram;

        /// <summary>
        /// 读flash相关变量
        /// </summary>
        private bool bDflash;
        private ManualResetEvent resetEventDflash;
        private System.Timers.Timer timDflash;

        /// <summary>
        /// 擦flash相关变量
        /// </summary>
        private bool bEflash;
        private ManualResetEvent resetEventEflash;
        private System.Timers.Timer timEflash;

        public const byte FW_TYPE_UNKNOWN = 0;
        public const byte FW_TYPE_BALBOA_UNENC = 1;
        public const byte FW_TYPE_BALBOA_ENC = 2;
        public const byte FW_TYPE_CAIRO = 3;

        //编程start指令
        private bool bPstart;
        private ManualResetEvent resetEventPstart;
        private System.Timers.Timer timPstart;

        //编程flash指令
        private bool bPflash;
        private ManualResetEvent resetEventPflash;
        private System.Timers.Timer timPflash;

        //编程end指令
        private bool bPend;
        private ManualResetEvent resetEventPend;
        private System.Timers.Timer timPend;

        //更新flash
        private bool bUflash;
        private ManualResetEvent resetEventUflash;
        private System.Timers.Timer timUflash;

        //nvds操作
        private bool bPnvds;
        private ManualResetEvent resetEventPnvds;
        private System.Timers.Timer timPnvds;

        //efuse操作
        private bool bPefuse;
        private ManualResetEvent resetEventPefuse;
        private System.Timers.Timer timPefuse;

        //spi flash 设置
        private bool bCflash;
        private ManualResetEvent resetEventCflash;
        private System.Timers.Timer timCflash;

        //获取Flash ID
        private bool bFlashId;
        private ManualResetEvent resetEventFlashId;
        private System.Timers.Timer timFlashId;

        //读写寄存器
        private bool bRwReg;
        private ManualResetEvent resetEventRwReg;
        private System.Timers.Timer timRwReg;

        //掉电保存
        private bool bCopyFlash;
        private ManualResetEvent resetEventCopyFlash;
        private System.Timers.Timer timCopyFlash;

        //续命
        private bool bResume;
        private ManualResetEvent resetEventResume;
        private System.Timers.Timer timResume;

        //Aspen专有命令
        private bool bJump;
        private ManualResetEvent resetEventJump;
        private System.Timers.Timer timJump;
        private bool bPotp;
        private ManualResetEvent resetEventPotp;
        private System.Timers.Timer timPotp;


        //GU自测专有命令
        private bool bRssi;
        private ManualResetEvent resetEventRssi;
        private System.Timers.Timer timRssi;

        private bool bXo;
        private ManualResetEvent resetEventXo;
        private System.Timers.Timer timXo;

        private bool bGuResetDut;
        private ManualResetEvent resetEventGuResetDut;
        private System.Timers.Timer timGuResetDut;

        private bool bSram;
        private ManualResetEvent resetEventSram;
        private System.Timers.Timer timSram;

        //开始运行
        private bool bDutStart;
        private ManualResetEvent resetEventDutStart;
        private System.Timers.Timer timDutStart;

        //读取配置区域内容
        private bool bSysCfg;
        private ManualResetEvent resetEventSysCfg;
        private System.Timers.Timer timSysCfg;
        /// <summary>
        /// The single port every method here reads and writes. The SetSeriaPara overloads apply its
        /// settings, and OpenSeriaPort opens it.
        /// </summary>
        public SerialPort SerialPortMain = new SerialPort();
        /// <summary>
        /// The last DFU reply frame; each request reads its answer from the payload.
        /// </summary>
        public DfuEventNotifier dfuReply = new DfuEventNotifier();
        /// <summary>
        /// HeightRcvPackage publishes this with the hex dump of each checksum-valid frame.
        /// </summary>
        public UiEventNotifier UiEvent = new UiEventNotifier();
        public uint RegValue = 0;

        /// <summary>
        /// Thread started by OpenSeriaPort. On the StartDataTask path it only launches the task and
        /// returns; on the other path it runs the polling loop until the port closes.
        /// </summary>
        private Thread SeriaThread = null;


        /// <summary>
        /// Resets the shared ring indexes and allocates fresh buffers, which also empties anything
        /// a previous instance held, because those members are static. It sets the handshake
        /// pacing, the default hex display modes and the per-command events and timers, but leaves
        /// the port closed and unconfigured.
        /// </summary>
        public SeriaDataPro()
        {
            RxIdx = 0;
            ProcIdx = 0;
            SaveProIdx = 0;
            SaveIdx = 0;
            RevBuffer = new byte[MAX_REV_LENGTH];
            SaveBuffer = new byte[MAX_REV_LENGTH];
            SendBuffer = new byte[MAX_SEND_LENGTH];

            AspenInRxIdx = 0;
            AspenInBuffer = new byte[MAX_REV_LENGTH];

            tokenSource = new CancellationTokenSource();
            resetEvent = new ManualResetEvent(false);
            token = tokenSource.Token;
            // _interval and time_ms together let the resend loop send until send_idx exceeds 3000
            // / 15 = 200, which is roughly three seconds of handshake attempts.
            _interval = 15;
            time_ms = 3000;
            bInited = false;
            UartEvent = new UartEventNotifier();
            UartSendEvent = new UartEventNotifier();
            revMode = Const.REV_HEX;
            sendMode = Const.SEND_HEX;//HEX
            bSaveDataStream = false;
            // Initial value only. SaveSeriaStream replaces it with a file under DebugLog on each
            // write.
            SeriaStreamPath = Application.StartupPath + "\\Dbg\\";

            bNewDataThread = true;

            ResetEventInit();

        }
        /// <summary>
        /// Shows a modal error form centred on its parent. ShowDialog blocks the calling thread
        /// until the user closes the form.
        /// </summary>
        private void ShowErrInfo(string errinfo)
        {
            ErrForm errhint = new ErrForm(errinfo);
            errhint.StartPosition = FormStartPosition.CenterParent;
            errhint.ShowDialog();
        }


        /// <summary>
        /// Copies the five text values into a new UserSetSeria as given, without parsing or
        /// checking them.
        /// </summary>
        public UserSetSeria GetUserSetSeria(string portname, string rate, string databit, string parity, string stopbit)
        {
            UserSetSeria seriasetpara = new UserSetSeria();
            seriasetpara.stUartPara.strPortName = portname;
            seriasetpara.stUartPara.strBaudRate = rate;
            seriasetpara.stUartPara.strDataBits = databit;
            seriasetpara.stUartPara.strStopBits = stopbit;
            seriasetpara.stUartPara.strParity = parity;

            return seriasetpara;
        }
        /// <summary>
        /// Closes the port before changing anything, because SerialPort does not allow a port-name
        /// change while it is open. An empty name picks the first port the system lists and runs at
        /// 921600 baud; both branches use 8 data bits, no parity and one stop bit. The baud text
        /// must parse as an integer, or Convert throws to the caller.
        /// </summary>
        public void SetSeriaPara(string portname, string baudrate)
        {
            SerialPortMain.Close();
            if (portname != "")
            {
                SerialPortMain.PortName = portname;
                SerialPortMain.BaudRate = Convert.ToInt32(baudrate);
                SerialPortMain.DataBits = 8;
                SerialPortMain.Parity = Parity.None;
                SerialPortMain.StopBits = StopBits.One;
            }
            else
            {
                // Takes only the first listed name. With no ports the loop body never runs, and
                // PortName keeps its previous value.
                foreach (string s in SerialPort.GetPortNames())
                {
                    SerialPortMain.PortName = s;
                    break;
                }
                SerialPortMain.BaudRate = 921600;
                SerialPortMain.DataBits = 8;
                SerialPortMain.Parity = Parity.None;
                SerialPortMain.StopBits = StopBits.One;
            }
            // First configuration only. This overload attaches SerialDataReceived, the variant
            // that also restarts the GData timers, and StartDataProInit creates the processing
            // timer and token that OpenSeriaPort relies on.
            if (!bInited)
            {
                SerialPortMain.DataReceived += new SerialDataReceivedEventHandler(SerialDataReceived);
                SerialPortMain.ReadTimeout = 100;
                SerialPortMain.ReadBufferSize = 102400;
                SerialPortMain.WriteBufferSize = 102400;
                StartDataProInit();
                bInited = true;
            }
        }

        /// <summary>
        /// Applies saved settings when para is non-null and marked valid; otherwise it falls back
        /// to the first listed port at 115200 baud, 8N1. On the first call this overload attaches
        /// NewSerialDataReceived, so whichever overload runs first fixes the receive handler for
        /// the object's lifetime.
        /// </summary>
        public void SetSeriaPara(UserSetSeria para)
        {
            if ((para != null) && (para.strParaValid == "true"))
            {
                SerialPortMain.Close();
                SerialPortMain.PortName = para.stUartPara.strPortName;
                // Both values are parsed with Convert.ToInt32, which throws on non-numeric text;
                // this method does not catch it.
                int br = Convert.ToInt32(para.stUartPara.strBaudRate);
                int Dbit = Convert.ToInt32(para.stUartPara.strDataBits);

                SerialPortMain.BaudRate = br;
                SerialPortMain.DataBits = Dbit;
                SerialPortMain.DtrEnable = para.stUartPara.bDtrEnable;
                SerialPortMain.RtsEnable = para.stUartPara.bRtsEnable;
                // Stop-bit text must be exactly "1", "1.5" or "2". Anything else shows an error
                // dialog and leaves the previous StopBits in place.
                switch (para.stUartPara.strStopBits)
                {
                    case "1":
                        SerialPortMain.StopBits = StopBits.One;
                        break;
                    case "1.5":
                        SerialPortMain.StopBits = StopBits.OnePointFive;
                        break;
                    case "2":
                        SerialPortMain.StopBits = StopBits.Two;
                        break;
                    default:
                        ShowErrInfo("Para error !");
                        break;
                }

                // Unrecognised parity text silently falls back to None, unlike stop bits, which
                // show an error.
                switch (para.stUartPara.strParity)
                {
                    case "None":
                        SerialPortMain.Parity = Parity.None;
                        break;
                    case "Odd":
                        SerialPortMain.Parity = Parity.Odd;
                        break;
                    case "Even":
                        SerialPortMain.Parity = Parity.Even;
                        break;
                    case "Mark":
                        SerialPortMain.Parity = Parity.Mark;
                        break;
                    case "Space":
                        SerialPortMain.Parity = Parity.Space;
                        break;
                    default:
                        SerialPortMain.Parity = Parity.None;
                        break;
                }
            }
            else
            {
                // Fallback when no valid saved settings are passed. It asserts DTR and RTS, and
                // does not close the port first as the valid branch does.
                foreach (string s in SerialPort.GetPortNames())
                {
                    SerialPortMain.PortName = s;
                    break;
                }
                SerialPortMain.BaudRate = 115200;
                SerialPortMain.DataBits = 8;
                SerialPortMain.Parity = Parity.None;
                SerialPortMain.StopBits = StopBits.One;
                SerialPortMain.DtrEnable = true;
                SerialPortMain.RtsEnable = true;
            }

            if (!bInited)
            {
                SerialPortMain.DataReceived += new SerialDataReceivedEventHandler(NewSerialDataReceived);
                SerialPortMain.ReadTimeout = 100;
                SerialPortMain.ReadBufferSize = 102400;
                SerialPortMain.WriteBufferSize = 102400;

                StartDataProInit();
                bInited = true;
            }
        }

        /// <summary>
        /// Writes the port's current settings back into Global.usersets.seriacfg as text, the
        /// inverse of SetSeriaPara(UserSetSeria), and marks the record valid so the next load
        /// applies it. DTR and RTS states are not stored here, and exceptions only reach the error
        /// log.
        /// </summary>
        public void SaveUserSetSeria()
        {
            try
            {
                switch (SerialPortMain.Parity)
                {
                    case Parity.None:
                        Global.usersets.seriacfg.stUartPara.strParity = "None";
                        break;
                    case Parity.Odd:
                        Global.usersets.seriacfg.stUartPara.strParity = "Odd";
                        break;
                    case Parity.Even:
                        Global.usersets.seriacfg.stUartPara.strParity = "Even";
                        break;
                    case Parity.Mark:
                        Global.usersets.seriacfg.stUartPara.strParity = "Mark";
                        break;
                    case Parity.Space:
                        Global.usersets.seriacfg.stUartPara.strParity = "Space";
                        break;
                    default:
                        ShowErrInfo("Para error !");
                        break;
                }
                switch (SerialPortMain.StopBits)
                {
                    case StopBits.One:
                        Global.usersets.seriacfg.stUartPara.strStopBits = "1";
                        break;
                    case StopBits.OnePointFive:
                        Global.usersets.seriacfg.stUartPara.strStopBits = "1.5";
                        break;
                    case StopBits.Two:
                        Global.usersets.seriacfg.stUartPara.strStopBits = "2";
                        break;
                    default:
                        ShowErrInfo("Para error !");
                        break;
                }
                Global.usersets.seriacfg.strParaValid = "true";
                Global.usersets.seriacfg.stUartPara.strPortName = SerialPortMain.PortName;
                Global.usersets.seriacfg.stUartPara.strBaudRate = Convert.ToString(SerialPortMain.BaudRate);
                Global.usersets.seriacfg.stUartPara.strDataBits = Convert.ToString(SerialPortMain.DataBits);

            }
            catch (Exception ex)
            {
                DebugCheck.WriteErrLog("SaveUserSetSeria", ex);
            }
        }

        public bool OpenSeriaPort(byte cmd)
        {
            if (!SerialPortMain.IsOpen)
            {
                try
                {
                }
                catch (Exception ex)
                {
                    DebugCheck.WriteErrLog("OpenSeriaPort", ex);
                    return false;
                }



                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Runs on a timer thread. It wakes the processing loop and then restarts the one-shot
        /// timer, so the next tick is scheduled only after this handler has finished and ticks do
        /// not pile up.
        /// </summary>
        private void DataProTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                resetEventData.Set();
                DataProTimer.Start();
            }
            catch (Exception ex)
            {
                DebugCheck.WriteErrLog("RevDataTimer_Elapsed", ex);
            }
        }

        /// <summary>
        /// 初始化DFU数据发送进程的线程管理工具类
        /// </summary>
        public void StartDataProInit()
        {
            // Builds the 1 ms one-shot tick timer, left stopped until OpenSeriaPort starts it,
            // together with a fresh token and event for the processing loop. SetSeriaPara calls
            // this once, on its first run.
            DataProTimer = new System.Timers.Timer();
            DataProTimer.AutoReset = false;
            DataProTimer.Enabled = false;
            DataProTimer.Interval = 1;
            DataProTimer.Elapsed += new System.Timers.ElapsedEventHandler(DataProTimer_Elapsed);

            tokenSourceData = new CancellationTokenSource();
            resetEventData = new ManualResetEvent(false);
            tokenData = tokenSourceData.Token;
        }

        /// <summary>
        /// SendDataTask相关函数，使SendDataTask继续执行
        /// </summary>
        public void ContinueDataPro()
        {
            // Lets the processing loop run one more pass, the same effect as a timer tick.
            resetEventData.Set();
        }

        /// <summary>
        /// 关闭SendDataTask线程
        /// </summary>
        public void CancelDataPro()
        {
            // Cancels the token, so the loop returns and disposes its event at its next check,
            // then aborts the thread StartDataPro created, if there is one.
            tokenSourceData.Cancel();
            if (data_pro_thread != null)
                data_pro_thread.Abort();
        }

        private Thread data_pro_thread = null;
        /// <summary>
        /// 开启SendDataTask发送线程
        /// </summary>
        public void StartDataPro()
        {
            // Runs StartDataTask on a new thread. That thread only launches the task and then
            // ends.
            data_pro_thread = new Thread(new ThreadStart(() => StartDataTask()));
            data_pro_thread.Start();
        }

        /// <summary>
        /// SendDataTask相关函数，暂停SendDataTask
        /// </summary>
        public void PauseDataPro()
        {
            // Resets the wake-up event, so the loop blocks at its next WaitOne until the timer or
            // ContinueDataPro sets it again.
            resetEventData.Reset();
        }

        /// <summary>
        /// DFUDataPro的具体执行函数
        /// </summary>
        public bool ExecuteDataPro()
        {
            // Mono never raises DataReceived, so the port is drained here instead.
            if (bMonoRuntime && SerialPortMain.IsOpen)
                NewSerialDataReceived(SerialPortMain, EventArgs.Empty);
            // Exactly one parser consumes the buffered bytes per pass, chosen by configuration in
            // this order of priority: GLog, then GData, then the DFU frame parser. The return
            // value reports whether the port is still open, so the loop can stop.
            if (Global.usersets.glogcfg.bGLog)
                Global.glog_parser.GLogRcvPackage();
            else if (Global.usersets.seriacfg.bGData)
                Global.gdata_parser.NewGDataRcvPackage();
            else
                DFURcvPackage();
            if (!SerialPortMain.IsOpen)
                return false;
            else
                return true;
        }

        /// <summary>
        /// 开启SendDataTask发送线程
        /// </summary>
        public void StartDataTask()
        {
            Task.Factory.StartNew(() =>
            {
                // Runs until the port closes. Cancellation is tested before and after the wait, so
                // a cancel issued while the loop is blocked ends it at the next wake-up instead of
                // running one more parser pass. On cancellation the loop disposes its own event.
                while (SerialPortMain.IsOpen)
                {
                    if (tokenData.IsCancellationRequested)
                    {
                        resetEventData.Dispose();
                        return;
                    }
                    resetEventData.WaitOne();
                    // Resetting right after the wait makes each Set produce exactly one pass,
                    // instead of letting the loop run freely.
                    resetEventData.Reset();

                    if (tokenData.IsCancellationRequested)
                    {
                        resetEventData.Dispose();
                        return;
                    }

                    // ExecuteDataPro returns false once the port has closed. The event is then
                    // reset, and the while condition ends the loop.
                    if (!ExecuteDataPro())
                    {
                        PauseDataPro();
                    }
                    Thread.Sleep(1);

                }
            }, tokenData);
        }

        /// <summary>
        /// Opens the port with fresh read and write indexes for RevBuffer and AspenInBuffer,
        /// recreates the GLog parser and the GData display, and starts the processing path chosen
        /// by bNewDataThread. Returns false if the port is already open or if anything throws.
        /// SetSeriaPara must have run first, because it creates DataProTimer.
        /// </summary>
        public bool OpenSeriaPort()
        {
            if (!SerialPortMain.IsOpen)
            {
                try
                {
                    // Setting both ring indexes to 0 makes the ring read as empty, so bytes left
                    // over from an earlier session are not parsed again.
                    RxIdx = 0;
                    ProcIdx = 0;
                    AspenInRxIdx = 0;
                    SerialPortMain.Open();
                    Global.glog_parser = new GLogParse();
                    Global.GdataPro = new GDataDisplay();
                    if (bNewDataThread)
                    {
                        DataProTimer.Start();
                        // This thread only starts the task; the timer started just above then
                        // drives it.
                        SeriaThread = new Thread(new ThreadStart(StartDataTask));
                        SeriaThread.IsBackground = true;
                        SeriaThread.Start();
                    }
                    else
                    {
                        SeriaThread = new Thread(new ThreadStart(SeriaDataProc));
                        SeriaThread.IsBackground = true;
                        SeriaThread.Start();
                    }
                    Global.TotalRevCnt = 0;

                }
                catch (Exception ex)
                {
                    DebugCheck.WriteErrLog("OpenSeriaPort", ex);
                    return false;
                }



                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Closing the port ends both processing paths, because each loops only while IsOpen is
        /// true.
        /// </summary>
        public void CloseSeriaPort()
        {
            SerialPortMain.Close();
        }
        public bool CheckPortIsOpen()
        {
            if (SerialPortMain.IsOpen)
                return true;
            else
                return false;

        }

        /// <summary>
        /// Receive handler attached by SetSeriaPara(UserSetSeria), also called directly by
        /// ExecuteDataPro on Mono. It drains everything available into the RevBuffer ring at RxIdx,
        /// wrapping at MAX_REV_LENGTH. Example: with RxIdx 511990 and 20 new bytes, the wrapping
        /// branch puts 10 bytes at 511990..511999 and 10 at 0..9, and RxIdx becomes 512010 % 512000
        /// = 10.
        /// </summary>
        private void NewSerialDataReceived(object sender, EventArgs e)
        {
            try
            {
                int i = 0;
                // Loops because more bytes can arrive while the previous chunk is being copied.
                while (SerialPortMain.BytesToRead > 0)
                {
                    int len = 0;
                    byte[] rxBuf = new byte[SerialPortMain.BytesToRead];
                    len = SerialPortMain.Read(rxBuf, 0, rxBuf.Length);
                    if (len <= 0)
                        break;
                    // Fast path when the chunk fits before the buffer end, including exactly
                    // reaching it; RxIdx then wraps to 0 below.
                    if ((RxIdx + len) <= MAX_REV_LENGTH)
                        rxBuf.CopyTo(RevBuffer, RxIdx);
                    else
                    {
                        for (i = 0; i < len; i++)
                        {
                            RevBuffer[(RxIdx + i) % RevBuffer.Length] = rxBuf[i];
                        }

                    }
                    RxIdx += len;
                    RxIdx = RxIdx % MAX_REV_LENGTH;
                    Global.TotalRevCnt += len;

                }
            }
            catch (Exception ex)
            {
                DebugCheck.WriteErrLog("NewSerialDataReceived", ex);
            }
        }
        /// <summary>
        /// Receive handler attached by SetSeriaPara(string, string). It fills the ring exactly as
        /// NewSerialDataReceived does and, for each chunk read, also clears Global.bPushFlag and
        /// restarts the GData parser's two receive timers.
        /// </summary>
        private void SerialDataReceived(object sender, EventArgs e)
        {
            try
            {
                int i = 0;
                while (SerialPortMain.BytesToRead > 0)
                {
                    Global.bPushFlag = false;
                    Global.gdata_parser.StartRevTimerRN();
                    Global.gdata_parser.StartRevResetTimerRN();
                    int len = 0;
                    byte[] rxBuf = new byte[SerialPortMain.BytesToRead];
                    len = SerialPortMain.Read(rxBuf, 0, rxBuf.Length);
                    if (len <= 0)
                        break;
                    if ((RxIdx + len) <= MAX_REV_LENGTH)
                        rxBuf.CopyTo(RevBuffer, RxIdx);
                    else
                    {
                        for (i = 0; i < len; i++)
                        {
                            RevBuffer[(RxIdx + i) % RevBuffer.Length] = rxBuf[i];
                        }

                    }
                    RxIdx += len;
                    RxIdx = RxIdx % MAX_REV_LENGTH;
                    Global.TotalRevCnt += len;

                }
            }
            catch (Exception ex)
            {
                DebugCheck.WriteErrLog("SerialDataReceived", ex);
            }
        }

        /// <summary>
        /// Moves unread bytes from RevBuffer into dest_buf, starting at offset, until the ring is
        /// empty or dest_buf is full, and returns how many it moved; each moved byte is also
        /// appended to the SaveBuffer ring. Example: ProcIdx 511999 and RxIdx 2 move three bytes,
        /// from indexes 511999, 0 and 1, leaving ProcIdx at 2. The writer never looks at ProcIdx,
        /// so data must be drained before 512000 bytes accumulate.
        /// </summary>
        public int GetDataFromSerial(byte[] dest_buf, int offset)
        {
            try
            {
                int i = 0;
                while (true)
                {
                    if ((ProcIdx == RxIdx) || ((offset + i) >= dest_buf.Length))
                        break;
                    dest_buf[offset + i] = RevBuffer[ProcIdx];
                    SaveBuffer[SaveIdx] = RevBuffer[ProcIdx];
                    i++;
                    ProcIdx = (ProcIdx + 1) % RevBuffer.Length;
                    SaveIdx = (SaveIdx + 1) % SaveBuffer.Length;
                }
                return i;
            }
            catch (Exception ex)
            {
                // On an exception the error goes to the console and the method reports zero bytes
                // moved, even if some were already copied.
                DebugInfo("Log_Info:   " + ex.Message + "\r\n");
                DebugInfo("Log_Info:   " + ex.StackTrace + "\r\n");
                return 0;
            }

        }

        /// <summary>
        /// Drains the copy kept in SaveBuffer, from SaveProIdx up to SaveIdx, into dest_buf at
        /// offset. It stops under the same rules as GetDataFromSerial and returns the count, or 0
        /// after logging an exception.
        /// </summary>
        public int GetSaveData(byte[] dest_buf, int offset)
        {
            try
            {
                int i = 0;
                while (true)
                {
                    if ((SaveProIdx == SaveIdx) || ((offset + i) >= dest_buf.Length))
                        break;
                    dest_buf[offset + i] = SaveBuffer[SaveProIdx];
                    i++;
                    SaveProIdx = (SaveProIdx + 1) % SaveBuffer.Length;
                }
                return i;
            }
            catch (Exception ex)
            {
                DebugCheck.WriteErrLog("GetSaveData", ex);
                return 0;
            }

        }

        /// <summary>
        /// Sends raw bytes after publishing them on UartSendEvent and logging them. The display
        /// text comes first: in hex mode each of the first len bytes becomes two digits and a
        /// space, so {0x01, 0xAB} shows as "01 AB "; otherwise the whole of pData is decoded as
        /// UTF-8 or GB2312 according to settings. With the port closed it shows an error dialog
        /// instead.
        /// </summary>
        public void SendSerialData(byte[] pData, int len)
        {
            try
            {
                if (SerialPortMain.IsOpen)
                {
                    string strSend = "";
                    if (sendMode == Const.SEND_HEX)//hex
                    {
                        for (int i = 0; i < len; i++)
                        {
                            strSend += pData[i].ToString("X2");
                            strSend += " ";
                        }
                    }
                    else
                    {
                        if (Global.usersets.seriacfg.bUtf8)
                            strSend += Encoding.UTF8.GetString(pData);
                        else
                            strSend += Encoding.GetEncoding("gb2312").GetString(pData);
                    }
                    // DataArray is a fresh copy, so later changes to pData do not alter what
                    // subscribers received.
                    UartSendEvent.DataArray = new byte[len];
                    for (int i = 0; i < len; i++)
                        UartSendEvent.DataArray[i] = pData[i];
                    UartSendEvent.EventType = 0;
                    UartSendEvent.Str = strSend;
                    Global.eventAggregator.Publish(UartSendEvent);
                    SaveSeriaStream(strSend, Const.SEND);

                    // Caps the written length at the array size.
                    len = (len > pData.Length) ? pData.Length : len;
                    // Subscribers and the log run before this point, so the port is tested again
                    // right before writing.
                    if (SerialPortMain.IsOpen)
                    {
                        SerialPortMain.Write(pData, 0, len);
                        Global.TotalSendCnt += len;
                    }

                }
                else
                {
                    ShowErrInfo("Please open the seria port！");
                }


            }
            catch (Exception ex)
            {
                DebugCheck.WriteErrLog("SendSerialData", ex);
            }


        }

        /// <summary>
        /// Does nothing while the port is closed.
        /// </summary>
        public void set_rts_value(bool val)
        {
            if (SerialPortMain.IsOpen)
            {
                SerialPortMain.RtsEnable = val;
            }
        }


        /// <summary>
        /// Sends text entered by the user. With bhex, space-separated hex pairs are parsed by
        /// StringPro.HexStringToByte; otherwise StringPro.StringToByte converts the text. With
        /// bnewline, CR LF (0x0D 0x0A) is added to the published copy and written in a second
        /// Write, and both writes count toward TotalSendCnt. The published Str is the original
        /// input text.
        /// </summary>
        public void SendUartStrData(string strSend, bool bhex, bool bnewline)
        {
            try
            {
                int i = 0;
                byte[] pData = null;
                byte[] pDatanewline = null;
                if (SerialPortMain.IsOpen)
                {
                    if (bhex)
                        pData = StringPro.HexStringToByte(strSend, " ");
                    else
                        pData = StringPro.StringToByte(strSend);
                    if (bnewline)
                    {
                        pDatanewline = new byte[2];
                        pDatanewline[0] = 0x0d;
                        pDatanewline[1] = 0x0a;
                    }
                    if (bnewline)
                    {
                        UartSendEvent.DataArray = new byte[pData.Length + 2];
                        for (i = 0; i < pData.Length; i++)
                            UartSendEvent.DataArray[i] = pData[i];
                        UartSendEvent.DataArray[i++] = 0x0D;
                        UartSendEvent.DataArray[i++] = 0x0A;
                    }
                    else
                    {
                        UartSendEvent.DataArray = new byte[pData.Length];
                        for (i = 0; i < pData.Length; i++)
                            UartSendEvent.DataArray[i] = pData[i];
                    }

                    UartSendEvent.EventType = 0;
                    UartSendEvent.Str = strSend;
                    Global.eventAggregator.Publish(UartSendEvent);
                    SaveSeriaStream(strSend, Const.SEND);
                    if (SerialPortMain.IsOpen)
                    {
                        SerialPortMain.Write(pData, 0, pData.Length);
                        Global.TotalSendCnt += pData.Length;
                        if (bnewline)
                        {
                            SerialPortMain.Write(pDatanewline, 0, 2);
                            Global.TotalSendCnt += 2;
                        }
                    }

                }
                else
                {
                    // With timed sending enabled, a closed port is skipped silently, so a
                    // repeating send raises no dialog on each tick.
                    if (!Global.usersets.seriacfg.bTimerSend)
                        ShowErrInfo("Please open the seria port！");
                }
            }
            catch (Exception ex)
            {
                DebugCheck.WriteErrLog("SendUartData", ex);
            }
        }
        /// <summary>
        /// Writes len bytes of pbuf from offset; the command frames all go out through here. A
        /// second caller arriving during a write gets false at once and its bytes are dropped, not
        /// queued. Most command methods ignore this result, so a dropped frame shows up as a 3000
        /// ms timeout. The debug line prints the whole of pbuf in hex when len is below 500.
        /// </summary>
        public bool SendPureData(byte[] pbuf, int offset, int len)
        {
            try
            {
                bool bRet = false;
                // Exchange returns the old value: 0 means this call took the flag, and 1 means
                // another call holds it.
                if (System.Threading.Interlocked.Exchange(ref inSendPureData, 1) == 0)
                {

                    if (SerialPortMain.IsOpen)
                    {
                        if (len < 500)
                            DebugInfo(System.DateTime.Now.ToString("HH:mm:ss fff") + "  TxData : " + GoodixBle.StringPro.GetArrayLog(pbuf));
                        else
                            DebugInfo(System.DateTime.Now.ToString("HH:mm:ss fff") + "  TxData  ");
                        SerialPortMain.Write(pbuf, offset, len);
                        Global.TotalSendCnt += len;
                        bRet = true;
                    }
                    else
                        bRet = false;
                    System.Threading.Interlocked.Exchange(ref inSendPureData, 0);
                }
                else
                {
                    DebugInfo("SendPureData : Busy");
                    bRet = false;
                }
                return bRet;
            }
            catch (Exception ex)
            {
                DebugCheck.WriteErrLog("SendPureData", ex);
                return false;
            }
        }


        /// <summary>
        /// Debug output goes only to the console.
        /// </summary>
        private void DebugInfo(string strInfo)
        {
            Console.WriteLine(strInfo);
        }
        /// <summary>
        /// The same guarded write as SendPureData, but with its own busy flag and without adding to
        /// TotalSendCnt. EnterDfu clears this flag before starting the handshake.
        /// </summary>
        public bool SendData(byte[] pbuf, int offset, int len)
        {
            try
            {
                bool bRet = false;
                if (System.Threading.Interlocked.Exchange(ref inSendData, 1) == 0)
                {
                    if (SerialPortMain.IsOpen)
                    {
                        DebugInfo(System.DateTime.Now.ToString("HH:mm:ss fff") + "  TxData : " + GoodixBle.StringPro.GetArrayLog(pbuf, false));
                        SerialPortMain.Write(pbuf, offset, len);

                        bRet = true;
                    }
                    else
                        bRet = false;
                    System.Threading.Interlocked.Exchange(ref inSendData, 0);
                }
                else
                {
                    DebugInfo(System.DateTime.Now.ToString("HH:mm:ss fff") + "  SendData : Busy");
                    bRet = false;
                }
                return bRet;
            }
            catch (Exception ex)
            {
                DebugCheck.WriteErrLog("SendData", ex);
                return false;
            }
        }

        /// <summary>
        /// Polling alternative to StartDataTask: it runs one parser pass every 10 ms until the port
        /// closes. It calls GDataRcvPackage where the timer path calls NewGDataRcvPackage.
        /// </summary>
        public void SeriaDataProc()
        {
            while (SerialPortMain.IsOpen)
            {
                if (Global.usersets.glogcfg.bGLog)
                    Global.glog_parser.GLogRcvPackage();
                else if (Global.usersets.seriacfg.bGData)
                    Global.gdata_parser.GDataRcvPackage();
                else
                    DFURcvPackage();
                Thread.Sleep(10);
            }
            Thread.Sleep(10);
        }

        /// <summary>
        /// Shifts len bytes that start at offset down to index 0, zeroing each source slot after
        /// reading it; offset 0 does nothing, and len is clipped to what lies past offset. Copying
        /// upward from index 0 keeps the overlapping move correct. Example: {A,B,C,D,E} with offset
        /// 2 and len 3 becomes {C,D,E,0,0}.
        /// </summary>
        public void BufMove(byte[] pData, int offset, int len)
        {
            if (offset == 0)
                return;
            len = (len > (pData.Length - offset)) ? (pData.Length - offset) : len;
            for (int i = 0; i < len; i++)
            {
                pData[i] = pData[offset + i];
                pData[offset + i] = 0;
            }
        }

        /// <summary>
        /// Sums len bytes from offset as unsigned values and stores the low 16 bits little-endian
        /// in pCk[0] and pCk[1]; carries above 16 bits are dropped. Example: 300 bytes of 0xFF sum
        /// to 76500 = 0x12AD4, which gives pCk {0xD4, 0x2A}.
        /// </summary>
        public void CalcCheckSum(byte[] pData, int offset, int len, byte[] pCk)
        {
            pCk[0] = 0;
            pCk[1] = 0;

            int checksum = 0;
            for (int i = 0; i < len; i++)
            {
                checksum += pData[offset + i];
            }
            pCk[0] = (byte)(checksum & 0xFF);
            pCk[1] = (byte)((checksum >> 8) & 0xFF);
        }

        /// <summary>
        /// Wakes the waiter for the reply's frame type by calling its ResCallback. A payload whose
        /// first byte is 0x02 is dropped here, so the waiting request ends by timeout even though
        /// dfuReply already holds that frame. Frame types without a case, and 0x3333, wake nothing.
        /// </summary>
        private void UpdateRes(DfuPackage dfuEventNotify)
        {
            if (dfuEventNotify.payloadbuf[0] == 0x02)//应答出错,不处理
                return;

            switch (dfuEventNotify.FrameType)
            {
                case Const.BLE_DFU_GET_INFO:
                    GetInfoResCallback();
                    break;
                case Const.BLE_DFU_RESET:
                    ResetResCallback();
                    break;
                case Const.BLE_DFU_RAM_WRITE:
                    WramResCallback();
                    break;
                case Const.BLE_DFU_RAM_READ:
                    RramResCallback();
                    break;
                case Const.BLE_DFU_FLASH_DUMP:
                    DflashResCallback();
                    break;
                case Const.BLE_DFU_FLASH_ERASE:
                    EflashResCallback();
                    break;
                case Const.BLE_DFU_PROGRAM_START:
                    PstartResCallback();
                    break;
                case Const.BLE_DFU_PROGRAM_FLASH:
                    PflashResCallback();
                    break;
                case Const.BLE_DFU_PROGRAM_END:
                    PendResCallback();
                    break;
                case Const.BLE_DFU_FLASH_UPDATE:
                    UflashResCallback();
                    break;

                case BLE_DFU_PROGRAM_CONFIG:
                    SysCfgResCallback();
                    break;
                case Const.BLE_DFU_PROGRAM_NVDS:
                    PnvdsResCallback();
                    break;
                case Const.BLE_DFU_PROGRAM_EFUSE:
                    PefuseResCallback();
                    DebugInfo(DateTime.Now.ToString("HH:mm:ss fff") + " AckStation = BLE_DFU_PROGRAM_EFUSE_ACK_SUCC");
                    break;
                case Const.BLE_DFU_FLASH_CFG:
                    CflashResCallback();
                    break;
                case Const.BLE_DFU_FLASH_ID:
                    FlashIdResCallback();
                    break;
                case Const.BLE_DFU_REG_RW:
                    RwRegResCallback();
                    break;
                case Const.BLE_DFU_FLASH_COPY:
                    CopyFlashResCallback();
                    break;
                case Const.BLE_DFU_DEV_RESUME:
                    ResumeResCallback();
                    DebugInfo(DateTime.Now.ToString("HH:mm:ss fff") + " AckStation = BLE_DFU_DEV_RESUME_ACK_SUCC");
                    break;
                case Const.BLE_DFU_JUMP:
                    JumpResCallback();
                    break;
                case Const.BLE_DFU_PROGRAM_OTP:
                    PotpResCallback();
                    break;
                case 0x3333:
                    break;
                // 0x4444 is the reply reset_chip waits for after its register writes.
                case 0x4444:
                    DutStartResCallback();
                    break;
                case Const.PLT_RSSI:
                    RssiResCallback();
                    break;
                case Const.PLT_CRYS_CALI:
                    XoResCallback();
                    break;
                case Const.PLT_RESET_DUT:
                    GuResetDutResCallback();
                    break;
                case Const.PLT_SRAM_TEST:
                    SramResCallback();
                    break;

                default:
                    break;
            }
        }
        /// <summary>
        /// Frame parser for the DFU link. It pulls new bytes into AspenInBuffer, then repeatedly
        /// finds the header pair, reads the little-endian type and length, checks the 16-bit sum of
        /// type, length and payload against the two trailing bytes, and on a match stores the frame
        /// in dfuReply and calls UpdateRes. Example: 44 47 01 00 01 00 01 03 00 is type 1, length
        /// 1, payload {01}; the sum 1+0+1+0+1 = 3 matches the checksum 03 00.
        /// </summary>
        public void DFURcvPackage()
        {
            // Outcome of one loop pass: incomplete frame, good frame or bad checksum. The value
            // carries over between passes, and 0 means no pass has set it yet.
            const int REV_PKG_INTEGRITY = 1;
            const int REV_PKG_OK = 2;
            const int REV_PKG_BAD = 3;
            int offset = 0, pkgState = 0;
            string str;
            // New bytes are appended after the AspenInRxIdx bytes already held from index 0.
            AspenInRxIdx += GetDataFromSerial(AspenInBuffer, AspenInRxIdx);
            // Loops while a minimum-size frame could still be present. Each pass discards at least
            // the bytes before the header it found.
            while (AspenInRxIdx >= DFU_REVPKG_MINLEN)
            {
                offset = 0;
                // Stops at the first header pair. With no header, offset ends on the last byte,
                // which is kept because it may be the first half of a header split across reads.
                for (; offset < (AspenInRxIdx - 1); ++offset)
                {
                    if ((AspenInBuffer[offset] == BLE_DFU_D && AspenInBuffer[offset + 1] == BLE_DFU_G))
                    {
                        break;
                    }
                }
                // With fewer than eight bytes from the header, nothing is parsed and the shift
                // below only drops the bytes before it.
                if ((AspenInRxIdx - offset) >= DFU_REVPKG_MINLEN)
                {
                    // Type and length are little-endian: bytes 02 00 read as 2, and bytes 10 01
                    // read as 0x0110 = 272.
                    int frametype = AspenInBuffer[offset + 2] | (AspenInBuffer[offset + 3] << 8);
                    int frameLen = AspenInBuffer[offset + 4] | (AspenInBuffer[offset + 5] << 8);
                    // A declared length over 1500 is treated as 1, so a corrupt length field
                    // cannot make the parser wait for a huge frame; the checksum test over the
                    // assumed frame then decides.
                    if (frameLen > 1500)
                        frameLen = 1;
                    // A handshake reply counts one byte more than its length field declares. It is
                    // acknowledged here, once eight bytes from its header are buffered: the resend
                    // loop is paused and EnterDfu is released.
                    if (frametype == BLE_DFU_ISP_CHECK)//ISP应答
                    {
                        frameLen++;
                        DebugInfo(DateTime.Now.ToString("HH:mm:ss fff") + " AckStation = BLE_DFU_ISP_CHECK_ACK_SUCC");
                        PauseSend();
                        IspResCallback();
                    }
                    // Incomplete frame: the loop ends after dropping the bytes before the header
                    // and waits for more input. Example: a declared length of 16 needs 24 bytes
                    // from the header.
                    if ((0 == AspenInRxIdx) || ((offset + frameLen + DFU_REVPKG_MINLEN) > AspenInRxIdx))
                    {
                        pkgState = REV_PKG_INTEGRITY;
                    }
                    else
                    {
                        byte[] ck = new byte[2];
                        byte ckl, ckh;
                        // The checksum sits in the last two bytes of the frame, low byte first.
                        ckl = AspenInBuffer[offset + frameLen + DFU_REVPKG_MINLEN - 2];
                        ckh = AspenInBuffer[offset + frameLen + DFU_REVPKG_MINLEN - 1];
                        // The sum covers frameLen + 4 bytes starting just after the header: type,
                        // length and payload.
                        CalcCheckSum(AspenInBuffer, offset + 2, (frameLen + DFU_REVPKG_MINLEN - 4), ck);
                        if ((ck[0] == ckl) && (ck[1] == ckh))
                        {
                            pkgState = REV_PKG_OK;
                            DfuPackage dfuEventNotify = new DfuPackage();
                            dfuEventNotify.FrameType = frametype;
                            dfuEventNotify.FrameLen = frameLen;
                            dfuEventNotify.CheckSumH = ckh;
                            dfuEventNotify.CheckSumL = ckl;
                            // The payload starts six bytes after the header.
                            for (int i = 0; i < frameLen; i++)
                                dfuEventNotify.payloadbuf[i] = AspenInBuffer[offset + DFU_REVPKG_MINLEN - 2 + i];

                            // Hex dump of the whole frame, from header to checksum, kept as CurMsg
                            // for the command methods' result text.
                            str = "";
                            for (int i = 0; i < frameLen + DFU_REVPKG_MINLEN; i++)
                            {
                                str += AspenInBuffer[offset + i].ToString("X2");
                                str += " ";

                            }
                            str += "\r\n";
                            // Replaced with a new notifier whose payloadbuf is exactly frameLen
                            // long. Length tests such as GetBootInfo's 48 and read_all_efuse's 518
                            // check this length.
                            dfuReply = new DfuEventNotifier();
                            dfuReply.FrameType = dfuEventNotify.FrameType;
                            dfuReply.FrameLen = dfuEventNotify.FrameLen;
                            dfuReply.CurMsg = str;
                            dfuReply.payloadbuf = new byte[dfuEventNotify.FrameLen];
                            for (int i = 0; i < dfuEventNotify.FrameLen; ++i)
                                dfuReply.payloadbuf[i] = dfuEventNotify.payloadbuf[i];

                            dfuEventNotify.CurMsg = str;

                            // dfuReply is assigned before the callback sets the event, so the
                            // woken caller reads this frame.
                            UpdateRes(dfuEventNotify);
                            //ack arrived
                            offset += DFU_REVPKG_MINLEN + frameLen;

                        }
                        else
                        {
                            //bad package
                            pkgState = REV_PKG_BAD;
                            // Bad checksum: only the header pair is skipped before searching
                            // again, because a real header may lie inside the rejected bytes.
                            offset += 2;
                        }
                    }
                }

                // Drops the consumed or skipped bytes and moves the rest to index 0. Example: 30
                // held bytes with a 12-byte frame at offset 5 leave 13 bytes, starting at index 0.
                BufMove(AspenInBuffer, offset, AspenInRxIdx - offset);
                AspenInRxIdx -= offset;
                if (pkgState == REV_PKG_INTEGRITY)
                    break;
                if (pkgState != REV_PKG_OK)
                {
                    // Counts discarded bytes unless the last pass produced a good frame. Bytes
                    // dropped ahead of an incomplete frame are not counted, because that case has
                    // already left the loop.
                    Global.totalserialerrorcnt += offset;
                }
            }

        }

        /// <summary>
        /// The same frame parser as DFURcvPackage, with two differences. The handshake type only
        /// gets its extra length byte, with no early acknowledgement. Every checksum-valid frame
        /// pauses the handshake resend loop and publishes its hex dump through UiEvent before
        /// UpdateRes runs.
        /// </summary>
        public void HeightRcvPackage()
        {
            const int REV_PKG_INTEGRITY = 1;
            const int REV_PKG_OK = 2;
            const int REV_PKG_BAD = 3;
            int offset = 0, pkgState = 0;
            string str;
            AspenInRxIdx += GetDataFromSerial(AspenInBuffer, AspenInRxIdx);
            while (AspenInRxIdx >= DFU_REVPKG_MINLEN)
            {
                offset = 0;
                for (; offset < (AspenInRxIdx - 1); ++offset)
                {
                    if ((AspenInBuffer[offset] == BLE_DFU_D && AspenInBuffer[offset + 1] == BLE_DFU_G))
                    {
                        break;
                    }
                }
                if ((AspenInRxIdx - offset) >= DFU_REVPKG_MINLEN)
                {
                    int frametype = AspenInBuffer[offset + 2] | (AspenInBuffer[offset + 3] << 8);
                    int frameLen = AspenInBuffer[offset + 4] | (AspenInBuffer[offset + 5] << 8);
                    if (frameLen > 1500)
                        frameLen = 1;
                    if (frametype == BLE_DFU_ISP_CHECK)//ISP应答
                        frameLen++;
                    if ((0 == AspenInRxIdx) || ((offset + frameLen + DFU_REVPKG_MINLEN) > AspenInRxIdx))
                    {
                        pkgState = REV_PKG_INTEGRITY;
                    }
                    else
                    {
                        byte[] ck = new byte[2];
                        byte ckl, ckh;
                        ckl = AspenInBuffer[offset + frameLen + DFU_REVPKG_MINLEN - 2];
                        ckh = AspenInBuffer[offset + frameLen + DFU_REVPKG_MINLEN - 1];
                        CalcCheckSum(AspenInBuffer, offset + 2, (frameLen + DFU_REVPKG_MINLEN - 4), ck);
                        if ((ck[0] == ckl) && (ck[1] == ckh))
                        {
                            pkgState = REV_PKG_OK;
                            DfuPackage dfuEventNotify = new DfuPackage();
                            dfuEventNotify.FrameType = frametype;
                            dfuEventNotify.FrameLen = frameLen;
                            dfuEventNotify.CheckSumH = ckh;
                            dfuEventNotify.CheckSumL = ckl;
                            for (int i = 0; i < frameLen; i++)
                                dfuEventNotify.payloadbuf[i] = AspenInBuffer[offset + DFU_REVPKG_MINLEN - 2 + i];

                            str = "";
                            for (int i = 0; i < frameLen + DFU_REVPKG_MINLEN; i++)
                            {
                                str += AspenInBuffer[offset + i].ToString("X2");
                                str += " ";
                            }
                            DebugInfo(DateTime.Now.ToString("HH:mm:ss fff") + "             GetIspRes");
                            PauseSend();

                            UiEvent.EventType = 0;
                            UiEvent.info = str;
                            Global.eventAggregator.Publish(UiEvent);
                            str += "\r\n";
                            dfuReply = new DfuEventNotifier();
                            dfuReply.FrameType = dfuEventNotify.FrameType;
                            dfuReply.FrameLen = dfuEventNotify.FrameLen;
                            dfuReply.CurMsg = str;
                            dfuReply.payloadbuf = new byte[dfuEventNotify.FrameLen];
                            for (int i = 0; i < dfuEventNotify.FrameLen; ++i)
                                dfuReply.payloadbuf[i] = dfuEventNotify.payloadbuf[i];

                            dfuEventNotify.CurMsg = str;

                            UpdateRes(dfuEventNotify);
                            //ack arrived
                            offset += DFU_REVPKG_MINLEN + frameLen;
                        }
                        else
                        {
                            //bad package
                            pkgState = REV_PKG_BAD;
                            offset += 2;
                        }
                    }
                }
                BufMove(AspenInBuffer, offset, AspenInRxIdx - offset);
                AspenInRxIdx -= offset;
                if (pkgState == REV_PKG_INTEGRITY)
                    break;
                if (pkgState != REV_PKG_OK)
                {
                    Global.totalserialerrorcnt += offset;
                }
            }

        }


        /// <summary>
        /// When bSaveDataStream is on, appends text to
        /// DebugLog\&lt;port&gt;_&lt;yyyy_MM_dd&gt;_Rev.log or _Send.log under the application
        /// folder, creating the folder and file as needed. Received text is written as given; sent
        /// text gets the current time in front and a CRLF after. The file is opened and closed on
        /// each call.
        /// </summary>
        public void SaveSeriaStream(string strCurData, byte type)
        {
            if (bSaveDataStream)
            {
                string path = Application.StartupPath + "\\DebugLog";
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);
                if (type == Const.REV)
                    SeriaStreamPath = String.Format("{0}\\{1}_{2}_Rev.log", path, SerialPortMain.PortName, DateTime.Now.ToString("yyyy_MM_dd"));
                else
                    SeriaStreamPath = String.Format("{0}\\{1}_{2}_Send.log", path, SerialPortMain.PortName, DateTime.Now.ToString("yyyy_MM_dd"));
                if (!File.Exists(SeriaStreamPath))
                {
                    // File.Create returns an open stream; closing it at once frees the file for
                    // AppendText below.
                    File.Create(SeriaStreamPath).Close();

                }
                StringBuilder content = new StringBuilder();

                if (type == Const.REV)
                    content.Append(strCurData);
                else
                    content.Append(System.DateTime.Now.ToString() + ":  " + strCurData + "\r\n");
                using (StreamWriter sw = File.AppendText(SeriaStreamPath))
                {
                    sw.Write(content);
                    sw.Flush();
                    sw.Close();
                }
            }
        }

        /// <summary>
        /// Creates the event, flag and 3000 ms one-shot timer for each command kind and attaches
        /// its Elapsed handler. AutoReset false makes each Start produce at most one timeout, and
        /// the events start unsignalled so a wait blocks until a reply or a timeout arrives.
        /// </summary>
        private void ResetEventInit()
        {

            //进入DFU相关变量
            resetEventEnterDfu = new ManualResetEvent(false);
            bEnterDfu = false;
            timEnterDfu = new System.Timers.Timer();
            timEnterDfu.AutoReset = false;
            timEnterDfu.Enabled = false;
            timEnterDfu.Interval = 3000;
            timEnterDfu.Elapsed += new System.Timers.ElapsedEventHandler(timEnterDfu_Elapsed);

            resetEventGetInfo = new ManualResetEvent(false);
            bGetInfo = false;
            timGetInfo = new System.Timers.Timer();
            timGetInfo.AutoReset = false;
            timGetInfo.Enabled = false;
            timGetInfo.Interval = 3000;
            timGetInfo.Elapsed += new System.Timers.ElapsedEventHandler(timGetInfo_Elapsed);

            resetEventReset = new ManualResetEvent(false);
            bReset = false;
            timReset = new System.Timers.Timer();
            timReset.AutoReset = false;
            timReset.Enabled = false;
            timReset.Interval = 3000;
            timReset.Elapsed += new System.Timers.ElapsedEventHandler(timReset_Elapsed);


            resetEventWram = new ManualResetEvent(false);
            bWram = false;
            timWram = new System.Timers.Timer();
            timWram.AutoReset = false;
            timWram.Enabled = false;
            timWram.Interval = 3000;
            timWram.Elapsed += new System.Timers.ElapsedEventHandler(timWram_Elapsed);

            resetEventRram = new ManualResetEvent(false);
            bRram = false;
            timRram = new System.Timers.Timer();
            timRram.AutoReset = false;
            timRram.Enabled = false;
            timRram.Interval = 3000;
            timRram.Elapsed += new System.Timers.ElapsedEventHandler(timRram_Elapsed);

            resetEventDflash = new ManualResetEvent(false);
            bDflash = false;
            timDflash = new System.Timers.Timer();
            timDflash.AutoReset = false;
            timDflash.Enabled = false;
            timDflash.Interval = 3000;
            timDflash.Elapsed += new System.Timers.ElapsedEventHandler(timDflash_Elapsed);

            resetEventEflash = new ManualResetEvent(false);
            bEflash = false;
            timEflash = new System.Timers.Timer();
            timEflash.AutoReset = false;
            timEflash.Enabled = false;
            timEflash.Interval = 3000;
            timEflash.Elapsed += new System.Timers.ElapsedEventHandler(timEflash_Elapsed);

            resetEventPstart = new ManualResetEvent(false);
            bPstart = false;
            timPstart = new System.Timers.Timer();
            timPstart.AutoReset = false;
            timPstart.Enabled = false;
            timPstart.Interval = 3000;
            timPstart.Elapsed += new System.Timers.ElapsedEventHandler(timPstart_Elapsed);

            resetEventPflash = new ManualResetEvent(false);
            bPflash = false;
            timPflash = new System.Timers.Timer();
            timPflash.AutoReset = false;
            timPflash.Enabled = false;
            timPflash.Interval = 3000;
            timPflash.Elapsed += new System.Timers.ElapsedEventHandler(timPflash_Elapsed);

            resetEventPend = new ManualResetEvent(false);
            bPend = false;
            timPend = new System.Timers.Timer();
            timPend.AutoReset = false;
            timPend.Enabled = false;
            timPend.Interval = 3000;
            timPend.Elapsed += new System.Timers.ElapsedEventHandler(timPend_Elapsed);

            resetEventUflash = new ManualResetEvent(false);
            bUflash = false;
            timUflash = new System.Timers.Timer();
            timUflash.AutoReset = false;
            timUflash.Enabled = false;
            timUflash.Interval = 3000;
            timUflash.Elapsed += new System.Timers.ElapsedEventHandler(timUflash_Elapsed);

            resetEventSysCfg = new ManualResetEvent(false);
            bSysCfg = false;
            timSysCfg = new System.Timers.Timer();
            timSysCfg.AutoReset = false;
            timSysCfg.Enabled = false;
            timSysCfg.Interval = 3000;
            timSysCfg.Elapsed += new System.Timers.ElapsedEventHandler(timSysCfg_Elapsed);


            resetEventPnvds = new ManualResetEvent(false);
            bPnvds = false;
            timPnvds = new System.Timers.Timer();
            timPnvds.AutoReset = false;
            timPnvds.Enabled = false;
            timPnvds.Interval = 3000;
            timPnvds.Elapsed += new System.Timers.ElapsedEventHandler(timPnvds_Elapsed);

            resetEventPefuse = new ManualResetEvent(false);
            bPefuse = false;
            timPefuse = new System.Timers.Timer();
            timPefuse.AutoReset = false;
            timPefuse.Enabled = false;
            timPefuse.Interval = 3000;
            timPefuse.Elapsed += new System.Timers.ElapsedEventHandler(timPefuse_Elapsed);

            resetEventCflash = new ManualResetEvent(false);
            bCflash = false;
            timCflash = new System.Timers.Timer();
            timCflash.AutoReset = false;
            timCflash.Enabled = false;
            timCflash.Interval = 3000;
            timCflash.Elapsed += new System.Timers.ElapsedEventHandler(timCflash_Elapsed);

            resetEventFlashId = new ManualResetEvent(false);
            bFlashId = false;
            timFlashId = new System.Timers.Timer();
            timFlashId.AutoReset = false;
            timFlashId.Enabled = false;
            timFlashId.Interval = 3000;
            timFlashId.Elapsed += new System.Timers.ElapsedEventHandler(timFlashId_Elapsed);

            resetEventRwReg = new ManualResetEvent(false);
            bRwReg = false;
            timRwReg = new System.Timers.Timer();
            timRwReg.AutoReset = false;
            timRwReg.Enabled = false;
            timRwReg.Interval = 3000;
            timRwReg.Elapsed += new System.Timers.ElapsedEventHandler(timRwReg_Elapsed);

            resetEventCopyFlash = new ManualResetEvent(false);
            bCopyFlash = false;
            timCopyFlash = new System.Timers.Timer();
            timCopyFlash.AutoReset = false;
            timCopyFlash.Enabled = false;
            timCopyFlash.Interval = 3000;
            timCopyFlash.Elapsed += new System.Timers.ElapsedEventHandler(timCopyFlash_Elapsed);

            resetEventResume = new ManualResetEvent(false);
            bResume = false;
            timResume = new System.Timers.Timer();
            timResume.AutoReset = false;
            timResume.Enabled = false;
            timResume.Interval = 3000;
            timResume.Elapsed += new System.Timers.ElapsedEventHandler(timResume_Elapsed);



            resetEventJump = new ManualResetEvent(false);
            bJump = false;
            timJump = new System.Timers.Timer();
            timJump.AutoReset = false;
            timJump.Enabled = false;
            timJump.Interval = 3000;
            timJump.Elapsed += new System.Timers.ElapsedEventHandler(timJump_Elapsed);

            resetEventPotp = new ManualResetEvent(false);
            bPotp = false;
            timPotp = new System.Timers.Timer();
            timPotp.AutoReset = false;
            timPotp.Enabled = false;
            timPotp.Interval = 3000;
            timPotp.Elapsed += new System.Timers.ElapsedEventHandler(timPotp_Elapsed);


            resetEventRssi = new ManualResetEvent(false);
            bRssi = false;
            timRssi = new System.Timers.Timer();
            timRssi.AutoReset = false;
            timRssi.Enabled = false;
            timRssi.Interval = 3000;
            timRssi.Elapsed += new System.Timers.ElapsedEventHandler(timRssi_Elapsed);

            resetEventXo = new ManualResetEvent(false);
            bXo = false;
            timXo = new System.Timers.Timer();
            timXo.AutoReset = false;
            timXo.Enabled = false;
            timXo.Interval = 3000;
            timXo.Elapsed += new System.Timers.ElapsedEventHandler(timXo_Elapsed);

            // The reset-DUT trio is built by ResetDutInit, which both ResetDut overloads call
            // again before each request.
            ResetDutInit();

            resetEventSram = new ManualResetEvent(false);
            bSram = false;
            timSram = new System.Timers.Timer();
            timSram.AutoReset = false;
            timSram.Enabled = false;
            timSram.Interval = 3000;
            timSram.Elapsed += new System.Timers.ElapsedEventHandler(timSram_Elapsed);

            resetEventDutStart = new ManualResetEvent(false);
            bDutStart = false;
            timDutStart = new System.Timers.Timer();
            timDutStart.AutoReset = false;
            timDutStart.Enabled = false;
            timDutStart.Interval = 3000;
            timDutStart.Elapsed += new System.Timers.ElapsedEventHandler(timDutStart_Elapsed);

        }


        /// <summary>
        /// Isp发送重发的单次定时器事件相关函数
        /// </summary>
        private void timIsp_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {

            try
            {
                DebugInfo(System.DateTime.Now.ToString("hh:mm:ss fff") + "timIsp_Elapsed   resetEvent.Set");
                resetEvent.Set();

            }
            catch (System.Exception ex)
            {
                DebugCheck.WriteErrLog("timTest_Elapsed", ex);
            }
        }

        /// <summary>
        /// SendTask相关函数，使SendTask继续执行
        /// </summary>
        public void ContinueSend()
        {
            // Restarts the stopwatch, so the first handshake frame goes out a full interval later,
            // then opens the StartTask loop's gate.
            stw.Restart();
            resetEvent.Set();
        }

        /// <summary>
        /// 关闭SendTask线程
        /// </summary>
        public void CancelSend()
        {
            // Stops pacing and cancels the handshake loop. StartIspCheck must have run first,
            // since loop_send_thread is used here.
            stw.Stop();
            tokenSource.Cancel();
            loop_send_thread.Abort();
        }

        private System.Threading.Thread loop_send_thread = null;
        /// <summary>
        /// 开启SendTask发送线程
        /// </summary>
        public void StartIspCheck()
        {
            // Starts the thread that launches the resend task, then starts the pacing stopwatch.
            // EnterDfu calls this once, on its first run.
            loop_send_thread = new Thread(new ThreadStart(StartTask));
            loop_send_thread.Start();
            stw.Start();
        }

        /// <summary>
        /// SendTask相关函数，暂停SendTask
        /// </summary>
        public void PauseSend()
        {
            stw.Stop();
            // Once CancelSend ends the loop its event is disposed, and a late handshake reply must
            // not stop the receive processing that calls this.
            if (!token.IsCancellationRequested)
                resetEvent.Reset();
        }

        /// <summary>
        /// 进DFU模式的具体执行函数
        /// </summary>
        public bool Execute()
        {
            // Sends one copy of arrIspCheck through the SendPureData busy guard.
            if (SendPureData(arrIspCheck, 0, arrIspCheck.Length))
                return true;
            else
                return true;
        }

        /// <summary>
        /// 进DFU模式握手的锁
        /// </summary>
        private readonly object _IspCheckLock = new object();
        /// <summary>
        /// 开启SendTask发送线程
        /// </summary>
        public void StartTask()
        {
            // Launches the resend loop as a task. While the gate is open it sends arrIspCheck each
            // time 15 ms have passed on the stopwatch, sleeping 1 ms between checks. After the
            // 201st send (send_idx exceeds 3000 / 15 = 200) it pauses itself, and a received
            // handshake reply pauses it sooner. The lock only serialises the task creation.
            lock (_IspCheckLock)
            {
                Task.Factory.StartNew(() =>
                {
                    while (true)
                    {
                        if (token.IsCancellationRequested)
                        {
                            resetEvent.Dispose();
                            return;
                        }
                        resetEvent.WaitOne();
                        if (token.IsCancellationRequested)
                        {
                            resetEvent.Dispose();
                            return;
                        }
                        // The stopwatch restarts before sending, so the 15 ms spacing is measured
                        // from the start of each send.
                        if (stw.ElapsedMilliseconds >= _interval)
                        {
                            stw.Restart();
                            if (!Execute())
                            {
                                send_idx = 0;
                                PauseSend();
                            }

                            send_idx++;
                            if (send_idx > (time_ms / _interval))
                            {
                                send_idx = 0;
                                PauseSend();
                            }
                        }
                        Thread.Sleep(1);

                    }
                }, token);
            }
        }
        /// <summary>
        /// The handshake frame StartTask sends repeatedly; EnterDfu also shows it in its result
        /// text. It begins with the header pair the parsers look for.
        /// </summary>
        private byte[] arrIspCheck = { 0x44, 0x47, 0x00, 0x00, 0x06, 0x00, 0x47, 0x52, 0x35, 0x35, 0x31, 0x78, 0xb2, 0x01 };
        /// <summary>
        /// Shown as the received text when the handshake succeeds; the bytes actually received are
        /// not copied here.
        /// </summary>
        private byte[] arrIspRes = { 0x44, 0x47, 0x00, 0x00, 0x06, 0x00, 0x01, 0x47, 0x52, 0x35, 0x35, 0x31, 0x78, 0xb3, 0x01 };
        /// <summary>
        /// Set to 3000 in the constructor: the total resend window of the handshake, in
        /// milliseconds.
        /// </summary>
        private int time_ms = 0;
        /// <summary>
        /// Handshake sends counted since the limit check last cleared the counter.
        /// </summary>
        private int send_idx = 0;
        /// <summary>
        /// Paces the handshake sends. StartIspCheck starts it, ContinueSend restarts it, and
        /// PauseSend and CancelSend stop it.
        /// </summary>
        private Stopwatch stw = new Stopwatch();

        /// <summary>
        /// 进入DFU握手超时的定时器事件
        /// </summary>
        private void timEnterDfu_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {

            // Runs on a timer thread 3000 ms after EnterDfu started the timer. The resend loop is
            // not paused here and may still be sending.
            try
            {
                IspTimerCallback();
            }
            catch (System.Exception ex)
            {
                DebugCheck.WriteErrLog("timTest_Elapsed", ex);
            }
        }

        /// <summary>
        /// DFU的握手事件，在串口数据处理的时候被触发，重定时
        /// </summary>
        private void IspResCallback()
        {
            // Called on the parsing thread when a handshake reply arrives. It stops the 3000 ms
            // timeout and releases EnterDfu with bEnterDfu true.
            bEnterDfu = true;
            timEnterDfu.Enabled = false;
            timEnterDfu.Stop();
            resetEventEnterDfu.Set();

        }

        /// <summary>
        /// DFU的握手超时事件，在握手超时事件的时候被触发
        /// </summary>
        private void IspTimerCallback()
        {
            // Timeout path: the flag is cleared before the event is set, so the woken caller reads
            // false.
            bEnterDfu = false;
            resetEventEnterDfu.Set();
        }

        /// <summary>
        /// DFU的握手发包函数，定时一段时间然后发包
        /// </summary>
        public bool EnterDfu(bool bReset, ref FunRetInfo retInfo)
        {
            // Runs the handshake: it can pulse RTS to reset the device, opens the resend loop's
            // gate and blocks up to 3000 ms for a reply of frame type 0. On timeout it returns
            // false with "No response". On success the received text shown is the fixed arrIspRes.
            dfuReply = new DfuEventNotifier();
            // Reset first, so a late Set left over from an earlier attempt cannot release this
            // wait.
            resetEventEnterDfu.Reset();
            retInfo.strErrInfo = "Port is closed ! \r\n";
            if (!CheckPortIsOpen())
                return false;
            else
            {
                // Clears SendData's busy flag; the handshake frames themselves go through
                // SendPureData and its own flag.
                System.Threading.Interlocked.Exchange(ref inSendData, 0);
                // One handshake loop serves every call; ContinueSend below wakes it again.
                if (loop_send_thread == null)
                    StartIspCheck();
                // AutoResetDev holds RTS high for 100 ms before the handshake starts.
                if (bReset)
                    AutoResetDev();
                ContinueSend();
                retInfo.strRet = "Send :  " + StringPro.GetArrayLog(arrIspCheck);
                // Set true before the timer starts. Only the timer clears it, so a reply arriving
                // at any point leaves it true.
                bEnterDfu = true;
                timEnterDfu.Start();
                // Released by IspResCallback from the parser, or by the 3000 ms timer through
                // IspTimerCallback. Meanwhile the resend loop keeps running until its own limit or
                // a reply pauses it.
                resetEventEnterDfu.WaitOne();
                if (!bEnterDfu)
                {
                    retInfo.strErrInfo = "No response ! \r\n";
                    return false;
                }
                else
                {
                    retInfo.strRet += "Rev  :  " + StringPro.GetArrayLog(arrIspRes);
                    retInfo.strErrInfo = "EnterRomDfu succ \r\n";
                    return true;
                }
            }
        }

        //DFU 获取版本信息
        /// <summary>
        /// GetInfo相关变量
        /// </summary>

        private void timGetInfo_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {

            // Runs on a timer thread 3000 ms after GetInfo armed the timer, unless a reply stopped
            // it first.
            try
            {
                GetInfoTimerCallback();
            }
            catch (System.Exception ex)
            {
                DebugCheck.WriteErrLog("timGetInfo_Elapsed", ex);
            }
        }

        /// <summary>
        /// GetInfo的响应事件，在串口数据处理的时候被触发
        /// </summary>
        private void GetInfoResCallback()
        {
            // Stops the timer before setting the event, so its timeout does not later clear the
            // flag the woken caller reads.
            bGetInfo = true;
            timGetInfo.Stop();
            resetEventGetInfo.Set();

        }

        /// <summary>
        /// GetInfo的响应超时事件，在响应超时时候被触发
        /// </summary>
        private void GetInfoTimerCallback()
        {
            bGetInfo = false;
            resetEventGetInfo.Set();
        }
        /// <summary>
        /// GetInfo发包函数，定时一段时间然后发包
        /// </summary>
        /// <returns></returns>
        public bool GetInfo(ref VersionInfo ver_info, ref FunRetInfo retInfo)
        {
            // Requests version info. It succeeds only when a reply arrives within 3000 ms with a
            // 17-byte payload whose first byte is not 0x02. It then builds VersionInfo from that
            // payload and returns its text in strErrInfo.
            dfuReply = new DfuEventNotifier();
            resetEventGetInfo.Reset();
            // strErrInfo is preset before each check, so whichever return runs leaves the matching
            // message.
            retInfo.strErrInfo = "Port is closed ! \r\n";
            if (!CheckPortIsOpen())
                return false;
            else
            {
                byte[] sendByte = Global.dfu.GetInfoFrameBuild();
                retInfo.strErrInfo = "FrameBuild fail ! \r\n";
                if (sendByte == null)
                    return false;
                else
                {
                    // The send result is not checked; a frame refused as busy leads to the timeout
                    // branch.
                    SendPureData(sendByte, 0, sendByte.Length);
                    retInfo.strRet = "Send :  " + StringPro.GetArrayLog(sendByte);
                    bGetInfo = true;
                    timGetInfo.Start();
                    // Blocks up to 3000 ms. The reply is parsed on the processing thread, so
                    // request methods like this must be called from another thread.
                    resetEventGetInfo.WaitOne();
                    if (!bGetInfo)
                    {
                        retInfo.strErrInfo = "No response ! \r\n";
                        return false;
                    }
                    else
                    {
                        // 17 is the payload length; the full frame is 25 bytes.
                        if (dfuReply.FrameLen != 17)
                        {
                            retInfo.strErrInfo = "Response data length error ! \r\n";
                            return false;
                        }
                        else
                        {
                            if (dfuReply.payloadbuf[0] == 0x02)
                            {
                                retInfo.strErrInfo = "Response state error ! \r\n";
                                return false;
                            }
                            else
                            {
                                retInfo.strRet += "Rev  :  " + dfuReply.CurMsg;
                                ver_info = new VersionInfo(dfuReply.payloadbuf);
                                retInfo.strErrInfo = ver_info.ToString();
                                return true;
                            }
                        }
                    }
                }
            }
        }

        //DFU 复位
        /// <summary>
        /// Reset相关变量
        /// </summary>
        private void timReset_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {

            // Fires unless ResetResCallback stopped the timer first. A reset reply arriving after
            // this point still sets bReset and the event; the next Reset call clears that event
            // before it waits.
            try
            {
                ResetTimerCallback();
            }
            catch (System.Exception ex)
            {
                DebugCheck.WriteErrLog("timReset_Elapsed", ex);
            }
        }

        /// <summary>
        /// Reset的响应事件，在串口数据处理的时候被触发
        /// </summary>
        private void ResetResCallback()
        {
            // Called from UpdateRes on the parsing thread when a reset-type reply passes the
            // checksum.
            bReset = true;
            timReset.Stop();
            resetEventReset.Set();

        }

        /// <summary>
        /// Reset的响应超时事件，在响应超时时候被触发
        /// </summary>
        private void ResetTimerCallback()
        {
            bReset = false;
            resetEventReset.Set();
        }
        /// <summary>
        /// Reset发包函数，定时一段时间然后发包
        /// </summary>
        /// <returns></returns>
        public bool Reset(byte[] arrBootInfo, ref FunRetInfo retInfo)
        {
            // Sends a reset frame, built with the boot info bytes when given. Success means only
            // that a reply of this type arrived; its payload is not inspected.
            dfuReply = new DfuEventNotifier();
            resetEventReset.Reset();
            retInfo.strErrInfo = "Port is closed ! \r\n" ;
            if (!CheckPortIsOpen())
                return false;
            else
            {
                byte[] sendByte;
                if (arrBootInfo == null)
                    sendByte = Global.dfu.ResetFrameBuild();
                else
                    sendByte = Global.dfu.ResetFrameBuild(arrBootInfo);
                retInfo.strErrInfo = "FrameBuild fail ! \r\n";
                if (sendByte == null)
                    return false;
                else
                {
                    SendPureData(sendByte, 0, sendByte.Length);
                    retInfo.strRet = "Send :  " + StringPro.GetArrayLog(sendByte);
                    bReset = true;
                    timReset.Start();
                    resetEventReset.WaitOne();
                    if (!bReset)
                    {
                        retInfo.strErrInfo = "No response ! \r\n";
                        return false;
                    }
                    else
                    {
                        retInfo.strRet += "Rev  :  " + dfuReply.CurMsg;
                        retInfo.strErrInfo = "Reset succ \r\n";
                        return true;
                    }
                }
            }
        }

        #region FrameType=6 写内存
        /// <summary>
        /// 写内存相关变量
        /// </summary>
        private void timWram_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {

            try
            {
                WramTimerCallback();
            }
            catch (System.Exception ex)
            {
                DebugCheck.WriteErrLog("timWram_Elapsed", ex);
            }
        }

        /// <summary>
        /// 写内存响应事件，在串口数据处理的时候被触发
        /// </summary>
        private void WramResCallback()
        {
            // Also wakes ProgramRam, which shares this trio with WriteRam.
            bWram = true;
            timWram.Stop();
            resetEventWram.Set();

        }

        /// <summary>
        /// 写内存响应超时事件，在响应超时时候被触发
        /// </summary>
        private void WramTimerCallback()
        {
            bWram = false;
            resetEventWram.Set();
        }
        /// <summary>
        /// 传入单个地址写内存
        /// </summary>
        /// <param name="strAddr"></param>
        /// <param name="strData"></param>
        /// <param name="strLen"></param>
        /// <returns></returns>
        public bool WriteRam(string strAddr, string strData, string strLen, ref FunRetInfo retInfo)
        {
            // Writes RAM from text arguments handed to the frame builder, which returns null on
            // failure. Returns true whenever a reply is delivered, whatever its status byte.
            dfuReply = new DfuEventNotifier();
            resetEventWram.Reset();
            retInfo.strErrInfo = "Port is closed !\r\n";
            if (!CheckPortIsOpen())
                return false;
            else
            {
                byte[] sendByte = Global.dfu.WriteRamFrameBuild(strAddr, strData, strLen);
                retInfo.strErrInfo = "FrameBuild fail !\r\n";
                if (sendByte == null)
                    return false;
                else
                {
                    SendPureData(sendByte, 0, sendByte.Length);
                    retInfo.strRet = "Send :  " + StringPro.GetArrayLog(sendByte);
                    bWram = true;
                    timWram.Start();
                    resetEventWram.WaitOne();
                    if (!bWram)
                    {
                        retInfo.strErrInfo = "No response ! \r\n";
                        return false;
                    }
                    else
                    {
                        retInfo.strRet += "Rev  :  " + dfuReply.CurMsg;
                        retInfo.strErrInfo = "WriteRam succ \r\n";
                        return true;
                    }
                }
            }

        }
        #endregion FrameType=6 写内存
        /// <summary>
        /// Binary counterpart of WriteRam: sends len bytes of binArray from offset to addr and
        /// succeeds only when the reply's status byte is 0x01. It shares WriteRam's flag, event and
        /// timer, so the two must not run at the same time.
        /// </summary>
        public bool ProgramRam(byte[] binArray, uint addr, uint offset, int len)
        {
            dfuReply = new DfuEventNotifier();
            resetEventWram.Reset();
            if (!CheckPortIsOpen())
                return false;
            else
            {
                byte[] sendByte = Global.dfu.ProgramRamFrameBuild(binArray, addr, offset, len);
                SendPureData(sendByte, 0, sendByte.Length);
                bWram = true;
                timWram.Start();
                resetEventWram.WaitOne();
                if (!bWram)
                {
                    return false;
                }
                else
                {
                    // The first payload byte is the status; 0x01 means success.
                    byte ret = dfuReply.payloadbuf[0];
                    if (ret == 0x01)
                        return true;
                    else
                        return false;
                }
            }
        }

        #region  FrameType=7 读内存
        /// <summary>
        /// 读内存相关变量
        /// </summary>
        private void timRram_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {

            try
            {
                RramTimerCallback();
            }
            catch (System.Exception ex)
            {
                DebugCheck.WriteErrLog("timRram_Elapsed", ex);
            }
        }

        /// <summary>
        /// 读内存响应事件，在串口数据处理的时候被触发
        /// </summary>
        private void RramResCallback()
        {
            bRram = true;
            timRram.Stop();
            resetEventRram.Set();

        }

        /// <summary>
        /// 读内存响应超时事件，在响应超时时候被触发
        /// </summary>
        private void RramTimerCallback()
        {
            bRram = false;
            resetEventRram.Set();
        }
        /// <summary>
        ///  传入单个地址读内存
        /// </summary>
        /// <param name="strAddr"></param>
        /// <param name="strLen"></param>
        /// <returns></returns>
        public bool ReadRam(string strAddr, string strLen, ref byte[] arrRet)
        {
            // Returns the reply payload from index 7 onward; per ParseRamInfo this follows a
            // status byte, a 4-byte address and a 2-byte length. The status byte is not checked.
            dfuReply = new DfuEventNotifier();
            resetEventRram.Reset();
            if (!CheckPortIsOpen())
                return false;
            else
            {
                byte[] sendByte = Global.dfu.ReadRamFrameBuild(strAddr, strLen);
                if (sendByte == null)
                    return false;
                else
                {
                    SendPureData(sendByte, 0, sendByte.Length);
                    bRram = true;
                    timRram.Start();
                    resetEventRram.WaitOne();
                    if (!bRram)
                        return false;
                    else
                    {
                        // The data length is taken from the payload size, not from the length
                        // bytes at 5 and 6: an 11-byte payload yields 4 data bytes.
                        arrRet = new byte[dfuReply.payloadbuf.Length - 7];
                        for (int i = 0; i < arrRet.Length; i++)
                            arrRet[i] = dfuReply.payloadbuf[7 + i];
                        return true;
                    }
                }
            }
        }
        /// <summary>
        /// Decodes a RAM read reply: bytes 1 to 4 are the start address and bytes 5 and 6 the
        /// length, both little-endian, and the data follows from byte 7. Example: 01 00 10 00 20 04
        /// 00 AA BB CC DD gives address 0x20001000, length 4 and data AA BB CC DD. arrRet receives
        /// a new array of the declared length, and the return value is a printable summary.
        /// </summary>
        public string ParseRamInfo(byte[] arrPayload, ref byte[] arrRet)
        {
            uint start_addr = (uint)((arrPayload[1]) | (arrPayload[2] << 8) | (arrPayload[3] << 16) | (arrPayload[4] << 24));
            ushort len = (ushort)(arrPayload[5] | (arrPayload[6] << 8));
            arrRet = new byte[len];
            for (int i = 0; i < len; i++)
                arrRet[i] = arrPayload[7 + i];

            string str, val;
            str = "******************************RamInfo****************************** \r\n";
            // X2 prints at least two hex digits; PadLeft widens the address to eight.
            val = "start addr:     " + start_addr.ToString("X2").PadLeft(8, '0') + "\r\n";
            str += val;
            val = "len(D):         " + len.ToString() + "\r\n";
            str += val;
            val = GoodixBle.StringPro.GetArrayLog(arrRet);
            val = "RamData:        " + val + "\r\n";
            str += val;
            return str;
        }
        /// <summary>
        /// Like ReadRam, but fills retInfo and copies only the declared data length through
        /// ParseRamInfo.
        /// </summary>
        public bool ReadRam(string strAddr, string strLen, ref byte[] arrRet, ref FunRetInfo retInfo)
        {
            dfuReply = new DfuEventNotifier();
            resetEventRram.Reset();
            retInfo.strErrInfo = "Port is closed ! \r\n";
            if (!CheckPortIsOpen())
                return false;
            else
            {
                byte[] sendByte = Global.dfu.ReadRamFrameBuild(strAddr, strLen);
                retInfo.strErrInfo = "FrameBuild fail ! \r\n";
                if (sendByte == null)
                    return false;
                else
                {
                    SendPureData(sendByte, 0, sendByte.Length);
                    retInfo.strRet = "Send :  " + StringPro.GetArrayLog(sendByte);
                    bRram = true;
                    timRram.Start();
                    resetEventRram.WaitOne();
                    if (!bRram)
                    {
                        retInfo.strErrInfo = "No response ! \r\n";
                        return false;
                    }
                    else
                    {
                        retInfo.strRet += "Rev  :  " + dfuReply.CurMsg;
                        retInfo.strErrInfo = ParseRamInfo(dfuReply.payloadbuf, ref arrRet);
                        return true;
                    }
                }
            }

        }
        #endregion  FrameType=7 读内存
        #region  FrameType=21 读flash

        /// <summary>
        /// 读flash相关变量
        /// </summary>
        private void timDflash_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {

            try
            {
                DflashTimerCallback();
            }
            catch (System.Exception ex)
            {
                DebugCheck.WriteErrLog("timDflash_Elapsed", ex);
            }
        }

        /// <summary>
        /// 读flash响应事件，在串口数据处理的时候被触发
        /// </summary>
        private void DflashResCallback()
        {
            // Wakes DumpFlashUnit, the only method that waits on this trio.
            bDflash = true;
            timDflash.Stop();
            resetEventDflash.Set();

        }

        /// <summary>
        /// 读flash响应超时事件，在响应超时时候被触发
        /// </summary>
        private void DflashTimerCallback()
        {
            bDflash = false;
            resetEventDflash.Set();
        }

        /// <summary>
        /// 读flash操作
        /// </summary>
        /// <param name="strAddr"></param>
        /// <param name="strLen"></param>
        /// <returns></returns>
        public bool DumpFlash(string strAddr, string strLen, byte flashType)
        {
            // Reads strLen kilobytes (decimal) from the hex address strAddr in 1024-byte requests
            // and saves them as one file in DumpFile; the start address must be 4096-aligned.
            // Example: "1000" and "8" read 8 blocks at 0x1000 through 0x2C00, 8192 bytes, saved as
            // Flash_<time>_1000_8K.bin. A failed block abandons the whole dump without saving.
            if (!CheckPortIsOpen())
                return false;
            else
            {
                int len = Convert.ToInt32(strLen);
                int addr = Convert.ToInt32(strAddr, 16);
                string strfilename = String.Format("Flash_{0}_{1}_{2}K.bin", (System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss")), strAddr, strLen);
                byte[] flashData = new byte[len * 1024];
                byte[] frameData = new byte[1024];
                //每次读1024字节
                if ((addr % 4096) != 0)
                    return false;
                for (int k = 0; k < len; k++)
                {
                    // Rebuilt for each block because DumpFlashUnit takes the address as hex text;
                    // X2 gives at least two digits.
                    strAddr = addr.ToString("X2");
                    if (!DumpFlashUnit(strAddr, flashType,ref frameData))
                        return false;
                    for (int j = 0; j < 1024; j++)
                        flashData[k * 1024 + j] = frameData[j];
                    addr += 1024;
                    Thread.Sleep(10);

                }
                FilePro.SaveDumpFile(flashData, Application.StartupPath + "\\DumpFile", strfilename);
                return true;


            }
        }

        /// <summary>
        /// Like DumpFlash, but strLen is a byte count: full 1024-byte blocks are read first, then
        /// one more full block from which only the remainder is kept. Example: 2500 bytes read
        /// three blocks and keep 1024 + 1024 + 452. The file name records the byte count without a
        /// K.
        /// </summary>
        public bool SaveBin(string strAddr, string strLen, byte flashType, ref FunRetInfo retInfo)
        {
            retInfo.strErrInfo = "Port is closed ! \r\n";
            if (!CheckPortIsOpen())
                return false;
            else
            {
                int len = Convert.ToInt32(strLen);
                int addr = Convert.ToInt32(strAddr, 16);
                string strfilename = String.Format("SaveBin_{0}_{1}_{2}.bin", (System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss")), strAddr, strLen);
                byte[] flashData = new byte[len];
                byte[] frameData = new byte[1024];
                //每次读1024字节
                retInfo.strErrInfo = "Addr is not 4k align ! \r\n";
                if ((addr % 4096) != 0)
                    return false;
                int i = 0;
                for (i = 0; i < (len / 1024); i++)
                {
                    strAddr = addr.ToString("X2");
                    if (!DumpFlashUnit(strAddr, flashType, ref frameData))
                    {
                        retInfo.strErrInfo = "Save bin fail ! \r\n";
                        return false;
                    }
                    for (int j = 0; j < 1024; j++)
                        flashData[i * 1024 + j] = frameData[j];
                    addr += 1024;
                    Thread.Sleep(10);
                }
                // The tail still requests a full 1024-byte block; only len % 1024 bytes of it are
                // kept.
                if ((len % 1024) != 0)
                {
                    strAddr = addr.ToString("X2");
                    if (!DumpFlashUnit(strAddr, flashType, ref frameData))
                    {
                        retInfo.strErrInfo = "Save bin fail ! \r\n";
                        return false;
                    }
                    for (int j = 0; j < (len % 1024); j++)
                        flashData[i * 1024 + j] = frameData[j];

                }
                retInfo.strRet = "";
                retInfo.strErrInfo = "Save bin succ , and data was saved in DumpFile folder \r\n";

                FilePro.SaveDumpFile(flashData, Application.StartupPath + "\\DumpFile", strfilename);
                return true;


            }
        }


        /// <summary>
        /// DumpFlash with retInfo messages; the addressing and file output are the same.
        /// </summary>
        public bool DumpFlash(string strAddr, string strLen, byte flashType, ref FunRetInfo retInfo)
        {
            retInfo.strErrInfo = "Port is closed ! \r\n";
            if (!CheckPortIsOpen())
                return false;
            else
            {
                int len = Convert.ToInt32(strLen);
                int addr = Convert.ToInt32(strAddr, 16);
                string strfilename = String.Format("Flash_{0}_{1}_{2}K.bin", (System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss")), strAddr, strLen);
                byte[] flashData = new byte[len * 1024];
                byte[] frameData = new byte[1024];
                //每次读1024字节
                retInfo.strErrInfo = "Addr is not 4k align ! \r\n";
                if ((addr % 4096) != 0)
                    return false;
                for (int k = 0; k < len; k++)
                {
                    strAddr = addr.ToString("X2");
                    if (!DumpFlashUnit(strAddr, flashType, ref frameData))
                    {
                        retInfo.strErrInfo = "Dump flash fail ! \r\n";
                        return false;
                    }
                    for (int j = 0; j < 1024; j++)
                        flashData[k * 1024 + j] = frameData[j];
                    addr += 1024;
                    Thread.Sleep(10);

                }
                retInfo.strRet = "";
                retInfo.strErrInfo = "Dump flash succ , and data was saved in DumpFile folder \r\n";

                FilePro.SaveDumpFile(flashData, Application.StartupPath + "\\DumpFile", strfilename);
                return true;


            }
        }
        /// <summary>
        /// Reads into the caller's arrDumpFlash instead of a file; it must hold at least strLen ×
        /// 1024 bytes.
        /// </summary>
        public bool DumpFlash(string strAddr, string strLen, byte flashType, ref byte[] arrDumpFlash, ref FunRetInfo retInfo)
        {
            retInfo.strErrInfo = "Port is closed ! \r\n";
            if (!CheckPortIsOpen())
                return false;
            else
            {
                int len = Convert.ToInt32(strLen);
                int addr = Convert.ToInt32(strAddr, 16);
                string strfilename = String.Format("Flash_{0}_{1}_{2}K.bin", (System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss")), strAddr, strLen);
                byte[] flashData = new byte[1024];
                retInfo.strErrInfo = "Addr is not 4k align ! \r\n";
                //每次读1024字节
                if ((addr % 4096) != 0)
                    return false;
                for (int k = 0; k < len; k++)
                {
                    strAddr = addr.ToString("X2");
                    if (!DumpFlashUnit(strAddr, flashType, ref flashData))
                    {
                        retInfo.strErrInfo = "Dump flash fail ! \r\n";
                        return false;
                    }
                    for (int j = 0; j < 1024; j++)
                        arrDumpFlash[k * 1024 + j] = flashData[j];
                    addr += 1024;
                    Thread.Sleep(10);
                }
                retInfo.strRet = "";
                retInfo.strErrInfo = "Dump flash succ ! \r\n";
                return true;
            }
        }


        /// <summary>
        /// 传入地址读flash
        /// </summary>
        /// <param name="strAddr"></param>
        /// <returns></returns>
        public bool DumpFlashUnit(string strAddr, byte flashType, ref byte[] arrFlashData)
        {
            // Reads one 1024-byte block. arrFlashData must be exactly 1024 bytes long, the reply
            // must carry status 0x01, and the data is taken from payload index 7, the same layout
            // ParseRamInfo decodes.
            dfuReply = new DfuEventNotifier();
            resetEventDflash.Reset();
            if (!CheckPortIsOpen())
                return false;
            else
            {
                byte[] sendByte = Global.dfu.DumpFlashFrameBuild(strAddr, "1024", flashType);
                if (sendByte == null)
                    return false;
                else if (arrFlashData.Length != 1024)
                    return false;
                else
                {
                    SendPureData(sendByte, 0, sendByte.Length);
                    bDflash = true;
                    timDflash.Start();
                    resetEventDflash.WaitOne();
                    if (!bDflash)
                    {
                        return false;
                    }
                    else
                    {
                        byte ret = dfuReply.payloadbuf[0];
                        if (ret == 0x01)
                        {
                            for (int i = 0; i < arrFlashData.Length; i++)
                                arrFlashData[i] = dfuReply.payloadbuf[7 + i];

                            return true;
                        }
                        else
                            return false;
                    }
                }



            }
        }
        #endregion FrameType=21 读flash

        #region  FrameType=22 擦flash

        /// <summary>
        /// 擦flash相关变量
        /// </summary>
        private void timEflash_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {

            try
            {
                EflashTimerCallback();
            }
            catch (System.Exception ex)
            {
                DebugCheck.WriteErrLog("timEflash_Elapsed", ex);
            }
        }

        /// <summary>
        /// 擦flash响应事件，在串口数据处理的时候被触发
        /// </summary>
        private void EflashResCallback()
        {
            // Wakes either EraseFlash overload.
            bEflash = true;
            timEflash.Stop();
            resetEventEflash.Set();

        }

        /// <summary>
        /// 擦flash响应超时事件，在响应超时时候被触发
        /// </summary>
        private void EflashTimerCallback()
        {
            bEflash = false;
            resetEventEflash.Set();
        }

        /// <summary>
        /// 擦flash
        /// </summary>
        /// <param name="strPage"></param>
        /// <returns></returns>
        public bool EraseFlash(string strPage, byte eraseType, ref FunRetInfo retInfo)
        {
            // Returns true whenever a reply is delivered. The status byte only picks the success
            // or "Ack err" message, so a caller needing the device's verdict has to read
            // strErrInfo.
            resetEventEflash.Reset();
            dfuReply = new DfuEventNotifier();
            retInfo.strErrInfo = "Port is closed ! \r\n";
            if (!CheckPortIsOpen())
                return false;
            else
            {
                byte[] sendByte = Global.dfu.EraseFlashFrameBuild(strPage, eraseType);
                retInfo.strErrInfo = "FrameBuild fail ! \r\n";
                if (sendByte == null)
                    return false;
                else
                {
                    SendPureData(sendByte, 0, sendByte.Length);
                    retInfo.strRet = "Send :  " + StringPro.GetArrayLog(sendByte);
                    bEflash = true;
                    timEflash.Start();
                    resetEventEflash.WaitOne();
                    if (!bEflash)
                    {
                        retInfo.strErrInfo = "No ack ! \r\n" ;
                        return false;
                    }
                    else
                    {
                        retInfo.strRet += "Rev  :  " + dfuReply.CurMsg;
                        byte ret = dfuReply.payloadbuf[0];
                        if (ret == 0x01)
                            retInfo.strErrInfo = "EraseFlash succ \r\n";
                        else
                            retInfo.strErrInfo = "EraseFlash fail : Ack err ! \r\n";
                        return true;
                    }
                }
            }
        }
        /// <summary>
        /// Silent variant: true when a reply is delivered, false on timeout or a closed port; the
        /// status byte is not inspected.
        /// </summary>
        public bool EraseFlash(string strPage, byte eraseType)
        {
            dfuReply = new DfuEventNotifier();
            resetEventEflash.Reset();
            if (!CheckPortIsOpen())
                return false;
            else
            {
                byte[] sendByte = Global.dfu.EraseFlashFrameBuild(strPage, eraseType);
                if (sendByte == null)
                    return false;
                else
                {
                    SendPureData(sendByte, 0, sendByte.Length);
                    bEflash = true;
                    timEflash.Start();
                    resetEventEflash.WaitOne();
                    return bEflash;
                }
            }
        }

        #endregion FrameType=22 擦flash
        #region FrameType=24 编程start指令
        private void timPstart_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {

            try
            {
                PstartTimerCallback();
            }
            catch (System.Exception ex)
            {
                DebugCheck.WriteErrLog("timPstart_Elapsed", ex);
            }
        }

        /// <summary>
        ///  编程start响应事件，在串口数据处理的时候被触发
        /// </summary>
        private void PstartResCallback()
        {
            // Wakes ProgramStart or ProgramDataStart, which share this trio.
            bPstart = true;
            timPstart.Stop();
            resetEventPstart.Set();

        }

        /// <summary>
        /// 编程start响应超时事件，在响应超时时候被触发
        /// </summary>
        private void PstartTimerCallback()
        {
            bPstart = false;
            resetEventPstart.Set();
        }

        /// <summary>
        /// 固件截取头部
        /// </summary>
        public bool ProgramStart(byte[] firmware)
        {
            // Sends the program-start frame built from firmware; true only on status 0x01.
            dfuReply = new DfuEventNotifier();
            resetEventPstart.Reset();
            if (!CheckPortIsOpen())
                return false;
            else
            {
                byte[] sendByte = Global.dfu.ProgramStartFrameBuild(firmware);
                if (sendByte == null)
                    return false;
                else
                {
                    SendPureData(sendByte, 0, sendByte.Length);
                    bPstart = true;
                    timPstart.Start();
                    resetEventPstart.WaitOne();
                    if (!bPstart)
                        return false;
                    else
                    {
                        byte ret = dfuReply.payloadbuf[0];
                        if (ret == 0x01)
                            return true;
                        else
                            return false;
                    }
                }
            }
        }

        /// <summary>
        /// Program-start variant for raw data at addr, in internal or external flash according to
        /// bExFlash; true only on status 0x01.
        /// </summary>
        public bool ProgramDataStart(byte[] binArray, bool bExFlash, uint addr)
        {
            dfuReply = new DfuEventNotifier();
            resetEventPstart.Reset();
            if (!CheckPortIsOpen())
                return false;
            else
            {
                byte[] sendByte = Global.dfu.ProgramDataStartBuild(binArray, bExFlash, addr);
                SendPureData(sendByte, 0, sendByte.Length);

                bPstart = true;
                timPstart.Start();
                resetEventPstart.WaitOne();
                if (!bPstart)
                    return false;
                else
                {
                    byte ret = dfuReply.payloadbuf[0];
                    if (ret == 0x01)
                        return true;
                    else
                        return false;
                }

            }
        }
        #endregion FrameType=24 编程start指令

        #region FrameType=25 编程flash指令
        private void timPflash_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {

            try
            {
                PflashTimerCallback();
            }
            catch (System.Exception ex)
            {
                DebugCheck.WriteErrLog("timPflash_Elapsed", ex);
            }
        }

        /// <summary>
        /// 编程flash响应事件，在串口数据处理的时候被触发
        /// </summary>
        private void PflashResCallback()
        {
            // Wakes ProgramFlash or ProgramDataPro, which share this trio.
            bPflash = true;
            timPflash.Stop();
            resetEventPflash.Set();

        }

        /// <summary>
        /// 编程flash响应超时事件，在响应超时时候被触发
        /// </summary>
        private void PflashTimerCallback()
        {
            bPflash = false;
            resetEventPflash.Set();
        }

        /// <summary>
        /// Writes len bytes of binArray from offset at loadAddr; success requires status 0x01
        /// within 3000 ms.
        /// </summary>
        public bool ProgramFlash(byte[] binArray, uint loadAddr, uint offset, int len)
        {
            dfuReply = new DfuEventNotifier();
            resetEventPflash.Reset();
            if (!CheckPortIsOpen())
                return false;
            else
            {
                byte[] sendByte = Global.dfu.ProgramFlashFrameBuild(binArray, loadAddr, offset, len);
                SendPureData(sendByte, 0, sendByte.Length);

                bPflash = true;
                timPflash.Start();
                resetEventPflash.WaitOne();
                if (!bPflash)
                    return false;
                else
                {
                    byte ret = dfuReply.payloadbuf[0];
                    if (ret == 0x01)
                        return true;
                    else
                        return false;
                }
            }
        }


        /// <summary>
        /// Flash-write variant that takes an external-flash choice and an address; true only on
        /// status 0x01.
        /// </summary>
        public bool ProgramDataPro(byte[] binArray, uint offset, int len, bool bExFlash, uint flashAddr)
        {
            dfuReply = new DfuEventNotifier();
            resetEventPflash.Reset();
            if (!CheckPortIsOpen())
                return false;
            else
            {
                byte[] sendByte = Global.dfu.ProgramDataFrameBuild(binArray, offset, len, bExFlash, flashAddr);
                SendPureData(sendByte, 0, sendByte.Length);
                bPflash = true;
                timPflash.Start();
                resetEventPflash.WaitOne();
                if (!bPflash)
                    return false;
                else
                {
                    byte ret = dfuReply.payloadbuf[0];
                    if (ret == 0x01)
                        return true;
                    else
                        return false;
                }
            }
        }


        #endregion FrameType=25 编程flash指令

        #region FrameType=26 编程end指令
        private void timPend_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {

            try
            {
                PendTimerCallback();
            }
            catch (System.Exception ex)
            {
                DebugCheck.WriteErrLog("timPend_Elapsed", ex);
            }
        }

        /// <summary>
        /// 编程end响应事件，在串口数据处理的时候被触发
        /// </summary>
        private void PendResCallback()
        {
            // Wakes ProgramEndPro, the only waiter on this trio.
            bPend = true;
            timPend.Stop();
            resetEventPend.Set();

        }

        /// <summary>
        /// 编程end响应超时事件，在响应超时时候被触发
        /// </summary>
        private void PendTimerCallback()
        {
            bPend = false;
            resetEventPend.Set();
        }
        /// <summary>
        /// Ends a programming session with end_para; true only on status 0x01.
        /// </summary>
        public bool ProgramEndPro(byte[] firmWareArr, byte end_para)
        {
            dfuReply = new DfuEventNotifier();
            resetEventPend.Reset();
            if (!CheckPortIsOpen())
                return false;
            else
            {
                byte[] sendByte = Global.dfu.ProgramEndFrameBuild(firmWareArr, end_para);
                SendPureData(sendByte, 0, sendByte.Length);
                bPend = true;
                timPend.Start();
                resetEventPend.WaitOne();
                if (!bPend)

                    return false;
                else
                {
                    byte ret = dfuReply.payloadbuf[0];
                    if (ret == 0x01)
                        return true;
                    else
                        return false;
                }
            }
        }
        #endregion FrameType=26 编程end指令

        #region FrameType=27 更新flash
        private void timUflash_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {

            try
            {
                UflashTimerCallback();
            }
            catch (System.Exception ex)
            {
                DebugCheck.WriteErrLog("timUflash_Elapsed", ex);
            }
        }

        /// <summary>
        /// 更新flash响应事件，在串口数据处理的时候被触发
        /// </summary>
        private void UflashResCallback()
        {
            // Wakes either UpdateFlash overload.
            bUflash = true;
            timUflash.Stop();
            resetEventUflash.Set();

        }

        /// <summary>
        /// 更新flash响应超时事件，在响应超时时候被触发
        /// </summary>
        private void UflashTimerCallback()
        {
            bUflash = false;
            resetEventUflash.Set();
        }

        /// <summary>
        /// Writes data given as text to flash. Returns true whenever a reply is delivered; the
        /// status byte only decides the message.
        /// </summary>
        public bool UpdateFlash(string strAddr, string strLen, string strData, byte flashType, ref FunRetInfo retInfo)
        {
            dfuReply = new DfuEventNotifier();
            resetEventUflash.Reset();
            retInfo.strErrInfo = "Port is closed !\r\n";
            if (!CheckPortIsOpen())
                return false;
            else
            {
                byte[] sendByte = Global.dfu.UpdateFlashFrameBuild(strAddr, strLen, strData, flashType);
                retInfo.strErrInfo = "FrameBuild fail ! \r\n";
                if (sendByte == null)
                    return false;
                else
                {
                    SendPureData(sendByte, 0, sendByte.Length);
                    retInfo.strRet = "Send :  " + StringPro.GetArrayLog(sendByte);
                    bUflash = true;
                    timUflash.Start();
                    resetEventUflash.WaitOne();
                    if (!bUflash)
                    {
                        retInfo.strErrInfo = "No ack ! \r\n";
                        return false;
                    }
                    else
                    {
                        retInfo.strRet += "Rev  :  " + dfuReply.CurMsg;
                        byte ret = dfuReply.payloadbuf[0];
                        if (ret == 0x01)
                            retInfo.strErrInfo = "UpdateFlash succ \r\n";
                        else
                            retInfo.strErrInfo = "UpdateFlash fail : Ack err ! \r\n";

                        return true;
                    }
                }
            }
        }
        /// <summary>
        /// Silent variant: true whenever a reply is delivered.
        /// </summary>
        public bool UpdateFlash(string strAddr, string strLen, string strData, byte flashType)
        {
            dfuReply = new DfuEventNotifier();
            resetEventUflash.Reset();
            if (!CheckPortIsOpen())
                return false;
            else
            {
                byte[] sendByte = Global.dfu.UpdateFlashFrameBuild(strAddr, strLen, strData, flashType);
                if (sendByte == null)
                    return false;
                else
                {
                    SendPureData(sendByte, 0, sendByte.Length);
                    bUflash = true;
                    timUflash.Start();
                    resetEventUflash.WaitOne();
                    if (!bUflash)
                        return false;
                    else
                        return true;
                }
            }
        }

        /// <summary>
        /// Accepts addr as a copy destination only if it is 4096-aligned and lies outside the
        /// application span read from the boot info, widened to 4 KB boundaries; it then stores
        /// addr in Global.dfu.CopyAddr. Example: load address 0x2000 and size 0x1800 give the span
        /// 0x2000 to 0x4000 inclusive, so 0x4000 is refused and 0x5000 accepted.
        /// </summary>
        public bool check_copy_addr(uint addr)
        {

            BootInfo bootInfo = new BootInfo();
            if (!GetBootInfo(ref bootInfo))
                return false;
            else if ((addr % 4096) != 0)
                return false;
            else
            {
                // Rounds the load address down to a 4 KB boundary; the end is rounded up just
                // below.
                uint start_addr = (bootInfo.u32LoadAddr / (4 * 1024)) * (4 * 1024);
                uint end_addr = 0;
                if (((bootInfo.u32LoadAddr + bootInfo.u32AppSize) % (4 * 1024)) != 0)//结束地址4k对齐
                {
                    end_addr = ((bootInfo.u32LoadAddr + bootInfo.u32AppSize) / 4096) * 4096 + 4096;
                }
                else
                {
                    end_addr = ((bootInfo.u32LoadAddr + bootInfo.u32AppSize) / 4096) * 4096;
                }

                if (bootInfo != null)
                {
                    if ((start_addr <= addr) && (addr <= end_addr))
                    {
                        return false;
                    }
                }
                else
                    return false;
                Global.dfu.CopyAddr = addr;
                return true;
            }
        }
        #endregion FrameType=27 更新flash

        #region FrameType=2F 读取配置区域内容

        /// <summary>
        /// 读取配置区域内容相关变量
        /// </summary>
        private void timSysCfg_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {

            try
            {
                SysCfgTimerCallback();
            }
            catch (System.Exception ex)
            {
                DebugCheck.WriteErrLog("timTest_Elapsed", ex);
            }
        }

        /// <summary>
        /// 读取配置区域内容响应事件，在串口数据处理的时候被触发
        /// </summary>
        private void SysCfgResCallback()
        {
            // One trio serves boot info read and erase, image info delete, and system config read
            // and write, so none of these requests may overlap another.
            bSysCfg = true;
            timSysCfg.Stop();
            resetEventSysCfg.Set();
        }

        /// <summary>
        /// 读取配置区域内容响应超时事件，在响应超时时候被触发
        /// </summary>
        private void SysCfgTimerCallback()
        {
            bSysCfg = false;
            resetEventSysCfg.Set();
        }

        /// <summary>
        /// 读取BootInfo
        /// </summary>
        public bool GetBootInfo(ref FunRetInfo retInfo)
        {
            // Reads the boot info record. The reply payload must be exactly 48 bytes, and BootInfo
            // is parsed from payload offset 8.
            dfuReply = new DfuEventNotifier();
            resetEventSysCfg.Reset();
            retInfo.strErrInfo = "Port is closed ! \r\n";
            if (!CheckPortIsOpen())
                return false;
            else
            {
                byte[] sendByte = Global.dfu.BootInfoReadFrameBuild();
                retInfo.strErrInfo = "FrameBuild fail ! \r\n";
                if (sendByte == null)
                    return false;
                else
                {
                    SendPureData(sendByte, 0, sendByte.Length);
                    retInfo.strRet = "Send :  " + StringPro.GetArrayLog(sendByte);
                    bSysCfg = true;
                    timSysCfg.Start();
                    resetEventSysCfg.WaitOne();
                    if (!bSysCfg)
                    {
                        retInfo.strErrInfo = "No response ! \r\n";
                        return false;
                    }
                    else if (dfuReply.payloadbuf.Length != 48)
                    {
                        retInfo.strErrInfo = "Ack error ! \r\n";
                        return false;
                    }
                    else
                    {
                        BootInfo bootInfo = new BootInfo(dfuReply.payloadbuf, 8);
                        retInfo.strRet += "Rev  :  " + dfuReply.CurMsg;
                        retInfo.strErrInfo = bootInfo.ToString();
                        return true;
                    }
                }
            }
        }

        /// <summary>
        /// 擦除BootInfo
        /// </summary>
        public bool EraseBootInfo(ref FunRetInfo retInfo)
        {
            // Returns true whenever a reply is delivered; status 0x01 selects the success message.
            dfuReply = new DfuEventNotifier();
            resetEventSysCfg.Reset();
            retInfo.strErrInfo = "Port is closed ! \r\n";
            if (!CheckPortIsOpen())
                return false;
            else
            {
                byte[] sendByte = Global.dfu.BootInfoEraseFrameBuild();
                retInfo.strErrInfo = "FrameBuild fail ! \r\n";
                if (sendByte == null)
                    return false;
                else
                {
                    SendPureData(sendByte, 0, sendByte.Length);
                    retInfo.strRet = "Send :  " + StringPro.GetArrayLog(sendByte);
                    bSysCfg = true;
                    timSysCfg.Start();
                    resetEventSysCfg.WaitOne();
                    if (!bSysCfg)
                    {
                        retInfo.strErrInfo = "No response ! \r\n";
                        return false;
                    }
                    else
                    {
                        retInfo.strRet += "Rev  :  " + dfuReply.CurMsg;
                        if (dfuReply.payloadbuf[0] == 0x01)
                            retInfo.strErrInfo = "EraseBootInfo succ ! \r\n";
                        else
                            retInfo.strErrInfo = "EraseBootInfo fail ! \r\n";
                        return true;
                    }
                }
            }
        }

        /// <summary>
        /// Private form used by check_copy_addr, with the same 48-byte check and no messages.
        /// </summary>
        private bool GetBootInfo(ref BootInfo bootInfo)
        {
            dfuReply = new DfuEventNotifier();
            resetEventSysCfg.Reset();
            if (!CheckPortIsOpen())
                return false;
            else
            {
                byte[] sendByte = Global.dfu.BootInfoReadFrameBuild();
                if (sendByte == null)
                    return false;
                else
                {
                    SendPureData(sendByte, 0, sendByte.Length);
                    bSysCfg = true;
                    timSysCfg.Start();
                    resetEventSysCfg.WaitOne();
                    if (!bSysCfg)
                        return false;
                    else if (dfuReply.payloadbuf.Length != 48)
                        return false;
                    else
                    {
                        bootInfo = new BootInfo(dfuReply.payloadbuf, 8);
                        return true;
                    }
                }
            }
        }

        /// <summary>
        /// The index text "10" selects the builder overload that takes no index; any other text is
        /// passed on as the index.
        /// </summary>
        public bool DeleteImageInfo(string strIdx, ref FunRetInfo retInfo)
        {
            dfuReply = new DfuEventNotifier();
            resetEventSysCfg.Reset();
            retInfo.strErrInfo = "Port is closed ! \r\n";
            if (!CheckPortIsOpen())
                return false;
            else
            {
                byte[] sendByte;
                // Exact text match, so "0A" or " 10" go to the other overload.
                if (strIdx == "10")
                    sendByte = Global.dfu.SysConfigDeleteFrameBuild();
                else
                    sendByte = Global.dfu.SysConfigDeleteFrameBuild(strIdx);
                retInfo.strErrInfo = "FrameBuild fail ! \r\n";
                if (sendByte == null)
                    return false;
                else
                {
                    SendPureData(sendByte, 0, sendByte.Length);
                    retInfo.strRet = "Send :  " + StringPro.GetArrayLog(sendByte);
                    bSysCfg = true;
                    timSysCfg.Start();
                    resetEventSysCfg.WaitOne();
                    if (!bSysCfg)
                    {
                        retInfo.strErrInfo = "No response ! \r\n";
                        return false;
                    }
                    else
                    {
                        retInfo.strRet += "Rev  :  " + dfuReply.CurMsg;
                        retInfo.strErrInfo = "DeleteImageInfo succ \r\n";
                        return true;
                    }
                }
            }
        }

        /// <summary>
        /// Writes config data given as text; true whenever a reply is delivered. Here strRet gets
        /// the reply dump without the "Rev" prefix that the other methods add.
        /// </summary>
        public bool SetSystemConfig(string strAddr, string strData, string strLen, ref FunRetInfo retInfo)
        {
            dfuReply = new DfuEventNotifier();
            resetEventSysCfg.Reset();
            retInfo.strErrInfo = "Port is closed ! \r\n";
            if (!CheckPortIsOpen())
                return false;
            else
            {
                byte[] sendByte = Global.dfu.SysConfigUpdateFrameBuild(strAddr, strData, strLen);
                retInfo.strErrInfo = "FrameBuild fail ! \r\n";
                if (sendByte == null)
                    return false;
                else
                {
                    retInfo.strRet = "Send :  " + StringPro.GetArrayLog(sendByte);
                    SendPureData(sendByte, 0, sendByte.Length);
                    bSysCfg = true;
                    timSysCfg.Start();
                    resetEventSysCfg.WaitOne();
                    if (!bSysCfg)
                    {
                        retInfo.strErrInfo = "No response ! \r\n";
                        return false;
                    }
                    else
                    {
                        retInfo.strRet += dfuReply.CurMsg;
                        retInfo.strErrInfo = "SetSystemConfig succ \r\n";
                        return true;
                    }
                }
            }
        }

        public bool SetSystemConfig(string strAddr, string strData, string strLen)
        {
            dfuReply = new DfuEventNotifier();
            resetEventSysCfg.Reset();
            if (!CheckPortIsOpen())
                return false;
            else
            {
                byte[] sendByte = Global.dfu.SysConfigUpdateFrameBuild(strAddr, strData, strLen);
                if (sendByte == null)
                    return false;
                else
                {
                    SendPureData(sendByte, 0, sendByte.Length);
                    bSysCfg = true;
                    timSysCfg.Start();
                    resetEventSysCfg.WaitOne();
                    if (!bSysCfg)
                        return false;
                    else
                        return true;
                }
            }
        }

        /// <summary>
        /// Binary form; true only on status 0x01.
        /// </summary>
        public bool SetSystemConfig(uint Addr, byte[] arrData, uint Len)
        {
            dfuReply = new DfuEventNotifier();
            resetEventSysCfg.Reset();
            if (!CheckPortIsOpen())
                return false;
            else
            {
                byte[] sendByte = Global.dfu.SysConfigUpdateFrameBuild(Addr, arrData, Len);
                if (sendByte == null)
                    return false;
                else
                {
                    SendPureData(sendByte, 0, sendByte.Length);
                    bSysCfg = true;
                    timSysCfg.Start();
                    resetEventSysCfg.WaitOne();
                    if (!bSysCfg)
                        return false;
                    else
                    {
                        byte ret = dfuReply.payloadbuf[0];
                        if (ret == 0x01)
                            return true;
                        else
                            return false;
                    }
                }
            }
        }

        /// <summary>
        /// Sends the delete frame that takes no index. Unlike the other requests it does not test
        /// the port first, and true means only that a reply arrived.
        /// </summary>
        public bool erase_image_info_table()
        {
            dfuReply = new DfuEventNotifier();
            resetEventSysCfg.Reset();
            byte[] sendByte = Global.dfu.SysConfigDeleteFrameBuild();
            if (sendByte == null)
                return false;
            else
            {
                SendPureData(sendByte, 0, sendByte.Length);
                bSysCfg = true;
                timSysCfg.Start();
                resetEventSysCfg.WaitOne();
                if (!bSysCfg)
                    return false;
                else
                    return true;
            }
        }

        /// <summary>
        /// Reads the configuration area. A payload of 408 or 648 bytes is accepted and parsed from
        /// offset 8 with the chip type from user settings; the result is tagged with the hex
        /// strAddr and stored in Global.dfu.sysConfig.
        /// </summary>
        public bool GetSystemConfig(string strAddr, ref SysConfig sysConfig)
        {
            dfuReply = new DfuEventNotifier();
            resetEventSysCfg.Reset();
            if (!CheckPortIsOpen())
                return false;
            else
            {
                byte[] sendByte = Global.dfu.SysConfigReadFrameBuild();
                if (sendByte == null)
                    return false;
                else
                {
                    SendPureData(sendByte, 0, sendByte.Length);
                    bSysCfg = true;
                    timSysCfg.Start();
                    resetEventSysCfg.WaitOne();
                    if (!bSysCfg)
                        return false;
                    else if (dfuReply.payloadbuf.Length != 408 && dfuReply.payloadbuf.Length != 648)
                        return false;
                    else
                    {
                        sysConfig = new SysConfig(dfuReply.payloadbuf, 8, Global.usersets.dfucfg.ChipType);
                        sysConfig.addr = Convert.ToInt32(strAddr, 16);
                        Global.dfu.sysConfig = sysConfig;
                        return true;
                    }
                }
            }
        }

        /// <summary>
        /// 读取配置区域内容函数
        /// </summary>
        /// <returns></returns>
        public bool GetSystemConfig(ref SysConfig sysConfig, ref FunRetInfo retInfo)
        {
            // The same read with messages. Here the chip type comes from Global.dfu.chipInfo for a
            // 408-byte payload and is 2 for a 648-byte payload.
            dfuReply = new DfuEventNotifier();
            resetEventSysCfg.Reset();
            retInfo.strErrInfo = "Port is closed ! \r\n";
            if (!CheckPortIsOpen())
                return false;
            else
            {
                byte[] sendByte = Global.dfu.SysConfigReadFrameBuild();
                retInfo.strErrInfo = "FrameBuild fail ! \r\n";
                if (sendByte == null)
                    return false;
                else
                {
                    SendPureData(sendByte, 0, sendByte.Length);
                    retInfo.strRet = "Send :  " + StringPro.GetArrayLog(sendByte);
                    bSysCfg = true;
                    timSysCfg.Start();
                    resetEventSysCfg.WaitOne();
                    if (!bSysCfg)
                    {
                        retInfo.strErrInfo = "No response ! \r\n";
                        return false;
                    }
                    else
                    {
                        retInfo.strRet += "Rev  :  " + dfuReply.CurMsg;
                        retInfo.strErrInfo = "Res error ! \r\n";
                        if (dfuReply.payloadbuf.Length != 408 && dfuReply.payloadbuf.Length != 648 )
                            return false;
                        else
                        {
                            retInfo.strErrInfo = "GetSystemConfig succ \r\n";
                            if (dfuReply.payloadbuf.Length == 408)
                                sysConfig = new SysConfig(dfuReply.payloadbuf, 8, Global.dfu.chipInfo.chipType);
                            else if(dfuReply.payloadbuf.Length == 648)
                                sysConfig = new SysConfig(dfuReply.payloadbuf, 8, 2);
                            else
                                return false;
                            Global.dfu.sysConfig = sysConfig;
                            return true;
                        }

                    }
                }


            }
        }


        #endregion FrameType=2F 读取配置区域内容

        #region FrameType=28 NVDS操作
        private void timPnvds_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {

            try
            {
                PnvdsTimerCallback();
            }
            catch (System.Exception ex)
            {
                DebugCheck.WriteErrLog("timPnvds_Elapsed", ex);
            }
        }

        /// <summary>
        ///  NVDS操作响应事件，在串口数据处理的时候被触发
        /// </summary>
        private void PnvdsResCallback()
        {
            // Shared by the NVDS set, write, delete and read requests.
            bPnvds = true;
            timPnvds.Stop();
            resetEventPnvds.Set();

        }

        /// <summary>
        /// NVDS操作响应超时事件，在响应超时时候被触发
        /// </summary>
        private void PnvdsTimerCallback()
        {
            bPnvds = false;
            resetEventPnvds.Set();
        }
        /// <summary>
        /// Configures the NVDS area from text arguments; true means a reply arrived, and its
        /// payload is not inspected.
        /// </summary>
        public bool NvdsSet(string strAddr, string strSize)
        {
            dfuReply = new DfuEventNotifier();
            resetEventPnvds.Reset();
            if (!CheckPortIsOpen())
                return false;
            else
            {
                byte[] sendByte = Global.dfu.NVDSSetFrameBuild(strAddr, strSize);
                if (sendByte == null)
                    return false;
                else
                {
                    SendPureData(sendByte, 0, sendByte.Length);
                    bPnvds = true;
                    timPnvds.Start();
                    resetEventPnvds.WaitOne();
                    if (!bPnvds)
                        return false;
                    else
                        return true;
                }
            }
        }
        public bool NvdsSet(string strAddr, string strSize, ref FunRetInfo retInfo)
        {
            dfuReply = new DfuEventNotifier();
            resetEventPnvds.Reset();
            retInfo.strErrInfo = "Port is closed ! \r\n";
            if (!CheckPortIsOpen())
                return false;
            else
            {
                byte[] sendByte = Global.dfu.NVDSSetFrameBuild(strAddr, strSize);
                retInfo.strErrInfo = "FrameBuild fail ! \r\n";
                if (sendByte == null)
                    return false;
                else
                {
                    SendPureData(sendByte, 0, sendByte.Length);
                    retInfo.strRet = "Send :  " + StringPro.GetArrayLog(sendByte);
                    // Preset so that a timeout, which returns without writing a message, reports
                    // "No ack".
                    retInfo.strErrInfo = "No ack ! \r\n";
                    bPnvds = true;
                    timPnvds.Start();
                    resetEventPnvds.WaitOne();
                    if (!bPnvds)
                        return false;
                    else
                    {
                        retInfo.strRet += "Rev  :  " + dfuReply.CurMsg;
                        retInfo.strErrInfo = "NvdsSet succ \r\n";
                        return true;
                    }
                }
            }



        }
        /// <summary>
        /// Writes one tag's data; true whenever a reply is delivered.
        /// </summary>
        public bool NvdsWrite(string strTagID, string strLen, string strData)
        {
            dfuReply = new DfuEventNotifier();
            resetEventPnvds.Reset();
            if (!CheckPortIsOpen())
                return false;
            else
            {
                byte[] sendByte = Global.dfu.NVDSWriteFrameBuild(strTagID, strLen, strData);
                if (sendByte == null)
                    return false;
                else
                {
                    SendPureData(sendByte, 0, sendByte.Length);

                    bPnvds = true;
                    timPnvds.Start();
                    resetEventPnvds.WaitOne();
                    if (!bPnvds)

                        return false;
                    else
                        return true;
                }
            }
        }
        public bool NvdsWrite(string strTagID, string strLen, string strData, ref FunRetInfo retInfo)
        {
            dfuReply = new DfuEventNotifier();
            resetEventPnvds.Reset();
            retInfo.strErrInfo = "Port is closed ! \r\n";
            if (!CheckPortIsOpen())
                return false;
            else
            {
                byte[] sendByte = Global.dfu.NVDSWriteFrameBuild(strTagID, strLen, strData);
                retInfo.strErrInfo = "FrameBuild fail ! \r\n";
                if (sendByte == null)
                    return false;
                else
                {
                    SendPureData(sendByte, 0, sendByte.Length);
                    retInfo.strRet = "Send :  " + StringPro.GetArrayLog(sendByte);
                    bPnvds = true;
                    timPnvds.Start();
                    resetEventPnvds.WaitOne();
                    if (!bPnvds)
                    {
                        retInfo.strErrInfo = "No ack ! \r\n";
                        return false;
                    }

                    else
                    {
                        retInfo.strRet += "Rev  :  " + dfuReply.CurMsg;
                        retInfo.strErrInfo = "NvdsWrite succ \r\n";
                        return true;
                    }
                }
            }
        }
        /// <summary>
        /// Deletes one tag; true whenever a reply is delivered, payload unchecked.
        /// </summary>
        public bool NvdsDelete(string strTagID, ref FunRetInfo retInfo)
        {
            dfuReply = new DfuEventNotifier();
            resetEventPnvds.Reset();
            retInfo.strErrInfo = "Port is closed ! \r\n";
            if (!CheckPortIsOpen())
                return false;
            else
            {
                byte[] sendByte = Global.dfu.NVDSDelFrameBuild(strTagID);
                retInfo.strErrInfo = "FrameBuild fail ! \r\n";
                if (sendByte == null)
                    return false;
                else
                {
                    retInfo.strRet = "Send :  " + StringPro.GetArrayLog(sendByte);
                    SendPureData(sendByte, 0, sendByte.Length);
                    bPnvds = true;
                    timPnvds.Start();
                    resetEventPnvds.WaitOne();
                    if (!bPnvds)
                    {
                        retInfo.strErrInfo = "No ack ! \r\n";
                        return false;
                    }

                    else
                    {
                        retInfo.strRet += "Rev  :  " + dfuReply.CurMsg;
                        retInfo.strErrInfo = "NvdsDelete succ \r\n";
                        return true;
                    }
                }
            }
        }
        public bool NvdsDelete(string strTagID)
        {
            dfuReply = new DfuEventNotifier();
            resetEventPnvds.Reset();
            if (!CheckPortIsOpen())
                return false;
            else
            {
                byte[] sendByte = Global.dfu.NVDSDelFrameBuild(strTagID);
                if (sendByte == null)
                    return false;
                else
                {
                    SendPureData(sendByte, 0, sendByte.Length);
                    bPnvds = true;
                    timPnvds.Start();
                    resetEventPnvds.WaitOne();
                    if (!bPnvds)
                        return false;
                    else
                        return true;

                }
            }
        }

        /// <summary>
        /// Reads one tag. Success needs both pro and ack equal to 1 in the NvdsRes parsed from the
        /// reply. It copies the shorter of arrData and the returned data and leaves the rest of
        /// arrData unchanged: an 8-byte arrData and a 5-byte tag fill indexes 0 to 4.
        /// </summary>
        public bool NvdsRead(string strID, ref byte[] arrData, ref FunRetInfo retInfo)
        {
            dfuReply = new DfuEventNotifier();
            resetEventPnvds.Reset();
            retInfo.strErrInfo = "Port is closed ! \r\n";
            if (!CheckPortIsOpen())
                return false;
            else
            {
                byte[] sendByte = Global.dfu.NVDSReadFrameBuild(strID);
                retInfo.strErrInfo = "FrameBuild fail ! \r\n";
                if (sendByte == null)
                    return false;
                else
                {
                    retInfo.strRet = "Send :  " + StringPro.GetArrayLog(sendByte);
                    SendPureData(sendByte, 0, sendByte.Length);
                    bPnvds = true;
                    timPnvds.Start();
                    resetEventPnvds.WaitOne();
                    if (!bPnvds)
                    {
                        retInfo.strErrInfo = "No ack ! \r\n";
                        return false;
                    }

                    else
                    {
                        retInfo.strRet += "Rev  :  " + dfuReply.CurMsg;
                        NvdsRes nvdsRes = new NvdsRes(dfuReply.payloadbuf);
                        if (nvdsRes.pro == 1 && nvdsRes.ack == 1)
                        {
                            int len = arrData.Length <= nvdsRes.arrData.Length ? arrData.Length : nvdsRes.arrData.Length;
                            for (int i = 0; i < len; i++)
                                arrData[i] = nvdsRes.arrData[i];
                            retInfo.strErrInfo = "NvdsRead succ \r\n";
                            return true;
                        }
                        else
                        {
                            retInfo.strErrInfo = "NvdsRead fail \r\n" ;
                            return false;
                        }

                    }

                }
            }

        }


        #endregion FrameType=28 NVDS操作

        #region FrameType=29 Efuse操作
        private void timPefuse_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {

            try
            {
                PefuseTimerCallback();
            }
            catch (System.Exception ex)
            {
                DebugCheck.WriteErrLog("timPefuse_Elapsed", ex);
            }
        }

        /// <summary>
        /// Efuse操作响应事件，在串口数据处理的时候被触发
        /// </summary>
        private void PefuseResCallback()
        {
            // Shared by every efuse read and write in this class.
            bPefuse = true;
            timPefuse.Stop();
            resetEventPefuse.Set();

        }

        /// <summary>
        /// Efuse操作响应超时事件，在响应超时时候被触发
        /// </summary>
        private void PefuseTimerCallback()
        {
            bPefuse = false;
            resetEventPefuse.Set();
        }


        /// <summary>
        /// Writes efuse data given as text; true whenever a reply is delivered.
        /// </summary>
        public bool WriteEfuse(string strOffset, string strData, string strlen)
        {
            dfuReply = new DfuEventNotifier();
            resetEventPefuse.Reset();
            if (!CheckPortIsOpen())
                return false;
            else
            {
                byte[] sendByte = Global.dfu.EfuseWriteFrameBuild(strOffset, strData, strlen);
                if (sendByte == null)
                    return false;
                else
                {
                    SendPureData(sendByte, 0, sendByte.Length);
                    bPefuse = true;
                    timPefuse.Start();
                    resetEventPefuse.WaitOne();
                    if (!bPefuse)
                        return false;
                    else
                        return true;
                }
            }
        }
        /// <summary>
        /// On success strRet is replaced rather than appended to, so only the reply dump remains.
        /// </summary>
        public bool WriteEfuse(string strOffset, string strData, string strlen, ref FunRetInfo retInfo)
        {
            dfuReply = new DfuEventNotifier();
            resetEventPefuse.Reset();
            retInfo.strErrInfo = "Port is closed ! \r\n";
            if (!CheckPortIsOpen())
                return false;
            else
            {
                byte[] sendByte = Global.dfu.EfuseWriteFrameBuild(strOffset, strData, strlen);
                retInfo.strErrInfo = "FrameBuild fail ! \r\n";
                if (sendByte == null)
                    return false;
                else
                {
                    SendPureData(sendByte, 0, sendByte.Length);
                    retInfo.strRet = "Send :  " + StringPro.GetArrayLog(sendByte);
                    bPefuse = true;
                    timPefuse.Start();
                    resetEventPefuse.WaitOne();
                    if (!bPefuse)
                    {
                        retInfo.strErrInfo = "No ack ! \r\n";
                        return false;
                    }
                    else
                    {
                        retInfo.strErrInfo = "\r\n";
                        retInfo.strRet = "Rev  :  " + dfuReply.CurMsg;
                        return true;
                    }
                }
            }
        }

        /// <summary>
        /// Binary efuse write; true whenever a reply is delivered, with status 0x01 choosing the
        /// message.
        /// </summary>
        public bool WriteEfuse(int offset, byte[] arrData, int len, ref FunRetInfo retInfo)
        {
            dfuReply = new DfuEventNotifier();
            resetEventPefuse.Reset();
            retInfo.strErrInfo = "Port is closed ! \r\n";
            if (!CheckPortIsOpen())
                return false;
            else
            {
                byte[] sendByte = Global.dfu.EfuseWriteFrameBuild(offset, arrData, len);
                retInfo.strErrInfo = "FrameBuild fail ! \r\n";
                if (sendByte == null)
                    return false;
                else
                {
                    SendPureData(sendByte, 0, sendByte.Length);
                    retInfo.strRet = "Send :  " + StringPro.GetArrayLog(sendByte);
                    bPefuse = true;
                    timPefuse.Start();
                    resetEventPefuse.WaitOne();
                    if (!bPefuse)
                    {
                        retInfo.strErrInfo = "No ack ! \r\n";
                        return false;
                    }

                    else
                    {
                        retInfo.strRet = "Rev  :  " + dfuReply.CurMsg;
                        byte ret = dfuReply.payloadbuf[0];
                        if (ret == 0x01)
                            retInfo.strErrInfo = "WriteEfuse succ ! \r\n" ;
                        else
                            retInfo.strErrInfo = "WriteEfuse fail ! \r\n";
                        return true;
                    }
                }
            }
        }
        public bool WriteEfuse(int offset, byte[] arrData, int len)
        {
            dfuReply = new DfuEventNotifier();
            resetEventPefuse.Reset();
            if (!CheckPortIsOpen())
                return false;
            else
            {
                byte[] sendByte = Global.dfu.EfuseWriteFrameBuild(offset, arrData, len);
                if (sendByte == null)
                    return false;
                else
                {
                    SendPureData(sendByte, 0, sendByte.Length);
                    bPefuse = true;
                    timPefuse.Start();
                    resetEventPefuse.WaitOne();
                    if (!bPefuse)
                        return false;
                    else
                        return true;
                }
            }
        }


        /// <summary>
        /// 读取全部efuse
        /// </summary>
        /// <param name="arr_efuse"></param>
        /// <returns></returns>
        public bool read_all_efuse(ref byte[] arr_efuse, ref FunRetInfo retInfo)
        {
            // Reads all 512 efuse bytes from offset 0. It requires a 512-byte arr_efuse and a
            // 518-byte reply payload, with the data after a 6-byte prefix.
            dfuReply = new DfuEventNotifier();
            resetEventPefuse.Reset();
            retInfo.strErrInfo = "Port is closed ! \r\n";
            if (!CheckPortIsOpen())
                return false;
            else
            {
                string strOffset = "0";
                string strlen = "512";
                byte[] sendByte = Global.dfu.EfuseReadFrameBuild(strOffset, strlen);
                retInfo.strErrInfo = "FrameBuild fail ! \r\n";
                if (sendByte == null)
                    return false;
                else
                {
                    SendPureData(sendByte, 0, sendByte.Length);
                    retInfo.strRet = "Send :  " + StringPro.GetArrayLog(sendByte);
                    bPefuse = true;
                    timPefuse.Start();
                    resetEventPefuse.WaitOne();
                    if (!bPefuse)
                    {
                        retInfo.strErrInfo = "No ack ! \r\n";
                        return false;
                    }
                    else
                    {
                        retInfo.strRet = "Rev  :  " + dfuReply.CurMsg;
                        // arr_efuse's length is checked only after the device has answered, so a
                        // wrongly sized array still costs a full round trip.
                        if (arr_efuse.Length != 512)
                        {
                            retInfo.strErrInfo = "Ack error! \r\n";
                            return false;
                        }
                        else if (dfuReply.payloadbuf.Length != 518)
                        {
                            retInfo.strErrInfo = "Ack error! \r\n";
                            return false;
                        }
                        else
                        {
                            Thread.Sleep(5);
                            for (int i = 0; i < arr_efuse.Length; i++)
                                arr_efuse[i] = dfuReply.payloadbuf[i + 6];
                            return true;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 指定长度读efuse
        /// </summary>
        /// <param name="strOffset"></param>
        /// <param name="strlen"></param>
        /// <param name="arr_efuse"></param>
        /// <returns></returns>
        public bool read_efuse(string strOffset, string strlen, ref byte[] arr_efuse, ref FunRetInfo retInfo)
        {
            // Checks its inputs before sending: the offset is hex and a multiple of 4, the length
            // is decimal and a multiple of 4, and arr_efuse must be exactly that long. Example:
            // offset "10" (16) with length "8" passes, while length "6" fails. The data is read
            // from payload index 6.
            dfuReply = new DfuEventNotifier();
            resetEventPefuse.Reset();
            retInfo.strErrInfo = "Port is closed ! \r\n";
            if (!CheckPortIsOpen())
                return false;
            else
            {
                retInfo.strErrInfo = "Offset is empty ! \r\n";
                if (strOffset == "")
                    return false;
                else
                {
                    retInfo.strErrInfo = "Len is empty ! \r\n";
                    if (strlen == "")
                        return false;
                    else
                    {
                        int nOffset = Convert.ToInt32(strOffset, 16);
                        retInfo.strErrInfo = "Offset is not 4 bytes allign ! \r\n";
                        if (nOffset % 4 != 0)
                            return false;
                        int nLen = Convert.ToInt32(strlen);
                        retInfo.strErrInfo = "Len is not 4 bytes allign ! \r\n";
                        if (nLen % 4 != 0)
                            return false;
                        retInfo.strErrInfo = "Dest array len is not eual to read len ! \r\n";
                        if (arr_efuse.Length != nLen)
                            return false;
                        else
                        {
                            byte[] sendByte = Global.dfu.EfuseReadFrameBuild(strOffset, strlen);

                            retInfo.strErrInfo = "FrameBuild fail ! \r\n";
                            if (sendByte == null)
                                return false;
                            else
                            {
                                SendPureData(sendByte, 0, sendByte.Length);
                                retInfo.strRet = "Send :  " + StringPro.GetArrayLog(sendByte);
                                bPefuse = true;
                                timPefuse.Start();
                                resetEventPefuse.WaitOne();
                                if (!bPefuse)
                                {
                                    retInfo.strErrInfo = "No ack ! \r\n";
                                    return false;
                                }
                                else
                                {
                                    for (int i = 0; i < arr_efuse.Length; i++)
                                        arr_efuse[i] = dfuReply.payloadbuf[i + 6];
                                    retInfo.strErrInfo = "Read_efuse succ ! \r\n";
                                    retInfo.strRet += "Rev  :  " + dfuReply.CurMsg;
                                    return true;
                                }
                            }


                        }
                    }
                }
            }
        }
        /// <summary>
        /// 指定长度读efuse
        /// </summary>
        /// <param name="strOffset"></param>
        /// <param name="strlen"></param>
        /// <param name="arr_efuse"></param>
        /// <returns></returns>
        public bool read_efuse(string strOffset, string strlen, ref byte[] arr_efuse)
        {
            // Unchecked variant: copies arr_efuse.Length bytes from payload index 6, so arr_efuse
            // must match the requested length.
            dfuReply = new DfuEventNotifier();
            resetEventPefuse.Reset();
            if (!CheckPortIsOpen())
                return false;
            else
            {
                byte[] sendByte = Global.dfu.EfuseReadFrameBuild(strOffset, strlen);
                if (sendByte == null)
                    return false;
                else
                {
                    SendPureData(sendByte, 0, sendByte.Length);
                    bPefuse = true;
                    timPefuse.Start();
                    resetEventPefuse.WaitOne();
                    if (!bPefuse)
                        return false;
                    else
                    {
                        for (int i = 0; i < arr_efuse.Length; i++)
                            arr_efuse[i] = dfuReply.payloadbuf[i + 6];
                        return true;
                    }
                }
            }
        }
        /// <summary>
        /// 读取全部efuse
        /// </summary>
        /// <param name="arr_efuse"></param>
        /// <returns></returns>
        public bool read_all_efuse(ref byte[] arr_efuse)
        {
            // Silent 512-byte read used by CheckChipEnc, with the same 512 and 518 length checks.
            dfuReply = new DfuEventNotifier();
            resetEventPefuse.Reset();
            if (!CheckPortIsOpen())
                return false;
            else
            {
                string strOffset = "0";
                string strlen = "512";
                byte[] sendByte = Global.dfu.EfuseReadFrameBuild(strOffset, strlen);
                if (sendByte == null)
                    return false;
                else
                {
                    SendPureData(sendByte, 0, sendByte.Length);
                    bPefuse = true;
                    timPefuse.Start();
                    resetEventPefuse.WaitOne();
                    if (!bPefuse)
                        return false;
                    else
                    {
                        if (arr_efuse.Length != 512)
                            return false;
                        else if (dfuReply.payloadbuf.Length != 518)
                            return false;
                        else
                        {
                            Thread.Sleep(5);
                            for (int i = 0; i < arr_efuse.Length; i++)
                                arr_efuse[i] = dfuReply.payloadbuf[i + 6];
                            return true;
                        }
                    }
                }


            }
        }



        /// <summary>
        /// Reads 4 bytes at hex offset 0150 and accepts only a 10-byte payload: a 6-byte prefix
        /// plus the data.
        /// </summary>
        public bool read_efuse_test(ref byte[] arr_efuse)
        {
            dfuReply = new DfuEventNotifier();
            resetEventPefuse.Reset();
            if (!CheckPortIsOpen())
                return false;
            else
            {
                string strOffset = "0150";
                string strlen = "4";
                byte[] sendByte = Global.dfu.EfuseReadFrameBuild(strOffset, strlen);
                if (sendByte == null)
                    return false;
                else
                {
                    SendPureData(sendByte, 0, sendByte.Length);
                    bPefuse = true;
                    timPefuse.Start();
                    resetEventPefuse.WaitOne();
                    if (!bPefuse)
                        return false;
                    else
                    {
                        if (dfuReply.payloadbuf.Length != 10)
                            return false;
                        else
                        {
                            Thread.Sleep(5);
                            for (int i = 0; i < arr_efuse.Length; i++)
                                arr_efuse[i] = dfuReply.payloadbuf[i + 6];
                            return true;
                        }
                    }
                }


            }
        }

        #endregion FrameType=29 Efuse操作
        #region FrameType=2A--spi flash 设置
        private void timCflash_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {

            try
            {
                CflashTimerCallback();
            }
            catch (System.Exception ex)
            {
                DebugCheck.WriteErrLog("timCflash_Elapsed", ex);
            }
        }

        /// <summary>
        ///  spi flash 设置响应事件，在串口数据处理的时候被触发
        /// </summary>
        private void CflashResCallback()
        {
            // Shared by the three ExFlashConfig overloads.
            bCflash = true;
            timCflash.Stop();
            resetEventCflash.Set();

        }

        /// <summary>
        /// spi flash 设置响应超时事件，在响应超时时候被触发
        /// </summary>
        private void CflashTimerCallback()
        {
            bCflash = false;
            resetEventCflash.Set();
        }
        /// <summary>
        /// 设置EXT_FLASH参数
        /// </summary>
        /// <returns></returns>
        public bool ExFlashConfig(UserSetDfu dfucfg)
        {
            // Sends the external SPI flash settings from dfucfg; true only on status 0x01.
            dfuReply = new DfuEventNotifier();
            resetEventCflash.Reset();
            if (!CheckPortIsOpen())
                return false;
            else
            {
                byte[] sendByte = Global.dfu.SpiSetFrameBuild(dfucfg);
                if (sendByte == null)
                    return false;
                else
                {
                    SendPureData(sendByte, 0, sendByte.Length);
                    bCflash = true;
                    timCflash.Start();
                    resetEventCflash.WaitOne();
                    if (!bCflash)
                        return false;
                    else
                    {
                        byte ret = dfuReply.payloadbuf[0];
                        if (ret == 0x01)
                            return true;
                        else
                            return false;
                    }
                }
            }
        }
        /// <summary>
        /// Same request using Global.usersets.dfucfg, with results in retInfo.
        /// </summary>
        public bool ExFlashConfig(ref FunRetInfo retInfo)
        {
            dfuReply = new DfuEventNotifier();
            resetEventCflash.Reset();
            retInfo.strErrInfo = "Port is closed ! \r\n";
            if (!CheckPortIsOpen())
                return false;
            else
            {
                byte[] sendByte = Global.dfu.SpiSetFrameBuild(Global.usersets.dfucfg);
                retInfo.strErrInfo = "FrameBuild fail ! \r\n";
                if (sendByte == null)
                    return false;
                else
                {
                    SendPureData(sendByte, 0, sendByte.Length);
                    retInfo.strRet = "Send :  " + StringPro.GetArrayLog(sendByte);
                    bCflash = true;
                    timCflash.Start();
                    resetEventCflash.WaitOne();
                    if (!bCflash)
                    {
                        retInfo.strErrInfo = "No ack ! \r\n";
                        return false;
                    }

                    else
                    {
                        retInfo.strRet += "Rev  :  " + dfuReply.CurMsg;
                        byte ret = dfuReply.payloadbuf[0];
                        if (ret == 0x01)
                        {
                            retInfo.strErrInfo = "ExFlashConfig succ \r\n";
                            return true;
                        }
                        else
                        {
                            retInfo.strErrInfo = "ExFlashConfig ack error ! \r\n";
                            return false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Silent form using Global.usersets.dfucfg; true only on status 0x01.
        /// </summary>
        public bool ExFlashConfig()
        {
            dfuReply = new DfuEventNotifier();
            resetEventCflash.Reset();
            if (!CheckPortIsOpen())
                return false;
            else
            {
                byte[] sendByte = Global.dfu.SpiSetFrameBuild(Global.usersets.dfucfg);
                if (sendByte == null)
                    return false;
                else
                {
                    SendPureData(sendByte, 0, sendByte.Length);
                    bCflash = true;
                    timCflash.Start();
                    resetEventCflash.WaitOne();
                    if (!bCflash)
                        return false;
                    else
                    {
                        byte ret = dfuReply.payloadbuf[0];
                        if (ret == 0x01)
                            return true;
                        else
                            return false;
                    }
                }
            }
        }

        #endregion FrameType=2A--spi flash 设置

        #region FrameType=2B--获取Flash ID


        private void timFlashId_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {

            try
            {
                FlashIdTimerCallback();
            }
            catch (System.Exception ex)
            {
                DebugCheck.WriteErrLog("timFlashId_Elapsed", ex);
            }
        }

        /// <summary>
        /// 获取FlashID响应事件，在串口数据处理的时候被触发
        /// </summary>
        private void FlashIdResCallback()
        {
            // Shared by both GetFlashID overloads.
            bFlashId = true;
            timFlashId.Stop();
            resetEventFlashId.Set();

        }

        /// <summary>
        /// 获取FlashID响应超时事件，在响应超时时候被触发
        /// </summary>
        private void FlashIdTimerCallback()
        {
            bFlashId = false;
            resetEventFlashId.Set();
        }
        /// <summary>
        /// On status 0x01, copies payload bytes 1 to 8 into arrData, which needs at least eight
        /// slots.
        /// </summary>
        public bool GetFlashID(byte flash_type, ref byte[] arrData)
        {
            dfuReply = new DfuEventNotifier();
            resetEventFlashId.Reset();
            if (!CheckPortIsOpen())
                return false;
            else
            {
                byte[] sendByte = Global.dfu.GetFlashIDFrameBuild(flash_type);
                if (sendByte == null)
                    return false;
                else
                {
                    SendPureData(sendByte, 0, sendByte.Length);
                    bFlashId = true;
                    timFlashId.Start();
                    resetEventFlashId.WaitOne();
                    if (!bFlashId)
                        return false;
                    else
                    {
                        byte ret = dfuReply.payloadbuf[0];
                        if (ret == 0x01)
                        {
                            for (int i = 0; i < 8; i++)
                                arrData[i] = dfuReply.payloadbuf[1 + i];
                            return true;
                        }
                        else
                            return false;
                    }
                }
            }
        }
        /// <summary>
        /// Decodes the same eight bytes as two little-endian words, id from bytes 1 to 4 and len
        /// from bytes 5 to 8. Example: 01 11 22 33 44 00 10 00 00 gives id 0x44332211 and len
        /// 0x00001000.
        /// </summary>
        public bool GetFlashID(byte flash_type, ref uint id, ref uint len, ref FunRetInfo retInfo)
        {
            dfuReply = new DfuEventNotifier();
            resetEventFlashId.Reset();
            retInfo.strErrInfo = "Port is closed ! \r\n";
            if (!CheckPortIsOpen())
                return false;
            else
            {
                byte[] sendByte = Global.dfu.GetFlashIDFrameBuild(flash_type);
                retInfo.strErrInfo = "FrameBuild fail ! \r\n";
                if (sendByte == null)
                    return false;
                else
                {
                    SendPureData(sendByte, 0, sendByte.Length);
                    retInfo.strRet = "Send :  " + StringPro.GetArrayLog(sendByte);
                    bFlashId = true;
                    timFlashId.Start();
                    resetEventFlashId.WaitOne();
                    if (!bFlashId)
                    {
                        retInfo.strErrInfo = "No ack ! \r\n";
                        return false;
                    }

                    else
                    {
                        retInfo.strRet += "Rev  :  " + dfuReply.CurMsg;
                        retInfo.strErrInfo = "GetFlashInfo succ \r\n";
                        byte ret = dfuReply.payloadbuf[0];
                        if (ret == 0x01)
                        {
                            id = (uint)(dfuReply.payloadbuf[1] | (dfuReply.payloadbuf[2] << 8) | (dfuReply.payloadbuf[3] << 16) | (dfuReply.payloadbuf[4] << 24));
                            len = (uint)(dfuReply.payloadbuf[5] | (dfuReply.payloadbuf[6] << 8) | (dfuReply.payloadbuf[7] << 16) | (dfuReply.payloadbuf[8] << 24));
                            return true;
                        }
                        else
                        {
                            retInfo.strErrInfo = "Ack error ! \r\n";
                            return false;
                        }
                    }
                }


            }
        }
        #endregion FrameType=2B--获取Flash ID

        #region FrameType=2C--读写寄存器
        private void timRwReg_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {

            try
            {
                RwRegTimerCallback();
            }
            catch (System.Exception ex)
            {
                DebugCheck.WriteErrLog("timRwReg_Elapsed", ex);
            }
        }

        /// <summary>
        ///  读写寄存器响应事件，在串口数据处理的时候被触发
        /// </summary>
        private void RwRegResCallback()
        {
            // Shared by ReadReg and WriteReg, and through them by reset_chip and the clock
            // routines.
            bRwReg = true;
            timRwReg.Stop();
            resetEventRwReg.Set();

        }

        /// <summary>
        /// 读写寄存器响应超时事件，在响应超时时候被触发
        /// </summary>
        private void RwRegTimerCallback()
        {
            bRwReg = false;
            resetEventRwReg.Set();
        }

        /// <summary>
        /// Reads a 32-bit register: the value is payload bytes 1 to 4, little-endian, and the
        /// status byte is not checked. Example: payload 01 78 56 34 12 yields 0x12345678.
        /// Global.RegValue is cleared first; this instance's RegValue is not touched.
        /// </summary>
        public bool ReadReg(uint addr, ref uint reg_val)
        {
            dfuReply = new DfuEventNotifier();
            resetEventRwReg.Reset();
            if (!CheckPortIsOpen())
                return false;
            else
            {
                Global.RegValue = 0;
                byte[] sendByte = Global.dfu.RegReadFrameBuild(addr);
                if (sendByte == null)
                    return false;
                else
                {
                    SendPureData(sendByte, 0, sendByte.Length);
                    bRwReg = true;
                    timRwReg.Start();
                    resetEventRwReg.WaitOne();
                    if (!bRwReg)
                        return false;
                    else
                    {
                        uint tmpval = 0;
                        tmpval +=  dfuReply.payloadbuf[1];
                        tmpval += (uint)dfuReply.payloadbuf[2] << 8;
                        tmpval += (uint)dfuReply.payloadbuf[3] << 16;
                        tmpval += (uint)dfuReply.payloadbuf[4] << 24;

                        reg_val = tmpval;
                        return true;
                    }
                }
            }
        }

        /// <summary>
        /// The same read with messages; strErrInfo is preset to "No ack" so that a timeout reports
        /// it.
        /// </summary>
        public bool ReadReg(uint addr, ref uint reg_val, ref FunRetInfo retInfo)
        {
            dfuReply = new DfuEventNotifier();
            resetEventRwReg.Reset();
            retInfo.strErrInfo = "Port is closed ! \r\n";
            if (!CheckPortIsOpen())
                return false;
            else
            {

                Global.RegValue = 0;
                byte[] sendByte = Global.dfu.RegReadFrameBuild(addr);
                retInfo.strErrInfo = "FrameBuild fail ! \r\n";
                if (sendByte == null)
                    return false;
                else
                {
                    SendPureData(sendByte, 0, sendByte.Length);
                    retInfo.strRet = "Send :  " + StringPro.GetArrayLog(sendByte);
                    retInfo.strErrInfo = "No ack ! \r\n";
                    bRwReg = true;
                    timRwReg.Start();
                    resetEventRwReg.WaitOne();
                    if (!bRwReg)
                        return false;
                    else
                    {
                        retInfo.strRet += "Rev  :  " + dfuReply.CurMsg;
                        retInfo.strErrInfo = "ReadReg succ \r\n";
                        uint tmpval = 0;
                        tmpval +=  dfuReply.payloadbuf[1];
                        tmpval += (uint)dfuReply.payloadbuf[2] << 8;
                        tmpval += (uint)dfuReply.payloadbuf[3] << 16;
                        tmpval +=  ((uint)dfuReply.payloadbuf[4] << 24);


                        reg_val = tmpval;
                        return true;
                    }
                }
            }
        }

        /// <summary>
        /// With bNeedAck false, a missing reply still returns true; otherwise the result is true
        /// only when a reply arrives, and its payload is not checked.
        /// </summary>
        public bool WriteReg(uint addr, uint reg_val, bool bNeedAck, ref FunRetInfo retInfo)
        {
            dfuReply = new DfuEventNotifier();
            resetEventRwReg.Reset();
            retInfo.strErrInfo = "Port is closed ! \r\n";
            if (!CheckPortIsOpen())
                return false;
            else
            {

                byte[] sendByte = Global.dfu.RegWriteFrameBuild(addr, reg_val);
                retInfo.strErrInfo = "FrameBuild fail ! \r\n";
                if (sendByte == null)
                    return false;
                else
                {
                    SendPureData(sendByte, 0, sendByte.Length);
                    retInfo.strRet = "Send :  " + StringPro.GetArrayLog(sendByte);
                    bRwReg = true;
                    timRwReg.Start();
                    resetEventRwReg.WaitOne();
                    if (!bRwReg)
                    {
                        if (bNeedAck)
                        {
                            retInfo.strErrInfo = "No ack ! \r\n";
                            return false;
                        }
                        else
                        {
                            retInfo.strErrInfo = "WriteReg succ \r\n";
                            return true;
                        }
                    }
                    else
                    {
                        retInfo.strRet += "Rev  :  " + dfuReply.CurMsg;
                        retInfo.strErrInfo = "WriteReg succ \r\n";
                        return true;
                    }
                }
            }
        }

        /// <summary>
        /// Silent WriteReg with the same bNeedAck rule.
        /// </summary>
        public bool WriteReg(uint addr, uint reg_val, bool bNeedAck)
        {
            dfuReply = new DfuEventNotifier();
            resetEventRwReg.Reset();
            if (!CheckPortIsOpen())
                return false;
            else
            {
                byte[] sendByte = Global.dfu.RegWriteFrameBuild(addr, reg_val);
                if (sendByte == null)
                    return false;
                else
                {
                    SendPureData(sendByte, 0, sendByte.Length);
                    bRwReg = true;
                    timRwReg.Start();
                    resetEventRwReg.WaitOne();
                    if (!bRwReg)
                    {
                        if (bNeedAck)
                            return false;
                        else
                            return true;
                    }
                    else
                        return true;
                }
            }
        }
        #endregion FrameType=2C--读写寄存器


        #region FrameType=37--掉电保存
        private void timCopyFlash_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {

            try
            {
                CopyFlashTimerCallback();
            }
            catch (System.Exception ex)
            {
                DebugCheck.WriteErrLog("timCopyFlash_Elapsed", ex);
            }
        }

        /// <summary>
        /// 掉电保存响应事件，在串口数据处理的时候被触发
        /// </summary>
        private void CopyFlashResCallback()
        {
            // Wakes FlashCopy, the only waiter on this trio.
            bCopyFlash = true;
            timCopyFlash.Stop();
            resetEventCopyFlash.Set();

        }

        /// <summary>
        /// 掉电保存响应超时事件，在响应超时时候被触发
        /// </summary>
        private void CopyFlashTimerCallback()
        {
            bCopyFlash = false;
            resetEventCopyFlash.Set();
        }

        /// <summary>
        /// Copies flash from strSrc to strDest; true only on status 0x01.
        /// </summary>
        public bool FlashCopy(string strDest, string strSrc, string strLen, ref FunRetInfo retInfo)
        {
            dfuReply = new DfuEventNotifier();
            resetEventCopyFlash.Reset();
            retInfo.strErrInfo = "Port is closed ! \r\n";
            if (!CheckPortIsOpen())
                return false;
            else
            {
                byte[] sendByte = Global.dfu.FlashCopyFrameBuild(strDest, strSrc, strLen);
                retInfo.strErrInfo = "FrameBuild fail ! \r\n";
                if (sendByte == null)
                    return false;
                else
                {
                    SendPureData(sendByte, 0, sendByte.Length);
                    retInfo.strRet = "Send :  " + StringPro.GetArrayLog(sendByte);
                    bCopyFlash = true;
                    timCopyFlash.Start();
                    resetEventCopyFlash.WaitOne();
                    if (!bCopyFlash)
                    {
                        retInfo.strErrInfo = "No ack ! \r\n";
                        return false;
                    }
                    else
                    {
                        retInfo.strRet += "Rev  :  " + dfuReply.CurMsg;
                        byte ret = dfuReply.payloadbuf[0];
                        if (ret == 0x01)
                        {
                            retInfo.strErrInfo = "FlashCopy succ \r\n";
                            return true;
                        }
                        else
                        {
                            retInfo.strErrInfo = "FlashCopy fail \r\n";
                            return false;
                        }
                    }
                }
            }
        }
        #endregion FrameType=37--掉电保存
        #region FrameType=2E--续命
        private void timResume_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {

            try
            {
                ResumeTimerCallback();
            }
            catch (System.Exception ex)
            {
                DebugCheck.WriteErrLog("timResume_Elapsed", ex);
            }
        }

        /// <summary>
        /// 续命响应事件，在串口数据处理的时候被触发
        /// </summary>
        private void ResumeResCallback()
        {
            // Wakes either DevRecovery overload.
            bResume = true;
            timResume.Stop();
            resetEventResume.Set();
        }

        /// <summary>
        /// 续命响应超时事件，在响应超时时候被触发
        /// </summary>
        private void ResumeTimerCallback()
        {
            bResume = false;
            resetEventResume.Set();
        }

        ///续命
        public bool DevRecovery()
        {
            // Sends the resume frame; true when a resume reply arrives, whatever its payload.
            dfuReply = new DfuEventNotifier();
            resetEventResume.Reset();
            if (!CheckPortIsOpen())
                return false;
            else
            {
                byte[] sendByte = Global.dfu.DevResumeFrameBuild();
                if (sendByte == null)
                    return false;
                else
                {
                    SendPureData(sendByte, 0, sendByte.Length);
                    bResume = true;
                    timResume.Start();
                    resetEventResume.WaitOne();
                    if (!bResume)
                        return false;
                    else
                    {
                        return true;
                    }
                }
            }

        }
        public bool DevRecovery(ref FunRetInfo retInfo)
        {
            dfuReply = new DfuEventNotifier();
            resetEventResume.Reset();
            retInfo.strErrInfo = "Port is closed ! \r\n";
            if (!CheckPortIsOpen())
                return false;
            else
            {
                byte[] sendByte = Global.dfu.DevResumeFrameBuild();
                retInfo.strErrInfo = "FrameBuild fail ! \r\n";
                if (sendByte == null)
                    return false;
                else
                {
                    SendPureData(sendByte, 0, sendByte.Length);
                    retInfo.strRet = "Send :  " + StringPro.GetArrayLog(sendByte);
                    retInfo.strErrInfo = "No response ! \r\n";
                    bResume = true;
                    timResume.Start();
                    resetEventResume.WaitOne();
                    if (!bResume)
                        return false;
                    else
                    {
                        retInfo.strRet += "Rev  :  " + dfuReply.CurMsg;
                        retInfo.strErrInfo = "DevRecovery succ \r\n";
                        return true;
                    }
                }
            }

        }
        #endregion FrameType=2E--续命
        #region FrameType=2F--Jump执行代码
        private void timJump_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {

            try
            {
                JumpTimerCallback();
            }
            catch (System.Exception ex)
            {
                DebugCheck.WriteErrLog("timJump_Elapsed", ex);
            }
        }
        

        /// <summary>
        /// Jump执行代码响应事件，在串口数据处理的时候被触发
        /// </summary>
        private void JumpResCallback()
        {
            // Wakes either Jump overload.
            bJump = true;
            timJump.Stop();
            resetEventJump.Set();

        }

        /// <summary>
        /// Jump执行代码响应超时事件，在响应超时时候被触发
        /// </summary>
        private void JumpTimerCallback()
        {
            bJump = false;
            resetEventJump.Set();
        }

        //Jump指令
        public bool Jump(ref FunRetInfo retInfo, uint jumpAddr)
        {
            // Does not replace dfuReply before sending, so on success strRet shows the frame
            // parsed most recently, which is the jump reply itself.
            resetEventJump.Reset();
            retInfo.strErrInfo = "Port is closed ! \r\n";
            if (!CheckPortIsOpen())
                return false;
            else
            {
                byte[] sendByte = Global.dfu.Jump(jumpAddr);
                retInfo.strErrInfo = "FrameBuild fail ! \r\n";
                if (sendByte == null)
                    return false;
                else
                {
                    SendPureData(sendByte, 0, sendByte.Length);
                    retInfo.strRet = "Send :  " + StringPro.GetArrayLog(sendByte);
                    retInfo.strErrInfo = "No response ! \r\n";
                    bJump = true;
                    timJump.Start();
                    resetEventJump.WaitOne();
                    if (!bJump)
                        return false;
                    else
                    {
                        retInfo.strRet += "Rev  :  " + dfuReply.CurMsg;
                        retInfo.strErrInfo = "Jump succ \r\n";
                        return true;
                    }
                }
            }
        }

        /// <summary>
        /// Silent jump; true when a reply of this type arrives.
        /// </summary>
        public bool Jump(uint jumpAddr)
        {
            resetEventJump.Reset();
            if (!CheckPortIsOpen())
                return false;
            else
            {
                byte[] sendByte = Global.dfu.Jump(jumpAddr);
                if (sendByte == null)
                    return false;
                else
                {
                    SendPureData(sendByte, 0, sendByte.Length);
                    bJump = true;
                    timJump.Start();
                    resetEventJump.WaitOne();
                    if (!bJump)
                        return false;
                    else
                        return true;
                }
            }

        }
        #endregion FrameType=2F--Jump执行代码

        #region FrameType=31--Aspen若干OTP操作

        private void timPotp_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {

            try
            {
                PotpTimerCallback();
            }
            catch (System.Exception ex)
            {
                DebugCheck.WriteErrLog("timPotp_Elapsed", ex);
            }
        }

        /// <summary>
        /// Aspen若干OTP操作响应事件，在串口数据处理的时候被触发
        /// </summary>
        private void PotpResCallback()
        {
            // Shared by the OTP write, read and delete requests.
            bPotp = true;
            timPotp.Stop();
            resetEventPotp.Set();

        }

        /// <summary>
        /// Aspen若干OTP操作响应超时事件，在响应超时时候被触发
        /// </summary>
        private void PotpTimerCallback()
        {
            bPotp = false;
            resetEventPotp.Set();
        }


        /// <summary>
        /// OTP写操作
        /// </summary>
        /// <param name="strAddr"></param>
        /// <param name="strLen"></param>
        /// <param name="strData"></param>
        /// <returns></returns>
        public bool OtpWrite(string strAddr, string strLen, string strData, ref FunRetInfo retInfo)
        {
            // OTP write from text arguments; true whenever a reply is delivered.
            dfuReply = new DfuEventNotifier();
            resetEventPotp.Reset();
            retInfo.strErrInfo = "Port is closed ! \r\n" ;
            if (!CheckPortIsOpen())
                return false;
            else
            {
                byte[] sendByte = Global.dfu.OtpWriteFrameBuild(strAddr, strLen, strData);
                retInfo.strErrInfo = "FrameBuild fail ! \r\n";
                if (sendByte == null)
                    return false;
                else
                {
                    SendPureData(sendByte, 0, sendByte.Length);
                    retInfo.strRet = "Send :  " + StringPro.GetArrayLog(sendByte);
                    bPotp = true;
                    timPotp.Start();
                    resetEventPotp.WaitOne();
                    if (!bPotp)
                    {
                        retInfo.strErrInfo = "No ack ! \r\n";
                        return false;
                    }

                    else
                    {
                        retInfo.strRet += "Rev  :  " + dfuReply.CurMsg;
                        retInfo.strErrInfo = "OtpWrite succ \r\n";
                        return true;
                    }
                }
            }
        }

        /// <summary>
        /// Requests arrData.Length bytes. When OtpRes reports ack 1, arrData is replaced with a new
        /// array holding what the reply returned, so its length can differ from the request.
        /// </summary>
        public bool OtpRead(string Addr, ref byte[] arrData, ref FunRetInfo retInfo)
        {
            dfuReply = new DfuEventNotifier();
            resetEventPotp.Reset();
            retInfo.strErrInfo = "Port is closed ! \r\n";
            if (!CheckPortIsOpen())
                return false;
            else
            {
                byte[] sendByte = Global.dfu.OtpReadFrameBuild(Addr, arrData.Length);
                retInfo.strErrInfo = "FrameBuild fail ! \r\n";
                if (sendByte == null)
                    return false;
                else
                {
                    SendPureData(sendByte, 0, sendByte.Length);
                    retInfo.strRet = "Send :  " + StringPro.GetArrayLog(sendByte);
                    bPotp = true;
                    timPotp.Start();
                    resetEventPotp.WaitOne();
                    if (!bPotp)
                    {
                        retInfo.strErrInfo = "No ack ! \r\n";
                        return false;
                    }

                    else
                    {
                        retInfo.strRet += "Rev  :  " + dfuReply.CurMsg;
                        retInfo.strErrInfo = "OtpRead succ \r\n";
                        OtpRes otpRes = new OtpRes(dfuReply.payloadbuf);
                        if (otpRes.ack == 1)
                        {
                            int len = otpRes.arrData.Length;
                            arrData = new byte[len];
                            for (int i = 0; i < len; i++)
                                arrData[i] = otpRes.arrData[i];
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// OTP delete; true only when the status byte is 1.
        /// </summary>
        public bool OtpDel(string strAddr, string strLen, ref FunRetInfo retInfo)
        {
            dfuReply = new DfuEventNotifier();
            resetEventPotp.Reset();
            retInfo.strErrInfo = "Port is closed ! \r\n";
            if (!CheckPortIsOpen())
                return false;
            else
            {
                byte[] sendByte = Global.dfu.OtpDeleteFrameBuild(strAddr, strLen);
                retInfo.strErrInfo = "FrameBuild fail ! \r\n";
                if (sendByte == null)
                    return false;
                else
                {
                    SendPureData(sendByte, 0, sendByte.Length);
                    retInfo.strRet = "Send :  " + StringPro.GetArrayLog(sendByte);
                    bPotp = true;
                    timPotp.Start();
                    resetEventPotp.WaitOne();
                    if (!bPotp)
                    {
                        retInfo.strErrInfo = "No ack ! \r\n";
                        return false;
                    }

                    else
                    {
                        retInfo.strRet += "Rev  :  " + dfuReply.CurMsg;
                        retInfo.strErrInfo = "OtpDel succ \r\n";
                        if (dfuReply.payloadbuf[0] == 1)
                            return true;
                        else
                            return false;
                    }
                }
            }

        }
        #endregion FrameType=31--Aspen若干OTP操作

        #region FrameType=0--RssiTest
        private void timRssi_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {

            try
            {
                RssiTimerCallback();
            }
            catch (System.Exception ex)
            {
                DebugCheck.WriteErrLog("timRssi_Elapsed", ex);
            }
        }

        /// <summary>
        ///  RssiTest 响应事件，在串口数据处理的时候被触发
        /// </summary>
        private void RssiResCallback()
        {
            // Shared by the three RssiTest overloads.
            bRssi = true;
            timRssi.Stop();
            resetEventRssi.Set();

        }

        /// <summary>
        /// RssiTest 响应超时事件，在响应超时时候被触发
        /// </summary>
        private void RssiTimerCallback()
        {
            bRssi = false;
            resetEventRssi.Set();
        }
        /// <summary>
        /// Silent form: true when an RSSI reply arrives, whatever its payload.
        /// </summary>
        public bool RssiTest()
        {
            dfuReply = new DfuEventNotifier();
            resetEventRssi.Reset();
            if (!CheckPortIsOpen())
                return false;
            else
            {
                byte[] sendByte = Global.dfu.RssiFrameBuild();
                if (sendByte == null)
                    return false;
                else
                {
                    SendPureData(sendByte, 0, sendByte.Length);
                    bRssi = true;
                    timRssi.Start();
                    resetEventRssi.WaitOne();
                    if (!bRssi)
                        return false;
                    else
                        return true;
                }
            }

        }
        /// <summary>
        /// Success here is status 0x03, not the 0x01 that the flash commands use.
        /// </summary>
        public bool RssiTest(ref FunRetInfo retInfo)
        {
            dfuReply = new DfuEventNotifier();
            resetEventRssi.Reset();
            retInfo.strErrInfo = "Port is closed ! \r\n";
            if (!CheckPortIsOpen())
                return false;
            else
            {
                byte[] sendByte = Global.dfu.RssiFrameBuild();
                retInfo.strErrInfo = "FrameBuild fail ! \r\n";
                if (sendByte == null)
                    return false;
                else
                {
                    SendPureData(sendByte, 0, sendByte.Length);
                    retInfo.strRet = "Send :  " + StringPro.GetArrayLog(sendByte);
                    retInfo.strErrInfo = "No response ! \r\n";
                    bRssi = true;
                    timRssi.Start();
                    resetEventRssi.WaitOne();
                    if (!bRssi)
                        return false;
                    else
                    {
                        retInfo.strRet += "Rev  :  " + dfuReply.CurMsg;
                        byte ret = dfuReply.payloadbuf[0];
                        if (ret == 0x03)
                        {
                            retInfo.strErrInfo = "RssiTest succ \r\n";
                            return true;
                        }
                        else
                        {
                            retInfo.strErrInfo = "RssiTest fail \r\n";
                            return false;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Same as the form above, but the frame is built from info.
        /// </summary>
        public bool RssiTest(RssiInfo info, ref FunRetInfo retInfo)
        {
            dfuReply = new DfuEventNotifier();
            resetEventRssi.Reset();
            retInfo.strErrInfo = "Port is closed ! \r\n";
            if (!CheckPortIsOpen())
                return false;
            else
            {
                byte[] sendByte = Global.dfu.RssiFrameBuild(info);
                retInfo.strErrInfo = "FrameBuild fail ! \r\n";
                if (sendByte == null)
                    return false;
                else
                {
                    SendPureData(sendByte, 0, sendByte.Length);
                    retInfo.strRet = "Send :  " + StringPro.GetArrayLog(sendByte);
                    retInfo.strErrInfo = "No response ! \r\n";
                    bRssi = true;
                    timRssi.Start();
                    resetEventRssi.WaitOne();
                    if (!bRssi)
                        return false;
                    else
                    {
                        retInfo.strRet += "Rev  :  " + dfuReply.CurMsg;
                        byte ret = dfuReply.payloadbuf[0];
                        if (ret == 0x03)
                        {
                            retInfo.strErrInfo = "RssiTest succ \r\n";
                            return true;
                        }
                        else
                        {
                            retInfo.strErrInfo = "RssiTest fail \r\n";
                            return false;
                        }
                    }
                }
            }


        }


        #endregion FrameType=0--RssiTest

        #region FrameType=1--晶体校准
        private void timXo_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {

            try
            {
                XoTimerCallback();
            }
            catch (System.Exception ex)
            {
                DebugCheck.WriteErrLog("timXo_Elapsed", ex);
            }
        }

        /// <summary>
        ///  晶体校准响应事件，在串口数据处理的时候被触发
        /// </summary>
        private void XoResCallback()
        {
            // Wakes XoTest, the only waiter on this trio.
            bXo = true;
            timXo.Stop();
            resetEventXo.Set();

        }

        /// <summary>
        /// 晶体校准响应超时事件，在响应超时时候被触发
        /// </summary>
        private void XoTimerCallback()
        {
            bXo = false;
            resetEventXo.Set();
        }
        /// <summary>
        /// 晶体校准操作
        /// </summary>
        /// <returns></returns>
        public bool XoTest(bool bSampleAll, bool bSample10Hz, byte io_type, byte io_pin, ref FunRetInfo retInfo)
        {
            // Crystal calibration. Unlike most replies, the result is read from payload byte 1,
            // and 0x01 means success.
            dfuReply = new DfuEventNotifier();
            resetEventXo.Reset();
            retInfo.strErrInfo = "Port is closed ! \r\n";
            if (!CheckPortIsOpen())
                return false;
            else
            {
                byte[] sendByte = Global.dfu.CrystalCaliFrameBuild(bSampleAll, bSample10Hz, io_type, io_pin);
                retInfo.strErrInfo = "FrameBuild fail ! \r\n";
                if (sendByte == null)
                    return false;
                else
                {
                    SendPureData(sendByte, 0, sendByte.Length);
                    retInfo.strRet = "Send :  " + StringPro.GetArrayLog(sendByte);
                    retInfo.strErrInfo = "No response ! \r\n";
                    bXo = true;
                    timXo.Start();
                    resetEventXo.WaitOne();
                    if (!bXo)
                        return false;
                    else
                    {
                        retInfo.strRet += "Rev  :  " + dfuReply.CurMsg;
                        byte ret = dfuReply.payloadbuf[1];
                        if (ret == 0x01)
                        {
                            retInfo.strErrInfo = "XoTest succ \r\n";
                            return true;
                        }
                        else
                        {
                            retInfo.strErrInfo = "XoTest fail \r\n" ;
                            return false;
                        }
                    }
                }
            }
        }



        #endregion FrameType=1--晶体校准

        #region FrameType=2--复位
        /// <summary>
        /// The timeout only counts when no reply has been counted since ResetDutInit, so a reply
        /// that arrives just before the timer fires keeps the caller's result true.
        /// </summary>
        private void timGuResetDut_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {

            try
            {
                if (AckCnt == 0)
                {
                    DebugInfo("timGuResetDut  time out ! ");
                    GuResetDutTimerCallback();
                }
            }
            catch (System.Exception ex)
            {
                DebugCheck.WriteErrLog("timGuResetDut_Elapsed", ex);
            }
        }

        /// <summary>
        ///  复位响应事件，在串口数据处理的时候被触发
        /// </summary>
        private void GuResetDutResCallback()
        {
            // Counts the reply before stopping the timer, so a timer tick already under way sees
            // AckCnt as non-zero and does nothing.
            try
            {
                AckCnt++;
                timGuResetDut.Stop();
                DebugInfo("GuResetDut  get response ! ");
                bGuResetDut = true;
                resetEventGuResetDut.Set();
            }
            catch (Exception ex)
            {
                DebugInfo(ex.ToString());
            }

        }

        /// <summary>
        /// 复位响应超时事件，在响应超时时候被触发
        /// </summary>
        private void GuResetDutTimerCallback()
        {
            // Timeout path; the flag is cleared before the waiter is released.
            bGuResetDut = false;
            resetEventGuResetDut.Set();
        }
        /// <summary>
        /// Builds a fresh unsignalled event and a 3000 ms one-shot timer and sets AckCnt to 0. The
        /// ResetDut overloads call it before each request.
        /// </summary>
        public void ResetDutInit()
        {
            AckCnt = 0;
            resetEventGuResetDut = new ManualResetEvent(false);
            bGuResetDut = false;
            timGuResetDut = new System.Timers.Timer();
            timGuResetDut.AutoReset = false;
            timGuResetDut.Enabled = false;
            timGuResetDut.Interval = 3000;
            timGuResetDut.Elapsed += new System.Timers.ElapsedEventHandler(timGuResetDut_Elapsed);
        }
        public bool ResetDut(byte cmd)
        {
            // A fresh event, timer and AckCnt of 0, as the other overload, so the timeout can fire.
            ResetDutInit();
            dfuReply = new DfuEventNotifier();
            resetEventGuResetDut.Reset();
            if (!CheckPortIsOpen())
                return false;
            else
            {
                byte[] sendByte = Global.dfu.ResetDutFrameBuild(cmd);
                if (sendByte == null)
                    return false;
                else
                {
                    SendPureData(sendByte, 0, sendByte.Length);
                    bGuResetDut = true;
                    timGuResetDut.Start();
                    resetEventGuResetDut.WaitOne();
                    if (!bGuResetDut)
                        return false;
                    else
                        return true;
                }
            }

        }

        /// <summary>
        /// Success requires status 0x03 in the reply; exceptions are printed and reported as
        /// failure.
        /// </summary>
        public bool ResetDut(byte cmd, ref FunRetInfo retInfo)
        {
            try
            {
                ResetDutInit();
                dfuReply = new DfuEventNotifier();

                retInfo.strErrInfo = "Port is closed ! \r\n";
                if (!CheckPortIsOpen())
                    return false;
                byte[] sendByte = Global.dfu.ResetDutFrameBuild(cmd);
                retInfo.strErrInfo = "FrameBuild fail ! \r\n";
                if (sendByte == null)
                    return false;
                SendPureData(sendByte, 0, sendByte.Length);
                retInfo.strRet = "Send :  " + StringPro.GetArrayLog(sendByte);
                retInfo.strErrInfo = "No response ! \r\n";
                bGuResetDut = true;
                timGuResetDut.Start();
                resetEventGuResetDut.WaitOne();
                if (!bGuResetDut)
                    return false;

                retInfo.strRet += "Rev  :  " + dfuReply.CurMsg;
                byte ret = dfuReply.payloadbuf[0];
                if (ret == 0x03)
                {
                    retInfo.strErrInfo = "ResetDut succ \r\n";
                    return true;
                }
                else
                {
                    retInfo.strErrInfo = "ResetDut fail \r\n";
                    return false;
                }
            }
            catch (Exception ex)
            {
                DebugInfo(ex.ToString());
                return false;
            }
        }

        #endregion FrameType=2--复位

        #region FrameType=3--sram测试
        private void timSram_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {

            try
            {
                SramTimerCallback();
            }
            catch (System.Exception ex)
            {
                DebugCheck.WriteErrLog("timSram_Elapsed", ex);
            }
        }

        /// <summary>
        ///sram测试响应事件，在串口数据处理的时候被触发
        /// </summary>
        private void SramResCallback()
        {
            // Wakes SramTest, the only waiter on this trio.
            bSram = true;
            timSram.Stop();
            resetEventSram.Set();

        }

        /// <summary>
        /// sram测试响应超时事件，在响应超时时候被触发
        /// </summary>
        private void SramTimerCallback()
        {
            bSram = false;
            resetEventSram.Set();
        }
        /// <summary>
        /// SRAM test; status 0x01 or 0x02 counts as success, any other delivered status as failure.
        /// </summary>
        public bool SramTest(ref FunRetInfo retInfo)
        {
            dfuReply = new DfuEventNotifier();
            resetEventSram.Reset();
            retInfo.strErrInfo = "Port is closed ! \r\n";
            if (!CheckPortIsOpen())
                return false;
            else
            {
                byte[] sendByte = Global.dfu.SramTestFrameBuild();
                retInfo.strErrInfo = "FrameBuild fail ! \r\n";
                if (sendByte == null)
                    return false;
                else
                {
                    SendPureData(sendByte, 0, sendByte.Length);
                    retInfo.strRet = "Send :  " + StringPro.GetArrayLog(sendByte);
                    retInfo.strErrInfo = "No response ! \r\n";
                    bSram = true;
                    timSram.Start();
                    resetEventSram.WaitOne();
                    if (!bSram)
                        return false;
                    else
                    {
                        retInfo.strRet += "Rev  :  " + dfuReply.CurMsg;
                        byte ret = dfuReply.payloadbuf[0];
                        if (ret == 0x01 || ret == 0x02)
                        {
                            retInfo.strErrInfo = "SramTest succ \r\n";
                            return true;
                        }
                        else
                        {
                            retInfo.strErrInfo = "SramTest fail \r\n";
                            return false;
                        }
                    }
                }
            }

        }



        #endregion FrameType=3--sram测试

        #region FrameType=5--开始运行
        private void timDutStart_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {

            try
            {
                DutStartTimerCallback();
            }
            catch (System.Exception ex)
            {
                DebugCheck.WriteErrLog("timDutStart_Elapsed", ex);
            }
        }

        /// <summary>
        ///  开始运行响应事件，在串口数据处理的时候被触发
        /// </summary>
        private void DutStartResCallback()
        {
            // Waited on only by the last step of reset_chip.
            bDutStart = true;
            timDutStart.Stop();
            resetEventDutStart.Set();

        }

        /// <summary>
        /// 开始运行响应超时事件，在响应超时时候被触发
        /// </summary>
        private void DutStartTimerCallback()
        {
            bDutStart = false;
            resetEventDutStart.Set();
        }

        //复位芯片
        public bool reset_chip()
        {
            // Register sequence on fixed addresses, each step a read-modify-write through ReadReg
            // and WriteReg with a reply required; the first failure returns false. It clears bit
            // 24, writes 0xFF to a second register, sets bit 25, writes all ones except bit 6 to a
            // third, clears bits 27 to 31, sets bit 24 again, and finally waits up to 3000 ms for
            // the 0x4444 reply.
            uint val = 0;
            int val_int = 0;
            if (!ReadReg(0xA000C558, ref val))
                return false;
            else
            {
                val_int = (int)val;
                // The bit operations run on an int copy; the casts keep the same bit pattern.
                val_int &= (~(1 << 24));
                val = (uint)val_int;
                if (!WriteReg(0xA000C558, val, true))
                    return false;
                else if (!WriteReg(0xA000C590, 0xff, true))
                    return false;
                else
                {
                    val = 0;
                    if (!ReadReg(0xA000C558, ref val))
                        return false;
                    else
                    {
                        val_int = (int)val;
                        val_int |= (1 << 25);
                        val = (uint)val_int;
                        if (!WriteReg(0xA000C558, val, true))
                            return false;
                        else
                        {
                            val_int = ~(1 << 6);
                            val = (uint)val_int;
                            if (!WriteReg(0xA000C544, val, true))
                                return false;
                            else
                            {
                                val = 0;
                                if (!ReadReg(0xA000C558, ref val))
                                    return false;
                                else
                                {
                                    val_int = (int)val;
                                    // 0x07FFFFFF keeps bits 0 to 26 and clears bits 27 to 31.
                                    val_int &= 0x07FFFFFF;
                                    val = (uint)val_int;
                                    if (!WriteReg(0xA000C558, val, true))
                                        return false;
                                    else
                                    {
                                        val = 0;
                                        if (!ReadReg(0xA000C558, ref val))
                                            return false;
                                        else
                                        {
                                            val_int = (int)val;
                                            val_int |= (1 << 24);
                                            val = (uint)val_int;
                                            if (!WriteReg(0xA000C558, val, true))
                                                return false;
                                            else
                                            {
                                                // No frame is sent for this wait; it ends when a
                                                // 0x4444 reply is parsed or after 3000 ms.
                                                dfuReply = new DfuEventNotifier();
                                                resetEventDutStart.Reset();
                                                bDutStart = true;
                                                timDutStart.Start();
                                                resetEventDutStart.WaitOne();
                                                if (!bDutStart)
                                                    return false;
                                                else
                                                    return true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        //C4/C5判断
        public bool IsC4()
        {
            // True only when the register read succeeds and returns 0xB88.
            uint val = 0;
            if (!ReadReg(0x00045004, ref val))
            {
                return false;
            }
            else if (val == 0xB88u)
            {
                return true;
            }
            else
                return false;
        }

        //芯片型号判断
        public bool ChipTypeGet(ref byte chiptype)
        {
            // Maps the value of the same register to a chip type: 0xB88 gives 0, three other
            // values give 1, and anything else gives 0xFF with false. A failed read gives 0 with
            // false.
            bool ret = false;
            uint val = 0;
            if (!ReadReg(0x00045004, ref val))
            {
                chiptype = 0;
                ret = false;
            }
            else
            {
                switch (val)
                {
                    case 0xB88u:
                        chiptype = 0;
                        ret = true;
                        break;

                    case 0x20018861u:
                    case 0xB00480FAu:
                    case 0xE8BDB006u:
                        chiptype = 1;
                        ret = true;
                        break;
                    default:
                        chiptype = 0xFF;
                        ret = false;
                        break;
                }
            }
            return ret;
        }

        //C4配置flash时钟
        public bool set_flash_clk_c4()
        {
            // Clears the three-bit field at bits 18 to 20 and sets bit 19, so the field becomes 2.
            // Example: 0x001C0000 becomes 0x00080000.
            uint val = 0;
            int val_int = 0;
            if (!ReadReg(0xA000C504, ref val))
                return false;
            else
            {
                val_int = (int)val;
                val_int &= (~(7 << 18));
                val_int |= (1 << 19);
                val = (uint)val_int;
                return WriteReg(0xA000C504, val, true);
            }
        }

        //BALI配置flash时钟
        public bool set_flash_clk_bali()
        {
            // Sets the low three bits to 2 and keeps the rest. Example: 0x0F becomes 0x0A.
            uint val = 0;
            int val_int = 0;
            if (!ReadReg(0xA000A00C, ref val))
                return false;
            else
            {
                val_int = (int)val;
                val_int = val_int & (~7);
                val_int = val_int | 0x2;
                val = (uint)val_int;
                if (!WriteReg(0xA000A00C, val, true))
                    return false;
                else
                    return true;
            }
        }

        //配置flash时钟
        /// <summary>        
        /// 0:C4
        /// 1:C5
        /// </summary>
        /// <param name="chip_type"></param>
        /// <returns></returns>
        public bool FlashClkSet(byte chip_type)
        {
            // Chip types 0 and 1 select a routine; any other value returns false without touching
            // the device.
            bool bRet = false;
            switch (chip_type)
            {
                case 0:
                    bRet = set_flash_clk_c4();
                    break;
                case 1:
                    bRet = set_flash_clk_bali();
                    break;
            }
            return bRet;
        }
        #endregion FrameType=5--开始运行

        /// <summary>
        /// Holds RTS asserted for 100 ms on the calling thread, then releases it.
        /// </summary>
        public bool AutoResetDev()
        {
            SerialPortMain.RtsEnable = true;
            Thread.Sleep(100);
            SerialPortMain.RtsEnable = false;
            return true;
        }

        /// <summary>
        /// 将文件分包传入总包数和首包末包大小
        /// </summary>
        /// <param name="totalLen"></param>
        /// <param name="frameNum"></param>
        /// <param name="firstLen"></param>
        /// <param name="lastLen"></param>
        public void GetFrameInfo(long totalLen, ref uint frameNum, ref int firstLen, ref int lastLen)
        {
            // Splits totalLen into frames of Const.BLE_DFU_FRMLEN bytes, where every frame but the
            // last is full. With a frame length of 1024, 2500 bytes give 3 frames with a 452-byte
            // last frame, and 2048 bytes give 2 frames with a full last frame. A totalLen of 0
            // gives 0 frames, and lastLen stays the full length.
            int frameLen = Const.BLE_DFU_FRMLEN;
            if (totalLen % frameLen == 0)
            {
                frameNum = (uint)(totalLen / frameLen);
                firstLen = frameLen;
                lastLen = frameLen;
            }
            else
            {
                frameNum = (uint)(totalLen / frameLen) + 1;
                firstLen = frameLen;
                lastLen = (int)(totalLen % frameLen);
            }
        }

        //检测芯片是否加密
        public bool CheckChipEnc(ref byte Enc)
        {
            // Reads the full efuse and reports encrypted when the bytes at indexes 338 and 339 are
            // not both zero. A failed read gives BIN_UNKNOWN and false.
            bool ret = false;
            byte[] arr_efuse = new byte[512];
            if (!read_all_efuse(ref arr_efuse))
            {
                ret = false;
                Enc = BIN_UNKNOWN;
            }
            else
            {
                if ((arr_efuse[338] + arr_efuse[339]) > 0)
                    Enc = BIN_ENCRYPTED;
                else
                    Enc = BIN_UNENCRYPTED;
                ret = true;

            }
            return ret;
        }
        //检测芯片是否加密
        public bool CheckChipEnc()
        {
            // Boolean form: true means encrypted, while false covers both an unencrypted chip and
            // a failed read.
            byte[] arr_efuse = new byte[512];
            if (!read_all_efuse(ref arr_efuse))
                return false;
            else
            {
                if ((arr_efuse[338] + arr_efuse[339]) > 0)
                    return true;
                else
                    return false;
            }
        }
    }
}
