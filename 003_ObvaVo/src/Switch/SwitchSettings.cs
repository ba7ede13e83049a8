using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.IO;

namespace ObvaVo.Switch
{
    [XmlRootAttribute("SwitchSettings")]
    [Serializable]
    public class SwitchSettings
    {
        /// <summary>
        /// One static serializer is shared, because creating an XmlSerializer for a type is costly.
        /// </summary>
        private static XmlSerializer xmlSwitchSettingsSerializer = new XmlSerializer(typeof(SwitchSettings));
        private static Object fileSaverLock = new Object();
        /// <summary>
        /// Load and Save swallow exceptions and store the message here. It is shared by all
        /// instances and is not cleared on success.
        /// </summary>
        public static String ErrorMessage { get; protected set; }
        #region ctor
        /// <summary>
        /// XmlSerializer calls this constructor before it applies the file's elements, so these are
        /// the defaults for missing elements. It reads App.Current.MainWindow, so the main window
        /// must exist first.
        /// </summary>
        public SwitchSettings()
        {
            SwitchMode = ESystemMode.DualSwitching;
            UsbTab = new UsbTabSettings();
            Switches = new List<SwitchInfo>();
            TemperatureUnit = ETemperatureUnit.Celsius;
            SaveLogFrequency = ESaveLogFrequency.Every5Minutes;
            ReturnOnSourceWhenTake = false;
            RoutingDemo1Delay = 500;
            RoutingDemo2Delay = 1000;
            RoutingDemo3Delay = 500;
            RoutingDemo4Delay = 1000;
            #region window position
            FullScreen = true;
            ShowDemo = false;
            Width = (int)App.Current.MainWindow.Width;
            Height = (int)App.Current.MainWindow.Height;
            WindowState = App.Current.MainWindow.WindowState;
            #endregion
        }
        #endregion

        #region properties

        #region window position
        [XmlElement("FullScreen")]
        public bool FullScreen { get; set; }

        [XmlElement("Width")]
        public int Width { get; set; }

        [XmlElement("Height")]
        public int Height { get; set; }

        [XmlElement("WindowState")]
        public System.Windows.WindowState WindowState { get; set; }

        [XmlElement("ShowDemo")]
        public bool ShowDemo { get; set; }
        #endregion

        /// <summary>
        /// Gets or sets if display the virtual switch
        /// </summary>
        [XmlElement("ShowVirtualSwitch")]
        public bool ShowVirtualSwitch { get; set; }
        /// <summary>
        /// Full Name of the settings file
        /// </summary>
        [XmlIgnoreAttribute]
        public string SettingsFile { get; set; }
        /// <summary>
        /// Gets or sets the alias file name
        /// </summary>
        [XmlElement("AliasFileName")]
        public String AliasFileName { get; set; }
        /// <summary>
        /// Gets or sets the System Mode
        /// </summary>
        [XmlElement("SwitchMode")]
        public ESystemMode SwitchMode { get; set; }
        /// <summary>
        /// Gets or sets Temperature unit
        /// </summary>
        [XmlElement("TemperatureUnit")]
        public ETemperatureUnit TemperatureUnit { get; set; }
        /// <summary>
        /// Gets or sets Save LOG frequency
        /// </summary>
        [XmlElement("SaveLogFrequency")]
        public ESaveLogFrequency SaveLogFrequency { get; set; }
        /// <summary>
        /// Gets or sets turn On Source When user take
        /// </summary>
        [XmlElement("ReturnOnSourceWhenTake")]
        public bool ReturnOnSourceWhenTake { get; set; }
        /// <summary>
        /// Gets or sets the USB Tab settings
        /// </summary>
        [XmlElement("UsbTab")]
        public UsbTabSettings UsbTab { get; set; }
        /// <summary>
        /// Gets or sets if scan LAN network at startup
        /// </summary>
        [XmlElement("ScanNetworkAtStartup")]
        public bool ScanEthernetAtStartup { get; set; }
        /// <summary>
        /// Gets or sets "Scan IP From" value
        /// </summary>
        [XmlElement("ScanIpFrom")]
        public IpAddrInfo ScanIpFrom { get; set; }
        /// <summary>
        /// Gets or sets "Scan IP To" value
        /// </summary>
        [XmlElement("ScanIpTo")]
        public IpAddrInfo ScanIpTo { get; set; }

        /// <summary>
        /// Gets or sets wether scan RS232 ports at startup
        /// </summary>
        [XmlElement("ScanRs232PortsAtStartup")]
        public bool ScanRs232AtStartup { get; set; }
        /// <summary>
        /// List Of Switch Aliases
        /// </summary>
        [XmlArray("Switches")]
        [XmlArrayItem("Switch")]
        public List<SwitchInfo> Switches { get; set; }

        /// <summary>
        /// Gets or sets the File name of the presets saved. It will be added to settings file
        /// </summary>
        [XmlElement("PresetFileName")]
        public String PresetFileName { get; set; }

        /// <summary>
        /// Gets or sets the wait time after single switch before showing result
        /// </summary>
        [XmlElement("RoutingDemo1Delay")]
        public Int32 RoutingDemo1Delay { get; set; }
        /// <summary>
        /// Gets or sets the wait time after all-take before hide message
        /// </summary>
        [XmlElement("RoutingDemo2Delay")]
        public Int32 RoutingDemo2Delay { get; set; }
        /// <summary>
        /// Gets or sets the wait time after save preset before route
        /// </summary>
        [XmlElement("RoutingDemo3Delay")]
        public Int32 RoutingDemo3Delay { get; set; }
        /// <summary>
        /// Gets or sets the wait time after route before hide message
        /// </summary>
        [XmlElement("RoutingDemo4Delay")]
        public Int32 RoutingDemo4Delay { get; set; }
        /// <summary>
        /// Skip the ARP check before switching
        /// </summary>
        [XmlElement("SkipArpCheck")]
        public Boolean SkipArpCheck { get; set; }
        #endregion

        #region Static Methods
        /// <summary>
        /// Load the settings from an file
        /// </summary>
        /// <param name="fileName">Full path name of the file</param>
        /// <returns>SwitchSettings instance</returns>
        public static SwitchSettings Load(string fileName)
        {
            // This returns null if the file cannot be read or parsed. Callers must check the
            // result and ErrorMessage.
            SwitchSettings settings = null;
            try
            {
                using (TextReader reader = new StreamReader(fileName))
                {
                    settings = (SwitchSettings)xmlSwitchSettingsSerializer.Deserialize(reader);
                }
                // SettingsFile is XmlIgnore, so it is set here after loading. This lets Save
                // default to the same path.
                settings.SettingsFile = fileName;
            }
            catch (Exception e)
            {
                ErrorMessage = e.Message;
            }
            return settings;
        }
        /// <summary>
        /// Save the settings into an file
        /// </summary>
        /// <param name="settings">SwitchSettings instance</param>
        /// <param name="fileName">Full Name of the file, if leave it empty, the path will be the settings file's path</param>
        public static void Save(SwitchSettings settings, string fileName = "")
        {
            // The lock covers saves in this process only. Two threads cannot write the same file
            // at once.
            lock (fileSaverLock)//thread safe
            {
                // An empty or null name falls back to the path the settings were loaded from.
                if (fileName == null || fileName.Count() == 0)
                {
                    fileName = settings.SettingsFile;
                }
                try
                {
                    // StreamWriter truncates the file, so a failed serialize can leave the file
                    // partly written.
                    using (TextWriter writer = new StreamWriter(fileName))
                    {
                        xmlSwitchSettingsSerializer.Serialize(writer, settings);
                    }

                }
                catch (Exception e)
                {

                    ErrorMessage = e.Message;
                }
            }
        }

        #endregion
    }

}
