using System.Collections.Generic;
using System.Xml.Serialization;
using System;
using System.IO;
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
}
