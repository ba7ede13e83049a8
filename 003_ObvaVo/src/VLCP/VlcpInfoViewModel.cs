/*
 * Presents a device's version string to data binding as a module view model that always reports
 * itself supported. The Version setter stores into Device.Version and raises the change
 * notification; commands and resets do nothing.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows;

namespace ObvaVo.VLCP
{
    public class VlcpInfoViewModel : VlcpModuleViewModel
    {
        public string Version { get { return Device.Version; } set { Device.Version= value; NotifyPropertyChanged("Version"); } }

        public VlcpInfoViewModel(VlcpViewModel vvm, VlcpDeviceViewModel deviceVM, VlcpDevice device) : base(vvm, deviceVM, device) { }

        public override bool Supported { get { return true; } }
        public override String ModuleName { get { return "Info Module"; } }

        protected override void RefreshData(BackgroundWorker bw)
        {
            // Writes Device.Version directly without raising a notification, so bindings see the
            // new value only after RefreshProperties raises the Version change.
            Device.Version= this.Vlcp.CallVlcpFunction("I5", Device.Remote, bw, false);
        }

        protected override void ApplyCommand(string commandName, BackgroundWorker bw) { }

        protected override void ResetData(BackgroundWorker bw) { }

        public override void RefreshProperties() { this.NotifyPropertyChanged("Version"); }
    }
}
