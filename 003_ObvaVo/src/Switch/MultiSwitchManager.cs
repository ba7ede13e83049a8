using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;

namespace ObvaVo.Switch
{
    /// <summary>
    /// Tracks the known switches, keeps the settings, alias and preset files in step with them, and
    /// sends framed switch reports over HID.
    /// </summary>
    public class MultiSwitchManager
    {
      #region "To Connect with UI"
        public ObvaVo.SydaLix.ViewModel.ValvalinViewModel Mvm { get; set; }
        public SerialPortHelper SerialPortHelper { get; private set; }

        /// <summary>
        /// Keyed by port name and shared by every caller, so each port name maps to one SerialPort
        /// instance for the whole process.
        /// </summary>
        static Dictionary<string, SerialPort> SerialPortsCache = new Dictionary<string, SerialPort>();



        public static SerialPort RetrieveSerialPort(ComPortInfo comPortInfo)
        {
            return RetrieveSerialPort(comPortInfo.Name, comPortInfo.BaudRate, comPortInfo.PortParity, comPortInfo.DataBits, comPortInfo.StopBit);
        }

        public static SerialPort RetrieveSerialPort(string portName, EBaudRate baudRate, Parity parity, EDataBits dataBits, StopBits stopBits)
        {
            // A null or empty port name yields null instead of a port, so callers must check the
            // result.
            if (portName == null || portName.Count() == 0)
                return null;

            if (!SerialPortsCache.ContainsKey(portName))
            {
                SerialPortsCache[portName] = new SerialPort(portName , (int)baudRate, parity, (int)dataBits, stopBits);
            }

            var p = SerialPortsCache[portName];

            // An open port is handed back with its current line settings; the requested settings
            // only apply while the port is closed.
            if (p.IsOpen)
                return p;

            p.BaudRate = (int)baudRate;
            p.Parity = parity;
            p.DataBits = (int)dataBits;
            p.StopBits = stopBits;
            return p;
        }


        public delegate void MessageDelegate(string message, ObvaVo.UI.EIconType messageType);
        public event MessageDelegate OnMessage;
        /// <summary>
        /// Log a message
        /// </summary>
        /// <param name="message">Message to log</param>
        public void NotifyMessage(ObvaVo.UI.EIconType messageType, string message, params object[] args)
        {
            // A newline is added to the format string before formatting. With no subscriber the
            // message is dropped.
            if (this.OnMessage != null)
                this.OnMessage(string.Format(message + Environment.NewLine, args), messageType);
        }

      #endregion
      #region "Switch-related UI Methods and Events"

        public delegate void SwitchInitializedDelegate(LorroRel p);
        public event SwitchInitializedDelegate SwitchInitialized; 

        #endregion

      #region "Switch Management"

        /// <summary>
        /// List of supported UBs recognized
        /// </summary>
        public List<LorroRel> Products { get; private set; }

        /// <summary>
        /// List of Inter-switch connections
        /// </summary>
        public List<InterSwitchConnection> InterSwitchConnections { get; private set; } 


        public SwitchSettings Settings { get; private set; }
        public SwitchAliases Aliases { get; private set; }

        public ConnectionToSwitchManager ConnectionManager { get; private set; }

        #endregion


        string SettingsFileName { get; set; }

        public MultiSwitchManager(ObvaVo.SydaLix.ViewModel.ValvalinViewModel mvm, string settingsFileName)
        {
            Mvm = mvm;

            SettingsFileName = settingsFileName;

            SerialPortHelper = new SerialPortHelper();
            this.InterSwitchConnections = new List<InterSwitchConnection>();

            System.IO.Directory.CreateDirectory(Constants.ApplicationPath + "Resources\\Switch");

            Products = new List<LorroRel>();
        }


        public void Init()
        {
            this.LoadConfigFiles(SettingsFileName);
            ConnectionManager = new ConnectionToSwitchManager(Mvm, this);
        }

        public void SaveAliases(string overrideName)
        {
            var fileName = overrideName != null ? overrideName : Aliases.AliasFile;
            SwitchAliases.Save(Aliases, fileName);
        }

        public void SaveSettings()
        {
            SwitchSettings.Save(Settings, Settings.SettingsFile);
        }

        /// <summary>
        /// Settings must load first because the alias and preset file names are read from it. Each
        /// file is created with defaults when missing. An unreadable file is copied to
        /// "&lt;name&gt;.Invalid", overwriting any earlier backup, and replaced with defaults.
        /// </summary>
        private void LoadConfigFiles(string settingsFileName)
        {
            // Load settings
            if (settingsFileName == null)
            {
                settingsFileName = LorroRel.DefaultSettingsFileName;
            }

            if (!System.IO.File.Exists(settingsFileName))
            {
                this.NotifyMessage(UI.EIconType.IconWarning, "Settings file not created. Creating default: ({0})", settingsFileName);
                Settings = new SwitchSettings();
                Settings.SettingsFile = settingsFileName;

                SwitchSettings.Save(Settings, settingsFileName);
            }

            Settings = SwitchSettings.Load(settingsFileName);

            // Make sure the file is valid!
            if (Settings == null)
            {
                var error = string.Format("Error loading settings file '{0}': {1}", SwitchAliases.ErrorMessage, settingsFileName);
                this.NotifyMessage(UI.EIconType.IconError, error);

                System.IO.File.Copy(settingsFileName, settingsFileName + ".Invalid", true);
                this.NotifyMessage(UI.EIconType.IconWarning, "Invalid Setting File, backing file up ({0}) and creating new one...", settingsFileName + ".Invalid");
                Settings = new SwitchSettings();
                Settings.SettingsFile = settingsFileName;

                SwitchSettings.Save(Settings, settingsFileName);
            }

            // Load aliases
            if (Settings.AliasFileName == null || !System.IO.File.Exists(Settings.AliasFileName))
            {
                Settings.AliasFileName = LorroRel.DefaultAliasFileName;
            }

            if (!System.IO.File.Exists(Settings.AliasFileName))
            {
                this.NotifyMessage(UI.EIconType.IconWarning, "Alias file not created. Creating default: ({0})", Settings.AliasFileName);
                Aliases = new SwitchAliases();

                SwitchAliases.Save(Aliases, Settings.AliasFileName);
            }

            Aliases = SwitchAliases.Load(Settings.AliasFileName);

            // Make sure the file is valid!
            if (Aliases == null)
            {
                var error = string.Format("Error loading aliases file '{0}': {1}", SwitchAliases.ErrorMessage, Settings.AliasFileName);
                this.NotifyMessage(UI.EIconType.IconError, error);

                System.IO.File.Copy(Settings.AliasFileName, Settings.AliasFileName + ".Invalid", true);

                this.NotifyMessage(UI.EIconType.IconWarning, "Invalid Alias File, backing file up ({0}) and creating new one...", Settings.AliasFileName + ".Invalid");
                Aliases = new SwitchAliases();

                SwitchAliases.Save(Aliases, Settings.AliasFileName);
            }

            // Fill in Aliases that didn't have PresetInfos set
            foreach (var alias in Aliases.Switches)
            {
                // Gives each alias 17 entries: slot 0 for the live routing and presets 1 to 16.
                // The file is saved once for every alias that needed filling.
                if (alias.PresetInfos.Count() == 0)
                {
                    alias.PresetInfos.Add(new PresetInfo(0, "Current Routing"));
                    for (var i = 1; i <= 16; i++)
                        alias.PresetInfos.Add(new PresetInfo(i, ""));

                    SwitchAliases.Save(Aliases, Settings.AliasFileName);
                }
            }

            // Load presets
            if (Settings.PresetFileName == null || !System.IO.File.Exists(Settings.PresetFileName))
            {
                Settings.PresetFileName = LorroRel.DefaultPresetFileName;
            }

            // Only the preset file's existence is ensured here; it is not loaded.
            if (!System.IO.File.Exists(Settings.PresetFileName))
            {
                this.NotifyMessage(UI.EIconType.IconWarning, "Presets file not created. Creating default: ({0})", Settings.PresetFileName);
                var presets = new SwitchPresets()
                {
                    PresetsFile = Settings.PresetFileName
                };

                SwitchPresets.Save(presets, Settings.PresetFileName);
            }
        }

        /// <summary>
        /// Records every supported tested device in settings and aliases, matched by serial number.
        /// A product that is still connected keeps its instance. A disconnected one is swapped for
        /// a fresh LorroRel.
        /// </summary>
        public void Sync()
        {
            List<LorroRel> switchesToAdd = new List<LorroRel>();
            List<LorroRel> switchesToRemove = new List<LorroRel>();

            foreach (var result in ConnectionManager.TestResults)
            {
                if (!result.Supported)
                    continue;

                // Make sure the tested device info gets recorded into settings.
                var info = Settings.Switches.FirstOrDefault(item => item.SerialNumber == result.Info.SerialNumber);
                if (info == null)
                {
                    Settings.Switches.Add(result.Info);
                }

                // Make sure the tested device's name gets recorded into alias.
                var alias = Aliases.Switches.FirstOrDefault(item => item.SerialNumber == result.Info.SerialNumber);
                if (alias == null)
                {
                    Aliases.Switches.Add(result.Alias);
                }

                var oldP = Products.FirstOrDefault(item => item.SwitchInfo.SerialNumber == result.Info.SerialNumber);
                if (oldP != null)
                {
                    if (oldP.IsConnected)
                        continue;

                    switchesToRemove.Add(oldP);
                }

                if (result.Supported)
                    switchesToAdd.Add(new LorroRel(this, result.Info, result.Alias));
            }

            // Removals run before additions, so a replaced serial number ends up with only the new
            // instance.
            foreach (var oldP in switchesToRemove)
            {
                Products.Remove(oldP);
            }

            // now we have tested only newly plugged-in ubs
            foreach (var p in switchesToAdd)
            {
                Products.Add(p);
            }
        }


        /// <summary>
        /// All workers are stopped before any switch disconnects.
        /// </summary>
        public void ClearAllSwitches()
        {
            foreach (var p in Products)
            {
                p.PrimaryManager.StopWorkers();
            }

            foreach (var p in Products)
            {
                p.PrimaryManager.Disconnect();
            }

            this.Products.Clear();
        }


        public void OnSwitchInitialized(LorroRel p)
        {
            if (this.SwitchInitialized != null)
                this.SwitchInitialized(p);
        }

        /// <summary>
        /// Rebuilt from the aliases on every call. A link is left out when either switch is not
        /// among Products or either port Id is not found.
        /// </summary>
        public void UpdateInterSwitchConnections()
        {
            this.InterSwitchConnections.Clear();

            foreach (var isc in this.Aliases.InterSwitchConnections)
            {
                var switchLeft = this.Products.Find(item => item.SwitchInfo.SerialNumber == isc.SerialLeft);
                var switchRight = this.Products.Find(item => item.SwitchInfo.SerialNumber == isc.SerialRight);

                if (switchLeft != null && switchRight != null)
                {
                    var portLeft = switchLeft.Ports.FirstOrDefault(item => isc.PortLeft == item.Id);
                    var portRight = switchRight.Ports.FirstOrDefault(item => isc.PortRight == item.Id);

                    if (portLeft != null && portRight != null)
                    {
                        this.InterSwitchConnections.Add(new InterSwitchConnection(this, isc, switchLeft, portLeft, switchRight, portRight));
                    }
                }
            }
        }

        /// <summary>
        /// Send Switch report
        /// </summary>
        /// <param name="switchReportOutputData">Switch report output data</param>
        /// <param name="addSwitchAutoCR">Whether to add switch carriage return</param>
        /// <param name="usbReportWaitTime">USB switch report wait time</param>
        public string SendSwitchReport(LandeNex product, string switchReportOutputData, bool addSwitchAutoCR, int usbReportWaitTime)
        {
            // The "<CR>" token becomes a carriage return; each character then becomes one byte.
            string localSwitchReportOutputData = switchReportOutputData.Replace("<CR>", "\r");

            List<byte> datacmd = new List<byte>();
            byte[] switchReportData = new byte[localSwitchReportOutputData.Count()];
            ConversionHelper.StringAsciiToBytesArray(localSwitchReportOutputData, ref switchReportData);
            datacmd.AddRange(switchReportData);

            if (addSwitchAutoCR)
            {
                datacmd.Add((byte)'\r');
            }

            // Frame: total length, '+', 0, 0, payload length, payload, checksum. Example: payload
            // "AB" plus auto CR gives 3 payload bytes. The frame is then 9 bytes, led by 9 and
            // ending in the checksum.
            datacmd.Insert(0, (byte)datacmd.Count());
            datacmd.InsertRange(0, new byte[] { (byte)'+', 0, 0 });

            // The leading byte counts itself and the checksum that is appended next.
            datacmd.Insert(0, (byte)(datacmd.Count() + 2)); // for length of report and checksum
            // calculate check sum
            datacmd.Add(Checksum.CalculateChecksum(datacmd));

            string firstResult = "";

            // Zero selects a default wait of 40000.
            if (usbReportWaitTime == 0)
            {
                usbReportWaitTime = 40000;
            }

            var result = new HidCommand(product.Hid, datacmd.ToArray(), 0, usbReportWaitTime);
            result.Compile();
            result.Execute();

            var reply = result.Input.ToArray();
            firstResult = result.TxtLog;

            // Check the error code
            if (reply[4] != 0)
            {
                this.NotifyMessage(UI.EIconType.IconOk, firstResult);
                throw new InvalidOperationException(string.Format("The usb return message says there is an error (ID: 0x{0})", reply[4].ToString("X2"))) ;
            }

            datacmd.Clear();
            datacmd.AddRange(new byte[] { 0x06, 0x3B, 0, 0, 0 }); // len=6, switch input report ID
            datacmd.Add(Checksum.CalculateChecksum(datacmd));
            

            string secondResult = "";
            bool more = true;
            while (more)
            {
                Thread.Sleep(10); // otherwise we recieve same report we just sent

                result = new HidCommand(product.Hid, datacmd.ToArray(), 0, usbReportWaitTime);
                result.Compile();
                result.Execute();

                reply = result.Input.ToArray();
                firstResult = result.TxtLog;

                // Status 10 means nothing more is queued and ends polling without error.
                if (reply[4] == 10)
                {
                    if (Mvm.Logger.ShowAdvancedLogging)
                        this.NotifyMessage(UI.EIconType.IconOk, "No data. (ID: {0})", reply[4].ToString("X2"));
                    break;
                }
                else if (reply[4] != 0)
                {
                    this.NotifyMessage(UI.EIconType.IconOk, firstResult);
                    throw new InvalidOperationException(string.Format("The usb return message says there is an error (ID: 0x{0})", reply[4].ToString("X2")));
                }
                else
                {
                    // Byte 5 set to 0x01 means another chunk follows.
                    more = reply[5] == 0x01;

                    // The data skips the 6 header bytes and the trailing checksum. For example,
                    // reply[0] = 12 gives 5 bytes at offsets 6 to 10.
                    var data = result.Input.GetRange(6, result.Input[0] - 7);

                    var str = ConversionHelper.BytesArrayToStringAscii(data.ToArray());
                    secondResult += str;
                }
            }

            return secondResult;
        }

    }
}
