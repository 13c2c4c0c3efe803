using System;
using System.Collections.Generic;
using GUart;

namespace GoodixBle
{
    /// <summary>
    /// Builds the DFU request frames: 0x44 0x47, 16-bit type, 16-bit payload length, payload and
    /// the 16-bit sum of the bytes from the type through the payload, all little-endian. Addresses
    /// come as hex strings, lengths as decimal strings and data as hex byte strings; a builder
    /// returns null on an argument it cannot read.
    /// </summary>
    public class BleDfu
    {
        /// <summary>
        /// Size of an image info, the first bytes of a firmware image: load address (4 bytes),
        /// image size (4 bytes), then bytes this tool passes on unread. The boot info is one such
        /// record, and the system config a table of them.
        /// </summary>
        public const int IMG_INFO_LEN = Const.BLE_DFU_PROGRAM_START_LEN - 1;

        /// <summary>
        /// Area bits of the config byte of a BLE_DFU_PROGRAM_CONFIG frame, ORed with CONFIG_READ or
        /// CONFIG_WRITE. Addresses in these frames are offsets in the area.
        /// </summary>
        public const byte CONFIG_AREA_SYSTEM = 0x00;
        public const byte CONFIG_AREA_BOOT = 0x10;
        public const int SYS_CONFIG_IMG_NUM = 10;

        public uint CopyAddr { get; set; }
        public SysConfig sysConfig;
        public ChipInfo chipInfo = new ChipInfo();

        /// <summary>
        /// Wraps a payload in the frame envelope; a payload that cannot be built gives null.
        /// </summary>
        private byte[] FrameBuild(int frameType, Func<List<byte>> payloadBuild)
        {
            try
            {
                List<byte> payload = payloadBuild();
                List<byte> frame = new List<byte> { Const.BLE_DFU_D, Const.BLE_DFU_G };
                AddU16(frame, frameType);
                AddU16(frame, payload.Count);
                frame.AddRange(payload);
                frame.AddRange(new byte[2]);
                byte[] arrFrame = frame.ToArray();
                byte[] arrCheckSum = new byte[2];
                Global.serialproc.CalcCheckSum(arrFrame, 2, arrFrame.Length - 4, arrCheckSum);
                arrCheckSum.CopyTo(arrFrame, arrFrame.Length - 2);
                return arrFrame;
            }
            catch (Exception ex)
            {
                DebugCheck.WriteErrLog("FrameBuild", ex);
                return null;
            }
        }

        private static List<byte> Payload(params byte[] arrHead)
        {
            return new List<byte>(arrHead);
        }

        private static void AddU16(List<byte> list, int value)
        {
            list.Add((byte)value);
            list.Add((byte)(value >> 8));
        }

        private static void AddU32(List<byte> list, uint value)
        {
            AddU16(list, (int)(value & 0xFFFF));
            AddU16(list, (int)(value >> 16));
        }

        private static uint HexAddr(string strAddr)
        {
            return Convert.ToUInt32(strAddr, 16);
        }

        /// <summary>
        /// The length in two bytes, then that many bytes of hex data; a data string of another
        /// length is refused.
        /// </summary>
        private static void AddLenData(List<byte> list, string strLen, string strData)
        {
            int len = Convert.ToInt32(strLen);
            byte[] arrData = StringPro.HexStringToByte(strData, " ");
            if (arrData.Length != len)
                throw new ArgumentException("Data length is not " + strLen);
            AddU16(list, len);
            list.AddRange(arrData);
        }

        private static void AddPart(List<byte> list, byte[] arrData, uint offset, int len)
        {
            AddU16(list, len);
            for (int i = 0; i < len; i++)
                list.Add(arrData[offset + i]);
        }

        public byte[] GetInfoFrameBuild()
        {
            return FrameBuild(Const.BLE_DFU_GET_INFO, () => Payload());
        }

        public byte[] ResetFrameBuild()
        {
            return ResetFrameBuild(new byte[0]);
        }

        /// <summary>
        /// Const.BLE_DFU_RESET_DATA, then the boot info to start with, if any.
        /// </summary>
        public byte[] ResetFrameBuild(byte[] arrBootInfo)
        {
            return FrameBuild(Const.BLE_DFU_RESET, () =>
            {
                List<byte> p = Payload();
                AddU16(p, Const.BLE_DFU_RESET_DATA);
                p.AddRange(arrBootInfo);
                return p;
            });
        }

        /// <summary>
        /// Address (4), length (2), data.
        /// </summary>
        public byte[] WriteRamFrameBuild(string strAddr, string strData, string strLen)
        {
            return FrameBuild(Const.BLE_DFU_RAM_WRITE, () =>
            {
                List<byte> p = Payload();
                AddU32(p, HexAddr(strAddr));
                AddLenData(p, strLen, strData);
                return p;
            });
        }

        /// <summary>
        /// Writes len bytes of binArray from offset to addr + offset.
        /// </summary>
        public byte[] ProgramRamFrameBuild(byte[] binArray, uint addr, uint offset, int len)
        {
            return FrameBuild(Const.BLE_DFU_RAM_WRITE, () =>
            {
                List<byte> p = Payload();
                AddU32(p, addr + offset);
                AddPart(p, binArray, offset, len);
                return p;
            });
        }

        /// <summary>
        /// Address (4), length (2); the answer is status, address (4), length (2), data.
        /// </summary>
        public byte[] ReadRamFrameBuild(string strAddr, string strLen)
        {
            return FrameBuild(Const.BLE_DFU_RAM_READ, () =>
            {
                List<byte> p = Payload();
                AddU32(p, HexAddr(strAddr));
                AddU16(p, Convert.ToInt32(strLen));
                return p;
            });
        }

        /// <summary>
        /// Flash type (Const.FLASH_INSIDE or FLASH_OUTSIDE), address (4), length (2); the answer
        /// is status, address (4), length (2), data.
        /// </summary>
        public byte[] DumpFlashFrameBuild(string strAddr, string strLen, byte flashType)
        {
            return FrameBuild(Const.BLE_DFU_FLASH_DUMP, () =>
            {
                List<byte> p = Payload(flashType);
                AddU32(p, HexAddr(strAddr));
                AddU16(p, Convert.ToInt32(strLen));
                return p;
            });
        }

        /// <summary>
        /// Erase type (Const.FLASH_ERASE_TYPE_*), then the hex address of the 4 KiB page; the
        /// *_ALL types erase the whole flash.
        /// </summary>
        public byte[] EraseFlashFrameBuild(string strPage, byte eraseType)
        {
            return FrameBuild(Const.BLE_DFU_FLASH_ERASE, () =>
            {
                List<byte> p = Payload(eraseType);
                AddU32(p, HexAddr(strPage));
                return p;
            });
        }

        /// <summary>
        /// Const.PROGRAM_TYPE_INNER_FW and the image info at the head of the firmware.
        /// </summary>
        public byte[] ProgramStartFrameBuild(byte[] firmware)
        {
            return FrameBuild(Const.BLE_DFU_PROGRAM_START, () =>
            {
                List<byte> p = Payload(Const.PROGRAM_TYPE_INNER_FW);
                for (int i = 0; i < IMG_INFO_LEN; i++)
                    p.Add(firmware[i]);
                return p;
            });
        }

        /// <summary>
        /// Data type (external or inner flash), flash address (4), data size (4).
        /// </summary>
        public byte[] ProgramDataStartBuild(byte[] binArray, bool bExFlash, uint addr)
        {
            return FrameBuild(Const.BLE_DFU_PROGRAM_START, () =>
            {
                List<byte> p = Payload(bExFlash ? Const.PROGRAM_TYPE_EXTERN_DATA : Const.PROGRAM_TYPE_INNER_DATA);
                AddU32(p, addr);
                AddU32(p, (uint)binArray.Length);
                return p;
            });
        }

        /// <summary>
        /// Const.PROGRAM_FLASH_00, address loadAddr + offset (4), length (2), the len bytes of
        /// binArray from offset.
        /// </summary>
        public byte[] ProgramFlashFrameBuild(byte[] binArray, uint loadAddr, uint offset, int len)
        {
            return FrameBuild(Const.BLE_DFU_PROGRAM_FLASH, () =>
            {
                List<byte> p = Payload(Const.PROGRAM_FLASH_00);
                AddU32(p, loadAddr + offset);
                AddPart(p, binArray, offset, len);
                return p;
            });
        }

        /// <summary>
        /// As ProgramFlashFrameBuild, with Const.PROGRAM_FLASH_11 for the external flash.
        /// </summary>
        public byte[] ProgramDataFrameBuild(byte[] binArray, uint offset, int len, bool bExFlash, uint flashAddr)
        {
            return FrameBuild(Const.BLE_DFU_PROGRAM_FLASH, () =>
            {
                List<byte> p = Payload(bExFlash ? Const.PROGRAM_FLASH_11 : Const.PROGRAM_FLASH_00);
                AddU32(p, flashAddr + offset);
                AddPart(p, binArray, offset, len);
                return p;
            });
        }

        /// <summary>
        /// End type (Const.PROGRAM_END_*), then the 32-bit sum of all bytes written.
        /// </summary>
        public byte[] ProgramEndFrameBuild(byte[] firmWareArr, byte end_para)
        {
            return FrameBuild(Const.BLE_DFU_PROGRAM_END, () =>
            {
                uint checksum = 0;
                foreach (byte b in firmWareArr)
                    checksum += b;
                List<byte> p = Payload(end_para);
                AddU32(p, checksum);
                return p;
            });
        }

        /// <summary>
        /// Target (Const.EX_FLASH_DATA to IN_FLASH_BIN), address (4), length (2), data.
        /// </summary>
        public byte[] UpdateFlashFrameBuild(string strAddr, string strLen, string strData, byte flashType)
        {
            return FrameBuild(Const.BLE_DFU_FLASH_UPDATE, () =>
            {
                List<byte> p = Payload(flashType);
                AddU32(p, HexAddr(strAddr));
                AddLenData(p, strLen, strData);
                return p;
            });
        }

        /// <summary>
        /// Config byte, offset in the area (4), length (2), data; the answer is status, config
        /// byte, offset (4), length (2) and, for a read, the data.
        /// </summary>
        private byte[] ConfigFrameBuild(byte config, uint addr, int len, byte[] arrData)
        {
            return FrameBuild(Const.BLE_DFU_PROGRAM_CONFIG, () =>
            {
                List<byte> p = Payload(config);
                AddU32(p, addr);
                if (arrData == null)
                    AddU16(p, len);
                else
                    AddPart(p, arrData, 0, len);
                return p;
            });
        }

        private static byte[] Erased(int len)
        {
            byte[] arr = new byte[len];
            for (int i = 0; i < len; i++)
                arr[i] = 0xFF;
            return arr;
        }

        public byte[] BootInfoReadFrameBuild()
        {
            return ConfigFrameBuild(CONFIG_AREA_BOOT | Const.CONFIG_READ, 0, IMG_INFO_LEN, null);
        }

        public byte[] BootInfoEraseFrameBuild()
        {
            return ConfigFrameBuild(CONFIG_AREA_BOOT | Const.CONFIG_WRITE, 0, IMG_INFO_LEN, Erased(IMG_INFO_LEN));
        }

        /// <summary>
        /// Length 0 asks for the whole system config, whose size the chip knows.
        /// </summary>
        public byte[] SysConfigReadFrameBuild()
        {
            return ConfigFrameBuild(CONFIG_AREA_SYSTEM | Const.CONFIG_READ, 0, 0, null);
        }

        /// <summary>
        /// Erases the whole image info table.
        /// </summary>
        public byte[] SysConfigDeleteFrameBuild()
        {
            return ConfigFrameBuild(CONFIG_AREA_SYSTEM | Const.CONFIG_WRITE, 0, SYS_CONFIG_IMG_NUM * IMG_INFO_LEN, Erased(SYS_CONFIG_IMG_NUM * IMG_INFO_LEN));
        }

        /// <summary>
        /// Erases the image info with the given decimal index.
        /// </summary>
        public byte[] SysConfigDeleteFrameBuild(string strIdx)
        {
            int idx;
            if (!int.TryParse(strIdx, out idx))
                return null;
            return ConfigFrameBuild(CONFIG_AREA_SYSTEM | Const.CONFIG_WRITE, (uint)(idx * IMG_INFO_LEN), IMG_INFO_LEN, Erased(IMG_INFO_LEN));
        }

        public byte[] SysConfigUpdateFrameBuild(string strAddr, string strData, string strLen)
        {
            return FrameBuild(Const.BLE_DFU_PROGRAM_CONFIG, () =>
            {
                List<byte> p = Payload(CONFIG_AREA_SYSTEM | Const.CONFIG_WRITE);
                AddU32(p, HexAddr(strAddr));
                AddLenData(p, strLen, strData);
                return p;
            });
        }

        public byte[] SysConfigUpdateFrameBuild(uint Addr, byte[] arrData, uint Len)
        {
            return ConfigFrameBuild(CONFIG_AREA_SYSTEM | Const.CONFIG_WRITE, Addr, (int)Len, arrData);
        }

        /// <summary>
        /// NVDS frames: operation, tag id (2), length (2), data; the answer is status, operation,
        /// tag id, length, data.
        /// </summary>
        private byte[] NvdsFrameBuild(byte op, string strTagID, string strLen, string strData)
        {
            return FrameBuild(Const.BLE_DFU_PROGRAM_NVDS, () =>
            {
                List<byte> p = Payload(op);
                AddU16(p, Convert.ToUInt16(strTagID, 16));
                AddLenData(p, strLen, strData);
                return p;
            });
        }

        /// <summary>
        /// Places the NVDS area: Const.NVDS_SET, address (4), size in bytes (4).
        /// </summary>
        public byte[] NVDSSetFrameBuild(string strAddr, string strSize)
        {
            return FrameBuild(Const.BLE_DFU_PROGRAM_NVDS, () =>
            {
                List<byte> p = Payload(Const.NVDS_SET);
                AddU32(p, HexAddr(strAddr));
                AddU32(p, Convert.ToUInt32(strSize));
                return p;
            });
        }

        public byte[] NVDSWriteFrameBuild(string strTagID, string strLen, string strData)
        {
            return NvdsFrameBuild(Const.NVDS_WRITE, strTagID, strLen, strData);
        }

        public byte[] NVDSReadFrameBuild(string strID)
        {
            return NvdsFrameBuild(Const.NVDS_READ, strID, "0", "");
        }

        public byte[] NVDSDelFrameBuild(string strTagID)
        {
            return NvdsFrameBuild(Const.NVDS_DEL, strTagID, "0", "");
        }

        /// <summary>
        /// eFuse frames: operation, offset (2), length (2), data; the answer is status, operation,
        /// offset, length, data.
        /// </summary>
        public byte[] EfuseWriteFrameBuild(string strOffset, string strData, string strlen)
        {
            return FrameBuild(Const.BLE_DFU_PROGRAM_EFUSE, () =>
            {
                List<byte> p = Payload(Const.EFUSE_WRITE);
                AddU16(p, Convert.ToUInt16(strOffset, 16));
                AddLenData(p, strlen, strData);
                return p;
            });
        }

        public byte[] EfuseWriteFrameBuild(int offset, byte[] arrData, int len)
        {
            return FrameBuild(Const.BLE_DFU_PROGRAM_EFUSE, () =>
            {
                List<byte> p = Payload(Const.EFUSE_WRITE);
                AddU16(p, offset);
                AddPart(p, arrData, 0, len);
                return p;
            });
        }

        public byte[] EfuseReadFrameBuild(string strOffset, string strlen)
        {
            return FrameBuild(Const.BLE_DFU_PROGRAM_EFUSE, () =>
            {
                List<byte> p = Payload(Const.EFUSE_READ);
                AddU16(p, Convert.ToUInt16(strOffset, 16));
                AddU16(p, Convert.ToInt32(strlen));
                return p;
            });
        }

        /// <summary>
        /// External flash type and QSPI id; the answer is status and the two bytes.
        /// </summary>
        public byte[] SpiSetFrameBuild(UserSetDfu dfucfg)
        {
            return FrameBuild(Const.BLE_DFU_FLASH_CFG, () => Payload(dfucfg.FlashType, dfucfg.QspiId));
        }

        /// <summary>
        /// Const.FLASH_INSIDE or FLASH_OUTSIDE; the answer is status, id (4), size in bytes (4).
        /// </summary>
        public byte[] GetFlashIDFrameBuild(byte flash_type)
        {
            return FrameBuild(Const.BLE_DFU_FLASH_ID, () => Payload(flash_type));
        }

        /// <summary>
        /// Register frames: Const.REG_READ or REG_WRITE, address (4), value (4) for a write; the
        /// answer is status and the register's value (4).
        /// </summary>
        public byte[] RegReadFrameBuild(uint addr)
        {
            return FrameBuild(Const.BLE_DFU_REG_RW, () =>
            {
                List<byte> p = Payload(Const.REG_READ);
                AddU32(p, addr);
                return p;
            });
        }

        public byte[] RegWriteFrameBuild(uint addr, uint reg_val)
        {
            return FrameBuild(Const.BLE_DFU_REG_RW, () =>
            {
                List<byte> p = Payload(Const.REG_WRITE);
                AddU32(p, addr);
                AddU32(p, reg_val);
                return p;
            });
        }

        /// <summary>
        /// Destination (4), source (4), length (4) in the inner flash.
        /// </summary>
        public byte[] FlashCopyFrameBuild(string strDest, string strSrc, string strLen)
        {
            return FrameBuild(Const.BLE_DFU_FLASH_COPY, () =>
            {
                List<byte> p = Payload();
                AddU32(p, HexAddr(strDest));
                AddU32(p, HexAddr(strSrc));
                AddU32(p, Convert.ToUInt32(strLen));
                return p;
            });
        }

        public byte[] DevResumeFrameBuild()
        {
            return FrameBuild(Const.BLE_DFU_DEV_RESUME, () => Payload());
        }

        public byte[] Jump(uint jumpAddr)
        {
            return FrameBuild(Const.BLE_DFU_JUMP, () =>
            {
                List<byte> p = Payload();
                AddU32(p, jumpAddr);
                return p;
            });
        }

        /// <summary>
        /// OTP frames: operation, address (4), length (2), data; the answer is status, operation,
        /// address, length, data.
        /// </summary>
        public byte[] OtpWriteFrameBuild(string strAddr, string strLen, string strData)
        {
            return FrameBuild(Const.BLE_DFU_PROGRAM_OTP, () =>
            {
                List<byte> p = Payload(Const.OTP_WRITE);
                AddU32(p, HexAddr(strAddr));
                AddLenData(p, strLen, strData);
                return p;
            });
        }

        public byte[] OtpReadFrameBuild(string Addr, int len)
        {
            return OtpDeleteReadBuild(Const.OTP_READ, Addr, len.ToString());
        }

        public byte[] OtpDeleteFrameBuild(string strAddr, string strLen)
        {
            return OtpDeleteReadBuild(Const.OTP_DEL, strAddr, strLen);
        }

        private byte[] OtpDeleteReadBuild(byte op, string strAddr, string strLen)
        {
            return FrameBuild(Const.BLE_DFU_PROGRAM_OTP, () =>
            {
                List<byte> p = Payload(op);
                AddU32(p, HexAddr(strAddr));
                AddU16(p, Convert.ToInt32(strLen));
                return p;
            });
        }

        /// <summary>
        /// Production test frames. The tester (Const.DEV_TYPE_GU) answers with its device type,
        /// then a status byte, then the request's parameters.
        /// </summary>
        public byte[] RssiFrameBuild()
        {
            return FrameBuild(Const.PLT_RSSI, () => Payload());
        }

        /// <summary>
        /// Channel, number of samples (2).
        /// </summary>
        public byte[] RssiFrameBuild(RssiInfo info)
        {
            return FrameBuild(Const.PLT_RSSI, () =>
            {
                List<byte> p = Payload(info.channel);
                AddU16(p, info.sampleNum);
                return p;
            });
        }

        public byte[] CrystalCaliFrameBuild(bool bSampleAll, bool bSample10Hz, byte io_type, byte io_pin)
        {
            return FrameBuild(Const.PLT_CRYS_CALI, () => Payload(bSampleAll ? Const.XO_SAMPLE_ALL_TRUE : Const.XO_SAMPLE_ALL_FALSE, (byte)(bSample10Hz ? 1 : 0), io_type, io_pin));
        }

        /// <summary>
        /// Const.DUT_PWR_DOWN, DUT_PWR_UP or DUT_RESET.
        /// </summary>
        public byte[] ResetDutFrameBuild(byte cmd)
        {
            return FrameBuild(Const.PLT_RESET_DUT, () => Payload(cmd));
        }

        public byte[] SramTestFrameBuild()
        {
            return FrameBuild(Const.PLT_SRAM_TEST, () => Payload());
        }
    }

    public class ChipInfo
    {
        public byte chipType;
    }

    /// <summary>
    /// One received DFU frame; the payload buffer holds the longest frame DFURcvPackage accepts.
    /// </summary>
    public class DfuPackage
    {
        public int FrameType;
        public int FrameLen;
        public byte CheckSumH;
        public byte CheckSumL;
        public string CurMsg;
        public byte[] payloadbuf = new byte[Const.DFU_REVPKG_MAXLEN];
    }

    /// <summary>
    /// The GetInfo answer: a status byte, then the chip's version info, shown as it came.
    /// </summary>
    public class VersionInfo
    {
        public byte[] arrInfo;

        public VersionInfo(byte[] arrPayload)
        {
            arrInfo = new byte[arrPayload.Length - 1];
            Array.Copy(arrPayload, 1, arrInfo, 0, arrInfo.Length);
        }

        public override string ToString()
        {
            return "Version info:   " + StringPro.GetArrayLog(arrInfo);
        }
    }

    /// <summary>
    /// An image info (see BleDfu.IMG_INFO_LEN): load address, size, and the rest as bytes.
    /// </summary>
    public class BootInfo
    {
        public uint u32LoadAddr;
        public uint u32AppSize;
        public byte[] arrInfo = new byte[0];

        public BootInfo()
        {
        }

        public BootInfo(byte[] arrPayload, int offset)
        {
            u32LoadAddr = BitConverter.ToUInt32(arrPayload, offset);
            u32AppSize = BitConverter.ToUInt32(arrPayload, offset + 4);
            arrInfo = new byte[arrPayload.Length - offset];
            Array.Copy(arrPayload, offset, arrInfo, 0, arrInfo.Length);
        }

        public override string ToString()
        {
            return "Load addr:      " + u32LoadAddr.ToString("X8") + "\r\n"
                 + "App size(D):    " + u32AppSize.ToString() + "\r\n"
                 + "BootInfo:       " + StringPro.GetArrayLog(arrInfo);
        }
    }

    /// <summary>
    /// The system config as read: its bytes, the chip type it was read for and the flash address
    /// the caller gives it.
    /// </summary>
    public class SysConfig
    {
        public int addr;
        public byte chipType;
        public byte[] arrData;

        public SysConfig(byte[] arrPayload, int offset, byte chip)
        {
            chipType = chip;
            arrData = new byte[arrPayload.Length - offset];
            Array.Copy(arrPayload, offset, arrData, 0, arrData.Length);
        }
    }

    /// <summary>
    /// An NVDS answer: status (ack), operation (pro), tag id (2), length (2), data.
    /// </summary>
    public class NvdsRes
    {
        public byte ack;
        public byte pro;
        public byte[] arrData;

        public NvdsRes(byte[] arrPayload)
        {
            ack = arrPayload[0];
            pro = arrPayload[1];
            arrData = new byte[BitConverter.ToUInt16(arrPayload, 4)];
            Array.Copy(arrPayload, 6, arrData, 0, arrData.Length);
        }
    }

    /// <summary>
    /// An OTP answer: status (ack), operation, address (4), length (2), data.
    /// </summary>
    public class OtpRes
    {
        public byte ack;
        public byte[] arrData;

        public OtpRes(byte[] arrPayload)
        {
            ack = arrPayload[0];
            arrData = new byte[BitConverter.ToUInt16(arrPayload, 6)];
            Array.Copy(arrPayload, 8, arrData, 0, arrData.Length);
        }
    }

    /// <summary>
    /// Parameters of an RSSI test: the channel and how many samples to take.
    /// </summary>
    public class RssiInfo
    {
        public byte channel;
        public ushort sampleNum;
    }
}
