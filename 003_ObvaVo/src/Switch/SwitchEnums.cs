/*
 * Enumerations for switch alarms, devices, fans, filters, frames, I/O cards, logs, serial
 * settings, system modes, zones and configuration attribute ids. EConnectionType and ESystemMode
 * each give one value two names, so comparisons must go by value.
 */
namespace ObvaVo.Switch
{
    public enum EAlarmStatus : int
    {
        Green = 0,
        Yellow = 1,
        Red = 2,
        Black = 3,
        Blue = 4,
    }

    public enum EAlarmType : int
    {
        None = 0,
        MainPower = 1,
        PS1_Temp = 2,
        PS2_Temp = 3,
        InternalCrossPointChip_Temp = 4,
        IoCard_Temp = 5,
        PS1_Fail = 6,
        PS2_Fail = 7,
        InternalDCRail_OutOfRange = 8,
        Fan_Fault = 9,
        Filter_Fault = 10,
        Filter_Replacement = 11,
    }

    /// <summary>
    /// Ethernet and Telnet share 1, so ToString may return either name; compare values, not names.
    /// This numbering differs from ObvaVo.VLCP.EConnectionType.
    /// </summary>
    public enum EConnectionType : int
    {
        Serial = 0,
        Ethernet = 1,
        Telnet = 1,
        Usb = 2,
        Virtual = 3,
    }

    /// <summary>
    /// The 160 family uses 0–3 and Voyager48Matrix48 jumps to 16, so the values cannot serve as an
    /// index.
    /// </summary>
    public enum EDeviceType : int
    {
        Voyager160Matrix160 = 0,
        Voyager160Matrix80 = 1,
        Voyager160Matrix32 = 2,
        Voyager160Matrix16 = 3,
        Voyager48Matrix48 = 16,
    }

    /// <summary>
    /// RotorLocked is 4, and no member has the value 3.
    /// </summary>
    public enum EFanStatus : int
    {
        Normal = 0,
        Low = 1,
        High = 2,
        RotorLocked = 4,
    }

    public enum EFilterStatus : int
    {
        Normal = 0,
        RemovedLT5 = 1,
        RemovedGT5 = 2,
        RemovedGT10 = 3,
        RemovedGT20 = 4,
    }

    /// <summary>
    /// Each value equals the size in its name, so an int cast gives 160 or 48 directly.
    /// </summary>
    public enum EFrameSize : int
    {
        Size160 = 160,
        Size48 = 48,
    }

    public enum EFrameType : int
    {
        SwitchSingle = 0,
        SwitchDual = 1,
    }

    public enum EIoCardType : int
    {
        None = 0,
        MatrixIo8x = 1,
        MatrixIo8xHDCP_Rs232 = 2,
    }

    /// <summary>
    /// Shares Green, Yellow and Red with EAlarmStatus at the same values 0–2; EAlarmStatus adds
    /// Black and Blue.
    /// </summary>
    public enum EMonitoringStatus : int
    {
        Green = 0,
        Yellow = 1,
        Red = 2,
    }

    public enum EPortConfigSetting : int
    {
        None = 0,
    }

    public enum EPortConnector : int
    {
        Both = 0,
        Transmitter = 1,
        Receiver = 2,
    }

    public enum ERs232RoutingSource : int
    {
        None = 0,
        COM2 = 1,
    }

    public enum ESFPType : int
    {
        Unknown = 0,
        MM_short = 1,
        SM_long = 2,
    }

    /// <summary>
    /// Non-zero values scale as milliseconds: Every5Minutes = 5 × 60000 = 300000. Never is 0.
    /// </summary>
    public enum ESaveLogFrequency : int
    {
        Never = 0,
        EveryMinute = 60000,
        Every5Minutes = 300000,
        Every10Minutes = 600000,
        Every20Minutes = 1200000,
        Every30Minutes = 1800000,
    }

    /// <summary>
    /// Simplex aliases SingleSwitching (0) and Duplex aliases DualSwitching (1), so ToString may
    /// return either name.
    /// </summary>
    public enum ESystemMode : int
    {
        SingleSwitching = 0,
        DualSwitching = 1,
        Simplex = 0,
        Duplex = 1,
    }

    public enum ETemperatureUnit : int
    {
        Celsius = 0,
        Farenheit = 1,
    }

    public enum EZoneType : int
    {
        Mixed = 0,
        Sources = 1,
        Destinations = 2,
        DoNotUse = 3,
    }

    public enum ProductFamilyType : int
    {
        VoyagerMatrix = 1,
    }

    /// <summary>
    /// The ids are sparse (7–10, 21–25, 33, 35, 36, 41 and 43 are absent), so they cannot index a
    /// dense array directly.
    /// </summary>
    public enum SwitchConfigAttributes : int
    {
        Com1Settings = 1,
        Com2Settings = 2,
        Com3Settings = 3,
        Com4Settings = 4,
        Com1InterfaceType = 5,
        Com2InterfaceType = 6,
        MacAddress = 11,
        DhcpEnable = 12,
        IpAddress = 13,
        IpMask = 14,
        IpGateway = 15,
        DhcpAddress = 16,
        DhcpMask = 17,
        DhcpGateway = 18,
        TelnetPort = 19,
        HttpPort = 20,
        ReportSolicitedMessage = 26,
        Com1AppendLf = 27,
        Com2AppendLf = 28,
        Com3AppendLf = 29,
        Com4AppendLf = 30,
        UsbAppendLf = 31,
        LanAppendLf = 32,
        FilterDayReplacement = 34,
        UnsolicitedCom1 = 37,
        UnsolicitedCom2 = 38,
        UnsolicitedCom3 = 39,
        UnsolicitedCom4 = 40,
        UnsolicitedEthernet = 42,
        SerialNumber = 44,
        Model = 45,
        Buzzer = 46,
    }

    public enum SwitchInitType : int
    {
        ResetSwitch = 0,
        RestoreManufacturerSettings = 1,
    }
}
