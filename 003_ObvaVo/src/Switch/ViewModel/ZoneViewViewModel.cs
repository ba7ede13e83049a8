/*
 * Drives the zone editor of a switch through commands that create and delete zones and that add
 * ports to, or remove ports from, the selected zone. Zones live in Svm, and each change also
 * updates Svm's message line. Every port change writes the zone into, or clears it from, one port
 * slot: ZoneDuplex for DualSwitching, otherwise ZoneSimplexTX for Sources or ZoneSimplexRX for
 * Destinations. Removals also undo connections through Svm.Msvm. ZonesMode is a filtered view of
 * Svm.Zones that shows only zones whose mode matches their switch's mode.
 */
namespace ObvaVo.Switch.ViewModel
{
  using System;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.Linq;
  using System.Windows;
  using System.Windows.Data;
  using ObvaVo.Switch.ViewModel;
  using ObvaVo.UI;
  using ObvaVo.Switch;

  /// <summary>
  /// ViewModel associated to the class {<see cref="ZoneViewViewModel"/>}
  /// </summary>
  public class ZoneViewViewModel : BasicViewModel
  {
    #region Commands

    System.Windows.Input.ICommand _AddZoneCommand;

    /// <summary>
    /// Required to create a new zone
    /// </summary>
    public SwitchViewModel Svm { get; set; }

    /// <summary>
    /// Required to get informations about the number of ports
    /// </summary>
    public SwitchPortsPresenterViewModel Pvm { get; set; }

    /// <summary>
    /// Access to switch-specific colors
    /// </summary>
    public string[] ZoneColors
    {
      get { return UiHelper.ColorsList; }
    }

    /// <summary>
    /// Access to "Zone Types"
    /// </summary>
    public EZoneType[] ZoneTypes
    {
      get { return new EZoneType[] { EZoneType.Sources, EZoneType.Destinations }; }
    }

    /// <summary>
    /// Access to the types of switching
    /// </summary>
    public ESystemMode[] ZoneModes
    {
      // The second entry is the enum's default value, which this class handles as the non-dual
      // case that uses the TX/RX port slots.
      get { return new ESystemMode[] { ESystemMode.DualSwitching, default(ESystemMode) }; }
    }

    /// <summary>
    /// "Zone Name/Mode/Type & Ports" builder
    /// </summary>
    protected ZoneViewModel _SelectedZone { get; set; }

    /// <summary>
    /// Expose the zone from this infamous model 
    /// </summary>
    public ZoneViewModel SelectedZone
    {
      get
      {
        return _SelectedZone;
      }

      set
      {
        _SelectedZone = value;
        NotifyPropertyChanged("SelectedZone");
      }
    }


    protected PortAlias _SelectedPort { get; set; }

      /// <summary>
      /// Currently selected port
      /// </summary>
    public PortAlias SelectedPort
    {
      get
      {
        return _SelectedPort;
      }

      set
      {
        _SelectedPort = value;
        NotifyPropertyChanged("SelectedPort");
      }
    }

    /// <summary>
    /// This command, as the name implies adds a new zone
    /// </summary>
    public System.Windows.Input.ICommand AddZoneCommand
    {
      get
      {
        // The command is built on first access and cached, so bindings always get the same
        // instance.
        return _AddZoneCommand ?? (_AddZoneCommand = new RelayCommand((param) =>
        {
          EZoneType type = EZoneType.Sources;
          ESystemMode switchMode = Svm.SwitchMode;

          // A string parameter is expected as "Type,Mode", for example
          // "Destinations,DualSwitching", with at least two non-empty entries. Without a string,
          // the zone is Sources and uses the switch's current mode.
          if (param is string)
          {
            string[] split = (param as string).Split(new[] { ','}, StringSplitOptions.RemoveEmptyEntries);
            string strType = split[0];
            string strSwitchMode = split[1];

            // If parsing fails, TryParse sets the out value to the enum's default, not to the
            // earlier value. A bad type string therefore does not keep Sources.
            Enum.TryParse<EZoneType>(strType, out type);
            Enum.TryParse<ESystemMode>(strSwitchMode, out switchMode);
          }

          // Picks the first free default name. If "New Zone (1)" and "New Zone (2)" are already
          // keys in Product.Zones, the new zone is named "New Zone (3)".
          int j = 1;
          string name = "New Zone (" + j + ")";

          while (Svm.Product.Zones.ContainsKey(name))
          {
            j++;
            name = "New Zone ("+ j+ ")";
          }

          AddZone(type, switchMode, name);

        }, (param) =>
        {
          return true;
        }
         ));
      }
    }


    /// <summary>
    /// Create a new zone according to the parameters passed to the method
    /// </summary>
    /// <param name="type">"Sources" or "Destinations" </param>
    /// <param name="switchMode">The system modes (Duplex or TxRx)</param>
    /// <param name="name">Name of the zone used to pair TX/RX zones together (i.e: TX and RX Station A)</param>
    public ZoneViewModel AddZone(EZoneType type, ESystemMode switchMode, string name)
    {
      // The alias carries the zone's settings. Svm.AddZone turns it into the ZoneViewModel that is
      // returned.
      ZoneAlias za = new ZoneAlias();
      za.Name = name;
      za.ZoneMode = switchMode;
      za.ZoneType = type;

      ZoneViewModel zone = Svm.AddZone(za);
      Svm.SetMessage(string.Format("Zone {0} added" + Environment.NewLine, zone.Name), EIconType.IconOk);

      return zone;
    }

    System.Windows.Input.ICommand _RemoveZoneCommand
    {
      get;
      set;
    }

    /// <summary>
    /// Required by the view model to implement the removal of a zone
    /// </summary>
    public System.Windows.Input.ICommand RemoveZoneCommand
    {
      get
      {
        return _RemoveZoneCommand ?? (_RemoveZoneCommand = new RelayCommand((param) =>
        {
          string name = SelectedZone.Name;

          // Nothing is changed before the user confirms. Choosing No only posts a cancellation
          // message.
          MessageBoxResult res = MessageBox.Show(string.Format("This will remove the zone {0} from Matrix Console and disconnect its port(s). Do you want to proceed?", name), "Matrix Console", MessageBoxButton.YesNo);

          if (res == System.Windows.MessageBoxResult.No)
          {
            Svm.SetMessage(string.Format("Delete zone {0} cancelled.", name), EIconType.IconOk);
            return;
          }



          // Every port of the zone is disconnected and detached before the zone itself is removed.
          foreach (PortViewModel p in SelectedZone.Ports)
          {
            if (SelectedZone.ZoneType == EZoneType.Sources)
            {
              p.IsSelectedAsSource = false;
              Svm.Msvm.SetConnection(p, null);
            }
            else
            {
              p.IsSelectedAsDestination = false;

              // The source is looked up before the connection is cut, because it can no longer be
              // found afterwards. If the source is left with zero destinations, it is marked as no
              // longer connected.
              PortViewModel source = Svm.Msvm.SourcePort(p);
              Svm.Msvm.SetConnection(null, p);

              if (source != null)
              {
                ObservableCollection<PortViewModel> destinations = Svm.Msvm.DestinationsPorts(source);
                if (destinations.Count() == 0)
                {
                  source.IsConnectedAsSource = false;
                }
              }
              
          }


            // Clears the same slot that AddPortToZone filled for this mode and type.
            if (SelectedZone.ZoneMode == ESystemMode.DualSwitching)
            {
              p.ZoneDuplex = null;
            }
            else if (SelectedZone.ZoneType == EZoneType.Sources)
            {
              p.ZoneSimplexTX = null;
            }
            else
            {
              p.ZoneSimplexRX = null;
            }

          }


          Svm.RemoveZone(SelectedZone);
          Svm.SetMessage(string.Format("Zone {0} removed", name), EIconType.IconOk);

        }, (param) =>
        {
          // Each evaluation of CanExecute with no selected zone also posts a warning.
          if(SelectedZone == null)
          {
            Svm.SetMessage("No zone selected", EIconType.IconWarning);
            return false;
          }

          return true;
        }));
      }
    }

    System.Windows.Input.ICommand addPortToSelectedZoneCommand
    {
      get;
      set;
    }

    /// <summary>
    /// Adds a port to the selected zone
    /// </summary>
    public System.Windows.Input.ICommand AddPortToSelectedZoneCommand
    {
      get
      {
        return addPortToSelectedZoneCommand ?? (addPortToSelectedZoneCommand = new RelayCommand((param) =>
        {
          // Execute ignores any parameter that is not a PortViewModel, while CanExecute casts it
          // directly.
          if (param is PortViewModel)
          {
            AddPortToZone((PortViewModel)param , SelectedZone);
            NotifyPropertyChanged("SelectedZone");
          }
        }, (param) =>
        {
          if (SelectedZone == null)
          {
            Svm.SetMessage("No zone selected", EIconType.IconWarning);
            return false;
          }
          else
          {
            PortViewModel port = (PortViewModel)param;
            
              // Only zones with the selected zone's mode are checked. In the default mode, a port
              // may belong to one Sources zone and one Destinations zone, so only a zone of the
              // same type conflicts. In DualSwitching mode, any zone of that mode already holding
              // the port blocks the add.
              foreach (ZoneViewModel z in Svm.Zones)
              {
                if ((SelectedZone.ZoneMode == z.ZoneMode))
                {
                if (SelectedZone.ZoneMode == default(ESystemMode)) { 
                if ((SelectedZone.ZoneType == z.ZoneType) && (z.Ports.Contains(port)))
                { 
                    Svm.SetMessage(string.Format("Port {0} is already present in zone {1}", port.Id, z.Name), EIconType.IconWarning);
                    return false;
                }
                } else
                {
                    if (z.Ports.Contains(port))
                    {
                        Svm.SetMessage(string.Format("Port {0} is already present in zone {1}", port.Id, z.Name), EIconType.IconWarning);
                        return false;
                    }
                }
                }
              }

            return true;
          }
        }));
      }
    }


    /// <summary>
    /// Sets the port's back reference in the slot chosen by mode and type. The port is then added
    /// to the zone's Ports and its alias to ZoneAlias.Ports, which keeps both lists in step. The
    /// remove command undoes both.
    /// </summary>
    public void AddPortToZone(PortViewModel port, ZoneViewModel zone)
    {

      if (zone.ZoneMode == ESystemMode.DualSwitching)
      {
        port.ZoneDuplex = zone;
      }
      else if (zone.ZoneType == EZoneType.Sources)
      {
        port.ZoneSimplexTX = zone;
      }
      else
      {
        port.ZoneSimplexRX = zone;
      }

      zone.Ports.Add(port);
      zone.ZoneAlias.Ports.Add(port.PortAliases);

      Svm.SetMessage(string.Format("Port {0} added to zone {1}" + Environment.NewLine, port.Id, zone.Name), EIconType.IconOk);
    }


    System.Windows.Input.ICommand removePortToSelectedZoneCommand
    {
      get;
      set;
    }

    /// <summary>
    /// Removes the first port found with the same portId as the port selected.
    /// </summary>
    public System.Windows.Input.ICommand RemovePortToSelectedZoneCommand
    {
      get
      {
        return removePortToSelectedZoneCommand ?? (removePortToSelectedZoneCommand = new RelayCommand((param) =>
        {

          PortViewModel port = (PortViewModel)param;
          // A null parameter leaves everything unchanged.
          if (port == null) return;

          // At most one side is disconnected: outside a Destinations zone, when the port is
          // connected as a source, its destination role is left alone.
          if (port.IsConnectedAsSource && SelectedZone.ZoneType != EZoneType.Destinations) // ~~ in a Sources -> Destinations zone set
          {
            Svm.Msvm.SetConnection(port, null);
          }
          else if (port.IsConnectedAsDestination)
          {
            Svm.Msvm.SetConnection(null, port);
          }

          // Mirrors the slot selection of AddPortToZone so that only the reference set for this
          // zone is cleared.
          if (SelectedZone.ZoneMode == ESystemMode.DualSwitching)
          {
            port.ZoneDuplex = null;
          }
          else if (SelectedZone.ZoneType == EZoneType.Sources)
          {
            port.ZoneSimplexTX = null;
          }
          else
          {
            port.ZoneSimplexRX = null;
          }

          SelectedZone.Ports.Remove(port);

          // Aliases are matched by PortId, and only the first match is removed. The break leaves
          // the loop right after Remove, so the enumerator never moves on over the changed
          // collection.
          foreach(PortAlias pa in SelectedZone.ZoneAlias.Ports)
          {
            if(pa.PortId == port.Id)
            {
              SelectedZone.ZoneAlias.Ports.Remove(pa);
              break;
            }
          }
          // Raised so that views bound to SelectedZone pick up the changed port lists.
          NotifyPropertyChanged("SelectedZone");

          Svm.SetMessage(string.Format("Port {0} removed from zone {1}", port.Id, SelectedZone.Name), EIconType.IconOk);

        }, (param) =>
        {
          if (SelectedZone == null)
          {
            Svm.SetMessage("No zone selected", EIconType.IconWarning);
            return false;
          }
          else
          {
            return true;
          }
        }));
      }
    }


    protected System.Windows.Input.ICommand _RefreshZones
    {
      get;
      set;
    }

    /// <summary>
    /// Refreshes the display of Zones (+ its ports and port labels)
    /// </summary>
    public System.Windows.Input.ICommand RefreshZones
    {
      get
      {
        return _RefreshZones ?? (_RefreshZones = new RelayCommand((param) =>
        {

          // Refresh runs FilterZonesMode again over every zone. This is needed after a switch mode
          // changes, since the view does not re-filter by itself.
          ZonesMode.Refresh();

        }, (param) =>
        {
          return true;
        }));
      }
    }

    #endregion Commands

    public ZoneViewViewModel(SwitchViewModel svm, SwitchPortsPresenterViewModel pvm)
    {
      Svm = svm;
      Pvm = pvm;

      // The view source wraps Svm.Zones. ZonesMode exposes its filtered View, which tracks
      // additions and removals in the collection.
      _CvsZonesMode = new CollectionViewSource();
      _CvsZonesMode.Source = Svm.Zones;
      _CvsZonesMode.Filter += new FilterEventHandler(FilterZonesMode);

    }


    internal CollectionViewSource _CvsZonesMode { get; set; } //Source
    public System.ComponentModel.ICollectionView ZonesMode  // Destination
    {
      get { return this._CvsZonesMode.View; }
    }


    /// <summary>
    /// Accepts a zone only when its mode equals the mode of its own switch (vm.Svm), not
    /// necessarily this view model's Svm. For example, when a switch is in DualSwitching mode, its
    /// zones in the default mode are hidden.
    /// </summary>
    public void FilterZonesMode(object sender, FilterEventArgs e)
    {
      ZoneViewModel vm = e.Item as ZoneViewModel;
      e.Accepted = vm.ZoneMode == vm.Svm.SwitchMode;
    }


  }//class
}//ns
