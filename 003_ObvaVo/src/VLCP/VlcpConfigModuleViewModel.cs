/*
 * Wraps each VLCP configuration setting of a device in an editable view model and groups ten of
 * them (S1 to S10) into one module with preview, test, default and load commands. Each setting
 * keeps a string edit buffer, Value, apart from the value the underlying setting holds, and only
 * the save command copies the buffer into the setting. Device exchanges run in
 * Task.Factory.StartNew workers that set the script variables $CmdS1, $CmdS2, $CmdS4 and $CmdS5,
 * call VlcpCall("EnterCommandMode") and finish with VlcpEnd. Their continuations run on the
 * synchronization context captured when the command runs, where they update bindings, busy state
 * and the config file.
 */
using System;
using System.Collections.Generic;
using ObvaVo.Scripts;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Windows;
using FreescaleHelper;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Controls;

namespace ObvaVo.VLCP
{
    /// <summary>
    /// Binds one VlcpSetting of one device: Value is the text the user edits, while EffectiveValue
    /// and DefaultValue read the setting itself, so the two can differ until SaveSpecificVlcpConfig
    /// applies the edit.
    /// </summary>
    public class VlcpConfigSettingViewModel : BasicViewModel
    {
        /// <summary>
        /// Created on first read of SaveSpecificVlcpConfig and reused afterwards, so every read
        /// returns the same command instance.
        /// </summary>
        RelayCommand _SaveSpecificVlcpConfig;

        /// <summary>
        /// The setting id such as "S2" is the key passed to SaveVlcpConfig and
        /// SaveValueToConfigFile.
        /// </summary>
        public string CmdId { get { return Setting.Id; } }
        private string _Description { get; set; }
        public string Description
        {
            get { return _Description; }
            set { _Description = value; NotifyPropertyChanged("Description"); }
        }
        private string _Unit { get; set; }
        public string Unit
        {
            get { return _Unit; }
            set { _Unit = value; NotifyPropertyChanged("Unit"); }
        }
        private string _Value { get; set; }
        public string Value
        {
            get { return _Value; }
            // IsValueValid is derived from Value, so its change is raised together with Value's.
            set
            {
                _Value = value;
                NotifyPropertyChanged("Value");
                NotifyPropertyChanged("IsValueValid");
            }
        }
        /// <summary>
        /// Runs Value through the setting's converter and counts it as valid unless the result
        /// prints as "???", the same marker the save command tests for on S1, S2, S4 and S5.
        /// </summary>
        public bool IsValueValid { get { return Setting.FromStringConverter(Value).ToString() != "???"; } }
        /// <summary>
        /// Reads the setting, not the edit buffer, so it shows the last applied value until a save
        /// calls FromString.
        /// </summary>
        public string EffectiveValue { get { return Setting.ToString(); } }
        public string DefaultValue { get { return Setting.DefaultToString(); } }
        public VlcpViewModel Vvm { get; set; }
        private VlcpDevice Device { get; set; }
        private VlcpSetting Setting { get; set; }

        public VlcpConfigSettingViewModel(VlcpViewModel vvm, VlcpDevice device, VlcpSetting setting, String description, String unit)
        {
            Vvm = vvm;
            Device = device;
            Setting = setting;
            Description = description;
            Unit = unit;
            // The edit buffer starts as the setting's current text, so a fresh view model shows no
            // pending change.
            Value = Setting.ToString();
        }

        /// <summary>
        /// Raises Value without changing it; UpdateValues uses this to make bindings and the
        /// module's preview handlers read again.
        /// </summary>
        public void RefreshValue() { NotifyPropertyChanged("Value"); }

        public ICommand SaveSpecificVlcpConfig
        {
            get
            {
                if (_SaveSpecificVlcpConfig == null)
                {
                    _SaveSpecificVlcpConfig = new RelayCommand(
                    (param) =>
                    {
                        // Checks the setting's own Supported and IsValid flags, not IsValueValid
                        // of the edit buffer.
                        if (!Setting.Supported || !Setting.IsValid) return;

                        //verify S2 vs S3
                        if (Setting.Id == "S2")
                        {
                            // Reads the applied S3 and S7 values from the device config, not the
                            // module's edit buffers; S3 is divided by 10 and S7 multiplied by 5,
                            // both as seconds. For example S3 = 100 gives 10.0 and S7 = 2 gives
                            // 10, and since 10.0 >= 10 the save of S2 is refused.
                            double setAddressTimeout = (byte) Device.Config.Settings["S3"].Value/10d; //seconds
                            int commandTimeout = ((byte)Device.Config.Settings["S7"].Value*5); //seconds
                            if (setAddressTimeout >= commandTimeout)
                            {
                                Vvm.Mvm.Logger.Log=new LogEntry("VLCP", LogEntryStatus.Warning,
                                    "*** Warning ***: The time to enter an address 'S3' ({0} seconds) is bigger than the time to enter a command 'S7' ({1} seconds)."+
                                    "This prevent the setting 'S2' to be changed."+
                                    "Please change setting 'S3' or 'S7' accordingly before changing this setting.",setAddressTimeout,commandTimeout);
                                return;
                            }
                        }

                        // Captured on the UI side before the worker starts, so either failure path
                        // can put the setting back to what it held.
                        string oldValue = EffectiveValue;

                        // The command returns at once; the device exchange and the restore happen
                        // on a worker thread.
                        Task.Factory.StartNew(() =>
                            {
                                try
                                {
                                    Vvm.Comm.Flush();
                                    Device.Vlcp.LogCache.Clear();
                                    Device.Vlcp.ProgressCB("Communicating with device(s)...", LogEntryStatus.Ok);
                                    Device.Vlcp.FlushLog();
                                    // When the saved setting is one of the framing settings,
                                    // EffectiveValue still holds its old value here because
                                    // FromString runs only later, so the device is reached with
                                    // the framing it currently uses.
                                    if (Setting.Id == "S1") Script.SetVariable("VLCP", "$CmdS1", EffectiveValue);
                                    else
                                    {
                                        // The other framing values come from the local device's
                                        // config; a setting printing "???" is reset to its default
                                        // first, so the script never receives the marker.
                                        String cmd = Device.Vlcp.LocalDevice.Config.Settings["S1"].ToString();
                                        if (cmd == "???") Device.Vlcp.LocalDevice.Config.Settings["S1"].SetDefault();
                                        Script.SetVariable("VLCP", "$CmdS1", Device.Vlcp.LocalDevice.Config.Settings["S1"].ToString());
                                    }
                                    if (Setting.Id == "S2") Script.SetVariable("VLCP", "$CmdS2", EffectiveValue);
                                    else
                                    {
                                        String cmd = Device.Vlcp.LocalDevice.Config.Settings["S2"].ToString();
                                        if (cmd == "???") Device.Vlcp.LocalDevice.Config.Settings["S2"].SetDefault();
                                        Script.SetVariable("VLCP", "$CmdS2", Device.Vlcp.LocalDevice.Config.Settings["S2"].ToString());
                                    }
                                    if (Setting.Id == "S4") Script.SetVariable("VLCP", "$CmdS4", EffectiveValue);
                                    else
                                    {
                                        String cmd = Device.Vlcp.LocalDevice.Config.Settings["S4"].ToString();
                                        if (cmd == "???") Device.Vlcp.LocalDevice.Config.Settings["S4"].SetDefault();
                                        Script.SetVariable("VLCP", "$CmdS4", Device.Vlcp.LocalDevice.Config.Settings["S4"].ToString());
                                    }
                                    if (Setting.Id == "S5") Script.SetVariable("VLCP", "$CmdS5", EffectiveValue);
                                    else
                                    {
                                        String cmd = Device.Vlcp.LocalDevice.Config.Settings["S5"].ToString();
                                        if (cmd == "???") Device.Vlcp.LocalDevice.Config.Settings["S5"].SetDefault();
                                        Script.SetVariable("VLCP", "$CmdS5", Device.Vlcp.LocalDevice.Config.Settings["S5"].ToString());
                                    }
                                    // Order matters: command mode is entered and the broadcast
                                    // address set with the old framing, and only then is the new
                                    // value applied and sent.
                                    Device.Vlcp.VlcpCall("EnterCommandMode");
                                    Device.Vlcp.SetBroadCastAddress();
                                    Setting.FromString(Value);
                                    // A false result puts the old text back into the setting, so
                                    // the in-memory value keeps matching the device.
                                    if (!Device.SaveVlcpConfig(CmdId))
                                    {
                                        //restore
                                        Setting.FromString(oldValue);
                                    }
                                    // Closes the VLCP session on the success path; the catch block
                                    // closes it too.
                                    Device.Vlcp.VlcpEnd();
                                }
                                catch (Exception ex)
                                {
                                    //restore
                                    Setting.FromString(oldValue);
                                    // Shown from the worker thread; the setting has already been
                                    // restored at this point.
                                    MessageBox.Show(ex.Message, "MagUI");
                                    Device.Vlcp.VlcpEnd();
                                }
                            }).ContinueWith((t) =>
                                {
                                    // The task body catches its own exceptions, so this
                                    // continuation runs after success and after a restore alike
                                    // and writes whichever value the setting holds then.
                                    Device.Config.SaveValueToConfigFile(CmdId);
                                }, TaskScheduler.FromCurrentSynchronizationContext());
                    },
                    (param) => { return true; });
                }
                return _SaveSpecificVlcpConfig;
            }
        }
    }

    /// <summary>
    /// Lists the device's ten VLCP settings, builds the framing previews from their edit buffers
    /// and runs the test, default and load commands against the device.
    /// </summary>
    public class VlcpConfigModuleViewModel : VlcpModuleViewModel
    {
        public override string ModuleName { get { return "VLCP Configuration"; } }
        /// <summary>
        /// Ordered list for the view; ConfigSettingsMap holds the same objects keyed by id.
        /// </summary>
        public AsyncObservableCollection<VlcpConfigSettingViewModel> ConfigSettings { get; set; }
        private Dictionary<string, VlcpConfigSettingViewModel> ConfigSettingsMap { get; set; }

        public string Pre_SetAddressPreview
        {
            // Shows the address framing from the unsaved edit buffers: with S1 "500" and S2 "##"
            // it reads "<500ms>##", and the post preview below reads "##<500ms>".
            get{return "<" + ConfigSettingsMap["S1"].Value + "ms>" + ConfigSettingsMap["S2"].Value;}
        }
        private string _AddressToTest { get; set; }
        public string AddressToTest
        {
            get { return _AddressToTest; }
            set { _AddressToTest = value; NotifyPropertyChanged("AddressToTest"); }
        }
        public string Post_SetAddressPreview
        {
            get { return ConfigSettingsMap["S2"].Value + "<" + ConfigSettingsMap["S1"].Value + "ms>"; }
        }

        public string Pre_CommandPreview
        {
            get { return "<" + ConfigSettingsMap["S4"].Value + "ms>" + ConfigSettingsMap["S5"].Value; }
        }
        private string _CommandToTest { get; set; }
        public string CommandToTest
        {
            get { return _CommandToTest; }
            set { _CommandToTest = value; NotifyPropertyChanged("CommandToTest"); }
        }
        /// <summary>
        /// Fixed text that no setting affects.
        /// </summary>
        public string Post_CommandPreview { get { return "<cr>O<cr>"; } }
        private string _TestResult { get; set; }
        public string TestResult { get { return _TestResult; } 
            set { _TestResult = value; NotifyPropertyChanged("TestResult"); } }

        /// <summary>
        /// The module is offered only for devices that are not remote.
        /// </summary>
        public override bool Supported { get { return !Device.Remote; } }

        public VlcpConfigModuleViewModel(VlcpViewModel vvm, VlcpDeviceViewModel deviceVM, VlcpDevice device) :
            base(vvm, deviceVM, device)
        {
            // The order here must stay S1 to S10, because the map below takes entries by index 0
            // to 9.
            ConfigSettings = new AsyncObservableCollection<VlcpConfigSettingViewModel>()
            { new VlcpConfigSettingViewModel(vvm, device, device.Config.Settings["S1"],"Quiet-time before/after device address:","ms"),
                new VlcpConfigSettingViewModel(vvm, device, device.Config.Settings["S2"],"Device address delimitter:",""),
                new VlcpConfigSettingViewModel(vvm, device, device.Config.Settings["S3"],"Set Address timeout","ms"),
                new VlcpConfigSettingViewModel(vvm, device, device.Config.Settings["S4"],"Command mode quiet time","ms"),
                new VlcpConfigSettingViewModel(vvm, device, device.Config.Settings["S5"],"Command mode delimitter:",""),
                new VlcpConfigSettingViewModel(vvm, device, device.Config.Settings["S6"],"Command mode timeout","ms"),
                new VlcpConfigSettingViewModel(vvm, device, device.Config.Settings["S7"],"Command mode idle timeout","seconds"),
                new VlcpConfigSettingViewModel(vvm, device, device.Config.Settings["S8"],"User Address:",""),
                new VlcpConfigSettingViewModel(vvm, device, device.Config.Settings["S9"],"Core Module operating mode",""),
            new VlcpConfigSettingViewModel(vvm, device, device.Config.Settings["S10"],"Remember address after reset","1 (yes) or 0 (no)"),};
            ConfigSettingsMap = new Dictionary<string, VlcpConfigSettingViewModel>();
            ConfigSettingsMap["S1"] = ConfigSettings[0];
            ConfigSettingsMap["S2"] = ConfigSettings[1];
            ConfigSettingsMap["S3"] = ConfigSettings[2];
            ConfigSettingsMap["S4"] = ConfigSettings[3];
            ConfigSettingsMap["S5"] = ConfigSettings[4];
            ConfigSettingsMap["S6"] = ConfigSettings[5];
            ConfigSettingsMap["S7"] = ConfigSettings[6];
            ConfigSettingsMap["S8"] = ConfigSettings[7];
            ConfigSettingsMap["S9"] = ConfigSettings[8];
            ConfigSettingsMap["S10"] = ConfigSettings[9];
            // Any Value change on a setting, including those raised by RefreshValue, makes the
            // four preview properties read again; an IsValueValid change alone does not.
            foreach (VlcpConfigSettingViewModel setting in ConfigSettings)
            {
                setting.PropertyChanged += (s, arg) =>
                    {
                        if (arg.PropertyName == "Value")
                        {
                            NotifyPropertyChanged("Pre_SetAddressPreview");
                            NotifyPropertyChanged("Post_SetAddressPreview");
                            NotifyPropertyChanged("Pre_CommandPreview");
                            NotifyPropertyChanged("Post_CommandPreview");
                        }
                    };
            }
            // Starting inputs for the test command and the text shown until a test has run.
            AddressToTest = "0000000000000000";
            CommandToTest = "I0";
            TestResult = "(Press 'Test' to validate current VLCP config)";
        }

        RelayCommand _TestVlcpConfig;
        public ICommand TestVlcpConfig
        {
            get
            {
                if (_TestVlcpConfig == null)
                {
                    _TestVlcpConfig = new RelayCommand(
                        (param) =>
                        {
                            // Set before the worker starts; the continuation clears it.
                            Vvm.IsBusy = true;
                            Task.Factory.StartNew(() =>
                                {
                                    Vvm.Comm.Flush();
                                    Device.Vlcp.LogCache.Clear();
                                    // Uses the unsaved edit buffers for the framing, so a framing
                                    // can be tried on the device before it is saved.
                                    Script.SetVariable("VLCP", "$CmdS1", ConfigSettingsMap["S1"].Value);
                                    Script.SetVariable("VLCP", "$CmdS2", ConfigSettingsMap["S2"].Value);
                                    Script.SetVariable("VLCP", "$CmdS4", ConfigSettingsMap["S4"].Value);
                                    Script.SetVariable("VLCP", "$CmdS5", ConfigSettingsMap["S5"].Value);
                                    Script.SetVariable("VLCP", "$Addr", AddressToTest);
                                    // The test first addresses the device with AddressToTest
                                    // through "SetAddress", then enters command mode and sends
                                    // CommandToTest.
                                    Device.Vlcp.VlcpCall("SetAddress");
                                    Device.Vlcp.ProgressCB("Communicating with device(s)...", LogEntryStatus.Ok);
                                    Device.Vlcp.FlushLog();
                                    Device.Vlcp.VlcpCall("EnterCommandMode");
                                    // Written to the backing field on the worker thread without a
                                    // notification; the continuation raises TestResult on the UI
                                    // context.
                                    _TestResult = Device.Test(CommandToTest);
                                    Device.Vlcp.VlcpEnd();
                                }).ContinueWith((t) =>
                                {
                                    // ContinueWith without options also runs after a faulted task,
                                    // so IsBusy is cleared either way, and TestResult then keeps
                                    // its earlier text.
                                    NotifyPropertyChanged("TestResult");
                                    Vvm.IsBusy = false;
                                }, TaskScheduler.FromCurrentSynchronizationContext());
                        },
                        (param) => { return ConfigSettingsMap["S1"].IsValueValid && ConfigSettingsMap["S2"].IsValueValid &&
                            ConfigSettingsMap["S4"].IsValueValid && ConfigSettingsMap["S5"].IsValueValid; });
                }
                return _TestVlcpConfig;
            }
        }

        RelayCommand _UseDefaultValues;
        public ICommand UseDefaultValues
        {
            get
            {
                if (_UseDefaultValues == null)
                {
                    _UseDefaultValues = new RelayCommand(
                        (param) =>
                        {
                            // Runs on the UI thread with no device communication: the config is
                            // reset, each edit buffer gets its default text, and every value is
                            // written to the config file.
                            Device.Config.SetAllDefaultValues(); 
                            foreach (VlcpConfigSettingViewModel v in ConfigSettings) { v.Value = v.DefaultValue; }
                            UpdateValues();
                            Device.Config.SaveAllValueToConfigFile();
                        },
                        (param) => { return true; });
                }
                return _UseDefaultValues;
            }
        }

        RelayCommand _LoadCurrentSettings;
        public ICommand LoadCurrentSettings
        {
            get
            {
                if (_LoadCurrentSettings == null)
                {
                    _LoadCurrentSettings = new RelayCommand(
                        (param) =>
                        {
                            // The busy flag and the log entry are set before the worker starts;
                            // both are updated again in the continuation.
                            Vvm.IsBusy = true;
                            Vvm.Mvm.Logger.Log = new LogEntry("VLCP", LogEntryStatus.Ok, "Refreshing VLCP Configuration...");
                            Task.Factory.StartNew(() =>
                                {
                                    Vvm.Comm.Flush();
                                    Device.Vlcp.LogCache.Clear();
                                    Device.Vlcp.ProgressCB("Communicating with device(s)...", LogEntryStatus.Ok);
                                    Device.Vlcp.FlushLog();
                                    // Like the test command, the read uses the edit buffers for
                                    // the framing, not the applied values.
                                    Script.SetVariable("VLCP", "$CmdS1", ConfigSettingsMap["S1"].Value);
                                    Script.SetVariable("VLCP", "$CmdS2", ConfigSettingsMap["S2"].Value);
                                    Script.SetVariable("VLCP", "$CmdS4", ConfigSettingsMap["S4"].Value);
                                    Script.SetVariable("VLCP", "$CmdS5", ConfigSettingsMap["S5"].Value);
                                    Device.Vlcp.VlcpCall("EnterCommandMode");
                                    Device.Vlcp.SetBroadCastAddress();
                                    // Reads the settings from the device, which is what makes
                                    // EffectiveValue differ from the edit buffers once the task
                                    // completes.
                                    Device.RefreshVlcpConfig();
                                    Device.Vlcp.VlcpEnd();
                                }).ContinueWith((t) =>
                                    {
                                        // On failure the busy flag is cleared and the base
                                        // exception's message is logged; no edit buffer is changed
                                        // and nothing is saved.
                                        if (t.IsFaulted)
                                        {
                                            Vvm.IsBusy = false;
                                            Vvm.Mvm.Logger.Log = new LogEntry("VLCP", LogEntryStatus.Warning, "VLCP Settings could not be loaded: " + t.Exception.GetBaseException().Message);
                                            return;
                                        }
                                        // Copies each read value into its edit buffer, replacing
                                        // any edit that was not saved.
                                        foreach (VlcpConfigSettingViewModel v in ConfigSettings) { v.Value = v.EffectiveValue; }
                                        UpdateValues();
                                        // Writes all settings to the config file once the
                                        // device exchange has succeeded.
                                        Device.Config.SaveAllValueToConfigFile();
                                        Vvm.IsBusy = false;
                                        Vvm.Mvm.Logger.Log = new LogEntry("VLCP", LogEntryStatus.Ok, "VLCP Settings loaded successfully.");
                                    }, TaskScheduler.FromCurrentSynchronizationContext());
                        },
                        (param) => { return ConfigSettingsMap["S1"].IsValueValid && ConfigSettingsMap["S2"].IsValueValid &&
                            ConfigSettingsMap["S4"].IsValueValid && ConfigSettingsMap["S5"].IsValueValid; });
                }
                return _LoadCurrentSettings;
            }
        }

        RelayCommand _Refresh = null;
        public override ICommand Refresh
        {
            get
            {
                if (_Refresh == null)
                {
                    _Refresh = new RelayCommand(
                    (param) =>
                    {
                        // Causes no device traffic: it only makes the view read Supported again
                        // and marks the module initialized.
                        NotifyPropertyChanged("Supported");
                        Initialized = true;
                    }, (param) => { return true; });
                }
                return _Refresh;
            }
        }

        /// <summary>
        /// Raises Value on every mapped setting, which through the handlers added in the
        /// constructor also refreshes the previews.
        /// </summary>
        private void UpdateValues()
        {
            foreach (KeyValuePair<string, VlcpConfigSettingViewModel> kv in ConfigSettingsMap)
            {
                kv.Value.RefreshValue();
            }
        }
    }
}
