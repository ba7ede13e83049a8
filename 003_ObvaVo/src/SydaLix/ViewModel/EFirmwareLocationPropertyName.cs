/*
 * Firmware file location identifiers, declared out of numeric order. Each value equals the
 * EFirmwareType number for the same target, e.g. VGRX4_FirmwareFile_GOL 6 = VGRX4XGOL 6 and
 * VGTX_Vga 19 = VGA 19.
 */
namespace ObvaVo.SydaLix.ViewModel
{
    public enum EFirmwareLocationPropertyName : int
    {
        VGRX2_FirmwareFile_SPI = 0,
        VGRX4_FirmwareFile_SPI = 1,
        VGTX2_FirmwareFile_SPI = 2,
        VGTX4_FirmwareFile_SPI = 3,
        VGTXWP_SPI = 4,
        SwitchBackPlane_FirmwareFile_SPI = 10,
        SwitchIoCard_FirmwareFile_SPI = 12,
        VGRX2_FirmwareFile_GOL = 5,
        VGRX4_FirmwareFile_GOL = 6,
        VGTX2_FirmwareFile_GOL = 7,
        VGTX4_FirmwareFile_GOL = 8,
        VGTXWP_GOL = 9,
        SwitchBackPlane_FirmwareFile_GOL = 11,
        SwitchIoCard_FirmwareFile_GOL = 13,
        SwitchMicro_FirmwareFile_MCF = 15,
        VGRX_Scaler = 18,
        VGTX_Vga = 19,
    }
}
