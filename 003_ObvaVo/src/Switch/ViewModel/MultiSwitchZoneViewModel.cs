using System;
using System.Linq;
using System.Collections.ObjectModel;

namespace ObvaVo.Switch.ViewModel
{
  /// <summary>
  /// Represents a wrapper around a zone list for multiple switches
  /// </summary>
  public class MultiSwitchZoneViewModel : BasicViewModel
  {
    /// <summary>
    /// Gets or sets the multi-switch view model
    /// </summary>
    public MultiSwitchViewModel Msvm { get; set; }

    /// <summary>
    /// Gets or sets the collection of zones
    /// </summary>
    public ObservableCollection<ZoneViewModel> Zones { get; set; }

    /// <summary>
    /// Gets or sets the name of the zones
    /// </summary>
    public string Name
    {
      get
      {
        // With no zones the name reads as empty; otherwise the first zone stands for all of them.
        if (Zones.Count() == 0) return "";
        return Zones[0].Name;
      }
      set
      {
        // Setting the name renames every zone in the group to the same value.
        foreach(ZoneViewModel zvm in Zones)
        {
          zvm.Name = value;
        }
        NotifyPropertyChanged("Name");
      }
    }

    /// <summary>
    /// Gets the view model instance
    /// </summary>
    /// <param name="msvm">The multi-switch view model</param>
    public MultiSwitchZoneViewModel(MultiSwitchViewModel msvm)
    {
      Msvm = msvm;
      Zones = new ObservableCollection<ZoneViewModel>();
    }
  }
}
