namespace ObvaVo
{
    /// <summary>
    /// Byte values are fixed because they are matched against raw data.
    /// </summary>
    public enum DescriptionBlockType : byte { None = 0x00, ModeTiming = 0x00, SerialNumber = 255, ASCII = 254, MonitorRangeLimits = 253, MonitorName = 252 }

    public enum EBaudRate : int { BR_2400 = 2400, BR_4800 = 4800, BR_9600 = 9600, BR_19200 = 19200, BR_38400 = 38400, BR_57600 = 57600, BR_115200 = 115200, BR_230400 = 230400 }

    public enum EComInterfaceType : int { RS232 = 0x00, RS422 = 0x01 }

    public enum ECommInterfaces : byte {Micro = 0x00, I2C_Cfg = 0x01, I2C_Core = 0x02, DDC = 0x03, SPI_Basic = 0x04, SPI_Advanced = 0x05, uC_IoCard = 0x06, Usb_SwitchCommands = 0x07, Jtag = 0x08, Usb_MiscCommands = 0x09, GProbe = 0x0A}

    /// <summary>
    /// Values go into command framing, so they must keep these byte values.
    /// </summary>
    public enum ECommandMode : byte { Read = 0x00, Write = 0x01 }
}
