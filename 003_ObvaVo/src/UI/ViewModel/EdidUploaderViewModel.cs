/*
 * Exposes a command that loads an EDID from a user-chosen file and writes it to the device's
 * EEPROM. If the user agrees, it then switches the device to that EDID and resets the FPGA. The
 * command is a RelayCommand built on first access from four lambdas: the work itself, an
 * always-true CanExecute, a progress handler that forwards strings or LogEntry objects to the main
 * view model's logger, and a completion handler that logs the outcome. Progress runs 0–10 before
 * the write and 10–100 during it, then returns to 0.
 */
using System;
using System.Windows.Input;
using ObvaVo.Actions;
using System.Windows;
using ObvaVo.SydaLix.ViewModel;
using System.ComponentModel;
using Microsoft.Win32;
using System.IO;

namespace ObvaVo.UI.ViewModel
{
    public class EdidUploaderViewModel : BasicViewModel
    {
        private RelayCommand _UploadEdid = null;
        public ValvalinViewModel Mvm { get; set; }
        private LandeNex Product { get; set; }
        /// <summary>
        /// IsBusy raises a change notification on every set, even when the value is unchanged.
        /// </summary>
        private Boolean _IsBusy { get; set;}

        public Boolean IsBusy
        {
            get
            {
                return _IsBusy;
            }
            set
            {
                _IsBusy = value;
                NotifyPropertyChanged("IsBusy");
            }
        }
        
        public EdidUploaderViewModel(ValvalinViewModel mvm, LandeNex product)
        {
            this.Mvm = mvm;
            this.Product = product;
        }

        public ICommand UploadEdid
        {
            get
            {
                // Created once and cached; the lambdas refer to the _UploadEdid field, which is
                // assigned before any of them can run.
                if (_UploadEdid == null)
                {
                    _UploadEdid = new RelayCommand(
                        param => //A Execute DoWork
                        {
                            _UploadEdid.Progress = 0;
                            OpenFileDialog openFileDialog = new OpenFileDialog();
                            openFileDialog.Filter = "Dat files (*.dat)|*.dat|All files (*.*)|*.*";
                            openFileDialog.CheckFileExists = true;

                            // ShowDialog returns bool?, so both false and null cancel; param is
                            // expected to be DoWorkEventArgs for Cancel to be set.
                            if (openFileDialog.ShowDialog() != true)
                            {
                                (param as DoWorkEventArgs).Cancel = true;
                                return;
                            }

                            _UploadEdid.Progress = 10;
                            string chaine = File.ReadAllText(openFileDialog.FileName);
                            Edid edid = new Edid(chaine);
                            Product.EdidManager.WriteEepromEdid(edid, delegate(int percent)
                            {
                                // Maps the write's 0–100 onto 10–100 with integer math: percent 50
                                // gives 10 + 4500/100 = 55, and percent 1 gives 10 + 0 = 10.
                                _UploadEdid.Progress = 10 + (percent * 90 / 100);
                            });

                            _UploadEdid.Progress = 100;

                            MessageBoxResult result = MessageBox.Show("The EDID has been successfully written in the valvalin device. Do you want to use this EDID now?",
                                                          "MagUI",
                                                          MessageBoxButton.YesNo);

                            if (result == MessageBoxResult.Yes)
                            {
                                // The forced EDID is selected before the reset action runs, and
                                // the reset reuses this command's worker.
                                Product.EdidManager.SelectForceEdid();

                                // do the reset action
                                ActionCommandResetFPGA action = new ActionCommandResetFPGA(Mvm,
                                    new Actor(Product),
                                    EDestination.Local,
                                    0,
                                    _UploadEdid.Worker,
                                    false);
                                action.Run();
                            }

                            // Returning to 0 after a finished run matches the 0 left by an early
                            // cancel.
                            _UploadEdid.Progress = 0;
                        },
                        param => true, /// CanExecute -- > mvm.IsSocketConnected can't apply, because we can localy test the valvalin device.
                        progressArg =>  // progress Change
                        {
                            // Other UserState types are ignored.
                            if (progressArg.UserState is String)
                            {
                                Mvm.Logger.Log = new LogEntry("EdidUpload", LogEntryStatus.Ok, progressArg.UserState as String);
                            }
                            else if (progressArg.UserState is LogEntry)
                            {
                                Mvm.Logger.Log = progressArg.UserState as LogEntry;
                            }
                        },
                        terminateArg => // runworkerCompleted
                        {
                            // Only Error is checked, not whether the work was cancelled.
                            if (terminateArg.Error == null)
                            {
                                Mvm.Logger.Log = new LogEntry("EdidUpload", LogEntryStatus.Ok, "Edid successfully uploaded");
                            }
                            else
                            {
                                Mvm.Logger.Log = new LogEntry("EdidUpload", LogEntryStatus.Error, "An error occured while uploading the Edid: {0}",
                                    terminateArg.Error.Message);
                            }
                        }
                        );
                }
                return _UploadEdid;
            }
        }
    }
}
