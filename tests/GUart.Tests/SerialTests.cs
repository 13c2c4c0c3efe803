using System.IO;
using System.Linq;
using System.Text;
using GoodixBle;
using GUart;
using Xunit;

namespace GUart.Tests
{
    public class SerialTests
    {
        [Fact]
        public void SettingsRoundTripThroughTheSettingsFile()
        {
            UserSetPro.FileName = Path.Combine(TestBoard.Dir, "roundtrip.xml");
            UserSet sets = new UserSet();
            sets.seriacfg.strParaValid = "true";
            sets.seriacfg.stUartPara.strParity = "Mark";
            sets.seriacfg.stUartPara.bRtsEnable = false;
            sets.seriacfg.TimerFrameInterval = 7;
            sets.dfucfg.ChipType = 2;
            sets.glogcfg.GLogTypeSelList.Add("false");
            sets.mulcfg.MultiSendDataList.Add("AT");
            Assert.True(UserSetPro.SaveSettings(sets));

            UserSet loaded = UserSetPro.GetSettings();
            Assert.Equal("true", loaded.seriacfg.strParaValid);
            Assert.Equal("Mark", loaded.seriacfg.stUartPara.strParity);
            Assert.False(loaded.seriacfg.stUartPara.bRtsEnable);
            Assert.Equal(7, loaded.seriacfg.TimerFrameInterval);
            Assert.Equal(2, loaded.dfucfg.ChipType);
            Assert.Equal(new[] { "false" }, loaded.glogcfg.GLogTypeSelList);
            Assert.Equal(new[] { "AT" }, loaded.mulcfg.MultiSendDataList);
        }

        [Fact]
        public void MissingOrEmptySettingsFileGivesNull()
        {
            UserSetPro.FileName = Path.Combine(TestBoard.Dir, "missing.xml");
            File.Delete(UserSetPro.FileName);
            Assert.Null(UserSetPro.GetSettings());
            Assert.Equal(0, new FileInfo(UserSetPro.FileName).Length);
            Assert.Null(UserSetPro.GetSettings());
        }

        [Fact]
        public void BytesFromThePeerReachTheDataQueue()
        {
            TestBoard.OpenPort(TestBoard.RawPort, true);
            TestBoard.Peer.Write("abc");
            string received = "";
            Assert.True(TestBoard.WaitFor(() =>
            {
                var list = Global.GdataPro.UpodataLogInfo(false, null);
                if (list != null)
                    received += string.Concat(list.Select(info => info.info));
                return received == "abc";
            }), received);
        }

        [Fact]
        public void SendUartStrDataSendsTextAndHexWithCrLf()
        {
            TestBoard.OpenPort(TestBoard.RawPort, true);
            System.IO.Ports.SerialPort peer = TestBoard.Peer;
            Global.serialproc.SendUartStrData("hi", false, true);
            Assert.Equal(Encoding.ASCII.GetBytes("hi\r\n"), TestBoard.PeerRead(4));
            Global.serialproc.SendUartStrData("01 02 0A", true, true);
            Assert.Equal(new byte[] { 1, 2, 0x0A, 0x0D, 0x0A }, TestBoard.PeerRead(5));
        }
    }
}
