/*
 * Wraps a SwitchZone model so WPF can bind to its name, picture, colour, type and mode, and adds
 * commands that act on the zone's ports. Setters write straight through to the Zone and then raise
 * change notifications. Changing ZoneType also clears the router panel's selection and disconnects
 * this zone's ports through the MultiSwitchViewModel. Ports starts empty and is only filled by
 * SynchFromDatabase, which reads the owning SwitchViewModel's Ports, so that list must be loaded
 * first. Commands are built lazily on the first getter call, and the destination-selection ones
 * report their result through Svm.SetMessage.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using ObvaVo.UI;
using System.IO;
using FreescaleHelper;

namespace ObvaVo.Switch.ViewModel
{
    public class ZoneViewModel : BasicViewModel
    {
        /// <summary>
        /// Copied from Svm in the constructor; used for the router tab options and for
        /// SetConnection when the zone type changes.
        /// </summary>
        public MultiSwitchViewModel Msvm { get; set; }
        public SwitchViewModel Svm { get; set; }
        /// <summary>
        /// Every property except Ports reads or writes this model directly, so it must be non-null
        /// before any binding is evaluated.
        /// </summary>
        protected SwitchZone Zone { get; set; }
        public ZoneAlias ZoneAlias { get { return Zone.ZoneAlias; } }
        public ObservableCollection<PortViewModel> Ports { get; set; }

        public string Name
        {
            get { return Zone.Name; }
            set
            {
                // The rename is dropped silently when any zone in Svm.Zones already has this exact
                // (case-sensitive) name, and then no notification is raised. For example, with
                // zones "A" and "B", setting B's name to "A" leaves it "B".
                if (Svm.Zones.FirstOrDefault(z => z.Name == value) == null)
                {
                    Zone.Name = value;
                    NotifyPropertyChanged("Name");
                }
            }
        }
        public string Picture
        {
            get
            {
                // The fallback means bindings always receive a displayable path, even when the
                // stored path is null, empty or points to a deleted file.
                if (Zone.Picture == null || Zone.Picture == "" || !File.Exists(Zone.Picture))
                    return Constants.ApplicationPath + "\\Resources\\Images\\DefaultZone.png";
                return Zone.Picture;
            }
            set
            {
                // The default image and missing files are stored as an empty string, so the
                // fallback path is never written into the model; IsPictureValid is notified as
                // well because it is derived from Picture.
                if (value.Contains("DefaultZone.png") || !File.Exists(value))
                    Zone.Picture = "";
                else
                    Zone.Picture = value;
                NotifyPropertyChanged("IsPictureValid");
                NotifyPropertyChanged("Picture");
            }
        }
        public bool IsPictureValid
        {
            get
            {
                // Picture never returns null or empty here, so this is false only when the getter
                // fell back to the default image or the stored path itself contains "DefaultZone"
                // in any case; Count() counts the string's characters through LINQ.
                return Picture != null && Picture.Count() > 0 && !Picture.Contains("DefaultZone", StringComparison.InvariantCultureIgnoreCase);
            }
        }
        public string ZoneColor { get { return Zone.ZoneColor; }
            set { 
                // BackgroundColorBrush is notified too because the brush is looked up by this
                // string.
                Zone.ZoneColor = value;
                NotifyPropertyChanged("ZoneColor");
                NotifyPropertyChanged("BackgroundColorBrush");
            }
        }

        public EZoneType ZoneType
        {
            get { return Zone.ZoneType; }
            set
            {
                //Reset the routing table panel
                Msvm.RouterTabOptions.SelectedSource = null;
                Msvm.RouterTabOptions.SelectedDestinations.Clear();
                 
                //Reset the connections
                foreach (PortViewModel port in Ports)
                {
                    // Connections are reset using the current Ports, which were built under the
                    // old zone type, before the new type is stored; a source port is cleared with
                    // (port, null) and a destination port with (null, port).
                    if (port.IsConnectedAsSource)
                        Msvm.SetConnection(port, null);
                    else if (port.IsConnectedAsDestination)
                        Msvm.SetConnection(null, port);
                }
                Zone.ZoneType = value;
                NotifyPropertyChanged("ZoneType");
            }
        }
        public ESystemMode ZoneMode
        {
            get { return Zone.ZoneMode; }
            set
            {
                Zone.ZoneMode = value;
                NotifyPropertyChanged("ZoneMode");
            }
        }

        /// <summary>
        /// Shared by all zones and keyed by the exact colour string, so "Red" and "#FFFF0000" get
        /// separate brushes; entries are never removed.
        /// </summary>
        private static Dictionary<string, SolidColorBrush> ColorBrushCache = new Dictionary<string, SolidColorBrush>();

        public SolidColorBrush BackgroundColorBrush
        {
            get
            {
                if (!ColorBrushCache.ContainsKey(ZoneColor))
                {
                    // ColorConverter accepts named colours and hex forms such as "#FF0000" or
                    // "#80FF0000"; a string it cannot parse throws here.
                    Color c = (Color)ColorConverter.ConvertFromString(ZoneColor);
                    ColorBrushCache[ZoneColor] = new SolidColorBrush(c);
                }
                return ColorBrushCache[ZoneColor];
            }
        }


        private ICommand changeZonePicture;
        public ICommand ChangeZonePicture
        {
            get
            {
                if (changeZonePicture == null)
                {
                    changeZonePicture = new RelayCommand(
                        param =>
                        {
                            OpenFileDialog openFileDialog = new OpenFileDialog();
                            openFileDialog.Filter = "Files (*.*)|*.*";
                            openFileDialog.CheckFileExists = true;
                            if (openFileDialog.ShowDialog() == true)
                            {
                                string pictPath = openFileDialog.FileName;
                                // The comparison reads back through the Picture getter, so it sees
                                // either the stored path or the default fallback. Any result other
                                // than the chosen path produces the "resized" message.
                                Picture = ImageHelper.ResizeFile(pictPath);
                                if (Picture == pictPath)
                                    Svm.SetMessage("Picture changed", EIconType.IconOk);
                                else
                                    Svm.SetMessage("Picture changed. Note: For performance reasons, a resized version of the picture has been created at the same location", EIconType.IconOk);
                            }
                            else
                            {
                                Svm.SetMessage("Picture change cancelled", EIconType.IconWarning);
                            }
                        },
                        param => true
                    );
                }
                return changeZonePicture;
            }
        }

        private ICommand _SelectAllPorts;
        public ICommand SelectAllPorts
        {
            get
            {
                if (_SelectAllPorts == null)
                {
                    _SelectAllPorts = new RelayCommand(
                        param =>
                        {
                            // CanExecute is false for a zone with no ports, so the message never
                            // names an empty zone.
                            foreach (PortViewModel p in Ports)
                                p.IsSelectedAsDestination = true;
                            Svm.SetMessage(String.Format("All ports of zone {0} have been selected", Name), EIconType.IconOk);
                        },
                        param => Ports.Count() > 0
                    );
                }
                return _SelectAllPorts;
            }
        }

        private ICommand _UnselectAllPorts;
        public ICommand UnselectAllPorts
        {
            get
            {
                if (_UnselectAllPorts == null)
                {
                    _UnselectAllPorts = new RelayCommand(
                        param =>
                        {
                            foreach (PortViewModel p in Ports)
                                p.IsSelectedAsDestination = false;
                            Svm.SetMessage(String.Format("All ports of zone {0} have been unselected.", Name), EIconType.IconOk);
                        },
                        param => Ports.Count() > 0
                    );
                }
                return _UnselectAllPorts;
            }
        }

        private ICommand _SelectActive;
        public ICommand SelectActive
        {
            get
            {
                if (_SelectActive == null)
                {
                    _SelectActive = new RelayCommand(
                        param =>
                        {
                            // For each connection whose output port lies in this zone, that port
                            // is selected only if its input port has the selected source's Id. For
                            // example, with source 3 and connections 3→P1, 5→P2 and none→P3, P1 is
                            // selected and P2 and P3 are cleared. Zone ports that appear in no
                            // connection keep their current state.
                            PortViewModel selectedSource = (PortViewModel)Msvm.RouterTabOptions.SelectedSource;
                            foreach (SwitchConnection conn in Svm.Connections)
                            {
                                if (Ports.Contains(conn.OutputPort))
                                    conn.OutputPort.IsSelectedAsDestination = (conn.InputPort != null && selectedSource.Id == conn.InputPort.Id);
                            }
                            Svm.SetMessage(String.Format("All ports currently connected to port {0} have been selected", selectedSource.Id), EIconType.IconOk);
                        },
                        param => Msvm.RouterTabOptions.SelectedSource != null && Ports.Count() > 0
                    );
                }
                return _SelectActive;
            }
        }

        private ICommand _SelectRs232AllPorts;
        public ICommand SelectRs232AllPorts
        {
            get
            {
                if (_SelectRs232AllPorts == null)
                {
                    _SelectRs232AllPorts = new RelayCommand(
                        param =>
                        {
                            // The RS-232 variants set only the RS-232 flag, leave the normal
                            // destination selection alone and post no message.
                            foreach (PortViewModel p in Ports)
                                p.IsSelectedAsRs232Destination = true;
                        },
                        param => Ports.Count() > 0
                    );
                }
                return _SelectRs232AllPorts;
            }
        }

        private ICommand _UnselectRs232AllPorts;
        public ICommand UnselectRs232AllPorts
        {
            get
            {
                if (_UnselectRs232AllPorts == null)
                {
                    _UnselectRs232AllPorts = new RelayCommand(
                        param =>
                        {
                            foreach (PortViewModel p in Ports)
                                p.IsSelectedAsRs232Destination = false;
                        },
                        param => Ports.Count() > 0
                    );
                }
                return _UnselectRs232AllPorts;
            }
        }
        private ICommand _SelectRs232Active;
        public ICommand SelectRs232Active
        {
            get
            {
                if (_SelectRs232Active == null)
                {
                    _SelectRs232Active = new RelayCommand(
                        param =>
                        {
                            // This is an enum comparison rather than a port-id comparison;
                            // CanExecute excludes ERs232RoutingSource.None, so "no source" never
                            // matches every unconnected output.
                            ERs232RoutingSource selectedSource = Msvm.Rs232RouterTabOptions.SelectedSource;
                            foreach (SwitchRs232Connection conn in Svm.Rs232Connections)
                            {
                                if (Ports.Contains(conn.OutputPort))
                                    conn.OutputPort.IsSelectedAsRs232Destination = conn.Rs232Source == selectedSource;
                            }
                        },
                        param => Msvm.Rs232RouterTabOptions.SelectedSource != ERs232RoutingSource.None && Ports.Count() > 0
                    );
                }
                return _SelectRs232Active;
            }
        }

        public ZoneViewModel(SwitchViewModel svm, SwitchZone zone)
        {
            Svm = svm;
            // svm.Msvm must already be set, since it is copied once here and not refreshed later.
            Msvm = Svm.Msvm;

            Zone = zone;
            Ports = new ObservableCollection<PortViewModel>();
        }

        /// <summary>
        /// Replaces Ports with a new collection and raises a change notification for it, so
        /// bindings pick up the new collection. Membership is by zone
        /// name: in dual switching a port's duplex zone is used, otherwise the TX zone for source
        /// zones and the RX zone for the rest.
        /// </summary>
        public void SynchFromDatabase()
        {
            Ports = new ObservableCollection<PortViewModel>();
            foreach (PortViewModel p in Svm.Ports)
            {
                // The mode is checked before the type, so in dual switching the zone type has no
                // effect on membership. Matching is by name, which the Name setter keeps unique
                // among Svm.Zones.
                if (ZoneMode == ESystemMode.DualSwitching)
                {
                    if (p.ZoneDuplex != null && p.ZoneDuplex.Name == Name)
                        Ports.Add(p);
                }
                else if (ZoneType == EZoneType.Sources)
                {
                    if (p.ZoneSimplexTX != null && p.ZoneSimplexTX.Name == Name)
                        Ports.Add(p);
                }
                else if (p.ZoneSimplexRX != null && p.ZoneSimplexRX.Name == Name)
                    Ports.Add(p);
            }
            NotifyPropertyChanged("Ports");
        }
        public void SynchToDatabase()
        {
        }
    }
}
