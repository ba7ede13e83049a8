/*
 * Command, handling and id codes for the GProbe protocol and the VGA module.
 */
namespace ObvaVo.VgaModule
{
    public enum EAppTests : int
    {
        PhaseAdjust = 251,
    }

    /// <summary>
    /// FlashId and FlashCrc share 28, so ToString on 28 may return either name. FastFlashWriteData
    /// is -2, the only negative code, and the "2" variants sit together at 80–84.
    /// </summary>
    public enum EGProbeCommand : int
    {
        None = 0,
        RegisterRead = 6,
        RegisterRead2 = 80,
        RegisterWrite = 7,
        RegisterWrite2 = 81,
        RamRead2 = 82,
        RamWrite = 19,
        RamWrite2 = 83,
        NvRamRead = 23,
        NvRamWrite = 21,
        FlashRead = 27,
        FlashWrite = 26,
        FlashErase = 25,
        FlashId = 28,
        FlashCrc = 28,
        FastFlashWritePrimer = 16,
        FastFlashWriteData = -2,
        EnterDebugMode = 9,
        ExitDebugMode = 10,
        ApplicationTests = 18,
        AppTestsParam = 17,
        RunCode = 29,
        RunCode2 = 84,
        I2cRead = 14,
        I2cWrite = 15,
        Reset = 32,
        GetInfo = 64,
        CustomCommand = 153,
    }

    public enum EGProbeCustomCommandId : int
    {
        GetFirmwareVersion = 0,
        Reset = 1,
        Reset_NVRAM = 2,
        GetSelectedPanel = 3,
        GetSupportedPanels = 4,
        SelectPanel = 5,
    }

    public enum EGProbeHandling : int
    {
        SendReceive = 0,
        SendOnly = 1,
        SendRawWithReceive = 2,
        SendRawNoRececeive = 3,
        /// <summary>
        /// Reply bytes of the commands that answer only ACK or NACK.
        /// </summary>
        ExecuteAck = 6,
        /// <summary>
        /// Like ExecuteAck, this is numbered apart from the handling modes 0–3.
        /// </summary>
        Nack = 21,
    }

    public enum EGProbeGetInfoCmds : int
    {
        TestResults = 0,
    }

    public enum EGProbeFlashIDCmds : int
    {
        PageAddress = 0,
        HeaderId = 1,
    }

    public enum EVgaCommand : int
    {
        SendCommand = 0,
        ReadResult = 1,
        SetUsbFirmwareWait = 2,
    }
}
