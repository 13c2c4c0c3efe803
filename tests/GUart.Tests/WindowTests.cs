/*
 * Drives the main window as a user would. Each test builds a fresh window on a first-run settings
 * file, sets its controls and clicks its buttons. It then checks what arrives at the far end of a
 * serial pair, or what appears in the receive box and the stream files. NewWindow and OpenOn set
 * up the window and port, and Dispose closes every form left open. Paused send loops are reached
 * through the window's private fields.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using GUart;
using Xunit;

namespace GUart.Tests
{
    public class WindowTests : IDisposable
    {
        /// <summary>
        /// Closes what a test left open, the window and with it the port.
        /// </summary>
        public void Dispose()
        {
            // ToList takes a copy, because closing a form removes it from OpenForms during the
            // loop.
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                form.Close();
        }

        /// <summary>
        /// A new window on a first run (no settings file), the port closed.
        /// </summary>
        internal static FormMain NewWindow(string strSettings)
        {
            // Deleting the settings file makes the new window start from its defaults, as the
            // first test checks.
            TestBoard.ClosePort();
            UserSetPro.FileName = Path.Combine(TestBoard.Dir, strSettings);
            File.Delete(UserSetPro.FileName);
            FormMain form = new FormMain();
            form.Show();
            return form;
        }

        /// <summary>
        /// Fails the test at once if the port did not open.
        /// </summary>
        internal static FormMain OpenOn(string strPort)
        {
            FormMain form = NewWindow("window.xml");
            form.cmbPort.Text = strPort;
            form.btnOpen.PerformClick();
            Assert.True(Global.serialproc.CheckPortIsOpen());
            return form;
        }

        [Fact]
        public void StartsWithDefaultsAndSavesTheSettingsOnClose()
        {
            FormMain form = NewWindow("j1.xml");
            Assert.Equal(Global.strVersion, form.Text);
            Assert.Equal("115200", form.cmbBaud.Text);
            Assert.Equal("None", form.cmbParity.Text);
            Assert.True(form.chkSaveData.Checked);
            form.chkRevHex.Checked = true;
            form.txtSend.Text = "kept";
            form.numTimer.Value = 300;
            // Closing saves the window's state to j1.xml, and a second window on the same file
            // loads it back.
            form.Close();

            UserSet saved = UserSetPro.GetSettings();
            Assert.True(saved.seriacfg.bRevHex);
            Assert.Equal("kept", saved.seriacfg.strLastSend);
            Assert.Equal(300, saved.seriacfg.TimerValue);
            form = new FormMain();
            form.Show();
            Assert.True(form.chkRevHex.Checked);
            Assert.Equal("kept", form.txtSend.Text);
            Assert.Equal(300, form.numTimer.Value);
        }

        [Fact]
        public void OpensThePortWithTheChosenParametersAndClosesIt()
        {
            FormMain form = NewWindow("j2.xml");
            form.cmbPort.Text = TestBoard.RawPort;
            form.cmbDataBits.SelectedItem = "7";
            form.cmbParity.SelectedItem = "Even";
            form.cmbStopBits.SelectedItem = "2";
            form.btnOpen.PerformClick();

            SerialPort port = Global.serialproc.SerialPortMain;
            Assert.True(port.IsOpen);
            Assert.Equal(7, port.DataBits);
            Assert.Equal(Parity.Even, port.Parity);
            Assert.Equal(StopBits.Two, port.StopBits);
            Assert.Equal("true", Global.usersets.seriacfg.strParaValid);
            Assert.Equal(TestBoard.RawPort, Global.usersets.seriacfg.stUartPara.strPortName);
            // A second click on the same button closes the port and sets the caption back to Open.
            form.btnOpen.PerformClick();
            Assert.False(port.IsOpen);
            Assert.Equal("Open", form.btnOpen.Text);
        }

        [Fact]
        public void SendingWithThePortClosedShowsTheErrorDialogAndSendsNothing()
        {
            FormMain form = NewWindow("j2closed.xml");
            SerialPort peer = TestBoard.Peer;
            string shown = null;
            // This timer ticks on the message loop, which keeps running while the error dialog is
            // up. It reads the message and closes the dialog, so PerformClick can return.
            System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 100 };
            closer.Tick += (s, e) =>
            {
                foreach (ErrForm dialog in Application.OpenForms.OfType<ErrForm>().ToList())
                {
                    shown = dialog.lblErrInfo.Text;
                    dialog.Close();
                }
            };
            closer.Start();
            form.txtSend.Text = "x";
            form.btnSend.PerformClick();
            closer.Stop();
            Assert.Equal("Please open the seria port！", shown);
            // The short wait gives any byte that was sent time to reach the peer.
            Thread.Sleep(200);
            Assert.Equal(0, peer.BytesToRead);
        }

        [Fact]
        public void ShowsReceivedDataAsTextOrHexWithTimestampsAndCountsIt()
        {
            FormMain form = OpenOn(TestBoard.RawPort);
            SerialPort peer = TestBoard.Peer;
            // In GB2312 this text is 7 bytes: three letters, two bytes for 中, and CR LF. With the
            // 4 bytes of AB CR LF later, the counter reaches 11.
            byte[] text = Encoding.GetEncoding("gb2312").GetBytes("one中\r\n");
            peer.Write(text, 0, text.Length);
            Assert.True(TestBoard.WaitFor(() => form.rtbRev.Text.Contains("one中")));
            form.chkRevHex.Checked = true;
            form.chkTimeLog.Checked = true;
            TestBoard.PeerWrite("AB\r\n");
            // Hex mode shows each byte as two digits and a space, after a timestamp in brackets
            // given to the millisecond.
            Assert.True(TestBoard.WaitFor(() => Regex.IsMatch(form.rtbRev.Text, @"\[\d{4}-\d\d-\d\d \d\d:\d\d:\d\d \d{3}\]41 42 0D 0A ")), form.rtbRev.Text);
            Assert.True(TestBoard.WaitFor(() => form.lblRx.Text == "RX: 11"), form.lblRx.Text);
        }

        [Fact]
        public void SentTextIsShownAndComesBackFromTheBoardUnlessTxIsHidden()
        {
            FormMain form = OpenOn(TestBoard.DevicePort);
            form.txtSend.Text = "hello";
            form.chkNewLine.Checked = true;
            form.btnSend.PerformClick();
            // On the device pair the stub board sends back what it gets, so hello appears once as
            // the TX line and once as the reply.
            Assert.True(TestBoard.WaitFor(() => Regex.Matches(form.rtbRev.Text, "hello").Count == 2), form.rtbRev.Text);
            Assert.Contains("TX: hello", form.rtbRev.Text);
            form.chkHideTx.Checked = true;
            form.txtSend.Text = "again";
            form.btnSend.PerformClick();
            Assert.True(TestBoard.WaitFor(() => form.rtbRev.Text.Contains("again")));
            Assert.DoesNotContain("TX: again", form.rtbRev.Text);
        }

        [Fact]
        public void TimerSendRepeatsUntilStopped()
        {
            FormMain form = OpenOn(TestBoard.RawPort);
            SerialPort peer = TestBoard.Peer;
            form.txtSend.Text = "T";
            form.chkTimerSend.Checked = true;
            form.btnSend.PerformClick();
            Assert.Equal("Stop", form.btnSend.Text);
            // Three sends must arrive before Stop is clicked.
            Assert.Equal("TTT", Encoding.ASCII.GetString(TestBoard.PeerRead(3)));
            form.btnSend.PerformClick();
            Assert.True(TestBoard.WaitFor(() => form.btnSend.Text == "Send"));
            // The first 100 ms lets a send already under way land before it is discarded; the next
            // 200 ms must bring nothing.
            Thread.Sleep(100);
            peer.DiscardInBuffer();
            Thread.Sleep(200);
            Assert.Equal(0, peer.BytesToRead);
        }

        /// <summary>
        /// The timer send or multi-send that the window runs; the window itself never pauses them.
        /// </summary>
        private static T Running<T>(FormMain form, string strField)
        {
            // Reads a private instance field of FormMain by name, so renaming loopSend or
            // multiSend there breaks these tests only at run time.
            return (T)typeof(FormMain).GetField(strField, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        /// <summary>
        /// Paused while it sends, nothing comes; continued, it sends again; then it is paused again.
        /// </summary>
        private static void AssertPausedThenContinued(Action pause, Action resume, string strSent)
        {
            SerialPort peer = TestBoard.Peer;
            Assert.Equal(strSent + strSent + strSent, Encoding.ASCII.GetString(TestBoard.PeerRead(3 * strSent.Length)));
            pause();
            // The first 300 ms lets a send already under way arrive before it is discarded; the
            // next 300 ms must stay silent.
            Thread.Sleep(300);
            peer.DiscardInBuffer();
            Thread.Sleep(300);
            Assert.Equal(0, peer.BytesToRead);
            resume();
            Assert.Equal(strSent, Encoding.ASCII.GetString(TestBoard.PeerRead(strSent.Length)));
            // The loop is left paused, so the caller's next click stops it while paused.
            pause();
        }

        [Fact]
        public void APausedTimerSendOrMultiSendWaitsUntilContinuedAndEndsWhenStoppedWhilePaused()
        {
            FormMain form = OpenOn(TestBoard.RawPort);
            form.txtSend.Text = "T";
            form.chkTimerSend.Checked = true;
            form.btnSend.PerformClick();
            LoopSendThread loop = Running<LoopSendThread>(form, "loopSend");
            AssertPausedThenContinued(loop.PauseSend, loop.ContinueSend, "T");
            form.btnSend.PerformClick();
            Assert.True(TestBoard.WaitFor(() => form.btnSend.Text == "Send"));

            // The same check runs for multi-send, looping over one selected text row.
            form.tabSend.SelectedTab = form.tabMulti;
            SetRow(form, 0, true, false, "M");
            form.chkMultiLoop.Checked = true;
            form.btnMultiSend.PerformClick();
            MultiSendPro multi = Running<MultiSendPro>(form, "multiSend");
            AssertPausedThenContinued(multi.PauseSend, multi.ContinueSend, "M");
            form.btnMultiSend.PerformClick();
            // Idle means the multi-send caption is back to Send and the single Send button is
            // usable again.
            Assert.True(TestBoard.WaitFor(() => form.btnMultiSend.Text == "Send" && form.btnSend.Enabled));
        }

        private static void SetRow(FormMain form, int row, bool bSel, bool bHex, string strData)
        {
            // Cells 0, 1 and 2 are the selected flag, the hex flag and the data.
            form.dgvMulti.Rows[row].Cells[0].Value = bSel;
            form.dgvMulti.Rows[row].Cells[1].Value = bHex;
            form.dgvMulti.Rows[row].Cells[2].Value = strData;
        }

        [Fact]
        public void MultiSendSendsTheSelectedRowsInOrderAndASavedListReloads()
        {
            FormMain form = OpenOn(TestBoard.RawPort);
            SerialPort peer = TestBoard.Peer;
            form.tabSend.SelectedTab = form.tabMulti;
            // The grid starts with Const.MULTI_MAX_SEND_ITEM rows, so rows are set without being
            // added.
            Assert.Equal(Const.MULTI_MAX_SEND_ITEM, form.dgvMulti.Rows.Count);
            SetRow(form, 0, true, false, "A");
            SetRow(form, 1, false, false, "skipped");
            SetRow(form, 2, true, true, "42 43");
            form.chkMultiNewLine.Checked = true;
            form.btnMultiSend.PerformClick();
            // Row 1 is skipped because it is not selected, and row 2's hex 42 43 goes out as BC.
            // Each row gets CR LF, which makes 7 bytes.
            Assert.Equal("A\r\nBC\r\n", Encoding.ASCII.GetString(TestBoard.PeerRead(7)));
            Assert.True(TestBoard.WaitFor(() => form.btnMultiSend.Text == "Send"));

            string list = Path.Combine(TestBoard.Dir, "list.xml");
            Assert.True(form.SaveMultiList(list));
            SetRow(form, 0, false, true, "changed");
            // Loading undoes the change to row 0 and restores the new-line option, and the file
            // becomes the multi-send path.
            Assert.True(form.LoadMultiList(list));
            Assert.Equal(true, form.dgvMulti.Rows[0].Cells[0].Value);
            Assert.Equal("A", form.dgvMulti.Rows[0].Cells[2].Value);
            Assert.Equal(true, form.dgvMulti.Rows[2].Cells[1].Value);
            Assert.True(form.chkMultiNewLine.Checked);
            Assert.Equal(list, Global.usersets.mulcfg.MultiSendPath);
        }

        [Fact]
        public void ASelectedRowThatIsNotHexEndsTheMultiSendAndTheWindowReturnsToIdle()
        {
            FormMain form = OpenOn(TestBoard.RawPort);
            SerialPort peer = TestBoard.Peer;
            form.tabSend.SelectedTab = form.tabMulti;
            // ZZ is not valid hex, so the send must end and give back the buttons; a later send
            // with a valid row must still work.
            SetRow(form, 0, true, true, "ZZ");
            form.btnMultiSend.PerformClick();
            Assert.True(TestBoard.WaitFor(() => form.btnMultiSend.Text == "Send" && form.btnSend.Enabled));
            SetRow(form, 0, true, false, "ok");
            form.btnMultiSend.PerformClick();
            Assert.Equal("ok", Encoding.ASCII.GetString(TestBoard.PeerRead(2)));
        }

        [Fact]
        public void TextShownJustBeforeCloseEndsTheLogFile()
        {
            FormMain form = OpenOn(TestBoard.RawPort);
            SerialPort peer = TestBoard.Peer;
            TestBoard.PeerWrite("last\r\n");
            Assert.True(TestBoard.WaitFor(() => form.rtbRev.Text.Contains("last")));
            // The log name is read while the port is still open, since it is the current stream's
            // name.
            string strLog = Path.Combine(Application.StartupPath, "Stream", Global.logStream.strLogStreamName + ".log");
            // Closing the port must still write out the text shown just before, so the log ends
            // with it.
            form.btnOpen.PerformClick();
            Assert.EndsWith("last\r\n", File.ReadAllText(strLog));
        }

        [Fact]
        public void ReceivedBytesAndShownTextGoToTheStreamFiles()
        {
            // Start is set a second early so that a file written in the same second still counts
            // by its write time.
            DateTime start = DateTime.Now.AddSeconds(-1);
            FormMain form = OpenOn(TestBoard.RawPort);
            SerialPort peer = TestBoard.Peer;
            TestBoard.PeerWrite("saved\r\n");
            DirectoryInfo folder = new DirectoryInfo(Path.Combine(Application.StartupPath, "Stream"));
            // Matches stream files named after the port, written since start and ending with the
            // sent text. Both the raw .Bin and the shown-text .log must get it within ten seconds.
            Func<string, bool> saved = ext => folder.GetFiles("raw-tool_*" + ext)
                .Any(f => f.LastWriteTime >= start && File.ReadAllText(f.FullName).EndsWith("saved\r\n"));
            Assert.True(TestBoard.WaitFor(() => saved(".Bin") && saved(".log"), 10000));

            string strBin = Path.Combine(folder.FullName, Global.dataStream.strDataStreamName + ".Bin");
            // While the data stream is paused, bytes that arrive stay out of the .Bin file; after
            // ContinueSend they are written at its end.
            Global.dataStream.PauseSend();
            Thread.Sleep(600);
            TestBoard.PeerWrite("held\r\n");
            Thread.Sleep(1500);
            Assert.DoesNotContain("held", File.ReadAllText(strBin));
            Global.dataStream.ContinueSend();
            Assert.True(TestBoard.WaitFor(() => File.ReadAllText(strBin).EndsWith("held\r\n")));
        }
    }
}
