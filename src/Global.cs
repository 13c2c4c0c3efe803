/*
 * Holds process-wide shared state: send, receive and error counters, the last acknowledgement and
 * register values, UI flags, and one shared instance each of the parsers, displays, settings,
 * event aggregator and DFU object. Every member is public and static, and the initialized
 * instances are created when the class is first used.
 */
using GoodixBle;
using EventAggregator;
using System.Windows.Forms;

namespace GUart
{
    public class Global
    {
        public static string strVersion = "GUart 0.9";
        public static long TotalSendCnt = 0;           //发送计数器
        public static long TotalRevCnt = 0;            //接收计数器
        public static long totalserialerrorcnt = 0;        //可以记录错误的帧
        public static uint DfuAckValue = 0;
        public static uint DtmAckValue = 0;
        public static ushort DtmAckReserved = 0;
        public static uint RegValue = 0;      //寄存器值
        public static int CurPageIdx = 0;   //当前界面

        /// <summary>
        /// Starts null, so any reader has to handle null before iterating over it.
        /// </summary>
        public static string[] strArrayPorts = null;

        public static bool bPushFlag = false;
        public static bool bStopFlag = false;

        public static SeriaDataPro serialproc = new SeriaDataPro();
        public static GLogParse glog_parser = new GLogParse();
        /// <summary>
        /// These two fields have no initializer, unlike the objects around them, so they stay null
        /// until something assigns them.
        /// </summary>
        public static DataStreamPro dataStream;
        public static LogSteamPro logStream;

        public static UserSet usersets = new UserSet();
        public static UartLogSet log_cfg_data = new UartLogSet();
        public static GLogDisplay GlogPro = new GLogDisplay();
        public static GDataDisplay GdataPro = new GDataDisplay();
        public static cUartLogProtocol glog_packinfo = new cUartLogProtocol();

        public static EventAggregater eventAggregator = new EventAggregater();    //事件聚合器
        public static BleDfu dfu = new BleDfu();

        public static GDataParse gdata_parser = new GDataParse();

        /// <summary>
        /// Declared long like the Const.TEST_* flags, so it can hold several of those bits combined
        /// with |; 0 equals Const.TEST_NORMAL.
        /// </summary>
        public static long TestItem = 0;
    }
}
