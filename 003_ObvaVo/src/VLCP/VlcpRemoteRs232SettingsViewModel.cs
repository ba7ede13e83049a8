/*
 * Holds the RS-232 settings of one device as a list of Rs232SettingViewModel items, and implements
 * the module's refresh and reset steps over Device.Rs232Settings. Supported is always true.
 * Applying a named command is not supported; each item applies its own setting instead.
 */
using System.ComponentModel;
using ObvaVo.SydaLix.ViewModel;

namespace ObvaVo.VLCP
{
    public class VlcpRemoteRs232SettingsViewModel : VlcpModuleViewModel
    {
        public AsyncObservableCollection<Rs232SettingViewModel> RemoteRs232Settings { get; set; }

        private bool _Supported { get; set; }
        public override bool Supported
        {
            get { return true; }
        }

        public override string ModuleName
        {
            get { return "RS-232 Settings"; }
        }

        public VlcpRemoteRs232SettingsViewModel(VlcpViewModel vvm, VlcpDeviceViewModel deviceVM, VlcpDevice device) : base(vvm, deviceVM, device)
        {
            RefreshProperties();
        }

        /// <summary>
        /// Settings are refreshed one after another on the given worker, and an exception from one
        /// stops the rest.
        /// </summary>
        protected override void RefreshData(BackgroundWorker bw)
        {
            foreach (var setting in Device.Rs232Settings)
            {
                setting.Refresh(bw);
            }
        }

        protected override void ApplyCommand(string commandName, BackgroundWorker bw)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// In list order, each setting is first set to its default locally and then sent.
        /// </summary>
        protected override void ResetData(BackgroundWorker bw)
        {
            foreach (var setting in Device.Rs232Settings)
            {
                setting.SelectDefault();
                setting.Apply(bw);
            }
        }

        /// <summary>
        /// The collection is created once and afterwards cleared and refilled, so bindings keep the
        /// same collection object. Each call builds new item view models and drops the earlier
        /// ones.
        /// </summary>
        public override void RefreshProperties()
        {
            if (RemoteRs232Settings == null)
            {
                RemoteRs232Settings = new AsyncObservableCollection<Rs232SettingViewModel>();
            }
            RemoteRs232Settings.Clear();
            foreach (var rs232Setting in Device.Rs232Settings)
            {
                RemoteRs232Settings.Add(new Rs232SettingViewModel(this, rs232Setting));
            }
            NotifyPropertyChanged("Supported");
        }
    }
}
