/*
 * Gathers the program's shared codes in one class: Windows device-change values, UART framing
 * limits, HCI direct-test opcodes and states, commands, sub-commands and acknowledgements for the
 * serial and BLE firmware-update protocols, frame byte offsets, BLE class and message IDs, J-Link
 * settings, UI page and loop codes, and bit masks for test options and boot stages. Nearly all
 * members are const, so C# copies their values into the calling code at compile time. Several
 * groups reuse the same numbers, so a value alone does not show which group it came from.
 */
using System.Windows.Forms;

namespace GUart
{
    public class Const
    {
        /// <summary>
        /// Holds exactly 32 names, where index n is "gpio_n". IO_NORMAL_COUNT is a separate
        /// constant and does not follow this array, so the array length and that count have to be
        /// kept equal by hand.
        /// </summary>
        public static string[] IO_NORMAL = new string[] {"gpio_0", "gpio_1", "gpio_2", "gpio_3", "gpio_4", "gpio_5",
             "gpio_6", "gpio_7", "gpio_8", "gpio_9", "gpio_10", "gpio_11", "gpio_12", "gpio_13",
             "gpio_14", "gpio_15", "gpio_16", "gpio_17", "gpio_18", "gpio_19", "gpio_20", "gpio_21",
             "gpio_22", "gpio_23", "gpio_24", "gpio_25", "gpio_26", "gpio_27", "gpio_28", "gpio_29",
             "gpio_30", "gpio_31"};

        /// <summary>
        /// Eight names, matching IO_AON_COUNT; as with IO_NORMAL, index n names pin n.
        /// </summary>
        public static string[] IO_AON = new string[] { "aon_0", "aon_1", "aon_2", "aon_3", "aon_4", "aon_5", "aon_6", "aon_7" };

        /// <summary>
        /// Four names, matching IO_MSIO_COUNT. These three arrays are static but not readonly, so
        /// any element, or a whole array, can be replaced at run time.
        /// </summary>
        public static string[] IO_MSIO = new string[] { "msio_0", "msio_1", "msio_2", "msio_3"};

        //windows
        public const int WM_DEVICECHANGE = 0x0219;     //USB 
        public const int DEVICE_ARRIVAL = 0x8000;      // system detected a new device
        public const int DEVICE_REMOVECOMPLETE = 0x8004; // device is gone

        /// <summary>
        /// Direction flags: receive is 1 and send is 0.
        /// </summary>
        public const byte REV = 0x01;
        public const byte SEND = 0x00;
        /// <summary>
        /// Device removal and arrival codes. 0xE0 and 0xE1 are also the values of
        /// BLE_PLT_DATATYPE_E0 and E1, so only the context shows which meaning applies.
        /// </summary>
        public const byte SYS_DEV_REMOVE = 0xE0;
        public const byte SYS_DEV_ARRIVAL = 0xE1;

        /// <summary>
        /// Display format flags for each direction: 1 selects hex and 0 selects ASCII, the same for
        /// receive and send.
        /// </summary>
        public const byte REV_HEX = 0x01;
        public const byte REV_ASC = 0x00;
        public const byte SEND_HEX = 0x01;
        public const byte SEND_ASC = 0x00;

        public const int MULTI_MAX_SEND_ITEM = 30;

        //urt
        public const int URT_LOOP_TIMER_MINI = 50;
        /// <summary>
        /// Same value as MCB_PAYLOAD_MAX_LEN.
        /// </summary>
        public const int URT_FRM_MAX_LEN = 200;     //URT一帧数据的最大值
        public const int URT_RN_TIME_OVERLAP = 1500;     //两帧间隔1.5S,认为是两帧不同的数据

        //DTM
        public const int DTM_TIMER_A = 20000;
        /// <summary>
        /// Same value as DTM_TIMER_A, PPK_TIMER and PLT_TIMER.
        /// </summary>
        public const int DTM_TIMER_B = 20000;
        /// <summary>
        /// CUR_TEST_NULL, 0, is the idle state. The CUR_TEST_* codes 1 to 5 below number the
        /// direct-test steps, and all of them fit in one byte.
        /// </summary>
        public const byte CUR_TEST_NULL = 0;
        public const int DTM_REVPKG_MINLEN = 7;
        /// <summary>
        /// 0x04 is the standard UART HCI packet indicator for an event, and 0x0E is the Command
        /// Complete event code. CUR_TEST_TRANS_RES begins with these two bytes written as hex
        /// digits.
        /// </summary>
        public const byte DTM_HCI_EVENT = 0x04;
        public const byte DTM_HCI_EVENT_CODE = 0x0E;

        public const byte CUR_TEST_TRANS = 1;
        /// <summary>
        /// Hex text of the transmitter-test reply. It opens with 04 and 0E, from the two constants
        /// above, and ends with 1E 20, which is DTM_TRANS_OPCODE 0x201E written low byte first.
        /// </summary>
        public const string CUR_TEST_TRANS_RES = "040E04051E20";
        public const byte CUR_TEST_ENTRANS = 2;
        public const byte CUR_TEST_REV = 3;
        public const byte CUR_TEST_ENREV = 4;
        public const byte CUR_TEST_END = 5;
        /// <summary>
        /// Index 0 stands for the A side and index 1 for the B side.
        /// </summary>
        public const int DTM_DEVA = 0;
        public const int DTM_DEVB = 1;

        /// <summary>
        /// HCI opcodes put the LE group 0x08 in the top six bits and the command in the low ten.
        /// Since 0x08 &lt;&lt; 10 = 0x2000, the transmitter-test command 0x1E gives 0x201E, and
        /// receiver 0x1D and end 0x1F are built the same way.
        /// </summary>
        public const short DTM_TRANS_OPCODE = 0x201E;
        public const short DTM_ENTRANS_OPCODE = 0x2034;   //HCI_LE_Enhanced_Transmitter_Test
        public const short DTM_REV_OPCODE = 0x201D;
        public const short DTM_ENREV_OPCODE = 0x2033;  //HCI_LE_Enhanced_Receiver_Test
        public const short DTM_END_OPCODE = 0x201F;

        //PPK
        public const byte BLE_PPK_PREAMBLE_G = 0x47;
        /// <summary>
        /// PPK, PLT and BLE DFU packets all use the same 0x47, 0x44 preamble pair, and the 0x4744
        /// pattern further down packs these two bytes into one ushort.
        /// </summary>
        public const byte BLE_PPK_PREAMBLE_D = 0x44;
        public const int PPK_TIMER = 20000;
        /// <summary>
        /// PPK and PLT packets share a minimum length of 9, which is one more than
        /// DFU_REVPKG_MINLEN.
        /// </summary>
        public const int PPK_REVPKG_MINLEN = 9;

        /// <summary>
        /// PPK commands take the unbroken run 0x10 to 0x16.
        /// </summary>
        public const byte BLE_PPK_START = 0x10;
        public const byte BLE_PPK_STOP = 0x11;
        public const byte BLE_PPK_IMAX = 0x12;
        public const byte BLE_PPK_IMIN = 0x13;
        public const byte BLE_PPK_VOUT = 0x14;
        public const byte BLE_PPK_R123 = 0x15;
        public const byte BLE_PPK_CALI = 0x16;
        /// <summary>
        /// Declared uint, unlike the byte commands above. 0xF1 is also the value of
        /// BLE_PLT_DATATYPE_SENDSTR.
        /// </summary>
        public const uint PPK_ACK = 0xF1;

        //PLT
        public const byte BLE_PLT_PREAMBLE_G = 0x47;
        public const byte BLE_PLT_PREAMBLE_D = 0x44;
        public const int PLT_TIMER = 20000;
        public const int PLT_REVPKG_MINLEN = 9;

        /// <summary>
        /// PLT data types take 0x00 to 0x04, and the string types take 0xF0 and 0xF1; 0xE0 to 0xE5
        /// below form a separate run.
        /// </summary>
        public const byte BLE_PLT_DATATYPE_DATA = 0x00;
        public const byte BLE_PLT_DATATYPE_ADCP = 0x01;
        public const byte BLE_PLT_DATATYPE_ACK = 0x02;
        public const byte BLE_PLT_DATATYPE_CALILOAD = 0x03;
        public const byte BLE_PLT_DATATYPE_CALIPro = 0x04;
        public const byte BLE_PLT_DATATYPE_REVSTR = 0xF0;
        public const byte BLE_PLT_DATATYPE_SENDSTR = 0xF1;

        public const byte BLE_PLT_DATATYPE_E0 = 0xE0;
        public const byte BLE_PLT_DATATYPE_E1 = 0xE1;
        public const byte BLE_PLT_DATATYPE_E2 = 0xE2;
        public const byte BLE_PLT_DATATYPE_E3 = 0xE3;
        public const byte BLE_PLT_DATATYPE_E4 = 0xE4;
        public const byte BLE_PLT_DATATYPE_E5 = 0xE5;

        /// <summary>
        /// Declared uint, while the PLT_RES_TIMEOUT_* values below are int, so assigning one of
        /// these to an int needs a cast.
        /// </summary>
        public const uint PLT_TIMEOUT_LOW = 100;
        public const uint PLT_TIMEOUT_MID = 200;
        public const uint PLT_TIMEOUT_HIGH = 600;

        public const int PLT_RES_TIMEOUT_LOW = 1000;
        public const int PLT_RES_TIMEOUT_MID = 2000;
        public const int PLT_RES_TIMEOUT_HIGH = 3000;

        /// <summary>
        /// Two-state flag: 0 while the response timer is idle and 0xFF while it is busy.
        /// </summary>
        public const byte PLT_RES_TIMER_IDLE = 0;
        public const byte PLT_RES_TIMER_BUSY = 0xFF;

        /// <summary>
        /// Same four values as BIN_UNKNOWN to BIN_CHECKSUM_ERR further down.
        /// </summary>
        public const byte PLT_BIN_UNKNOWN = 0xFF;
        public const byte PLT_BIN_ENCRYPTED = 0x01;
        public const byte PLT_BIN_UNENCRYPTED = 0x02;
        public const byte PLT_BIN_CHECKSUM_ERR = 0x03;

        //DIS CMD TYPE
        public const short PLT_RSSI = 0x0201;
        /// <summary>
        /// Command types keep 0x02 in the high byte and count 1 to 4 in the low byte, from PLT_RSSI
        /// 0x0201 to PLT_SRAM_TEST 0x0204.
        /// </summary>
        public const short PLT_CRYS_CALI = 0x0202;
        public const short PLT_RESET_DUT = 0x0203;
        public const short PLT_SRAM_TEST = 0x0204;

        //RESERT DIS APP DEV TYPE
        public const byte DUT_PWR_DOWN = 0x00;
        public const byte DUT_PWR_UP = 0x01;
        public const byte DUT_RESET = 0x02;

        //XO sample all
        public const byte XO_SAMPLE_ALL_TRUE = 0x01;
        public const byte XO_SAMPLE_ALL_FALSE = 0x00;

        //Cali IO
        public const byte CALI_IO_LOW = 0x00;
        public const byte CALI_IO_HIGH = 0x01;
        public const byte CALI_IO_AON = 0x02;

        //VENDOR ID
        public const short PLT_GU = 0x3333;
        /// <summary>
        /// Vendor IDs are short. 0x4444 here is also the value of BLE_DFU_RESET_DATA.
        /// </summary>
        public const short PLT_DUT = 0x4444;

        /// <summary>
        /// The GU side is 3 and the DUT side is 4 in the ack, device-type and CUR_DEV_* constants
        /// alike.
        /// </summary>
        public const byte PLT_GU_ACK = 3;
        public const byte PLT_DUT_ACK = 4;

        public const byte DEV_TYPE_GU = 0x03;
        public const byte DEV_TYPE_DUT = 0x04;

        public const byte CUR_DEV_A = 3;  // 0x03, 0x04
        public const byte CUR_DEV_B = 4;

        public const short GU_START_CMD = 0x7701;

        //IO
        public const byte IO_NORMAL_COUNT = 32;
        /// <summary>
        /// These counts match the array lengths at the top: IO_NORMAL has 32, IO_AON 8 and IO_MSIO
        /// 4. Change a count and its array together.
        /// </summary>
        public const byte IO_AON_COUNT = 8;
        public const byte IO_MSIO_COUNT = 4;

        //////////////////////////////////////////////DFU
        //OTA
        public const byte DFU_PROTOCOL_OLD = 0x00;
        public const byte DFU_PROTOCOL_NEW = 0x01;
        public const byte DFU_PROTOCOL_C1 = 0xc1;
        public const byte DFU_PROTOCOL_C4 = 0xc4;

        //program data type
        public const byte PROGRAM_TYPE_EXTERN_DATA = 0x00;
        public const byte PROGRAM_TYPE_INNER_DATA = 0x01;
        public const byte PROGRAM_TYPE_INNER_FW = 0x02;
        public const byte PROGRAM_TYPE_RAM_FW = 0x03;

        /// <summary>
        /// Inside is 0 and outside is 1 here, in FLASH_INSIDE and FLASH_OUTSIDE, and in the low bit
        /// of the erase types below.
        /// </summary>
        public const byte FLASH_SIZE_TYPE_IN = 0x00;
        public const byte FLASH_SIZE_TYPE_OUT = 0x01;

        //erase type
        public const byte FLASH_ERASE_TYPE_IN_PAGE = 0x00;
        /// <summary>
        /// Erase types combine two fields. Bit 0 picks inside (0) or outside (1) flash, and 0x10
        /// picks erase-all over page erase, so 0x11 means erase all of the outside flash.
        /// </summary>
        public const byte FLASH_ERASE_TYPE_OUT_PAGE = 0x01;
        public const byte FLASH_ERASE_TYPE_IN_ALL = 0x10;
        public const byte FLASH_ERASE_TYPE_OUT_ALL = 0x11;

        /// <summary>
        /// SPI is 1 and QSPI is 2; 0 is not named.
        /// </summary>
        public const byte FLASH_TYPE_SPI = 0x01;
        public const byte FLASH_TYPE_QSPI = 0x02;
        public const byte QSPI_ID0 = 0x00;
        public const byte QSPI_ID1 = 0x01;
        public const byte QSPI_ID2 = 0x02;

        /// <summary>
        /// These three codes, 0 to 2, follow the order of IO_NORMAL, IO_AON and IO_MSIO.
        /// IO_TYPE_GPIOA to IO_TYPE_MSIOA further down reuse 0 to 4 with other meanings.
        /// </summary>
        public const byte IO_TYPE_NORMAL = 0x00;
        public const byte IO_TYPE_AON = 0x01;
        public const byte IO_TYPE_MSIO = 0x02;

        //ack msgid
        public const uint PROGRAM_ACK_NULL = 0x00;
        /// <summary>
        /// Ack IDs run from 0x01 to 0x29, with PROGRAM_ACK_NULL 0 as the empty value. Every
        /// assigned number is distinct, and 0x09, 0x0F and 0x23 are left unassigned. Most NACKs
        /// take the value right after their ACK; DFU_GET_INFO_NACK 0x0A is the exception and does
        /// not follow GET_INFO_ACK 0x02.
        /// </summary>
        public const uint PROGRAM_FLASH_ACK = 0x01;
        public const uint GET_INFO_ACK = 0x02;
        public const uint PROGRAM_START_ACK = 0x03;
        public const uint SYS_CONFIG_ACK = 0x04;
        public const uint PROGRAM_END_ACK = 0x05;
        public const uint PROGRAM_END_NACK = 0x06;
        public const uint PROGRAM_CONFIG_ACK = 0x07;
        public const uint PROGRAM_CONFIG_NACK = 0x08;
        public const uint DFU_GET_INFO_NACK = 0x0A;
        public const uint DFU_RESET_ACK = 0x0B;
        public const uint DFU_NVDS_ACK = 0x0C;
        public const uint DFU_WRITE_RAM_ACK = 0x0D;
        public const uint DFU_WRITE_RAM_NACK = 0x0E;
        public const uint DFU_READ_RAM_ACK = 0x10;
        public const uint DFU_READ_RAM_NACK = 0x11;
        public const uint DFU_UPDATE_FLASH_ACK = 0x12;
        public const uint DFU_CFG_EXFLASH_ACK = 0x13;
        public const uint DFU_ERASE_FLASH_ACK = 0x14;
        public const uint DFU_GET_FLASHINFO_ACK = 0x15;
        public const uint PROGRAM_EFUSE_ACK = 0x16;
        public const uint PROGRAM_EFUSE_NACK = 0x17;
        public const uint PLT_RSSI_ACK = 0x18;
        public const uint PLT_RSSI_NACK = 0x19;
        public const uint PLT_CALI_ACK = 0x1A;
        public const uint PLT_CALI_NACK = 0x1B;
        public const uint DFU_REG_ACK = 0x1C;
        public const uint DFU_REG_NACK = 0x1D;
        public const uint DFU_REG_READ_ACK = 0x1E;
        public const uint DFU_REG_READ_NACK = 0x1F;
        public const uint PROGRAM_NVDS_ACK = 0x20;
        public const uint PROGRAM_NVDS_NACK = 0x21;
        public const uint DUMP_FLASH_ACK = 0x22;
        public const uint PRO_FLASH_CHECKSUM_ACK = 0x24;
        public const uint PRO_FLASH_CHECKSUM_NACK = 0x25;
        public const uint DFU_RECOVERY_ACK = 0x26;
        public const uint DFU_FLASH_COPY_ACK = 0x27;
        public const uint PLT_RESET_DUT_ACK = 0x28;
        public const uint PLT_RESET_DUT_NACK = 0x29;

        //receive 
        public const int DFU_REVPKG_MINLEN = 8;
        /// <summary>
        /// Together with DFU_REVPKG_MINLEN, this bounds the length of a received DFU packet to the
        /// range 8 to 2000.
        /// </summary>
        public const int DFU_REVPKG_MAXLEN = 2000;

        //BLE dfu command
        public const byte BLE_DFU_G = 0x47;
        public const byte BLE_DFU_D = 0x44;
        /// <summary>
        /// Built as (BLE_DFU_G &lt;&lt; 8) | BLE_DFU_D = 0x4744, so 0x47 is the high byte and 0x44
        /// the low byte.
        /// </summary>
        public const ushort GOODIX_PATTERN = 0x4744;//GD

        /// <summary>
        /// Command codes group by their high nibble: 0x0_ for check, info and reset, 0x1_ for RAM,
        /// 0x2_ for flash, and 0x31 for OTP. The MID_DFU_* and UI_FW_* values reuse these same
        /// numbers.
        /// </summary>
        public const byte BLE_DFU_ISP_CHECK = 0x00;
        public const byte BLE_DFU_GET_INFO = 0x01;
        public const byte BLE_DFU_RESET = 0x02;
        //ram
        public const byte BLE_DFU_RAM_WRITE = 0x11;
        public const byte BLE_DFU_RAM_READ = 0x12;
        //flash
        public const byte BLE_DFU_FLASH_DUMP = 0x21;
        public const byte BLE_DFU_FLASH_ERASE = 0x22;
        public const byte BLE_DFU_PROGRAM_START = 0x23;
        public const byte BLE_DFU_PROGRAM_FLASH = 0x24;

        public const byte PROGRAM_FLASH_00 = 0x00;   //write image
        public const byte PROGRAM_FLASH_01 = 0x01;   //01 cover
        public const byte PROGRAM_FLASH_02 = 0x02;   //02 verify
        public const byte PROGRAM_FLASH_11 = 0x11;   //write extern flash

        public const byte BLE_DFU_PROGRAM_END = 0x25;
        public const byte PROGRAM_END_ONLY = 0x00;   //file end only
        public const byte PROGRAM_END_RUN = 0x01;    //file end and run app
        public const byte PROGRAM_END_CHECK = 0x02;   //file end then check
        public const byte PROGRAM_END_EX = 0x12;

        public const byte BLE_DFU_FLASH_UPDATE = 0x26;
        /// <summary>
        /// Update targets 1 to 4: odd values carry data and even values carry binaries, with 1 and
        /// 2 for external flash and 3 and 4 for internal flash.
        /// </summary>
        public const byte EX_FLASH_DATA = 0x01;
        public const byte EX_FLASH_BIN = 0x02;
        public const byte IN_FLASH_DATA = 0x03;
        public const byte IN_FLASH_BIN = 0x04;

        public const int BLE_DFU_FRMLEN = 1024;   //一帧数据最大长度
        /// <summary>
        /// Image info is 48 bytes and encryption info is 856. The first is a byte constant and the
        /// second an int, because 856 is above 255.
        /// </summary>
        public const byte BLE_IMG_INFO_LEN = 48;
        public const int BLE_ENC_INFO_LEN = 856;

        public const byte BLE_DFU_PROGRAM_START_LEN = 41;

        public const byte BLE_DFU_PROGRAM_CONFIG = 0x27;
        public const byte CONFIG_READ = 0x00;
        public const byte CONFIG_WRITE = 0x01;   //bit flag

        public const byte BLE_DFU_PROGRAM_NVDS = 0x28;
        /// <summary>
        /// NVDS, eFuse and OTP sub-operations all use 0 for write and 1 for read.
        /// </summary>
        public const byte NVDS_WRITE = 0x00;
        public const byte NVDS_READ = 0x01;
        public const byte NVDS_DEL = 0x02;
        public const byte NVDS_SET = 0x03;

        public const byte BLE_DFU_PROGRAM_EFUSE = 0x29;
        public const byte EFUSE_WRITE = 0x00;
        public const byte EFUSE_READ = 0x01;
        public const byte EFUSE_READ_OR = 0x02;

        public const byte BLE_DFU_FLASH_CFG = 0x2A;
        public const byte BLE_DFU_FLASH_ID = 0x2B;
        public const byte FLASH_INSIDE = 0x00;
        public const byte FLASH_OUTSIDE = 0x01;

        public const byte BLE_DFU_REG_RW = 0x2C;
        public const byte REG_WRITE = 0x00;
        public const byte REG_READ = 0x01;

        /// <summary>
        /// Commands 0x2D to 0x2F complete the 0x2_ flash run. 0x30 is unassigned before
        /// BLE_DFU_PROGRAM_OTP 0x31.
        /// </summary>
        public const byte BLE_DFU_FLASH_COPY = 0x2D;

        public const byte BLE_DFU_DEV_RESUME = 0x2E;

        public const byte BLE_DFU_JUMP = 0x2F;

        public const byte BLE_DFU_PROGRAM_OTP = 0x31;
        public const byte OTP_WRITE = 0x00;
        public const byte OTP_READ = 0x01;
        public const byte OTP_DEL = 0x02;

        /// <summary>
        /// Same 0x4444 value as PLT_DUT.
        /// </summary>
        public const short BLE_DFU_RESET_DATA = 0x4444;

        //fw type
        public const byte FIRMWARE_UNKNOWN = 0x00;
        /// <summary>
        /// Note the order here: FIRMWARE_UNENC is 1 and FIRMWARE_ENC is 2. This is the opposite of
        /// BIN_ENCRYPTED 1 and BIN_UNENCRYPTED 2, and 0 means unknown here, not 0xFF.
        /// </summary>
        public const byte FIRMWARE_UNENC = 0x01;
        public const byte FIRMWARE_ENC = 0x02;

        //MCB: machine code
        public const byte MCB_PAYLOAD_MAX_LEN = 200;   //一帧数据的最大长度
        /// <summary>
        /// 30 * 1024 = 30720.
        /// </summary>
        public const int IOS_INPUT_BUFFER_LEN = 30 * 1024;

        //car : comtype
        public const int LONGEST_PREAMBLE_SIZE = 3;
        public const int MCB_MIN_PKG_LEN = 8;
        /// <summary>
        /// 0x6D and 0x63 are the same bytes as CAR_HEAD_M 109 and CAR_HEAD_C 99. 0x0D and 0x0A are
        /// the ASCII carriage return and line feed.
        /// </summary>
        public const byte preamble_m = 0x6D;      //preNum
        public const byte preamble_c = 0x63;     //preNum
        public const byte preamble_r = 0x0D;
        public const byte preamble_n = 0x0A;
        /// <summary>
        /// Same 0xFF as CID_INVALID and MID_INVALID.
        /// </summary>
        public const byte MCB_CLASS_ID_INVALID = 0xFF; //mcb无效ID
        public const byte MCB_MSG_ID_INVALID = 0xFF; //mcb无效ID

        //fwUpdate
        public const byte FW_UPDATE_IAP_HAND = 1;
        public const byte FW_UPDATE_IAP_DATA = 2;
        public const byte FW_UPDATE_TEST = 0xff;
        /// <summary>
        /// The responses from APP_RUNNING 0x80 to ERASED 0x87 are consecutive; FW_UPDATE_TEST takes
        /// 0xFF.
        /// </summary>
        public const byte FW_UPDATE_RES_MAIN = 0x04;
        public const byte FW_UPDATE_RES_APP_RUNNING = 0x80;
        public const byte FW_UPDATE_RES_IAP_RUNNING = 0x81;
        public const byte FW_UPDATE_RES_NEXT = 0x82;
        public const byte FW_UPDATE_RES_RESEND = 0x83;
        public const byte FW_UPDATE_RES_COMPLETE = 0x84;
        public const byte FW_UPDATE_RES_CONFIRM = 0x85;
        public const byte FW_UPDATE_RES_INVALID = 0x86;
        public const byte FW_UPDATE_RES_ERASED = 0x87;

        //car : comtype
        public const byte CAR_HEAD_M = 109;      // 'm'
        public const byte CAR_HEAD_C = 99;      // 'c'

        public const byte CID_INVALID = 255;  //无效ID
        public const byte MID_INVALID = 255; //无效ID

        public const byte HEAD_M_POS = 0;
        /// <summary>
        /// Frame header byte offsets: the two head bytes are at 0 and 1, the class ID at 2 and the
        /// message ID at 3. Then come high/low pairs for RSCTL (4 and 5), frame length (6 and 7)
        /// and multi (8 and 9), so the payload starts at DATA_START_POS 10. Each 16-bit field is
        /// stored high byte first.
        /// </summary>
        public const byte HEAD_C_POS = 1;

        public const byte CID_POS = 2;
        public const byte MID_POS = 3;

        public const byte RSCTL_H_POS = 4;
        public const byte RSCTL_L_POS = 5;

        public const byte FRM_LEN_POSH = 6;
        public const byte FRM_LEN_POSL = 7;

        public const byte FRM_MULTI_POSH = 8;
        public const byte FRM_MULTI_POSL = 9;

        /// <summary>
        /// NEED_ACK 1 and HAVE_NEXT 2 are separate bits, so setting both gives 3.
        /// </summary>
        public const byte NEED_ACK = 1;
        public const byte HAVE_NEXT = 2;
        public const byte DATA_START_POS = 10;



        //***********************************机器编码********************************************
        //class
        public const byte CAR_CID_FWUPDATE = 0xF1;   //OTA
        public const byte CAR_CID_FERRY = 0xF2;

        /// <summary>
        /// Requests are 0x03 and responses 0x04; 0x03 is also the value of CID_SYS.
        /// </summary>
        public const byte CAR_CID_SYSTEM_REQ = 0x03;
        public const byte CAR_CID_SYSTEM_RES = 0x04;
        public const byte CAR_CID_DBG = 0xF4;
        public const byte CAR_CID_MSG = 0xF5;
        public const byte CAR_CID_EVENT = 0xF6;
        public const byte CAR_CID_TEST = 0xFE;    //PLT20W

        //msg id
        public const byte CAR_MID_SYS_UPDATE = 0x01;
        public const byte CAR_MID_SYS_HAND = 0x02;
        public const byte CAR_MID_SYS_DATA = 0x03;
        public const byte CAR_MID_SYS_VER = 0x04;
        public const byte CAR_MID_SYS_RESET = 0x05;
        public const byte CAR_MID_SYS_TEST = 0xF2;  //PLT20W

        //OTA
        public const byte CAR_FRMNUM_H = 0x00;
        /// <summary>
        /// The CAR_* frame defaults below are all zero except CAR_MAX_FRMLEN, which is 50, and
        /// CAR_FRM_MULTI, which is 3.
        /// </summary>
        public const byte CAR_FRMNUM_L = 0x00;
        public const byte CAR_COMM_RESERVED = 0x00;
        public const byte CAR_MAX_FRMLEN = 50;
        public const byte CAR_FRM_H = 0x00;
        public const byte CAR_FRM_L = 0x00;
        /// <summary>
        /// 0x03 equals NEED_ACK | HAVE_NEXT.
        /// </summary>
        public const byte CAR_FRM_MULTI = 0x03;
        public const byte CAR_FRM_LEN = 0x00;
        public const byte CAR_FRM_RESH = 0x00;
        public const byte CAR_FRM_RESL = 0x00;
        public const byte CAR_ZERO = 0x00;
        //CID
        public const byte CID_GAP = 0x01;
        /// <summary>
        /// Class IDs run 1 to 8, plus CID_LOG at 0x0F. CID_DFU further down is 0.
        /// </summary>
        public const byte CID_ATT = 0x02;
        public const byte CID_SYS = 0x03;
        public const byte CID_GATT = 0x04;
        public const byte CID_L2CAP = 0x05;
        public const byte CID_RES = 0x06;
        public const byte CID_MISC = 0x07;
        public const byte CID_SM = 0x08;
        public const byte CID_LOG = 0x0F;

        //msg id      ble provision，svc < 0x80, provision > 0x80
        //gap
        public const byte MID_GAP_DEV_INIT = 0x10;
        /// <summary>
        /// GAP link messages run 0x10 to 0x1D, leave 0x1E and 0x1F free, then continue at 0x20 and
        /// 0x21. Pairing uses 0x50 to 0x56, and advertising and connection updates use 0x60 to
        /// 0x65.
        /// </summary>
        public const byte MID_GAP_ADDR_CFG = 0x11;
        public const byte MID_GAP_START_SCAN = 0x12;
        public const byte MID_GAP_STOP_SCAN = 0x13;
        public const byte MID_GAP_INFO_SCAN = 0x14;
        public const byte MID_GAP_CREATE_LINK = 0x15;
        public const byte MID_GAP_CREATE_CANCEL = 0x16;

        public const byte MID_GAP_LINK_STATUS = 0x17;
        public const byte MID_GAP_TERMINATE_LINKH = 0x18;
        public const byte MID_GAP_TERMINATE_COMP = 0x19;
        public const byte MID_GAP_CHMAP_UPDATE = 0x1A;
        public const byte MID_GAP_CHMAP_COMP = 0x1B;
        public const byte MID_GAP_CONNPARA_UPDATE = 0x1C;
        public const byte MID_GAP_CONNPARA_COMP = 0x1D;
        public const byte MID_GAP_TERMINATE_LINKA = 0x20;
        public const byte MID_GAP_LINKPARA_CFG = 0x21;

        public const byte MID_GAP_START_PAIR = 0x50;
        public const byte MID_GAP_PAIR_COMP = 0x51;
        public const byte MID_GAP_START_ENC = 0x52;
        public const byte MID_GAP_ENC_COMP = 0x53;
        public const byte MID_GAP_PASSKEY_NEED = 0x54;
        public const byte MID_GAP_PASSKEY_RSP = 0x55;
        public const byte MID_GAP_DEL_LINKKEY = 0x56;
        public const byte MID_GAP_SEND_ADV = 0x60;
        public const byte MID_GAP_CONN_UPDATE_REQ = 0x61;
        public const byte MID_GAP_CONN_UPDATE_RES = 0x62;
        public const byte MID_GAP_SEND_RECONN_ADDR = 0x63;
        public const byte MID_GAP_SEND_PRIVACY_SET = 0x64;

        public const byte MID_GAP_CFG_BONDSTATUS = 0x65;

        //att
        public const byte MID_ATT_ERR_RSP = 0x01;
        /// <summary>
        /// From 0x02 to 0x17, each request has an even value and its response the next odd value.
        /// The error response 0x01 and the values 0x18 to 0x1A have no pair.
        /// </summary>
        public const byte MID_ATT_MTU_REQ = 0x02;
        public const byte MID_ATT_MTU_RSP = 0x03;
        public const byte MID_ATT_FINDINFO_REQ = 0x04;
        public const byte MID_ATT_FINDINFO_RSP = 0x05;
        public const byte MID_ATT_FINDBYTYPE_REQ = 0x06;
        public const byte MID_ATT_FINDBYTYPE_RSP = 0x07;
        public const byte MID_ATT_READBYTYPE_REQ = 0x08;
        public const byte MID_ATT_READBYTYPE_RSP = 0x09;
        public const byte MID_ATT_READ_REQ = 0x0A;
        public const byte MID_ATT_READ_RSP = 0x0B;
        public const byte MID_ATT_READBLOB_REQ = 0x0C;
        public const byte MID_ATT_READBLOB_RSP = 0x0D;
        public const byte MID_ATT_READMULT_REQ = 0x0E;
        public const byte MID_ATT_READMULT_RSP = 0x0F;
        public const byte MID_ATT_READBYGRP_REQ = 0x10;
        public const byte MID_ATT_READBYGRP_RSP = 0x11;
        public const byte MID_ATT_WRITE_REQ = 0x12;
        public const byte MID_ATT_WRITE_RSP = 0x13;
        public const byte MID_ATT_PREPWRITE_REQ = 0x14;
        public const byte MID_ATT_PREPWRITE_RSP = 0x15;
        public const byte MID_ATT_EXECWRITE_REQ = 0x16;
        public const byte MID_ATT_EXECWRITE_RSP = 0x17;
        public const byte MID_ATT_NOTI = 0x18;
        public const byte MID_ATT_INDI = 0x19;
        public const byte MID_ATT_CFM = 0x1A;

        //sys
        public const byte MID_SYS_RESET = 0x12;
        public const byte MID_SYS_VER = 0x17;      //ota
        public const byte MID_SYS_DTM = 0x50;   //DTM

        /// <summary>
        /// Shares 0 with MID_SYS_FWUPDATE, so the message ID alone does not tell these two apart.
        /// </summary>
        public const byte MID_SYS_TEST4 = 0x00;  //test4Data

        //fwupdate
        public const byte MID_SYS_FWUPDATE = 0x00;

        //GATT
        public const byte MID_GATT_MTU = 0x01;
        /// <summary>
        /// GATT IDs cover 0x01 to 0x19 with no gaps. MID_GATT_SignWriteNoRsp is listed out of order
        /// because it fills 0x0D.
        /// </summary>
        public const byte MID_GATT_DiscAllServs = 0x02;
        public const byte MID_GATT_DiscServByUUID = 0x03;
        public const byte MID_GATT_FindIncServs = 0x04;
        public const byte MID_GATT_DiscAllChars = 0x05;
        public const byte MID_GATT_DiscCharByUUID = 0x06;
        public const byte MID_GATT_DiscAllCharDescs = 0x07;
        public const byte MID_GATT_ReadCharVal = 0x08;
        public const byte MID_GATT_ReadUsingCharUUID = 0x09;
        public const byte MID_GATT_ReadLongCharVal = 0x0A;
        public const byte MID_GATT_ReadMultCharVal = 0x0B;
        public const byte MID_GATT_WriteCharNoRsp = 0x0C;
        public const byte MID_GATT_WriteCharValNeedRe = 0x0E;
        public const byte MID_GATT_WriteLongCharValNeedRe = 0x0F;
        public const byte MID_GATT_ReliableWrites = 0x10;
        public const byte MID_GATT_ReadCharDesc = 0x11;
        public const byte MID_GATT_ReadLongCharDesc = 0x12;
        public const byte MID_GATT_WriteCharDescNoRe = 0x13;
        public const byte MID_GATT_WriteLongCharDescNeedRe = 0x14;
        public const byte MID_GATT_WriteCharDescNeedRe = 0x15;
        public const byte MID_GATT_SignWriteNoRsp = 0x0D;
        public const byte MID_GATT_ExchangeMTU_Rsp = 0x16;
        public const byte MID_GATT_ExcuteWrites = 0x17;
        public const byte MID_GATT_PrepareWrites = 0x18;
        public const byte MID_GATT_WriteCharConfig = 0x19;

        //log
        public const byte MID_LOG_HID = 0x00;
        public const byte MID_LOG_URT = 0x01;
        public const byte MID_LOG_UPDATE = 0x02;

        //DFU
        public const byte CID_DFU = 0x00;
        public const byte MID_DFU_GET_INFO = 0x01;      //获取trimming等基本信息
        /// <summary>
        /// The MID_DFU_* values equal the BLE_DFU_* command codes with the same names.
        /// </summary>
        public const byte MID_DFU_RESET = 0x02;
        //ram
        public const byte MID_DFU_WRITE_RAM = 0x11;     //代替 ram write
        public const byte MID_DFU_READ_RAM = 0x12;     //代替 ram read

        //flash
        public const byte MID_DFU_DUMP_FLASH = 0x21;
        public const byte MID_DFU_ERASE_FLASH = 0x22;

        public const byte MID_DFU_PROGRAM_START = 0x23;
        public const byte MID_DFU_PROGRAM_FLASH = 0x24;
        public const byte MID_DFU_PROGRAM_END = 0x25;
        public const byte MID_DFU_UPDATE_FLASH = 0x26;
        public const byte MID_DFU_SYSTEM_CONFIG = 0x27;
        public const byte MID_DFU_NVDS = 0x28;

        //UART UI数据
        public const byte UI_FW_ISP_CHECK_ENABLE = 0;
        /// <summary>
        /// UI codes mirror the BLE_DFU command bytes. 0 is BLE_DFU_ISP_CHECK, 1 is BLE_DFU_GET_INFO
        /// and 2 is BLE_DFU_RESET. 0x11 and 0x12 are the RAM commands, and UI_FW_5 to
        /// UI_FW_LOOP_TEST (0x21 to 0x28) match the flash commands up to BLE_DFU_PROGRAM_NVDS.
        /// </summary>
        public const byte UI_FW_ISP_CHECK_DISABLE = 1;
        public const byte UI_FW_2 = 2;
        public const byte UI_FW_3 = 0x11;
        public const byte UI_FW_4 = 0x12;
        public const byte UI_FW_5 = 0x21;
        public const byte UI_FW_6 = 0x22;
        public const byte UI_FW_7 = 0x23;
        public const byte UI_FW_8 = 0x24;
        public const byte UI_FW_9 = 0x25;
        public const byte UI_FW_10 = 0x26;
        public const byte UI_FW_11 = 0x27;
        public const byte UI_FW_LOOP_TEST = 0x28;
        public const byte UI_JLINK_FLASHDATA_ENABLE = 0x10;

        //Log数据
        public const int GLOG_REVPKG_MINLEN = 5;    //LOG帧头 + logID + len + valueLen + checkSum
        public const byte GLOG_HEADER_FIRST = 0xC7;
        public const byte GLOG_HEADER_SECOND = 0xD8;
        /// <summary>
        /// 0xC7D8 is (GLOG_HEADER_FIRST &lt;&lt; 8) | GLOG_HEADER_SECOND. GLOG_HEADER_DATA differs
        /// only in its low byte, which is 0xD9.
        /// </summary>
        public const ushort GLOG_HEADER_EMPTY = 0xC7D8;
        public const ushort GLOG_HEADER_DATA = 0xC7D9;

        //height数据
        public const int GHEIGHT_REVPKG_MINLEN = 5;    //GHEIGHT帧头 + GHEIGHTID + len + valueLen + checkSum


        //Jlink
        public const int SYS_MAX_PATH = 260;
        public const int JLINKARM_TIF_JTAG = 0; /**< Specifies JTAG as the target interface (GUI Default Value) */
        public const int JLINKARM_TIF_SWD = 1;   /**< Specifies SWD as the target interface (Single-Line JTAG)  */
        public const uint JLINKARM_HOSTIF_USB = 1;
        public const uint JLINKARM_HOSTIF_IP = 2;
        public const uint JLINK_CORE_CORTEX_M4 = 0x0E0000FF;
        public const byte JLINK_CONNECTED = 1;
        public const byte JLINK_NOT_CONNECTED = 0;

        public const byte UPDATE_STATE_IDLE = 0;
        public const byte UPDATE_STATE_ING = 1;
        /// <summary>
        /// Clock codes are plain indices 0 to 5 and are not ordered by frequency.
        /// </summary>
        public const byte SYS_CLK_64M = 0;
        public const byte SYS_CLK_48M = 1;
        public const byte SYS_CLK_16M_XO = 2;
        public const byte SYS_CLK_24M = 3;
        public const byte SYS_CLK_16M = 4;
        public const byte SYS_CLK_32M = 5;

        public const byte FORM_MAIN_DFU = 0x00;
        /// <summary>
        /// Page codes run 0 to 9, with FORM_MAIN_DEFAULT last.
        /// </summary>
        public const byte FORM_MAIN_JLINK = 0x01;
        public const byte FORM_MAIN_DTM = 0x02;
        public const byte FORM_MAIN_PLT = 0x03;
        public const byte FORM_MAIN_DRIVER = 0x04;
        public const byte FORM_MAIN_HID = 0x05;
        public const byte FORM_MAIN_DONGLE = 0x06;
        public const byte FORM_MAIN_PYTHON = 0x07;
        public const byte FORM_MAIN_ENC = 0x08;
        public const byte FORM_MAIN_DEFAULT = 0x09;

        public const short CHIP_INFO_C1 = 0x1EA8;
        public const short CHIP_INFO_C4 = 0x0B98;

        public const uint BALBOA_EFUSE_BASE_ADDR = 0xA0016000;

        public const byte BIN_UNKNOWN = 0xFF;
        /// <summary>
        /// Same values as PLT_BIN_*.
        /// </summary>
        public const byte BIN_ENCRYPTED = 0x01;
        public const byte BIN_UNENCRYPTED = 0x02;
        public const byte BIN_CHECKSUM_ERR = 0x03;

        public const byte IO_MUX_0 = 0;
        /// <summary>
        /// Each IO_MUX_n equals n, for n from 0 to 6.
        /// </summary>
        public const byte IO_MUX_1 = 1;
        public const byte IO_MUX_2 = 2;
        public const byte IO_MUX_3 = 3;
        public const byte IO_MUX_4 = 4;
        public const byte IO_MUX_5 = 5;
        public const byte IO_MUX_6 = 6;

        public const byte IO_TYPE_GPIOA = 0x00;
        public const byte IO_TYPE_GPIOB = 0x01;
        public const byte IO_TYPE_GPIOC = 0x02;
        public const byte IO_TYPE_AwsON = 0x03;
        public const byte IO_TYPE_MSIOA = 0x04;

        public const byte IO_PIN_GPIO0 = 0x00;
        /// <summary>
        /// Each IO_PIN_GPIOn equals n, for n from 0 to 15. IO_TYPE_NULL 0xFF lies outside every
        /// range in this group.
        /// </summary>
        public const byte IO_PIN_GPIO1 = 0x01;
        public const byte IO_PIN_GPIO2 = 0x02;
        public const byte IO_PIN_GPIO3 = 0x03;
        public const byte IO_PIN_GPIO4 = 0x04;
        public const byte IO_PIN_GPIO5 = 0x05;
        public const byte IO_PIN_GPIO6 = 0x06;
        public const byte IO_PIN_GPIO7 = 0x07;
        public const byte IO_PIN_GPIO8 = 0x08;
        public const byte IO_PIN_GPIO9 = 0x09;
        public const byte IO_PIN_GPIO10 = 0x0A;
        public const byte IO_PIN_GPIO11 = 0x0B;
        public const byte IO_PIN_GPIO12 = 0x0C;
        public const byte IO_PIN_GPIO13 = 0x0D;
        public const byte IO_PIN_GPIO14 = 0x0E;
        public const byte IO_PIN_GPIO15 = 0x0F;
        public const byte IO_TYPE_NULL = 0xFF;

        //burst 
        public const byte UI_LOOP_STOP = 1;
        /// <summary>
        /// Loop control codes start at 1; 0 has no name.
        /// </summary>
        public const byte UI_LOOP_PAUSE = 2;
        public const byte UI_LOOP_RESUME = 3;


        //测试项
        public const long TEST_NORMAL = 0;   //正常收发，能正常记录log
        public const long TEST_CANT_STOP = 0x01;   //Const 2进制 1 
        public const long TEST_TIME_LOG = 0x02;    //Const 2进制 10 
        public const long TEST_RN = 0x04;    //Const 2进制 100 
        public const long TEST_SENDING_REMOVE = 0x08;    //Const 2进制 1000 
        /// <summary>
        /// Each TEST_* flag is a single bit, so options combine with | and are checked with &amp;.
        /// For example, TEST_RN | TEST_SAVE_DATA is 0x44, and TEST_NORMAL 0 means no option is set.
        /// </summary>
        public const long TEST_TIMER_SEND = 0x10;
        public const long TEST_SENDING_BUSY = 0x20;
        public const long TEST_SAVE_DATA = 0x40;

        /// <summary>
        /// The BL_* masks are instance fields, not const or static, so they are read through a
        /// Const object. Each is one bit, from bit 0 for BL_INIT_SYSTEM up to bit 16 for
        /// BL_JUMP_TO_APP, with BL_ENTER_UPGRADE on bit 31.
        /// </summary>
        public uint BL_INIT_SYSTEM = 0x00000001;
        public uint BL_READ_EFUSE_INFO = 0x00000002;
        public uint BL_READ_TEST_MODE = 0x00000004;
        public uint BL_GENERATE_RANDOM_MASK = 0x00000008;
        public uint BL_GENERATE_KEYRAM_KEY = 0x00000010;
        public uint BL_CHECK_EFUSE_CRC32 = 0x00000020;
        public uint BL_TRIGGER_KEY_INTO_KEYRAM = 0x00000040;
        public uint BL_INIT_FLASH = 0x00000080;
        public uint BL_LOAD_INFO = 0x00000100;
        public uint BL_INFO_BACKUP = 0x00000200;
        public uint BL_FW_SIGNATURE = 0x00000400;
        public uint BL_CHECK_RSA_PUBLIC_KEY_HASH = 0x00000800;
        public uint BL_CHECK_RSA_SIGNATURE = 0x00001000;
        public uint BL_CHECK_PRODUCT_ID = 0x00002000;
        public uint BL_GENERATE_ECIES_KEY = 0x00004000;
        public uint BL_MOVE_FW = 0x00008000;
        public uint BL_JUMP_TO_APP = 0x00010000;
        public uint BL_ENTER_UPGRADE = 0x80000000;

        /// <summary>
        /// These are also instance fields; they hold addresses, not bit masks.
        /// </summary>
        public uint BL_LOG_ADDR_C4 = 0xA000C500;
        public uint BL_LOG_ADDR_BALI = 0xA000EB40;
    }
}
