/*
 * Exposes one switch's configuration as bindable WPF properties and sends changes to the device.
 * The values covered are model, serial number, MAC, static and DHCP-reported IP settings, ports,
 * buzzer, line-feed append and filter interval. Every property reads and writes one
 * SwitchConfigurationSettings object. Each write command tries UsbProduct first, building a device
 * command and calling Compile then Execute. Otherwise, when Svm is set, it passes
 * SwitchCommandSwitchConfig items to the product's PrimaryManager with a completion callback that
 * reports the error count. The constructor watches the main view model's CurrentProduct, and the
 * IDataErrorInfo indexer supplies per-property range messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows;
using ObvaVo.SydaLix.ViewModel;
using ObvaVo.Actions;


namespace ObvaVo.Switch.ViewModel
{
    /// <summary>
    /// Implements IDataErrorInfo so WPF bindings that enable data-error validation can ask the
    /// indexer at the end of the class for a message per property name; a null answer means the
    /// value is accepted.
    /// </summary>
    public class SwitchConfigSettingsViewModel : BasicViewModel, IDataErrorInfo
    {
        /// <summary>
        /// Lazily created on the first read of SetRtcToCurrentDate, so every later read returns the
        /// same command instance.
        /// </summary>
        private RelayCommand _SetRtcToCurrentDate;
        /// <summary>
        /// Maps each supported EDeviceType to the label shown for it; Models returns this same
        /// dictionary, and ModelId holds the key chosen from it.
        /// </summary>
        public static Dictionary<EDeviceType, string> DeviceTypeDictionary = new Dictionary<EDeviceType, string>
        {
            { EDeviceType.Voyager160Matrix160, "Voyager Matrix-160 (160x160)" },
            { EDeviceType.Voyager160Matrix80, "Voyager Matrix-160 (80x80)" },
            { EDeviceType.Voyager160Matrix32, "Voyager Matrix-160 (32x32)" },
            { EDeviceType.Voyager160Matrix16, "Voyager Matrix-160 (16x16)" },
            { EDeviceType.Voyager48Matrix48, "Voyager Matrix-48 (48x48)" }
        };

        /// <summary>
        /// Backing store for IsIdle. Most commands set IsIdle to false when they start and back to
        /// true when they finish or fail, so the flag tracks whether an operation is in progress.
        /// </summary>
        private bool _IsIdle { get; set; }
        /// <summary>
        /// Every set raises a change notification, even when the value is unchanged.
        /// </summary>
        public bool IsIdle
        {
            get { return _IsIdle; }
            set { _IsIdle = value; NotifyPropertyChanged("IsIdle"); }
        }

        /// <summary>
        /// Backing store for DhcpStatusText, which UpdateDHCP fills from the worker's progress
        /// reports and clears when the worker completes.
        /// </summary>
        private string _DhcpStatusText { get; set; }
        public string DhcpStatusText
        {
            get { return _DhcpStatusText; }
            set { _DhcpStatusText = value; NotifyPropertyChanged("DhcpStatusText"); }
        }
        /// <summary>
        /// Main view model passed to the constructor. Its Logger, Msvm, progress handlers and
        /// CurrentProduct are used throughout, so it must not be null once the constructor runs.
        /// </summary>
        public ObvaVo.SydaLix.ViewModel.ValvalinViewModel Mvm { get; set; }

        /// <summary>
        /// Holds every value the public properties expose; it is assigned only in the constructor,
        /// so every getter and setter below reads and writes this one instance.
        /// </summary>
        private SwitchConfigurationSettings Settings { get; set; }
        
        /// <summary>
        /// Set from Mvm.CurrentProduct when that product is a switch main, and null otherwise;
        /// whenever it is non-null, most commands take the USB branch before looking at Svm.
        /// </summary>
        public LandeNex UsbProduct { get; set; }
        /// <summary>
        /// Alternative connection used when UsbProduct is null; its Product.PrimaryManager carries
        /// the config commands and its SetMessage reports their outcome.
        /// </summary>
        public SwitchViewModel Svm { get; set; }

#region Constructors
        /// <summary>
        /// When data is null, default settings are built and their log callback is wired to
        /// Mvm.Logger; when data is supplied, its own LogCB_Event is left as it was.
        /// </summary>
        public SwitchConfigSettingsViewModel(ObvaVo.SydaLix.ViewModel.ValvalinViewModel mvm, SwitchConfigurationSettings data = null)
        {
            #region Client stuffs
            this.Mvm = mvm;
            this.Settings = data;
            this.IsIdle = true;
            // Only the freshly created default settings get the logging callback assigned here.
            if (this.Settings == null)
            {
                //Use defaults
                this.Settings = new SwitchConfigurationSettings();
                // Forwards each status and message from the settings object to the main log,
                // tagged with the "Switch USB" source.
                this.Settings.LogCB_Event = (status, message) =>
                {
                    this.Mvm.Logger.Log = new LogEntry("Switch USB", status, message);
                };
            }
            // The handler reacts only to CurrentProduct changes; all other property changes on Mvm
            // are ignored.
            this.Mvm.PropertyChanged += (s, arg) =>
                {
                    if (arg.PropertyName == "CurrentProduct")
                    {
                        // For example, selecting no product gives IsValid false, and selecting a
                        // product whose IsSwitchMain is false gives IsValid false as well; only a
                        // non-null switch main product makes it true.
                        this.IsValid = Mvm.CurrentProduct != null && Mvm.CurrentProduct.IsSwitchMain;
                        if (this.IsValid)
                        {
                            // UsbProduct is assigned before the refresh below runs, so
                            // RefreshCommand sees it and reads the settings over USB.
                            this.UsbProduct = Mvm.CurrentProduct;
                        }
                        else
                        {
                            // Clearing UsbProduct makes later commands fall through to the Svm
                            // branch or do nothing when Svm is also null.
                            this.UsbProduct = null;
                        }
                        if (this.IsValid)
                        {
                            // Re-reads the switch settings in the background each time a valid
                            // product is selected.
                            this.RefreshCommand.Execute(null);
                        }
                    }
                };
            #endregion
        }
        #endregion
        #region IsValid
        /// <summary>
        /// Backing store for IsValid, written from the CurrentProduct handler in the constructor.
        /// </summary>
        private bool _IsValid { get; set; }
        public bool IsValid
        {
            get { return _IsValid; }
            set { _IsValid = value; NotifyPropertyChanged("IsValid"); }
        }
        #endregion
        #region Model Type
        /// <summary>
        /// Exposed as a property so that bindings can reach the dictionary; it returns the shared
        /// static instance, not a copy.
        /// </summary>
        public static Dictionary<EDeviceType, string> Models
        {
            get
            {
                return SwitchConfigSettingsViewModel.DeviceTypeDictionary;
            }
        }

        /// <summary>
        /// No equality check, so every set writes Settings.ModelId and notifies; SetModelCommand
        /// later sends this value to the device.
        /// </summary>
        public EDeviceType ModelId
        {
            get { return this.Settings.ModelId; }
            set { this.Settings.ModelId = value; NotifyPropertyChanged("ModelId"); }
        }

        #endregion
        #region Serial Number
        /// <summary>
        /// The value sent by SetSerialNumberCommand; the indexer rejects null or empty strings.
        /// </summary>
        public string SerialNumber
        {
            get
            {
                return this.Settings.SerialNumber;
            }
            set
            {

                // This is a reference comparison, not a string comparison, so an equal text held
                // in a different string instance is still written and notified.
                if (!object.ReferenceEquals(value, this.Settings.SerialNumber))
                {
                    this.Settings.SerialNumber = value;
                    NotifyPropertyChanged("SerialNumber");
                }
            }
        }
        #endregion
        #region MAC Address
        #region IsEthernetAppendLF
        /// <summary>
        /// Changed only locally here; the AppendLfEthernet command is what sends it to the switch,
        /// and only over the Svm connection.
        /// </summary>
        public bool IsEthernetAppendLF
        {
            get
            {
                return this.Settings.EthernetAppendLf;
            }
            set
            {
                this.Settings.EthernetAppendLf = value;
                NotifyPropertyChanged("IsEthernetAppendLF");
            }
        }
        #endregion
        /// <summary>
        /// Octets are exposed as int for binding and stored as byte. In an unchecked context the
        /// cast wraps, so setting 300 stores 44 (300 - 256) and setting -1 stores 255; the getter
        /// then returns the wrapped value.
        /// </summary>
        public int MacAddressA
        {
            // SetMacAddressCommand sends the whole Settings.MacAddress object, so all six octet
            // properties A to F are written together.
            get { return this.Settings.MacAddress.A; }
            set
            {
                this.Settings.MacAddress.A = (byte)value;
                NotifyPropertyChanged("MacAddressA");
            }
        }

        public int MacAddressB
        {
            get { return this.Settings.MacAddress.B; }
            set
            {
                this.Settings.MacAddress.B = (byte)value;
                NotifyPropertyChanged("MacAddressB");
            }
        }

        public int MacAddressC
        {
            get { return this.Settings.MacAddress.C; }
            set
            {
                this.Settings.MacAddress.C = (byte)value;
                NotifyPropertyChanged("MacAddressC");
            }
        }
        public int MacAddressD
        {
            get { return this.Settings.MacAddress.D; }
            set
            {
                this.Settings.MacAddress.D = (byte)value;
                NotifyPropertyChanged("MacAddressD");
            }
        }

        public int MacAddressE
        {
            get { return this.Settings.MacAddress.E; }
            set
            {
                this.Settings.MacAddress.E = (byte)value;
                NotifyPropertyChanged("MacAddressE");
            }
        }

        public int MacAddressF
        {
            get { return this.Settings.MacAddress.F; }
            set
            {
                this.Settings.MacAddress.F = (byte)value;
                NotifyPropertyChanged("MacAddressF");
            }
        }
#endregion MAC Address
#region IP Address
        /// <summary>
        /// Static IP address octets, stored with the same byte cast as the MAC octets.
        /// SetIpConfigCommand and the USB branch of ToggleDhcp send them, and the DHCP-off warning
        /// shows them.
        /// </summary>
        public int IpAddressA
        {
            get { return this.Settings.IpAddress.A; }
            set
            {
                this.Settings.IpAddress.A = (byte)value;
                NotifyPropertyChanged("IpAddressA");
            }
        }

        public int IpAddressB
        {
            get { return this.Settings.IpAddress.B; }
            set
            {
                this.Settings.IpAddress.B = (byte)value;
                NotifyPropertyChanged("IpAddressB");
            }
        }

        public int IpAddressC
        {
            get { return this.Settings.IpAddress.C; }
            set
            {
                this.Settings.IpAddress.C = (byte)value;
                NotifyPropertyChanged("IpAddressC");
            }
        }

        public int IpAddressD
        {
            get { return this.Settings.IpAddress.D; }
            set
            {
                this.Settings.IpAddress.D = (byte)value;
                NotifyPropertyChanged("IpAddressD");
            }
        }
#endregion
#region IP NetMask
        /// <summary>
        /// Static net mask octets, sent with the IP address by SetIpConfigCommand and by the USB
        /// branch of ToggleDhcp.
        /// </summary>
        public int IpNetMaskA
        {
            get { return this.Settings.IpNetMask.A; }
            set
            {
                this.Settings.IpNetMask.A = (byte)value;
                NotifyPropertyChanged("IpNetMaskA");
            }
        }

        public int IpNetMaskB
        {
            get { return this.Settings.IpNetMask.B; }
            set
            {
                this.Settings.IpNetMask.B = (byte)value;
                NotifyPropertyChanged("IpNetMaskB");
            }
        }

        public int IpNetMaskC
        {
            get { return this.Settings.IpNetMask.C; }
            set
            {
                this.Settings.IpNetMask.C = (byte)value;
                NotifyPropertyChanged("IpNetMaskC");
            }
        }

        public int IpNetMaskD
        {
            get { return this.Settings.IpNetMask.D; }
            set
            {
                this.Settings.IpNetMask.D = (byte)value; 
                NotifyPropertyChanged("IpNetMaskD");
            }
        }
#endregion
#region IP Gateway
        /// <summary>
        /// Static gateway octets, sent together with the address and mask by the same IP
        /// configuration commands.
        /// </summary>
        public int IpGatewayA
        {
            get { return this.Settings.IpGateway.A; }
            set
            {
                this.Settings.IpGateway.A = (byte)value;
                NotifyPropertyChanged("IpGatewayA");
            }
        }

        public int IpGatewayB
        {
            get { return this.Settings.IpGateway.B; }
            set
            {
                this.Settings.IpGateway.B = (byte)value; 
                NotifyPropertyChanged("IpGatewayB");
            }
        }

        public int IpGatewayC
        {
            get { return this.Settings.IpGateway.C; }
            set
            {
                this.Settings.IpGateway.C = (byte)value; 
                NotifyPropertyChanged("IpGatewayC");
            }
        }

        public int IpGatewayD
        {
            get { return this.Settings.IpGateway.D; }
            set
            {
                this.Settings.IpGateway.D = (byte)value; 
                NotifyPropertyChanged("IpGatewayD");
            }
        }
        #endregion

        #region DHCP
        /// <summary>
        /// Changing this runs a confirm, send and follow-up sequence instead of a plain store. The
        /// follow-up either disconnects an Ethernet-connected product or re-reads the DHCP results
        /// in the background.
        /// </summary>
        public bool IsDhcpEnabled
        {
            get { return this.Settings.IsDhcpEnabled; }
            set
            {
                // Stays true when there is no Ethernet connection through Svm, so in that case no
                // warning is shown before ToggleDhcp asks its own question.
                bool confirmed = true;
                // The warnings apply only while the current connection is Ethernet through Svm,
                // because changing the addressing mode drops that very connection.
                if ((Svm != null) && (Svm.Product.PrimaryManager.Connection.IsEthernet))
                {
                    if (!value)
                    {
                        string warn = "Warning: You are going to deactivate DHCP. Because you are right now connected via Ethernet to this switch, this will terminate the current connection." + Environment.NewLine +
                                    "You must reconnect using the static address '{0}.{1}.{2}.{3}:{4}'." + Environment.NewLine +
                                    "Press OK to continue or Cancel to abort.";
                        MessageBoxResult mbr = MessageBox.Show(String.Format(warn, IpAddressA, IpAddressB, IpAddressC, IpAddressD, this.PortTelnet), "Valvalin Control", MessageBoxButton.OKCancel);
                        confirmed = (mbr == MessageBoxResult.OK);
                    }
                    else
                    {
                        MessageBoxResult mbr = MessageBox.Show("Warning: You are going to activate DHCP. Because you are right now connected via Ethernet to this switch, this will terminate the current connection." + Environment.NewLine +
                                    "You must reconnect using the dynamic address given by the server. To determine this address, connect via RS-232 to the switch and check the dynamic address on this same page." + Environment.NewLine +
                                    "Alternatively, connect the switch via a USB connection and run MagUI.exe to determine the dynamic address under the 'Information' tab." + Environment.NewLine +
                                    "Press OK to continue or Cancel to abort.", "Valvalin Control", MessageBoxButton.OKCancel);
                        confirmed = (mbr == MessageBoxResult.OK);
                    }
                }
                // On cancel, Settings keeps its old value and no change notification is raised
                // here.
                if (!confirmed) { return; }
                // Kept so that a cancel inside ToggleDhcp can restore the previous state.
                bool previous = Settings.IsDhcpEnabled;
                // Settings is updated before ToggleDhcp runs because ToggleDhcp reads
                // IsDhcpEnabled to build what it sends.
                Settings.IsDhcpEnabled = value;
                try
                {
                    // ToggleDhcp asks for its own OK/Cancel. If the user cancels there, Settings
                    // gets its old value back and the code below does not run.
                    this.ToggleDhcp.Execute(null);
                    if (_DhcpToggleCancelled)
                    {
                        Settings.IsDhcpEnabled = previous;
                        this.NotifyPropertyChanged("IsDhcpEnabled");
                        return;
                    }
                }
                catch (Exception exc)
                {
                    // On this path Settings keeps the new value; only the idle flag is restored.
                    this.Svm.Msvm.Logger.SetMessage(String.Format("An error occurred while {0} DHCP.", value?"enabling":"disabling"), ObvaVo.UI.EIconType.IconError, exc.Message);
                    this.IsIdle = true;
                    return;
                }
                // ToggleDhcp set IsIdle back to true when it finished, so the follow-up work below
                // lowers it again until it completes.
                this.IsIdle = false;
                if ((Svm != null) && (Svm.Product.PrimaryManager.Connection.IsEthernet))
                {
                    //no router. Can't refresh dhcp address. must close this client.
                    //but don't forget setting idle state to true.
                    try
                    {

                        // The disconnect order is to stop monitoring, deactivate, refresh the
                        // connection status shown, and then drop the entry from the product list.
                        Svm.Msvm.Logger.Log = "Product address changed, disconnecting product " + Svm.Product.DeviceInfo.SerialNumber + "...";
                        Svm.Product.StopMonitoring();
                        Svm.Product.Deactivate();
                        Svm.SwitchInfoVM.UpdateConnectionStatus();

                        //Remove from products list
                        Svm.Msvm.Products.Remove(Svm);
                        Svm.Msvm.Logger.Log = "Product has been disconnected";

                        // Raised only after a successful disconnect, so bindings re-read the value
                        // that was sent.
                        this.NotifyPropertyChanged("IsDhcpEnabled");
                    }
                    catch (Exception exc)
                    {
                        Svm.Msvm.Logger.SetMessage("An error occurred while disconnecting product.", ObvaVo.UI.EIconType.IconError, exc.Message);
                    }
                    finally
                    {
                        // Runs on both the success and the error path, so the view never stays
                        // busy after this branch.
                        this.IsIdle = true;
                    }
                }
                else
                {
                    // For USB or non-Ethernet connections the new addresses are re-read in the
                    // background; UpdateDHCP restores IsIdle when its worker completes.
                    UpdateDHCP();
                }
            }
        }

        /// <summary>
        /// Address reported by the switch under DHCP. The refresh methods on Settings fill it, and
        /// UpdateDHCP re-notifies it; the setter only changes the local copy.
        /// </summary>
        public int DhcpIpAddressA
        {
            get
            {
                return Settings.DhcpIpAddress.A;
            }
            set { Settings.DhcpIpAddress.A = (byte)value; NotifyPropertyChanged("DhcpIpAddressA"); }
        }

        public int DhcpIpAddressB
        {
            get
            {
                return Settings.DhcpIpAddress.B;
            }
            set { Settings.DhcpIpAddress.B = (byte)value; NotifyPropertyChanged("DhcpIpAddressB"); }
        }

        public int DhcpIpAddressC
        {
            get
            {
                return Settings.DhcpIpAddress.C;
            }
            set { Settings.DhcpIpAddress.C = (byte)value; NotifyPropertyChanged("DhcpIpAddressC"); }
        }

        public int DhcpIpAddressD
        {
            get
            {
                return Settings.DhcpIpAddress.D;
            }
            set { Settings.DhcpIpAddress.D = (byte)value; NotifyPropertyChanged("DhcpIpAddressD"); }
        }
        /// <summary>
        /// DHCP-reported net mask, refreshed and re-notified the same way as the DHCP address
        /// octets.
        /// </summary>
        public int DhcpIpNetMaskA
        {
            get
            {
                return Settings.DhcpIpNetMask.A;
            }
            set { Settings.DhcpIpNetMask.A = (byte)value; NotifyPropertyChanged("DhcpIpNetMaskA"); }
        }

        public int DhcpIpNetMaskB
        {
            get
            {
                return Settings.DhcpIpNetMask.B;
            }
            set { Settings.DhcpIpNetMask.B = (byte)value; NotifyPropertyChanged("DhcpIpNetMaskB"); }
        }

        public int DhcpIpNetMaskC
        {
            get
            {
                return Settings.DhcpIpNetMask.C;
            }
            set { Settings.DhcpIpNetMask.C = (byte)value; NotifyPropertyChanged("DhcpIpNetMaskC"); }
        }

        public int DhcpIpNetMaskD
        {
            get
            {
                return Settings.DhcpIpNetMask.D;
            }
            set { Settings.DhcpIpNetMask.D = (byte)value; NotifyPropertyChanged("DhcpIpNetMaskD"); }
        }
        /// <summary>
        /// DHCP-reported gateway, refreshed and re-notified the same way as the DHCP address
        /// octets.
        /// </summary>
        public int DhcpIpGatewayA
        {
            get
            {
                return Settings.DhcpIpGateway.A;
            }
            set { Settings.DhcpIpGateway.A = (byte)value; NotifyPropertyChanged("DhcpIpGatewayA"); }
        }

        public int DhcpIpGatewayB
        {
            get
            {
                return Settings.DhcpIpGateway.B;
            }
            set { Settings.DhcpIpGateway.B = (byte)value; NotifyPropertyChanged("DhcpIpGatewayB"); }
        }

        public int DhcpIpGatewayC
        {
            get
            {
                return Settings.DhcpIpGateway.C;
            }
            set { Settings.DhcpIpGateway.C = (byte)value; NotifyPropertyChanged("DhcpIpGatewayC"); }
        }

        public int DhcpIpGatewayD
        {
            get
            {
               return Settings.DhcpIpGateway.D;
            }
            set { Settings.DhcpIpGateway.D = (byte)value; NotifyPropertyChanged("DhcpIpGatewayD"); }
        }
        #endregion

        #region PortHttp
        /// <summary>
        /// Stored as int, but the USB IP config commands narrow it to short. In an unchecked
        /// context, 40000 becomes -25536 (40000 - 65536), although the indexer accepts values up to
        /// 65535.
        /// </summary>
        public int PortHttp
        {
            get
            {
                return this.Settings.PortHttp;
            }
            set
            {
                this.Settings.PortHttp = value;
                this.NotifyPropertyChanged("PortHttp");
            }
        }
        #endregion
        #region PortTelnet
        /// <summary>
        /// Sent as an int in the Svm IP config and as a short over USB; it also appears in the
        /// DHCP-off warning.
        /// </summary>
        public int PortTelnet
        {
            get
            {
                return this.Settings.PortTelnet;
            }
            set
            {
                this.Settings.PortTelnet = value;
                this.NotifyPropertyChanged("PortTelnet");
            }
        }
        #endregion
        #region BuzzerEnabled
        /// <summary>
        /// Local value that EnableBuzzer sends; no USB route exists for it in this class.
        /// </summary>
        public bool BuzzerEnabled
        {
            get
            {
                return this.Settings.BuzzerEnabled;
            }
            set
            {
                this.Settings.BuzzerEnabled = value;
                this.NotifyPropertyChanged("BuzzerEnabled");
            }
        }
        #endregion
        /// <summary>
        /// Interval that ApplyFilterReplacementInterval sends and reports in days; the indexer
        /// accepts 0 to 256 inclusive.
        /// </summary>
        public int FilterReplacementInterval
        {
            get { return Settings.FilterReplacementInterval; }
            set { Settings.FilterReplacementInterval = value; NotifyPropertyChanged("FilterReplacementInterval"); }
        }
               
        /// <summary>
        /// Runs synchronously on the caller's thread and targets Mvm.CurrentProduct rather than
        /// UsbProduct. It does not change IsIdle, and nothing here catches an exception thrown by
        /// Compile or Execute.
        /// </summary>
        public ICommand SetRtcToCurrentDate
        {
            get
            {
                return _SetRtcToCurrentDate ?? (_SetRtcToCurrentDate = new RelayCommand(
                    param =>
                    {
                        // DateTime.Now gives local time, captured when the command object is
                        // built.
                        SwitchSetRealTimeClockCommand myCommand = new SwitchSetRealTimeClockCommand(Mvm.CurrentProduct, DateTime.Now);
                        myCommand.Compile();
                        myCommand.Execute();
                        // Logged as Ok with the command's own text, since any failure would have
                        // thrown before this line.
                        Mvm.Logger.Log = new LogEntry("Switch Settings", LogEntryStatus.Ok, myCommand.TxtLog);
                    },
                    param => true));
            }
        }
        /// <summary>
        /// Lazily created by the RefreshDhcp getter.
        /// </summary>
        private RelayCommand _RefreshDhcp;
        /// <summary>
        /// Lazily created by the ToggleDhcp getter; the IsDhcpEnabled setter also runs it directly.
        /// </summary>
        private RelayCommand _ToggleDhcp;
        /// <summary>
        /// ToggleDhcp writes this and the IsDhcpEnabled setter reads it right after Execute. It is
        /// reset to false at the start of each run, so it stays false when neither UsbProduct nor
        /// Svm is set.
        /// </summary>
        private bool _DhcpToggleCancelled;
        /// <summary>
        /// Background re-read. USB products get a full RefreshFromUsb into Settings; otherwise
        /// Svm's product is asked only for DHCP data through RefreshDhcp.
        /// </summary>
        public ICommand RefreshDhcp
        {
            get
            {
                return this._RefreshDhcp ?? (this._RefreshDhcp = new RelayCommand(
                    param =>
                    {
                        IsIdle = false;
                        BackgroundWorker bw = new BackgroundWorker();
                        bw.WorkerReportsProgress = true;
                        // Runs on a worker thread, and the worker is passed in so the refresh can
                        // report progress through it.
                        bw.DoWork += (s, arg) =>
                        {
                            if (this.UsbProduct != null)
                            {
                                this.Settings.RefreshFromUsb(this.UsbProduct, bw);
                            }
                            else if (this.Svm != null)
                            {
                                this.Settings.RefreshDhcp(this.Svm.Product, bw);
                            }
                        };
                        // Progress is shown through the main view model's shared handler.
                        bw.ProgressChanged += this.Mvm.DefaultProgressChanged;
                        // BackgroundWorker raises this on the thread that started it, so updating
                        // bindings and logs here stays on that thread when it is the UI thread.
                        bw.RunWorkerCompleted += (s, arg) =>
                        {
                            try
                            {
                                this.Mvm.DefaultRunWorkerCompleted(s, arg);
                                if (arg.Error == null)
                                {
                                    // Re-notifies this object's properties after the worker has
                                    // filled Settings, so the view shows the values just read.
                                    this.NotifyPropertiesChanged(this);
                                }
                                else
                                {
                                    // The error detail is left empty, so only the summary text
                                    // reaches the message area.
                                    this.Mvm.Msvm.Logger.SetMessage("An error occured during refresh data", ObvaVo.UI.EIconType.IconError, ""); 
                                }
                            }
                            finally
                            {
                                // The finally block restores IsIdle even when the completion
                                // handler or the logger throws.
                                IsIdle = true;
                            }
                        };
                        bw.RunWorkerAsync();
                    },
                    param => true));
            }
        }

        protected ICommand _RefreshCommand { get; set; }
        /// <summary>
        /// Differs from RefreshDhcp in the Svm branch: it calls RefreshFromSerial on
        /// Svm.Product.SwitchConfigSettings instead of asking for DHCP data through this.Settings.
        /// </summary>
        public ICommand RefreshCommand
        {
            get
            {
                return this._RefreshCommand ?? (this._RefreshCommand = new RelayCommand(
                    param =>
                    {
                        this.IsIdle = false;
                        BackgroundWorker bw = new BackgroundWorker();
                        bw.WorkerReportsProgress = true;
                        bw.DoWork += (s, arg) =>
                        {
                            if (this.UsbProduct != null)
                            {
                                this.Settings.RefreshFromUsb(this.UsbProduct, bw);
                            }
                            else if (this.Svm != null)
                            {
                                this.Svm.Product.SwitchConfigSettings.RefreshFromSerial(this.Svm.Product);
                            }
                        };
                        bw.ProgressChanged += this.Mvm.DefaultProgressChanged;
                        bw.RunWorkerCompleted += (s, arg) =>
                        {
                            // The shared completion handler runs first, outside the try, and the
                            // success or failure reporting follows.
                            this.Mvm.DefaultRunWorkerCompleted(s, arg);
                            try
                            {
                                if (arg.Error == null)
                                {
                                    this.NotifyPropertiesChanged(this);
                                    // Messages are written only when Mvm.Msvm exists; the
                                    // notifications above happen either way.
                                    if (this.Mvm.Msvm != null)
                                    {
                                        this.Mvm.Msvm.Logger.SetMessage("Switch ethernet settings read.", ObvaVo.UI.EIconType.IconOk, "");
                                    }
                                }
                                else
                                {
                                    if (this.Mvm.Msvm != null)
                                    {
                                        this.Mvm.Msvm.Logger.SetMessage("An error occured during refresh data", ObvaVo.UI.EIconType.IconError, "");
                                    }
                                }
                            }
                            finally
                            {
                                this.IsIdle = true;
                            }
                        };
                        //refresh
                        bw.RunWorkerAsync();
                    },
                    param => true));
            }
        }
        protected ICommand _SetSerialNumberCommand { get; set; }
        /// <summary>
        /// Over USB the write runs synchronously. Over Svm the outcome arrives through the
        /// callback, and IsIdle is set back to true once SendCommands returns, which may happen
        /// before that callback runs.
        /// </summary>
        public ICommand SetSerialNumberCommand
        {
            get
            {
                return this._SetSerialNumberCommand ?? (this._SetSerialNumberCommand = new RelayCommand(
                    param =>
                    {
                        this.IsIdle = false;
                        try
                        {
                            if (this.UsbProduct != null)
                            {
                                // ECommandMode.Write selects writing the current SerialNumber.
                                SwitchSerialNumberCommand mySerialCommand = new SwitchSerialNumberCommand(this.UsbProduct, ECommandMode.Write, SerialNumber, false);
                                mySerialCommand.Compile();
                                mySerialCommand.Execute();
                                this.Mvm.Logger.Log = new LogEntry("Switch USB", LogEntryStatus.Ok, mySerialCommand.TxtLog);
                                this.Mvm.Msvm.Logger.SetMessage("Serial Number has been changed", ObvaVo.UI.EIconType.IconOk, "");
                            }
                            else if (this.Svm != null)
                            {
                                // A single-item batch, so an errorCount above zero means that one
                                // command failed.
                                this.Svm.Product.PrimaryManager.SendCommands(
                                    new SwitchCommandSwitchConfig[] { new SwitchCommandSwitchConfig(SwitchConfigAttributes.SerialNumber, this.SerialNumber, true) },
                                    (cmds, errorCount) =>
                                {
                                    if (errorCount == 0)
                                    {
                                        //success!
                                        Svm.SwitchInfoVM.SerialNumber = this.SerialNumber;
                                        Svm.SetMessage("Serial Number has been changed", ObvaVo.UI.EIconType.IconOk);
                                    }
                                    else
                                    {
                                        // Index 0 is the only command sent, so its Exception holds
                                        // the failure reason.
                                        Svm.SetMessage(String.Format("Unable to change serial number: {0}", cmds[0].Exception.Message), ObvaVo.UI.EIconType.IconError);
                                    }
                                });
                            }
                        }
                        catch (Exception exc)
                        {
                            // The exception message is passed as a format argument for the {0}
                            // placeholder.
                            this.Mvm.Logger.Log = new LogEntry("Switch USB", LogEntryStatus.Error, "An error occured during change serial number : {0}", exc.Message);
                            this.Mvm.Msvm.Logger.SetMessage("Unable to change serial number.", ObvaVo.UI.EIconType.IconError, "");
                        }
                        this.IsIdle = true;
                    },
                    param => true));
            }
        }
        protected ICommand _SetMacAddressCommand { get; set; }
        /// <summary>
        /// Sends the whole Settings.MacAddress. It uses the same USB-first, then Svm pattern as the
        /// serial number command, with results reported through Svm.SetMessage.
        /// </summary>
        public ICommand SetMacAddressCommand
        {
            get
            {
                return this._SetMacAddressCommand ?? (this._SetMacAddressCommand = new RelayCommand(
                    param =>
                    {
                        this.IsIdle = false;
                        try
                        {
                            if (this.UsbProduct != null)
                            {
                                SwitchMacAddressCommand mySwitchMacAddressCommand = new SwitchMacAddressCommand(this.UsbProduct, ECommandMode.Write, this.Settings.MacAddress);
                                mySwitchMacAddressCommand.Compile();
                                mySwitchMacAddressCommand.Execute();
                                this.Mvm.Logger.Log = new LogEntry("Switch USB", LogEntryStatus.Ok, mySwitchMacAddressCommand.TxtLog);
                                this.Mvm.Msvm.Logger.SetMessage("MAC address has been changed", ObvaVo.UI.EIconType.IconOk, "");
                            }
                            else if (this.Svm != null)
                            {
                                this.Svm.Product.PrimaryManager.SendCommands(
                                    new SwitchCommandSwitchConfig[] { new SwitchCommandSwitchConfig(SwitchConfigAttributes.MacAddress, Settings.MacAddress, true) },
                                    (cmds, errorCount) =>
                                    {
                                        if (errorCount == 0)
                                        {
                                            Svm.SetMessage("The MAC address has been changed", ObvaVo.UI.EIconType.IconOk);
                                        }
                                        else
                                        {
                                            Svm.SetMessage(String.Format("Unable to change the MAC address: {0}", cmds[0].Exception.Message), ObvaVo.UI.EIconType.IconError);
                                        }
                                    });
                            }
                        }
                        catch (Exception exc)
                        {
                            this.Mvm.Logger.Log = new LogEntry("Switch USB", LogEntryStatus.Error, "An error occured during change MAC address: {0}", exc.Message);
                            this.Mvm.Msvm.Logger.SetMessage("Unable to change MAC address.", ObvaVo.UI.EIconType.IconError, "");
                        }
                        IsIdle = true;
                    },
                    param => true));
            }
        }

        protected ICommand _SetModelCommand { get; set; }
        /// <summary>
        /// Writes ModelId to the switch using the same USB-first, then Svm pattern; the value comes
        /// from the Models dictionary keys.
        /// </summary>
        public ICommand SetModelCommand
        {
            get
            {
                return this._SetModelCommand ?? (this._SetModelCommand = new RelayCommand(
                    param =>
                    {
                        this.IsIdle = false;
                        try
                        {
                            if (this.UsbProduct != null)
                            {
                                SwitchModelCommand myModelCommand = new SwitchModelCommand(this.UsbProduct, ECommandMode.Write, this.ModelId);
                                myModelCommand.Compile();
                                myModelCommand.Execute();
                                this.Mvm.Logger.Log = new LogEntry("Switch USB", LogEntryStatus.Ok, myModelCommand.TxtLog);
                                this.Mvm.Msvm.Logger.SetMessage("The model type has been changed", ObvaVo.UI.EIconType.IconOk, "");
                            }
                            else if (this.Svm != null)
                            {
                                this.Svm.Product.PrimaryManager.SendCommands(
                                    new SwitchCommandSwitchConfig[] { new SwitchCommandSwitchConfig(SwitchConfigAttributes.Model, ModelId, true) },
                                    (cmds, errorCount) =>
                                    {
                                        if (errorCount == 0)
                                        {
                                            Svm.SetMessage("The model type has been changed", ObvaVo.UI.EIconType.IconOk);
                                        }
                                        else
                                        {
                                            Svm.SetMessage(String.Format("Unable to change the model type: {0}", cmds[0].Exception.Message), ObvaVo.UI.EIconType.IconError);
                                        }
                                    });
                            }
                        }
                        catch (Exception exc)
                        {
                            this.Mvm.Logger.Log = new LogEntry("Switch USB", LogEntryStatus.Error, "An error occured during change model type: {0}", exc.Message);
                            this.Mvm.Msvm.Logger.SetMessage("Unable to change model type.", ObvaVo.UI.EIconType.IconError, "");
                        }
                        IsIdle = true;
                        
                    },
                    param => true));
            }
        }
        /// <summary>
        /// Asks for confirmation in either branch and records a cancel in _DhcpToggleCancelled for
        /// the IsDhcpEnabled setter. USB writes the full IP configuration including ports, while
        /// Svm sends only the DhcpEnable attribute.
        /// </summary>
        public ICommand ToggleDhcp
        {
            get
            {
                return this._ToggleDhcp ?? (this._ToggleDhcp = new RelayCommand(
                    param =>
                    {
                        this.IsIdle = false;
                        // Reset before any dialog, so a stale cancel from an earlier run is never
                        // read.
                        _DhcpToggleCancelled = false;
                        try
                        {
                            if (this.UsbProduct != null)
                            {
                                MessageBoxResult mbr = MessageBox.Show("Changing those settings will break any current Ethernet connections to the switch. Press OK to continue.", "Valvalin Control", MessageBoxButton.OKCancel);
                                _DhcpToggleCancelled = (mbr != MessageBoxResult.OK);
                                // Debug.WriteLine is compiled only into builds that define DEBUG.
                                System.Diagnostics.Debug.WriteLine(mbr.ToString());
                                if (mbr == MessageBoxResult.OK)
                                {
                                    SwitchIpConfigCommand myIpConfigCommand = new SwitchIpConfigCommand(this.UsbProduct, ECommandMode.Write);
                                    myIpConfigCommand.IpAddress = this.Settings.IpAddress;
                                    myIpConfigCommand.IpNetMask = this.Settings.IpNetMask;
                                    myIpConfigCommand.IpGateway = this.Settings.IpGateway;
                                    // Reads the value the IsDhcpEnabled setter has just written to
                                    // Settings.
                                    myIpConfigCommand.IsDhcpEnabled = this.IsDhcpEnabled;
                                    // PortHttp and PortTelnet are narrowed to short for this
                                    // command.
                                    myIpConfigCommand.PortHttp = (short)this.PortHttp;
                                    myIpConfigCommand.PortTelnet = (short)this.PortTelnet;
                                    myIpConfigCommand.Compile();
                                    myIpConfigCommand.Execute();
                                    this.Mvm.Logger.Log = new LogEntry("Switch USB", LogEntryStatus.Ok, myIpConfigCommand.TxtLog);
                                    this.Mvm.Msvm.Logger.SetMessage("The ip config settings has been changed", ObvaVo.UI.EIconType.IconOk, "");
                                }
                            }
                            else if (this.Svm != null)
                            {

                                MessageBoxResult mbr = MessageBox.Show("Changing those settings will break any current Ethernet connections to the switch. Press OK to continue.", "Valvalin Control", MessageBoxButton.OKCancel);
                                _DhcpToggleCancelled = (mbr != MessageBoxResult.OK);
                                if (mbr == MessageBoxResult.OK)
                                {
                                    this.Svm.Product.PrimaryManager.SendCommands(
                                        new SwitchCommandSwitchConfig[] { new SwitchCommandSwitchConfig(SwitchConfigAttributes.DhcpEnable, this.IsDhcpEnabled, false) },
                                        (cmds, errorCount) =>
                                        {
                                            if (errorCount == 0)
                                            {
                                                // The message reads the property when the callback
                                                // runs, so it shows whatever IsDhcpEnabled holds at
                                                // that moment.
                                                Svm.SetMessage(String.Format("DHCP is now {0}", this.IsDhcpEnabled ? "enabled!" : "disabled"), ObvaVo.UI.EIconType.IconOk);
                                            }
                                            else
                                            {
                                                Svm.SetMessage("Unable change DHCP state.", ObvaVo.UI.EIconType.IconError);
                                            }
                                        });
                                }
                            }
                        }
                        catch (Exception exc)
                        {
                            this.Mvm.Logger.Log = new LogEntry("Switch USB", LogEntryStatus.Error, "An error occured during change DHCP state: {0}", exc.Message);
                            this.Mvm.Msvm.Logger.SetMessage("Unable to change DHCP state.", ObvaVo.UI.EIconType.IconError, "");
                        }
                        // Always reached, because the catch above handles errors, so the
                        // IsDhcpEnabled setter can rely on IsIdle being true once Execute returns.
                        this.IsIdle = true;
                    },
                    param => true));
            }
        }
        protected ICommand _SetIpConfigCommand { get; set; }
        /// <summary>
        /// Writes the static IP configuration. The USB branch matches ToggleDhcp's USB write; the
        /// Svm branch refuses while connected over Ethernet and otherwise sends four attributes in
        /// one batch.
        /// </summary>
        public ICommand SetIpConfigCommand
        {
            get
            {
                return this._SetIpConfigCommand ?? (this._SetIpConfigCommand = new RelayCommand(
                    param =>
                    {
                        this.IsIdle = false;
                        try
                        {
                            if (this.UsbProduct != null)
                            {
                                MessageBoxResult mbr = MessageBox.Show("Changing those settings will break any current Ethernet connections to the switch. Press OK to continue.", "Valvalin Control", MessageBoxButton.OKCancel);
                                System.Diagnostics.Debug.WriteLine(mbr.ToString());
                                if (mbr == MessageBoxResult.OK)
                                {
                                    SwitchIpConfigCommand myIpConfigCommand = new SwitchIpConfigCommand(this.UsbProduct, ECommandMode.Write);
                                    myIpConfigCommand.IpAddress = this.Settings.IpAddress;
                                    myIpConfigCommand.IpNetMask = this.Settings.IpNetMask;
                                    myIpConfigCommand.IpGateway = this.Settings.IpGateway;
                                    myIpConfigCommand.IsDhcpEnabled = this.IsDhcpEnabled;
                                    myIpConfigCommand.PortHttp = (short)this.PortHttp;
                                    myIpConfigCommand.PortTelnet = (short)this.PortTelnet;
                                    myIpConfigCommand.Compile();
                                    myIpConfigCommand.Execute();
                                    this.Mvm.Logger.Log = new LogEntry("Switch USB", LogEntryStatus.Ok, myIpConfigCommand.TxtLog);
                                    this.Mvm.Msvm.Logger.SetMessage("The ip config settings has been changed", ObvaVo.UI.EIconType.IconOk, "");
                                }
                            }
                            else if (this.Svm != null)
                            {
                                // The Ethernet connection carrying these commands would be cut by
                                // the change itself, so only RS-232 is allowed here.
                                if (this.Svm.Product.PrimaryManager.Connection.IsEthernet)
                                {
                                    MessageBox.Show("It is not possible to change critical Ethernet settings while connected Ethernet, please connect to the switch using a RS-232 connection.", "Valvalin Control");
                                }
                                else
                                {
                                    MessageBoxResult mbr = MessageBox.Show("Changing those settings will break any current Ethernet connections to the switch. Press OK to continue.", "Valvalin Control", MessageBoxButton.OKCancel);
                                    if (mbr == MessageBoxResult.OK)
                                    {
                                        // Sent in order: telnet port, address, mask and gateway.
                                        // The HTTP port is not part of this batch.
                                        this.Svm.Product.PrimaryManager.SendCommands(
                                            new SwitchCommandSwitchConfig[] 
                                                    { 
                                                        new SwitchCommandSwitchConfig(SwitchConfigAttributes.TelnetPort, PortTelnet, true),
                                                        new SwitchCommandSwitchConfig(SwitchConfigAttributes.IpAddress, Settings.IpAddress, true),
                                                        new SwitchCommandSwitchConfig(SwitchConfigAttributes.IpMask, Settings.IpNetMask, true),
                                                        new SwitchCommandSwitchConfig(SwitchConfigAttributes.IpGateway, Settings.IpGateway, true),
                                                    },
                                            (cmds, errors) =>
                                                {
                                                    // The error count covers the whole batch, so any
                                                    // single failure shows the generic failure message.
                                                    if (errors == 0)
                                                    {
                                                        this.Svm.SetMessage("The ip config settings have been changed", ObvaVo.UI.EIconType.IconOk);
                                                    }
                                                    else
                                                    {
                                                        Svm.SetMessage("Unable to change the ip config", ObvaVo.UI.EIconType.IconError);
                                                    }
                                                });
                                    }
                                }
                            }
                        }
                        catch (Exception exc)
                        {
                            this.Mvm.Logger.Log = new LogEntry("Switch USB", LogEntryStatus.Error, "An error occured during change IP config: {0}", exc.Message);
                            this.Mvm.Msvm.Logger.SetMessage("Unable to change IP config.", ObvaVo.UI.EIconType.IconError, "");
                        }
                        this.IsIdle = true;
                    },
                    param => true));
            }
        }
        protected ICommand _EnableBuzzer { get; set; }
        /// <summary>
        /// Unlike the write commands above, this one checks Svm first, so the serial path wins when
        /// both connections are set. USB only logs a warning.
        /// </summary>
        public ICommand EnableBuzzer
        {
            get
            {
                return this._EnableBuzzer ?? (this._EnableBuzzer = new RelayCommand(
                    param =>
                    {
                        this.IsIdle = false;
                        try
                        {
                            if (this.Svm != null)
                            {
                                SwitchCommandSwitchConfig cmdBuz = new SwitchCommandSwitchConfig(SwitchConfigAttributes.Buzzer, BuzzerEnabled, true);
                                this.Svm.Product.PrimaryManager.SendCommands(new SwitchCommandSwitchConfig[] { cmdBuz }, (cmds, errorCount) =>
                                    {
                                        if (errorCount == 0)
                                        {
                                            // Formats the bool as text, for example "Buzzer set to
                                            // True", followed by a newline.
                                            Svm.SetMessage(String.Format("Buzzer set to {0}{1}", BuzzerEnabled, System.Environment.NewLine), ObvaVo.UI.EIconType.IconOk);
                                        }
                                        else
                                        {
                                            Svm.SetMessage("Unable to change buzzer state", ObvaVo.UI.EIconType.IconError);
                                        }
                                    });
                            }
                            else if (this.UsbProduct != null)
                            {
                                this.Mvm.Logger.Log = new LogEntry("Switch USB", LogEntryStatus.Warning, "Can't set buzzer via usb (use serial)");
                                this.Mvm.Msvm.Logger.SetMessage("Can't set buzzer via USB (use serial)", ObvaVo.UI.EIconType.IconWarning, "");
                            }
                        }
                        catch (Exception exc)
                        {
                            this.Mvm.Logger.Log = new LogEntry("Switch USB", LogEntryStatus.Error, "An error occured during change buzzer state: {0}", exc.Message);
                            this.Mvm.Msvm.Logger.SetMessage("Unable to change Buzzer state.", ObvaVo.UI.EIconType.IconError, "");
                        }
                        this.IsIdle = true;
                    },
                    param => true));
            }
        }
        protected ICommand _AppendLfEthernet { get; set; }
        /// <summary>
        /// Sends IsEthernetAppendLF through Svm; a USB-only product gets a warning, because no USB
        /// command for it exists here.
        /// </summary>
        public ICommand AppendLfEthernet
        {
            get
            {
                return this._AppendLfEthernet ?? (this._AppendLfEthernet = new RelayCommand(
                    param =>
                    {
                        this.IsIdle = false;
                        try
                        {
                            if (this.Svm != null)
                            {
                                SwitchCommandSwitchConfig cmdLf = new SwitchCommandSwitchConfig(SwitchConfigAttributes.LanAppendLf, IsEthernetAppendLF, true);
                                this.Svm.Product.PrimaryManager.SendCommands(new SwitchCommandSwitchConfig[] { cmdLf }, (cmds, errorCount) =>
                                    {
                                        if (errorCount == 0)
                                        {
                                            Svm.SetMessage(String.Format("LF append for ethernet messages is now set to {0}", IsEthernetAppendLF), ObvaVo.UI.EIconType.IconOk);
                                        }
                                        else
                                        {
                                            Svm.SetMessage("Unable to change 'append LF to ethernet messages' setting.", ObvaVo.UI.EIconType.IconError);
                                        }
                                    });
                            }
                            else if (this.UsbProduct != null)
                            {
                                this.Mvm.Logger.Log = new LogEntry("Switch USB", LogEntryStatus.Warning, "Can't set 'Append Line Feed' (Ethernet) via USB (use serial)");
                                this.Mvm.Msvm.Logger.SetMessage("Can't set 'Append Line Feed' (Ethernet) via USB (use serial)", ObvaVo.UI.EIconType.IconWarning, "");
                            }
                        }
                        catch (Exception exc)
                        {
                            this.Mvm.Logger.Log = new LogEntry("Switch USB", LogEntryStatus.Error, "An error occured during change LF (Ethernet): {0}", exc.Message);
                            this.Mvm.Msvm.Logger.SetMessage("Unable to change LF (Ethernet).", ObvaVo.UI.EIconType.IconError, "");
                        }
                        this.IsIdle = true;
                    },
                    param => true));
            }
        }
        private RelayCommand _ApplyFilterReplacementInterval;
        /// <summary>
        /// Sends FilterReplacementInterval through Svm, with the same Svm-first order and USB
        /// warning as EnableBuzzer.
        /// </summary>
        public ICommand ApplyFilterReplacementInterval
        {
            get
            {
                return this._ApplyFilterReplacementInterval ?? (this._ApplyFilterReplacementInterval = new RelayCommand(
                    param =>
                    {
                        this.IsIdle = false;
                        try
                        {
                            if (this.Svm != null)
                            {
                                SwitchCommandSwitchConfig cfgCmd = new SwitchCommandSwitchConfig(SwitchConfigAttributes.FilterDayReplacement, FilterReplacementInterval, true);
                                this.Svm.Product.PrimaryManager.SendCommands(new SwitchCommandSwitchConfig[] { cfgCmd }, (cmds, errorCount) =>
                                    {
                                        if (errorCount == 0)
                                        {
                                            // For example, an interval of 30 reports "Filter
                                            // Replacement Interval set to 30 days.".
                                            Svm.SetMessage(String.Format("Filter Replacement Interval set to {0} days.{1}", FilterReplacementInterval, System.Environment.NewLine), ObvaVo.UI.EIconType.IconOk);
                                        }
                                        else
                                        {
                                            Svm.SetMessage("Unable to change the filter replacement interval.", ObvaVo.UI.EIconType.IconError);
                                        }
                                    });
                            }

                            else if (this.UsbProduct != null)
                            {
                                this.Mvm.Logger.Log = new LogEntry("Switch USB", LogEntryStatus.Warning, "Can't set the filter replacement via usb (use serial)");
                                this.Mvm.Msvm.Logger.SetMessage("Can't set the filter replacement via usb (use serial)", ObvaVo.UI.EIconType.IconWarning, "");
                            }
                        }
                        catch (Exception exc)
                        {
                            this.Mvm.Logger.Log = new LogEntry("Switch USB", LogEntryStatus.Error, "An error occured during change filter replacement: {0}", exc.Message);
                            this.Mvm.Msvm.Logger.SetMessage("Unable to change filter replacement.", ObvaVo.UI.EIconType.IconError, "");
                        }
                        this.IsIdle = true;
                    },
                    param => true));
            }
        }
        /// <summary>
        /// Re-reads the DHCP results after a change on a worker thread. Progress text is shown in
        /// DhcpStatusText, and the completion handler notifies all DHCP fields and restores IsIdle.
        /// </summary>
        private void UpdateDHCP()
        {
            BackgroundWorker DHCP_Updater = new BackgroundWorker();
            DHCP_Updater.WorkerReportsProgress = true;
            DHCP_Updater.DoWork += (s, arg) =>
            {
                // Stays false when neither UsbProduct nor Svm is set, which later shows the "No
                // address received" message.
                bool result = false;
                if (this.UsbProduct != null)
                {
                    // The worker is passed in so the refresh can report progress; its bool result
                    // tells whether an address was obtained.
                    result = this.Settings.RefreshFromUsb(this.UsbProduct, DHCP_Updater);
                }
                else if (this.Svm != null)
                {
                    result = this.Settings.RefreshDhcp(this.Svm.Product, DHCP_Updater);
                }
                // DoWork always stores a bool, so the bool branch of the completion handler runs
                // whenever no error occurred.
                arg.Result = result;
            };
            DHCP_Updater.ProgressChanged += (s, arg) => 
            {
                // Only string progress states are shown; any other state object sets the text to
                // null.
                this.DhcpStatusText = arg.UserState as string;
            };

            DHCP_Updater.RunWorkerCompleted += (s, arg) =>
            {
                // Cleared first, so the last progress text does not remain after the worker ends.
                this.DhcpStatusText = "";
                if (arg.Error != null)
                {
                    //refresh error!
                    this.Mvm.Msvm.Logger.SetMessage("An error occurred while enabling DHCP", ObvaVo.UI.EIconType.IconError, arg.Error.Message);
                    // Reading arg.Result would throw when Error is set, so this path returns
                    // before reaching it.
                    IsIdle = true;
                    return;
                }
                if (arg.Result is bool)
                {
                    try
                    {
                      
                        bool res = (bool)arg.Result;
                        if (res) { Mvm.Msvm.Logger.SetMessage("Updated DHCP info has been received via USB.", ObvaVo.UI.EIconType.IconOk, ""); }
                        else     { Mvm.Msvm.Logger.SetMessage("No address received from server.", ObvaVo.UI.EIconType.IconError, ""); }

                        // The setters of these properties are not used, so each name is notified
                        // here for the view to re-read the values Settings now holds;
                        // IsDhcpEnabled is included to resync its control.
                        this.NotifyPropertyChanged("DhcpIpAddressA");
                        this.NotifyPropertyChanged("DhcpIpAddressB");
                        this.NotifyPropertyChanged("DhcpIpAddressC");
                        this.NotifyPropertyChanged("DhcpIpAddressD");
                        this.NotifyPropertyChanged("DhcpIpGatewayA");
                        this.NotifyPropertyChanged("DhcpIpGatewayB");
                        this.NotifyPropertyChanged("DhcpIpGatewayC");
                        this.NotifyPropertyChanged("DhcpIpGatewayD");
                        this.NotifyPropertyChanged("DhcpIpNetMaskA");
                        this.NotifyPropertyChanged("DhcpIpNetMaskB");
                        this.NotifyPropertyChanged("DhcpIpNetMaskC");
                        this.NotifyPropertyChanged("DhcpIpNetMaskD");
                        this.NotifyPropertyChanged("IsDhcpEnabled");
                        if (UsbProduct != null)
                        {
                            //Since the LandeNex is also responsible
                            //for keeping DHCP address up to date (it send DHCP req cmd)
                            //we can take it from availability to reset it after DHCP
                            //get new IP address!
                            this.UsbProduct.RefreshIpAddress();
                        }
                    }
                    catch (Exception exc)
                    {
                        Mvm.Msvm.Logger.SetMessage("Unable to refresh IP address", ObvaVo.UI.EIconType.IconError, exc.Message);
                    }
                    finally
                    {
                        // Restored whether or not the IP refresh threw.
                        IsIdle = true;
                    }
                }
            };
            DHCP_Updater.RunWorkerAsync();
        }

        private RelayCommand _ReturnToManufacturerSettings;
        /// <summary>
        /// Requires a USB product and a confirmation. The worker then resets the stored settings
        /// and runs the FPGA reset action, and the completion handler always asks the user to
        /// power-cycle the matrix.
        /// </summary>
        public ICommand ReturnToManufacturerSettings
        {
            get
            {
                return this._ReturnToManufacturerSettings ?? (this._ReturnToManufacturerSettings = new RelayCommand(
                    param =>
                    {
                        if (this.UsbProduct == null)
                        {
                            MessageBox.Show("USB connection needed to apply this command. If connected via Ethernet/RS-232, you can do the same via the tab 'Settings->General'.", "Valvalin Control");
                            return;
                        }
                        MessageBoxResult mbr = MessageBox.Show("This will reset ALL the switch settings (Ethernet address, RS-232 settings, port routing, etc...)." + System.Environment.NewLine + "Press OK to reset.", "MagUI", MessageBoxButton.OKCancel);
                        if (mbr == MessageBoxResult.OK)
                        {
                            this.IsIdle = false;
                            // Captured before the worker starts, so the whole reset acts on one
                            // product even if the selection changes during it.
                            LandeNex resetProduct = UsbProduct;
                            BackgroundWorker worker = new BackgroundWorker();
                            worker.WorkerReportsProgress = true;
                            worker.DoWork += (s, arg) =>
                                {
                                    SwitchResetSettingsCommand resetSw = new SwitchResetSettingsCommand(resetProduct);
                                    resetSw.Compile();
                                    resetSw.Execute();
                                    // Progress 25 carries the reset log entry as its user state to
                                    // the main progress handler.
                                    worker.ReportProgress(25, new LogEntry("Switch Settings", LogEntryStatus.Ok, resetSw.TxtLog));

                                    // Receives the same worker so its progress also goes through
                                    // the main view model's handler.
                                    ActionCommandResetFPGA actionFpgaReset = new ActionCommandResetFPGA(Mvm, new Actor(resetProduct), EDestination.Local, 0, worker, false);
                                    actionFpgaReset.Run();
                                };
                            worker.ProgressChanged += Mvm.DefaultProgressChanged;
                            worker.RunWorkerCompleted += (s, arg) =>
                            {
                                if (arg.Error != null)
                                {
                                    // The product captured at start is used, since UsbProduct
                                    // can be null if the selection changed meanwhile.
                                    Mvm.Logger.Log = new LogEntry("Switch Settings", LogEntryStatus.Error, "Unable to reset {0} to manufacturer settings ({1}).", resetProduct.Description, arg.Error.Message);
                                }
                                else
                                {
                                    Mvm.Logger.Log = new LogEntry("Switch Settings", LogEntryStatus.Ok, "Switch Settings have been reset to manufacturer settings.");
                                }
                                // Clears the shared progress value whether the reset succeeded or
                                // failed.
                                Mvm.InitProgress = 0;
                                IsIdle = true;
                                // Shown after both success and error, once IsIdle is already true.
                                MessageBox.Show("To complete the reinitialization, it is needed to power off and then manually restart the matrix.", "Valvalin");
                            };
                            worker.RunWorkerAsync();
                        }
                    },
                    param => true));
            }
        }
        #region IDataErrorInfo
        /// <summary>
        /// Always null, so no error is reported for the object as a whole, only per property
        /// through the indexer.
        /// </summary>
        public string Error
        {
            get { return null; }
        }

        /// <summary>
        /// Returns null for valid values and for any name not listed. Example: SerialNumber ""
        /// gives "Please enter a serial number", and PortTelnet 0 gives the 1 to 65535 message.
        /// </summary>
        public string this[string name]
        {
            get
            {
                string result = null;
                // Shared message for every octet check below.
                string valErr = "value must be between 0 and 255";

                // Nothing is checked for this name, so it always yields null.
                if (name == "Model")
                {
                }
                else if (name == "SerialNumber")
                {
                    // Count() is the LINQ character count; null is tested first so Count() never
                    // runs on null.
                    if (this.SerialNumber == null || this.SerialNumber.Count() == 0)
                    {
                        result = "Please enter a serial number";
                    }
                }
                else if (name == "FilterReplacementInterval")
                {
                    // Both ends are inclusive: 0 and 256 pass, while -1 and 257 fail.
                    if (this.FilterReplacementInterval < 0 || this.FilterReplacementInterval > 256)
                    {
                        result = "Enter valid interval (0 - 256)";
                    }
                }
                else if (name == "IsDhcpEnabled")
                {
                    result = null;
                }
                else if (name == "PortHttp")
                {
                    // 0 is accepted for the HTTP port, while the telnet check below requires at
                    // least 1.
                    if (this.PortHttp < 0 || this.PortHttp > UInt16.MaxValue)
                    {
                        result = String.Format("Port Http must be between 0 and {0}", UInt16.MaxValue);
                    }
                }
                else if (name == "PortTelnet")
                {
                    if (this.PortTelnet <= 0 || this.PortTelnet > UInt16.MaxValue)
                    {
                        result = String.Format("Port Ethernet must be between 1 and {0}", UInt16.MaxValue);
                    }
                }
                else if (name == "MacAddressA")
                {
                    // Each octet property is backed by a byte, so the getter's value is always
                    // within 0 to 255 when this check runs.
                    if (this.MacAddressA < 0 || this.MacAddressA > Byte.MaxValue) { result = valErr; }
                }
                else if (name == "MacAddressB")
                {
                    if (this.MacAddressB < 0 || this.MacAddressB > Byte.MaxValue) { result = valErr; }
                }
                else if (name == "MacAddressC")
                {
                    if (this.MacAddressC < 0 || this.MacAddressC > Byte.MaxValue) { result = valErr; }
                }
                else if (name == "MacAddressD")
                {
                    if (this.MacAddressD < 0 || this.MacAddressD > Byte.MaxValue) { result = valErr; }
                }
                else if (name == "IpAddressA")
                {
                    if (this.IpAddressA < 0 || this.IpAddressA > Byte.MaxValue) { result = valErr; }
                }
                else if (name == "IpAddressB")
                {
                    if (this.IpAddressB < 0 || this.IpAddressB > Byte.MaxValue) { result = valErr; }
                }
                else if (name == "IpAddressC")
                {
                    if (this.IpAddressC < 0 || this.IpAddressC > Byte.MaxValue) { result = valErr; }
                }
                else if (name == "IpAddressD")
                {
                    if (this.IpAddressD < 0 || this.IpAddressD > Byte.MaxValue) { result = valErr; }
                }
                else if (name == "IpNetMaskA")
                {
                    if (this.IpNetMaskA < 0 || this.IpNetMaskA > Byte.MaxValue) { result = valErr; }
                }
                else if (name == "IpNetMaskB")
                {
                    if (this.IpNetMaskB < 0 || this.IpNetMaskB > Byte.MaxValue) { result = valErr; }
                }
                else if (name == "IpNetMaskC")
                {
                    if (this.IpNetMaskC < 0 || this.IpNetMaskC > Byte.MaxValue) { result = valErr; }
                }
                else if (name == "IpNetMaskD")
                {
                    if (this.IpNetMaskD < 0 || this.IpNetMaskD > Byte.MaxValue) { result = valErr; }
                }
                else if (name == "IpGatewayA")
                {
                    if (this.IpGatewayA < 0 || this.IpGatewayA > Byte.MaxValue) { result = valErr; }
                }
                else if (name == "IpGatewayB")
                {
                    if (this.IpGatewayB < 0 || this.IpGatewayB > Byte.MaxValue) { result = valErr; }
                }
                else if (name == "IpGatewayC")
                {
                    if (this.IpGatewayC < 0 || this.IpGatewayC > Byte.MaxValue) { result = valErr; }
                }
                else if (name == "IpGatewayD")
                {
                    if (this.IpGatewayD < 0 || this.IpGatewayD > Byte.MaxValue) { result = valErr; }
                }
                else if (name == "DhcpIpAddressA")
                {
                    if (this.DhcpIpAddressA < 0 || this.DhcpIpAddressA > Byte.MaxValue) { result = valErr; }
                }
                else if (name == "DhcpIpAddressB")
                {
                    if (this.DhcpIpAddressB < 0 || this.DhcpIpAddressB > Byte.MaxValue) { result = valErr; }
                }
                else if (name == "DhcpIpAddressC")
                {
                    if (this.DhcpIpAddressC < 0 || this.DhcpIpAddressC > Byte.MaxValue) { result = valErr; }
                }
                else if (name == "DhcpIpAddressD")
                {
                    if (this.DhcpIpAddressD < 0 || this.DhcpIpAddressD > Byte.MaxValue) { result = valErr; }
                }
                else if (name == "DhcpIpNetMaskA")
                {
                    if (this.DhcpIpNetMaskA < 0 || this.DhcpIpNetMaskA > Byte.MaxValue) { result = valErr; }
                }
                else if (name == "DhcpIpNetMaskB")
                {
                    if (this.DhcpIpNetMaskB < 0 || this.DhcpIpNetMaskB > Byte.MaxValue) { result = valErr; }
                }
                else if (name == "DhcpIpNetMaskC")
                {
                    if (this.DhcpIpNetMaskC < 0 || this.DhcpIpNetMaskC > Byte.MaxValue) { result = valErr; }
                }
                else if (name == "DhcpIpNetMaskD")
                {
                    if (this.DhcpIpNetMaskD < 0 || this.DhcpIpNetMaskD > Byte.MaxValue) { result = valErr; }
                }
                else if (name == "DhcpIpGatewayA")
                {
                    if (this.DhcpIpGatewayA < 0 || this.DhcpIpGatewayA > Byte.MaxValue) { result = valErr; }
                }
                else if (name == "DhcpIpGatewayB")
                {
                    if (this.DhcpIpGatewayB < 0 || this.DhcpIpGatewayB > Byte.MaxValue) { result = valErr; }
                }
                else if (name == "DhcpIpGatewayC")
                {
                    if (this.DhcpIpGatewayC < 0 || this.DhcpIpGatewayC > Byte.MaxValue) { result = valErr; }
                }
                else if (name == "DhcpIpGatewayD")
                {
                    if (this.DhcpIpGatewayD < 0 || this.DhcpIpGatewayD > Byte.MaxValue) { result = valErr; }
                }
                // Null here means no error for the requested property name.
                return result;
            }
        }
        #endregion

    }
}
