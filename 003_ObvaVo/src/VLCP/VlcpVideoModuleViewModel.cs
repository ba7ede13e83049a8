/*
 * View model for the video module of one VLCP device, exposing its port lists, status indicators
 * and mute settings to the WPF view. The Refresh command reads the device's address and video
 * state on a background task. Afterwards, on the captured UI context, it rebuilds the port
 * collections and raises change notifications through RefreshProperties. The status properties
 * turn the device's video, power and aux enums into a flash pattern, a color and a text each.
 * ApplyMute sends this module's mute color and state either to the selected remote or custom
 * devices or to this device alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObvaVo;
using ObvaVo.UI;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Microsoft.Win32;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Threading;
using System.Threading.Tasks;
using Ionic.Zip;

namespace ObvaVo.VLCP
{
    public class VlcpVideoModuleViewModel : VlcpModuleViewModel
    {
        private RelayCommand _Refresh;
        public override ICommand Refresh
        {
            get
            {
                if (_Refresh == null)
                {
                    // Created once and reused on later reads. IsBusy is set before the task starts
                    // and cleared only in the continuation, so it stays on for the whole refresh,
                    // whether the task faults or not.
                    _Refresh = new RelayCommand((param) =>
                    {                        
                        Vvm.IsBusy = true;
                        // The device calls run on a thread-pool thread. Only the continuation,
                        // which is scheduled on the synchronization context captured when the
                        // command ran, touches the collections and flags.
                        Task.Factory.StartNew(() =>
                        {
                            // Every device access is wrapped in VlcpBegin and VlcpEnd on the
                            // parent's connection; VlcpEnd runs even if an exception escapes.
                            Device.Vlcp.VlcpBegin(Vvm.Comm);
                            try
                            {
                                //Update root device
                                Device.TagAddress();
                                Device.UpdateVideo();
                            }
                            finally
                            {
                                Device.Vlcp.VlcpEnd();
                            }
                        }).ContinueWith((t) =>
                        {
                            // A fault is logged, but the continuation still rebuilds the
                            // properties from whatever the device model holds and sets Initialized
                            // to true.
                            if (t.IsFaulted)
                                Vvm.DisplayAndLog(LogEntryStatus.Error, "Unable to refresh video: {0}", t.Exception.GetBaseException().Message);
                            RefreshProperties();

                            //Set the initialized flags to true
                            Initialized = true;

                            Vvm.IsBusy = false;
                        }, TaskScheduler.FromCurrentSynchronizationContext());
                    },
                        (param) => 
                        {
                            // The command can execute only while the device's user address differs
                            // from the literal "---".
                            return Device.DeviceUserAddress != "---";
                        });
                }

                return _Refresh;
            }
        }


        public override string ModuleName
        {
            get
            {
                return "Video Settings";
            }
        }
        
        /// <summary>Collection of Optical Ports</summary>
        public AsyncObservableCollection<VlcpOpticalPortViewModel> OpticalPorts { get; set; }
        /// <summary>Collection of HDMI Ports</summary>
        public AsyncObservableCollection<VlcpHdmiPortViewModel> HdmiPorts { get; set; }

        public override bool Supported
        {
            get 
            {
                // True when the last refresh found at least one optical or HDMI port. Before any
                // refresh both collections are empty, so this is false.
                return OpticalPorts.Count() > 0 || HdmiPorts.Count() > 0; 
            }
        }

        private string _NewDeviceAddresses { get; set; }
        /// <summary>
        /// The setter raises the notification on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        public string NewDeviceAddresses
        {
            get
            {
                return _NewDeviceAddresses;
            }
            set
            {
                _NewDeviceAddresses = value;
                NotifyPropertyChanged("NewDeviceAddresses");
            }
        }

        /// <summary>A dictionary to map the Device.SystemStatus enumeration to a readable description (string)</summary>
        private Dictionary<EVlcpDeviceSystemStatus, String> SystemStatusDict = new Dictionary<EVlcpDeviceSystemStatus, string> 
            { 
                { EVlcpDeviceSystemStatus.Ok, "OK" },
                { EVlcpDeviceSystemStatus.NoVideo, "No Video" },
                { EVlcpDeviceSystemStatus.HdcpRequired, "HDCP Required (Device not authenticated)" }
            };

        /// <summary>
        /// A readable description of the system status provided by the Device.SystemStatus enumeration
        /// </summary>
        /// <remarks>The description is mapped by the SystemStatusDict dictionary</remarks>
        public string SystemStatus
        {
            get
            {
                // Only Ok, NoVideo and HdcpRequired have entries; any other SystemStatus value
                // makes the Dictionary indexer throw KeyNotFoundException.
                return SystemStatusDict[Device.SystemStatus];
            }
        }

        #region Video, power, and aux status
        /// <summary>Flash Pattern for VidStatus property</summary>
        public EFlashPattern VidStatusFlash
        {
            get
            {
                // Within each green or amber pair, the ..._YesLocal value returns On and the
                // ..._Fl_... value returns FastFlash. For example, Amber_Fl_NoSource_NoLocal fails
                // the equality test and returns FastFlash. NoVideoModule and any unlisted value
                // give Off.
                switch (Device.VideoStatus)
                {
                    case EVideoStatus.Green_YesSource_YesLocal:
                    case EVideoStatus.Green_Fl_YesSource_NoLocal:
                        if (Device.VideoStatus == EVideoStatus.Green_YesSource_YesLocal) return EFlashPattern.On;
                        else return EFlashPattern.FastFlash;

                    case EVideoStatus.Amber_NoSource_YesLocal:
                    case EVideoStatus.Amber_Fl_NoSource_NoLocal:
                        if (Device.VideoStatus == EVideoStatus.Amber_NoSource_YesLocal) return EFlashPattern.On;
                        else return EFlashPattern.FastFlash;

                    case EVideoStatus.Red_WrongVideoModule:
                        return EFlashPattern.On;

                    case EVideoStatus.NoVideoModule:
                    default:
                        return EFlashPattern.Off;
                }
            }
        }

        /// <summary>Color property for VidStatus</summary>
        public Color VidStatusColor
        {
            get
            {
                // Both green states map to Green and both amber states to Yellow; the flashing
                // difference is carried only by VidStatusFlash.
                switch (Device.VideoStatus)
                {
                    case EVideoStatus.Green_YesSource_YesLocal:
                    case EVideoStatus.Green_Fl_YesSource_NoLocal:
                        return Colors.Green;

                    case EVideoStatus.Amber_NoSource_YesLocal:
                    case EVideoStatus.Amber_Fl_NoSource_NoLocal:
                        return Colors.Yellow;

                    case EVideoStatus.Red_WrongVideoModule:
                        return Colors.Red;

                    case EVideoStatus.NoVideoModule:
                    default:
                        return Colors.Black;

                }
            }
        }

        public string VidStatusDescription
        {
            get
            {
                // NoVideoModule and any value not listed above fall through to the same text.
                switch (Device.VideoStatus)
                {
                    case EVideoStatus.Green_YesSource_YesLocal:
                        return "Video source detected (local out monitor detected)";

                    case EVideoStatus.Green_Fl_YesSource_NoLocal:
                        return "Video source detected (local out monitor not detected)";

                    case EVideoStatus.Amber_NoSource_YesLocal:
                        return "No video source detected (local out monitor detected)";

                    case EVideoStatus.Amber_Fl_NoSource_NoLocal:
                        return "No video source detected";

                    case EVideoStatus.Red_WrongVideoModule:
                        return "Wrong video module for this device firmware (RX video module on TX core or TX video module on RX core?)";

                    case EVideoStatus.NoVideoModule:
                    default:
                        return "No video module detected";
                }
            }
        }

        /// <summary>Flash Pattern for PwrStatus property</summary>
        public EFlashPattern PwrStatusFlash
        {
            get
            {
                // The default label shares the Off case, so any PowerStatus other than Green_On or
                // Red_Fl_BackupFirmare is shown as Off; the color and description getters below
                // use the same mapping.
                switch (Device.PowerStatus)
                {
                    case EPowerStatus.Green_On: return EFlashPattern.On;
                    case EPowerStatus.Red_Fl_BackupFirmare: return EFlashPattern.FastFlash;

                    default:
                    case EPowerStatus.Off: return EFlashPattern.Off;
                }
            }
        }

        /// <summary>Color property for PwrStatus</summary>
        public Color PwrStatusColor
        {
            get
            {
                switch (Device.PowerStatus)
                {
                    case EPowerStatus.Green_On: return Colors.Green;
                    case EPowerStatus.Red_Fl_BackupFirmare: return Colors.Red;

                    default:
                    case EPowerStatus.Off: return Colors.Black;

                }
            }
        }

        public string PwrStatusDescription
        {
            get
            {
                switch (Device.PowerStatus)
                {
                    case EPowerStatus.Green_On: return "Unit powered";
                    case EPowerStatus.Red_Fl_BackupFirmare: return "Unit is using backup firmware. Please update to latest firmware.";

                    default:
                    case EPowerStatus.Off: return "Unit not detected (powered off or fiber connection broken)";
                }
            }
        }

        /// <summary>Flash Pattern for AuxStatus property</summary>
        public EFlashPattern AuxStatusFlash
        {
            get
            {
                // As with power, unlisted AuxStatus values take the default label shared with
                // Off_NotPresent, in this getter and in the color and description getters below.
                switch (Device.AuxStatus)
                {
                    case EAuxStatus.Green_Available: return EFlashPattern.On;
                    case EAuxStatus.Red_Fl_WrongModule: return EFlashPattern.FastFlash;
                    default:
                    case EAuxStatus.Off_NotPresent: return EFlashPattern.Off;
                }
            }
        }

        /// <summary>Color property for AuxStatus property</summary>
        public Color AuxStatusColor
        {
            get
            {
                switch (Device.AuxStatus)
                {
                    case EAuxStatus.Green_Available: return Colors.Green;
                    case EAuxStatus.Red_Fl_WrongModule: return Colors.Red;
                    default:
                    case EAuxStatus.Off_NotPresent: return Colors.Black;
                }
            }
        }

        /// <summary>Aux Status Description</summary>
        public string AuxStatusDescription
        {
            get
            {
                switch (Device.AuxStatus)
                {
                    case EAuxStatus.Green_Available: return "Auxiliary module present";
                    case EAuxStatus.Red_Fl_WrongModule: return "Auxiliary module not compatible with this core module.";
                    default:
                    case EAuxStatus.Off_NotPresent: return "Auxiliary module no present";
                }
            }
        }

        #endregion

        #region Mute

        /// <summary>
        /// Each color channel setter writes to the device model and also notifies MuteColor, since
        /// that brush is rebuilt from all three channels on every read. MuteVideo is not called
        /// here; ApplyMute does that.
        /// </summary>
        public int MuteRed
        {
            get { return Device.MuteRed; }
            set
            {
                Device.MuteRed = value;
                NotifyPropertyChanged("MuteRed");

                NotifyPropertyChanged("MuteColor");
            }
        }

        /// <summary>
        /// Unlike the color channels, IsMute notifies only itself, because MuteColor does not read
        /// it.
        /// </summary>
        public bool IsMute
        {
            get { return Device.IsMute; }
            set
            {
                Device.IsMute = value;
                NotifyPropertyChanged("IsMute");
            }
        }

        public int MuteGreen
        {
            get { return Device.MuteGreen; }
            set
            {
                Device.MuteGreen = value;
                NotifyPropertyChanged("MuteGreen");

                NotifyPropertyChanged("MuteColor");
            }
        }

        private int _MuteBlue { get; set; }
        public int MuteBlue
        {
            get { return Device.MuteBlue; }
            set
            {
                Device.MuteBlue = value;
                NotifyPropertyChanged("MuteBlue");

                NotifyPropertyChanged("MuteColor");
            }
        }

        private SolidColorBrush _MuteColor { get; set; }
        /// <summary>
        /// One brush instance is kept and its Color is reassigned on each read, so a binding that
        /// holds the brush sees the new color. Each channel is cast to byte, which in an unchecked
        /// context keeps only the low 8 bits; for example, 300 becomes 44 and -1 becomes 255.
        /// </summary>
        public SolidColorBrush MuteColor
        {
            get
            {
                if (_MuteColor == null)
                {
                    _MuteColor = new SolidColorBrush(Color.FromRgb((byte)MuteRed, (byte)MuteGreen, (byte)MuteBlue));
                }

                _MuteColor.Color = Color.FromRgb((byte)MuteRed, (byte)MuteGreen, (byte)MuteBlue);

                return _MuteColor;
            }
        }


        private RelayCommand _ApplyMute;
        public ICommand ApplyMute
        {
            get
            {
                if (_ApplyMute == null)
                {
                    // Always executable. Like Refresh, it holds IsBusy for the whole background
                    // task and clears it in the UI-scheduled continuation.
                    _ApplyMute = new RelayCommand((param) =>
                    {
                        Vvm.IsBusy = true;

                        Task.Factory.StartNew(() =>
                        {
                            AsyncObservableCollection<VlcpDeviceViewModel> devices = null;

                            //Determine which set of remotes we are going to execute this
                            // command on
                            if (Vvm.IsRemoteSelected)
                            {
                                devices = Vvm.SelectedRemoteDevices;
                            }
                            else if (Vvm.IsCustomSelected)
                            {
                                devices = Vvm.SelectedCustomDevices;
                            }

                            Device.Vlcp.VlcpBegin(Vvm.Comm);
                            try
                            {
                                // An empty selected list is handled like no selection: only this
                                // device is tagged and muted.
                                if (devices != null && devices.Count() > 0)
                                {
                                    //Set the remote instructions
                                    foreach (VlcpDeviceViewModel d in devices)
                                    {
                                        //Get the corresponding module
                                        VlcpVideoModuleViewModel vm =
                                            (VlcpVideoModuleViewModel)d.Modules.FirstOrDefault(m => { return m is VlcpVideoModuleViewModel; });

                                        // Devices without a video module are skipped. For each
                                        // other device, TagAddress is called on it, this module's
                                        // IsMute and RGB values are copied onto its module, and
                                        // MuteVideo is sent. All targets share the one session
                                        // opened on this module's device. The 50 ms pause spaces
                                        // out consecutive devices, so ten targets add about half a
                                        // second.
                                        if (vm != null)
                                        {
                                            d.Device.TagAddress();

                                            vm.Device.IsMute = IsMute;
                                            vm.Device.MuteRed = MuteRed;
                                            vm.Device.MuteGreen = MuteGreen;
                                            vm.Device.MuteBlue = MuteBlue;

                                            vm.Device.MuteVideo();

                                            Thread.Sleep(50);
                                        }
                                    }
                                }
                                else
                                {
                                    Device.TagAddress();

                                    Device.MuteVideo();
                                }
                            }
                            finally
                            {
                                Device.Vlcp.VlcpEnd();
                            }
                        }).ContinueWith((t) =>
                        {
                            // The busy flag is cleared even when the background task faults,
                            // whose error is logged.
                            if (t.IsFaulted)
                                Vvm.DisplayAndLog(LogEntryStatus.Error, "Unable to apply mute: {0}", t.Exception.GetBaseException().Message);
                            Vvm.IsBusy = false;
                        }, TaskScheduler.FromCurrentSynchronizationContext());

                    },
                    (param) => { return true; });
                }

                return _ApplyMute;
            }
        }

        #endregion

        #region Constructors
        /// <summary>
        /// Constructor for VLCP view model
        /// </summary>
        /// <param name="vvm">Parent View Model (VlcpViewModel)</param>
        /// <param name="deviceVM">Associated VLCP device view model</param>
        /// <param name="device">Associated VLCP device</param>
        public VlcpVideoModuleViewModel(VlcpViewModel vvm, VlcpDeviceViewModel deviceVM, VlcpDevice device)
            : base(vvm, deviceVM, device)
        {
            // Both port collections start empty, so Supported and the bindings can read them
            // before the first Refresh fills them.
            OpticalPorts = new AsyncObservableCollection<VlcpOpticalPortViewModel>();
            HdmiPorts = new AsyncObservableCollection<VlcpHdmiPortViewModel>();
        }

        #endregion

        /// <summary>
        /// Refresh calls this from its continuation on the captured synchronization context. The
        /// port view models are rebuilt from scratch each time, so a reference to a port view model
        /// from before a refresh no longer belongs to these collections.
        /// </summary>
        public void RefreshProperties()
        {
            // Optical Ports
            OpticalPorts.Clear();

            foreach (VlcpOpticalPort port in Device.OpticalPorts)
            {
                OpticalPorts.Add(new VlcpOpticalPortViewModel(DeviceVM, Device, port));
            }

            // HDMI Ports
            HdmiPorts.Clear();

            foreach (VlcpHdmiPort port in Device.HdmiPorts)
            {
                HdmiPorts.Add(new VlcpHdmiPortViewModel(DeviceVM, port));
            }

            // These notifications make bindings re-read the mute values, Supported, and the color
            // and flash status properties from the device model.
            NotifyPropertyChanged("IsMute");
            NotifyPropertyChanged("MuteRed");
            NotifyPropertyChanged("MuteGreen");
            NotifyPropertyChanged("MuteBlue");
            NotifyPropertyChanged("MuteColor");

            NotifyPropertyChanged("Supported");

            NotifyPropertyChanged("VidStatusColor");
            NotifyPropertyChanged("VidStatusFlash");

            NotifyPropertyChanged("AuxStatusColor");
            NotifyPropertyChanged("AuxStatusFlash");

            NotifyPropertyChanged("PwrStatusColor");
            NotifyPropertyChanged("PwrStatusFlash");            
        }
    }
}
