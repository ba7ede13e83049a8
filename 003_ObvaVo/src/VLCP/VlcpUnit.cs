using System.Linq;
using FreescaleHelper;

namespace ObvaVo.VLCP
{
    /// <summary>
    /// Values 2 to 4 are unused here; 5 stands for the flashing red state with backup firmware.
    /// </summary>
    public enum EPowerStatus
    {
        Off= 0,
        Green_On = 1,
        Red_Fl_BackupFirmare = 5
    }

    /// <summary>
    /// System status values reported by the unit.
    /// </summary>
    public enum EVlcpDeviceSystemStatus
    {
        Ok = 0,
        NoVideo = 1,
        HdcpRequired = 2
    }

    /// <summary>
    /// Values 2 to 4 are unused here, so 5 keeps the same fatal-state code as the other status
    /// enums.
    /// </summary>
    public enum EAuxStatus
    {
        Off_NotPresent = 0,                 //No AUX device is plugged into the VLCP
        Green_Available = 1,                //AUX port is open for other devices, data will flow 
                                            // from the modules out the AUXILARY port.
        Red_Fl_WrongModule = 5              //Fatal System Error, AUX data from a module is taking 
                                            // priority over AUX data from COM port, man must 
                                            // NOT be allowed to continue
    }

    /// <summary>
    /// Codes run from 0 to 5, where 5 is the fatal code in the power and aux status enums too.
    /// </summary>
    public enum EVideoStatus
    {
        NoVideoModule = 0,                  //This VLCP has NO video module installed
        Green_YesSource_YesLocal = 1,       //Video flows freely, everything working normally. Remote device 
                                            // can see the local remote VGA source and 
                                            // the remote VGA source is active
        Green_Fl_YesSource_NoLocal = 2,     //VLCP and local Video Module are working, video is normal at the 
                                            // read system; but the local VGA source is disabled. Remote unit 
                                            // can see the local remote VGA source
        Amber_NoSource_YesLocal = 3,        //VLCP and local Video Module are working, Video is normal at the 
                                            // read system; but the remote VGA source is not active. Same 
                                            // symptom as a red-source failure, however, not as s severe since 
                                            // the error was not caused by the VLCP itself.
        Amber_Fl_NoSource_NoLocal = 4,      //VLCP and local Video Module are working, video is normal at the 
                                            // read system; but the local VGA source is disabled AND remote 
                                            // VGA source is not active.
        Red_WrongVideoModule = 5            //Fatal System Error, the video module plugged in is NOT the correct
                                            // type for the current VLCPs configuration, typically this is caused by 
                                            // swapping modules from different systems, man should NOT be allowed 
                                            // to continue with the wrong module.Code Red for VLCP U007, since 
                                            // the error was caused by the VLCP itself
    }

     /// <summary>
     /// Numbering runs without gaps from 0 to 29, so each member maps directly to a scaler mode
     /// number; a new mode should not shift existing values.
     /// </summary>
     public enum EScalerMode
    {
        M_640x480p59 = 0,
        M_720x480p59 = 1,
        M_720x576p50 = 2,
        M_800x480p59 = 3,
        M_800x600p60 = 4,
        M_848x480p59 = 5,
        M_960x600p59 = 6,
        M_1024x768p59 = 7,
        M_1152x864p59 = 8,
        M_1176x664p59 =9,
        M_1280x720p50 = 10,
        M_1280x720p59 = 11,
        M_1280x768p59 =12,
        M_1280x800p59 =13,
        M_1280x960p59 =14,
        M_1280x1024p60 =15,
        M_1360x768p60 =16,
        M_1366x768p60 =17,
        M_1440x900p59 =18,
        M_1600x900p59 =19,
        M_1600x1200p59 =20,
        M_1680x1050p59 = 21,
        M_1768x992p59 = 22,
        M_1920x1080p24 = 23,
        M_1920x540i50 =24,
        M_1920x1080p50 =25,
        M_1920x540i60 =26,
        M_1920x1080p59 =27,
        M_1920x1200p59 = 28,
        /// <summary>
        /// Used for any mode not in the fixed list above.
        /// </summary>
        Custom = 29
    }
}
