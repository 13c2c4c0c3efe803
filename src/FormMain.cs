/*
 * Loads the saved user settings into the window's controls and binds each check box so that a
 * change writes straight into Global.usersets and refreshes the view, then saves everything back
 * on closing. Opening the port creates and starts the data and log stream savers before the port
 * itself is opened, and closing saves the log stream and cancels both savers. A display timer
 * takes entries from the log-frame parser or the raw data parser, depending on the log mode, and
 * appends them to the receive box in their colours. Timer sends and multi-sends run in
 * LoopSendThread and MultiSendPro, which report their end through the event aggregator so the
 * window can reset its buttons. The log type list maps each configured type to a selection and
 * colour slot that the parsers read.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Windows.Forms;
using EventAggregator;
using GoodixBle;

namespace GUart
{
    /// <summary>
    /// The main window: the serial terminal (port, receive view, send, timer send, multi-send,
    /// stream files) and the log frame view. Every control writes its setting in
    /// Global.usersets at once, since the receive side reads those settings as it runs.
    /// </summary>
    public partial class FormMain : Form
    {
        /// <summary>
        /// User text has the last colour and selection slot, after the 64 log types.
        /// </summary>
        private const int GLOG_USER_IDX = 64;

        /// <summary>
        /// Stream files live in a folder beside the executable, and the log-data open dialog starts
        /// there too.
        /// </summary>
        private static readonly string StreamFolder = Application.StartupPath + "\\Stream";

        /// <summary>
        /// Non-null only while a timer send runs, which turns Send into a Stop button; OnUiEvent
        /// sets it back to null on L_CANCEL.
        /// </summary>
        private LoopSendThread loopSend;
        /// <summary>
        /// Non-null only while a multi-send runs; OnUiEvent sets it back to null on
        /// UI_ENABLE_SINGLE_SEND.
        /// </summary>
        private MultiSendPro multiSend;

        public FormMain()
        {
            InitializeComponent();
        }

        private void FormMain_Load(object sender, EventArgs e)
        {
            // When no saved settings come back (null), defaults are used, so all the code below
            // can assume Global.usersets is set.
            Global.usersets = UserSetPro.GetSettings() ?? UserSetPro.ResetSettings();
            UserSetSeria cfg = Global.usersets.seriacfg;
            UserSetGLog glog = Global.usersets.glogcfg;
            this.Text = Global.strVersion;

            RefreshPorts();
            cmbPort.Text = cfg.stUartPara.strPortName;
            // A saved port name that is empty falls back to the first port found, if there is one.
            if (cmbPort.Text == "" && cmbPort.Items.Count > 0)
                cmbPort.SelectedIndex = 0;
            cmbBaud.Text = cfg.stUartPara.strBaudRate;
            SelectItem(cmbDataBits, cfg.stUartPara.strDataBits);
            SelectItem(cmbParity, cfg.stUartPara.strParity);
            SelectItem(cmbStopBits, cfg.stUartPara.strStopBits);
            chkDtr.Checked = cfg.stUartPara.bDtrEnable;
            chkRts.Checked = cfg.stUartPara.bRtsEnable;

            // Each box gets its saved value before its handler is hooked, so loading does not
            // write settings back or call UpdateView once per box.
            BindCheck(chkRevHex, cfg.bRevHex, v => cfg.bRevHex = v);
            BindCheck(chkTimeLog, cfg.bTimeLog, v => cfg.bTimeLog = v);
            BindCheck(chkUtf8, cfg.bUtf8, v => cfg.bUtf8 = v);
            BindCheck(chkWhiteBack, cfg.bWhiteBack, v => cfg.bWhiteBack = v);
            BindCheck(chkHideTx, cfg.bHideTx, v => cfg.bHideTx = v);
            BindCheck(chkSaveData, cfg.bSaveDataStream, v => cfg.bSaveDataStream = v);
            BindCheck(chkSaveLog, cfg.bSaveLogStream, v => cfg.bSaveLogStream = v);
            BindCheck(chkSendHex, cfg.bSendHex, v => cfg.bSendHex = v);
            BindCheck(chkNewLine, cfg.bNewLine, v => cfg.bNewLine = v);
            BindCheck(chkTimerSend, cfg.bTimerSend, v => cfg.bTimerSend = v);
            // The multi-send flags live in mulcfg rather than seriacfg; SettingsToGrid sets these
            // two boxes again from the same values.
            BindCheck(chkMultiLoop, Global.usersets.mulcfg.bLoopSend, v => Global.usersets.mulcfg.bLoopSend = v);
            BindCheck(chkMultiNewLine, Global.usersets.mulcfg.bNewLine, v => Global.usersets.mulcfg.bNewLine = v);
            BindCheck(chkGLog, glog.bGLog, v => glog.bGLog = v);
            BindCheck(chkGLogUserHex, glog.bGLogUserHex, v => glog.bGLogUserHex = v);
            // Log mode and plain mode keep separate white-background choices, and UpdateView picks
            // the one for the current mode.
            BindCheck(chkGLogWhiteBack, cfg.bGlogWhiteBack, v => cfg.bGlogWhiteBack = v);

            txtSend.Text = cfg.strLastSend ?? "";
            // A saved interval below the minimum is raised to it, e.g. a saved 0 becomes
            // URT_LOOP_TIMER_MINI.
            numTimer.Value = Math.Max(cfg.TimerValue, Const.URT_LOOP_TIMER_MINI);
            numTimer.Minimum = Const.URT_LOOP_TIMER_MINI;
            SettingsToGrid();

            // An empty path means no log config was chosen; a failed load leaves
            // Global.log_cfg_data as it was.
            if (glog.GLogXmlPath != "")
                LoadGLogConfig(glog.GLogXmlPath);
            // FillGLogTypes reads Global.log_cfg_data, so it must come after the config is loaded.
            FillGLogTypes();
            UpdateView();

            // Subscribing comes last, after the controls are filled, and both subscriptions are
            // removed again in FormClosing.
            Global.eventAggregator.Subscribe<UartEventNotifier>(OnUartEvent);
            Global.eventAggregator.Subscribe<UiEventNotifier>(OnUiEvent);
            tmrDisplay.Start();
        }

        private void FormMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The timer and the subscriptions are stopped first, so no display update or event
            // lands on the window while it closes.
            tmrDisplay.Stop();
            Global.eventAggregator.Unsubscribe<UartEventNotifier>(OnUartEvent);
            Global.eventAggregator.Unsubscribe<UiEventNotifier>(OnUiEvent);
            // Running sends are cancelled before the port is closed.
            if (loopSend != null)
                loopSend.CancelSend();
            if (multiSend != null)
                multiSend.CancelSend();
            if (Global.serialproc.CheckPortIsOpen())
                ClosePort();
            // Port fields, last send text and the grid are copied into the settings before the
            // whole set is saved, even if the port was never opened.
            PortToSettings();
            Global.usersets.seriacfg.strLastSend = txtSend.Text;
            GridToSettings();
            UserSetPro.SaveSettings(Global.usersets);
        }

        /// <summary>
        /// Sets the box from the saved value, then on each later change passes the new state to
        /// setValue and calls UpdateView.
        /// </summary>
        private void BindCheck(CheckBox chk, bool bValue, Action<bool> setValue)
        {
            chk.Checked = bValue;
            chk.CheckedChanged += (s, e) =>
            {
                setValue(chk.Checked);
                UpdateView();
            };
        }

        private static void SelectItem(ComboBox cmb, string strItem)
        {
            // IndexOf gives -1 for a value not in the list, and Math.Max turns that into 0, so an
            // unknown saved value selects the first item.
            cmb.SelectedIndex = Math.Max(0, cmb.Items.IndexOf(strItem));
        }

        /// <summary>
        /// The receive view's background follows the mode, and the log colours follow it.
        /// </summary>
        private void UpdateView()
        {
            // Example: with bGLog true and bGlogWhiteBack false the box is black, even if
            // bWhiteBack is true.
            bool bWhite = Global.usersets.glogcfg.bGLog ? Global.usersets.seriacfg.bGlogWhiteBack : Global.usersets.seriacfg.bWhiteBack;
            rtbRev.BackColor = bWhite ? Color.White : Color.Black;
            // DefaultLogColor depends on bGlogWhiteBack, so the colour table is rebuilt whenever
            // the background may have changed.
            ApplyGLogTypes();
        }

        #region Port

        private void RefreshPorts()
        {
            // Global.strArrayPorts keeps the list from the last scan.
            Global.strArrayPorts = SerialPort.GetPortNames();
            cmbPort.Items.Clear();
            cmbPort.Items.AddRange(Global.strArrayPorts);
        }

        private void cmbPort_DropDown(object sender, EventArgs e)
        {
            // The text is saved and put back so the user's port choice survives the list being
            // rebuilt, even if that port has gone.
            string strPort = cmbPort.Text;
            RefreshPorts();
            cmbPort.Text = strPort;
        }

        private void PortToSettings()
        {
            // Control text is copied unchecked; SetSeriaPara is where bad values show up, when the
            // port is opened.
            UartPara para = Global.usersets.seriacfg.stUartPara;
            para.strPortName = cmbPort.Text;
            para.strBaudRate = cmbBaud.Text;
            para.strDataBits = cmbDataBits.Text;
            para.strParity = cmbParity.Text;
            para.strStopBits = cmbStopBits.Text;
            para.bDtrEnable = chkDtr.Checked;
            para.bRtsEnable = chkRts.Checked;
        }

        private void btnOpen_Click(object sender, EventArgs e)
        {
            // The button toggles: with the port open it only closes it.
            if (Global.serialproc.CheckPortIsOpen())
            {
                ClosePort();
                return;
            }
            PortToSettings();
            Global.usersets.seriacfg.strParaValid = "true";
            try
            {
                // Any exception from setting the parameters is logged and shown, and the port
                // stays closed.
                Global.serialproc.SetSeriaPara(Global.usersets.seriacfg);
            }
            catch (Exception ex)
            {
                DebugCheck.WriteErrLog("btnOpen_Click", ex);
                new ErrForm("Para error !").ShowDialog(this);
                return;
            }
            // New savers are made on each opening, replacing the earlier ones, and are started
            // before OpenSeriaPort is called.
            Global.dataStream = new DataStreamPro(StreamFolder, 500);
            Global.logStream = new LogSteamPro(StreamFolder, 3000);
            Global.dataStream.StartSaveData();
            Global.logStream.StartSaveLog();
            // On failure both new savers are cancelled again, since the port will not be open to
            // call ClosePort.
            if (!Global.serialproc.OpenSeriaPort())
            {
                Global.dataStream.CancelSend();
                Global.logStream.CancelSend();
                new ErrForm("Open port fail !").ShowDialog(this);
                return;
            }
            // Settings are saved and the button becomes Close only once the port has opened.
            Global.serialproc.SaveUserSetSeria();
            btnOpen.Text = "Close";
        }

        /// <summary>
        /// The log stream writes a line only after up to two saves, so both are made before it stops.
        /// </summary>
        private void ClosePort()
        {
            // ClosePort is only reached with the port open, which btnOpen_Click allows only after
            // it has created both savers, so neither is null here.
            Global.serialproc.CloseSeriaPort();
            if (Global.usersets.seriacfg.bSaveLogStream)
            {
                Global.logStream.SaveLogStream();
                Global.logStream.SaveLogStream();
            }
            // Both savers are cancelled after any log save, whether or not saving was turned on.
            Global.dataStream.CancelSend();
            Global.logStream.CancelSend();
            btnOpen.Text = "Open";
        }

        #endregion

        #region Receive view

        private void tmrDisplay_Tick(object sender, EventArgs e)
        {
            // Only the parser for the current mode is asked for entries on each tick.
            if (Global.usersets.glogcfg.bGLog)
                ShowInfo(Global.GlogPro.UpdateLogInfo(false, null));
            else
                ShowInfo(Global.GdataPro.UpdateLogInfo(false, null));
            // The counters are shown as they stand at each tick; btnResetCnt_Click sets them to
            // zero.
            lblRx.Text = "RX: " + Global.TotalRevCnt;
            lblTx.Text = "TX: " + Global.TotalSendCnt;
        }

        private void ShowInfo(List<cDisplayInfo> listInfo)
        {
            // A null list shows nothing; null entries and entries with bDis false are skipped.
            if (listInfo == null)
                return;
            foreach (cDisplayInfo info in listInfo)
            {
                if (info != null && info.bDis)
                    AppendText(info.color, info.info);
            }
        }

        private void AppendText(Color color, string strText)
        {
            // The new text is selected to colour it, then the selection is collapsed to the end so
            // the next append does not take this colour, and the view scrolls to it.
            int start = rtbRev.TextLength;
            rtbRev.AppendText(strText);
            rtbRev.Select(start, rtbRev.TextLength - start);
            rtbRev.SelectionColor = color;
            rtbRev.Select(rtbRev.TextLength, 0);
            rtbRev.ScrollToCaret();
        }

        private void btnClear_Click(object sender, EventArgs e)
        {
            // Only the view is cleared; the RX and TX counters keep counting.
            rtbRev.Clear();
        }

        private void btnResetCnt_Click(object sender, EventArgs e)
        {
            Global.TotalRevCnt = 0;
            Global.TotalSendCnt = 0;
        }

        /// <summary>
        /// Shows what SeriaDataPro sent (it publishes its own sends with type 0, with the text).
        /// </summary>
        private void OnUartEvent(UartEventNotifier uartEvent)
        {
            // Only type 0 is shown, and nothing is shown when bHideTx is set.
            if (uartEvent.EventType != 0 || Global.usersets.seriacfg.bHideTx)
                return;
            string strText = "TX: " + uartEvent.Str + "\r\n";
            // The event may arrive off the UI thread, so the append runs through BeginInvoke; blue
            // is used on a white background and yellow on black.
            BeginInvoke(new Action(() => AppendText(rtbRev.BackColor == Color.White ? Color.Blue : Color.Yellow, strText)));
        }

        /// <summary>
        /// The timer send and the multi-send tell the window here when they stop.
        /// </summary>
        private void OnUiEvent(UiEventNotifier uiEvent)
        {
            byte eventType = uiEvent.EventType;
            // L_CANCEL is the timer send stopping: clearing loopSend lets the next Send click
            // start a new one.
            if (eventType == (byte)UI_Event_Types.L_CANCEL)
            {
                BeginInvoke(new Action(() =>
                {
                    loopSend = null;
                    btnSend.Text = "Send";
                }));
            }
            else if (eventType == (byte)UI_EVENT.UI_ENABLE_SINGLE_SEND)
            {
                // UI_ENABLE_SINGLE_SEND is the multi-send stopping; Send is enabled again, since
                // btnMultiSend_Click disabled it.
                BeginInvoke(new Action(() =>
                {
                    multiSend = null;
                    btnMultiSend.Text = "Send";
                    btnSend.Enabled = true;
                }));
            }
        }

        #endregion

        #region Send

        private void btnSend_Click(object sender, EventArgs e)
        {
            // The text is stored before any branch, so even a Stop click records it.
            Global.usersets.seriacfg.strLastSend = txtSend.Text;
            // CancelSend only asks the send to stop; loopSend is cleared and the button reset when
            // the L_CANCEL event comes back.
            if (loopSend != null)
            {
                loopSend.CancelSend();
                return;
            }
            if (!chkTimerSend.Checked)
            {
                Global.serialproc.SendUartStrData(txtSend.Text, chkSendHex.Checked, chkNewLine.Checked);
                return;
            }
            int interval = (int)numTimer.Value;
            // A LoopSendThread with empty data is built only to turn the text into bytes; null
            // means the text could not be converted and no send starts.
            byte[] arrSend = new LoopSendThread(new byte[0], interval, true).GetByte(txtSend.Text);
            if (arrSend == null)
                return;
            // The real send thread gets the converted bytes and the same interval.
            loopSend = new LoopSendThread(arrSend, interval, true);
            btnSend.Text = "Stop";
            loopSend.StartLoopSend();
        }

        private void numTimer_ValueChanged(object sender, EventArgs e)
        {
            // The new interval is saved and also handed to a timer send that is already running.
            Global.usersets.seriacfg.TimerValue = (int)numTimer.Value;
            if (loopSend != null)
                loopSend.Interval = (int)numTimer.Value;
        }

        #endregion

        #region Multi-send

        private void SettingsToGrid()
        {
            MultiSendSet mul = Global.usersets.mulcfg;
            // A default MultiSendPara supplies data and delay for rows past the end of the saved
            // lists.
            MultiSendPara para = new MultiSendPara();
            dgvMulti.Rows.Clear();
            // The grid always has MULTI_MAX_SEND_ITEM rows; e.g. with three saved entries, rows
            // from index 3 on get the defaults, and each saved list is bounds-checked on its own.
            for (int i = 0; i < Const.MULTI_MAX_SEND_ITEM; i++)
            {
                dgvMulti.Rows.Add(i < mul.MultiSendSelList.Count && mul.MultiSendSelList[i] == "true",
                                  i < mul.MultiSendHexList.Count && mul.MultiSendHexList[i] == "true",
                                  i < mul.MultiSendDataList.Count ? mul.MultiSendDataList[i] : para.strData,
                                  i < mul.MultiSendTimeList.Count ? mul.MultiSendTimeList[i] : para.delayMs.ToString());
            }
            chkMultiLoop.Checked = mul.bLoopSend;
            chkMultiNewLine.Checked = mul.bNewLine;
        }

        private void GridToSettings()
        {
            MultiSendSet mul = Global.usersets.mulcfg;
            // EndEdit commits a cell still being typed in, so its text is included.
            dgvMulti.EndEdit();
            mul.MultiSendSelList.Clear();
            mul.MultiSendHexList.Clear();
            mul.MultiSendDataList.Clear();
            mul.MultiSendTimeList.Clear();
            foreach (DataGridViewRow row in dgvMulti.Rows)
            {
                // true.Equals counts a null or unchecked cell as false; Convert.ToString turns a
                // null cell into an empty string.
                mul.MultiSendSelList.Add(true.Equals(row.Cells[0].Value) ? "true" : "false");
                mul.MultiSendHexList.Add(true.Equals(row.Cells[1].Value) ? "true" : "false");
                mul.MultiSendDataList.Add(Convert.ToString(row.Cells[2].Value));
                mul.MultiSendTimeList.Add(Convert.ToString(row.Cells[3].Value));
            }
        }

        private void btnMultiSend_Click(object sender, EventArgs e)
        {
            if (multiSend != null)
            {
                multiSend.CancelSend();
                return;
            }
            // The grid is copied first so the send uses what is on screen, and the four lists then
            // have the same length.
            GridToSettings();
            MultiSendSet mul = Global.usersets.mulcfg;
            List<MultiSendPara> listPara = new List<MultiSendPara>();
            for (int i = 0; i < mul.MultiSendDataList.Count; i++)
            {
                MultiSendPara para = new MultiSendPara();
                int delayMs;
                para.bSel = mul.MultiSendSelList[i] == "true";
                para.bHex = mul.MultiSendHexList[i] == "true";
                para.strData = mul.MultiSendDataList[i];
                // Only a positive whole number replaces the default delay; e.g. "abc" or "0" keeps
                // the MultiSendPara default.
                if (int.TryParse(mul.MultiSendTimeList[i], out delayMs) && delayMs > 0)
                    para.delayMs = delayMs;
                listPara.Add(para);
            }
            multiSend = new MultiSendPro(listPara, mul.bLoopSend, mul.bNewLine);
            btnMultiSend.Text = "Stop";
            // Single send stays disabled until the multi-send reports UI_ENABLE_SINGLE_SEND.
            btnSend.Enabled = false;
            multiSend.StartLoopSend();
        }

        private string MultiSendFolder()
        {
            string strPath = Global.usersets.mulcfg.MultiSendPath;
            // Dialogs open in the folder of the last list file, or in the application folder if
            // none was saved or loaded.
            return strPath == "" ? Application.StartupPath : Path.GetDirectoryName(strPath);
        }

        /// <summary>
        /// The path the user picks in the dialog, or null.
        /// </summary>
        private string AskPath(FileDialog dlg, string strFilter, string strFolder)
        {
            dlg.Filter = strFilter;
            dlg.InitialDirectory = strFolder;
            return dlg.ShowDialog(this) == DialogResult.OK ? dlg.FileName : null;
        }

        private void btnMultiSave_Click(object sender, EventArgs e)
        {
            string strPath = AskPath(new SaveFileDialog(), "Multi-send list (*.xml)|*.xml", MultiSendFolder());
            if (strPath != null)
                SaveMultiList(strPath);
        }

        /// <summary>
        /// SaveMultiSettings adds ".xml" to the name it is given, so the ending is taken off here.
        /// </summary>
        internal bool SaveMultiList(string strPath)
        {
            // Example: "list.XML" becomes "list" and is stored as "list.xml"; a name without the
            // ending is kept as it is.
            if (strPath.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
                strPath = strPath.Substring(0, strPath.Length - 4);
            GridToSettings();
            // The full file path is kept so MultiSendFolder can start later dialogs in its folder.
            Global.usersets.mulcfg.MultiSendPath = strPath + ".xml";
            return UserSetPro.SaveMultiSettings(Global.usersets.mulcfg, strPath);
        }

        private void btnMultiLoad_Click(object sender, EventArgs e)
        {
            string strPath = AskPath(new OpenFileDialog(), "Multi-send list (*.xml)|*.xml", MultiSendFolder());
            if (strPath != null)
                LoadMultiList(strPath);
        }

        internal bool LoadMultiList(string strPath)
        {
            // Null means the file was not read, and the current list is left as it was.
            MultiSendSet mul = UserSetPro.GetMultiSettings(strPath);
            if (mul == null)
                return false;
            // The whole mulcfg is replaced, loop and newline flags included, and SettingsToGrid
            // pushes them to the grid and check boxes.
            mul.MultiSendPath = strPath;
            Global.usersets.mulcfg = mul;
            SettingsToGrid();
            return true;
        }

        #endregion

        #region Log frames

        private void btnLoadCfg_Click(object sender, EventArgs e)
        {
            string strPath = AskPath(new OpenFileDialog(), "Log config (*.xml)|*.xml", Application.StartupPath);
            // The type list is rebuilt only after a config has loaded.
            if (strPath != null && LoadGLogConfig(strPath))
                FillGLogTypes();
        }

        internal bool LoadGLogConfig(string strPath)
        {
            // On a null result the old config and its saved path stay in use.
            UartLogSet logSet = UartLogSet.Load(strPath);
            if (logSet == null)
                return false;
            Global.log_cfg_data = logSet;
            Global.usersets.glogcfg.GLogXmlPath = strPath;
            return true;
        }

        private Color DefaultLogColor()
        {
            // Black on a white background, SpringGreen on a black one.
            return Global.usersets.seriacfg.bGlogWhiteBack ? Color.Black : Color.SpringGreen;
        }

        /// <summary>
        /// One row per log type of the config, and one for user text, with the choices saved for
        /// each (types seen first are shown, in the default colour).
        /// </summary>
        internal void FillGLogTypes()
        {
            UserSetGLog glog = Global.usersets.glogcfg;
            List<GlogPara> listPara = new List<GlogPara>();
            foreach (LogKeyValue item in Global.log_cfg_data.auto.logtype.listLogTypeItem)
            {
                // Saved colours are found by the type value as text, since GLogTypeValList holds
                // values as strings with the colour at the same index.
                int idx = glog.GLogTypeValList.IndexOf(item.value.ToString());
                GlogPara para = new GlogPara(item.key, (int)item.value, idx >= 0 ? glog.GLogTypeColList[idx] : ColorTranslator.ToHtml(DefaultLogColor()));
                // GLogTypeSelList is indexed by type value; a value past its end counts as
                // selected, so with an empty list, as on first use, every type is selected.
                para.bSelected = item.value >= glog.GLogTypeSelList.Count || glog.GLogTypeSelList[(int)item.value] == "true";
                listPara.Add(para);
            }
            // User text keeps its own saved colour and selection fields rather than list entries.
            GlogPara userPara = new GlogPara("User text", GLOG_USER_IDX, glog.strUserAppLogColor);
            userPara.bSelected = glog.bUserAppLogSel;
            listPara.Add(userPara);

            // The parser and the list view rows share the same GlogPara objects, so check and
            // colour edits on a row reach the parser's list.
            Global.GlogPro.GLogParaList = listPara;
            lvGLogTypes.Items.Clear();
            foreach (GlogPara para in listPara)
            {
                ListViewItem item = new ListViewItem(para.strTypeName);
                item.Checked = para.bSelected;
                item.ForeColor = ColorTranslator.FromHtml(para.strLogColor);
                item.Tag = para;
                lvGLogTypes.Items.Add(item);
            }
            ApplyGLogTypes();
        }

        /// <summary>
        /// The parsers look up the selection and colour by the frame's type (0 to 63), user text
        /// in slot 64; types the config does not name are shown in the default colour.
        /// </summary>
        private void ApplyGLogTypes()
        {
            UserSetGLog glog = Global.usersets.glogcfg;
            // The lists are rebuilt from scratch on every call.
            glog.GLogTypeValList.Clear();
            glog.GLogTypeNameList.Clear();
            glog.GLogTypeColList.Clear();
            glog.GLogTypeSelList.Clear();
            // All 65 slots, 0 to 64, start selected in the default colour; the loop below then
            // overwrites the slots of known types.
            for (int i = 0; i <= GLOG_USER_IDX; i++)
            {
                glog.GLogTypeSelList.Add("true");
                Global.GlogPro.LogTypeColorList[i] = DefaultLogColor();
            }
            foreach (GlogPara para in Global.GlogPro.GLogParaList)
            {
                // TypeIndex indexes both tables directly, so every type value must lie from 0 to
                // 64.
                glog.GLogTypeSelList[para.TypeIndex] = para.bSelected ? "true" : "false";
                Global.GlogPro.LogTypeColorList[para.TypeIndex] = ColorTranslator.FromHtml(para.strLogColor);
                // The value, name and colour lists hold only config types, in config order, which
                // is what FillGLogTypes looks them up by.
                if (para.TypeIndex == GLOG_USER_IDX)
                {
                    glog.bUserAppLogSel = para.bSelected;
                    glog.strUserAppLogColor = para.strLogColor;
                }
                else
                {
                    glog.GLogTypeValList.Add(para.TypeIndex.ToString());
                    glog.GLogTypeNameList.Add(para.strTypeName);
                    glog.GLogTypeColList.Add(para.strLogColor);
                }
            }
        }

        private void lvGLogTypes_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            ((GlogPara)e.Item.Tag).bSelected = e.Item.Checked;
            // Each check change is pushed at once into the parser's tables and the settings.
            ApplyGLogTypes();
        }

        private void lvGLogTypes_DoubleClick(object sender, EventArgs e)
        {
            // A double click with no row selected does nothing.
            if (lvGLogTypes.SelectedItems.Count == 0)
                return;
            ListViewItem item = lvGLogTypes.SelectedItems[0];
            ColorDialog dlg = new ColorDialog();
            dlg.Color = item.ForeColor;
            if (dlg.ShowDialog(this) != DialogResult.OK)
                return;
            // Both the row and its GlogPara get the new colour, and ApplyGLogTypes carries it into
            // the parser's colour table and the settings.
            item.ForeColor = dlg.Color;
            ((GlogPara)item.Tag).strLogColor = ColorTranslator.ToHtml(dlg.Color);
            ApplyGLogTypes();
        }

        private void btnOpenLogFile_Click(object sender, EventArgs e)
        {
            string strPath = AskPath(new OpenFileDialog(), "Log data (*.Bin)|*.Bin|All files (*.*)|*.*", StreamFolder);
            if (strPath != null)
                OpenLogFile(strPath);
        }

        /// <summary>
        /// ParseFile also queues each frame for the live view; those copies are taken off the queue
        /// so that nothing is shown twice.
        /// </summary>
        internal void OpenLogFile(string strPath)
        {
            // The whole file is parsed into display entries before anything is shown.
            List<cDisplayInfo> listFile = new GLogFileParse().ParseFile(strPath);
            List<cDisplayInfo> listQueued = Global.GlogPro.UpdateLogInfo(false, null);
            if (listQueued != null)
                ShowInfo(listQueued.FindAll(info => !listFile.Contains(info)));
            ShowInfo(listFile);
        }

        #endregion
    }
}
