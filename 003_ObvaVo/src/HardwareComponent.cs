using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ObvaVo.SydaLix.ViewModel;
using System.ComponentModel;
using System.Windows;
using System.IO;
using System.Globalization;

namespace ObvaVo
{
    /// <summary>
    /// Usefull data Describing a Hardware Component.
    /// A HardwareComponent is on a specific bus and several can share the same bus
    /// </summary>
    public class HardwareComponent : BasicViewModel
    {
        #region Constructors

        static HardwareComponent()
        {
            xmlSerializer = new XmlSerializer(typeof(Chip));
        }

        public HardwareComponent()
        {
            this.SupportedCommands = new List<Type>()
            {
                typeof(ObvaVo.Scripts.MultiRegisterCommand),
            };
        }

        #endregion

        /// <summary>
        /// Name of the map file, which contains register description of the HardwareComponent
        /// </summary>
        [XmlAttribute("name")]
        public string Name
        {
            get;
            set;
        }

        #region Connection Information

        [XmlAttribute("address")]
        public string ComponentAddressStr
        {
            get;
            set;
        }

        [XmlAttribute("interface")]
        public string ComponentInterfaceStr
        {
            get;
            set;
        }

        [XmlAttribute("supportsSubComponents")]
        public bool SupportsSubComponents
        {
            get;
            set;
        }

        [XmlAttribute("subComponentId")]
        public int SubComponentId
        {
            get;
            set;
        }

        [XmlAttribute("registerAddressSize")]
        public string RegisterAddressSizeStr
        {
            get;
            set;
        }

        [XmlAttribute("addressIncrement")]
        public int AddressIncrement
        {
            get;
            set;
        }

        /// <summary>
        /// Size in Bytes of a register
        /// </summary>
        [XmlAttribute("registerDataSize")]
        public int RegisterDataSize
        {
            get;
            set;
        }

        [XmlAttribute("registersDefinitionFile")]
        public string RegistersDefinitionFile
        {
            get;
            set;
        }

        // EEPROM only
        [XmlAttribute("pageCount")]
        public int PageCount
        {
            get;
            set;
        }

        [XmlAttribute("pageSize")]
        public int PageSize
        {
            get;
            set;
        }

        [XmlAttribute("latencyWait")]
        public int LatencyWait
        {
            get;
            set;
        }

        /// <summary>
        /// Turns the hex strings from XML into bytes after loading. A missing or malformed
        /// attribute throws here.
        /// </summary>
        internal void FinalizeDeserialization()
        {
            ComponentAddress = Convert.ToByte(this.ComponentAddressStr, 16);
            ComponentInterface = Convert.ToByte(this.ComponentInterfaceStr, 16);
            RegisterAddressSize = Convert.ToByte(this.RegisterAddressSizeStr, 16);

            // XML leaves missing integer attributes at 0, so a data size or increment of 0 becomes
            // 1.
            if (this.RegisterDataSize == 0)
                this.RegisterDataSize = 1;

            if (this.AddressIncrement == 0)
                this.AddressIncrement = 1;

            // Only a component named exactly "EEPROM" gets the latency of 8 when none is given.
            if (LatencyWait == 0 && Name == "EEPROM")
                LatencyWait = 8;
        }

        /// <summary>
        /// Hardware address of this HardwareComponent on its bus
        /// </summary>
        /// <value>
        /// Default: 0.
        /// </value>
        [XmlIgnore]
        public byte ComponentAddress
        {
            // Reparsed from the string on every read, so this throws while the string is null or
            // not hex.
            get
            {
                return byte.Parse(this.ComponentAddressStr, NumberStyles.HexNumber);
            }
            set
            {
                this.ComponentAddressStr = value.ToString("X2");
            }
        }

        /// <summary>
        /// Interface of this HardwareComponent on its bus
        /// </summary>
        /// <value>
        /// Default: 0.
        /// </value>
        [XmlIgnore]
        public byte ComponentInterface
        {
            get
            {
                return byte.Parse(this.ComponentInterfaceStr, NumberStyles.HexNumber);
            }
            set
            {
                this.ComponentInterfaceStr = value.ToString("X2");
            }
        }

        /// <summary>
        /// Size of Register on this Chip
        /// </summary>
        /// <value>
        /// Default: 0.
        /// </value>
        [XmlIgnore]
        public byte RegisterAddressSize
        {
            get;
            set;
        }

        #endregion

        /// <summary>
        /// HardwareComponent meta data
        /// </summary>
        [XmlIgnore]
        public Chip RegisterDatabase
        {
            get;
            set;
        }

        /// <summary>
        /// List of command allowed on a Hard Coded Basis. This Command will be use much more little some generic command
        /// </summary>
        [XmlIgnore]
        public List<Type> SupportedCommands
        {
            get;
            set;
        }

        /// <summary>
        /// Gives a new empty list when no register database is loaded, so callers never receive
        /// null.
        /// </summary>
        [XmlIgnore]
        public List<CommandsCategory> CommandsCategories
        {
            get
            {
                if (this.RegisterDatabase != null)
                    return this.RegisterDatabase.CommandsCategories;
                else
                    return new List<CommandsCategory>();
            }
        }

        [XmlIgnore]
        private CommandsCategory _CurrentCommandCategory { get; set; }

        /// <summary>
        /// Set or get the current selected category
        /// </summary>
        public CommandsCategory CurrentCommandCategory
        {
            // Falls back to the first category the first time it is read, without raising a change
            // notification.
            get
            {
                if (_CurrentCommandCategory == null && CommandsCategories.Count() > 0)
                    _CurrentCommandCategory = CommandsCategories[0];
                return _CurrentCommandCategory;
            }
            set
            {
                _CurrentCommandCategory = value;
                this.NotifyPropertyChanged("CurrentCommandCategory");
            }
        }

        /// <summary>
        /// Both page size and page count must be positive.
        /// </summary>
        [XmlIgnore]
        public bool IsMultiPage
        {
            get
            {
                if (this.PageSize > 0 && this.PageCount > 0)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Generic serializer used to retrieve full information from a xml file
        /// </summary>
        private static XmlSerializer xmlSerializer;

        /// <summary>
        /// Load information on this component. Use its registersDefinitionFile attribute to get the full path name. All path must be relative, and start from the directory where the executable stand
        /// </summary>
        public void LoadRegisterDefinitions(ObvaVo.SydaLix.ViewModel.ValvalinViewModel mvm, LandeNex product)
        {
            // Nothing to load when the attribute is absent or empty.
            if (string.IsNullOrEmpty(this.RegistersDefinitionFile))
                return;

            // The path is joined by plain concatenation, so the file name must be relative to the
            // resources folder.
            var path = Constants.ResourcesXmlPath + this.RegistersDefinitionFile;

            // Read or parse failures are swallowed; a failed load is seen only as a database that
            // stays as it was.
            try
            {
                using (TextReader tr = new StreamReader(path))
                {
                    this.RegisterDatabase = (Chip)xmlSerializer.Deserialize(tr);
                }
            }
            catch (Exception)
            {
            }

            if (RegisterDatabase != null)
                RegisterDatabase.Sync(mvm, product, this);
        }

        /// <summary>
        /// Check if a command is Available.
        /// </summary>
        /// <param name="commandType">The Type of a Command</param>
        /// <returns>True if the command is Available, else false</returns>
        public bool IsCommandSupported(Type commandType)
        {
            // Compared by exact type, so a subclass of a supported command does not count.
            foreach (Type supportedCommandType in SupportedCommands)
            {
                if (supportedCommandType == commandType)
                    return true;
            }

            return false;
        }
    }
}
