using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using GoodixBle;
using GUart;
using Xunit;

namespace GUart.Tests
{
    /// <summary>
    /// The DFU calls as a caller of Global.serialproc makes them, against the board stand-in,
    /// with the DFU receive path on (no GData, no GLog).
    /// </summary>
    public class DfuTests
    {
        /// <summary>
        /// The same SeriaDataPro is used by every test, so one test closing it or switching ports
        /// affects the next; the constructor undoes that.
        /// </summary>
        private readonly SeriaDataPro dfu = Global.serialproc;
        /// <summary>
        /// Reused across the calls of a test; each assertion reads what the call just before it
        /// left.
        /// </summary>
        private FunRetInfo ri = new FunRetInfo();

        public DfuTests()
        {
            TestBoard.OpenPort(TestBoard.DevicePort, false);
        }

        [Fact]
        public void EntersDfuReadsTheVersionAndResets()
        {
            Assert.True(dfu.EnterDfu(true, ref ri), ri.strErrInfo);
            VersionInfo ver = null;
            Assert.True(dfu.GetInfo(ref ver, ref ri), ri.strErrInfo);
            // The decoded info includes its trailing NUL byte.
            Assert.Equal("GR551x stand-in\0", Encoding.ASCII.GetString(ver.arrInfo));
            Assert.True(dfu.Reset(null, ref ri), ri.strErrInfo);
        }

        /// <summary>
        /// On a second SeriaDataPro, since neither cancel can be undone.
        /// </summary>
        [Fact]
        public void CancellingTheHandshakeKeepsTheReceivingWhichItsOwnCancelStops()
        {
            // The shared port is closed before the second instance opens the port named in
            // Global.usersets.seriacfg.
            TestBoard.ClosePort();
            SeriaDataPro other = new SeriaDataPro();
            other.SetSeriaPara(Global.usersets.seriacfg);
            Assert.True(other.OpenSeriaPort());
            try
            {
                VersionInfo ver = null;
                Assert.True(other.EnterDfu(false, ref ri), ri.strErrInfo);
                // After CancelSend, GetInfo still succeeds; only CancelDataPro makes the next
                // GetInfo fail.
                other.CancelSend();
                Assert.True(other.GetInfo(ref ver, ref ri), ri.strErrInfo);
                other.CancelDataPro();
                Assert.False(other.GetInfo(ref ver, ref ri));
            }
            finally
            {
                // Closed in finally so a failed assertion does not leave the port held.
                other.CloseSeriaPort();
            }
        }

        [Fact]
        public void WritesRamAndReadsItBack()
        {
            Assert.True(dfu.WriteRam("20001000", "11 22 33 44", "4", ref ri), ri.strErrInfo);
            byte[] data = null;
            Assert.True(dfu.ReadRam("20001000", "4", ref data, ref ri));
            Assert.Equal(new byte[] { 0x11, 0x22, 0x33, 0x44 }, data);
            Assert.Contains("start addr:     20001000", ri.strErrInfo);
            // Bytes 2 to 5 of the buffer (3, 4, 5, 6) are read back at 0x20002002, so they land at
            // the base address plus the offset 2.
            Assert.True(dfu.ProgramRam(new byte[] { 1, 2, 3, 4, 5, 6 }, 0x20002000, 2, 4));
            Assert.True(dfu.ReadRam("20002002", "4", ref data));
            Assert.Equal(new byte[] { 3, 4, 5, 6 }, data);
        }

        /// <summary>
        /// Newest file in DumpFile under the startup folder that matches the pattern; Last throws
        /// if none matches.
        /// </summary>
        private static byte[] NewestDump(string pattern)
        {
            FileInfo file = new DirectoryInfo(Path.Combine(Application.StartupPath, "DumpFile")).GetFiles(pattern).OrderBy(f => f.LastWriteTime).Last();
            return File.ReadAllBytes(file.FullName);
        }

        [Fact]
        public void ErasesUpdatesCopiesDumpsAndSavesFlash()
        {
            // After the page erase the area reads 0xFF. UpdateFlash puts AA BB CC at offset 0x10
            // and FlashCopy copies those 3 bytes to offset 0x400, giving the expected image.
            Assert.True(dfu.EraseFlash("01000000", Const.FLASH_ERASE_TYPE_IN_PAGE, ref ri), ri.strErrInfo);
            Assert.True(dfu.UpdateFlash("01000010", "3", "AA BB CC", Const.IN_FLASH_DATA, ref ri));
            Assert.Equal("UpdateFlash succ \r\n", ri.strErrInfo);
            Assert.True(dfu.FlashCopy("01000400", "01000010", "3", ref ri), ri.strErrInfo);
            byte[] expected = Enumerable.Repeat((byte)0xFF, 2048).ToArray();
            expected[0x10] = expected[0x400] = 0xAA;
            expected[0x11] = expected[0x401] = 0xBB;
            expected[0x12] = expected[0x402] = 0xCC;
            byte[] dump = new byte[2048];
            // The length "2" gives 2048 bytes, the "_2K" in the saved file name.
            Assert.True(dfu.DumpFlash("01000000", "2", Const.FLASH_INSIDE, ref dump, ref ri), ri.strErrInfo);
            Assert.Equal(expected, dump);

            Assert.True(dfu.DumpFlash("01000000", "2", Const.FLASH_INSIDE, ref ri));
            Assert.Equal(expected, NewestDump("Flash_*_01000000_2K.bin"));
            // SaveBin takes its length in bytes: 1030 bytes, matching the file name and
            // Take(1030).
            Assert.True(dfu.SaveBin("01000000", "1030", Const.FLASH_INSIDE, ref ri));
            Assert.Equal(expected.Take(1030), NewestDump("SaveBin_*_01000000_1030.bin"));
            // 0x01000010 is not on a 4K boundary, so the dump is refused.
            Assert.False(dfu.DumpFlash("01000010", "1", Const.FLASH_INSIDE, ref ri));
            Assert.Equal("Addr is not 4k align ! \r\n", ri.strErrInfo);
        }

        [Fact]
        public void DownloadsAnImageThatBootsAndDataToTheExternalFlash()
        {
            // Fill is i*7 truncated to a byte; the first 8 bytes are then overwritten with the
            // load address 0x01010000 and the length 2500, which GetBootInfo reports back below.
            byte[] fw = new byte[2500];
            for (int i = 0; i < fw.Length; i++)
                fw[i] = (byte)(i * 7);
            BitConverter.GetBytes(0x01010000u).CopyTo(fw, 0);
            BitConverter.GetBytes((uint)fw.Length).CopyTo(fw, 4);
            Assert.True(dfu.EraseFlash("01010000", Const.FLASH_ERASE_TYPE_IN_ALL));
            Assert.True(dfu.ProgramStart(fw));
            uint frameNum = 0;
            int firstLen = 0, lastLen = 0;
            dfu.GetFrameInfo(fw.Length, ref frameNum, ref firstLen, ref lastLen);
            // 2500 bytes split as 1024 + 1024 + 452, so 3 frames.
            Assert.Equal(new[] { 3, 1024, 452 }, new[] { (int)frameNum, firstLen, lastLen });
            for (uint k = 0; k < frameNum; k++)
                Assert.True(dfu.ProgramFlash(fw, 0x01010000, k * 1024, k == frameNum - 1 ? lastLen : firstLen));
            Assert.True(dfu.ProgramEndPro(fw, Const.PROGRAM_END_RUN));
            Assert.True(dfu.GetBootInfo(ref ri), ri.strErrInfo);
            Assert.StartsWith("Load addr:      01010000\r\nApp size(D):    2500", ri.strErrInfo);
            // 0x01011000 is rejected and 0x01012000 accepted, the accepted one being stored in
            // Global.dfu.CopyAddr.
            Assert.False(dfu.check_copy_addr(0x01011000));
            Assert.True(dfu.check_copy_addr(0x01012000));
            Assert.Equal(0x01012000u, Global.dfu.CopyAddr);

            byte[] data = { 9, 8, 7, 6, 5 };
            Assert.True(dfu.ProgramDataStart(data, true, 0x2000));
            Assert.True(dfu.ProgramDataPro(data, 0, data.Length, true, 0x2000));
            Assert.True(dfu.ProgramEndPro(data, Const.PROGRAM_END_ONLY));
            byte[] dump = new byte[1024];
            // Data programmed at external offset 0x2000 is read back from FLASH_OUTSIDE at the
            // same offset.
            Assert.True(dfu.DumpFlash("2000", "1", Const.FLASH_OUTSIDE, ref dump, ref ri));
            Assert.Equal(data, dump.Take(5));
            data[0]++;
            // With one byte changed after programming, the end step no longer succeeds.
            Assert.False(dfu.ProgramEndPro(data, Const.PROGRAM_END_ONLY));
        }

        [Fact]
        public void SetsReadsAndErasesTheSystemConfigAndBootInfo()
        {
            byte[] info = Enumerable.Range(1, BleDfu.IMG_INFO_LEN).Select(i => (byte)i).ToArray();
            Assert.True(dfu.erase_image_info_table());
            Assert.True(dfu.SetSystemConfig(40, info, 40));
            // Writes 01 02 at offset 0; byte 2 still reads 0xFF from the erase before it.
            Assert.True(dfu.SetSystemConfig("0", "01 02", "2", ref ri));
            SysConfig cfg = null;
            Assert.True(dfu.GetSystemConfig(ref cfg, ref ri), ri.strErrInfo);
            Assert.Equal(400, cfg.arrData.Length);
            Assert.Equal(new byte[] { 1, 2, 0xFF }, cfg.arrData.Take(3));
            Assert.Equal(info, cfg.arrData.Skip(40).Take(40));

            // Deleting image info "1" clears bytes 40 to 79 to 0xFF and leaves the 01 02 at the
            // start.
            Assert.True(dfu.DeleteImageInfo("1", ref ri));
            // The overload with an address hands back the same object it stores in
            // Global.dfu.sysConfig.
            Assert.True(dfu.GetSystemConfig("01000000", ref cfg));
            Assert.Equal(0x01000000, cfg.addr);
            Assert.Same(cfg, Global.dfu.sysConfig);
            Assert.All(cfg.arrData.Skip(40).Take(40), b => Assert.Equal(0xFF, b));
            Assert.Equal(new byte[] { 1, 2 }, cfg.arrData.Take(2));

            Assert.True(dfu.EraseBootInfo(ref ri));
            Assert.Equal("EraseBootInfo succ ! \r\n", ri.strErrInfo);
            Assert.True(dfu.GetBootInfo(ref ri));
            // With the boot info erased, the load address reads FFFFFFFF.
            Assert.StartsWith("Load addr:      FFFFFFFF", ri.strErrInfo);
        }

        [Fact]
        public void NvdsWritesReadsAndDeletes()
        {
            Assert.True(dfu.NvdsSet("01070000", "8192", ref ri), ri.strErrInfo);
            Assert.True(dfu.NvdsWrite("C001", "3", "0A 0B 0C", ref ri), ri.strErrInfo);
            byte[] data = new byte[3];
            Assert.True(dfu.NvdsRead("C001", ref data, ref ri), ri.strErrInfo);
            Assert.Equal(new byte[] { 0x0A, 0x0B, 0x0C }, data);
            Assert.True(dfu.NvdsDelete("C001", ref ri));
            // Once the tag is deleted, reading it fails with "NvdsRead fail".
            Assert.False(dfu.NvdsRead("C001", ref data, ref ri));
            Assert.Equal("NvdsRead fail \r\n", ri.strErrInfo);
        }

        [Fact]
        public void EfuseWritesAreReadBackAndTheEncryptionCheckReadsThem()
        {
            byte enc = 0;
            Assert.True(dfu.CheckChipEnc(ref enc));
            Assert.Equal(Const.BIN_UNENCRYPTED, enc);
            Assert.True(dfu.WriteEfuse("0010", "0F 00", "2", ref ri));
            Assert.True(dfu.WriteEfuse(0x10, new byte[] { 0xF0, 0x01 }, 2, ref ri));
            Assert.Equal("WriteEfuse succ ! \r\n", ri.strErrInfo);
            byte[] fuse = new byte[4];
            Assert.True(dfu.read_efuse("0010", "4", ref fuse, ref ri), ri.strErrInfo);
            // Byte 1 at offset 0x10 reads 0x01 after the second write.
            Assert.Equal(0x01, fuse[1]);
            // Offset 0x11 is not a multiple of 4, so the read is refused.
            Assert.False(dfu.read_efuse("0011", "4", ref fuse, ref ri));
            Assert.Equal("Offset is not 4 bytes allign ! \r\n", ri.strErrInfo);

            // The byte at 338 set to 1 shows as {0, 0, 1, 0} in read_efuse_test, makes
            // CheckChipEnc report encrypted, and is at index 338 of the 512-byte full read.
            Assert.True(dfu.WriteEfuse(338, new byte[] { 0x01 }, 1));
            Assert.True(dfu.read_efuse_test(ref fuse));
            Assert.Equal(new byte[] { 0, 0, 1, 0 }, fuse);
            Assert.True(dfu.CheckChipEnc(ref enc));
            Assert.Equal(Const.BIN_ENCRYPTED, enc);
            Assert.True(dfu.CheckChipEnc());
            byte[] all = new byte[512];
            Assert.True(dfu.read_all_efuse(ref all, ref ri));
            Assert.Equal(0x01, all[338]);
        }

        [Fact]
        public void ConfiguresTheExternalFlashAndReadsFlashIds()
        {
            // Changes the shared setting that ExFlashConfig(ref ri) reads; the frame it sends, in
            // Frame's layout, is header 44 47, type 0x002A, length 3, then payload 01 01 00.
            Global.usersets.dfucfg.FlashType = Const.FLASH_TYPE_SPI;
            Assert.True(dfu.ExFlashConfig(ref ri), ri.strErrInfo);
            Assert.Contains("Rev  :  44 47 2A 00 03 00 01 01 00 ", ri.strRet);
            // A new UserSetDfu carries the defaults FLASH_TYPE_QSPI and QSPI_ID0.
            Assert.True(dfu.ExFlashConfig(new UserSetDfu()));
            Assert.True(dfu.ExFlashConfig());
            uint id = 0, len = 0;
            Assert.True(dfu.GetFlashID(Const.FLASH_OUTSIDE, ref id, ref len, ref ri), ri.strErrInfo);
            Assert.Equal(0x800000u, len);
            byte[] raw = new byte[8];
            // The raw 8-byte answer holds the size in bytes 4 to 7, here 0x100000.
            Assert.True(dfu.GetFlashID(Const.FLASH_INSIDE, ref raw));
            Assert.Equal(0x100000u, BitConverter.ToUInt32(raw, 4));
        }

        [Fact]
        public void ReadsAndWritesRegistersAndResetsTheChip()
        {
            uint val = 0;
            Assert.True(dfu.WriteReg(0xA000A00C, 0xFFFFFFF5, true, ref ri), ri.strErrInfo);
            Assert.True(dfu.FlashClkSet(1));
            Assert.True(dfu.ReadReg(0xA000A00C, ref val, ref ri));
            // The value read back is 0xFFFFFFF2, not the 0xFFFFFFF5 written, after FlashClkSet(1)
            // ran in between.
            Assert.Equal(0xFFFFFFF2u, val);
            Assert.True(dfu.IsC4());
            byte chip = 0xFF;
            Assert.True(dfu.ChipTypeGet(ref chip));
            Assert.Equal(0, chip);
            Assert.True(dfu.reset_chip());
            Assert.True(dfu.ReadReg(0xA000C558, ref val));
            // After reset_chip this register reads 0x03000000.
            Assert.Equal(0x03000000u, val);
        }

        [Fact]
        public void RecoversJumpsAndWritesReadsAndDeletesOtp()
        {
            Assert.True(dfu.DevRecovery(ref ri), ri.strErrInfo);
            Assert.True(dfu.Jump(ref ri, 0x01010000), ri.strErrInfo);
            Assert.True(dfu.OtpWrite("100", "2", "5A A5", ref ri), ri.strErrInfo);
            byte[] otp = new byte[2];
            Assert.True(dfu.OtpRead("100", ref otp, ref ri));
            Assert.Equal(new byte[] { 0x5A, 0xA5 }, otp);
            Assert.True(dfu.OtpDel("100", "2", ref ri));
            Assert.True(dfu.OtpRead("100", ref otp, ref ri));
            // Deleted OTP bytes read back as 0xFF.
            Assert.Equal(new byte[] { 0xFF, 0xFF }, otp);
        }

        [Fact]
        public void RunsTheProductionTests()
        {
            Assert.True(dfu.RssiTest());
            Assert.True(dfu.RssiTest(ref ri), ri.strErrInfo);
            Assert.True(dfu.RssiTest(new RssiInfo { channel = 19, sampleNum = 100 }, ref ri));
            // Channel 19 and 100 samples appear in the sent frame as 13 and 64 00, the sample
            // count in two little-endian bytes.
            Assert.Contains("03 01 13 64 00 ", ri.strRet);
            Assert.True(dfu.XoTest(true, false, Const.IO_TYPE_AON, 3, ref ri), ri.strErrInfo);
            Assert.True(dfu.ResetDut(Const.DUT_RESET, ref ri), ri.strErrInfo);
            Assert.True(dfu.ResetDut(Const.DUT_PWR_UP));
            Assert.True(dfu.SramTest(ref ri), ri.strErrInfo);
        }

        /// <summary>
        /// Builds a frame as the tool sends it: 0x44 0x47, the 16-bit type and payload length low
        /// byte first, the payload, then the 16-bit sum of type, length and payload bytes (not the
        /// header). With no payload it is 8 bytes; with one byte, 9.
        /// </summary>
        private static byte[] Frame(int type, params byte[] payload)
        {
            List<byte> body = new List<byte> { (byte)type, (byte)(type >> 8), (byte)payload.Length, (byte)(payload.Length >> 8) };
            body.AddRange(payload);
            int sum = body.Sum(b => b);
            return new byte[] { 0x44, 0x47 }.Concat(body).Concat(new[] { (byte)sum, (byte)(sum >> 8) }).ToArray();
        }

        [Fact]
        public void FailsOnAClosedPortABadArgumentAndNoAnswer()
        {
            uint val = 0;
            Assert.True(dfu.Jump(0x01010000));
            // 'G' is not a hex digit, so no frame is built.
            Assert.False(dfu.WriteRam("2000100G", "00", "1", ref ri));
            Assert.Equal("FrameBuild fail !\r\n", ri.strErrInfo);
            // A length of 2 with one data byte also fails to build.
            Assert.False(dfu.WriteRam("20001000", "00", "2", ref ri));
            Assert.Equal("FrameBuild fail !\r\n", ri.strErrInfo);

            TestBoard.OpenPort(TestBoard.RawPort, false);
            System.IO.Ports.SerialPort peer = TestBoard.Peer;
            Assert.False(dfu.ReadReg(0xA000C558, ref val, ref ri));
            Assert.Equal("No ack ! \r\n", ri.strErrInfo);
            // 13 bytes: 8 of framing plus 5 of payload, the read flag and the address 0xA000C558
            // low byte first.
            Assert.Equal(Frame(Const.BLE_DFU_REG_RW, Const.REG_READ, 0x58, 0xC5, 0x00, 0xA0), TestBoard.PeerRead(13));
            // Unlike ReadReg's "No ack", an unanswered Jump reports "No response".
            Assert.False(dfu.Jump(ref ri, 0x01010000));
            Assert.Equal("No response ! \r\n", ri.strErrInfo);
            Assert.False(dfu.EraseFlash("01000000", Const.FLASH_ERASE_TYPE_IN_PAGE));
            // A reset that was answered before does not keep a later one from timing out. The
            // unanswered frames are dropped first, so the answer follows the reset's own frame.
            peer.DiscardInBuffer();
            Task<bool> reset = Task.Run(() => dfu.ResetDut(Const.DUT_RESET, ref ri));
            // Consumes the 9-byte reset frame before answering it.
            TestBoard.PeerRead(9);
            byte[] done = Frame(Const.PLT_RESET_DUT, 0x03);
            peer.Write(done, 0, done.Length);
            Assert.True(reset.Result, ri.strErrInfo);
            Task<bool> silent = Task.Run(() => dfu.ResetDut(Const.DUT_RESET));
            // Wait(6000) bounds the unanswered reset so a hang fails the test instead of blocking
            // it.
            Assert.True(silent.Wait(6000));
            Assert.False(silent.Result);

            dfu.CloseSeriaPort();
            Assert.False(dfu.ReadReg(0xA000C558, ref val, ref ri));
            Assert.Equal("Port is closed ! \r\n", ri.strErrInfo);
        }

        [Fact]
        public void IgnoresAnswersWithABadChecksumOrStatus02()
        {
            TestBoard.OpenPort(TestBoard.RawPort, false);
            System.IO.Ports.SerialPort peer = TestBoard.Peer;
            VersionInfo ver = null;
            Task<bool> getInfo = Task.Run(() => dfu.GetInfo(ref ver, ref ri));
            Assert.Equal(Frame(Const.BLE_DFU_GET_INFO), TestBoard.PeerRead(8));
            // Status byte 6 is set to 0x02 and the checksum low byte raised by the same 2, so the
            // checksum still matches and only the status refuses it.
            byte[] refused = Frame(Const.BLE_DFU_GET_INFO, new byte[17]);
            refused[6] = 0x02;
            refused[refused.Length - 2] += 0x02;
            byte[] corrupt = Frame(Const.BLE_DFU_GET_INFO, Enumerable.Repeat((byte)1, 17).ToArray());
            // A payload byte is changed without updating the checksum.
            corrupt[8]++;
            byte[] good = Frame(Const.BLE_DFU_GET_INFO, Enumerable.Range(1, 17).Select(i => (byte)i).ToArray());
            foreach (byte[] answer in new[] { refused, corrupt, good })
                peer.Write(answer, 0, answer.Length);
            Assert.True(getInfo.Result, ri.strErrInfo);
            // The good payload is 1 to 17; ver.arrInfo holds 2 to 17, so the first payload byte
            // (the status) is not part of the info.
            Assert.Equal(Enumerable.Range(2, 16).Select(i => (byte)i), ver.arrInfo);
        }
    }
}
