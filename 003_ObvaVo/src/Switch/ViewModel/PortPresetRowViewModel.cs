using System.Collections.ObjectModel;

using ObvaVo.Switch.ViewModel;

namespace ObvaVo.Switch.ViewModel
{
    /// <summary>
    /// View Model handling the ioc representation within configuration's bulb
    /// </summary>
    public class PortPresetRowViewModel : BasicViewModel
    {
        /// <summary>
        /// Link to the preset viewmodel which owns this track
        /// </summary>
        public PresetViewModel Preset
        {
            get;
            protected set;
        }

        /// <summary>
        /// Accelerator
        /// </summary>
        public SwitchViewModel Svm
        {
            get
            {
                return IoCard.Svm;
            }
        }

        /// <summary>
        /// Store the IoCard as a reference for ease of access
        /// </summary>
        public IoCardViewModel IoCard
        {
            get;
            protected set;
        }

        /// <summary>
        /// Stores a ports informationlist within a preset
        /// </summary>
        public ObservableCollection<PortPresetInfoViewModel> Ports
        {
            get;
            set;
        }

        /// <summary>
        /// The data argument is not used; the port cells only carry view flags, filled in by
        /// PresetViewModel.RefreshPreset.
        /// </summary>
        public PortPresetRowViewModel(PresetViewModel presetVM, IoCardViewModel ioCard, SwitchPreset data)
        {
            Preset = presetVM;
            IoCard = ioCard;

            Ports = new ObservableCollection<PortPresetInfoViewModel>();

            // One cell per port, in card order, so the column index equals (port-1)%8 only when
            // each card holds eight ports.
            foreach (PortViewModel pvm in IoCard.Ports)
            {
                PortPresetInfoViewModel ppivm = new PortPresetInfoViewModel(this, pvm);
                Ports.Add(ppivm);
            }
        }
    }
}
