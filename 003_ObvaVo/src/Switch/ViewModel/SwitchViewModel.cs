/*
 * Presents one switch to the WPF screens. SwitchViewModel wraps the LorroRel product and mirrors
 * its I/O cards, ports, zones, crosspoint and RS-232 routes, and alarms as observable collections.
 * Its commands turn UI actions into device commands sent through Product.PrimaryManager. The
 * constructor only builds empty collections and child view models. Synch then fills everything
 * from the product in a set order, because ports look up their card in IoCardDict and connections
 * look up ports in PortsDict. Keyed dictionaries keep zone, connection and alarm objects across
 * syncs so bindings hold the same instances. Refresh commands reread routing from the device and
 * write the results into those objects when the command completes.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;

#endregion Using Directives

namespace ObvaVo.Switch.ViewModel
{
    /// <summary>
    /// Holds everything shown for one switch. Child view models receive this instance, which lets
    /// them reach its collections, dictionaries and Product.
    /// </summary>
    public class SwitchViewModel : BasicViewModel
    {
        #region React to events

        /// <summary>
        /// Msvm supplies the shared settings behind SwitchMode, the logger used by SetMessage, and
        /// the save-aliases command that runs when a zone is selected.
        /// </summary>
        public MultiSwitchViewModel Msvm { get; set; }
        public LorroRel Product { get; set; }
        /// <summary>
        /// Each read goes through Product, so these getters throw while Product is null. AddZone
        /// and RemoveZone edit the Zones list of this alias.
        /// </summary>
        public SwitchAlias SwitchAlias { get { return Product.SwitchAlias; } }

        private SwitchCommandDeviceInfo DeviceInfo { get { return Product.DeviceInfo; } }
        private SwitchCommandDeviceInfoExtra DeviceInfoExtra { get { return Product.DeviceInfoExtra; } }
        private SwitchCommandDeviceInfoIoCards DeviceInfoIoCards { get { return Product.DeviceInfoIoCards; } }

        private bool _IsBusy { get; set; }
        public bool IsBusy
        {
            get { return _IsBusy; }
            // Besides raising the change, the setter shows the wait cursor on the main window
            // while busy and the arrow cursor otherwise. It touches
            // Application.Current.MainWindow, so it must be set on the UI thread. For this reason
            // ActivateCommand clears it in a continuation scheduled on the captured
            // synchronization context.
            set
            {
                _IsBusy = value;
                if (value)
                {
                    System.Windows.Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Wait;
                }
                else
                {
                    System.Windows.Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Arrow;
                }
                NotifyPropertyChanged("IsBusy");
            }
        }
    
        /// <summary>
        /// SwitchInfoVM comes from the constructor. ConfigSettings and UnsolicitedSettings stay
        /// null until the first Synch creates them.
        /// </summary>
        public SwitchInfoViewModel SwitchInfoVM { get; protected set; }
        /// <summary>
        /// Replaced by a new instance on every Synch, followed by a change notification so bindings
        /// pick up the new object.
        /// </summary>
        public SwitchConfigSettingsViewModel ConfigSettings { get; protected set; }
        public UnsolicitedSettingsViewModel UnsolicitedSettings { get; protected set; }
        public ObservableCollection<PortViewModel> Ports { get; set; }
        public ObservableCollection<IoCardViewModel> IoCards { get; set; }
        public ObservableCollection<ZoneViewModel> Zones { get; set; }
        /// <summary>
        /// Holds one SwitchConnection per output port, in the order of Product.Connections.
        /// Rs232Connections below holds one entry per output in the same way.
        /// </summary>
        public ObservableCollection<SwitchConnection> Connections { get; set; }
        public ObservableCollection<SwitchRs232Connection> Rs232Connections { get; set; }
        public StatusViewModelView SwitchSystemStatus { get; protected set; }
        public ObservableCollection<SwitchAlarmViewModel> Alarms { get; set; }
        public TemperatureMonitoringViewModel TemperatureMonitoring { get; set; }
        public FanMonitoringViewModel FanMonitoring { get; set; }
        public VoltageMonitoringViewModel VoltageMonitoring { get; set; }
        public PowerSupplyMonitoringViewModel PowerSupplyMonitoring { get; set; }
        public FilterReplacementMonitoringViewModel AirFilterMonitoring { get; set; }
        public ObservableCollection<InternalComPortViewModel> SwitchInternalComPorts { get; set; }
        /// <summary>
        /// Pvm is created before Zvvm because the zone view model takes it. SyncZonesEditor later
        /// reaches it through Zvvm.Pvm.
        /// </summary>
        public SwitchPortsPresenterViewModel Pvm { get; set; }
        public ZoneViewViewModel Zvvm { get; set; }
        public PresetsViewModel PresetsManager { get; protected set; }

        #endregion React to events


        #region Get Custom Properties

        /// <summary>
        /// The mode is stored in Msvm.SwitchSettingsOptions, not on this switch. The setter does
        /// nothing when the value is unchanged, so rebinding the same mode sends no command.
        /// </summary>
        public ESystemMode SwitchMode 
        { 
            get 
            {
                return Msvm.SwitchSettingsOptions.SwitchMode;               
            }
            set
            {
                if (Msvm.SwitchSettingsOptions.SwitchMode != value)
                {
                    // The shared option is written before the command is sent. If the send throws,
                    // the stored mode has already changed.
                    Msvm.SwitchSettingsOptions.SwitchMode = value;
                    // all perform command
                    SwitchCommandSwitchMode command = new SwitchCommandSwitchMode(value);
                    // Sends the mode command and waits, with 5000 as the timeout. The two
                    // notifications that follow refresh both the enum and its display text.
                    Product.PrimaryManager.SendCommandAndWait(command, 5000);
                    NotifyPropertyChanged("SwitchMode");
                    NotifyPropertyChanged("SwitchModeStr");
                }
            }
        }

        /// <summary>
        /// Display text for SwitchMode. It has no setter of its own, so the SwitchMode setter
        /// raises its change.
        /// </summary>
        public string SwitchModeStr
        {
            get
            {
                switch (SwitchMode)
                {
                    case ESystemMode.SingleSwitching:
                        return "Simplex";
                    case ESystemMode.DualSwitching:
                        return "Duplex";
                    default:
                        return "Unknown mode";
                }
            }
        }

        /// <summary>
        /// Uses the connection's own ToString text, or "Not connected" when the primary manager has
        /// no connection. Product and PrimaryManager must be non-null here.
        /// </summary>
        public string ConnectionDescription
        {
            get
            {
                if (Product.PrimaryManager.Connection == null)
                {
                    return "Not connected";
                }
                return Product.PrimaryManager.Connection.ToString();
            }
        }

        /// <summary>
        /// Sends the message to Msvm's shared logger with an empty detail text. MessageText and
        /// MessageIcon below are not affected.
        /// </summary>
        public void SetMessage(string message, UI.EIconType iconType)
        {
            Msvm.Logger.SetMessage(message, iconType, "");
        }

        private string _MessageText { get; set; }
        public string MessageText
        {
            get
            {
                return _MessageText;
            }
            set
            {
                _MessageText = value;
                NotifyPropertyChanged("MessageText");
            }
        }

        private UI.EIconType _MessageIcon { get; set; }
        public UI.EIconType MessageIcon
        {
            get
            {
                return this._MessageIcon;
            }
            set
            {
                this._MessageIcon = value;
                NotifyPropertyChanged("MessageIcon");
            }
        }

        /// <summary>
        /// Returns the monitoring enable and disable lines that the monitoring commands append. No
        /// change is raised when lines are added, so a binding sees new text only when it rereads
        /// the property.
        /// </summary>
        public string Log { get { return _log.ToString(); } }

        private StringBuilder _log = new StringBuilder();

        /// <summary>
        /// Only for IO cards tabs.
        /// </summary>
        private IoCardViewModel _PortsConfigSelectedIoCard { get; set; }
        /// <summary>
        /// Only for IO cards tabs.
        /// </summary>
        public IoCardViewModel PortsConfigSelectedIoCard
        {
            get { return _PortsConfigSelectedIoCard; }
            // Synch sets this to null and then to the first card, if there is one.
            set
            {
                _PortsConfigSelectedIoCard = value;
                NotifyPropertyChanged("PortsConfigSelectedIoCard");
            }
        }

        #endregion Get Custom Properties


        #region Dictionaries to share the connection between the different elements

        /// <summary>
        /// Keyed by port id. The connection code treats a port id as the device's zero-based index
        /// plus one. Synch clears and rebuilds this dictionary on every call.
        /// </summary>
        public readonly Dictionary<int, PortViewModel> PortsDict = new Dictionary<int,PortViewModel>();
        /// <summary>
        /// Must be filled before the ports are built, because each PortViewModel is given
        /// IoCardDict[port.IoCardId]. A port that names a card not in this dictionary makes that
        /// lookup throw KeyNotFoundException.
        /// </summary>
        public readonly Dictionary<int, IoCardViewModel> IoCardDict = new Dictionary<int,IoCardViewModel>();
        /// <summary>
        /// Synch never clears this dictionary. An existing zone therefore keeps its view model and
        /// its event handler across syncs. AddZone and RemoveZone keep it matched with Zones.
        /// </summary>
        private Dictionary<string, ZoneViewModel> ZonesDict = new Dictionary<string, ZoneViewModel>();
        /// <summary>
        /// Never cleared. Each output port id keeps one SwitchConnection for the life of this view
        /// model, and later syncs update that object in place.
        /// </summary>
        public readonly Dictionary<int, SwitchConnection> ConnectionsDict = new Dictionary<int,SwitchConnection>();
        public readonly Dictionary<int, SwitchRs232Connection> Rs232ConnectionsDict = new Dictionary<int,SwitchRs232Connection>();
        /// <summary>
        /// Keeps only the first view model seen for each alarm type. Later syncs add the stored one
        /// to Alarms.
        /// </summary>
        private readonly Dictionary<EAlarmType, SwitchAlarmViewModel> AlarmsDict = new Dictionary<EAlarmType, SwitchAlarmViewModel>();

        #endregion Dictionaries to share the connection between the different elements


        /// <summary>
        /// Builds empty collections and the child view models, each of which receives this
        /// instance, then registers with Msvm. No device data is loaded until Synch runs.
        /// </summary>
        public SwitchViewModel(MultiSwitchViewModel msvm, LorroRel product, SwitchInfoViewModel switchInfoVM)
        {
            Msvm = msvm;
            Product = product;
            SwitchInfoVM = switchInfoVM;
            // A null or empty name becomes "Ser#: " followed by the serial number. For example,
            // serial 1234 gives "Ser#: 1234".
            if (SwitchInfoVM.SwitchName == null || SwitchInfoVM.SwitchName == "")
            {
                SwitchInfoVM.SwitchName = "Ser#: " + SwitchInfoVM.SerialNumber;
            }

            IoCards = new ObservableCollection<IoCardViewModel>();
            Zones = new ObservableCollection<ZoneViewModel>();
            Ports = new ObservableCollection<PortViewModel>();
            Connections = new ObservableCollection<SwitchConnection>();
            Rs232Connections = new ObservableCollection<SwitchRs232Connection>();
            Alarms = new ObservableCollection<SwitchAlarmViewModel>();
            SwitchInternalComPorts = new ObservableCollection<InternalComPortViewModel>();
            SwitchSystemStatus = new StatusViewModelView(this);
            TemperatureMonitoring = new TemperatureMonitoringViewModel(this);
            FanMonitoring = new FanMonitoringViewModel(this);
            VoltageMonitoring = new VoltageMonitoringViewModel(this);
            PowerSupplyMonitoring = new PowerSupplyMonitoringViewModel(this);
            AirFilterMonitoring = new FilterReplacementMonitoringViewModel(this);
            Pvm = new SwitchPortsPresenterViewModel(this);
            Zvvm = new ZoneViewViewModel(this, Pvm);
            // The presets manager is given the product's memory presets and file presets. Its
            // contents are loaded later by PresetsManager.Sync in Synch.
            PresetsManager = new PresetsViewModel(this, product.SwitchMemoryPresets, product.SwitchFilePresets);

            NotifyPropertyChanged("TemperatureMonitoring");

            // Each change of SelectedZone in the zone editor runs Msvm.SaveAliasesCommand with a
            // null parameter.
            Zvvm.PropertyChanged += (s, arg) =>
            {
                if (arg.PropertyName == "SelectedZone")
                {
                    Msvm.SaveAliasesCommand.Execute(null);
                }
            };
            
            // Hands this fully built instance to Msvm as the last step of construction.
            Msvm.RegisterSwitchEvents(this);
        }

        /// <summary>
        /// Reloads the view from Product in a fixed order. The order is: cards, zones, ports (which
        /// need IoCardDict), each card's port list (which reads Ports), zone contents, crosspoint
        /// and RS-232 connections (which need PortsDict), settings, alarms, monitoring, zone
        /// editor, internal COM ports, unsolicited settings and presets. Last comes the placing of
        /// unzoned ports, which needs Zones and Connections filled.
        /// </summary>
        public void Synch()
        {
            // Looks up the model description in the static Models table of
            // SwitchConfigSettingsViewModel, using the product's model id.
            SwitchInfoVM.SwitchDescription = SwitchConfigSettingsViewModel.Models[Product.SwitchConfigSettings.ModelId];
            
            NotifyPropertyChanged("SwitchMode");

            // Sync IO Cards
            IoCardDict.Clear();
            IoCards.Clear();
            // IoCardDict and the IoCards collection are both cleared, so calling Synch again
            // rebuilds the card view models.
            foreach (LorroRelIoCard mio in Product.IoCards)
            {
                var iocardvm = new IoCardViewModel(this, mio);
                // Uses indexed assignment. If two cards share an id, the dictionary keeps the
                // later one while IoCards lists both.
                IoCardDict[mio.Id] = iocardvm;
                IoCards.Add(iocardvm);
            }

            // Cleared first so that a switch with no cards ends with no selection, rather than
            // keeping a card from the previous sync.
            PortsConfigSelectedIoCard = null;
            if (IoCards.Count() > 0)
            {
                PortsConfigSelectedIoCard = IoCards[0];
            }
            
            // Sync Zones
            Zones.Clear();
            // Zones is rebuilt in the order of Product.Zones. When a view model is already stored
            // under the same name, it is reused.
            foreach (KeyValuePair<string, SwitchZone> kpz in Product.Zones)
            {
                if (!ZonesDict.ContainsKey(kpz.Key))
                {
                    ZoneViewModel zvm = new ZoneViewModel(this, kpz.Value);
                    // Only ZoneType and ZoneMode changes are passed up as a Zones change. Reused
                    // view models skip this branch, so each one gets the handler once.
                    zvm.PropertyChanged += (s, arg) =>
                        {
                            switch (arg.PropertyName)
                            {
                                case "ZoneType":
                                case "ZoneMode":
                                    NotifyPropertyChanged("Zones");
                                    break;
                            }
                        };
                    ZonesDict[kpz.Key] = zvm;
                }
                Zones.Add(ZonesDict[kpz.Key]);
            }

            // Synch Ports
            PortsDict.Clear();
            {
                // Gets ports of both connector kinds. Only the first port with each id is wrapped,
                // and later duplicates are skipped.
                ObservableCollection<LorroRelPort> ports = Product.QueryPorts(EPortConnector.Both, false, null);
                Ports.Clear();
                foreach (LorroRelPort port in ports)
                {
                    if (!PortsDict.ContainsKey(port.Id))
                    {
                        var portvm = new PortViewModel(this, IoCardDict[port.IoCardId], port);

                        // A name change on any port raises Ports, IoCards and Zones, so views
                        // bound to any of these three lists refresh.
                        portvm.PropertyChanged += (s, arg) =>
                        {
                            switch (arg.PropertyName)
                            {
                                case "SimplexTransmitterName":
                                case "SimplexReceiverName":
                                case "DuplexName":
                                    NotifyPropertyChanged("Ports");
                                    NotifyPropertyChanged("IoCards");
                                    NotifyPropertyChanged("Zones");
                                    break;
                            }
                        };
                        // The port view model syncs itself before it is stored and listed.
                        portvm.Sync();
                        PortsDict[port.Id] = portvm;
                        Ports.Add(portvm);
                    }
                }
                
                NotifyPropertyChanged("Ports");
            
                // Must come after the port loop. Each card's Synch filters Svm.Ports by card id,
                // so running it earlier would find no ports.
                foreach(IoCardViewModel iocardvm in IoCards)
                {
                    iocardvm.Synch();
                }
                
                NotifyPropertyChanged("IoCards");

                // Loads each zone's contents from the product now that every port view model
                // exists.
                foreach (ZoneViewModel zvm in Zones)
                {
                    zvm.SynchFromDatabase();
                }

                NotifyPropertyChanged("Zones");

                // Runs after PortsDict is filled, because GetPort returns null for any id not yet
                // added.
                SynchConnections();
                NotifyPropertyChanged("Connections");

                SynchRs232Connections();
                NotifyPropertyChanged("Rs232Connections");

                // Creates a fresh settings view model on every sync and points it back at this
                // switch through its Svm property.
                ConfigSettings = new SwitchConfigSettingsViewModel(Msvm.Mvm, Product.SwitchConfigSettings);
                ConfigSettings.Svm = this;
                NotifyPropertyChanged("ConfigSettings");

                SyncAlarms();
                NotifyPropertyChanged("Alarms");

                TemperatureMonitoring.Sync();
                FanMonitoring.Sync();
                SyncZonesEditor();

                SwitchInternalComPorts.Clear();
                // The collection was cleared on the line above, so repeated syncs do not collect
                // duplicate COM port view models.
                Product.InternalComPorts.ForEach(comPort => SwitchInternalComPorts.Add(new InternalComPortViewModel(this, comPort)));

                UnsolicitedSettings = new UnsolicitedSettingsViewModel(this, Product.UnsolicitedSettings);
                NotifyPropertyChanged("UnsolicitedSettings");

                PresetsManager.Sync();

                // Runs last because it reads both Zones and Connections.
                AssignUnzonedPorts();
            }
        }

        /// <summary>
        /// Puts each routed port that belongs to no zone into a catch-all zone for the current
        /// mode. Inputs go to "Unassigned Sources" and outputs to "Unassigned Destinations", and
        /// each zone is created through Zvvm the first time it is needed. Only connections with an
        /// input port are examined, so the output of an unrouted connection is left as it is.
        /// </summary>
        private void AssignUnzonedPorts()
        {
            // Each catch-all zone is found once, by both mode and name. A zone with the same name
            // but the other mode does not match.
            var unassgZone = Zones.FirstOrDefault(item => item.ZoneMode == SwitchMode && item.Name == "Unassigned Sources");
            var unassDestZone = Zones.FirstOrDefault(item => item.ZoneMode == SwitchMode && item.Name == "Unassigned Destinations");

            foreach (SwitchConnection connection in Connections)
            {
                if (connection.InputPort != null)
                {
                    // A port counts as zoned if any zone, of any mode, contains a port with its
                    // id.
                    ZoneViewModel nativeZone = Zones.FirstOrDefault(item =>
                    {
                        foreach (var port in item.Ports)
                        {
                            if (connection.InputPort.Id == port.Id)
                            {
                                return true;
                            }
                        }

                        return false;
                    });

                    if (nativeZone == null)
                    {
                        if (unassgZone == null)
                        {
                            // The new zone is kept in the local variable, so later connections in
                            // this call reuse it instead of creating another.
                            unassgZone = Zvvm.AddZone(EZoneType.Sources, SwitchMode, "Unassigned Sources");
                        }
                        Zvvm.AddPortToZone(connection.InputPort, unassgZone);
                    }

                    if (connection.OutputPort != null)
                    {
                        // Same search for the output port. It runs only for connections that have
                        // an input port.
                        ZoneViewModel nativeZone1 = Zones.FirstOrDefault(item =>
                        {
                            foreach (var port in item.Ports)
                            {
                                if (connection.OutputPort.Id == port.Id)
                                {
                                    return true;
                                }
                            }

                            return false;
                        });

                        if (nativeZone1 == null)
                        {
                            if (unassDestZone == null)
                            {
                                unassDestZone = Zvvm.AddZone(EZoneType.Destinations, SwitchMode, "Unassigned Destinations");
                            }
                            Zvvm.AddPortToZone(connection.OutputPort, unassDestZone);
                        }
                    } 
                }
            }
        }

        /// <summary>
        /// Rebuilds Connections from Product.Connections, which maps a zero-based output index to a
        /// zero-based input index. For example, the entry 2 -&gt; 4 becomes output port 3 routed
        /// from input port 5.
        /// </summary>
        public void SynchConnections()
        {
            Connections.Clear();
            foreach (KeyValuePair<int, int> kpc in Product.Connections)
            {
                // adjust for 0 index device commands
                int outputId = kpc.Key + 1;
                int inputId = kpc.Value + 1;
                // An input id larger than the number of map entries means no route. With 16
                // entries, a stored 16 gives id 17, which becomes 0. A stored -1 gives 0 directly.
                if (inputId > Product.Connections.Count())
                {
                    inputId = 0;
                }

                // GetPort returns null for any id that has no port view model.
                PortViewModel outputPort = GetPort(outputId);
                PortViewModel inputPort = inputId != 0 ? GetPort(inputId) : null;
                // Only routed pairs set the connected flags. An unrouted output leaves both ports'
                // flags unchanged.
                if (inputPort != null && inputId != 0)
                {
                    outputPort.IsConnectedAsDestination = true;
                    inputPort.IsConnectedAsSource = true;
                }

                // A SwitchConnection object is reused across syncs per output id, so bindings hold
                // the same instance. Because of that, an existing entry is kept and the new
                // input port computed above is written into it.
                if (!ConnectionsDict.ContainsKey(outputId))
                {
                    // The last argument records whether the output was routed when the object was
                    // created. Later syncs change only InputPort.
                    ConnectionsDict[outputId] = new SwitchConnection(this, inputPort, outputPort, inputId != 0);
                }
                else
                {
                    ConnectionsDict[outputId].InputPort = inputPort;
                }
                Connections.Add(ConnectionsDict[outputId]);
            }
        }

        /// <summary>
        /// Same pattern for RS-232. Product.Rs232Connections maps a zero-based output index to a
        /// routing source, and the output id is that index plus one.
        /// </summary>
        public void SynchRs232Connections()
        {
            Rs232Connections.Clear();
            foreach (KeyValuePair<int, ERs232RoutingSource> kpc in Product.Rs232Connections)
            {
                int outputId = kpc.Key + 1;
                ERs232RoutingSource source = kpc.Value;
                PortViewModel outputPort = GetPort(outputId);
                // outputPort is used without a null check, so every key in the map must match a
                // port in PortsDict. The flag is cleared whenever the source is None.
                outputPort.IsRs232ConnectedAsDestination = source != ERs232RoutingSource.None;

                // RS-232 connection objects are kept per output id, just like crosspoint
                // connections. A reused entry gets the new source written into it.
                if (!Rs232ConnectionsDict.ContainsKey(outputId))
                {
                    // Created once per output id, like crosspoint connections. Later syncs only
                    // write the new source into it.
                    Rs232ConnectionsDict[outputId] = new SwitchRs232Connection(this, source, outputPort);
                }
                else
                {
                    Rs232ConnectionsDict[outputId].Rs232Source = source;
                }
                Rs232Connections.Add(Rs232ConnectionsDict[outputId]);
            }
        }

        /// <summary>
        /// Alarms follows the order of Product.Alarms. A view model is built for every alarm, but
        /// when its type is already in AlarmsDict, the stored view model is added instead.
        /// </summary>
        public void SyncAlarms()
        {
            Alarms.Clear();
            foreach (SwitchAlarm alarm in Product.Alarms)
            {
                var alarmvm = new SwitchAlarmViewModel(this, alarm);
                if (!AlarmsDict.ContainsKey(alarm.AlarmType))
                {
                    AlarmsDict[alarm.AlarmType] = alarmvm;
                }
                Alarms.Add(AlarmsDict[alarm.AlarmType]);
            }
            NotifyPropertyChanged("Alarms");
        }

        /// <summary>
        /// Refreshes both card lists in the zone editor's port presenter, then runs its
        /// RefreshZones command with a null parameter.
        /// </summary>
        public void SyncZonesEditor()
        {
            Zvvm.Pvm.IoCardsLeft.Refresh();
            Zvvm.Pvm.IoCardsRight.Refresh();
            Zvvm.RefreshZones.Execute(null);
        }
        
        
        #region Commands

        /// <summary>
        /// Get all the different platforms and peripherals present in this switch and send that
        /// information to the appropriate display on the gui.
        /// </summary>
        protected ICommand _ActivateCommand { get; set; }

        /// <summary>
        /// Runs Product.Activate on a thread-pool task. When the task ends, whether faulted or not,
        /// the continuation updates the connection status, clears IsBusy and raises SwitchMode and
        /// Initialized on the synchronization context captured when the command ran.
        /// </summary>
        public ICommand ActivateCommand
        {
            get
            {
                if (_ActivateCommand == null)
                {
                    _ActivateCommand = new RelayCommand(
                        param =>
                        {
                            // Set before the task starts. This disables the command through its
                            // CanExecute check and shows the wait cursor until the continuation
                            // runs.
                            IsBusy = true;
                            NotifyPropertyChanged("Initialized");
                            Task.Factory.StartNew(() =>
                            {
                                Product.Activate();
                            }).ContinueWith(t =>
                            {
                                SwitchInfoVM.UpdateConnectionStatus();
                                IsBusy = false;
                                NotifyPropertyChanged("SwitchMode");
                                NotifyPropertyChanged("Initialized");
                            }, TaskScheduler.FromCurrentSynchronizationContext());
                        },
                            // Make sure we have a switch to activate first :)
                        param => !IsBusy && (Product != null && Product.PrimaryManager != null)
                    );
                }
                return _ActivateCommand;
            }
        }

        protected ICommand _ActivateMonitoringCommand { get; set; }

        /// <summary>
        /// Enabled only when the primary manager's workers are running and a monitoring object
        /// exists. Monitoring starts only if the switch's EnableMonitoring flag is set, and a line
        /// is logged to Log first.
        /// </summary>
        public ICommand ActivateMonitoringCommand
        {
            get
            {
                if (_ActivateMonitoringCommand == null)
                {
                    _ActivateMonitoringCommand = new RelayCommand(
                        param =>
                        {
                            if (SwitchInfoVM.EnableMonitoring)
                            {
                                _log.AppendFormat("Enabling monitoring on {0} (switch id: {1}).{2}", SwitchInfoVM.ConnectionInfo, SwitchInfoVM.SerialNumber, Environment.NewLine);
                                ActivateMonitoring();
                            }
                        },
                            // Make sure we have a switch to activate first :)
                        param => Product != null && Product.PrimaryManager != null && Product.PrimaryManager.AreWorkersRunning() && Product.PrimaryMonitoring != null
                    );
                }
                return _ActivateMonitoringCommand;
            }
        }

        /// <summary>
        /// This public method starts monitoring directly, without the command's checks or the log
        /// line.
        /// </summary>
        public void ActivateMonitoring()
        {
            Product.PrimaryMonitoring.StartMonitoring();
        }

        protected ICommand _DeactivateMonitoringCommand { get; set; }

        /// <summary>
        /// Mirrors the activate command. Monitoring is stopped, after a log line, only when
        /// MonitoringStarted is true.
        /// </summary>
        public ICommand DeactivateMonitoringCommand
        {
            get
            {
                if (_DeactivateMonitoringCommand == null)
                {
                    _DeactivateMonitoringCommand = new RelayCommand(
                        param =>
                        {
                            if (Product.PrimaryMonitoring.MonitoringStarted)
                            {
                                _log.AppendFormat("Disabling monitoring on {0} (switch id: {1}).{2}", SwitchInfoVM.ConnectionInfo, SwitchInfoVM.SerialNumber, Environment.NewLine);
                                DeactivateMonitoring();
                            }
                        },
                        // Make sure we have a switch to deactivate monitoring
                        param => Product != null && Product.PrimaryManager != null && Product.PrimaryManager.AreWorkersRunning() && Product.PrimaryMonitoring != null
                    );
                }
                return _DeactivateMonitoringCommand;
            }
        }

        public void DeactivateMonitoring()
        {
            Product.PrimaryMonitoring.StopMonitoring();
        }

        protected ICommand _ResetCrosspointRouting { get; set; }

        /// <summary>
        /// Sends the crosspoint clear without waiting, then gives the manager a
        /// SwitchLayoutChangedUnexCommand as an unexpected message. The view's own Connections are
        /// not edited here.
        /// </summary>
        public ICommand ResetCrosspointRouting
        {
            get
            {
                if (_ResetCrosspointRouting == null)
                {
                    _ResetCrosspointRouting = new RelayCommand(
                        param =>
                        {
                            SwitchCommandCrossPointMapClear msg = new SwitchCommandCrossPointMapClear();
                            Product.PrimaryManager.SendCommand(msg);
                            Product.PrimaryManager.PushUnexpected(new SwitchLayoutChangedUnexCommand());
                        },
                        param => Product != null && Product.PrimaryManager != null && Product.PrimaryManager.AreWorkersRunning() && Product.PrimaryMonitoring != null
                    );
                }
                return _ResetCrosspointRouting;
            }
        }

        protected ICommand _ResetRs232Routing { get; set; }

        /// <summary>
        /// Waits on the clear, with 5000 as the timeout, before running the RS-232 refresh, so the
        /// reread is sent only after the clear has been sent and waited on.
        /// </summary>
        public ICommand ResetRs232Routing
        {
            get
            {
                if (_ResetRs232Routing == null)
                {
                    _ResetRs232Routing = new RelayCommand(
                        param =>
                        {
                            SwitchCommandRs232RoutingMapClear msg = new SwitchCommandRs232RoutingMapClear();
                            Product.PrimaryManager.SendCommandAndWait(msg, 5000);
                            RefreshRs232Connections.Execute(null);
                        },
                        // Make sure we have a switch 
                        param => Product != null && Product.PrimaryManager != null && Product.PrimaryManager.AreWorkersRunning() && Product.PrimaryMonitoring != null
                    );
                }
                return _ResetRs232Routing;
            }
        }

        protected ICommand _RefreshConnections { get; set; }

        /// <summary>
        /// Reads the full crosspoint map from the device. The reconciliation with the existing
        /// SwitchConnection objects happens inside CommandCompleted. The handler is attached before
        /// the command is sent.
        /// </summary>
        public ICommand RefreshConnections
        {
            get
            {
                if (_RefreshConnections == null)
                {
                    _RefreshConnections = new RelayCommand(
                        param =>
                        {
                            SwitchCommandCrossPointMap updatedConnections = new SwitchCommandCrossPointMap(0);

                            updatedConnections.CommandCompleted += () =>
                            {
                                // now we've gotten a complete connection list to match with whats happening in the ui
                                // so set the non routed ports as disconnected
                                foreach (var pvm in Ports)
                                {
                                    pvm.IsConnectedAsSource = false;
                                    pvm.IsConnectedAsDestination = false;
                                }

                                foreach (var conn in Connections)
                                {
                                    // An output id beyond the returned map has no entry and is
                                    // left unrouted. For example, id 20 with a 16-entry map gets
                                    // no input.
                                    if (conn.OutputPort.Id > updatedConnections.MapOutputToInput.Count())
                                    {
                                        conn.InputPort = null;
                                        continue;
                                    }

                                    // Map values are zero-based input indices, and any negative
                                    // value means no route. A value of 4 selects PortsDict[5].
                                    int portIndexInput = updatedConnections.MapOutputToInput[conn.OutputPort.Id - 1];
                                    
                                    bool isConnected = portIndexInput >= 0;
                                    if (isConnected)
                                    {
                                        conn.OutputPort.IsConnectedAsDestination = true;

                                        // adjust for 0 index device commands
                                        conn.InputPort = PortsDict[portIndexInput + 1];
                                        // PortsDict[...] on the line above throws
                                        // KeyNotFoundException if the device reports an input that
                                        // has no port view model.
                                        conn.InputPort.IsConnectedAsSource = true;
                                    }
                                    else
                                    {
                                        conn.OutputPort.IsConnectedAsDestination = false;
                                        conn.InputPort = null;
                                    }
                                }
                            	NotifyPropertyChanged("Connections");
                            };
                            
                            // Waits on the map command with 5000 as the timeout. The port flags
                            // and InputPort values change only when CommandCompleted fires.
                            Product.PrimaryManager.SendCommandAndWait(updatedConnections, 5000);
                        },
                        param => true
                    );
                }
                return _RefreshConnections;
            }
        }

        protected ICommand _RefreshRs232Connections { get; set; }

        /// <summary>
        /// Reconciles RS-232 sources the same way. This map is sent with SendCommand, without
        /// waiting, so the update happens whenever CommandCompleted fires. Unlike the crosspoint
        /// refresh, it does not reset the flags on every port first.
        /// </summary>
        public ICommand RefreshRs232Connections
        {
            get
            {
                if (_RefreshRs232Connections == null)
                {
                    _RefreshRs232Connections = new RelayCommand(
                        param =>
                        {
                            SwitchCommandRs232RoutingMap updatedConnections = new SwitchCommandRs232RoutingMap();

                            updatedConnections.CommandCompleted += () =>
                            {
                                foreach (var conn in Rs232Connections)
                                {
                                    // An output beyond the returned map is set to None, but its
                                    // IsRs232ConnectedAsDestination flag is left as it was.
                                    if (conn.OutputPort.Id > updatedConnections.MapOutputToInput.Count())
                                    {
                                        conn.Rs232Source = ERs232RoutingSource.None;
                                        continue;
                                    }

                                    // Here the map holds routing sources directly, indexed by
                                    // output id minus one.
                                    ERs232RoutingSource portIndexInput = updatedConnections.MapOutputToInput[conn.OutputPort.Id - 1];

                                    bool isConnected = portIndexInput != ERs232RoutingSource.None;
                                    if (isConnected)
                                    {
                                        conn.OutputPort.IsRs232ConnectedAsDestination = true;
                                        conn.Rs232Source = portIndexInput;
                                    }
                                    else
                                    {
                                        conn.OutputPort.IsRs232ConnectedAsDestination = false;
                                        conn.Rs232Source = ERs232RoutingSource.None;
                                    }
                                }
                                NotifyPropertyChanged("Rs232Connections");
                            };

                            Product.PrimaryManager.SendCommand(updatedConnections);
                        },
                        param => true
                    );
                }
                return _RefreshRs232Connections;
            }
        }

        #endregion Commands


        #region UI Interaction
        /// <summary>
        /// A null source is sent to the product as id 0, the value SynchConnections also uses for
        /// no route. The stored connection for portTo then gets the new source. ConnectionsDict
        /// must already hold portTo.Id. The connected flags on the ports are not changed here.
        /// </summary>
        public void SetConnection(PortViewModel portFrom, PortViewModel portTo)
        {
            if (portFrom == null)
            {
                Product.SetConnection(0, portTo.Id);
            }
            else
            {
                Product.SetConnection(portFrom.Id, portTo.Id);
            }
            ConnectionsDict[portTo.Id].InputPort = portFrom;
        }

        protected ICommand _ShutDownCommand { get; set; }

        /// <summary>
        /// Sends the shutdown and waits, with 5000 as the timeout. There is no confirmation, unlike
        /// the two reset commands.
        /// </summary>
        public ICommand ShutDownCommand
        {
            get
            {
                if (_ShutDownCommand == null)
                {
                    _ShutDownCommand = new RelayCommand(
                        param =>
                        {
                            Product.PrimaryManager.SendCommandAndWait(new SwitchShutDownCommand(), 5000);
                        },
                        param => true
                    );
                }
                return _ShutDownCommand;
            }
        }

        protected ICommand _ResetSwitch { get; set; }

        /// <summary>
        /// Asks for OK or Cancel first. Only on OK does it send a system init with ResetSwitch and
        /// wait. A success message goes through the logger when the command completes.
        /// </summary>
        public ICommand ResetSwitch
        {
            get
            {
                if (_ResetSwitch == null)
                {
                    _ResetSwitch = new RelayCommand(
                        param =>
                        {
                            System.Windows.MessageBoxResult res = System.Windows.MessageBox.Show("This will restart the switch. Press ok to continue or cancel to abort.", "Valvalin Control", System.Windows.MessageBoxButton.OKCancel);
                            if (res == System.Windows.MessageBoxResult.OK)
                            {
                                SwitchCommandSystemInit msg = new SwitchCommandSystemInit(SwitchInitType.ResetSwitch);
                                msg.CommandCompleted += () =>
                                    {
                                        SetMessage(string.Format("Switch {0} has been reset.", SwitchInfoVM.SerialNumber), ObvaVo.UI.EIconType.IconOk);
                                    };
                                Product.PrimaryManager.SendCommandAndWait(msg, 5000);
                            }
                        },
                        param => true
                    );
                }
                return _ResetSwitch;
            }
        }

        protected ICommand _ResetToManufacturerSettings { get; set; }

        /// <summary>
        /// After confirmation, sends the manufacturer-settings init and waits. Any exception from
        /// the send is logged as an error. The power-off notice is shown either way, and then
        /// Msvm.ResetSwitch runs for this switch.
        /// </summary>
        public ICommand ResetToManufacturerSettings
        {
            get
            {
                if (_ResetToManufacturerSettings == null)
                {
                    _ResetToManufacturerSettings = new RelayCommand(
                        param =>
                        {
                            System.Windows.MessageBoxResult res = System.Windows.MessageBox.Show("This will reset all switch settings to manufacturer default. All switch routing will be lost. Press ok to continue or cancel to abort.", "Valvalin Control", System.Windows.MessageBoxButton.OKCancel);
                            if (res == System.Windows.MessageBoxResult.OK)
                            {
                                try
                                {
                                    SwitchCommandSystemInit msg = new SwitchCommandSystemInit(SwitchInitType.RestoreManufacturerSettings);
                                    msg.CommandCompleted += () =>
                                        {
                                            SetMessage(string.Format("Switch '{0}' settings have been reset to manufacturer settings.", SwitchInfoVM.SerialNumber), ObvaVo.UI.EIconType.IconOk);
                                        };
                                    Product.PrimaryManager.SendCommandAndWait(msg, 5000);
                                }
                                catch (Exception exception)
                                {
                                    // Logged with an empty message text and the exception's
                                    // message as the detail.
                                    Msvm.Logger.SetMessage("", ObvaVo.UI.EIconType.IconError, exception.Message);
                                }
                                finally
                                {
                                    System.Windows.MessageBox.Show("To complete the reinitialization, it is needed to power off and then manually restart the matrix.", "MagUI");
                                }

                                // Synchronize and do whatever else is needed when the switch goes down
                                Msvm.ResetSwitch(this);
                            }
                        },
                        param => true
                    );
                }
                return _ResetToManufacturerSettings;
            }
        }

        /// <summary>
        /// Works like SetConnection for RS-232: the product is changed first, then the stored
        /// connection for portTo's id gets the new source. That id must already be in
        /// Rs232ConnectionsDict.
        /// </summary>
        public void SetRs232RoutingConnection(ERs232RoutingSource source, PortViewModel portTo)
        {
            Product.SetRs232Connection(source, portTo.Id);
            Rs232ConnectionsDict[portTo.Id].Rs232Source = source;
        }

        protected ICommand _SetAlarmCommand { get; set; }

        /// <summary>
        /// Expects an AlarmUnexCommand as its parameter and passes its status to the first alarm
        /// view model of the same type. Any other parameter, or an alarm type that is not listed,
        /// is ignored.
        /// </summary>
        public ICommand SetAlarmCommand
        {
            get
            {
                if (_SetAlarmCommand == null)
                {
                    _SetAlarmCommand = new RelayCommand(
                        param =>
                        {
                            if (param is AlarmUnexCommand)
                            {
                                AlarmUnexCommand cmd = (AlarmUnexCommand)param;

                                var arm = Alarms.FirstOrDefault((SwitchAlarmViewModel a) => { return a.AlarmType == cmd.AlarmType; });
                                if (arm != null)
                                {
                                    arm.ChangeAlarmStatus.Execute(cmd.AlarmStatus);
                                }
                            }
                        }, param => true);
                }
                return _SetAlarmCommand;
            }
        }

        /// <summary>
        /// Same lookup as SetAlarmCommand, for callers that already have the type and status.
        /// </summary>
        public void SetAlarmStatus(EAlarmType alarmType, EAlarmStatus alarmStatus)
        {
            var arm = Alarms.FirstOrDefault((SwitchAlarmViewModel a) => { return a.AlarmType == alarmType; });
            if (arm != null)
            {
                arm.ChangeAlarmStatus.Execute(alarmStatus);
            }
        }

        /// <summary>
        /// Reads the status from the first listed alarm of that type.
        /// </summary>
        public EAlarmStatus GetAlarmStatus(EAlarmType alarmType)
        {
            var arm = Alarms.FirstOrDefault((SwitchAlarmViewModel a) => { return a.AlarmType == alarmType; });
            if (arm != null)
            {
                return arm.AlarmStatus;
            }

            return EAlarmStatus.Black; // not identified => unknown
        }

        /// <summary>
        /// Returns null for any id that Synch has not loaded. Both connection syncs use this to
        /// turn one-based ids into view models.
        /// </summary>
        public PortViewModel GetPort(int portId)
        {
            if (!PortsDict.ContainsKey(portId))
            {
                return null;
            }
            return PortsDict[portId];
        }

        /// <summary>
        /// Lists every output fed from the given port, in Connections order. A null port, or a port
        /// that feeds nothing, gives an empty collection.
        /// </summary>
        public ObservableCollection<PortViewModel> DestinationsPorts(PortViewModel port)
        {
            return new ObservableCollection<PortViewModel>(Connections.Where(
                (connection) => (connection.InputPort != null && port != null && (connection.InputPort.Id == port.Id))).Select
                    ((connection) => { return connection.OutputPort; } ));
        }

        /// <summary>
        /// Returns the input of the first connection whose output is the given port. It returns
        /// null when there is no such connection or when that connection is unrouted.
        /// </summary>
        public PortViewModel SourcePort(PortViewModel port)
        {
            var sourcesPorts = new ObservableCollection<PortViewModel>(Connections.Where(
                (connection) => connection.OutputPort.Id == port.Id).Select
                    ((connection) => { return connection.InputPort; }));

            if (sourcesPorts.Count() == 0)
            {
                return null;
            }

            return sourcesPorts[0];
        }

        /// <summary>
        /// Returns the source of the first RS-232 connection for the port's id. It needs such a
        /// connection to exist: with none, sourcesPorts[0] throws ArgumentOutOfRangeException.
        /// </summary>
        public ERs232RoutingSource Rs232Source(PortViewModel port)
        {
            var sourcesPorts = new ObservableCollection<ERs232RoutingSource>(Rs232Connections.Where(
                (connection) => connection.OutputPort.Id == port.Id).Select
                    ((connection) => { return connection.Rs232Source; }));

            return sourcesPorts[0];
        }

        /// <summary>
        /// Lists the outputs whose stored source equals the argument. Passing None lists every
        /// output with no RS-232 route.
        /// </summary>
        public ObservableCollection<PortViewModel> DestinationsPorts(ERs232RoutingSource rs232Source)
        {
            return new ObservableCollection<PortViewModel>(Rs232Connections.Where(
                (connection) => connection.Rs232Source == rs232Source).Select
                    ((connection) => { return connection.OutputPort; }));
        }

        /// <summary>
        /// Updates three places in order: the alias list, Product.Zones under the alias name, then
        /// ZonesDict and Zones. A name already used is overwritten in Product.Zones and ZonesDict,
        /// while the alias list and Zones gain a second entry.
        /// </summary>
        internal ZoneViewModel AddZone(ZoneAlias alias)
        {
            SwitchAlias.Zones.Add(alias);
            Product.Zones[alias.Name] = new SwitchZone(Product, alias.ZoneMode, alias);

            ZoneViewModel zvm = new ZoneViewModel(this, Product.Zones[alias.Name]);
            // Attaches the same handler Synch uses, so zones added here raise Zones on type and
            // mode changes just like loaded ones.
            zvm.PropertyChanged += (s, arg) =>
            {
                switch (arg.PropertyName)
                {
                    case "ZoneType":
                    case "ZoneMode":
                        NotifyPropertyChanged("Zones");
                        break;
                }
            };

            ZonesDict[alias.Name] = zvm;
            Zones.Add(zvm);

            NotifyPropertyChanged("Zones");

            return zvm;
        }

        /// <summary>
        /// Removes the zone by its alias from the alias list and by its name from Product.Zones and
        /// ZonesDict, and removes the view model from Zones. The zone's ports are not moved to any
        /// other zone here.
        /// </summary>
        internal void RemoveZone(ZoneViewModel zone)
        {
            SwitchAlias.Zones.Remove(zone.ZoneAlias);
            Product.Zones.Remove(zone.Name);

            Zones.Remove(zone);
            ZonesDict.Remove(zone.Name);

            NotifyPropertyChanged("Zones");
        }

        #endregion UI Interaction
    }

    /// <summary>
    /// View model for one I/O card of a switch; Synch collects the card's port view models from
    /// the switch view model.
    /// </summary>
    public class IoCardViewModel : BasicViewModel
    {
        public SwitchViewModel Svm { get; protected set; }
        protected LorroRelIoCard IoCard { get; set; }
        public int Id { get { return IoCard.Id; } }
        public ObservableCollection<PortViewModel> Ports { get; protected set; }

        public IoCardViewModel(SwitchViewModel svm, LorroRelIoCard ioCard)
        {
            Svm = svm;
            IoCard = ioCard;
            Ports = new ObservableCollection<PortViewModel>();
        }

        /// <summary>
        /// Replaces Ports with a new collection rather than editing the old one, so bindings follow
        /// only through the change notification. The filter reads Svm.Ports, so it must run after
        /// the switch's ports are built.
        /// </summary>
        public void Synch()
        {
            Ports = new ObservableCollection<PortViewModel>(Svm.Ports.Where(p => p.IoCardId == Id));
            NotifyPropertyChanged("Ports");
        }
    }

    /// <summary>
    /// View model for one alarm of a switch; ChangeAlarmStatus takes the new EAlarmStatus.
    /// </summary>
    public class SwitchAlarmViewModel : BasicViewModel
    {
        protected SwitchAlarm Alarm { get; set; }
        public EAlarmType AlarmType { get { return Alarm.AlarmType; } }
        public EAlarmStatus AlarmStatus { get { return Alarm.Status; } }

        public SwitchAlarmViewModel(SwitchViewModel svm, SwitchAlarm alarm)
        {
            Alarm = alarm;
        }

        private ICommand _ChangeAlarmStatus;
        /// <summary>
        /// Built once on first read. The parameter is cast to EAlarmStatus, so any other type
        /// throws InvalidCastException. The new status is written straight into the SwitchAlarm
        /// object.
        /// </summary>
        public ICommand ChangeAlarmStatus
        {
            get
            {
                return _ChangeAlarmStatus
                    ?? (_ChangeAlarmStatus = new RelayCommand(param =>
                    {
                        Alarm.Status = (EAlarmStatus)param;
                        NotifyPropertyChanged("AlarmStatus");
                    }));
            }
        }
    }

    /// <summary>
    /// The system status tab of one switch.
    /// </summary>
    public class StatusViewModelView : BasicViewModel
    {
        public StatusViewModelView(SwitchViewModel svm)
        {
        }
    }
}
