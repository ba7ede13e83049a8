/*
 * Presents the EDID modes of a core device for display, and offers two commands that change them
 * on the device. A refresh reads the mode table and several core statuses on a worker.
 * RefreshProperties then rebuilds the bindable list and marks the current mode. Both commands mark
 * the view model busy, then run device calls on a BackgroundWorker, with each group of calls
 * inside a VlcpBegin/VlcpEnd pair. When the worker finishes, they log the outcome, clear the busy
 * flag and run Refresh, so the list is read again from the device. Apply and reset are not
 * supported for this module.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Input;

using FreescaleHelper;
using ObvaVo;

namespace ObvaVo.VLCP
{
    /// <summary>
    /// View model object for the EDID mode modules
    /// </summary>
    public class VlcpEdidModeModuleViewModel : VlcpModuleViewModel
    {
        /// <summary>
        /// Reference to the core device that contains this module
        /// </summary>
        public CoreModule CoreDevice
        {
            // Cast with `as` from the base device, and EdidModes below reads through it, so
            // everything here expects the device to be a CoreModule.
            get { return (this.Device as CoreModule); }
        }

        public override string ModuleName
        {
            get { return ("Edid Mode"); }
        }

        /// <summary>
        /// command that sets an EDID mode as active
        /// </summary>
        private RelayCommand _SetAsActive;

        /// <summary>
        /// command that uploads an EDID from a file
        /// </summary>
        private RelayCommand _UploadEdidFromFile;
        private VlcpEdidModes EdidModes { get { return CoreDevice.EdidModes; } }
        #region INTERFACE
        /// <summary>
        /// Always reported as supported, whatever the device.
        /// </summary>
        public override bool Supported { get { return (true); } }
        /// <summary>
        /// list of EDID modes available
        /// </summary>
        public AsyncObservableCollection<VlcpEdidItemViewModel> AvailableEdidModes
        {
            get;
            set;
        }
        VlcpEdidItemViewModel _CurrentlySelectedEdidMode { get; set; }
        /// <summary>
        /// Raises a change notification on every set, even when the same item is assigned again.
        /// </summary>
        public VlcpEdidItemViewModel CurrentlySelectedEdidMode
        {
            get { return _CurrentlySelectedEdidMode; }
            set
            {
                _CurrentlySelectedEdidMode = value;
                this.NotifyPropertyChanged("CurrentlySelectedEdidMode");
            }
        }
        #endregion

        #region CONSTRUCTOR
        /// <summary>
        /// The list starts empty and is only filled by RefreshProperties.
        /// </summary>
        public VlcpEdidModeModuleViewModel(VlcpViewModel vvm, VlcpDeviceViewModel deviceVM, CoreModule device)
            : base(vvm, deviceVM, device)
        {
            this.AvailableEdidModes = new AsyncObservableCollection<VlcpEdidItemViewModel>();
        }
        #endregion
        #region Refresh
        /// <summary>
        /// Runs on a worker thread: the EDID mode table is read first, then the LED, optical port
        /// and system status of the core device.
        /// </summary>
        protected override void RefreshData(BackgroundWorker bw)
        {
            this.EdidModes.Refresh(bw);
            this.CoreDevice.UpdateLedStatus(bw);
            this.CoreDevice.UpdateOpticalPorts(bw);
            this.CoreDevice.UpdateSystemStatus(bw);
        }
        /// <summary>
        /// Clears the selection before clearing the list, so the view never keeps a selected item
        /// that has been removed. One item view model is built for each entry in the mode
        /// dictionary. The entry that compares == to CurrentEdidMode becomes the selection; if none
        /// does, the selection stays null. The device and core module view models are refreshed
        /// afterwards.
        /// </summary>
        public override void RefreshProperties()
        {
            this.CurrentlySelectedEdidMode = null;
            this.AvailableEdidModes.Clear();
            foreach (KeyValuePair<EEdidType, VlcpEdidMode> vem_VlcpEdidMode_Pair in this.EdidModes.EdidModes)
            {
                VlcpEdidItemViewModel vem = new VlcpEdidItemViewModel(this, vem_VlcpEdidMode_Pair.Value);
                this.AvailableEdidModes.Add(vem);
                if (vem_VlcpEdidMode_Pair.Value == this.EdidModes.CurrentEdidMode)
                {
                    this.CurrentlySelectedEdidMode = vem;
                }
            }
            this.DeviceVM.RefreshProperties();
            this.DeviceVM.CoreModuleVM.RefreshProperties();
        }
        #endregion
        #region Apply/Reset
        /// <summary>
        /// Changes to this module go through the SetAsActive and UploadEdidFromFile commands, so
        /// the base apply and reset paths throw.
        /// </summary>
        protected override void ApplyCommand(string commandName, BackgroundWorker bw)
        {
            throw new NotSupportedException();
        }
        protected override void ResetData(BackgroundWorker bw)
        {
            throw new NotSupportedException();
        }
        #endregion

        #region Commands
        /// <summary>
        /// Created on first access and then reused. The parameter is a string holding an integer
        /// that is cast to EEdidMode.
        /// </summary>
        public ICommand SetAsActive
        {
            get
            {
                if (this._SetAsActive == null)
                {
                    this._SetAsActive = new RelayCommand(
                        (param) =>
                        {
                            // Cleared only in the completion handler below, after the worker ends.
                            this.Vvm.IsBusy = true;
                            BackgroundWorker bw = new BackgroundWorker();
                            bw.WorkerReportsProgress = true;

                            // Init Log
                            this.Vvm.DisplayAndLog(LogEntryStatus.Ok, "Selecting EDID...");

                            // Each group of device calls is wrapped so VlcpEnd runs in finally
                            // even when SetAsActive throws. A parameter that is not numeric makes
                            // int.Parse throw, and that reaches the completion handler as
                            // arg.Error.
                            bw.DoWork += (s, arg) =>
                            {
                                this.Device.Vlcp.VlcpBegin(bw);
                                try
                                {
                                    this.EdidModes.SetAsActive(
                                        (EEdidMode)int.Parse(param as string),
                                        bw);
                                }
                                finally
                                {
                                    this.Device.Vlcp.VlcpEnd(bw);
                                }
                                // For "3", the chosen mode is followed by a question. On Yes,
                                // Stored and then Apply are sent in a second session, with 100 ms
                                // between them.
                                if ((param as string) == "3")
                                {
                                    MessageBoxResult answer = MessageBox.Show("Local Monitor information has been saved. Do you want the video source to use this information?", "SydaLix", MessageBoxButton.YesNo);
                                    if (answer == MessageBoxResult.Yes)
                                    {
                                        this.Device.Vlcp.VlcpBegin(bw);
                                        try
                                        {
                                            this.EdidModes.SetAsActive(
                                                EEdidMode.Stored,
                                                bw);
                                            Thread.Sleep(100);
                                            this.EdidModes.SetAsActive(
                                                EEdidMode.Apply,
                                                bw);
                                        }
                                        finally
                                        {
                                            this.Device.Vlcp.VlcpEnd(bw);
                                        }
                                    }
                                }
                                else if ((param as string) == "4")
                                {
                                    MessageBox.Show("Monitor information has been send to TX. For the unit to use this information, send the VLCP command 'C2' to this unit or select the device from the list on the right and from the Video Advanced tab select 'Use stored EDID'.", "SydaLix");
                                }
                                else
                                {
                                    // Every other value is followed by an Apply in its own
                                    // session.
                                    this.Device.Vlcp.VlcpBegin(bw);
                                    try
                                    {
                                        this.EdidModes.SetAsActive(
                                            EEdidMode.Apply,
                                            bw);
                                    }
                                    finally
                                    {
                                        this.Device.Vlcp.VlcpEnd(bw);
                                    }
                                }
                            };

                            // Init progress
                            bw.ProgressChanged += this.Mvm.DefaultProgressChanged;

                            // Runs whether or not the worker failed. The busy flag is cleared and
                            // the module is refreshed in both cases.
                            bw.RunWorkerCompleted += (s, arg) =>
                            {
                                this.Mvm.DefaultRunWorkerCompleted(s, arg);

                                if (arg.Error == null)
                                {
                                    this.Vvm.DisplayAndLog(LogEntryStatus.Ok, "EDID selected");
                                }
                                else
                                {
                                    this.Vvm.DisplayAndLog(LogEntryStatus.Ok, "Unable to select EDID");
                                }
                                this.Vvm.IsBusy = false;

                                this.Refresh.Execute(null);
                            };
                            bw.RunWorkerAsync();
                        },
                        (param) =>
                        {
                            // Always executable; the busy flag is not consulted here.
                            return (true);
                        });
                }
                return (this._SetAsActive);
            }
        }
        /// <summary>
        /// Created on first access. It writes an EDID read from a file into the EEPROM of the USB
        /// product, then optionally activates it.
        /// </summary>
        public ICommand UploadEdidFromFile
        {
            get
            {
                if (this._UploadEdidFromFile == null)
                {
                    this._UploadEdidFromFile = new RelayCommand(
                        (param) =>
                        {
                            // Upload works only over a USB link, into the EEPROM of its
                            // product; over any other link the command silently does nothing.
                            LandeNex ValvalinDevice = (this.Device.Vlcp.Comm as GenericUsbComm)?.Product;
                            if (ValvalinDevice == null)
                            {
                                return;
                            }

                            // init progress
                            this.Vvm.Mvm.InitProgress = 0;

                            Microsoft.Win32.OpenFileDialog openFileDialog1 = new Microsoft.Win32.OpenFileDialog();
                            openFileDialog1.Filter = "Dat files (*.dat)|*.dat|All files (*.*)|*.*";
                            openFileDialog1.CheckFileExists = true;

                            string fileContents;
                            // ShowDialog returns a nullable bool, and anything other than true
                            // returns before any device work.
                            if (openFileDialog1.ShowDialog() != true)
                            {
                                return;
                            }

                            // The file is read and parsed on the UI thread before the worker
                            // starts; a read or parse error is logged here and nothing is sent.
                            Edid newEdid;
                            try
                            {
                                fileContents = System.IO.File.ReadAllText(openFileDialog1.FileName);
                                newEdid = new Edid(fileContents);
                            }
                            catch (Exception)
                            {
                                this.Vvm.DisplayAndLog(LogEntryStatus.Ok, "Unable to copy EDID");
                                return;
                            }

                            // Set only after the file has parsed, so the early returns above never
                            // leave the view model busy.
                            this.Vvm.IsBusy = true;

                            // update init progress
                            this.Vvm.Mvm.InitProgress = 10;

                            BackgroundWorker bw = new BackgroundWorker();
                            bw.WorkerReportsProgress = true;

                            // Init Log
                            this.Vvm.DisplayAndLog(LogEntryStatus.Ok, "Copying EDID...");

                            bw.DoWork += (s, arg) =>
                            {
                                // The write callback percentage is scaled with integer arithmetic:
                                // 0 gives 10, 33 gives 10 + 2970/100 = 39, 50 gives 55, 100 gives
                                // 100.
                                ValvalinDevice.EdidManager.WriteEepromEdid(newEdid, (int percent) => { bw.ReportProgress(10 + percent * 90 / 100); });

                                // set progress to 100 to show that we are done
                                bw.ReportProgress(100);

                                // On Yes, Stored and then Apply are sent in one session with no
                                // pause between them.
                                MessageBoxResult answer = MessageBox.Show("The EDID has been successfully written in the valvalin device. Do you want to use this EDID now?", "SydaLix", MessageBoxButton.YesNo);
                                if (answer == MessageBoxResult.Yes)
                                {
                                    this.Device.Vlcp.VlcpBegin(bw);
                                    try
                                    {
                                        this.EdidModes.SetAsActive(
                                            EEdidMode.Stored,
                                            bw);

                                        this.EdidModes.SetAsActive(
                                            EEdidMode.Apply,
                                            bw);
                                    }
                                    finally
                                    {
                                        this.Device.Vlcp.VlcpEnd(bw);
                                    }
                                }

                                // set to 0 progress so the control disappear
                                bw.ReportProgress(0);
                            };

                            // Init progress
                            bw.ProgressChanged += (s, arg) =>
                            {
                                // if >0 update progress
                                if (arg.ProgressPercentage > 0)
                                {
                                    this.Vvm.Mvm.InitProgress = arg.ProgressPercentage;
                                }
                            };

                            bw.RunWorkerCompleted += (s, arg) =>
                            {
                                this.Mvm.DefaultRunWorkerCompleted(s, arg);

                                // Reset whatever the outcome, before the result is logged.
                                this.Vvm.Mvm.InitProgress = 0; // not init

                                if (arg.Error == null)
                                {
                                    this.Vvm.DisplayAndLog(LogEntryStatus.Ok, "EDID copied");
                                }
                                else
                                {
                                    this.Vvm.DisplayAndLog(LogEntryStatus.Ok, "Unable to copy EDID");
                                }
                                this.Vvm.IsBusy = false;

                                // Reads the modes again so the list reflects what the device now
                                // holds.
                                this.Refresh.Execute(null);
                            };
                            bw.RunWorkerAsync();
                        },
                        (param) =>
                        {
                            // Always executable, even when the link is not USB; the execute body
                            // then returns without doing anything.
                            return (true);
                        });
                }
                return (this._UploadEdidFromFile);
            }
        }
        #endregion

    }
}
