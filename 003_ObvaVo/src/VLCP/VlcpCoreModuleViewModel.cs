/*
 * Wraps a CoreModule for WPF binding: it turns the device's LED status enums into flash patterns,
 * colors and description text, mirrors the mute color channels into a brush, and builds child view
 * models for the optical and HDMI ports. The CoreModule passed to the constructor is the shared
 * state: every getter computes its value from it when read, and setters write straight into it.
 * RefreshData asks the device to update each status group, passing the BackgroundWorker through.
 * RefreshProperties then raises PropertyChanged on this object and on the child view models so
 * bindings read the getters again. ApplyCommand runs named device actions, and ResetData reuses
 * its video-reset branch.
 */
namespace ObvaVo.VLCP
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;

    /// <summary>
    /// View model for the core module's "Video Settings" page, reached through the base class's
    /// refresh, apply and reset overrides.
    /// </summary>
    public class VlcpCoreModuleViewModel : VlcpModuleViewModel
    {
        #region All Members and Properties

        //1.  Constructor
        public VlcpCoreModuleViewModel(VlcpViewModel vvm, VlcpDeviceViewModel deviceVM, CoreModule device)
            : base(vvm, deviceVM, device)
        {
            // The optical port collection is filled only here, so it matches the device's port
            // list as it was at construction; every port view model shares the same device view
            // model and device.
            this.OpticalPorts = new AsyncObservableCollection<VlcpOpticalPortViewModel>();
            foreach (VlcpOpticalPort op in device.OpticalPorts)
            {
                this.OpticalPorts.Add(new VlcpOpticalPortViewModel(deviceVM, device, op));
            }

            this.HdmiPorts = new AsyncObservableCollection<VlcpHdmiPortViewModel>();
            // HDMI ports come from the optional video module. Without one, HdmiPorts stays an
            // empty collection rather than null, so bindings and RefreshProperties can still
            // iterate it.
            if (device.Video != null)
            {
                { 
                    foreach (VlcpHdmiPort hdmip in device.Video.HdmiPorts)
                    { 
                        this.HdmiPorts.Add(new VlcpHdmiPortViewModel(deviceVM, device, hdmip));
                    }
                }
            }
        }

        // 2. Exposing core device
        public CoreModule CoreDevice { get { return this.Device as CoreModule; } }

        // 3. Implementing abstract property from the VlcpModuleViewModel class. 
        public override string ModuleName { get { return "Video Settings"; } }

        // 4.  Port view models
        public AsyncObservableCollection<VlcpOpticalPortViewModel> OpticalPorts { get; set; }
        public AsyncObservableCollection<VlcpHdmiPortViewModel> HdmiPorts { get; set; }

        // 5. Relay command of the button of the view
        private RelayCommand _ButtonF1;
        private RelayCommand _ButtonF2;

        // 6. Goupl of boolean properties to use for the visibility of the view elements
        public override bool Supported { get { return true; } }

        // 7. Property related to a component of the device

        public string SystemStatus 
        {
            get
            {
                // Only Ok, NoVideo and HdcpRequired have text in SystemStatusDict. Any other
                // EVlcpDeviceSystemStatus value makes the dictionary indexer throw
                // KeyNotFoundException.
                return this.SystemStatusDict[this.CoreDevice.SystemStatus];
            }
        } 

        // 8.  Flashing colored shapes for the device components

        public UI.EFlashPattern VidStatusFlash
        {
            get
            {
                // The pattern follows the enum naming. "_Fl_" states, where no local monitor is
                // detected, fast-flash; the other lit states are steady. For example,
                // Green_Fl_YesSource_NoLocal gives FastFlash, while Green_YesSource_YesLocal gives
                // On. Unknown values fall back to Off, the same as NoVideoModule.
                switch (this.CoreDevice.VideoStatus)
                {
                    case CoreModule.EVideoStatus.NoVideoModule: return UI.EFlashPattern.Off;
                    case CoreModule.EVideoStatus.Green_YesSource_YesLocal: return UI.EFlashPattern.On;
                    case CoreModule.EVideoStatus.Green_Fl_YesSource_NoLocal: return UI.EFlashPattern.FastFlash;
                    case CoreModule.EVideoStatus.Amber_NoSource_YesLocal: return UI.EFlashPattern.On;
                    case CoreModule.EVideoStatus.Amber_Fl_NoSource_NoLocal: return UI.EFlashPattern.FastFlash;
                    case CoreModule.EVideoStatus.Red_WrongVideoModule: return UI.EFlashPattern.On;
                    default: return UI.EFlashPattern.Off;
                }
            }
        }
        public Color VidStatusColor
        {
            get
            {
                // Both amber states are drawn with Colors.Yellow. Black stands for "off" and is
                // also the fallback for unknown values, so it pairs with the Off flash pattern
                // above.
                switch (this.CoreDevice.VideoStatus)
                {
                    case CoreModule.EVideoStatus.NoVideoModule: return Colors.Black;
                    case CoreModule.EVideoStatus.Green_YesSource_YesLocal: return Colors.Green;
                    case CoreModule.EVideoStatus.Green_Fl_YesSource_NoLocal: return Colors.Green;
                    case CoreModule.EVideoStatus.Amber_NoSource_YesLocal: return Colors.Yellow;
                    case CoreModule.EVideoStatus.Amber_Fl_NoSource_NoLocal: return Colors.Yellow;
                    case CoreModule.EVideoStatus.Red_WrongVideoModule: return Colors.Red;
                    default: return Colors.Black;
                }
            }
        }
        public string VidStatusDescription
        {
            get
            {
                // The default text repeats the NoVideoModule text, so an unrecognised status reads
                // as if no video module were present.
                switch (this.CoreDevice.VideoStatus)
                {
                    case CoreModule.EVideoStatus.NoVideoModule: return "No video module detected";
                    case CoreModule.EVideoStatus.Green_YesSource_YesLocal: return "Video source detected (local out monitor detected)";
                    case CoreModule.EVideoStatus.Green_Fl_YesSource_NoLocal: return "Video source detected (local out monitor not detected)";
                    case CoreModule.EVideoStatus.Amber_NoSource_YesLocal: return "No video source detected (local out monitor detected)";
                    case CoreModule.EVideoStatus.Amber_Fl_NoSource_NoLocal: return "No video source detected";
                    case CoreModule.EVideoStatus.Red_WrongVideoModule: return "Wrong video module for this device firmware (RX video module on TX core or TX video module on RX core?)";
                    default: return "No video module detected";
                }
            }
        }
        public UI.EFlashPattern PwrStatusFlash
        {
            get
            {
                // Power has three states. Only the backup-firmware state flashes, and it also
                // turns red in PwrStatusColor; unknown values are treated as Off.
                switch (this.CoreDevice.PowerStatus)
                {
                    case CoreModule.EPowerStatus.Off: return UI.EFlashPattern.Off;
                    case CoreModule.EPowerStatus.Green_On: return UI.EFlashPattern.On;
                    case CoreModule.EPowerStatus.Red_Fl_BackupFirmare: return UI.EFlashPattern.FastFlash;
                    default: return UI.EFlashPattern.Off;
                }
            }
        }
        public Color PwrStatusColor
        {
            get
            {
                switch (this.CoreDevice.PowerStatus)
                {
                    case CoreModule.EPowerStatus.Off: return Colors.Black;
                    case CoreModule.EPowerStatus.Green_On: return Colors.Green;
                    case CoreModule.EPowerStatus.Red_Fl_BackupFirmare: return Colors.Red;
                    default: return Colors.Black;
                }
            }
        }
        public string PwrStatusDescription
        {
            get
            {
                switch (this.CoreDevice.PowerStatus)
                {
                    // The Off text covers both a powered-down unit and a broken fiber link,
                    // because the enum does not tell them apart.
                    case CoreModule.EPowerStatus.Off: return "Unit not detected (powered off or fiber connection broken)";
                    case CoreModule.EPowerStatus.Green_On: return "Unit powered";
                    case CoreModule.EPowerStatus.Red_Fl_BackupFirmare: return "Unit is using backup firmware. Please update to latest firmware.";
                    default: return "Unit not detected (powered off or fiber connection broken)";
                }
            }
        }
        public UI.EFlashPattern AuxStatusFlash
        {
            get
            {
                // Aux status follows the same scheme as power: off and black when absent, steady
                // green when available, fast-flashing red for a wrong module.
                switch (this.CoreDevice.AuxStatus)
                {
                    case CoreModule.EAuxStatus.Off_NotPresent: return UI.EFlashPattern.Off;
                    case CoreModule.EAuxStatus.Green_Available: return UI.EFlashPattern.On;
                    case CoreModule.EAuxStatus.Red_Fl_WrongModule: return UI.EFlashPattern.FastFlash;
                    default: return UI.EFlashPattern.Off;
                }
            }
        }
        public Color AuxStatusColor
        {
            get
            {
                switch (this.CoreDevice.AuxStatus)
                {
                    case CoreModule.EAuxStatus.Off_NotPresent: return Colors.Black;
                    case CoreModule.EAuxStatus.Green_Available: return Colors.Green;
                    case CoreModule.EAuxStatus.Red_Fl_WrongModule: return Colors.Red;
                    default: return Colors.Black;
                }
            }
        }
        public string AuxStatusDescription
        {
            get
            {
                switch (this.CoreDevice.AuxStatus)
                {
                    case CoreModule.EAuxStatus.Off_NotPresent: return "Auxiliary module no present";
                    case CoreModule.EAuxStatus.Green_Available: return "Auxiliary module present";
                    case CoreModule.EAuxStatus.Red_Fl_WrongModule: return "Auxiliary module not compatible with this core module.";
                    default: return "Auxiliary module no present";
                }
            }
        }

        // 9. Mute Properties
        public int MuteRed
        {
            get
            {
                return this.CoreDevice.MuteRed;
            }

            set
            {
                // The value is only stored on CoreDevice here; the ApplyMute command is what calls
                // MuteVideo. MuteColor is notified as well, so the color swatch follows each
                // channel edit.
                this.CoreDevice.MuteRed = value;
                this.NotifyPropertyChanged("MuteRed");
                this.NotifyPropertyChanged("MuteColor");
            }
        }
        public bool IsMute
        {
            get
            {
                return this.CoreDevice.IsMute;
            }

            set
            {
                // IsMute does not notify MuteColor, because the brush depends only on the three
                // channel values.
                this.CoreDevice.IsMute = value;
                this.NotifyPropertyChanged("IsMute");
            }
        }
        public int MuteGreen
        {
            get
            {
                return this.CoreDevice.MuteGreen;
            }

            set
            {
                this.CoreDevice.MuteGreen = value;
                this.NotifyPropertyChanged("MuteGreen");
                this.NotifyPropertyChanged("MuteColor");
            }
        }
        private int _MuteBlue { get; set; }
        public int MuteBlue
        {
            get
            {
                return this.CoreDevice.MuteBlue;
            }

            set
            {
                this.CoreDevice.MuteBlue = value;
                this.NotifyPropertyChanged("MuteBlue");
                this.NotifyPropertyChanged("MuteColor");
            }
        }
        private SolidColorBrush _MuteColor { get; set; }
        public SolidColorBrush MuteColor
        {
            get
            {
                // A single brush is created on the first read and then has its Color replaced on
                // every later read, so bound elements keep the same brush object. Each int channel
                // is cast to byte; with the default unchecked arithmetic, 255,0,0 gives pure red
                // and 256 wraps to 0.
                if (this._MuteColor == null) { this._MuteColor = new SolidColorBrush(Color.FromRgb((byte)this.MuteRed, (byte)this.MuteGreen, (byte)this.MuteBlue)); }
                this._MuteColor.Color = Color.FromRgb((byte)this.MuteRed, (byte)this.MuteGreen, (byte)this.MuteBlue);
                return this._MuteColor;
            }
        }

        // 10. Visibility of the optical port LEDs
        private bool _ShowOpticalLeds { get; set; }
        public bool ShowOpticalLeds
        {
            get
            {
                return this._ShowOpticalLeds;
            }
            set
            {
                // This flag is local view state with no device counterpart, so RefreshProperties
                // does not notify it.
                this._ShowOpticalLeds = value;
                this.NotifyPropertyChanged("ShowOpticalLeds");
            }
        }

        // 11. status of the button on the view
        private bool _ShowF1Bar { get; set; }
        public bool ShowF1Bar
        {
            get
            {
                return this._ShowF1Bar;
            }
            set
            {
                // ShowF1Visibility is derived from this flag, so it is notified alongside it;
                // otherwise the bar would not appear or disappear when the flag changes.
                this._ShowF1Bar = value;
                this.NotifyPropertyChanged("ShowF1Bar");
                this.NotifyPropertyChanged("ShowF1Visibility");
            }
        }
        public Visibility ShowF1Visibility
        {
            get
            {
                // Collapsed, unlike Hidden, removes the bar from WPF layout, so it takes no space
                // while the flag is false.
                if (this.ShowF1Bar == false) { return Visibility.Collapsed; }
                else { return Visibility.Visible; };
            }
        }
        private bool _ShowF2Bar { get; set; }
        public bool ShowF2Bar
        {
            get
            {
                return this._ShowF2Bar;
            }
            set
            {
                // Mirrors ShowF1Bar: the flag and its derived Visibility are notified together.
                this._ShowF2Bar = value;
                this.NotifyPropertyChanged("ShowF2Bar");
                this.NotifyPropertyChanged("ShowF2Visibility");
            }
        }
        public Visibility ShowF2Visibility
        {
            get
            {
                if (this.ShowF2Bar == false) { return Visibility.Collapsed; }
                else { return Visibility.Visible; };
            }
        }

        // 12. Property of the monitor 
        public string MonitorName
        {
            get
            {
                // The monitor name is taken from the first HDMI port whose type is an output,
                // either RX_Output or TX_Output. The result is an empty string when there is no
                // video module or no output port.
                if (this.CoreDevice.Video == null) { return ""; }
                VlcpHdmiPort hdmiPort = this.CoreDevice.Video.HdmiPorts.FirstOrDefault(item => item.PortType == EHdmiPortType.RX_Output || item.PortType == EHdmiPortType.TX_Output);
                if (hdmiPort != null) { return hdmiPort.MonitorName; }
                return "";
            }
        }

        // 13. Selected source and video input 
        public string SelectedVideoInput
        {
            get
            {
                if (this.CoreDevice.Video != null)
                {
                    // Only HDMI and DVI have labels. Any other ESelectedPort value, or a missing
                    // video module, gives an empty string.
                    switch (this.CoreDevice.Video.SelectedPort)
                    {
                        case VideoModule.ESelectedPort.HDMI: return "HDMI";
                        case VideoModule.ESelectedPort.DVI: return "DVI";
                    }
                }
                return "";
            }
        }
        public bool IsWallPlateDaisyChainingEnabled
        {
            get
            {
                // The getter reports false without a video module, so a bound checkbox shows
                // unchecked instead of failing.
                if (this.CoreDevice.Video == null) { return false; }
                return this.CoreDevice.Video.WallPlateDaisyChainingEnabled;
            }
            set
            {
                // The setter reads CoreDevice.Video without a null check, so it expects a video
                // module to be present. It writes and notifies only when the value actually
                // changes, which stops a two-way binding from re-raising PropertyChanged for the
                // same value.
                if (this.CoreDevice.Video.WallPlateDaisyChainingEnabled != value)
                {
                    this.CoreDevice.Video.WallPlateDaisyChainingEnabled = value;
                    this.NotifyPropertyChanged("IsWallPlateDaisyChainingEnabled");
                }
            }
        }

        // 14. Program Status dictionaries 
        private System.Collections.Generic.Dictionary<ObvaVo.VLCP.CoreModule.EVlcpDeviceSystemStatus, string> SystemStatusDict = new System.Collections.Generic.Dictionary<ObvaVo.VLCP.CoreModule.EVlcpDeviceSystemStatus, string>()
        {
            { CoreModule.EVlcpDeviceSystemStatus.Ok, "OK" },
            { CoreModule.EVlcpDeviceSystemStatus.NoVideo, "No Video" },
            { CoreModule.EVlcpDeviceSystemStatus.HdcpRequired, "HDCP Required (Device not authenticated)" },
        };

        #endregion

        #region Button ICommands

        public ICommand ButtonF1
        {
            get
            {
                // The command is created on first access, and the same instance is returned
                // afterwards. CanExecute always returns true, so the button is never disabled;
                // each execution flips ShowF1Bar, whose setter updates the bar's visibility.
                if (this._ButtonF1 == null)
                {
                    this._ButtonF1 = new RelayCommand(param =>
                    {
                        this.ShowF1Bar = !this.ShowF1Bar;
                    },
                    param => { return true; }
                    );
                }
                return this._ButtonF1;
            }
        }
        public ICommand ButtonF2
        {
            get
            {
                if (this._ButtonF2 == null)
                {
                    // Same lazy pattern as ButtonF1, toggling ShowF2Bar instead.
                    this._ButtonF2 = new RelayCommand(param =>
                    {
                        this.ShowF2Bar = !this.ShowF2Bar;
                    },
                    param => { return true; }
                    );
                }
                return this._ButtonF2;
            }
        }

        #endregion

        // 15. Test flash pattern, set from the command parameter naming the pattern
        private UI.EFlashPattern _TestFlash;
        private RelayCommand _ApplyFlashStyle;
        public ICommand ApplyFlashStyle
        {
            get
            {
                if (this._ApplyFlashStyle == null)
                {
                    this._ApplyFlashStyle = new RelayCommand(
                        param =>
                        {
                            UI.EFlashPattern e;
                            // The command parameter must be a string naming an EFlashPattern
                            // member, for example "FastFlash". A string that does not parse leaves
                            // TestFlash unchanged. A parameter that is not a string fails the
                            // (string) cast before parsing is attempted.
                            if (Enum.TryParse((string)param, out e))
                            {
                                this.TestFlash = e;
                            }
                        },
                        param => { return true; }
                    );
                }
                return this._ApplyFlashStyle;
            }
        }
        public UI.EFlashPattern TestFlash
        {
            get
            {
                return _TestFlash;
            }
            set
            {
                // TestFlash is view-only state used to try out flash patterns; nothing here sends
                // it to the device.
                this._TestFlash = value;
                this.NotifyPropertyChanged("TestFlash");
            }
        }

        // 16. Basic refresh method.
        protected override void RefreshData(BackgroundWorker bw)
        {
            // Each Update call refreshes one group of device state: LEDs, optical ports, button
            // lock, mute, system status and video. The values the getters read later come from
            // these calls, so a getter whose source is not updated here keeps showing its earlier
            // value.
            this.CoreDevice.UpdateLedStatus(bw);
            this.CoreDevice.UpdateOpticalPorts(bw);
            this.CoreDevice.UpdateButtonsLock(bw);
            this.CoreDevice.UpdateMute(bw);
            this.CoreDevice.UpdateSystemStatus(bw);
            this.CoreDevice.UpdateSystemStatus(bw);
            this.CoreDevice.UpdateVideo(bw);
        }
        
        // 17 Applies command through the image objects or the combobox/listbox
        protected override void ApplyCommand(string commandName, BackgroundWorker bw)
        {
            // Commands are matched by exact name. Any other name does nothing.
            switch (commandName)
            {
                case "ApplyMute":
                    // Sends the mute settings already stored on CoreDevice by the IsMute and
                    // channel setters.
                    this.CoreDevice.MuteVideo(bw);
                    break;
                case "ResetVideoSettings":
                    // After the video-settings reset, the worker thread pauses for one second
                    // before the device state is read back group by group.
                    this.CoreDevice.Reset(VlcpDevice.EVlcpResetType.Video_Settings, bw);
                    System.Threading.Thread.Sleep(1000);
                    this.CoreDevice.UpdateVideo(bw);
                    this.CoreDevice.UpdateButtonsLock(bw);
                    this.CoreDevice.UpdateLedStatus(bw);
                    this.CoreDevice.UpdateMute(bw);
                    // The mute channels are zeroed locally after UpdateMute, so the view model
                    // shows a black mute color whatever UpdateMute read back.
                    this.CoreDevice.MuteGreen = 0;
                    this.CoreDevice.MuteBlue = 0;
                    this.CoreDevice.MuteRed = 0;
                    this.CoreDevice.UpdateOpticalPorts(bw);
                    this.CoreDevice.UpdateSystemStatus(bw);
                    break;
                case "ToggleWallPlateInput":
                    // Both wall-plate toggles use CoreDevice.Video without a null check, so they
                    // need a video module to be present.
                    this.CoreDevice.Video.ToggleWallPlateInput(bw);
                    break;
                case "ToggleWallPlateDaisyChaining":
                    this.CoreDevice.Video.ToggleWallPlateDaisyChaining(bw);
                    break;
            }
        }
        protected override void ResetData(BackgroundWorker bw)
        {
            // A module reset is the same operation as the ResetVideoSettings command, so both
            // paths share one sequence.
            this.ApplyCommand("ResetVideoSettings", bw); // see N.17 above ApplyCommand
        }

        // 18. Method that enables the NotifyProproertyChnaged on all the components of the device, instead of just on the mail device
        public override void RefreshProperties()
        {
            // Child view models refresh first, then this object's computed properties. Each name
            // below matches a getter that reads CoreDevice, so a new device-backed property needs
            // its name added here, or its binding will not update after a refresh.
            foreach (VlcpOpticalPortViewModel op in this.OpticalPorts)
            {
                op.RefreshProperties();
            }
            // The HDMI loop is skipped without a video module; HdmiPorts would be empty in that
            // case anyway, since the constructor fills it only when Video is non-null.
            if (this.CoreDevice.Video != null)
            {
                foreach (VlcpHdmiPortViewModel hdmip in this.HdmiPorts)
                {
                    hdmip.RefreshProperties();
                }
            }
            // The device's settings module view model, when present, is refreshed here too, so one
            // call updates every part of the device's UI.
            if (this.DeviceVM.SettingsModuleVM != null)
            {
                this.DeviceVM.SettingsModuleVM.RefreshProperties();
            }
            // ShowF1Bar, ShowF2Bar, ShowOpticalLeds and TestFlash are left out of this list
            // because they hold local state whose setters already raise their own notifications.
            this.NotifyPropertyChanged("IsMute");
            this.NotifyPropertyChanged("MuteRed");
            this.NotifyPropertyChanged("MuteGreen");
            this.NotifyPropertyChanged("MuteBlue");
            this.NotifyPropertyChanged("MuteColor");
            this.NotifyPropertyChanged("Supported");
            this.NotifyPropertyChanged("VidStatusColor");
            this.NotifyPropertyChanged("VidStatusFlash");
            this.NotifyPropertyChanged("AuxStatusColor");
            this.NotifyPropertyChanged("AuxStatusFlash");
            this.NotifyPropertyChanged("PwrStatusColor");
            this.NotifyPropertyChanged("PwrStatusFlash");
            this.NotifyPropertyChanged("MonitorName");
            this.NotifyPropertyChanged("SystemStatus");
            this.NotifyPropertyChanged("VidStatusDescription");
            this.NotifyPropertyChanged("PwrStatusDescription");
            this.NotifyPropertyChanged("AuxStatusDescription");
            this.NotifyPropertyChanged("SelectedVideoInput");
            this.NotifyPropertyChanged("IsWallPlateDaisyChainingEnabled");
        }
       
    }
}
