/*
 * Wraps one VLCP device for a WPF view. It exposes the device's name and addresses as bindable
 * properties and builds a list of module view models that depends on the kind of device. Display
 * flags and labels are derived from that list and from the device. The constructor takes the
 * shared Vlcp and parent view model from the given VlcpViewModel and builds the modules at once.
 * The refresh command re-reads the device on a BackgroundWorker inside a VlcpBegin/VlcpEnd
 * session, drops this entry from the parent's device list if the device comes back null, and
 * otherwise rebuilds the modules when the worker completes. RefreshProperties then raises change
 * notifications so bindings re-read every derived value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Input;
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;
using ObvaVo.SydaLix.ViewModel;

namespace ObvaVo.VLCP
{
    public class VlcpDeviceViewModel : BasicViewModel
    {        
        /// <summary>
        /// Shared connection object taken from Vvm in the constructor; the refresh worker uses it
        /// for SetAddress, VlcpBegin, UpdateDevice and VlcpEnd.
        /// </summary>
        public Vlcp Vlcp;
        /// <summary>
        /// The refresh worker replaces this with whatever UpdateDevice returns, so every
        /// pass-through property below reads the new object after a refresh.
        /// </summary>
        public VlcpDevice Device;
      

        public VlcpViewModel Vvm { get; set; }
        public ValvalinViewModel Mvm { get; set; }
        /// <summary>
        /// Set to true by RefreshProperties; nothing in this class sets it back to false.
        /// </summary>
        public bool Initialized { get; set; }
        
        public string DeviceName
        {
            get
            {
                return Device.DeviceName;
            }
            set
            {
                Device.DeviceName = value;
                // DeviceNameLong embeds the name, so it is raised as well to keep both bindings in
                // step.
                NotifyPropertyChanged("DeviceName");
                NotifyPropertyChanged("DeviceNameLong");
            }
        }

        public string DeviceNameLong
        {
            get
            {
                // Joins name and user address, e.g. name "Hub" and user address "3" give "Hub
                // (3)".
                return Device.DeviceName + " (" + Device.DeviceUserAddress + ")";
            }
        }

        public string PhysicalAddress
        {
            get
            {
                return Device.DevicePhysicalAddress;
            }
            set
            {
                Device.DevicePhysicalAddress = value;
                NotifyPropertyChanged("PhysicalAddress");
            }
        }

        public string UserAddress
        {
            get
            {
                return Device.DeviceUserAddress;
            }
            set
            {
                Device.DeviceUserAddress = value;
                NotifyPropertyChanged("UserAddress");
            }
        }

        public bool IsRemote
        {
            get
            {
                return Device.Remote;
            }
        }

        /// <summary>
        /// Created once, then cleared and refilled in place by UpdateDeviceModules, so bindings
        /// keep the same collection instance.
        /// </summary>
        public AsyncObservableCollection<VlcpModuleViewModel> Modules { get; set; }

        private VlcpModuleViewModel _SelectedModule { get; set; }

        public VlcpModuleViewModel SelectedModule
        {
            get
            {
                return _SelectedModule;
            }
            set
            {
                _SelectedModule = value; NotifyPropertyChanged("SelectedModule");
            }
        }

        private bool _IsSelected { get; set; }

        public bool IsSelected
        {
            get
            {
                return _IsSelected;
            }
            set
            {
                // Besides IsSelected, this raises SelectionBrush, which is computed from
                // IsSelected on every read, and IsCurrent.
                _IsSelected = value; NotifyPropertyChanged("IsSelected"); NotifyPropertyChanged("SelectionBrush");NotifyPropertyChanged("IsCurrent");
            }
        }

        public VlcpCoreModuleViewModel CoreModuleVM
        {
            get
            {
                // Returns the first module of this type, or null when UpdateDeviceModules added
                // none; a non-core device, for example, gets no core module, so this yields null.
                // The accessors below follow the same pattern for their own types.
                return (from item in this.Modules where item is VlcpCoreModuleViewModel select item).FirstOrDefault() as VlcpCoreModuleViewModel;
            }
        }

        public VlcpEdidModeModuleViewModel EdidModuleVM
        {
            get
            {
                return (from item in this.Modules where item is VlcpEdidModeModuleViewModel select item).FirstOrDefault() as VlcpEdidModeModuleViewModel;
            }
        }

        public VlcpAudioModuleViewModel AudioModuleVM
        {
            get
            {
                return (from item in this.Modules where item is VlcpAudioModuleViewModel select item).FirstOrDefault() as VlcpAudioModuleViewModel;
            }
        }

        public VlcpProAudioViewModel ProAudioVM
        {
            get
            {
                return (from item in this.Modules where item is VlcpProAudioViewModel select item).FirstOrDefault() as VlcpProAudioViewModel;
            }
        }

        public VlcpRemoteRs232SettingsViewModel Rs232ModuleVM
        {
            get
            {
                return (from item in this.Modules where item is VlcpRemoteRs232SettingsViewModel select item).FirstOrDefault() as VlcpRemoteRs232SettingsViewModel;
            }
        }

        public VlcpScalerViewModel ScalerModuleVM
        {
            get
            {
                return (from item in this.Modules where item is VlcpScalerViewModel select item).FirstOrDefault() as VlcpScalerViewModel;
            }
        }

        public VlcpDeviceSettingsViewModel SettingsModuleVM
        {
            get
            {
                return (from item in this.Modules where item is VlcpDeviceSettingsViewModel select item).FirstOrDefault() as VlcpDeviceSettingsViewModel;
            }
        }
        
        public VlcpVgaViewModel VgaModuleVM
        {
            get
            {
                return (from item in this.Modules where item is VlcpVgaViewModel select item).FirstOrDefault() as VlcpVgaViewModel;
            }
        }

        public VlcpInfoViewModel InfoModuleVM
        {
            get
            {
                return (from item in this.Modules where item is VlcpInfoViewModel select item).FirstOrDefault() as VlcpInfoViewModel;
            }
        }


        public Visibility ShowLedVisibility
        {
            get
            {
                // Collapsed when there is no core module or its ShowOpticalLeds flag is off;
                // visible only when both hold.
                if(this.CoreModuleVM != null)
                {
                    if (this.CoreModuleVM.ShowOpticalLeds)
                    {
                        return Visibility.Visible;
                    }
                }

                return Visibility.Collapsed;
            }
        }        

        private Brush _SelectionBrush { get; set; }
        /// <summary>
        /// Recomputed on each read: the "Level2ItemActive" application resource when selected,
        /// transparent otherwise. FindResource throws if that key cannot be found.
        /// </summary>
        public Brush SelectionBrush
        {
            get
            {
                if (IsSelected)
                {
                    _SelectionBrush = (Brush)Application.Current.FindResource("Level2ItemActive");
                }
                else
                {
                    _SelectionBrush = Brushes.Transparent;
                }

                return _SelectionBrush;
            }
        }

        public bool IsCurrent
        {
            get
            {
                // True only for a remote device that is the very instance held as the parent's
                // SelectedDevice, compared by reference.
                return (this.IsRemote && this == Vvm.SelectedDevice);
            }
        }

        public string ProductFamily
        {
            get
            {
                // Non-core devices and core devices without a core module view model get an empty
                // string.
                if (this.IsCore == false) return "";
                if (this.CoreModuleVM == null) return "";

                // Checks run in a fixed order and the first true flag wins, so a device that
                // reported several flags would be labelled by the earliest; "VG" is the fallback
                // when none is set.
                if (this.IsRx2)
                {
                    return "RX2";
                }

                if (this.IsRx4)
                {
                    return "RX4";
                }

                if (this.IsTx2)
                {
                    return "TX2";
                }

                if (this.IsTx4)
                {
                    return "TX4";
                }

                if (this.IsWallPlate)
                {
                    return "WP";
                }

                return "VG";
            }
        }

        #region Can Do Something Variables

        public string ConnectorType
        {
            get
            {
                // Only core devices get a connector label; everything else returns an empty
                // string.
                if(this.IsCore)
                {
                    // Matching is a case-sensitive substring test on the name, tried in order,
                    // e.g. a name containing both "HDMI" and "DVI" yields "HDMI". "WP" is used
                    // only when the name contains none of the three.
                    if (this.DeviceName.Contains("HDMI"))
                    {
                        return "HDMI";
                    }
                    if (this.DeviceName.Contains("VGA"))
                    {
                        return "VGA";
                    }
                    if (this.DeviceName.Contains("DVI"))
                    {
                        return "DVI";
                    }
                    if (this.IsWallPlate)
                    {
                        return "WP";
                    }
                }
                return "";
            }
        }

        public bool IsConnectedLocalUsb
        {
            get
            {
                // True only when the parent reports a USB connection and this device is the local
                // one, not a remote.
                if(this.Vvm.IsConnectedUsb && this.IsRemote == false)
                {
                    return true;
                }
                return false;
            }
        }

        public bool IsSwitch
        {
            get
            {
                return Device.IsSwitch;
            }
        }
        public bool IsCore
        {
            get
            {
                return Device.IsCore;
            }
        }
        public bool IsRxTx
        {
            get
            {
                // This and the family flags below are false for any device that is not a
                // CoreModule, instead of failing on the cast.
                return Device is CoreModule && (Device as CoreModule).IsRxTx;
            }
        }
        public bool IsTitanFamily
        {
            get
            {
                return Device is CoreModule && (Device as CoreModule).IsTitanFamily;
            }
        }
        public bool IsRubyFamily
        {
            get
            {
                return Device is CoreModule && (Device as CoreModule).IsRubyFamily;
            }
        }
        public bool IsRx2
        {
            get
            {
                return Device is CoreModule && (Device as CoreModule).IsRx2;
            }
        }
        public bool IsRx4
        {
            get
            {
                return Device is CoreModule && (Device as CoreModule).IsRx4;
            }
        }
        public bool IsTx2
        {
            get
            {
                return Device is CoreModule && (Device as CoreModule).IsTx2;
            }
        }
        public bool IsTx4
        {
            get
            {
                return Device is CoreModule && (Device as CoreModule).IsTx4;
            }
        }
        public bool IsWallPlate
        {
            get
            {
                return Device is CoreModule && (Device as CoreModule).IsTx2WallPlate;
            }
        }
        public bool IsProAudio
        {
            get
            {
                // True only when UpdateDeviceModules added a pro-audio module, which happens when
                // a core device's Aux is a VlcpProAudioModule.
                return (this.ProAudioVM != null);
            }
        }
        
        #endregion

        public VlcpDeviceViewModel(VlcpViewModel vvm, VlcpDevice device)
        {
            // Vvm is assigned first because Mvm and Vlcp are read through it; Device must also be
            // set before UpdateDeviceModules, which hands both to every module view model.
            this.Vvm = vvm;
            this.Mvm = vvm.Mvm;
            this.Vlcp = Vvm.Vlcp;
            this.Device = device;
            this.UpdateDeviceModules();
        }

        #region Command Functions     

        #region RefreshSupportedModules

        private RelayCommand _RefreshSupportedModules;
        public ICommand RefreshSupportedModules
        {
            get
            {
                // Built once on first access and reused; its can-execute always returns true.
                if (_RefreshSupportedModules == null)
                    _RefreshSupportedModules = new RelayCommand(param => this.RefreshSupportedModules_Func(), param => true);

                return _RefreshSupportedModules;
            }
        }

        private void RefreshSupportedModules_Func()
        {

            // Marks the parent busy for the whole refresh; the completed handler clears it again.
            this.Vvm.IsBusy = true;

            BackgroundWorker bw = new BackgroundWorker();
            // Enabled so the worker passed into the Vlcp calls can report progress, which is
            // routed to Mvm.DefaultProgressChanged.
            bw.WorkerReportsProgress = true;
            bw.DoWork +=
            delegate(object s, DoWorkEventArgs args)
            {
                // A remote device is addressed before its session; SetAddress takes the
                // permission itself, so it runs outside VlcpBegin/VlcpEnd.
                if (this.IsRemote)
                    this.Vlcp.SetAddress(this.UserAddress, bw);

                try
                {
                    // Default result in case the session does not get as far as UpdateDevice.
                    args.Result = false;
                    
                    // VlcpBegin sits inside the try, so the finally block calls VlcpEnd whether
                    // UpdateDevice succeeds, throws, or VlcpBegin itself throws.
                    this.Vlcp.VlcpBegin(bw);

                    // UpdateDevice may hand back a different object or null, and the result goes
                    // straight into Device.
                    this.Device = this.Vlcp.UpdateDevice(this.Device, bw);

                    if (this.Device == null)
                    {
                        // A null device means it was not found, so this view model leaves the
                        // parent's list; the removal happens on the worker thread.
                        this.Vvm.DeviceList.Remove(this);

                        args.Result = false;
                    }
                    else
                    {
                        args.Result = true;
                    }
                }
                finally
                {
                    this.Vlcp.VlcpEnd(bw);
                }

            };
            bw.ProgressChanged += Mvm.DefaultProgressChanged;
            bw.RunWorkerCompleted +=
            delegate(object s, RunWorkerCompletedEventArgs args)
            {
                // The shared completion handling runs before this view model rebuilds anything.
                Mvm.DefaultRunWorkerCompleted(s, args);

                // Modules are rebuilt only when the device survived; a removed entry keeps its old
                // module list.
                if (this.Device != null)
                {
                    this.UpdateDeviceModules();
                }

                // Cleared last, after the module rebuild, so the parent stays busy until the new
                // modules exist.
                this.Vvm.IsBusy = false;
            };

            bw.RunWorkerAsync();
        }       

        #endregion        

        /// <summary>
        /// Fills Modules in a fixed order. A core device gets core, audio and EDID; then scaler or
        /// VGA depending on the type of Video; then pro audio if Aux is that module type. Every
        /// device then gets RS-232, settings and info. So Modules[0] is the core module on core
        /// devices and the RS-232 module otherwise.
        /// </summary>
        private void UpdateDeviceModules()
        {
            if (this.Modules == null)
            {
                this.Modules = new AsyncObservableCollection<VlcpModuleViewModel>();
            }

            // Clearing rather than replacing keeps existing bindings to Modules attached.
            this.Modules.Clear();

            if (this.Device.IsCore)
            {
                this.Modules.Add(new VlcpCoreModuleViewModel(this.Vvm,this,this.Device as CoreModule));
                this.Modules.Add(new VlcpAudioModuleViewModel(this.Vvm, this, this.Device as CoreModule));
                this.Modules.Add(new VlcpEdidModeModuleViewModel(this.Vvm, this, this.Device as CoreModule));
                // A null Video adds no video module, and so does a Video of any type other than
                // scaler or VGA.
                if ((this.Device as CoreModule).Video != null)
                {
                    if ((this.Device as CoreModule).Video is VlcpScalerModule)
                    {
                        this.Modules.Add(new VlcpScalerViewModel(this.Vvm, this, this.Device as CoreModule));
                    }
                    else if ((this.Device as CoreModule).Video is VlcpVgaModule)
                    {
                        this.Modules.Add(new VlcpVgaViewModel(this.Vvm, this, this.Device as CoreModule));

                    }
                }
                if ((this.Device as CoreModule).Aux is VlcpProAudioModule)
                {
                    this.Modules.Add(new VlcpProAudioViewModel(this.Vvm, this, this.Device as CoreModule,((this.Device as CoreModule).Aux as VlcpProAudioModule)));
                }
            }

            this.Modules.Add(new VlcpRemoteRs232SettingsViewModel(this.Vvm, this, this.Device));
            this.Modules.Add(new VlcpDeviceSettingsViewModel(this.Vvm, this, this.Device));
            this.Modules.Add(new VlcpInfoViewModel(this.Vvm, this, this.Device));



            // At least three modules are always added above, so index 0 exists; each rebuild moves
            // the selection back to the first module.
            this.SelectedModule = this.Modules[0];

            // The accessors such as CoreModuleVM and ProAudioVM are computed from Modules, so
            // bindings need these notifications after a rebuild.
            this.RefreshProperties();
        }        

        #endregion

        #region Show/Hide LEDS

        private RelayCommand _ShowHideLedStatus;
        public ICommand ShowHideLedStatus
        {
            get
            {
                if (_ShowHideLedStatus == null)
                {
                    _ShowHideLedStatus = new RelayCommand(param => this.ShowHideLedStatus_Func(), param => true);
                }
                return _ShowHideLedStatus;
            }
        }

        /// <summary>
        /// Flips the core module's LED flag and raises ShowLedVisibility, which is computed from
        /// it; does nothing on devices without a core module.
        /// </summary>
        private void ShowHideLedStatus_Func()
        {
            if(this.CoreModuleVM != null)
            {
                this.CoreModuleVM.ShowOpticalLeds = !this.CoreModuleVM.ShowOpticalLeds;

                this.NotifyPropertyChanged("ShowLedVisibility");
            }
        }

        #endregion

        #region UI Refreshing

        /// <summary>
        /// Marks this view model initialized, asks the core module and the selected module to
        /// refresh themselves, then raises notifications for this view model's own bound
        /// properties. When the selected module is the core module, it is refreshed twice.
        /// </summary>
        public void RefreshProperties()
        {
            this.Initialized = true;
            
            NotifyPropertyChanged("IsSelected");
            NotifyPropertyChanged("SelectionBrush");
            NotifyPropertyChanged("IsCurrent");

            if (this.CoreModuleVM != null)
            {
                this.CoreModuleVM.RefreshProperties();
            }

            if (this.SelectedModule != null)
            {
                this.SelectedModule.RefreshProperties();
            }
            
            NotifyPropertyChanged("IsConnectedLocalUsb");

            NotifyPropertyChanged("DeviceName");
            NotifyPropertyChanged("DeviceNameLong");
            NotifyPropertyChanged("PhysicalAddress");
            NotifyPropertyChanged("UserAddress");            
            NotifyPropertyChanged("ShowLedVisibility");
            
            NotifyPropertyChanged("ShowF1Visibility");
            NotifyPropertyChanged("ShowF2Visibility");

            // Each module accessor is re-evaluated against the current Modules list when its
            // notification is handled.
            NotifyPropertyChanged("CoreModuleVM");
            NotifyPropertyChanged("AudioModuleVM");
            NotifyPropertyChanged("Rs232ModuleVM");
            NotifyPropertyChanged("EdidModuleVM");
            NotifyPropertyChanged("ScalerModuleVM");
            NotifyPropertyChanged("SettingsModuleVM");
            NotifyPropertyChanged("VgaModuleVM");
            NotifyPropertyChanged("InfoModuleVM");
        }

        #endregion
    }
}
