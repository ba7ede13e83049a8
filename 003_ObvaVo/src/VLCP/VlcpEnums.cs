/*
 * Enumerations for VLCP connections, EDID modes and types, serial and Ethernet options, operating
 * modes, optical link states and scaler commands and registers. Several enums share member names
 * but assign different numbers, so a value from one must never be cast into another.
 */
namespace ObvaVo.VLCP
{
    /// <summary>
    /// Numbering differs from ObvaVo.Switch.EConnectionType (USB is 0 here but 2 there); never
    /// cast between them.
    /// </summary>
    public enum EConnectionType : int
    {
        USB = 0,
        Serial = 1,
        Ethernet = 2,
    }

    public enum EEdidMode : int
    {
        Valvalin = 0,
        Stored = 1,
        Local = 2,
        GetEdidFromRx = 3,
        SendEdidToTx = 4,
        Apply = 5,
    }

    /// <summary>
    /// Value 2 is unused and RemoteEdid is 3. These numbers differ from EEdidMode, where 2 is
    /// Local, while here Local is 1.
    /// </summary>
    public enum EEdidType : int
    {
        ValvalinEdid = 0,
        LocalEdid = 1,
        RemoteEdid = 3,
        StoredEdid = 4,
    }

    /// <summary>
    /// Same names and values as ESerialDataFetchType, 0–3.
    /// </summary>
    public enum EEthernetDataFetchType : int
    {
        USB = 0,
        Default = 1,
        Custom = 2,
        Key = 3,
    }

    public enum EHdmiPortType : int
    {
        TX_Input = 0,
        TX_Output = 1,
        RX_Output = 2,
    }

    public enum EInputImpedance : int
    {
        II_HiZ = 0,
        II_600 = 1,
    }

    /// <summary>
    /// Unknown is -1; the real modes run 0–7: two for Vg2x, two for Vg4x and four for Vg8x.
    /// </summary>
    public enum EOperatingMode : int
    {
        Unknown = -1,
        Vg2x_Default = 0,
        Vg2x_TxDaisyChain = 1,
        Vg4x_Default = 2,
        Vg4x_Mux3_1 = 3,
        Vg8x_Da1_7 = 4,
        Vg8x_Mux7_1 = 5,
        Vg8x_Mux3_1_Mux3_1 = 6,
        Vg8x_Da3_1_Da3_1 = 7,
    }

    /// <summary>
    /// The RX and TX link states share 0 (SFP_NotDetected) and 2 (PCS_Idle). At 1, RX reports no
    /// signal while TX reports a fault; 3–5 cover video, data or both.
    /// </summary>
    public enum EOpticalLinkStatusRX : int
    {
        SFP_NotDetected = 0,
        SFP_NoSignalDetected = 1,
        PCS_Idle = 2,
        PCS_RX_Video = 3,
        PCS_RX_Data = 4,
        PCS_RX_Both = 5,
    }

    public enum EOpticalLinkStatusTX : int
    {
        SFP_NotDetected = 0,
        SFP_Fault = 1,
        PCS_Idle = 2,
        PCS_TX_Video = 3,
        PCS_TX_Data = 4,
        PCS_TX_Both = 5,
    }

    /// <summary>
    /// Contiguous from 0 to 21. SetFadeOut through SetVPan (2–10) follow the order of the registers
    /// MD_C2_SCALER_FLAGS_FADE_OUT through MD_C2_SCALER_VPAN, each register number being the
    /// command number plus 14 (SetHZoom 7 → 21).
    /// </summary>
    public enum EScalerCommand : int
    {
        SetMode = 0,
        SetAuto = 1,
        SetFadeOut = 2,
        SetHShrink = 3,
        SetVShrink = 4,
        SetHOffset = 5,
        SetVOffset = 6,
        SetHZoom = 7,
        SetVZoom = 8,
        SetHPan = 9,
        SetVPan = 10,
        UpdateScaling = 11,
        SetUmH = 12,
        SetUmV = 13,
        SetUmPll = 14,
        SetUmMisc = 15,
        SetUmScPll = 16,
        SetPresetMode0 = 17,
        SetPresetMode1 = 18,
        SetPresetMode2 = 19,
        SetPresetMode3 = 20,
        SetZoomPreset = 21,
    }

    /// <summary>
    /// Stored as short in three groups: 0–12, 16–24 and 240–243. The values 13–15 and 25–239 have
    /// no member, so ToString on them returns the number.
    /// </summary>
    public enum EScalerRegister : short
    {
        MD_SPG_FLAGS1 = 0,
        MD_SPG_PLL_N = 1,
        MD_SPG_PLL_M = 2,
        MD_SPG_PLL_C = 3,
        MD_SPG_PLL_LF = 4,
        MD_SPG_HDISP = 5,
        MD_SPG_HSYNC_START = 6,
        MD_SPG_HSYNC_END = 7,
        MD_SPG_HTOTAL = 8,
        MD_SPG_VDISP = 9,
        MD_SPG_VSYNC_START = 10,
        MD_SPG_VSYNC_END = 11,
        MD_SPG_VTOTAL = 12,
        MD_C2_SCALER_FLAGS_FADE_OUT = 16,
        MD_C2_SCALER_HSHRINK = 17,
        MD_C2_SCALER_VSHRINK = 18,
        MD_C2_SCALER_HOFFSET = 19,
        MD_C2_SCALER_VOFFSET = 20,
        MD_C2_SCALER_HZOOM = 21,
        MD_C2_SCALER_VZOOM = 22,
        MD_C2_SCALER_HPAN = 23,
        MD_C2_SCALER_VPAN = 24,
        MD_PRODUCT = 240,
        MD_HARDWARE = 241,
        MD_FIRMWARE = 242,
        MD_BUILD = 243,
    }

    public enum EScaling : int
    {
        None = 0,
        Fill = 1,
        Zoom = 2,
    }

    public enum EScanMode : int
    {
        Progressive = 0,
        Interlace = 1,
    }

    public enum ESerialDataFetchType : int
    {
        USB = 0,
        Default = 1,
        Custom = 2,
        Key = 3,
    }

    /// <summary>
    /// Buffer_Rx_UntilAddress is 2 here but 1 in EUnselectedRxBehavior, and the Cmd_R option is 3
    /// here but 2 there.
    /// </summary>
    public enum ESerialDuplexControl : int
    {
        Normal_Full_Duplex = 0,
        Ignore_Rx_NoBuffer = 1,
        Buffer_Rx_UntilAddress = 2,
        Buffer_Rx_Until_Cmd_R = 3,
    }

    public enum ESerialHandShakingControl : int
    {
        IgnoreAll = 0,
        Use_HW_RTS_CTS = 1,
        Use_HW_DTR_DSR = 2,
        Use_Hardware_via_RTS_CTS_DTR_DTS = 3,
        Use_Local_LoopBack_via_RTS_CTS_DTR_DTS = 4,
        Use_Soft_via_XON_XOFF = 5,
        Use_Combo_via_XON_XOFF_CTS = 6,
    }

    public enum EUnselectedRxBehavior : int
    {
        IgnoreIncoming = 0,
        Buffer_Rx_UntilAddress = 1,
        Buffer_Rx_UntilCmd_R = 2,
    }

    public enum EVlcpView : int
    {
        Connection = 0,
        NetView = 1,
        DeviceInfo = 2,
    }
}
