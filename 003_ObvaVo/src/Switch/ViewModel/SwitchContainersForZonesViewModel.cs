/*
 * Wraps a MultiSwitchViewModel so a zones view can bind to its selected switch. Reads and writes
 * of CurrentlySelectedSwitch are forwarded to Msvm.SelectedSwitchProduct.
 */
namespace ObvaVo.Switch.ViewModel
{
  using System.Windows.Threading;

  public class SwitchContainersForZonesViewModel : BasicViewModel
  {
    public MultiSwitchViewModel Msvm { get; set; }

    public SwitchViewModel CurrentlySelectedSwitch
    {
        get
        {
            return Msvm.SelectedSwitchProduct;
        }
        set
        {
            Msvm.SelectedSwitchProduct = value;
        }
    }

    public SwitchContainersForZonesViewModel(MultiSwitchViewModel msvm)
    {
      Msvm = msvm;

      Msvm.PropertyChanged += (s, arg) =>
      {
        // Re-raising under this class's property name lets bindings to CurrentlySelectedSwitch
        // refresh when Msvm changes its selection.
        if (arg.PropertyName == "SelectedSwitchProduct")
        {
          NotifyPropertyChanged("CurrentlySelectedSwitch");
        }
      };
    }


  }//class
}//ns
