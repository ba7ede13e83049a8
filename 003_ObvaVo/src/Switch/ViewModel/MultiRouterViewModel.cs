/*
 * Drives a router page: the user picks one source port and any number of destination ports from
 * filtered zone lists, and a take command turns that selection into connections on the shared
 * MultiSwitchViewModel. The source and destination lists are two filtered views over the same
 * Msvm.Zones collection, and the selection itself lives in the ports' IsSelectedAsSource and
 * IsSelectedAsDestination flags. UpdateSelectedSource finds the chosen source, and
 * RefreshDestinations flags the destinations it already feeds according to Msvm.Connections.
 * UpdateSelectedDestinations collects the flagged destinations, both when Msvm reports a
 * PortStatus change and at the start of a take, which then connects, reroutes or disconnects ports
 * and reports through Msvm.Logger.
 */
namespace ObvaVo.Switch.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Input;
    using ObvaVo.UI;

    public class MultiRouterViewModel : BasicViewModel
    {
        private ICommand takeCommand;

        public MultiRouterViewModel(MultiSwitchViewModel msvm)
        {
            this.Msvm = msvm;
            // This runs on each PortStatus notification from Msvm and rebuilds
            // SelectedDestinations from the port flags.
            Msvm.PropertyChanged += (s, arg) =>
            {
                // check status to determine if refresh the corresponding or selected destinations
                if (arg.PropertyName == "PortStatus")
                {
                    UpdateSelectedDestinations();
                }
            };
            SelectedDestinations = new System.Collections.ObjectModel.ObservableCollection<PortViewModel>();

            // Both views wrap the same Zones collection, and each has its own filter, so one zone
            // list feeds both the source list and the destination list.
            this._CvsZonesSource = new CollectionViewSource();
            this._CvsZonesSource.Source = Msvm.Zones;
            this._CvsZonesSource.Filter += FilterZonesSource;

            this._CvsZonesDestination = new CollectionViewSource();
            this._CvsZonesDestination.Source = Msvm.Zones;
            this._CvsZonesDestination.Filter += FilterZonesDestination;
        }

        public string StatusMessage { get; set; }

        public MultiSwitchViewModel Msvm { get; set; }

        private SwitchViewModel _Svm { get; set; }

        public SwitchViewModel Svm
        {
            get
            {
                return _Svm;
            }
            set
            {
                _Svm = value;
                NotifyPropertyChanged("Svm");
            }
        }

        /// <summary>
        /// Page on the router interface (source, destination, multiple routing, buttons/leds routing, ...)
        /// </summary>
        public int _CurrentRouterPage { get; set; }

        /// <summary>
        /// The page index is raised to the view, and a take resets it to 0 when
        /// ReturnOnSourceWhenTake is set.
        /// </summary>
        public int CurrentRouterPage
        {
            get
            {
                return _CurrentRouterPage;
            }
            set
            {
                _CurrentRouterPage = value;
                NotifyPropertyChanged("CurrentRouterPage");
            }
        }

        /// <summary>
        /// Port source selection (probably from view to model)
        /// </summary>
        protected PortViewModel _SelectedSource { get; set; }

        /// <summary>
        /// While this is null, TakeCommand cannot execute, because its can-execute test checks it.
        /// </summary>
        public PortViewModel SelectedSource
        {
            get
            {
                return _SelectedSource;
            }
            set
            {
                _SelectedSource = value;
                NotifyPropertyChanged("SelectedSource");
            }
        }

        /// <summary>
        /// Update the selected source 'port'
        /// </summary>
        public void UpdateSelectedSource()
        {
            // The view is null when its CollectionViewSource has no source collection.
            if (this.ZonesSource == null)
            {
                return;
            }
            // Zones are scanned in view order, and the first port flagged IsSelectedAsSource wins
            // even if several are flagged; only zones that pass the source filter are searched.
            foreach (ZoneViewModel zone in ZonesSource)
            {
                foreach (var port in zone.Ports)
                {
                    if (port.IsSelectedAsSource)
                    {
                        SelectedSource = port;
                        RefreshDestinations();
                        return;
                    }
                }
            }
            // With no flagged port the selection is cleared, which disables TakeCommand, and the
            // destination flags are left as they were.
            SelectedSource = null;
        }

        /// <summary>
        /// Makes the destination flags mirror the current routing: each connection's output port is
        /// flagged only when its input is the selected source. Example: with source 3 and
        /// connections 3→5, 4→6 and none→7, port 5 is flagged and ports 6 and 7 are cleared. Ports
        /// missing from Msvm.Connections are not touched, and SelectedDestinations is not rebuilt
        /// here.
        /// </summary>
        public void RefreshDestinations()
        {
            if (SelectedSource == null)
            {
                return;
            }

            // look if destination port selected matches the corresponding destinations of the source
            foreach (var connx0 in Msvm.Connections)
            {
                if (connx0.InputPort == null)
                {
                    connx0.OutputPort.IsSelectedAsDestination = false;
                }
                else
                {
                    connx0.OutputPort.IsSelectedAsDestination = (connx0.InputPort.Id == SelectedSource.Id);
                }
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<PortViewModel> SelectedDestinations { get; set; }

        /// <summary>
        /// Update the selected destination ports
        /// </summary>
        public void UpdateSelectedDestinations()
        {
            // The list is rebuilt from scratch in destination-view order; ports in zones that the
            // destination filter rejects are never collected.
            SelectedDestinations.Clear();
            foreach (ZoneViewModel zone in ZonesDestination)
            {
                foreach (var port in zone.Ports)
                {
                    if (port.IsSelectedAsDestination)
                    {
                        SelectedDestinations.Add(port);
                    }
                }
            }
            NotifyPropertyChanged("SelectedDestinations");
        }

        #region Zone's source/destination lists
        internal CollectionViewSource _CvsZonesSource { get; set; }

        public ICollectionView ZonesSource
        {
            get
            {
                return _CvsZonesSource.View;
            }
        }
        /// <summary>
        /// Accepts source zones whose mode matches the current mode of their own switch. Every item
        /// in Msvm.Zones must be a ZoneViewModel with a non-null Svm, or this throws. A mode change
        /// alone does not re-filter the view; RefreshZones re-runs both filters.
        /// </summary>
        public void FilterZonesSource(object sender, FilterEventArgs e)
        {
            var zoneItem = e.Item as ZoneViewModel;
            e.Accepted = (zoneItem.ZoneType == EZoneType.Sources) && (zoneItem.ZoneMode == zoneItem.Svm.SwitchMode);
        }

        internal CollectionViewSource _CvsZonesDestination { get; set; }

        public ICollectionView ZonesDestination
        {
            get
            {
                return _CvsZonesDestination.View;
            }
        }
        /// <summary>
        /// Applies the same rule to destination zones.
        /// </summary>
        public void FilterZonesDestination(object sender, FilterEventArgs e)
        {
            var zoneItem = e.Item as ZoneViewModel;
            e.Accepted = (zoneItem.ZoneType == EZoneType.Destinations) && (zoneItem.ZoneMode == zoneItem.Svm.SwitchMode);
        }
        #endregion

        protected ICommand _RefreshZones { get; set; }

        public ICommand RefreshZones
        {
            get
            {
                if (_RefreshZones == null)
                {
                    // Re-applies both filters, and the command can always execute.
                    _RefreshZones = new RelayCommand(param =>
                    {
                        this.ZonesSource.Refresh();
                        this.ZonesDestination.Refresh();
                    }, param => true);
                }
                return _RefreshZones;
            }
        }

        public ICommand TakeCommand
        {
            get
            {
                if (takeCommand == null)
                {
                    takeCommand = new RelayCommand(param =>
                    {
                        // This records only failures of the connect calls in the destination loop,
                        // and it decides whether the summary message is logged.
                        bool connectionSucceeded = true;
                        // StopConnectionRefresh halts the pending connection refresh, so polling does
                        // not run while connections are changed. Nothing in this handler restarts
                        // it.
                        Msvm.StopConnectionRefresh();

                        // The list is rebuilt right before use, so the take acts on the port flags
                        // as they are now rather than as they were at the last PortStatus rebuild.
                        UpdateSelectedDestinations();

                        // if not destination selected -> disconnect
                        // else connect the corresponding ports
                        if (SelectedDestinations.Count() == 0)
                        {
                            // With no destination flagged, the source is disconnected from
                            // everything and its connected flag is cleared.
                            connectionSucceeded = Msvm.SetConnection(SelectedSource, null);
                            SelectedSource.IsConnectedAsSource = false;
                            Msvm.Logger.SetMessage(string.Format("Port {0} is now disconnected", SelectedSource.Id), EIconType.IconOk, "");
                        }
                        else
                        {
                            // destinations are socurce input of other source
                            var sourcesWithInputAsDestinations = new List<PortViewModel>();
                            string allNewSelectedDestinationsString = "";
                            // Each destination is handled according to what currently feeds it.
                            // One fed by another source is disconnected first, and that source is
                            // remembered for the flag cleanup below. One already fed by the
                            // selected source is skipped entirely and left out of the message. One
                            // with no feed, or whose feeding source cannot be found, is connected
                            // directly.
                            foreach (var dest in SelectedDestinations)
                            {
                                if (dest.IsConnectedAsDestination)
                                {
                                    var sourceWithInputAsDest = Msvm.SourcePort(dest);
                                    if (sourceWithInputAsDest != null)
                                    {
                                        // sourceWithInputAsDest source is destination from dest
                                        if (sourceWithInputAsDest.Id != SelectedSource.Id)
                                        {
                                            // disconnect it because selection with input as destination
                                            Msvm.SetConnection(null, dest);

                                            sourcesWithInputAsDestinations.Add(sourceWithInputAsDest);
                                        }
                                        else
                                        {
                                            continue;
                                        }
                                    }
                                }
                                bool connectionResult = Msvm.SetConnection(SelectedSource, dest);
                                // A failed connect marks the whole take as failed, but the loop
                                // continues and the port id is still added to the message.
                                if (connectionResult == false)
                                {
                                    connectionSucceeded = false;
                                }
                                allNewSelectedDestinationsString += string.Format("{0} ", dest.Id);
                            }

                            // loop on all connexions and checken if destination corresponding to selected source but not selected in the list
                            string allDeselectedDestinationsString = "";
                            int activeDestinationForThisSource = 0;
                            // Any port still fed by the selected source whose destination flag is
                            // off gets disconnected. The flagged ones are counted, and a count of
                            // zero clears the source's connected flag.
                            foreach (var connx in Msvm.Connections)
                            {
                                if (connx.InputPort != null)
                                {
                                    if (connx.InputPort.Id == SelectedSource.Id)
                                    {
                                        if (!connx.OutputPort.IsSelectedAsDestination)
                                        {
                                            // update
                                            Msvm.SetConnection(null, connx.OutputPort);
                                            allDeselectedDestinationsString += string.Format("{0} ", connx.OutputPort.Id);
                                        }
                                        else
                                        {
                                            activeDestinationForThisSource++;
                                        }
                                    }
                                }
                            }
                            if (activeDestinationForThisSource == 0)
                            {
                                SelectedSource.IsConnectedAsSource = false;
                            }
                            // Each source that lost a destination in this take keeps its connected
                            // flag only if Msvm still reports at least one destination for it.
                            foreach (var source in sourcesWithInputAsDestinations)
                            {
                                var tmp = Msvm.DestinationsPorts(source);
                                if (tmp.Count == 0)
                                {
                                    source.IsConnectedAsSource = false;
                                }
                            }
                            // Example: source 3 newly connected to 5 and 6, with nothing removed,
                            // logs "Port 3 is now connected to port(s) '5 6 ' and no ports have
                            // been disconnected."; the ids keep their trailing space.
                            if (connectionSucceeded)
                            {
                                string ccs = "";
                                string dcc = "";
                                if (allNewSelectedDestinationsString.Count() > 0)
                                {
                                    ccs = string.Format("Port {0} is now connected to port(s) '{1}' and ", SelectedSource.Id, allNewSelectedDestinationsString);
                                }
                                else
                                {
                                    ccs = string.Format("No new ports have been connected to port {0} and ", SelectedSource.Id);
                                }
                                if (allDeselectedDestinationsString.Count() > 0)
                                {
                                    dcc = string.Format("port(s) '{0}' have been disconnected.", allDeselectedDestinationsString);
                                }
                                else
                                {
                                    dcc = "no ports have been disconnected.";
                                }
                                Msvm.Logger.SetMessage(ccs + dcc, EIconType.IconOk, "");

                            }
                        }

                        // return on source page option
                        if (this.Msvm.SwitchSettingsOptions.ReturnOnSourceWhenTake)
                        {
                            // Page 0 is shown again after the take, whether or not the connections
                            // succeeded.
                            CurrentRouterPage = 0;
                        }
                    },
                    param => ((SelectedSource != null)));
                }
                return takeCommand;
            }
        }

    }
}
