/*
 * Presents one VlcpHdmiPort to the user interface as display strings. Enum fields are turned into
 * text through fixed lookup dictionaries, and the raw refresh-rate value is converted to a whole
 * number of Hz. The getters read the port each time they are called, so after the port data
 * change, RefreshProperties raises change notifications for every displayed property except
 * PortType.
 */
using System;
using System.Collections.Generic;

namespace ObvaVo.VLCP
{
    public class VlcpHdmiPortViewModel : BasicViewModel
    {
        public VlcpDeviceViewModel DeviceVM { get; set; }
        public CoreModule Core { get; set; }
        VlcpHdmiPort Port { get; set; }

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException for any enum value not listed, so a
        /// new enum member needs an entry in the matching dictionary.
        /// </summary>
        Dictionary<EHdmiPortType, String> HdmiPortTypeDict = 
            new Dictionary<EHdmiPortType, String>() 
            {
                { EHdmiPortType.TX_Input, "VGTX HDMI Input" },
                { EHdmiPortType.TX_Output, "VGTX HDMI Local Output" },
                { EHdmiPortType.RX_Output, "VGRX HDMI Output" }
            };
        Dictionary<EScanMode, String> ScanModeDict =
            new Dictionary<EScanMode, String>()
            {
                { EScanMode.Interlace, "Interlace" },
                { EScanMode.Progressive, "Progressive" }
            };
        Dictionary<EScaling, String> ScalingDict =
            new Dictionary<EScaling, String>()
            {
                { EScaling.None, "None" },
                { EScaling.Fill, "Fill" },
                { EScaling.Zoom, "Zoom" }
            };

        public string PortType { get { return HdmiPortTypeDict[Port.PortType]; } }
        public string MonitorName { get { return Port.MonitorName; } }
        public string ModeResolution { get 
            { 
                if (Port.RefreshRate == 0)
                    return "Unknown";

                // RefreshRate is divided into 100000000. The division is done in floating point
                // and the result is rounded, so 1666667 gives 60. A zero value is answered with
                // "Unknown" above, which also avoids dividing by zero.
                double refreshRate = 100000000.0 / Port.RefreshRate;
                // For example, width 1280, height 720, RefreshRate 2000000 and Bpp 24 give
                // "1280x720@50Hz (24bpp)".
                return string.Format("{0}x{1}@{2}Hz ({3}bpp)", 
                    Port.HorizontalRes, Port.VerticalRes, (int)Math.Round(refreshRate), Port.Bpp); 
            } 
        }
        public string ScanMode { get { return ScanModeDict[Port.ScanMode]; } }
        public string Scaling { get { return ScalingDict[Port.Scaling]; } }
        /// <summary>
        /// False is shown as "No" and true as "Yes".
        /// </summary>
        public string HdcpRequired { get { return Port.HdcpRequired == false ? "No" : "Yes"; } }


        public VlcpHdmiPortViewModel(VlcpDeviceViewModel deviceVM, CoreModule core, VlcpHdmiPort port)
        {
            DeviceVM = deviceVM;
            Core = core;
            Port = port;
        }

        public void RefreshProperties()
        {
            NotifyPropertyChanged("MonitorName");
            NotifyPropertyChanged("ModeResolution");
            NotifyPropertyChanged("ScanMode");
            NotifyPropertyChanged("Scaling");
            NotifyPropertyChanged("HdcpRequired");
        }
    }
}
