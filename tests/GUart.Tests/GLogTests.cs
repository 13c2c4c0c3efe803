/*
 * Checks the window's GLog decoding end to end. Each test writes bytes to the far end of the raw
 * serial pair, and the window's GLog processor splits them into frames, names them from a small
 * XML config and queues display entries. The tests collect those entries by polling. Frame builds
 * checksummed frames, and Receive writes them and gathers entries until enough arrive. The
 * constructor must load the config and open the port before any bytes are sent. The last tests
 * feed the same bytes through a saved file.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using GUart;
using Xunit;

namespace GUart.Tests
{
    public class GLogTests : IDisposable
    {
        /// <summary>
        /// There are two log types, Net as 5 and Key as 6. Only Net has info names and field
        /// layouts, so a Key frame falls back to its info number. Field lengths are in bytes.
        /// </summary>
        private const string Config = @"<UartLogSet><auto>
  <logtype><item key=""Net"" value=""5"" /><item key=""Key"" value=""6"" /></logtype>
  <logInfo name=""Net""><item key=""Up"" value=""1"" /><item key=""Role"" value=""3"" /></logInfo>
  <para logtype=""Net"" loginfo=""Up"">
    <field len=""1"" description=""a="" /><field len=""2"" description="" b="" /><field len=""4"" description="" c="" />
  </para>
  <para logtype=""Net"" loginfo=""Role"">
    <field len=""1"" description=""a="" /><field len=""1"" description="" role=""><item key=""central"" value=""0"" /></field>
    <field len=""3"" description="" x="" /><field len=""1"" description="" t="" />
  </para>
</auto></UartLogSet>";

        /// <summary>
        /// The bytes are C7 D9 14 01 07, then a=03, b=34 12 and c=78 56 34 12, then the checksum.
        /// Fields are read low byte first, so b is 0x1234 = 4660 and c is 0x12345678 = 305419896.
        /// </summary>
        private static readonly byte[] NetUp = Frame(0xD9, 5, 1, 3, 0x34, 0x12, 0x78, 0x56, 0x34, 0x12);
        /// <summary>
        /// The raw data shown stops before the checksum byte.
        /// </summary>
        private const string NetUpText = "[Net][Up][a=3( 0x03) b=4660( 0x1234) c=305419896( 0x12345678)][raw data: C7D914010703341278563412]\n";
        /// <summary>
        /// The bytes are C7 D8 18 02 and a checksum, where type 6 shifted left by two gives 0x18.
        /// </summary>
        private static readonly byte[] KeyPress = Frame(0xD8, 6, 2);
        private const string KeyPressText = "[Key][Info :0x0002][raw data: C7D81802]\n";
        /// <summary>
        /// A role that has no name and a field of 3 bytes: both show nothing, the fields after them
        /// still decode.
        /// </summary>
        private static readonly byte[] NetRole = Frame(0xD9, 5, 3, 3, 9, 0xAA, 0xBB, 0xCC, 7);
        private const string NetRoleText = "[Net][Role][a=3( 0x03) t=7( 0x07)][raw data: C7D91403060309AABBCC07]\n";

        private readonly FormMain form;

        /// <summary>
        /// The window in GLog mode with the test's config, Net shown in red, on the raw pair; its
        /// display timer is stopped so that the tests read the queue.
        /// </summary>
        public GLogTests()
        {
            form = WindowTests.NewWindow("glog.xml");
            form.tmrDisplay.Stop();
            string path = Path.Combine(TestBoard.Dir, "log.xml");
            File.WriteAllText(path, Config);
            Global.usersets.glogcfg.GLogTypeValList = new List<string> { "5" };
            Global.usersets.glogcfg.GLogTypeColList = new List<string> { "#FF0000" };
            // The config must be loaded before FillGLogTypes lists its types and before frames
            // arrive, since names and field layouts come from it.
            Assert.True(form.LoadGLogConfig(path));
            form.FillGLogTypes();
            form.chkGLog.Checked = true;
            form.cmbPort.Text = TestBoard.RawPort;
            form.btnOpen.PerformClick();
            // Bytes left over from opening are dropped, and the first poll empties the processor's
            // queue, so each test sees only its own entries.
            TestBoard.Peer.DiscardInBuffer();
            Global.GlogPro.UpdateLogInfo(false, null);
        }

        public void Dispose()
        {
            form.Close();
        }

        /// <summary>
        /// A C7 D8 frame is type/info and checksum; a C7 D9 frame adds a length and data.
        /// </summary>
        private static byte[] Frame(byte header, int type, int info, params byte[] data)
        {
            // The third byte holds the type in its upper six bits and bits 8 and 9 of info in its
            // lower two; the fourth byte is info's low byte. For example, type 5 with info 1 gives
            // 0x14, 0x01.
            List<byte> frame = new List<byte> { 0xC7, header, (byte)((type << 2) | (info >> 8)), (byte)info };
            if (header == 0xD9)
                frame.Add((byte)data.Length);
            frame.AddRange(data);
            // The checksum is the negated byte sum, so all bytes of a good frame add up to 0
            // modulo 256.
            frame.Add((byte)-frame.Sum(b => b));
            return frame.ToArray();
        }

        private static List<cDisplayInfo> Receive(int count, params byte[][] parts)
        {
            // All parts go out in one write, so the processor itself must split text from frames.
            byte[] data = parts.SelectMany(p => p).ToArray();
            TestBoard.Peer.Write(data, 0, data.Length);
            List<cDisplayInfo> entries = new List<cDisplayInfo>();
            TestBoard.WaitFor(() =>
            {
                // UpdateLogInfo may return null, so the poll only adds what it gets. If count is
                // not reached within WaitFor's five seconds, the shorter list comes back and the
                // asserts fail.
                entries.AddRange(Global.GlogPro.UpdateLogInfo(false, null) ?? new List<cDisplayInfo>());
                return entries.Count >= count;
            });
            return entries;
        }

        private static byte[] Text(string strText)
        {
            return System.Text.Encoding.ASCII.GetBytes(strText);
        }

        [Fact]
        public void FramesAreNamedAndDecodedInTheirColourWithUserTextBetween()
        {
            // Text before, between and after frames comes out as separate entries in arrival
            // order.
            List<cDisplayInfo> entries = Receive(4, Text("hi"), NetUp, KeyPress, Text("there!"));
            Assert.Equal(new[] { "hi", NetUpText, KeyPressText, "there!" }, entries.Select(e => e.info));
            Assert.Equal(Color.Red.ToArgb(), entries[1].color.ToArgb());
            Assert.All(entries, e => Assert.True(e.bDis));

            // With user hex on, plain text is shown as hex pairs, each followed by a space, while
            // frames still decode.
            form.chkGLogUserHex.Checked = true;
            Assert.Equal("68 69 21 21 21 ", Receive(1, Text("hi!!!"))[0].info);
            Assert.Equal(NetRoleText, Receive(1, NetRole)[0].info);
        }

        [Fact]
        public void AHiddenTypeIsQueuedButNotShown()
        {
            // Unchecking Net writes "false" at index 5 of the selection list, which is Net's type
            // value.
            form.lvGLogTypes.Items.Cast<ListViewItem>().First(item => item.Text == "Net").Checked = false;
            Assert.Equal("false", Global.usersets.glogcfg.GLogTypeSelList[5]);
            cDisplayInfo entry = Receive(1, NetUp).Single();
            Assert.Equal(NetUpText, entry.info);
            // The hidden frame is still decoded in full; only its display flag is off.
            Assert.False(entry.bDis);
        }

        [Fact]
        public void AFrameWithABadChecksumIsSkippedAndTheNextDecodes()
        {
            byte[] bad = (byte[])KeyPress.Clone();
            // Index 4 is KeyPress's checksum byte, so after this change the byte sum is no longer
            // zero.
            bad[4]++;
            List<cDisplayInfo> entries = Receive(2, bad, NetUp);
            // The rejected bytes must not yield a decoded Key entry, and the Net frame right after
            // them must still decode.
            Assert.DoesNotContain(entries, e => e.info.StartsWith("[Key]"));
            Assert.Equal(NetUpText, entries.Last().info);
        }

        [Fact]
        public void ASavedFileIsShownOnceDecodedAsTheLiveStream()
        {
            byte[][] parts = { Text("boot "), NetUp, NetRole, KeyPress, Text("done.") };
            // The same bytes are first received live, then written unchanged as a .Bin file.
            List<string> live = Receive(5, parts).Select(e => e.info).ToList();
            string path = Path.Combine(TestBoard.Dir, "saved.Bin");
            File.WriteAllBytes(path, parts.SelectMany(p => p).ToArray());

            form.OpenLogFile(path);
            Assert.Equal(string.Concat(live), form.rtbRev.Text.Replace("\r", ""));
            // Opening the file writes straight into the receive box, so nothing reaches the live
            // queue.
            Assert.Null(Global.GlogPro.UpdateLogInfo(false, null));
        }

        [Fact]
        public void ASavedFileShowsAShortLastTextAndAFrameAtItsVeryEndAndAMissingFileShowsNothing()
        {
            string path = Path.Combine(TestBoard.Dir, "short.Bin");
            File.WriteAllBytes(path, KeyPress.Concat(Text("ok\r\n")).ToArray());
            // A frame followed by short trailing text keeps both, and a frame that ends exactly at
            // the file's end is kept too.
            Assert.Equal(new[] { KeyPressText, "ok\r\n" }, new GLogFileParse().ParseFile(path).Select(e => e.info));
            File.WriteAllBytes(path, Text("up\r\n").Concat(KeyPress).ToArray());
            Assert.Equal(new[] { "up\r\n", KeyPressText }, new GLogFileParse().ParseFile(path).Select(e => e.info));
            // A missing file yields an empty list rather than an exception.
            Assert.Empty(new GLogFileParse().ParseFile(Path.Combine(TestBoard.Dir, "missing.Bin")));
        }
    }
}
