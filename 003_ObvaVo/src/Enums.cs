/*
 * Shared enumerations for serial settings, firmware kinds, UI modules, EDID and video timing, and
 * flash layout. The layout enums come in families for each device. A BlockName enum lists
 * positions up to its Size member. A Firmware enum gives the Eeprom and Version offsets counted
 * from the start of a bin. A FirmwareGOL enum gives those same offsets plus BinOffset, which is
 * 256. Each Eeprom or Version block name is a bin start plus the matching Firmware offset, so
 * changing an offset means changing every block name derived from it.
 */
namespace ObvaVo
{
    /// <summary>
    /// Each value equals its bit count, so an int cast gives the number directly; 5 to 8 are the
    /// only members.
    /// </summary>
    public enum EDataBits : int
    {
        DB_5 = 5,
        DB_6 = 6,
        DB_7 = 7,
        DB_8 = 8,
    }

    /// <summary>
    /// All, AllDest and Internal are aliases of Local (0), so ToString on 0 may return any of those
    /// four names; compare values instead. ExportSection is 255, the largest byte value.
    /// </summary>
    public enum EDestination : byte
    {
        ExportSection = 255,
        Local = 0,
        External = 1,
        AllFiber = 240,
        AllFiberRuby = 2,
        AllFiberTitan = 4,
        All = Local,
        AllDest = Local,
        Internal = Local,
        Uc = 3,
    }

    /// <summary>
    /// Each member carries a DisplayString label that can differ from its name, e.g. LinearHK is
    /// labelled "Linear (HK)".
    /// </summary>
    public enum EFabric : byte
    {
        [DisplayString("New Milford")]
        NewMilford = 0,
        [DisplayString("Linear (HK)")]
        LinearHK = 1,
        [DisplayString("Accutronics")]
        Accutronics = 2,
        [DisplayString("Vis")]
        Vis = 3,
        [DisplayString("Other")]
        Other = 4,
    }

    /// <summary>
    /// Unknown is -1, which keeps it outside the contiguous 0–19 range. A GOL variant is its base
    /// type plus 5 for the first five types (VGRX 0 → VGRXGOL 5) and plus 1 from VGMATRIX on
    /// (VGMATRIXIO 12 → 13). VGRX_PROG, VGMATRIX_MICRO, VGSCALER and VGA have no GOL variant.
    /// </summary>
    public enum EFirmwareType : int
    {
        Unknown = -1,
        VGRX = 0,
        VGRX4X = 1,
        VGTX = 2,
        VGTX4X = 3,
        VGTX_WP = 4,
        VGRXGOL = 5,
        VGRX4XGOL = 6,
        VGTXGOL = 7,
        VGTX4XGOL = 8,
        VGTX_WP_GOL = 9,
        VGMATRIX = 10,
        VGMATRIXGOL = 11,
        VGMATRIXIO = 12,
        VGMATRIXIOGOL = 13,
        VGRX_PROG = 14,
        VGMATRIX_MICRO = 15,
        VGRX4X_ROUTER = 16,
        VGRX4X_ROUTERGOL = 17,
        VGSCALER = 18,
        VGA = 19,
    }

    /// <summary>
    /// Byte-sized codes: Begin and End are 0 and 1, and the operations follow from 2 to 5.
    /// </summary>
    public enum EJtagCommands : byte
    {
        Begin = 0,
        End = 1,
        ReadWrite = 2,
        VectorWrite = 3,
        VectorMegaWrite = 4,
        GetVersion = 5,
    }

    /// <summary>
    /// The values run from 0 to 28 with no gaps, so the highest value plus one (29) is the member
    /// count.
    /// </summary>
    public enum EMagUIModule : int
    {
        MagUi = 0,
        Information = 1,
        DeviceInfo = 2,
        TimingsInfo = 3,
        VLCP = 4,
        FirmwareDev = 5,
        BasicIO = 6,
        Components = 7,
        EdidEditor = 8,
        SpiTester = 9,
        Scripts = 10,
        FirmwareUpdate = 11,
        FirmwareUpdateSvn = 12,
        FirmwareUpdateScaler = 13,
        FirmwareUpdateVga = 14,
        Production = 15,
        AutomatedScripts = 16,
        SerialNumber = 17,
        AuxModule = 18,
        FirmwareFilesCreation = 19,
        AdvancedFirmwareUpdate = 20,
        MfpCreation = 21,
        SpiCreation = 22,
        Packaging = 23,
        FileInjection = 24,
        SerialCommunication = 25,
        SwitchConfig = 26,
        ValvalinControl = 27,
        SwitchUsb = 28,
    }

    public enum ESerialLineFeed : int
    {
        DisableLineFeed = 0,
        AppendLineFeed = 1,
    }

    public enum ESerialNumberSource : int
    {
        Override = 0,
        Software = 1,
        CodebarScanner = 2,
    }

    /// <summary>
    /// UserBin (4456448, 0x440000) and Temp (8912896, 0x880000) are evenly spaced region starts.
    /// Each Version member is its bin start plus ESwitchFirmware.VersionOffset, e.g. UserVersion
    /// 8676864 = 4456448 + 4220416. BootBin and TempGolBin sit 256 past their region start, the
    /// same as FlashMemory.HeaderSize. Auto is -1, outside every position.
    /// </summary>
    public enum ESwitchBlockName : int
    {
        Auto = -1,
        BootHeader = 0,
        BootBin = 256,
        BootVersion = 4220672,
        UserBin = 4456448,
        UserVersion = 8676864,
        Temp = 8912896,
        TempSpiVersion = 13133312,
        TempGolBin = 8913152,
        TempGolVersion = 13133568,
        Size = 16777216,
    }

    /// <summary>
    /// The offset is counted from the start of a bin, so ESwitchFirmwareGOL.VersionOffset is this
    /// value plus BinOffset: 4220416 + 256 = 4220672.
    /// </summary>
    public enum ESwitchFirmware : int
    {
        VersionOffset = 4220416,
    }

    public enum ESwitchFirmwareGOL : int
    {
        BinOffset = 256,
        VersionOffset = 4220672,
    }

    /// <summary>
    /// Follows the same rule with ESwitchIoCardFirmware.VersionOffset 4906240: UserVersion 10149120
    /// = UserBin 5242880 + 4906240, and TempGolVersion 15392256 = TempGolBin 10486016 + 4906240.
    /// </summary>
    public enum ESwitchIoCardBlockName : int
    {
        Auto = -1,
        BootHeader = 0,
        BootBin = 256,
        BootVersion = 4906496,
        UserBin = 5242880,
        UserVersion = 10149120,
        Temp = 10485760,
        TempSpiVersion = 15392000,
        TempGolBin = 10486016,
        TempGolVersion = 15392256,
        Size = 16777216,
    }

    public enum ESwitchIoCardFirmware : int
    {
        VersionOffset = 4906240,
    }

    public enum ESwitchIoCardFirmwareGOL : int
    {
        BinOffset = 256,
        VersionOffset = 4906496,
    }

    public enum EVlcpCommandAddress : int
    {
        S1 = 17,
        S2 = 18,
        S3 = 19,
        S4 = 20,
        S5 = 21,
        S6 = 22,
        S7 = 23,
        S8 = 24,
    }

    /// <summary>
    /// Regions start at multiples of 1507328 (0x170000): BootHeader at 0, UserBin at one, Temp1 at
    /// two and Temp2 at three. Each Eeprom or Version member adds the EVoyager2xFirmware offset to
    /// its bin start, e.g. UserEeprom 2991872 = 1507328 + 1484544.
    /// </summary>
    public enum EVoyager2xBlockName : int
    {
        Auto = -1,
        BootHeader = 0,
        BootBin = 256,
        BootEeprom = 1484800,
        BootVersion = 1486848,
        UserBin = 1507328,
        UserEeprom = 2991872,
        UserVersion = 2993920,
        Temp1 = 3014656,
        Temp1SpiEeprom = 4499200,
        Temp1SpiVersion = 4501248,
        Temp1GolBin = 3014912,
        Temp1GolEeprom = 4499456,
        Temp1GolVersion = 4501504,
        Temp2 = 4521984,
        Temp2SpiEeprom = 6006528,
        Temp2SpiVersion = 6008576,
        Temp2GolBin = 4522240,
        Temp2GolEeprom = 6006784,
        Temp2GolVersion = 6008832,
        Size = 8388608,
    }

    /// <summary>
    /// In every firmware offset enum here, VersionOffset is EepromOffset + 2048 (1486592 = 1484544
    /// + 2048).
    /// </summary>
    public enum EVoyager2xFirmware : int
    {
        EepromOffset = 1484544,
        VersionOffset = 1486592,
    }

    public enum EVoyager2xFirmwareGOL : int
    {
        BinOffset = 256,
        EepromOffset = 1484800,
        VersionOffset = 1486848,
    }

    /// <summary>
    /// Regions start at multiples of 4456448 (0x440000). Each Eeprom or Version member adds the
    /// current EVoyager4xFirmware offset to its bin start, e.g. TempSpiEeprom 12249600 = 8912896 +
    /// 3336704.
    /// </summary>
    public enum EVoyager4xBlockName : int
    {
        Auto = -1,
        BootHeader = 0,
        BootBin = 256,
        BootEeprom = 3336960,
        BootVersion = 3339008,
        UserBin = 4456448,
        UserEeprom = 7793152,
        UserVersion = 7795200,
        Temp = 8912896,
        TempSpiEeprom = 12249600,
        TempSpiVersion = 12251648,
        TempGolBin = 8913152,
        TempGolEeprom = 12249856,
        TempGolVersion = 12251904,
        Size = 16777216,
    }

    /// <summary>
    /// The Old offsets sit 14080 below the current ones (3336704 − 3322624), and no block name is
    /// built from them.
    /// </summary>
    public enum EVoyager4xFirmware : int
    {
        OldEepromOffset = 3322624,
        OldVersionOffset = 3324672,
        EepromOffset = 3336704,
        VersionOffset = 3338752,
    }

    /// <summary>
    /// Each member, the Old ones included, is the matching EVoyager4xFirmware offset plus BinOffset
    /// 256 (3322624 + 256 = 3322880).
    /// </summary>
    public enum EVoyager4xFirmwareGOL : int
    {
        BinOffset = 256,
        OldEepromOffset = 3322880,
        OldVersionOffset = 3324928,
        EepromOffset = 3336960,
        VersionOffset = 3339008,
    }

    /// <summary>
    /// Same values as EVoyager2xFirmware; the Gol enum below likewise matches
    /// EVoyager2xFirmwareGOL.
    /// </summary>
    public enum EVoyagerProgrammerFirmware : int
    {
        EepromOffset = 1484544,
        VersionOffset = 1486592,
    }

    public enum EVoyagerProgrammerFirmwareGol : int
    {
        BinOffset = 256,
        EepromOffset = 1484800,
        VersionOffset = 1486848,
    }

    public enum EdidRam : int
    {
        HDMI = 0,
        DVI = 1,
        VGA = 2,
        NotUsed = 3,
        Main = 4,
        Local = 5,
        Remote1 = 6,
        RemoteAny = 7,
    }

    /// <summary>
    /// NonZero1 is 0xFFFF, with all 16 bits set; both non-zero values fit in 16 bits.
    /// </summary>
    public enum InitialCrcValue : int
    {
        Zeros = 0,
        NonZero1 = 65535,
        NonZero2 = 7439,
    }

    /// <summary>
    /// All is -1, which keeps it apart from the 0–2 status values.
    /// </summary>
    public enum LogEntryStatus : int
    {
        All = -1,
        Ok = 0,
        Warning = 1,
        Error = 2,
    }

    public enum Standard : int
    {
        DMT = 0,
        CVT = 1,
        CVT_Reduced_Blanking = 2,
    }

    /// <summary>
    /// The values are explicit and not contiguous, so convert by value, never by member position.
    /// </summary>
    public enum StereoMode : int
    {
        NoStereo = 0,
        NoStereoAlt = 1,
        SeqStereoRsync = 32,
        SeqStereoLsync = 33,
        TwoWayInterleveRight = 64,
        TwoWayInterleveLeft = 65,
        FourWayInterleve = 96,
        SideBySide = 97,
    }

    /// <summary>
    /// The names are not in value order (BipolarAnalog_Serrate_Off_Sync_Green is 128, while every
    /// other member lies between 0 and 96), so look members up by value.
    /// </summary>
    public enum Sync : int
    {
        AnalogComposite_Serrate_Off_Sync_Green = 0,
        AnalogComposite_Serrate_Off_Sync_RGB = 2,
        AnalogComposite_Serrate_On_Sync_Green = 64,
        AnalogComposite_Serrate_On_Sync_RGB = 96,
        BipolarAnalog_Serrate_Off_Sync_Green = 128,
        BipolarAnalog_Serrate_Off_Sync_RGB = 10,
        BipolarAnalog_Serrate_On_Sync_Green = 12,
        BipolarAnalog_Serrate_On_Sync_RGB = 14,
        DigitalComposite_Serrate_Off_Neg_hsync = 16,
        DigitalComposite_Serrate_Off_Pos_hsync = 18,
        DigitalComposite_Serrate_On_Neg_hsync = 20,
        DigitalComposite_Serrate_On_Pos_hsync = 22,
        DigitalSeparate_HNeg_VNeg = 24,
        DigitalSeparate_HNeg_VPos = 26,
        DigitalSeparate_HPos_VNeg = 28,
        DigitalSeparate_HPos_VPos = 30,
    }
}
