/*
 * Stores the application's user settings as XML files and loads them back. UserSet is the root
 * object and groups four sections, each created with its defaults in the constructor. UserSetSeria
 * holds the serial-port, display and send options, most of them written as XML attributes.
 * UserSetPro's static methods write the whole UserSet to the path in FileName, or a MultiSendSet
 * to a path the caller gives, and read them back. Errors are logged through DebugCheck.WriteErrLog
 * and returned as null or false rather than thrown. GetMultiSettings and SaveMultiSettings
 * overwrite the shared static path field MultiSendParaFileName each time they are called.
 */
namespace GUart
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Windows.Forms;
    using System.Xml.Serialization;
    using GoodixBle;
    using System.Collections.Generic;

    /// <summary>
    /// 串口设置参数
    /// </summary>
    public class UserSetSeria                 // 用户设定
    {
        /// <summary>
        /// Kept as text rather than bool; a new instance starts with the string "false".
        /// </summary>
        [XmlAttribute("SeriaParaValid")]
        public string strParaValid           // 参数是否生效
        {
            get;
            set;
        }

        /// <summary>
        /// A public field with no XmlAttribute, so XmlSerializer writes it as a child element
        /// instead of an attribute; the constructor gives it an empty UartPara so it is never null
        /// on a fresh instance.
        /// </summary>
        public UartPara stUartPara;

        [XmlAttribute("SaveDataStream")]
        public bool bSaveDataStream              // 接收数据保存文件
        {
            get;
            set;
        }

        [XmlAttribute("SaveLogStream")]
        public bool bSaveLogStream              // 接收LOG保存文件
        {
            get;
            set;
        }

        [XmlAttribute("GData")]
        public bool bGData              // 接收GDATA保存文件
        {
            get;
            set;
        }

        [XmlAttribute("LastSend")]
        public string strLastSend                // 前一次发送的指令
        {
            get;
            set;
        }

        [XmlAttribute("FirmWarePath")]
        public string strFirmWarePath                // FirmWare路径
        {
            get;
            set;
        }

        [XmlAttribute("TestFilePath")]
        public string strTestFilePath                // 保状态参数文件
        {
            get;
            set;
        }

        [XmlAttribute("OkFilePath")]
        public string strOkFilePath                  // 通过测试的参数文件
        {
            get;
            set;
        }

        [XmlAttribute("TopMost")]
        public bool bTopMost                 // 置顶
        {
            get;
            set;
        }

        [XmlAttribute("HideTx")]
        public bool bHideTx                 // TX隐藏
        {
            get;
            set;
        }

        [XmlAttribute("HideRxPara")]
        public bool bHideRxPara                 // 收包参数隐藏
        {
            get;
            set;
        }

        [XmlAttribute("EncodingUTF8")]
        public bool bUtf8                    // Utf-8编码支持
        {
            get;
            set;
        }

        [XmlAttribute("TimeLog")]
        public bool bTimeLog               // TimeLog时间
        {
            get;
            set;
        }

        [XmlAttribute("WhiteBack")]
        public bool bWhiteBack              // 白色背景
        {
            get;
            set;
        }

        [XmlAttribute("GlogWhiteBack")]
        public bool bGlogWhiteBack              // 白色背景
        {
            get;
            set;
        }

        [XmlAttribute("RevHex")]
        public bool bRevHex               // HEX显示
        {
            get;
            set;
        }

        /// <summary>
        /// The constructor does not set this, so a new instance has a font size of 0 until a value
        /// is loaded or assigned.
        /// </summary>
        [XmlAttribute("RevFont")]
        public float fRevFont             // Font Size
        {
            get;
            set;
        }

        [XmlAttribute("SendHex")]
        public bool bSendHex               // Send HEX
        {
            get;
            set;
        }

        [XmlAttribute("TimerSend")]
        public bool bTimerSend            // Timer Send
        {
            get;
            set;
        }

        [XmlAttribute("SendProType")]
        public string strSendProType      // Pro类型
        {
            get;
            set;
        }

        /// <summary>
        /// Written as a child element holding one entry per string; the constructor creates it
        /// empty, so callers can add items without a null check.
        /// </summary>
        public List<string> UartSendList;
        [XmlAttribute("TimerValue")]
        public int TimerValue              // Timer数值
        {
            get;
            set;
        }

        [XmlAttribute("NewLine")]
        public bool bNewLine              // NewLine
        {
            get;
            set;
        }

        [XmlAttribute("MultiSendHex")]
        public bool bMultiSendHex               // MultiSend HEX
        {
            get;
            set;
        }

        [XmlAttribute("MultiTimerSend")]
        public bool bMultiTimerSend            // MultiSend Timer Send
        {
            get;
            set;
        }

        [XmlAttribute("MultiTimerValue")]
        public int MultiTimerValue              // MultiSend Timer数值
        {
            get;
            set;
        }

        /// <summary>
        /// The attribute name marks the value as milliseconds.
        /// </summary>
        [XmlAttribute("TimerFrameInterval(ms)")]
        public int TimerFrameInterval              // Timer帧间隔数值
        {
            get;
            set;
        }

        [XmlAttribute("MultiNewLine")]
        public bool bMultiNewLine              // MultiSend NewLine
        {
            get;
            set;
        }

        [XmlAttribute("FirmWareModifyPath")]
        public string strFirmWareModifyPath                // FirmWare修改路径
        {
            get;
            set;
        }

        [XmlAttribute("FirmWareAddr")]
        public string strFirmWareAddr                // FirmWare地址
        {
            get;
            set;
        }

        /// <summary>
        /// Saved under an attribute name that gives the unit as milliseconds; the constructor does
        /// not set it, so it starts at 0.
        /// </summary>
        [XmlAttribute("RNTimeOutMs")]
        public int RNTimeOut      //无应答超时
        {
            get;
            set;
        }

        /// <summary>
        /// Stored as a single byte, so only values from 0 to 255 fit.
        /// </summary>
        [XmlAttribute("DisplayFont")]
        public byte DisplayFont      //字体
        {
            get;
            set;
        }

        [XmlAttribute("CurSendSingle")]
        public bool bCurSendSingle              // 是否单传
        {
            get;
            set;
        }

        /// <summary>
        /// XmlSerializer needs this parameterless constructor and runs it before applying the
        /// values read from the file, so these defaults remain for any attribute missing from the
        /// XML. Properties not assigned here keep the CLR defaults: false, 0 or null.
        /// </summary>
        public UserSetSeria()
        {
            this.strParaValid          = "false";
            this.bSaveDataStream       = true;
            this.bSaveLogStream        = true;
            this.bGData                = true;
            this.stUartPara            = new UartPara();

            this.bTopMost              = false;
            this.bHideTx               = false;

            this.UartSendList           = new List<string>();

            this.bUtf8                 = false;
            this.bHideRxPara           = false;
            this.bGlogWhiteBack        = false;
        }
    }

    /// <summary>
    /// Root object that is serialized to and from the main settings file.
    /// </summary>
    public class UserSet
    {
        public UserSetSeria seriacfg;
        public UserSetDfu dfucfg;
        public UserSetGLog glogcfg;
        public MultiSendSet mulcfg;
        /// <summary>
        /// Creates all four sections, so a reset or first save writes the complete tree instead of
        /// empty sections.
        /// </summary>
        public UserSet()
        {
            this.seriacfg = new UserSetSeria();
            this.dfucfg   = new UserSetDfu();
            this.glogcfg  = new UserSetGLog();
            this.mulcfg   = new MultiSendSet();
        }
    }
    /// <summary>
    /// 参数设置类，读取保存参数
    /// </summary>
    public class UserSetPro
    {
        // 默认配置文件名
        public static readonly string DefaultConfigFileName = Application.StartupPath + "\\" + Assembly.GetExecutingAssembly().GetName().Name + ".xml";

        // Test模式下多发设置
        public static string MultiSendParaFileName = Application.StartupPath + "\\" + Assembly.GetExecutingAssembly().GetName().Name + "Test.xml";

        /// <summary>
        /// Path used by GetSettings and SaveSettings; it starts as DefaultConfigFileName and can be
        /// reassigned to switch files.
        /// </summary>
        public static string FileName = DefaultConfigFileName;

        /// <summary>
        /// 恢复默认参数设置
        /// </summary>
        public static UserSet ResetSettings()
        {
            // A new instance carries only constructor defaults; it is written over FileName and
            // returned even if the save failed, because the bool from SaveSettings is not checked.
            UserSet SetPara = new UserSet();

            SaveSettings(SetPara);

            return SetPara;
        }

        /// <summary>
        /// 返回包含全部设置的类型对象
        /// </summary>
        public static UserSet GetSettings()
        {
            UserSet   SetPara   = null;

            XmlSerializer xml = new XmlSerializer(typeof(UserSet));
            FileStream    fs  = null;
            try
            {
                // OpenOrCreate makes an empty file when none exists; deserializing an empty stream
                // throws, so on a first run this method logs the error and returns null, and
                // callers must handle null.
                fs        = new FileStream(FileName, System.IO.FileMode.OpenOrCreate);

                SetPara   = (UserSet)xml.Deserialize(fs);
            }

            catch (Exception ex)
            {
                DebugCheck.WriteErrLog("GetSettings", ex);
                // null stands for any failure, whether the file could not be opened or its XML did
                // not match UserSet.
                SetPara    = null;
            }
            finally
            {
                // fs is still null when the FileStream constructor itself threw, so there is
                // nothing to close.
                if(null != fs)
                {
                    fs.Close();
                }
            }

            return SetPara;
        }

        /// <summary>
        /// 保存设置
        /// </summary>
        public static bool SaveSettings(UserSet data)
        {
            bool ret = false;

            XmlSerializer xml = new XmlSerializer(typeof(UserSet));
            FileStream    fs  = null;

            try
            {
                // Create truncates any existing file before writing.
                fs    = new FileStream(FileName, System.IO.FileMode.Create);

                xml.Serialize(fs, data);

                fs.Flush();

                // Reached only after serialization and the flush have both finished without an
                // exception.
                ret = true;
            }

            catch (Exception ex)
            {
                DebugCheck.WriteErrLog("SaveSettings", ex);
                ret = false;
            }
            finally
            {
                if (null != fs)
                {
                    fs.Close();
                }
            }

            return ret;
        }

        /// <summary>
        /// 返回Test模式下多发设置
        /// </summary>
        public static MultiSendSet GetMultiSettings(string path)
        {
            MultiSendSet    SetPara   = null;
            XmlSerializer   xml       = new XmlSerializer(typeof(MultiSendSet));
            FileStream      fs        = null;
            
            try
            {
                // The path is copied into the shared static field before the file is opened, so it
                // stays there even if the load then fails.
                MultiSendParaFileName = path;

                // As in GetSettings, a missing file is created empty, the deserialization throws,
                // and the method returns null.
                fs        = new FileStream(MultiSendParaFileName, System.IO.FileMode.OpenOrCreate);

                SetPara   = (MultiSendSet)xml.Deserialize(fs);
            }

            catch (Exception ex)
            {
                DebugCheck.WriteErrLog("GetMultiSettings", ex);
                SetPara   = null;
            }
            finally
            {
                if (null != fs)
                {
                    fs.Close();
                }
            }

            return SetPara;
        }

        /// <summary>
        /// 保存Test模式下多发设置
        /// </summary>
        public static bool SaveMultiSettings(MultiSendSet data, string path)
        {
            bool ret = false;

            XmlSerializer xml = new XmlSerializer(typeof(MultiSendSet));
            FileStream    fs  = null;

            try
            {
                // Unlike GetMultiSettings, this appends ".xml" to the path it is given: saving
                // with "cfg" writes "cfg.xml", so reading it back needs
                // GetMultiSettings("cfg.xml").
                MultiSendParaFileName = path + ".xml";
                fs    = new FileStream(MultiSendParaFileName, System.IO.FileMode.Create);

                xml.Serialize(fs, data);

                fs.Flush();

                ret = true;
            }

            catch (Exception ex)
            {
                // The failure is logged and false is returned instead of throwing, so the caller
                // must check the result to know whether the file was written.
                DebugCheck.WriteErrLog("SaveMultiSettings", ex);
                ret = false;
            }
            finally
            {
                if (null != fs)
                {
                    fs.Close();
                }
            }

            return ret;
        }
    }
}
