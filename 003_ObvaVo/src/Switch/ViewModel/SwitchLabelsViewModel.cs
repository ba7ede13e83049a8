/*
 * Exposes the multi-switch view model's selected switch as CurrentlySelectedSwitch and re-raises
 * its change notification under that name, so bindings refresh when the selection changes
 * elsewhere.
 */
using System.Windows;
using ObvaVo.Switch;

namespace ObvaVo.Switch.ViewModel
{
    public class SwitchLabelsViewModel:BasicViewModel
    {
        protected MultiSwitchViewModel Msvm { get; set; }

        public SwitchViewModel CurrentlySelectedSwitch
        {
            get {return Msvm.SelectedSwitchProduct;}
            set {Msvm.SelectedSwitchProduct = value; }
        }

        public SwitchLabelsViewModel(MultiSwitchViewModel msvm)
        {
            Msvm = msvm;
            Msvm.PropertyChanged += (s, arg) =>
                {
                    if (arg.PropertyName == "SelectedSwitchProduct")
                        NotifyPropertyChanged("CurrentlySelectedSwitch");
                };

        }
    }
}
