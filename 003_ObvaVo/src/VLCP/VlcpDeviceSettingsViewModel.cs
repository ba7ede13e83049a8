/*
 * View model for a device's settings panel. It edits the device's user address, restores it to the
 * physical address, shows a lock brush for core modules and runs reset and button-lock commands by
 * name. Each address change runs on its own BackgroundWorker. DoWork writes and saves the address
 * on the device between Vlcp.VlcpBegin and VlcpEnd, then calls Vlcp.SetAddress. RunWorkerCompleted
 * rewrites the saved address list, raises property notifications and clears Vvm.IsBusy.
 * RefreshData and ApplyCommand receive the caller's worker and talk to the device through it.
 */
#define TRACE
using System;
using System.Windows;
using System.Windows.Input;
using System.Linq;
using System.ComponentModel;
using System.Threading;
using System.Windows.Media;

namespace ObvaVo.VLCP
{
    /// <summary>
    /// Settings module for one device, built on the shared Vvm, DeviceVM and Device objects handed
    /// to the base constructor.
    /// </summary>
    public class VlcpDeviceSettingsViewModel: VlcpModuleViewModel
    {
        public override string ModuleName
        {
            get
            {
                return "Device Settings";
            }
        }

        /// <summary>
        /// Always reports support, whatever kind of device is shown.
        /// </summary>
        public override bool Supported
        {
            get
            {
                return true;
            }
        }
        
        #region properties

        /// <summary>
        /// Backing store for the editable address text; it may differ from the device's current
        /// address until the apply command succeeds.
        /// </summary>
        private string _NewUserAddress { get; set; }
        public string NewUserAddress
        {
            get
            {
                return _NewUserAddress;
            }
            set
            {
                _NewUserAddress = value;
                NotifyPropertyChanged("NewUserAddress");
            }
        }

        /// <summary>
        /// Bindable flag whose setter raises change notification for bound views.
        /// </summary>
        private bool _ShowAsAscii { get; set; }
        public bool ShowAsAscii
        {
            get
            {
                return _ShowAsAscii;
            }
            set
            {
                _ShowAsAscii = value;
                NotifyPropertyChanged("ShowAsAscii");
            }
        }

        #endregion
        #region Commands

        /// <summary>
        /// Built on the first read of ApplyNewUserAddress and reused on later reads.
        /// </summary>
        private RelayCommand _ApplyNewUserAddress;
        /// <summary>
        /// Gets the command that applies the new user address.
        /// </summary>
        public ICommand ApplyNewUserAddress
        {
            get
            {
                if (_ApplyNewUserAddress == null)
                {
                    _ApplyNewUserAddress = new RelayCommand(
                        param =>
                        {
                            #region Test Address

                            // Short input is left-padded to 16 digits; for example "123" becomes
                            // "0000000000000123". Input longer than 16 characters is rejected with
                            // a warning and nothing is sent.
                            if (NewUserAddress.Count() < 16)
                            {
                                // Setting the property rather than the field raises change
                                // notification, so the box shows the padded value.
                                NewUserAddress = NewUserAddress.PadLeft(16, '0');
                            }
                            else if (NewUserAddress.Count() > 16)
                            {
                                Mvm.Logger.Log = new LogEntry("VLCP", LogEntryStatus.Warning, "Invalid User Address: {0} (must be max 16 digits)", NewUserAddress);
                                return;
                            }

                            ulong dummy = 0;
                            // Checks the padded text as an unsigned number; text that fails is
                            // logged and the command stops before any prompt.
                            if (!ulong.TryParse(NewUserAddress, out dummy))
                            {
                                Mvm.Logger.Log = new LogEntry("VLCP", LogEntryStatus.Warning, "Invalid User Address: {0} (must be only digits)", NewUserAddress);
                                return;
                            }

                            #endregion

                            // The prompt shows the device's current address and the requested one.
                            // Anything but OK leaves the device and settings untouched.
                            MessageBoxResult Res = MessageBox.Show(String.Format("Warning: If you are using scripts to control this device, you won't be able to communicate with this device using the address '{0}'." + Environment.NewLine + "You will have to use the new address '{1}'." + Environment.NewLine + "Press OK to continue.", DeviceVM.UserAddress, NewUserAddress), "Mag-UI", MessageBoxButton.OKCancel);
                            if (Res == MessageBoxResult.OK)
                            {
                                // Marks the view busy until the completion handler clears it.
                                Vvm.IsBusy = true;

                                BackgroundWorker bw = new BackgroundWorker();
                                bw.WorkerReportsProgress = true;

                                Vvm.DisplayAndLog(LogEntryStatus.Ok, "Changing user address...");
                                string oldAddress = DeviceVM.UserAddress;

                                bw.DoWork += (s, arg) =>
                                {
                                    // The finally block makes VlcpEnd run even if the write or
                                    // save throws. The exception then reaches RunWorkerCompleted
                                    // as arg.Error, and SetAddress below is skipped.
                                    Vlcp.VlcpBegin(bw);
                                    try
                                    {
                                        Device.DeviceUserAddress = NewUserAddress;
                                        Device.SaveUserAddress(bw);
                                    }
                                    finally
                                    {
                                        Vlcp.VlcpEnd(bw);
                                    }
                                    // Only reached after VlcpEnd and a save that did not throw.
                                    Vlcp.SetAddress(NewUserAddress, bw);
                                };

                                // Progress reports from the device calls go to the shared default
                                // handler.
                                bw.ProgressChanged += new ProgressChangedEventHandler(Mvm.DefaultProgressChanged);
                                bw.RunWorkerCompleted += (s, arg) =>
                                {
                                    Mvm.DefaultRunWorkerCompleted(s, arg);
                                    #region update address list
                                    // The address is taken before the worker sets the new one,
                                    // and the saved list changes only when the device took it.
                                    if (arg.Error == null && Vvm.DeviceListString.Contains(oldAddress))
                                    {
                                        // Replace swaps every occurrence of the old address text
                                        // in the list string, not only a whole entry.
                                        string addressList = Vvm.DeviceListString.Replace(oldAddress, NewUserAddress);
                                        ObvaVo.Properties.Settings.Default.Vlcp_AddressList = addressList;
                                        ObvaVo.Properties.Settings.Default.Save();
                                    }
                                    #endregion
                                    // Re-raises NewUserAddress and ButtonLockBrush so bindings
                                    // read fresh values.
                                    RefreshProperties();
                                    if (arg.Error == null)
                                    {
                                        Vvm.DisplayAndLog(LogEntryStatus.Ok, "User address changed");
                                    }
                                    else
                                    {
                                        Vvm.DisplayAndLog(LogEntryStatus.Ok, "Unable to change user address");
                                    }
                                    // Cleared last, after messages and settings, on success and on
                                    // error alike.
                                    Vvm.IsBusy = false;
                                };

                                bw.RunWorkerAsync();
                            }
                        },
                        param =>
                        {
                            long dummy = 0;
                            // Enables the command only for text that parses as a 64-bit integer
                            // and has at most 16 characters; null or empty text fails the parse
                            // and disables it.
                            return (Int64.TryParse(NewUserAddress, out dummy) && NewUserAddress.Count() <= 16);
                        }
                    );
                }
                return _ApplyNewUserAddress;
            }
        }

        /// <summary>
        /// Built on the first read of RestoreUserAddress and reused on later reads.
        /// </summary>
        private RelayCommand _RestoreUserAddress;
        /// <summary>
        /// Gets the command that restores the default user address.
        /// </summary>
        public ICommand RestoreUserAddress
        {
            get
            {
                if (_RestoreUserAddress == null)
                {
                    _RestoreUserAddress = new RelayCommand(
                        param =>
                        {
                            // Same confirmation as the apply command, but the target is the
                            // device's physical address.
                            MessageBoxResult Res = MessageBox.Show(String.Format("Warning: If you are using scripts to control this device, you won't be able to communicate with this device using the address '{0}'." + Environment.NewLine + "You will have to use the default address '{1}'." + Environment.NewLine + "Press OK to continue.", DeviceVM.UserAddress, DeviceVM.PhysicalAddress), "Mag-UI", MessageBoxButton.OKCancel);
                            if (Res == MessageBoxResult.OK)
                            {
                                Vvm.IsBusy = true;

                                BackgroundWorker bw = new BackgroundWorker();
                                bw.WorkerReportsProgress = true;

                                Vvm.DisplayAndLog(LogEntryStatus.Ok, "Restoring user address...");
                                // Captured here, on the calling thread, before the worker replaces
                                // the user address.
                                string oldAddress = DeviceVM.UserAddress;

                                bw.DoWork += (s, arg) =>
                                {
                                    Vlcp.VlcpBegin(bw);
                                    try
                                    {
                                        // The physical address becomes the user address and goes
                                        // through the same save path as a typed address.
                                        Device.DeviceUserAddress = DeviceVM.PhysicalAddress;
                                        Device.SaveUserAddress(bw);
                                    }
                                    finally
                                    {
                                        // Runs even if the save throws, so every VlcpBegin is
                                        // matched by a VlcpEnd.
                                        Vlcp.VlcpEnd(bw);
                                    }
                                    // Only reached when the save did not throw.
                                    Vlcp.SetAddress(DeviceVM.PhysicalAddress, bw);
                                };

                                bw.ProgressChanged += new ProgressChangedEventHandler(Mvm.DefaultProgressChanged);
                                bw.RunWorkerCompleted += (s, arg) =>
                                {
                                    Mvm.DefaultRunWorkerCompleted(s, arg);
                                    #region update address list
                                    // Like the apply path, the saved list is rewritten only when
                                    // the worker had no error and the old address was in the list.
                                    if (arg.Error == null && Vvm.DeviceListString.Contains(oldAddress))
                                    {
                                        string addressList = Vvm.DeviceListString.Replace(oldAddress, DeviceVM.PhysicalAddress);
                                        ObvaVo.Properties.Settings.Default.Vlcp_AddressList = addressList;
                                        ObvaVo.Properties.Settings.Default.Save();
                                    }
                                    #endregion

                                    // Refreshes the device view model itself, not this module.
                                    DeviceVM.RefreshProperties();
                                    // Resets the edit box to the physical address even when the
                                    // worker failed.
                                    NewUserAddress = DeviceVM.PhysicalAddress;
                                    if (arg.Error == null)
                                    {
                                        Vvm.DisplayAndLog(LogEntryStatus.Ok, "User address restored");
                                    }
                                    else
                                    {
                                        Vvm.DisplayAndLog(LogEntryStatus.Ok, "Unable to restore user address");
                                    }
                                    Vvm.IsBusy = false;
                                };

                                bw.RunWorkerAsync();
                            }
                        },
                        param =>
                        {
                            // Restoring is always enabled; the only guard is the confirmation
                            // prompt.
                            return true;
                        }
                    );
                }
                return _RestoreUserAddress;
            }
        }

        #endregion

        public VlcpDeviceSettingsViewModel(VlcpViewModel vvm, VlcpDeviceViewModel deviceVM, VlcpDevice device)
            : base(vvm, deviceVM, device)
        {
            // Seeds the edit box with the device's current user address.
            NewUserAddress = DeviceVM.UserAddress;
        }

        /// <summary>
        /// Called with a worker: it reads the user address and, for core modules only, the button
        /// lock state that ButtonLockBrush reads.
        /// </summary>
        protected override void RefreshData(BackgroundWorker bw)
        {
            Device.GetUserAddress(bw);
            if (Device.IsCore)
            {
                // IsCore is taken to mean the device is a CoreModule; the cast result is not
                // null-checked.
                CoreModule cm = Device as CoreModule;
                cm.UpdateButtonsLock(bw);
            }
        }

        public override void RefreshProperties()
        {
            // Raises notifications only; it reads nothing from the device.
            NotifyPropertyChanged("NewUserAddress");

            NotifyPropertyChanged("ButtonLockBrush");
        }

        /// <summary>
        /// Does nothing for this module.
        /// </summary>
        protected override void ResetData(BackgroundWorker bw)
        {
        }

        #region button lock

        private Brush _ButtonLockBrush { get; set; }
        public Brush ButtonLockBrush
        {
            get
            {
                // The brush is looked up from application resources on every read; only core
                // modules get one, other devices get null.
                if (Device is CoreModule)
                {
                    CoreModule cm = Device as CoreModule;

                    // Chooses the "Lock" resource when buttons are locked, otherwise "UnLock";
                    // FindResource throws if the key is absent.
                    if (cm.ButtonsLocked)
                        _ButtonLockBrush = (Brush)Application.Current.FindResource("Lock");
                    else
                        _ButtonLockBrush = (Brush)Application.Current.FindResource("UnLock");

                    return _ButtonLockBrush;
                }

                return null;
            }
        }


        #endregion

        /// <summary>
        /// Dispatches a command by name on the caller's worker; a name that matches no case does
        /// nothing.
        /// </summary>
        protected override void ApplyCommand(string commandName, BackgroundWorker bw)
        {
            switch (commandName)
            {
                case "LockUnlockButtons":
                    (Device as CoreModule).ToggleButtonLock(bw);
                    break;

                // Each reset case sends its reset type, then holds the worker for 2000 ms before
                // returning.
                case "HardResetDevice":
                    Device.Reset(VlcpDevice.EVlcpResetType.PhysicalReset, bw);
                    System.Threading.Thread.Sleep(2000);
                    break;

                case "ResetSettingsAndPorts":
                    // Sends the SP_Settings reset type.
                    Device.Reset(VlcpDevice.EVlcpResetType.SP_Settings, bw);
                    System.Threading.Thread.Sleep(2000);
                    break;

                case "ResetSettings":
                    // Sends the S_Settings reset type.
                    Device.Reset(VlcpDevice.EVlcpResetType.S_Settings, bw);
                    System.Threading.Thread.Sleep(2000);
                    break;
            }
        }
    }
}
