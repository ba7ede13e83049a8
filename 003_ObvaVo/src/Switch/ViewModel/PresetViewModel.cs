using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Threading;
using System.Windows.Threading;
using System.ComponentModel;

using ObvaVo.UI;
using ObvaVo;
using Microsoft.Win32;

namespace ObvaVo.Switch.ViewModel
{
    /// <summary>
    /// The class that holds the display information for a preset switch router configuration
    /// </summary>
    public class PresetViewModel : BasicViewModel
    {
        /// <summary>
        /// Store the underlying preset
        /// </summary>
        private SwitchPreset Data
        {
            get;
            set;
        }

        /// <summary>
        /// Define either the local view of the preset, or the on-board one
        /// </summary>
        public EPresetSource DataSource
        {
            get;
            set;
        }

        /// <summary>
        /// The link with the pseudo viewmodel container
        /// </summary>
        public PresetsViewModel Psvm
        {
            get;
            protected set;
        }

        /// <summary>
        /// To ease access
        /// </summary>
        public SwitchViewModel Svm
        {
            get
            {
                return Psvm.Svm;
            }
        }

        /// <summary>
        /// To ease access
        /// </summary>
        public MultiSwitchViewModel Msvm
        {
            get
            {
                return Psvm.Msvm;
            }
        }

        /// <summary>
        /// Stores the PresetID
        /// Used to load specific active configurations among the switch's one
        /// </summary>
        public int Id
        {
            get { return Data.Id; }
            set
            {
                Data.Id = value;
                NotifyPropertyChanged("Id");
            }
        }

        /// <summary>
        /// Says if this particular preset is the default one
        /// </summary>
        public bool IsDefaultPreset
        {
            get
            {
                // Id 0 marks the default preset; LoadPreset also treats a loaded preset whose
                // selected preset has Id 0 as needing the selection refreshed.
                return Id == 0;
            }
        }

        /// <summary>
        /// Defines the name of the configuration
        /// </summary>
        public string Name
        {
            get
            {
                return Data.Name;
            }
            set
            {
                Data.Name = value;
                // A switch preset is persisted through the alias configuration, keyed by Id, so
                // PresetInfos must already hold an entry for this Id; a local preset is written
                // back to the preset file instead.
                if (DataSource == EPresetSource.Flash)
                {
                    Svm.SwitchAlias.PresetInfos[Id].Name = value;
                    //Save the preset in the general configuration
                    Msvm.SaveAliasesCommand.Execute(null);
                }
                else
                {
                    Psvm.SavePresetFile.Execute(null);
                }

                //Head to the screen output
                Svm.SetMessage(String.Format("Preset #{0} name changed to {1}",Id,Name),EIconType.IconOk);
                NotifyPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Gives the associated picture file that helps identify the preset
        /// This picture is stored in the general configuration
        /// </summary>
        public string Picture
        {
            get
            {
                if (Data.Picture != null)
                    return Data.Picture;
                else
                    return DefaultPicture;

            }
            set
            {
                // The default picture is stored as null so that only custom pictures are saved;
                // the getter maps null back to DefaultPicture.
                if (value == DefaultPicture)
                    Data.Picture = null;
                else
                    Data.Picture = value;

                if (DataSource == EPresetSource.Flash)
                {
                    // Stores Data.Picture rather than value, so choosing the default picture
                    // clears the saved entry instead of recording the default path.
                    Psvm.Svm.SwitchAlias.PresetInfos[Id].Picture = Data.Picture;
                    //Save the preset in the general configuration
                    Msvm.SaveAliasesCommand.Execute(null);
                }
                else
                {
                    Psvm.SavePresetFile.Execute(null);
                }
                
                // HasPicture depends on Picture, so both are raised after the store is updated.
                NotifyPropertyChanged("HasPicture");
                NotifyPropertyChanged("Picture");
                Svm.SetMessage(String.Format("Preset #{0} picture changed to {1}", Id, Name),EIconType.IconOk);
            }
        }

        /// <summary>
        /// True only for a non-empty path that does not point at the default image; since the
        /// getter never returns null, the null test only guards the contract.
        /// </summary>
        public bool HasPicture
        {
            get
            {
                // Any path containing "DefaultPreset" counts as no picture, including a user file
                // whose name happens to contain that text.
                return Picture != null && (from x in Picture select x).Count() > 0 && !Picture.Contains("DefaultPreset");
            }
        }

        /// <summary>
        /// Define if the current configuration is the one active in the switch
        /// This dynamic information is not saved on the switch, we only give the preset id
        /// and look for it in the stored ones
        /// </summary>
        public bool IsActive
        {
            get
            {
                return Data.IsActive;
            }
            set
            {
                Data.IsActive = value;
                NotifyPropertyChanged("IsActive");
            }
        }

        /// <summary>
        /// Holds the selected source port configuration in the V/M world
        /// </summary>
        private PortPresetInfoViewModel _CurrentlySelectedSourcePort
        {
            get;
            set;
        }

        /// <summary>
        /// Hold the currently selected source port configuration
        /// </summary>
        public PortPresetInfoViewModel CurrentlySelectedSourcePort
        {
            get
            {
                return _CurrentlySelectedSourcePort;
            }
            set
            {
                // The new port is flagged first, then every other flagged port is cleared, so at
                // most one port stays selected as source; passing null clears them all.
                _CurrentlySelectedSourcePort = value;
                if (_CurrentlySelectedSourcePort != null)
                {
                    _CurrentlySelectedSourcePort.IsSelectedAsSource = true;
                }

                foreach (PortPresetRowViewModel Ioc in IoCards)
                {
                    foreach (PortPresetInfoViewModel ppiL in Ioc.Ports)
                    {
                        if (ppiL != _CurrentlySelectedSourcePort && ppiL.IsSelectedAsSource)
                        {
                            ppiL.IsSelectedAsSource = false;
                        }
                    }
                }

                // When the selected port is not active as source, the destination highlights are
                // left as they were rather than reset.
                if (UpdateSelectedSourceDestinations.CanExecute(null))
                {
                    UpdateSelectedSourceDestinations.Execute(null);
                }

                NotifyPropertyChanged("CurrentlySelectedSourcePort");

                if (CurrentlySelectedSourcePort != null)
                {
                    Svm.SetMessage(String.Format("Source {0} from preset {1} has been selected" + Environment.NewLine, CurrentlySelectedSourcePort.Port.Id, Id), EIconType.IconOk);
                }
            }
        }


        /// <summary>
        /// Since we cannot have bindings in constants, we need a data context property...
        /// </summary>
        public string DefaultPicture
        {
            get
            {
                return Constants.ApplicationPath + @"\Resources\Images\DefaultPreset.png";
            }
        }

        /// <summary>
        /// Stores the different views of the IO cards
        /// </summary>
        public ObservableCollection<PortPresetRowViewModel> IoCards
        {
            get;
            set;
        }

        /// <summary>
        /// IoCards stays null until the first successful refresh builds the grids, so bindings and
        /// UpdateSelectedSourceDestinations must not run before RefreshPreset completes.
        /// </summary>
        public PresetViewModel(PresetsViewModel psvm, EPresetSource dataSource, SwitchPreset sp)
        {
            Psvm = psvm;
            Data = sp;
            DataSource = dataSource;
        }

        /// <summary>
        /// We need these emtpy views in order to have a table with empty cells according to the number of ports...
        /// </summary>
        private void BuildEmptyGrids()
        {
            IoCards = new ObservableCollection<PortPresetRowViewModel>();

            // One row per IO card in the switch, in the same order, so that a 1-based port number
            // maps to row (port-1)/8 and column (port-1)%8.
            foreach (IoCardViewModel ioc in Svm.IoCards)
            {
                PortPresetRowViewModel ppr = new PortPresetRowViewModel(this, ioc, Data);
                IoCards.Add(ppr);
            }
            NotifyPropertyChanged("IoCards");
        }

        #region commands

        /// <summary>
        /// Allow to change the Picture that describes the preset
        /// </summary>
        private ICommand _ChangePresetPicture;
        public ICommand ChangePresetPicture
        {
            get
            {
                return _ChangePresetPicture
                    ?? (_ChangePresetPicture = new RelayCommand(
                    param =>
                    {
                        OpenFileDialog ofd = new OpenFileDialog();
                        ofd.Filter = "Files (*.*)|*.*";
                        ofd.CheckFileExists = true;

                        if (ofd.ShowDialog() == true)
                        {
                            string newFile = ofd.FileName;
                            // ResizeFile may return a different path; comparing it with the chosen
                            // file tells whether a resized copy was made.
                            Picture = ImageHelper.ResizeFile(newFile);

                            if (Picture == newFile)
                                Svm.SetMessage("Picture changed", EIconType.IconOk);
                            else
                                Svm.SetMessage("Picture changed. Note: For performance reasons, a resized version of the picture has been created at the same location", EIconType.IconOk);
                        }
                        else
                        {
                            Svm.SetMessage("Picture change cancelled", EIconType.IconWarning);
                        }
                    },
                    param => true
                ));
            }
        }

        /// <summary>
        /// Allows to update the user interface according to the current selection
        /// </summary>
        private ICommand _UpdateSelectedSourceDestinations;
        public ICommand UpdateSelectedSourceDestinations
        {
            get
            {
                return _UpdateSelectedSourceDestinations
                    ?? (_UpdateSelectedSourceDestinations = new RelayCommand(
                    param =>
                    {
                        //Reset all ports
                        foreach (PortPresetRowViewModel row in IoCards)
                        {
                            foreach (PortPresetInfoViewModel portInfo in row.Ports)
                            {
                                portInfo.IsConnectedToSelectedSource = false;
                            }
                        }

                        //update connections
                        if (CurrentlySelectedSourcePort == null)
                            return;

                        int idToLeaveIntact = CurrentlySelectedSourcePort.Port.Id;

                        Data.Connections.ForEach(conSource =>
                        {
                            if (conSource.Port == idToLeaveIntact)
                            {
                                conSource.Destinations.ForEach(conDest =>
                                {
                                    // Port numbers are 1-based with eight ports per card: port 11
                                    // maps to row 1, column 2. A destination beyond the built grid
                                    // is skipped, as in RefreshPreset.
                                    if ((conDest.Port - 1) / 8 < IoCards.Count())
                                        IoCards[(conDest.Port - 1) / 8].Ports[(conDest.Port - 1) % 8].IsConnectedToSelectedSource = true;
                                });
                            }
                        });
                    },
                    param =>
                    {
                        //Can execute only if the source port is active. Do not change the state if we select a destination port that is CurrentlySelected... Why? Because we'll have nothing to restore as a command is sent as soon as the select button is checked
                        if (CurrentlySelectedSourcePort == null)
                            return true;

                        if (CurrentlySelectedSourcePort.IsActiveAsSource == false)
                            return false;

                        if (CurrentlySelectedSourcePort.IsSelectedAsSource == false)
                            return false;

                        return true;
                    }
                ));
            }
        }

        /// <summary>
        /// Refreshes all connections available within this preset.
        /// For this version, the preset is refreshed if it belongs to the switch data set
        /// </summary>
        private ICommand _RefreshPreset;
        public ICommand RefreshPreset
        {
            get
            {
                return _RefreshPreset
                    ?? (_RefreshPreset = new RelayCommand(
                    param =>
                    {
                        // While another operation holds IsBusy, the refresh is retried every 100 ms
                        // by a timer on the UI dispatcher, leaving the calling thread free.
                        if (Psvm.IsBusy) //we need to wait for a potential "SaveAll" that must be swiftly executed before a refresh of the preset...
                        {
                            Msvm.Logger.SetMessage("Waiting for command to finish...", EIconType.IconRefresh, "");
                            DispatcherTimer retry = new DispatcherTimer(DispatcherPriority.Normal, System.Windows.Application.Current.Dispatcher) { Interval = TimeSpan.FromMilliseconds(100) };
                            retry.Tick += (ts, targ) => { retry.Stop(); RefreshPreset.Execute(param); };
                            retry.Start();
                            return;
                        }

                        BackgroundWorker worker = new BackgroundWorker();
                        worker.WorkerReportsProgress = true;

                        // Set before the worker starts and cleared in the completion handler's
                        // finally, so a failed refresh still releases the busy flag.
                        Psvm.IsBusy = true;

                        worker.DoWork += new DoWorkEventHandler((s, arg) =>
                        {
                            // A local preset is not reread; the completion handler only rebuilds
                            // the view from the data already held.
                            if (DataSource == EPresetSource.Flash)
                            {
                                worker.ReportProgress(0, "Refreshing preset...");
                                Data.RefreshFromSwitch(Svm.Product);
                            }

                            return;
                        });

                        worker.ProgressChanged += new ProgressChangedEventHandler((s, arg) =>
                        {
                            if (arg.UserState is String)
                            {
                                Msvm.Logger.SetMessage(arg.UserState as String, EIconType.IconRefresh, "");
                            }
                        });

                        worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler((s, arg) =>
                        {
                            try
                            {
                                if (arg.Error != null)
                                {
                                    Msvm.Logger.SetMessage("Unable to refresh presets: " + arg.Error.Message, EIconType.IconError, "");
                                }
                                else
                                {

                                    // The grids are built lazily, on the UI thread, after the
                                    // first refresh.
                                    if (IoCards == null || IoCards.Count() == 0)
                                    {
                                        BuildEmptyGrids();
                                    }

                                    //Cleanout everything from the previous view
                                    CurrentlySelectedSourcePort = null;

                                    foreach (PortPresetRowViewModel row in IoCards)
                                    {
                                        foreach (PortPresetInfoViewModel portInfo in row.Ports)
                                        {
                                            portInfo.IsSelectedAsSource = false;
                                            portInfo.IsActiveAsSource = false;
                                            portInfo.IsActiveAsDestination = false;
                                        }
                                    }

                                    //now let's update both views
                                    foreach (PresetConnection source in Data.Connections)
                                    {
                                        // Sources and destinations outside the built rows
                                        // are skipped.
                                        int piL = (int)(source.Port - 1) / 8; //port index list (row)

                                        if (piL < IoCards.Count())
                                        {
                                            PortPresetInfoViewModel pviv = IoCards[piL].Ports[(source.Port - 1) % 8];
                                            pviv.IsActiveAsSource = true;

                                            foreach (PresetDestination dest in source.Destinations)
                                            {
                                                if ((dest.Port - 1) / 8 < IoCards.Count())
                                                {
                                                    PortPresetInfoViewModel pvidest = IoCards[(dest.Port - 1) / 8].Ports[(dest.Port - 1) % 8];
                                                    pvidest.IsActiveAsDestination = true;
                                                }
                                            }
                                        }
                                    }
                                    NotifyPropertyChanged("IoCards");
                                    Msvm.Logger.SetMessage("Done.", EIconType.IconOk, "");
                                }
                            }
                            finally
                            {
                                Psvm.IsBusy = false;
                            }
                        });

                        worker.RunWorkerAsync();
                    },
                    param => true
                ));
            }
        }

        /// <summary>
        /// To Save and refresh the preset if related to the switch
        /// </summary>
        private ICommand _SavePreset;
        public ICommand SavePreset
        {
            get
            {
                return _SavePreset
                    ?? (_SavePreset = new RelayCommand(
                    param =>
                    {
                        // Data.Save runs synchronously on the calling thread; IsBusy is cleared
                        // before RefreshPreset so that its wait loop does not block.
                        Psvm.IsBusy = true;
                        Data.Save();
                        Psvm.IsBusy = false;

                        if (RefreshPreset.CanExecute(null))
                        {
                            RefreshPreset.Execute(null);
                            // Id is shown as the preset name in the message.
                            Svm.SetMessage(String.Format("Current switch routing has been saved to preset '{0}'", Id), EIconType.IconOk);
                        }
                    },
                    param => true
                ));
            }
        }

        /// <summary>
        /// Loads a switch preset
        /// </summary>
        private ICommand _LoadPreset;
        public ICommand LoadPreset
        {
            get
            {
                return _LoadPreset
                    ?? (_LoadPreset = new RelayCommand(
                    param =>
                    {
                        Psvm.IsBusy = true;

                        Data.Load();
                        // Marked active directly on the data, so the IsActive setter's
                        // notification is raised by hand below.
                        Data.IsActive = true;

                        Psvm.IsBusy = false;
                        Svm.RefreshConnections.Execute(null);

                        Svm.SetMessage(String.Format("Preset {0} has been loaded.",Id) +Environment.NewLine, EIconType.IconOk); 

                        // When the default preset (Id 0) is the one selected, its view is
                        // refreshed to show the routing just loaded.
                        if (Psvm.CurrentlySelectedPreset != null && Psvm.CurrentlySelectedPreset.Id == 0)
                        {
                            Psvm.UpdateSelectedPreset.Execute(null);
                        }

                        NotifyPropertyChanged("IsActive");
                        
                    },
                    param => true
                ));
            }
        }
        #endregion
    }

}
