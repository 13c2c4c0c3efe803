/*
 * Checks reading a missing or empty settings file, and sending a hex string with CR LF appended
 * over the raw pair.
 */
using System.IO;
using GoodixBle;
using GUart;
using Xunit;

namespace GUart.Tests
{
    public class SerialTests
    {
        [Fact]
        public void MissingOrEmptySettingsFileGivesNull()
        {
            UserSetPro.FileName = Path.Combine(TestBoard.Dir, "missing.xml");
            File.Delete(UserSetPro.FileName);
            Assert.Null(UserSetPro.GetSettings());
            // The first read leaves an empty file behind, and that also reads as null.
            Assert.Equal(0, new FileInfo(UserSetPro.FileName).Length);
            Assert.Null(UserSetPro.GetSettings());
        }

        [Fact]
        public void SendUartStrDataSendsHexWithCrLf()
        {
            TestBoard.OpenPort(TestBoard.RawPort, true);
            System.IO.Ports.SerialPort peer = TestBoard.Peer;
            // Getting Peer above opens and empties the far end, so the five bytes read back are
            // this send alone.
            Global.serialproc.SendUartStrData("01 02 0A", true, true);
            Assert.Equal(new byte[] { 1, 2, 0x0A, 0x0D, 0x0A }, TestBoard.PeerRead(5));
        }
    }
}
