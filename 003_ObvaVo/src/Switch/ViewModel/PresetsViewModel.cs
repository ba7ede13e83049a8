namespace ObvaVo.Switch.ViewModel
{
   using System;
   using System.Collections.ObjectModel;
   using System.ComponentModel;
   using System.IO;
   using System.Linq;
   using System.Windows.Input;
   using Microsoft.Win32;
   
   /// <summary>
   /// Represents viewmodel for Presets
   /// </summary>
   public class PresetsViewModel : BasicViewModel
   {

      /// <summary>
      /// Gets the switch settings
      /// </summary>
      SwitchSettings Settings { get { return Svm.Msvm.Msm.Settings; } }

      /// <summary>
      /// Gets or sets the data read from the instruments memory
      /// </summary>
      SwitchPresets FlashData { get; set; }

      /// <summary>
      /// Gets or sets the data given in a file
      /// </summary>
      SwitchPresets FileData { get; set; }

      /// <summary>
      /// Gets or sets the flash presets
      /// </summary>
      public ObservableCollection<PresetViewModel> FlashPresets { get; set; }

      /// <summary>
      /// Gets or sets the file presets
      /// </summary>
      public ObservableCollection<PresetViewModel> FilePresets { get; set; }

      /// <summary>
      /// Gets or sets the demo presets
      /// </summary>
      public ObservableCollection<SwitchDemoViewModel> DemoPresets { get; set; }

      /// <summary>
      /// Gets the Multi-Switch view model
      /// </summary>
      public MultiSwitchViewModel Msvm { get { return this.Svm.Msvm; } }

      /// <summary>
      /// Gets the switch view model
      /// </summary>
      public SwitchViewModel Svm { get; protected set; }

      protected PresetViewModel _CurrentlySelectedPreset { get; set; }
      /// <summary>
      /// Get the currently selected preset
      /// </summary>
      public PresetViewModel CurrentlySelectedPreset 
      {
         get { return _CurrentlySelectedPreset; }
         set
         {
            // new preset is selected
            if (_CurrentlySelectedPreset != value)
            {
               _CurrentlySelectedPreset = value;
               
               // when a preset is selected it will automatically be
               // refreshed from the instruments memory
               if (_CurrentlySelectedPreset != null && _CurrentlySelectedPreset.RefreshPreset.CanExecute(null))
               {
                  _CurrentlySelectedPreset.RefreshPreset.Execute(null);
               }
               
               NotifyPropertyChanged("CurrentlySelectedPreset");
            }
         }
      }

      /// <summary>
      /// Gets the number of presets managed by this viewmodel
      /// </summary>
      public int Count { get { return FlashData.Presets.Count(); } }

      /// <summary>
      /// Constructor
      /// </summary>
      /// <param name="svm"></param>
      /// <param name="flashData"></param>
      /// <param name="fileData"></param>
      public PresetsViewModel(SwitchViewModel svm, SwitchPresets flashData, SwitchPresets fileData)
      {
         Svm = svm;
         this.FlashData = flashData;
         this.FileData = fileData;

         FilePresets = new ObservableCollection<PresetViewModel>();
         // File presets are wrapped once here, while flash presets stay empty until Sync builds
         // them.
         foreach (var preset in fileData.Presets)
         {
            var psvm = new PresetViewModel(this, EPresetSource.File, preset);
            this.FilePresets.Add(psvm);
         }

         FlashPresets = new ObservableCollection<PresetViewModel>();
         
         DemoPresets = new ObservableCollection<SwitchDemoViewModel>();
         // ID 0 with a 500 ms delay is the entry that stops a running demo, and IDs 1 to 4 take
         // their delays from the switch settings.
         DemoPresets.Add(new SwitchDemoViewModel(this, 0, "Stop Demo", 500));
         DemoPresets.Add(new SwitchDemoViewModel(this, 1, "Demo", this.Msvm.Msm.Settings.RoutingDemo1Delay));
         DemoPresets.Add(new SwitchDemoViewModel(this, 2, "Demo", this.Msvm.Msm.Settings.RoutingDemo2Delay));
         DemoPresets.Add(new SwitchDemoViewModel(this, 3, "Demo", this.Msvm.Msm.Settings.RoutingDemo3Delay));
         DemoPresets.Add(new SwitchDemoViewModel(this, 4, "Demo", this.Msvm.Msm.Settings.RoutingDemo4Delay));
      }

      /// <summary>
      /// Called once all attached FlashPreset UserControls were made visible
      /// if the collection of flash presets has been populated automatically
      /// then perform a database sync
      /// </summary>
      public void Sync()
      {
         // watch out for an event whenever
         // the preset.IsActive changes.
         // When this happens de-check all othert presets
         PropertyChangedEventHandler handler = (s, arg) =>
         {
            if (arg.PropertyName == "IsActive")
            {
               // The handler is attached only to flash preset view models, so this cast holds for
               // every sender it receives.
               var psvm = (PresetViewModel)s;
               if (!psvm.IsActive)
               {
                  return;    // only interested in cases when preset was made active
               }
               foreach (var item in FlashPresets)
               {
                  if (item.Id != psvm.Id)
                  {
                     // Deactivating the others raises IsActive again, but those calls return at
                     // the check above because the value is now false.
                     item.IsActive = false;   // make sure only one preset is active at a time
                  }
               }
            }
         };

         // (re) create presets list
         FlashPresets.Clear();
         foreach (var preset in FlashData.Presets)
         {
            var psvm = new PresetViewModel(this, EPresetSource.Flash, preset);
            psvm.PropertyChanged += handler;
            FlashPresets.Add(psvm);
         }

         // An existing selection is kept even when it points at a view model from before the
         // rebuild.
         if (this.CurrentlySelectedPreset == null && this.FlashPresets.Count() > 0)
         {
            // Assigning through the property also runs RefreshPreset on the first preset.
            CurrentlySelectedPreset = this.FlashPresets[0];
         }

         NotifyPropertyChanged("FlashPresets");
         NotifyPropertyChanged("Count");
      }

      #region Load/Save of Configuration
      
      /// <summary>
      /// Gets the relay command for loading from the switch.
      /// </summary>
      RelayCommand _LoadFromSwitch;
      /// <summary>
      /// Gets the relay command for loading from the switch.
      /// </summary>
      public ICommand LoadFromSwitch
      {
         get
         {
            if (this._LoadFromSwitch == null)
            {
               this._LoadFromSwitch = new RelayCommand(
                  param =>
                  {
                     FlashData.Presets.ForEach(p => p.RefreshFromSwitch(Svm.Product));
                     Sync();
                  },
                  (param) => true);
            }
            return this._LoadFromSwitch;
         }
      }

      #region save/load
      RelayCommand _LoadPresetFile;
      /// <summary>
      /// Gets the relay command for loading all presets from file
      /// </summary>
      public ICommand LoadPresetFile
      {
         get
         {
            if (this._LoadPresetFile == null)
            {
               this._LoadPresetFile = new RelayCommand(
                  param =>
                  {
                     if (Settings.PresetFileName != null)
                     {
                        if (File.Exists(Settings.PresetFileName))
                        {
                           FileData = SwitchPresets.LoadFromFile(Settings.PresetFileName);
                           FilePresets.Clear();
                           foreach (var preset in FileData.Presets)
                           {
                              this.FilePresets.Add(new PresetViewModel(this, EPresetSource.File, preset));
                           }
                        }
                     }
                  },
                  (param) => true);
            }
            return this._LoadPresetFile;
         }
      }

      RelayCommand _SavePresetFile;
      /// <summary>
      /// Gets the relay command for saving all presets to file
      /// </summary>
      public ICommand SavePresetFile
      {
         get
         {
            if (this._SavePresetFile == null)
            {
               this._SavePresetFile = new RelayCommand(
                  param =>
                  {
                     if (this.FileData.PresetsFile != null)
                     {
                        if (File.Exists(this.FileData.PresetsFile))
                        {
                           // this will automatically known where to store the data
                           SwitchPresets.Save(FileData, "");
                        }
                     }
                  },
                  (param) => true);
            }
            return this._SavePresetFile;
         }
      }

      RelayCommand _SaveFlashPresetNames;
      /// <summary>
      /// Gets the relay command for saving the flash preset names
      /// </summary>
      public ICommand SaveFlashPresetNames
      {
         get
         {
            if (this._SaveFlashPresetNames == null)
            {
               this._SaveFlashPresetNames = new RelayCommand(
                  param =>
                  {
                     Svm.Msvm.SwitchSettingsOptions.SaveAliasFile.Execute(null);
                  },
                  (param) => true);
            }
            return this._SaveFlashPresetNames;
         }
      }
      #endregion

      #region import from file to all flash presets

      /// <summary>
      /// Gets whether any action is currently juggling
      /// </summary>
      bool _IsBusy { get; set; }

      /// <summary>
      /// Gets whether any action is currently juggling
      /// </summary>
      public bool IsBusy { get { return this._IsBusy; } set { this._IsBusy = value; NotifyPropertyChanged("IsBusy"); } }

      /// <summary>
      /// Gets or sets the status percent: PRESET-IMPORT
      /// </summary>
      int _ImportStatusPercent { get; set; }
      /// <summary>
      /// Gets or sets the status percent: PRESET-IMPORT
      /// </summary>
      public int ImportStatusPercent
      {
         get { return _ImportStatusPercent; }
         set
         {
            _ImportStatusPercent = value;
            NotifyPropertyChanged("ImportStatusPercent");
         }
      }

      RelayCommand _ImportFlashPresetsFromFile;
      /// <summary>
      /// Gets the relay command for importing all presets from file into flash
      /// WITH ENABLED PROGRESSBAR
      /// 
      /// NOTE: This relay command internally add two delegates:
      /// -   one on the progress changed event
      /// -   one on the complete event
      /// 
      /// NOTE: Check that CancellationPending flag is checked in main worker delegate
      /// </summary>
      public ICommand ImportFlashPresetsFromFile
      {
         get
         {
            if (this._ImportFlashPresetsFromFile == null)
            {
               this._ImportFlashPresetsFromFile = new RelayCommand(
                  param =>
                  {
                     // Progress percentages are added onto ImportStatusPercent, so a report of 0
                     // leaves the bar where it is.
                     _ImportFlashPresetsFromFile.Worker.ReportProgress(0);
                     var dlg = new OpenFileDialog();
                     dlg.Filter = "Xml files (*.xml)|*.xml|All files (*.*)|*.*";
                     dlg.CheckFileExists = true;
                     // This runs on the worker, so the dialog is shown on the UI thread.
                     bool? result = System.Windows.Application.Current.Dispatcher.Invoke(() => dlg.ShowDialog());
                     if ((result == false) || (result == null))
                     {
                        (param as DoWorkEventArgs).Cancel = true;
                        return;
                     }

                     // initialise IU
                     this.IsBusy = true;
                     Svm.SetMessage("Importing...", UI.EIconType.IconRefresh);

                     // import data from file
                     FileData = SwitchPresets.LoadFromFile(dlg.FileName);
                     
                     // With zero presets this returns before the division below, and the
                     // completion handler still reports success.
                     if (FileData.Presets.Count() == 0)
                     {
                        Svm.SetMessage("No presets found in file", UI.EIconType.IconOk);
                        return;
                     }

                     // Integer division is used, so 3 presets give an increment of 33, and 101 or
                     // more presets give 0.
                     var increment = 100 / FileData.Presets.Count();
                     _ImportFlashPresetsFromFile.Worker.ReportProgress(increment);

                     // send data to flash
                     FileData.Presets.ForEach(
                        p =>
                        {
                           // dont own name 0
                           if (p.Id == 0) return;
                           if (_ImportFlashPresetsFromFile.Worker.CancellationPending) return;
                           _ImportFlashPresetsFromFile.Worker.ReportProgress(increment);
                           p.ApplyToSwitch(Svm.Product);

                           // update local presets & viewmodel
                           FlashData.Presets[p.Id].Save();
                           FlashPresets[p.Id].Name = p.Name;
                           FlashPresets[p.Id].Picture = p.Picture;

                           Svm.SetMessage(string.Format("Preset {0} imported.", p.Id), UI.EIconType.IconRefresh);
                        });

                     if (_ImportFlashPresetsFromFile.Worker.CancellationPending)
                     {
                        (param as DoWorkEventArgs).Cancel = true;
                        return;
                     }
                     _ImportFlashPresetsFromFile.Worker.ReportProgress(increment);
                     // The running total is added on top of the earlier increments, so 3 presets
                     // sum to 33*5+100 = 265, not 100.
                     _ImportFlashPresetsFromFile.Worker.ReportProgress(100);
                  },
                  (param) => true,
                  param =>    // progressbar handling
                  {
                     ImportStatusPercent += param.ProgressPercentage;
                  },
                  terminate =>
                  {
                     if (terminate.Cancelled)
                        Svm.SetMessage("Preset import cancelled.", UI.EIconType.IconWarning);
                     else if (terminate.Error != null)
                        Svm.SetMessage(string.Format("An error occured during import: {0}", terminate.Error.Message), UI.EIconType.IconError);
                     else
                        Svm.SetMessage("Presets have been successfully imported.", UI.EIconType.IconOk);

                     // Resetting here zeroes the bar for the next run, because the handler above
                     // only adds to it.
                     ImportStatusPercent = 0;
                     IsBusy = false;
                  });
            }
            return this._ImportFlashPresetsFromFile;
         }
      }
      #endregion

      #region Export of Configuration from flash presets to a file

      /// <summary>
      /// Gets or sets the status percent: PRESET-EXPORT
      /// </summary>
      int _ExportStatusPercent { get; set; }
      /// <summary>
      /// Gets or sets the status percent: PRESET-EXPORT
      /// </summary>
      public int ExportStatusPercent
      {
         get { return _ExportStatusPercent; }
         set
         {
            _ExportStatusPercent = value;
            NotifyPropertyChanged("ExportStatusPercent");
         }
      }

      RelayCommand _ExportFlashPresetsToFile;
      /// <summary>
      /// Gets the relay command for exporting all flash presets to a new file
      /// WITH ENABLED PROGRESSBAR
      /// 
      /// NOTE: This relay command internally add two delegates:
      /// -   one on the progress changed event
      /// -   one on the complete event
      /// 
      /// NOTE: Check that CancellationPending flag is checked in main worker delegate
      /// </summary>
      public ICommand ExportFlashPresetsToFile
      {
         get
         {
            if (this._ExportFlashPresetsToFile == null)
            {
               this._ExportFlashPresetsToFile = new RelayCommand(
                  param =>
                  {
                     (_ExportFlashPresetsToFile as RelayCommand).Worker.ReportProgress(0);
                     var dlg = new SaveFileDialog();
                     dlg.Filter = "Xml files (*.xml)|*.xml|All files (*.*)|*.*";
                     dlg.OverwritePrompt = true;
                     bool? result = System.Windows.Application.Current.Dispatcher.Invoke(() => dlg.ShowDialog());
                     if ((result == false) || (result == null))
                     {
                        (param as DoWorkEventArgs).Cancel = true;
                        return;
                     }

                     // initialise IU
                     this.IsBusy = true;
                     Svm.SetMessage("Exporting...", UI.EIconType.IconRefresh);

                     // save all presets
                     if (this.FlashData.Presets.Count() == 0)
                        return;

                     // For 4 presets the increment is 25, and with more than 100 presets it
                     // becomes 0.
                     var increment = 100 / FlashData.Presets.Count();
                     (_ExportFlashPresetsToFile as RelayCommand).Worker.ReportProgress(increment);
                     FlashData.Presets.ForEach(
                        p =>
                        {
                           if ((_ExportFlashPresetsToFile as RelayCommand).Worker.CancellationPending)
                              return;
                           (_ExportFlashPresetsToFile as RelayCommand).Worker.ReportProgress(increment);
                           // Each preset is read back from the device before saving, so the file
                           // shows the current device state rather than cached data.
                           p.RefreshFromSwitch(Svm.Product);
                        });

                     (_ExportFlashPresetsToFile as RelayCommand).Worker.ReportProgress(increment);
                     // A cancellation that skipped refreshes writes no file.
                     if ((_ExportFlashPresetsToFile as RelayCommand).Worker.CancellationPending)
                     {
                        (param as DoWorkEventArgs).Cancel = true;
                        return;
                     }
                     SwitchPresets.Save(this.FlashData, dlg.FileName);

                     (_ExportFlashPresetsToFile as RelayCommand).Worker.ReportProgress(100);
                  },
                  (param) => true,
                  param =>    // progressbar handling
                  {
                     ExportStatusPercent += param.ProgressPercentage;
                  },
                  terminate =>
                  {
                     if (terminate.Cancelled)
                        Svm.SetMessage("Preset export cancelled.", UI.EIconType.IconWarning);
                     else if (terminate.Error != null)
                        Svm.SetMessage(string.Format("An error occured during export: {0}", terminate.Error.Message), UI.EIconType.IconError);
                     else
                        Svm.SetMessage("Presets have been successfully exported.", UI.EIconType.IconOk);

                     ExportStatusPercent = 0;
                     IsBusy = false;
                  });
            }
            return this._ExportFlashPresetsToFile;
         }
      }
      #endregion

      RelayCommand _UpdateSelectedPreset;
      /// <summary>
      /// Gets the relay command for updating the selected preset
      /// </summary>
      public ICommand UpdateSelectedPreset
      {
         get
         {
            if (this._UpdateSelectedPreset == null)
            {
               this._UpdateSelectedPreset = new RelayCommand(
                  param =>
                  {
                     // CanExecute guarantees that CurrentlySelectedPreset is not null when this
                     // runs.
                     if (this.CurrentlySelectedPreset.RefreshPreset.CanExecute(null))
                     {
                        this.CurrentlySelectedPreset.RefreshPreset.Execute(null);
                        NotifyPropertyChanged("CurrentlySelectedPreset");
                     }
                     
                  },
                  (param) => CurrentlySelectedPreset != null);
            }
            return this._UpdateSelectedPreset;
         }
      }

   #endregion
   }
}
