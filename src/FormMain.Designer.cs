namespace GUart
{
    partial class FormMain
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.grpPort = new System.Windows.Forms.GroupBox();
            this.lblPort = new System.Windows.Forms.Label();
            this.cmbPort = new System.Windows.Forms.ComboBox();
            this.lblBaud = new System.Windows.Forms.Label();
            this.cmbBaud = new System.Windows.Forms.ComboBox();
            this.lblDataBits = new System.Windows.Forms.Label();
            this.cmbDataBits = new System.Windows.Forms.ComboBox();
            this.lblParity = new System.Windows.Forms.Label();
            this.cmbParity = new System.Windows.Forms.ComboBox();
            this.lblStopBits = new System.Windows.Forms.Label();
            this.cmbStopBits = new System.Windows.Forms.ComboBox();
            this.chkDtr = new System.Windows.Forms.CheckBox();
            this.chkRts = new System.Windows.Forms.CheckBox();
            this.btnOpen = new System.Windows.Forms.Button();
            this.grpRev = new System.Windows.Forms.GroupBox();
            this.chkRevHex = new System.Windows.Forms.CheckBox();
            this.chkUtf8 = new System.Windows.Forms.CheckBox();
            this.chkTimeLog = new System.Windows.Forms.CheckBox();
            this.chkHideTx = new System.Windows.Forms.CheckBox();
            this.chkWhiteBack = new System.Windows.Forms.CheckBox();
            this.chkSaveData = new System.Windows.Forms.CheckBox();
            this.chkSaveLog = new System.Windows.Forms.CheckBox();
            this.lblRx = new System.Windows.Forms.Label();
            this.lblTx = new System.Windows.Forms.Label();
            this.btnResetCnt = new System.Windows.Forms.Button();
            this.btnClear = new System.Windows.Forms.Button();
            this.grpGLog = new System.Windows.Forms.GroupBox();
            this.chkGLog = new System.Windows.Forms.CheckBox();
            this.chkGLogUserHex = new System.Windows.Forms.CheckBox();
            this.chkGLogWhiteBack = new System.Windows.Forms.CheckBox();
            this.btnLoadCfg = new System.Windows.Forms.Button();
            this.btnOpenLogFile = new System.Windows.Forms.Button();
            this.lvGLogTypes = new System.Windows.Forms.ListView();
            this.colGLogType = new System.Windows.Forms.ColumnHeader();
            this.rtbRev = new System.Windows.Forms.RichTextBox();
            this.tabSend = new System.Windows.Forms.TabControl();
            this.tabSingle = new System.Windows.Forms.TabPage();
            this.txtSend = new System.Windows.Forms.TextBox();
            this.chkSendHex = new System.Windows.Forms.CheckBox();
            this.chkNewLine = new System.Windows.Forms.CheckBox();
            this.chkTimerSend = new System.Windows.Forms.CheckBox();
            this.numTimer = new System.Windows.Forms.NumericUpDown();
            this.btnSend = new System.Windows.Forms.Button();
            this.tabMulti = new System.Windows.Forms.TabPage();
            this.dgvMulti = new System.Windows.Forms.DataGridView();
            this.colSel = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.colHex = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.colData = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colDelay = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.chkMultiLoop = new System.Windows.Forms.CheckBox();
            this.chkMultiNewLine = new System.Windows.Forms.CheckBox();
            this.btnMultiLoad = new System.Windows.Forms.Button();
            this.btnMultiSave = new System.Windows.Forms.Button();
            this.btnMultiSend = new System.Windows.Forms.Button();
            this.tmrDisplay = new System.Windows.Forms.Timer(this.components);
            this.grpPort.SuspendLayout();
            this.grpRev.SuspendLayout();
            this.grpGLog.SuspendLayout();
            this.tabSend.SuspendLayout();
            this.tabSingle.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numTimer)).BeginInit();
            this.tabMulti.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvMulti)).BeginInit();
            this.SuspendLayout();
            // 
            // grpPort
            // 
            this.grpPort.Controls.Add(this.lblPort);
            this.grpPort.Controls.Add(this.cmbPort);
            this.grpPort.Controls.Add(this.lblBaud);
            this.grpPort.Controls.Add(this.cmbBaud);
            this.grpPort.Controls.Add(this.lblDataBits);
            this.grpPort.Controls.Add(this.cmbDataBits);
            this.grpPort.Controls.Add(this.lblParity);
            this.grpPort.Controls.Add(this.cmbParity);
            this.grpPort.Controls.Add(this.lblStopBits);
            this.grpPort.Controls.Add(this.cmbStopBits);
            this.grpPort.Controls.Add(this.chkDtr);
            this.grpPort.Controls.Add(this.chkRts);
            this.grpPort.Controls.Add(this.btnOpen);
            this.grpPort.Location = new System.Drawing.Point(8, 4);
            this.grpPort.Name = "grpPort";
            this.grpPort.Size = new System.Drawing.Size(220, 236);
            this.grpPort.Text = "Port";
            // 
            // lblPort
            // 
            this.lblPort.Location = new System.Drawing.Point(8, 22);
            this.lblPort.Name = "lblPort";
            this.lblPort.Size = new System.Drawing.Size(68, 16);
            this.lblPort.Text = "Port";
            // 
            // cmbPort
            // 
            this.cmbPort.Location = new System.Drawing.Point(78, 18);
            this.cmbPort.Name = "cmbPort";
            this.cmbPort.Size = new System.Drawing.Size(134, 21);
            this.cmbPort.DropDown += new System.EventHandler(this.cmbPort_DropDown);
            // 
            // lblBaud
            // 
            this.lblBaud.Location = new System.Drawing.Point(8, 49);
            this.lblBaud.Name = "lblBaud";
            this.lblBaud.Size = new System.Drawing.Size(68, 16);
            this.lblBaud.Text = "Baud";
            // 
            // cmbBaud
            // 
            this.cmbBaud.Items.AddRange(new object[] {
            "9600",
            "19200",
            "38400",
            "57600",
            "115200",
            "230400",
            "460800",
            "921600"});
            this.cmbBaud.Location = new System.Drawing.Point(78, 45);
            this.cmbBaud.Name = "cmbBaud";
            this.cmbBaud.Size = new System.Drawing.Size(134, 21);
            // 
            // lblDataBits
            // 
            this.lblDataBits.Location = new System.Drawing.Point(8, 76);
            this.lblDataBits.Name = "lblDataBits";
            this.lblDataBits.Size = new System.Drawing.Size(68, 16);
            this.lblDataBits.Text = "Data bits";
            // 
            // cmbDataBits
            // 
            this.cmbDataBits.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbDataBits.Items.AddRange(new object[] {
            "8",
            "7",
            "6",
            "5"});
            this.cmbDataBits.Location = new System.Drawing.Point(78, 72);
            this.cmbDataBits.Name = "cmbDataBits";
            this.cmbDataBits.Size = new System.Drawing.Size(134, 21);
            // 
            // lblParity
            // 
            this.lblParity.Location = new System.Drawing.Point(8, 103);
            this.lblParity.Name = "lblParity";
            this.lblParity.Size = new System.Drawing.Size(68, 16);
            this.lblParity.Text = "Parity";
            // 
            // cmbParity
            // 
            this.cmbParity.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbParity.Items.AddRange(new object[] {
            "None",
            "Odd",
            "Even",
            "Mark",
            "Space"});
            this.cmbParity.Location = new System.Drawing.Point(78, 99);
            this.cmbParity.Name = "cmbParity";
            this.cmbParity.Size = new System.Drawing.Size(134, 21);
            // 
            // lblStopBits
            // 
            this.lblStopBits.Location = new System.Drawing.Point(8, 130);
            this.lblStopBits.Name = "lblStopBits";
            this.lblStopBits.Size = new System.Drawing.Size(68, 16);
            this.lblStopBits.Text = "Stop bits";
            // 
            // cmbStopBits
            // 
            this.cmbStopBits.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbStopBits.Items.AddRange(new object[] {
            "1",
            "1.5",
            "2"});
            this.cmbStopBits.Location = new System.Drawing.Point(78, 126);
            this.cmbStopBits.Name = "cmbStopBits";
            this.cmbStopBits.Size = new System.Drawing.Size(134, 21);
            // 
            // chkDtr
            // 
            this.chkDtr.Location = new System.Drawing.Point(8, 156);
            this.chkDtr.Name = "chkDtr";
            this.chkDtr.Size = new System.Drawing.Size(68, 20);
            this.chkDtr.Text = "DTR";
            // 
            // chkRts
            // 
            this.chkRts.Location = new System.Drawing.Point(78, 156);
            this.chkRts.Name = "chkRts";
            this.chkRts.Size = new System.Drawing.Size(68, 20);
            this.chkRts.Text = "RTS";
            // 
            // btnOpen
            // 
            this.btnOpen.Location = new System.Drawing.Point(8, 190);
            this.btnOpen.Name = "btnOpen";
            this.btnOpen.Size = new System.Drawing.Size(204, 32);
            this.btnOpen.Text = "Open";
            this.btnOpen.Click += new System.EventHandler(this.btnOpen_Click);
            // 
            // grpRev
            // 
            this.grpRev.Controls.Add(this.chkRevHex);
            this.grpRev.Controls.Add(this.chkUtf8);
            this.grpRev.Controls.Add(this.chkTimeLog);
            this.grpRev.Controls.Add(this.chkHideTx);
            this.grpRev.Controls.Add(this.chkWhiteBack);
            this.grpRev.Controls.Add(this.chkSaveData);
            this.grpRev.Controls.Add(this.chkSaveLog);
            this.grpRev.Controls.Add(this.lblRx);
            this.grpRev.Controls.Add(this.lblTx);
            this.grpRev.Controls.Add(this.btnResetCnt);
            this.grpRev.Controls.Add(this.btnClear);
            this.grpRev.Location = new System.Drawing.Point(8, 244);
            this.grpRev.Name = "grpRev";
            this.grpRev.Size = new System.Drawing.Size(220, 196);
            this.grpRev.Text = "Receive";
            // 
            // chkRevHex
            // 
            this.chkRevHex.Location = new System.Drawing.Point(8, 20);
            this.chkRevHex.Name = "chkRevHex";
            this.chkRevHex.Size = new System.Drawing.Size(100, 20);
            this.chkRevHex.Text = "Hex";
            // 
            // chkUtf8
            // 
            this.chkUtf8.Location = new System.Drawing.Point(110, 20);
            this.chkUtf8.Name = "chkUtf8";
            this.chkUtf8.Size = new System.Drawing.Size(100, 20);
            this.chkUtf8.Text = "UTF-8";
            // 
            // chkTimeLog
            // 
            this.chkTimeLog.Location = new System.Drawing.Point(8, 44);
            this.chkTimeLog.Name = "chkTimeLog";
            this.chkTimeLog.Size = new System.Drawing.Size(100, 20);
            this.chkTimeLog.Text = "Timestamp";
            // 
            // chkHideTx
            // 
            this.chkHideTx.Location = new System.Drawing.Point(110, 44);
            this.chkHideTx.Name = "chkHideTx";
            this.chkHideTx.Size = new System.Drawing.Size(100, 20);
            this.chkHideTx.Text = "Hide TX";
            // 
            // chkWhiteBack
            // 
            this.chkWhiteBack.Location = new System.Drawing.Point(8, 68);
            this.chkWhiteBack.Name = "chkWhiteBack";
            this.chkWhiteBack.Size = new System.Drawing.Size(200, 20);
            this.chkWhiteBack.Text = "White background";
            // 
            // chkSaveData
            // 
            this.chkSaveData.Location = new System.Drawing.Point(8, 92);
            this.chkSaveData.Name = "chkSaveData";
            this.chkSaveData.Size = new System.Drawing.Size(200, 20);
            this.chkSaveData.Text = "Save data (.Bin)";
            // 
            // chkSaveLog
            // 
            this.chkSaveLog.Location = new System.Drawing.Point(8, 116);
            this.chkSaveLog.Name = "chkSaveLog";
            this.chkSaveLog.Size = new System.Drawing.Size(200, 20);
            this.chkSaveLog.Text = "Save log (.log)";
            // 
            // lblRx
            // 
            this.lblRx.Location = new System.Drawing.Point(8, 144);
            this.lblRx.Name = "lblRx";
            this.lblRx.Size = new System.Drawing.Size(100, 16);
            this.lblRx.Text = "RX: 0";
            // 
            // lblTx
            // 
            this.lblTx.Location = new System.Drawing.Point(110, 144);
            this.lblTx.Name = "lblTx";
            this.lblTx.Size = new System.Drawing.Size(100, 16);
            this.lblTx.Text = "TX: 0";
            // 
            // btnResetCnt
            // 
            this.btnResetCnt.Location = new System.Drawing.Point(8, 164);
            this.btnResetCnt.Name = "btnResetCnt";
            this.btnResetCnt.Size = new System.Drawing.Size(98, 24);
            this.btnResetCnt.Text = "Reset count";
            this.btnResetCnt.Click += new System.EventHandler(this.btnResetCnt_Click);
            // 
            // btnClear
            // 
            this.btnClear.Location = new System.Drawing.Point(114, 164);
            this.btnClear.Name = "btnClear";
            this.btnClear.Size = new System.Drawing.Size(98, 24);
            this.btnClear.Text = "Clear";
            this.btnClear.Click += new System.EventHandler(this.btnClear_Click);
            // 
            // grpGLog
            // 
            this.grpGLog.Controls.Add(this.chkGLog);
            this.grpGLog.Controls.Add(this.chkGLogUserHex);
            this.grpGLog.Controls.Add(this.chkGLogWhiteBack);
            this.grpGLog.Controls.Add(this.btnLoadCfg);
            this.grpGLog.Controls.Add(this.btnOpenLogFile);
            this.grpGLog.Controls.Add(this.lvGLogTypes);
            this.grpGLog.Location = new System.Drawing.Point(8, 444);
            this.grpGLog.Name = "grpGLog";
            this.grpGLog.Size = new System.Drawing.Size(220, 230);
            this.grpGLog.Text = "Log frames";
            // 
            // chkGLog
            // 
            this.chkGLog.Location = new System.Drawing.Point(8, 20);
            this.chkGLog.Name = "chkGLog";
            this.chkGLog.Size = new System.Drawing.Size(100, 20);
            this.chkGLog.Text = "GLog mode";
            // 
            // chkGLogUserHex
            // 
            this.chkGLogUserHex.Location = new System.Drawing.Point(110, 20);
            this.chkGLogUserHex.Name = "chkGLogUserHex";
            this.chkGLogUserHex.Size = new System.Drawing.Size(100, 20);
            this.chkGLogUserHex.Text = "User hex";
            // 
            // chkGLogWhiteBack
            // 
            this.chkGLogWhiteBack.Location = new System.Drawing.Point(8, 44);
            this.chkGLogWhiteBack.Name = "chkGLogWhiteBack";
            this.chkGLogWhiteBack.Size = new System.Drawing.Size(200, 20);
            this.chkGLogWhiteBack.Text = "White background";
            // 
            // btnLoadCfg
            // 
            this.btnLoadCfg.Location = new System.Drawing.Point(8, 68);
            this.btnLoadCfg.Name = "btnLoadCfg";
            this.btnLoadCfg.Size = new System.Drawing.Size(98, 24);
            this.btnLoadCfg.Text = "Load config...";
            this.btnLoadCfg.Click += new System.EventHandler(this.btnLoadCfg_Click);
            // 
            // btnOpenLogFile
            // 
            this.btnOpenLogFile.Location = new System.Drawing.Point(114, 68);
            this.btnOpenLogFile.Name = "btnOpenLogFile";
            this.btnOpenLogFile.Size = new System.Drawing.Size(98, 24);
            this.btnOpenLogFile.Text = "Open log file...";
            this.btnOpenLogFile.Click += new System.EventHandler(this.btnOpenLogFile_Click);
            // 
            // lvGLogTypes
            // 
            this.lvGLogTypes.CheckBoxes = true;
            this.lvGLogTypes.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colGLogType});
            this.lvGLogTypes.FullRowSelect = true;
            this.lvGLogTypes.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.lvGLogTypes.Location = new System.Drawing.Point(8, 98);
            this.lvGLogTypes.MultiSelect = false;
            this.lvGLogTypes.Name = "lvGLogTypes";
            this.lvGLogTypes.Size = new System.Drawing.Size(204, 124);
            this.lvGLogTypes.View = System.Windows.Forms.View.Details;
            this.lvGLogTypes.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.lvGLogTypes_ItemChecked);
            this.lvGLogTypes.DoubleClick += new System.EventHandler(this.lvGLogTypes_DoubleClick);
            // 
            // colGLogType
            // 
            this.colGLogType.Text = "Shown / double-click: colour";
            this.colGLogType.Width = 180;
            // 
            // rtbRev
            // 
            this.rtbRev.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.rtbRev.Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 9F);
            this.rtbRev.Location = new System.Drawing.Point(236, 8);
            this.rtbRev.Name = "rtbRev";
            this.rtbRev.ReadOnly = true;
            this.rtbRev.WordWrap = false;
            this.rtbRev.Size = new System.Drawing.Size(756, 440);
            this.rtbRev.Text = "";
            // 
            // tabSend
            // 
            this.tabSend.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tabSend.Controls.Add(this.tabSingle);
            this.tabSend.Controls.Add(this.tabMulti);
            this.tabSend.Location = new System.Drawing.Point(236, 454);
            this.tabSend.Name = "tabSend";
            this.tabSend.SelectedIndex = 0;
            this.tabSend.Size = new System.Drawing.Size(756, 220);
            // 
            // tabSingle
            // 
            this.tabSingle.Controls.Add(this.txtSend);
            this.tabSingle.Controls.Add(this.chkSendHex);
            this.tabSingle.Controls.Add(this.chkNewLine);
            this.tabSingle.Controls.Add(this.chkTimerSend);
            this.tabSingle.Controls.Add(this.numTimer);
            this.tabSingle.Controls.Add(this.btnSend);
            this.tabSingle.Location = new System.Drawing.Point(4, 22);
            this.tabSingle.Name = "tabSingle";
            this.tabSingle.Size = new System.Drawing.Size(748, 194);
            this.tabSingle.Text = "Send";
            // 
            // txtSend
            // 
            this.txtSend.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtSend.Location = new System.Drawing.Point(6, 6);
            this.txtSend.Multiline = true;
            this.txtSend.Name = "txtSend";
            this.txtSend.Size = new System.Drawing.Size(736, 120);
            // 
            // chkSendHex
            // 
            this.chkSendHex.Location = new System.Drawing.Point(6, 136);
            this.chkSendHex.Name = "chkSendHex";
            this.chkSendHex.Size = new System.Drawing.Size(60, 20);
            this.chkSendHex.Text = "Hex";
            // 
            // chkNewLine
            // 
            this.chkNewLine.Location = new System.Drawing.Point(70, 136);
            this.chkNewLine.Name = "chkNewLine";
            this.chkNewLine.Size = new System.Drawing.Size(76, 20);
            this.chkNewLine.Text = "CR LF";
            // 
            // chkTimerSend
            // 
            this.chkTimerSend.Location = new System.Drawing.Point(150, 136);
            this.chkTimerSend.Name = "chkTimerSend";
            this.chkTimerSend.Size = new System.Drawing.Size(96, 20);
            this.chkTimerSend.Text = "Timer (ms)";
            // 
            // numTimer
            // 
            this.numTimer.Location = new System.Drawing.Point(250, 134);
            this.numTimer.Maximum = new decimal(new int[] {
            3600000,
            0,
            0,
            0});
            this.numTimer.Name = "numTimer";
            this.numTimer.Size = new System.Drawing.Size(80, 20);
            this.numTimer.ValueChanged += new System.EventHandler(this.numTimer_ValueChanged);
            // 
            // btnSend
            // 
            this.btnSend.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSend.Location = new System.Drawing.Point(642, 132);
            this.btnSend.Name = "btnSend";
            this.btnSend.Size = new System.Drawing.Size(100, 30);
            this.btnSend.Text = "Send";
            this.btnSend.Click += new System.EventHandler(this.btnSend_Click);
            // 
            // tabMulti
            // 
            this.tabMulti.Controls.Add(this.dgvMulti);
            this.tabMulti.Controls.Add(this.chkMultiLoop);
            this.tabMulti.Controls.Add(this.chkMultiNewLine);
            this.tabMulti.Controls.Add(this.btnMultiLoad);
            this.tabMulti.Controls.Add(this.btnMultiSave);
            this.tabMulti.Controls.Add(this.btnMultiSend);
            this.tabMulti.Location = new System.Drawing.Point(4, 22);
            this.tabMulti.Name = "tabMulti";
            this.tabMulti.Size = new System.Drawing.Size(748, 194);
            this.tabMulti.Text = "Multi-send";
            // 
            // dgvMulti
            // 
            this.dgvMulti.AllowUserToAddRows = false;
            this.dgvMulti.AllowUserToDeleteRows = false;
            this.dgvMulti.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dgvMulti.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colSel,
            this.colHex,
            this.colData,
            this.colDelay});
            this.dgvMulti.Location = new System.Drawing.Point(6, 6);
            this.dgvMulti.Name = "dgvMulti";
            this.dgvMulti.RowHeadersVisible = false;
            this.dgvMulti.Size = new System.Drawing.Size(736, 150);
            // 
            // colSel
            // 
            this.colSel.HeaderText = "Send";
            this.colSel.Name = "colSel";
            this.colSel.Width = 45;
            // 
            // colHex
            // 
            this.colHex.HeaderText = "Hex";
            this.colHex.Name = "colHex";
            this.colHex.Width = 40;
            // 
            // colData
            // 
            this.colData.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.colData.HeaderText = "Data";
            this.colData.Name = "colData";
            // 
            // colDelay
            // 
            this.colDelay.HeaderText = "Delay ms";
            this.colDelay.Name = "colDelay";
            this.colDelay.Width = 70;
            // 
            // chkMultiLoop
            // 
            this.chkMultiLoop.Location = new System.Drawing.Point(6, 164);
            this.chkMultiLoop.Name = "chkMultiLoop";
            this.chkMultiLoop.Size = new System.Drawing.Size(60, 20);
            this.chkMultiLoop.Text = "Loop";
            // 
            // chkMultiNewLine
            // 
            this.chkMultiNewLine.Location = new System.Drawing.Point(70, 164);
            this.chkMultiNewLine.Name = "chkMultiNewLine";
            this.chkMultiNewLine.Size = new System.Drawing.Size(76, 20);
            this.chkMultiNewLine.Text = "CR LF";
            // 
            // btnMultiLoad
            // 
            this.btnMultiLoad.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnMultiLoad.Location = new System.Drawing.Point(430, 160);
            this.btnMultiLoad.Name = "btnMultiLoad";
            this.btnMultiLoad.Size = new System.Drawing.Size(100, 28);
            this.btnMultiLoad.Text = "Load list...";
            this.btnMultiLoad.Click += new System.EventHandler(this.btnMultiLoad_Click);
            // 
            // btnMultiSave
            // 
            this.btnMultiSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnMultiSave.Location = new System.Drawing.Point(536, 160);
            this.btnMultiSave.Name = "btnMultiSave";
            this.btnMultiSave.Size = new System.Drawing.Size(100, 28);
            this.btnMultiSave.Text = "Save list...";
            this.btnMultiSave.Click += new System.EventHandler(this.btnMultiSave_Click);
            // 
            // btnMultiSend
            // 
            this.btnMultiSend.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnMultiSend.Location = new System.Drawing.Point(642, 160);
            this.btnMultiSend.Name = "btnMultiSend";
            this.btnMultiSend.Size = new System.Drawing.Size(100, 28);
            this.btnMultiSend.Text = "Send";
            this.btnMultiSend.Click += new System.EventHandler(this.btnMultiSend_Click);
            // 
            // tmrDisplay
            // 
            this.tmrDisplay.Interval = 50;
            this.tmrDisplay.Tick += new System.EventHandler(this.tmrDisplay_Tick);
            // 
            // FormMain
            // 
            this.ClientSize = new System.Drawing.Size(1000, 680);
            this.Controls.Add(this.grpPort);
            this.Controls.Add(this.grpRev);
            this.Controls.Add(this.grpGLog);
            this.Controls.Add(this.rtbRev);
            this.Controls.Add(this.tabSend);
            this.MinimumSize = new System.Drawing.Size(800, 720);
            this.Name = "FormMain";
            this.Text = "GUart";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormMain_FormClosing);
            this.Load += new System.EventHandler(this.FormMain_Load);
            this.grpPort.ResumeLayout(false);
            this.grpRev.ResumeLayout(false);
            this.grpGLog.ResumeLayout(false);
            this.tabSend.ResumeLayout(false);
            this.tabSingle.ResumeLayout(false);
            this.tabSingle.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numTimer)).EndInit();
            this.tabMulti.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvMulti)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        internal System.Windows.Forms.GroupBox grpPort;
        internal System.Windows.Forms.Label lblPort;
        internal System.Windows.Forms.ComboBox cmbPort;
        internal System.Windows.Forms.Label lblBaud;
        internal System.Windows.Forms.ComboBox cmbBaud;
        internal System.Windows.Forms.Label lblDataBits;
        internal System.Windows.Forms.ComboBox cmbDataBits;
        internal System.Windows.Forms.Label lblParity;
        internal System.Windows.Forms.ComboBox cmbParity;
        internal System.Windows.Forms.Label lblStopBits;
        internal System.Windows.Forms.ComboBox cmbStopBits;
        internal System.Windows.Forms.CheckBox chkDtr;
        internal System.Windows.Forms.CheckBox chkRts;
        internal System.Windows.Forms.Button btnOpen;
        internal System.Windows.Forms.GroupBox grpRev;
        internal System.Windows.Forms.CheckBox chkRevHex;
        internal System.Windows.Forms.CheckBox chkUtf8;
        internal System.Windows.Forms.CheckBox chkTimeLog;
        internal System.Windows.Forms.CheckBox chkHideTx;
        internal System.Windows.Forms.CheckBox chkWhiteBack;
        internal System.Windows.Forms.CheckBox chkSaveData;
        internal System.Windows.Forms.CheckBox chkSaveLog;
        internal System.Windows.Forms.Label lblRx;
        internal System.Windows.Forms.Label lblTx;
        internal System.Windows.Forms.Button btnResetCnt;
        internal System.Windows.Forms.Button btnClear;
        internal System.Windows.Forms.GroupBox grpGLog;
        internal System.Windows.Forms.CheckBox chkGLog;
        internal System.Windows.Forms.CheckBox chkGLogUserHex;
        internal System.Windows.Forms.CheckBox chkGLogWhiteBack;
        internal System.Windows.Forms.Button btnLoadCfg;
        internal System.Windows.Forms.Button btnOpenLogFile;
        internal System.Windows.Forms.ListView lvGLogTypes;
        internal System.Windows.Forms.ColumnHeader colGLogType;
        internal System.Windows.Forms.RichTextBox rtbRev;
        internal System.Windows.Forms.TabControl tabSend;
        internal System.Windows.Forms.TabPage tabSingle;
        internal System.Windows.Forms.TextBox txtSend;
        internal System.Windows.Forms.CheckBox chkSendHex;
        internal System.Windows.Forms.CheckBox chkNewLine;
        internal System.Windows.Forms.CheckBox chkTimerSend;
        internal System.Windows.Forms.NumericUpDown numTimer;
        internal System.Windows.Forms.Button btnSend;
        internal System.Windows.Forms.TabPage tabMulti;
        internal System.Windows.Forms.DataGridView dgvMulti;
        internal System.Windows.Forms.DataGridViewCheckBoxColumn colSel;
        internal System.Windows.Forms.DataGridViewCheckBoxColumn colHex;
        internal System.Windows.Forms.DataGridViewTextBoxColumn colData;
        internal System.Windows.Forms.DataGridViewTextBoxColumn colDelay;
        internal System.Windows.Forms.CheckBox chkMultiLoop;
        internal System.Windows.Forms.CheckBox chkMultiNewLine;
        internal System.Windows.Forms.Button btnMultiLoad;
        internal System.Windows.Forms.Button btnMultiSave;
        internal System.Windows.Forms.Button btnMultiSend;
        internal System.Windows.Forms.Timer tmrDisplay;
    }
}
