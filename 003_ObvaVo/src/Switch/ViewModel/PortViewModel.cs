/*
 * Presents one switch port to the UI: reads and writes its names, picture and zone links, and
 * tracks whether it is selected or connected as a source or destination. Most getters choose their
 * value by Svm.SwitchMode. DualSwitching uses the duplex name and zone, and other modes use
 * separate transmitter and receiver values. Setters write straight into Port or Port.PortAliases
 * and then raise change notices for every derived property that reads the same value, so bound
 * views refresh. Sync must run after Svm.Zones is filled to attach the zone view models, and the
 * constructor re-raises the active-input state whenever the router tab's selected source changes.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Input;

namespace ObvaVo.Switch.ViewModel
{
    /// <summary>
    /// Wraps one LorroRelPort for display and editing. Which stored name or zone it exposes
    /// depends on the switch mode and on ConnectorRole.
    /// </summary>
    public class PortViewModel : BasicViewModel
    {
        /// <summary>
        /// Goes through Svm, so it works only after the constructor has set Svm.
        /// </summary>
        public MultiSwitchViewModel Msvm { get { return Svm.Msvm; } }
        public SwitchViewModel Svm { get; set; }
        public IoCardViewModel IoCard { get; set; }
        public int Id { get { return Port.Id; } }
        public int IoCardId { get { return IoCard.Id; } }

        public PortAlias PortAliases { get { return Port.PortAliases; } }
        public bool IsAvailable { get { return Port.IsAvailable; } }

        protected LorroRel Product { get; set; }
        public LorroRelPort Port { get; private set; }
        protected ZoneViewModel _ZoneDuplex { get; set; }
        /// <summary>
        /// Raises ZoneRX and ZoneTX as well, because in DualSwitching both of them return this
        /// zone.
        /// </summary>
        public ZoneViewModel ZoneDuplex { get{ return _ZoneDuplex; } set{ _ZoneDuplex = value;NotifyPropertyChanged("ZoneDuplex");NotifyPropertyChanged("ZoneRX");NotifyPropertyChanged("ZoneTX"); } }
        protected ZoneViewModel _ZoneSimplexRX { get; set; }
        /// <summary>
        /// Raises ZoneRX and ZoneTX as well, because outside DualSwitching one of them returns this
        /// zone.
        /// </summary>
        public ZoneViewModel ZoneSimplexRX { get{ return _ZoneSimplexRX; } set{ _ZoneSimplexRX = value;NotifyPropertyChanged("ZoneSimplexRX");NotifyPropertyChanged("ZoneRX");NotifyPropertyChanged("ZoneTX"); } }
        protected ZoneViewModel _ZoneSimplexTX { get; set; }
        public ZoneViewModel ZoneSimplexTX { get{ return _ZoneSimplexTX; } set{ _ZoneSimplexTX = value;NotifyPropertyChanged("ZoneSimplexTX");NotifyPropertyChanged("ZoneRX");NotifyPropertyChanged("ZoneTX"); } }


        public ZoneViewModel ZoneTX
        {
            get
            {
                // Outside DualSwitching the transmit side has its own zone; in DualSwitching one
                // duplex zone serves both directions.
                if (Svm.SwitchMode != ESystemMode.DualSwitching) return ZoneSimplexTX;
                return ZoneDuplex;
            }
        }
        public ZoneViewModel ZoneRX
        {
            get
            {
                if (Svm.SwitchMode != ESystemMode.DualSwitching) return ZoneSimplexRX;
                return ZoneDuplex;
            }
        }

        protected EPortConnector _ConnectorRole { get; set;}
        /// <summary>
        /// Chooses which simplex name Name and ExtraName return outside DualSwitching. The setter
        /// raises no notice, so bindings on Name do not refresh when only the role changes.
        /// </summary>
        public EPortConnector ConnectorRole { get { return _ConnectorRole; } set { if (!ReferenceEquals(value, _ConnectorRole)) { _ConnectorRole = value; } } }

        public string Name
        {
            get
            {
                // Outside DualSwitching, a role picks a single name; with no role both names are
                // joined. Example: transmitter "Cam" and receiver "Mon" give "Cam | Mon", while
                // transmitter "Cam" and an empty receiver give "Cam".
                if (Svm.SwitchMode != ESystemMode.DualSwitching)
                {
                    if (ConnectorRole == EPortConnector.Receiver) return Port.SimplexReceiverName;
                    if (ConnectorRole == EPortConnector.Transmitter) return Port.SimplexTransmitterName;
                    if (Port.SimplexTransmitterName.Count() > 0 && Port.SimplexReceiverName.Count() > 0) return Port.SimplexTransmitterName + " | " + Port.SimplexReceiverName;
                    return Port.SimplexTransmitterName + Port.SimplexReceiverName;
                }
                return Port.DuplexName;
            }
            set
            {
                // The value is stored only in DualSwitching and is ignored in other modes; simplex
                // names are edited through SimplexTransmitterName and SimplexReceiverName.
                if (Svm.SwitchMode == ESystemMode.DualSwitching)
                {
                    Port.PortAliases.DuplexName = value;
                    NotifyPropertyChanged("Name");
                    NotifyPropertyChanged("NameExt");

                }
            }
        }

        public string ExtraName
        {
            get
            {
                // Follows the same mode and role rule as Name, applied to the extra names.
                if (Svm.SwitchMode != ESystemMode.DualSwitching)
                {
                    if (ConnectorRole == EPortConnector.Receiver) return Port.ExtraSimplexReceiverName;
                    if (ConnectorRole == EPortConnector.Transmitter) return Port.ExtraSimplexTransmitterName;
                    if (Port.ExtraSimplexTransmitterName.Count() > 0 && Port.ExtraSimplexReceiverName.Count() > 0) return Port.ExtraSimplexTransmitterName + " | " + Port.ExtraSimplexReceiverName;
                    return Port.ExtraSimplexTransmitterName + Port.ExtraSimplexReceiverName;
                }
                return Port.ExtraDuplexName;
            }
            set
            {
                if (Svm.SwitchMode == ESystemMode.DualSwitching)
                {
                    Port.PortAliases.ExtraDuplexName = value;
                    NotifyPropertyChanged("ExtraName");
                    NotifyPropertyChanged("NameExt");

                }
            }
        }

        /// <summary>
        /// Gives the label shown with the port number. Example: Id 5 and Name "Mic" give "5- Mic",
        /// and an empty or null Name gives "5".
        /// </summary>
        public string NameExt { get { if (Name != null && Name.Count()>0) return Id + "- " + Name; return Id.ToString(); } }

        /// <summary>
        /// Only SingleSwitching reads and writes the simplex transmitter name. Every other mode
        /// uses the duplex name, which ReceiverName shares, so a write here also changes
        /// ReceiverName there. Name tests for DualSwitching instead, so a mode other than these two
        /// is handled differently by the two properties.
        /// </summary>
        public string TransmitterName
        {
            get
            {
                if (Svm.SwitchMode == ESystemMode.SingleSwitching) return Port.PortAliases.SimplexTransmitterName;
                return Port.PortAliases.DuplexName;
            }
            set
            {
                if (Svm.SwitchMode == ESystemMode.SingleSwitching) Port.PortAliases.SimplexTransmitterName = value;
                else Port.PortAliases.DuplexName = value;

                // Name and NameExt read the same stored name, so they are raised along with it.
                NotifyPropertyChanged("TransmitterName");
                NotifyPropertyChanged("Name");
                NotifyPropertyChanged("NameExt");

            }
        }

        public string ExtraTransmitterName
        {
            get
            {
                if (Svm.SwitchMode == ESystemMode.SingleSwitching) return Port.PortAliases.ExtraSimplexTransmitterName;
                return Port.PortAliases.ExtraDuplexName;
            }
            set
            {
                if (Svm.SwitchMode == ESystemMode.SingleSwitching) Port.PortAliases.ExtraSimplexTransmitterName = value;
                else Port.PortAliases.ExtraDuplexName = value;

                NotifyPropertyChanged("ExtraTransmitterName");
                NotifyPropertyChanged("ExtraName");
                NotifyPropertyChanged("NameExt");
                NotifyPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Uses the same "Id- name" format as NameExt, falling back to the bare Id.
        /// </summary>
        public string TransmitterNameExt { get { if (TransmitterName != null && TransmitterName.Count() > 0) return Id + "- " + TransmitterName; return Id.ToString(); } }

        /// <summary>
        /// Same mode rule as TransmitterName. Outside SingleSwitching this reads and writes the
        /// same duplex name.
        /// </summary>
        public string ReceiverName
        {
            get
            {
                if (Svm.SwitchMode == ESystemMode.SingleSwitching) return Port.SimplexReceiverName;
                return Port.DuplexName;
            }
            set
            {
                if (Svm.SwitchMode == ESystemMode.SingleSwitching) Port.PortAliases.SimplexReceiverName = value;
                else Port.PortAliases.DuplexName = value;

                NotifyPropertyChanged("ReceiverName");
                NotifyPropertyChanged("Name");
                NotifyPropertyChanged("NameExt");
            }
        }

        public string ExtraReceiverName
        {
            get
            {
                if (Svm.SwitchMode == ESystemMode.SingleSwitching) return Port.ExtraSimplexReceiverName;
                return Port.ExtraDuplexName;
            }
            set
            {
                if (Svm.SwitchMode == ESystemMode.SingleSwitching) Port.PortAliases.ExtraSimplexReceiverName = value;
                else Port.PortAliases.ExtraDuplexName = value;

                NotifyPropertyChanged("ExtraReceiverName");
                NotifyPropertyChanged("ExtraName");
                NotifyPropertyChanged("NameExt");
                NotifyPropertyChanged("Name");
                NotifyPropertyChanged("ExtraReceiverName");
            }
        }
        /// <summary>
        /// Uses the same "Id- name" format, built from ReceiverName.
        /// </summary>
        public string ReceiverNameExt { get { if (ReceiverName != null && ReceiverName.Count() > 0) return Id + "- " + ReceiverName; return Id.ToString(); } }

        /// <summary>
        /// Reads and writes the simplex transmitter alias whatever the switch mode is, unlike
        /// TransmitterName.
        /// </summary>
        public string SimplexTransmitterName
        {
            get
            {
                return Port.PortAliases.SimplexTransmitterName;
            }
            set
            {
                Port.PortAliases.SimplexTransmitterName = value;

                // Name is built from this alias outside DualSwitching, so it and NameExt are
                // refreshed too.
                NotifyPropertyChanged("SimplexTransmitterName");
                NotifyPropertyChanged("Name");
                NotifyPropertyChanged("NameExt");
            }
        }

        public string ExtraSimplexTransmitterName
        {
            get
            {
                return Port.PortAliases.ExtraSimplexTransmitterName;
            }
            set
            {
                Port.PortAliases.ExtraSimplexTransmitterName = value;

                NotifyPropertyChanged("ExtraSimplexTransmitterName");
                NotifyPropertyChanged("ExtraName");
                NotifyPropertyChanged("NameExt");
                NotifyPropertyChanged("Name");
                NotifyPropertyChanged("ExtraTransmitterName");
            }
        }
        /// <summary>
        /// Uses the same "Id- name" format; an empty alias leaves only the Id.
        /// </summary>
        public string SimplexTransmitterNameExt { get { if (SimplexTransmitterName != null && SimplexTransmitterName.Count() > 0) return Id + "- " + SimplexTransmitterName; return Id.ToString(); } }

        /// <summary>
        /// Reads and writes the simplex receiver alias whatever the switch mode is.
        /// </summary>
        public string SimplexReceiverName
        {
            get
            {
                return Port.PortAliases.SimplexReceiverName;
            }
            set
            {
                Port.PortAliases.SimplexReceiverName = value;

                NotifyPropertyChanged("SimplexReceiverName");
                NotifyPropertyChanged("Name");
                NotifyPropertyChanged("NameExt");
            }
        }
        public string ExtraSimplexReceiverName
        {
            get
            {
                return Port.PortAliases.ExtraSimplexReceiverName;
            }
            set
            {
                Port.PortAliases.ExtraSimplexReceiverName = value;

                NotifyPropertyChanged("ExtraSimplexReceiverName");
                NotifyPropertyChanged("ExtraName");
                NotifyPropertyChanged("NameExt");
                NotifyPropertyChanged("Name");
            }
        }
        public string SimplexReceiverNameExt { get { if (SimplexReceiverName != null && SimplexReceiverName.Count() > 0) return Id + "- " + SimplexReceiverName; return Id.ToString(); } }

        /// <summary>
        /// Reads and writes the duplex alias whatever the switch mode is; Name returns it in
        /// DualSwitching.
        /// </summary>
        public string DuplexName
        {
            get
            {
                return Port.PortAliases.DuplexName;
            }
            set
            {
                Port.PortAliases.DuplexName = value;

                NotifyPropertyChanged("DuplexName");
                NotifyPropertyChanged("Name");
                NotifyPropertyChanged("NameExt");
            }
        }
        public string ExtraDuplexName 
        {
            get
            {
                // Reads and writes Port.ExtraDuplexName directly, not through PortAliases as
                // DuplexName does.
                return Port.ExtraDuplexName;
            }
            set
            {
                Port.ExtraDuplexName=value;

                // Also raises ExtraReceiverName and ExtraTransmitterName, which return the extra
                // duplex name outside SingleSwitching.
                NotifyPropertyChanged("ExtraDuplexName");
                NotifyPropertyChanged("ExtraName");
                NotifyPropertyChanged("NameExt");
                NotifyPropertyChanged("Name");
                NotifyPropertyChanged("ExtraReceiverName");
                NotifyPropertyChanged("ExtraTransmitterName");
            }
        }
        public string DuplexNameExt { get { if (DuplexName != null && DuplexName.Count() > 0) return Id + "- " + DuplexName; return Id.ToString(); } }

        public string Picture
        {
            get
            {
                // If no picture is stored, or the file no longer exists, the getter returns the
                // bundled DefaultPort.png under the application path.
                if (Port.Picture == null || Port.Picture == "" || !File.Exists(Port.Picture)) return Constants.ApplicationPath + "\\Resources\\Images\\DefaultPort.png";
                return Port.Picture;
            }
            set
            {
                // The default image and missing files are stored as "", so only a real picture
                // path is ever kept in Port.Picture.
                if (value.Contains("DefaultPort.png") || !File.Exists(value)) Port.Picture = "";
                else Port.Picture = value;

                NotifyPropertyChanged("Picture");
                NotifyPropertyChanged("HasPicture");
            }
        }
        /// <summary>
        /// True only when the getter did not fall back to the default image, so a stored path whose
        /// file has gone also counts as no picture.
        /// </summary>
        public bool HasPicture { get { return Picture != Constants.ApplicationPath + "\\Resources\\Images\\DefaultPort.png"; } }

        protected bool _IsSelectedAsSource { get; set; }
        /// <summary>
        /// Set while a change to IsSelectedAsSource is in progress. A nested set, for example one
        /// made from a handler of the change notice, returns without doing anything.
        /// </summary>
        bool IsInsideIsSelectedAsSource { get; set; }
        public bool IsSelectedAsSource 
        { 
            get
            {
                return _IsSelectedAsSource;
            } 
            set
            {
                // protection against recursion
                if (IsInsideIsSelectedAsSource) return;
                IsInsideIsSelectedAsSource = true;

                if (_IsSelectedAsSource != value)
                {
                    _IsSelectedAsSource = value;

                    NotifyPropertyChanged("IsSelectedAsSource");

                    // A status message is posted only when the port becomes selected, not when it
                    // is deselected.
                    if (_IsSelectedAsSource) Svm.SetMessage(string.Format("Source port {0} has been selected" + Environment.NewLine, Id), UI.EIconType.IconOk);
                }

                // remove protection against recursion
                IsInsideIsSelectedAsSource = false;
            }
        }

        protected bool _IsSelectedAsDestination { get; set; }
        /// <summary>
        /// Like the other selection and connection flags, this raises its notice only when the
        /// value actually changes.
        /// </summary>
        public bool IsSelectedAsDestination
        {
            get
            {
                return _IsSelectedAsDestination;
            }
            set
            {
                if (_IsSelectedAsDestination != value)
                {
                    _IsSelectedAsDestination = value;

                    NotifyPropertyChanged("IsSelectedAsDestination");
                }
            }
        } 

        protected bool _IsSelectedAsRs232Destination { get; set; }
        public bool IsSelectedAsRs232Destination
        {
            get
            {
                return _IsSelectedAsRs232Destination;
            }
            set
            {
                if (_IsSelectedAsRs232Destination != value)
                {
                    _IsSelectedAsRs232Destination = value;

                    NotifyPropertyChanged("IsSelectedAsRs232Destination");
                }
            }
        } 

        protected bool _IsConnectedAsSource { get; set; }
        public bool IsConnectedAsSource
        {
            get
            {
                return _IsConnectedAsSource;
            }
            set
            {
                if (_IsConnectedAsSource != value)
                {
                    _IsConnectedAsSource = value;

                    NotifyPropertyChanged("IsConnectedAsSource");
                }
            }
        } 

        protected bool _IsConnectedAsDestination { get; set; }
        public bool IsConnectedAsDestination
        {
            get
            {
                return _IsConnectedAsDestination;
            }
            set
            {
                if (_IsConnectedAsDestination != value)
                {
                    _IsConnectedAsDestination = value;

                    NotifyPropertyChanged("IsConnectedAsDestination");
                    // IsActiveOnSelectedInput is computed from the port's connection, so it is
                    // refreshed here as well.
                    NotifyPropertyChanged("IsActiveOnSelectedInput");
                }
            }
        } 

        protected bool _IsRs232ConnectedAsDestination { get; set; }
        public bool IsRs232ConnectedAsDestination
        {
            get
            {
                return _IsRs232ConnectedAsDestination;
            }
            set
            {
                if (_IsRs232ConnectedAsDestination != value)
                {
                    _IsRs232ConnectedAsDestination = value;

                    NotifyPropertyChanged("IsRs232ConnectedAsDestination");
                }
            }
        }


        private bool _IsActiveOnSelectedInput { get; set; }
        public bool IsActiveOnSelectedInput
        {
            get
            {
                // Asks the switch which source port feeds this port; with no such port, or no
                // source selected in the router tab, the result is false.
                var port = Svm.SourcePort(this);
                if (port == null) return false;
                var source = Svm.Msvm.RouterTabOptions.SelectedSource;
                if (source == null) return false;
                // Port Ids are compared only after the switch serial numbers match, so ports with
                // the same Id on two different switches do not count as the same source.
                if (port.Svm.SwitchInfoVM.SerialNumber != source.Svm.SwitchInfoVM.SerialNumber) return false;

                return (port.Id == source.Id);
            }
        }

        ICommand changePortPicture;
        public ICommand ChangePortPicture
        {
            get
            {
                // The command is created on first access and then reused for every later binding.
                if (changePortPicture == null)
                {
                    changePortPicture = new RelayCommand((param) =>
                    {
                        // message box open file dialog
                        Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
                        dlg.Filter = "Files (*.*)|*.*";
                        dlg.CheckFileExists = true;

                        // Show open file dialog box
                        bool? result = dlg.ShowDialog();

                        // Process open file dialog box results
                        if (result == true)
                        {
                            // Open document
                            string filename = dlg.FileName;
                            // ResizeFile returns the path to use, which may be a resized copy next
                            // to the original; the Picture setter then stores it or "" if the file
                            // is missing.
                            this.Picture = ImageHelper.ResizeFile(filename);

                            // Getting the same path back means no resized copy was made; any other
                            // path means the stored picture is the resized file.
                            if (this.Picture == filename) Svm.SetMessage("Picture changed", UI.EIconType.IconOk);
                            else Svm.SetMessage("Picture changed. Note: For performance reasons, a resized version of the picture has been created at the same location", UI.EIconType.IconOk);
                        }
                        else Svm.SetMessage("Port Picture cancelled", UI.EIconType.IconWarning);
                    },
                    (param) =>
                    {
                        // The command can always run.
                        return true;
                    });
                }
                return changePortPicture;
            }
        }

        #region Filters Helper
        /// <summary>
        /// Predicates for collection-view filters; each takes an item expected to be a
        /// PortViewModel and accepts it when the given name is non-empty.
        /// </summary>
        public bool FilterNamed(object item)
        {
            var p = item as PortViewModel;
            // Outside DualSwitching, Name joins both simplex names, so a port with either name set
            // passes.
            return p.Name.Count() > 0;
        }
        public bool TransmitterNamed(object item)
        {
            var p = item as PortViewModel;
            return p.SimplexTransmitterName.Count() > 0;
        }
        public bool ReceiverNamed(object item)
        {
            var p = item as PortViewModel;
            return p.SimplexReceiverName.Count() > 0;
        }
        #endregion

        #region Ctor
        /// <summary>
        /// The SwitchViewModel must already have its Msvm and RouterTabOptions set, because both
        /// are read here.
        /// </summary>
        public PortViewModel(SwitchViewModel svm,IoCardViewModel ioCard, LorroRelPort port)
        {
            Svm = svm;
            Product = svm.Product;
            IoCard = ioCard;

            Port = port;

            // The zones start empty and are attached later by Sync; going through the setters also
            // raises the ZoneRX and ZoneTX notices.
            ZoneDuplex = null;
            ZoneSimplexRX = null;
            ZoneSimplexTX = null;

            var mrvm = Svm.Msvm.RouterTabOptions;
            // IsActiveOnSelectedInput and IsConnectedAsDestination compare against the router
            // tab's selected source, so their bindings are refreshed whenever that selection
            // changes.
            mrvm.PropertyChanged += (s,arg) =>
            {
                if (arg.PropertyName == "SelectedSource")
                {
                    NotifyPropertyChanged("IsActiveOnSelectedInput");
                    NotifyPropertyChanged("IsConnectedAsDestination");
                }
            };
        }
        #endregion

        /// <summary>
        /// Synchronize the zone attachments
        /// </summary>
        public void Sync()
        {
            // Matches each zone view model to the port's stored zones by name, mode and type.
            // Duplex zones go to ZoneDuplex, Sources to ZoneSimplexTX and Destinations to
            // ZoneSimplexRX. A slot with no match keeps its current value, and if two zones match,
            // the later one wins.
            foreach (var z in Svm.Zones)
            {
                // Locate the zone object
                if (z.ZoneMode == ESystemMode.DualSwitching && Port.ZoneDuplex != null && z.Name == Port.ZoneDuplex.Name) ZoneDuplex = z;
                else if (z.ZoneMode == ESystemMode.SingleSwitching && z.ZoneType == EZoneType.Sources && Port.ZoneSimplexTX != null && z.Name == Port.ZoneSimplexTX.Name) ZoneSimplexTX = z;
                else if (z.ZoneMode == ESystemMode.SingleSwitching && z.ZoneType == EZoneType.Destinations && Port.ZoneSimplexRX != null  && z.Name == Port.ZoneSimplexRX.Name) ZoneSimplexRX = z;
            }
        }

        public override string ToString()
        {
            // Gives the port Id as text, or a fixed placeholder when no port is assigned.
            if(Port!=null)
                return Port.Id.ToString();
            return "No port assigned";
        }
    }
}
