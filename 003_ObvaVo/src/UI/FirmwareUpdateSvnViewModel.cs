/*
 * Offers a fixed list of firmware images for the user to pick, and starts or cancels the update of
 * the selected one through the base update machinery. The constructor fills the list and selects
 * its first entry, so SelectedFirmware starts non-null. Update hands the selected item's
 * ExportFile to BaseUpdateAsync, and Cancel stops the running update through Updater. Both
 * commands check IsBusy and require that the selection has been exported.
 */
using System.Windows.Input;
using ObvaVo.SydaLix.ViewModel;
using System.Windows;
using ObvaVo.UI.ViewModel;
using ObvaVo.UI;
namespace ObvaVo.UI
{
    public class FirmwareUpdateSvnViewModel : FirmwareUpdateViewModelBase
    {
        public AsyncObservableCollection<FirmwareItemViewModel> AvailableFirmwares { get; set; }
        private FirmwareItemViewModel _SelectedFirmware { get; set; }
        public FirmwareItemViewModel SelectedFirmware
        {
            get { return _SelectedFirmware; }
            set
            {
                _SelectedFirmware = value;
                NotifyPropertyChanged("SelectedFirmware");
            }
        }
        public FirmwareUpdateSvnViewModel(ValvalinViewModel mvm) : base(mvm)
        {
            // Fourteen entries are added, each given this view model as its owner; the order they
            // are added is the list order, and index 0 becomes the default selection.
            AvailableFirmwares = new AsyncObservableCollection<FirmwareItemViewModel>();
            AvailableFirmwares.Add(new FirmwareItemViewModel(this, EFirmwareType.VGRX));
            AvailableFirmwares.Add(new FirmwareItemViewModel(this, EFirmwareType.VGTX));
            AvailableFirmwares.Add(new FirmwareItemViewModel(this, EFirmwareType.VGRX4X));
            AvailableFirmwares.Add(new FirmwareItemViewModel(this, EFirmwareType.VGTX4X));		  
            AvailableFirmwares.Add(new FirmwareItemViewModel(this, EFirmwareType.VGMATRIX));
            AvailableFirmwares.Add(new FirmwareItemViewModel(this, EFirmwareType.VGMATRIXIO));
            AvailableFirmwares.Add(new FirmwareItemViewModel(this, EFirmwareType.VGMATRIX_MICRO));
            AvailableFirmwares.Add(new FirmwareItemViewModel(this, EFirmwareType.VGRXGOL));
            AvailableFirmwares.Add(new FirmwareItemViewModel(this, EFirmwareType.VGTXGOL));
            AvailableFirmwares.Add(new FirmwareItemViewModel(this, EFirmwareType.VGRX4XGOL));
            AvailableFirmwares.Add(new FirmwareItemViewModel(this, EFirmwareType.VGTX4XGOL));
            AvailableFirmwares.Add(new FirmwareItemViewModel(this, EFirmwareType.VGMATRIXGOL));
            AvailableFirmwares.Add(new FirmwareItemViewModel(this, EFirmwareType.VGMATRIXIOGOL));
            AvailableFirmwares.Add(new FirmwareItemViewModel(this, EFirmwareType.VGSCALER));

            SelectedFirmware = AvailableFirmwares[0];
        }
        private RelayCommand _Update;
        public ICommand Update
        {
            get
            {
				// The command is created on first access and reused after that. It can run only
				// when a product is current, a firmware is selected, no update is running and the
				// selection has been exported. Where the UI honours that check, this also keeps
				// the Mvm.CurrentProduct read below from hitting null.
				if(_Update == null)
                    _Update = new RelayCommand(
                    param =>
                        {
                            // The product's current destination is stored before the update
                            // starts, so it is already set when BaseUpdateAsync runs.
                            InitialDestination = Mvm.CurrentProduct.CurrentDestination;
                            BaseUpdateAsync(SelectedFirmware.ExportFile);
                        },
                    param =>
                        Mvm.CurrentProduct != null && SelectedFirmware != null && !IsBusy && SelectedFirmware.IsExported
                    );
                return _Update;
            }
        }

        private RelayCommand _Cancel;
        public ICommand Cancel
        {
            get {
                // Cancel mirrors Update: it is available only while IsBusy is true and the
                // selection is exported, and it does not check CurrentProduct.
                if (_Cancel == null)
                    _Cancel = new RelayCommand(
                        param =>
                        {
                            Updater.Cancel();
                        },
                        param =>
                            SelectedFirmware != null && IsBusy && SelectedFirmware.IsExported
                        );
                return _Cancel;
            }
        }
    }
}
