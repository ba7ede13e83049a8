/*
 * Routes one RS-232 source to output ports of the switch product selected in the
 * MultiSwitchViewModel. Property changes on that model drive it: a product change reloads the
 * filtered zone view and recomputes which ports are routed from the selected source, while a
 * PortRs232Status change re-collects the ticked ports across all zones. TakeCommand compares the
 * routed ports (CurrentDestinations) with the ticked ones (SelectedDestinations), disconnects and
 * connects the difference on the product, then rebuilds the routed list and logs a summary. The
 * constructor creates CurrentDestinations and the CollectionViewSource that the refresh methods
 * depend on.
 */
#region algemene includes

using System;
using System.ComponentModel;

using System.Collections.ObjectModel;
using System.Linq;
using System.Security;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

#endregion algemene includes

#region specifieke using statements
using System.Diagnostics;

#endregion specifieke using statements

namespace ObvaVo.Switch.ViewModel
{
    public class Rs232RoutingViewModel : BasicViewModel
    {
        #region properties
        public ERs232RoutingSource[] AvailableRs232Sources
        {
            get
            {
                // Only COM2 is offered, so a bound selector shows that single source; a new array
                // is built on every get.
                return new ERs232RoutingSource[] { ERs232RoutingSource.COM2 };
            }
        }

        public string StatusMessage { get; set; }

        public MultiSwitchViewModel Msvm { get; set; }

        #region SelectedSource
        /// <summary>
        /// The constructor writes this backing value directly, because the public setter calls
        /// RefreshDestinations, which would clear CurrentDestinations before that collection
        /// exists.
        /// </summary>
        protected ERs232RoutingSource _SelectedSource { get; set; }

        public ERs232RoutingSource SelectedSource
        {
            get
            {
                return _SelectedSource;
            }
            set
            {
                _SelectedSource = value;
				// Recomputing before the notification means listeners see destination flags that
				// already match the new source.
				RefreshDestinations();
                NotifyPropertyChanged("SelectedSource");
            }
        }
        #endregion SelectedSource

        #region CurrentDestinations
        /// <summary>
        /// Ports routed from SelectedSource as last read from the product's connections;
        /// TakeCommand treats this as the state before a change.
        /// </summary>
        private ObservableCollection<PortViewModel> CurrentDestinations { get; set; }

        public void RefreshDestinations()
        {
            // Cleared before the null check, so with no product the list ends empty.
            CurrentDestinations.Clear();
            if (Msvm.SelectedSwitchProduct == null) return;

            foreach (SwitchRs232Connection sr in Msvm.SelectedSwitchProduct.Rs232Connections)
            {
                // A connection with source None is unticked and never listed; otherwise the flag
                // is whether it matches the selected source, e.g. a port on COM2 with COM2
                // selected is ticked and added.
                if (sr.Rs232Source == ERs232RoutingSource.None)
                {
                    sr.OutputPort.IsSelectedAsRs232Destination = false;
                } else {
                    sr.OutputPort.IsSelectedAsRs232Destination = (sr.Rs232Source == SelectedSource);
                    if(sr.OutputPort.IsSelectedAsRs232Destination) CurrentDestinations.Add(sr.OutputPort);
                }
            }
        }
        #endregion CurrentDestinations

        #region SelectedDestinations
        private ObservableCollection<PortViewModel> _SelectedDestinations { get; set; }

        /// <summary>
        /// Replaced with a new collection on each update rather than edited in place, and no change
        /// notification is raised for it.
        /// </summary>
        public ObservableCollection<PortViewModel> SelectedDestinations { get; set; }

        public void UpdateSelectedDestinations()
        {
            // With no product the previous collection is left as it was.
            if (Msvm.SelectedSwitchProduct == null) return;

            ObservableCollection<PortViewModel> temp = new ObservableCollection<PortViewModel>();

            // Walks every port of every zone, not only zones accepted by the ZonesRs232 filter, so
            // ticked ports in hidden zones are included too.
            foreach (ZoneViewModel zvm in Msvm.SelectedSwitchProduct.Zones)
            {
                foreach (PortViewModel pvm in zvm.Ports)
                {
                    if (pvm.IsSelectedAsRs232Destination) temp.Add(pvm);
                }
            }
            SelectedDestinations = temp;
        }
        #endregion SelectedDestinations
        #endregion properties

        #region constructor
        public Rs232RoutingViewModel(MultiSwitchViewModel msvm)
        {
            Msvm = msvm;

            // PortRs232Status changes re-read the ticked ports; a product change rebuilds the zone
            // view and the current destinations.
            Msvm.PropertyChanged += (s, arg) =>
            {
                if (arg.PropertyName == "PortRs232Status")
                {
                    UpdateSelectedDestinations();
                }
                else if (arg.PropertyName == "SelectedSwitchProduct")
                {
                    // The zone view is rebuilt for the new product before the routed destinations
                    // are recomputed against it.
                    RefreshZones.Execute(null);
                    RefreshDestinations();
                }
            };

            _SelectedSource = ERs232RoutingSource.COM2;
            NotifyPropertyChanged("SelectedSource");

            CurrentDestinations = new ObservableCollection<PortViewModel>();
            _CvsZonesRs232 = new CollectionViewSource();
            _CvsZonesRs232.Filter += (s, arg) =>
            {
                ZoneViewModel zvm = arg.Item as ZoneViewModel;
                // A zone is shown only when its mode equals the switch mode of its own Svm.
                arg.Accepted = (zvm.ZoneMode == zvm.Svm.SwitchMode);
            };
        }
        #endregion constructor

        #region commands

        #region RefreshZones
        protected ICommand _RefreshZones { get; set; }

        public ICommand RefreshZones
        {
            get
            {
                if (_RefreshZones == null)
                    _RefreshZones = new RelayCommand(
                        param =>
                        {
                            if (Msvm.SelectedSwitchProduct != null)
                            {
                                _CvsZonesRs232.Source = Msvm.SelectedSwitchProduct.Zones;
                                _CvsZonesRs232.View.Refresh();
                                NotifyPropertyChanged("ZonesRs232");
                            }
                            else
                            {
                                // With no product the view loses its source and no ZonesRs232
                                // notification is raised.
                                _CvsZonesRs232.Source = null;
                            }
                        },
                        param => { return true; }
                    );
                return _RefreshZones;
            }
        }
        #endregion RefreshZones

        private ICommand takeCommand;
        public ICommand TakeCommand
        {
            get
            {
                if (takeCommand == null)
                {
                    // The command can run only while a product is selected and the source is not
                    // None.
                    takeCommand = new RelayCommand(
                        param =>
                        {
                            // Re-reading the ticks first makes the comparison use the current
                            // check boxes even if no PortRs232Status event arrived.
                            UpdateSelectedDestinations();
                            string StatusDisconnected = "";
                            string StatusConnected = "";
                            //disconnect old routing
                            foreach (PortViewModel pvm in CurrentDestinations)
                            {
                                // A routed port that is no longer ticked is set to None; ports
                                // still ticked are left untouched.
                                if (!pvm.IsSelectedAsRs232Destination)
                                {
                                    Msvm.SelectedSwitchProduct.SetRs232RoutingConnection(ERs232RoutingSource.None, pvm);
                                    pvm.IsRs232ConnectedAsDestination = false;
                                    StatusDisconnected += string.Format("{0} ", pvm.Id);
                                }
                            }

                            //make new routing
                            foreach (PortViewModel pvm in SelectedDestinations)
                            {
                                // Ports already flagged as connected are skipped. Example: routed
                                // {A,B}, ticked {B,C} with B connected and C not: A is
                                // disconnected, C connected, B untouched.
                                if (!pvm.IsRs232ConnectedAsDestination)
                                {
                                    Msvm.SelectedSwitchProduct.SetRs232RoutingConnection(SelectedSource, pvm);
                                    pvm.IsRs232ConnectedAsDestination = true;
                                    StatusConnected += string.Format("{0} ", pvm.Id);
                                }
                            }

                            // Re-reads the product's connections so the next take compares against
                            // the state just written.
                            RefreshDestinations();
                            string status1 = "";
                            string status2 = "";
                            // Count() here counts characters; each appended id ends in a space,
                            // e.g. "3 5 ", so a non-empty string means at least one port changed.
                            if (StatusConnected.Count() > 0)
                                status1 = string.Format("RS-232 Source '{0}' is now connected to port(s) '{1}' and ", SelectedSource, StatusConnected);
                            else
                                status1 = string.Format("No new ports have been connected to RS-232 Source '{0}' and ", SelectedSource);
                            if (StatusDisconnected.Count() > 0)
                                status2 = string.Format("port(s) '{0}' have been disconnected.", StatusDisconnected);
                            else
                                status2 = "no ports have been disconnected.";

                            // The two halves form one sentence, e.g. "...connected to port(s) '3 '
                            // and no ports have been disconnected."
                            Msvm.Logger.SetMessage(status1 + status2, ObvaVo.UI.EIconType.IconOk, "");
                        },
                        param => { return (Msvm.SelectedSwitchProduct != null && SelectedSource != ERs232RoutingSource.None); }

                    );
                }
                return takeCommand;
            }
        }

        #endregion commands

        #region zoneRs232related
        #region _CvsZones
        // observable collection can't be sorted, so have to put it in this object that
        // allows so
        internal CollectionViewSource _CvsZonesRs232
        {
            get;
            set;
        }
        #endregion _CvsZones
        #region view -> allows sort / filter
        public System.ComponentModel.ICollectionView ZonesRs232
        {
            get
            {
                // Returns the view of whatever source RefreshZones last assigned, so it reflects
                // the current product's zones after filtering.
                return _CvsZonesRs232.View;
            }
        }
        #endregion view -> allows sort / filter
        #endregion zoneRs232related
    }
}
