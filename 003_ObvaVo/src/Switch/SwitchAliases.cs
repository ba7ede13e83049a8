using System.Collections.Generic;
using System.Xml.Serialization;
using System;
using System.IO;
using System.Linq;
namespace ObvaVo.Switch
{
    /// <summary>
    /// Holds switch aliases and inter-switch connections, stored as XML under an "Aliases" root.
    /// </summary>
    [XmlRoot("Aliases")]
    public class SwitchAliases
    {
        private static XmlSerializer xmlSwitchAliasesSerializer = new XmlSerializer(typeof(SwitchAliases));
        public static string ErrorMessage { get; private set; }

        /// <summary>
        /// Returns null and keeps the exception message in ErrorMessage when the file cannot be
        /// read or parsed.
        /// </summary>
        public static SwitchAliases Load(string fileName)
        {
            SwitchAliases sa = null;
            try
            {
                using (TextReader serialFileReader = new StreamReader(fileName))
                {
                    sa = (SwitchAliases)xmlSwitchAliasesSerializer.Deserialize(serialFileReader);
                }
            }
            catch (Exception e)
            {
                ErrorMessage = e.Message;
                return null;
            }
            // Remembers where the data came from so a later Save with no file name writes back to
            // the same file.
            sa.AliasFile = fileName;
            return sa;
        }

        // Workaround pour cause d'overload de SwitchAliases.Save
        public static bool LockSave { get; set; }  
        private static Object FileSaverLock = new Object();  

        /// <summary>
        /// An empty or null file name means AliasFile is used. Write failures are not thrown; only
        /// their message is kept in ErrorMessage.
        /// </summary>
        public static void Save(SwitchAliases aliases, string fileName = "")
        {
            if (SwitchAliases.LockSave == true)
            {
                return;
            }
            lock (FileSaverLock) 
            {
                if (fileName == null || fileName == "") fileName = aliases.AliasFile;

                if (SwitchAliases.xmlSwitchAliasesSerializer == null)
                {
                    SwitchAliases.xmlSwitchAliasesSerializer = new XmlSerializer(typeof(SwitchAliases));
                }

                try
                {
                    using (TextWriter serialFileWriter = new StreamWriter(fileName))
                    {
                        SwitchAliases.xmlSwitchAliasesSerializer.Serialize(serialFileWriter, aliases);
                    }
                }
                catch (System.Exception e)
                {
                    SwitchAliases.ErrorMessage = e.Message;
                }
            }
        }

        [XmlIgnore]
        public string AliasFile { get; set; }

        [XmlArray("Switches"), XmlArrayItem("Switch")]
        public List<SwitchAlias> Switches { get; set; }

        [XmlArray("InterSwitchConnections"), XmlArrayItem("InterSwitchConnection")]
        public List<XmlInterSwitchConnection> InterSwitchConnections { get; set; }

        /// <summary>
        /// The lists start out empty, so a file without these elements still gives empty lists
        /// rather than null.
        /// </summary>
        public SwitchAliases()
        {
            AliasFile = "";
            this.Switches = new List<SwitchAlias>();
            this.InterSwitchConnections = new List<XmlInterSwitchConnection>();
        }

    }

    /// <summary>
    /// Name and picture of one preset, kept in the aliases file (preset 0 is the current routing).
    /// </summary>
    [XmlRoot("PresetInfo")]
    public class PresetInfo
    {
        public PresetInfo()
        {
            Name = "";
        }

        public PresetInfo(int id, string name)
        {
            Id = id;
            Name = name;
        }

        [XmlAttribute("id")]
        public int Id { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("picture")]
        public string Picture { get; set; }
    }

    /// <summary>
    /// One output port (1-based) fed by the source of its PresetConnection.
    /// </summary>
    public class PresetDestination
    {
        [XmlAttribute("port")]
        public int Port { get; set; }
    }

    /// <summary>
    /// One source port (1-based) and the outputs routed from it.
    /// </summary>
    public class PresetConnection
    {
        public PresetConnection()
        {
            Destinations = new List<PresetDestination>();
        }

        [XmlAttribute("port")]
        public int Port { get; set; }

        [XmlArray("Destinations"), XmlArrayItem("Destination")]
        public List<PresetDestination> Destinations { get; set; }
    }

    /// <summary>
    /// A routing preset: a flash preset of the switch (%XS save, %XR load, %XD read) or a preset
    /// kept in a file.
    /// </summary>
    [XmlRoot("Preset")]
    public class SwitchPreset : PresetInfo
    {
        public SwitchPreset()
        {
            Connections = new List<PresetConnection>();
        }

        [XmlIgnore]
        public bool IsActive { get; set; }

        /// <summary>
        /// The switch a flash preset belongs to; null for a file preset.
        /// </summary>
        [XmlIgnore]
        public LorroRel Product { get; set; }

        [XmlArray("Connections"), XmlArrayItem("Connection")]
        public List<PresetConnection> Connections { get; set; }

        /// <summary>
        /// Stores the current routing of the switch into this preset.
        /// </summary>
        public void Save()
        {
            SendAndCheck(Product, new SwitchCommandSavePreset(Id));
        }

        /// <summary>
        /// Makes this preset the current routing of the switch.
        /// </summary>
        public void Load()
        {
            SendAndCheck(Product, new SwitchCommandLoadPreset(Id));
        }

        /// <summary>
        /// Reads the preset's crosspoint map from the switch and groups the outputs by source.
        /// </summary>
        public void RefreshFromSwitch(LorroRel product)
        {
            var map = new SwitchCommandCrossPointMap(Id);
            SendAndCheck(product, map);

            Connections = map.MapOutputToInput
                .Where(c => c.Value >= 0)
                .GroupBy(c => c.Value + 1, c => new PresetDestination() { Port = c.Key + 1 })
                .OrderBy(g => g.Key)
                .Select(g => new PresetConnection() { Port = g.Key, Destinations = g.ToList() })
                .ToList();
        }

        /// <summary>
        /// Sets the switch's current routing to this preset's connections (the routing is cleared
        /// first); Save on the flash preset with the same id then stores it.
        /// </summary>
        public void ApplyToSwitch(LorroRel product)
        {
            SendAndCheck(product, new SwitchCommandCrossPointMapClear());
            foreach (var connection in Connections)
            {
                foreach (var destination in connection.Destinations)
                {
                    product.SetConnectionAndWait(connection.Port, destination.Port);
                }
            }
        }

        private static void SendAndCheck(LorroRel product, SwitchCommand command)
        {
            product.PrimaryManager.SendCommandAndWait(command, 5000);
            if (!command.Success)
                throw command.Exception ?? new SwitchException(string.Format("{0} ({1}) failed", command.CommandDescription, command.CommandName));
        }
    }

    /// <summary>
    /// A set of presets: the flash presets of a switch, or the presets of an XML file.
    /// </summary>
    [XmlRoot("Presets")]
    public class SwitchPresets
    {
        private static XmlSerializer xmlSwitchPresetsSerializer = new XmlSerializer(typeof(SwitchPresets));

        [XmlIgnore]
        public string PresetsFile { get; set; }

        [XmlElement("Preset")]
        public List<SwitchPreset> Presets { get; set; }

        public SwitchPresets()
        {
            PresetsFile = "";
            Presets = new List<SwitchPreset>();
        }

        /// <summary>
        /// One flash preset per preset info, in the same order (index = id).
        /// </summary>
        public SwitchPresets(LorroRel product, List<PresetInfo> presetInfos)
            : this()
        {
            foreach (var info in presetInfos)
            {
                Presets.Add(new SwitchPreset() { Id = info.Id, Name = info.Name, Picture = info.Picture, Product = product });
            }
        }

        public static SwitchPresets LoadFromFile(string fileName)
        {
            SwitchPresets presets;
            using (TextReader reader = new StreamReader(fileName))
            {
                presets = (SwitchPresets)xmlSwitchPresetsSerializer.Deserialize(reader);
            }
            presets.PresetsFile = fileName;
            return presets;
        }

        /// <summary>
        /// An empty file name writes back to PresetsFile.
        /// </summary>
        public static void Save(SwitchPresets presets, string fileName = "")
        {
            if (fileName == null || fileName == "") fileName = presets.PresetsFile;

            using (TextWriter writer = new StreamWriter(fileName))
            {
                xmlSwitchPresetsSerializer.Serialize(writer, presets);
            }
        }
    }
}
