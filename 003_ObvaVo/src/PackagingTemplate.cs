/*
 * Reads and writes a package template as XML. The template holds a name, a version, two path
 * attributes, a menu, a Misc option list and two script lists. Load and Save share one static
 * XmlSerializer that is created on first use. Load also lower-cases the menu name, so templates
 * that differ only in the case of their menu name look the same once loaded.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;

namespace ObvaVo
{
    [XmlRoot("Package")]
    public class PackagingTemplate
    {
        /// <summary>
        /// Shared by Load and Save and built by whichever of them runs first. Later calls reuse it
        /// instead of building a new serializer.
        /// </summary>
        private static XmlSerializer xmlPackageTemplatesSerializer { get; set; }

        #region Attributes

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("version")]
        public string Version { get; set; }

        #region Attributs de chemin

        [XmlAttribute("scripts")]
        public string AttScripts { get; set; }

        [XmlAttribute("automScripts")]
        public string AttAutomScripts { get; set; }

        #endregion

        #endregion

        #region Xml Elements

        [XmlElement("Menu")]
        public PackageMenuLayout MenuLayout { get; set; }


        #region XML Misc

        /// <summary>
        /// The Misc element wraps the Option children; each child becomes one PackageTemplateOption
        /// in document order.
        /// </summary>
        [XmlArray("Misc")]
        [XmlArrayItem("Option")]
        public List<PackageTemplateOption> Misc { get; set; }

        #endregion

        #region Scripts

        /// <summary>
        /// Scripts and AutomScripts map to separate wrapper elements, each with its own child
        /// element name.
        /// </summary>
        [XmlArray("Scripts")]
        [XmlArrayItem("Script")]
        public List<PackageTemplateScript> Scripts { get; set; }

        [XmlArray("AutomScripts")]
        [XmlArrayItem("AutomScript")]
        public List<PackageTemplateAutomScript> AutomScripts { get; set; }
        #endregion

        #endregion

        /// <summary>
        /// Load XML Package Template (ext: .mtp)
        /// </summary>
        /// <param name="fileName">XML Package Template name</param>
        /// <returns>Package Template object</returns>
        public static PackagingTemplate Load(string fileName)
        {
            if (xmlPackageTemplatesSerializer == null)
            {
                xmlPackageTemplatesSerializer = new XmlSerializer(typeof(PackagingTemplate));
            }

            PackagingTemplate aliases = null;

            using (TextReader reader = new StreamReader(fileName))
            {
                aliases = (PackagingTemplate)xmlPackageTemplatesSerializer.Deserialize(reader);
            }

            // Requires the file to contain a Menu element with a name attribute, because the name
            // is dereferenced here. It is normalized on every load, so a mixed-case name reads
            // back in lower case.
            aliases.MenuLayout.Name = aliases.MenuLayout.Name.ToLower();

            return aliases;
        }

        /// <summary>
        /// Save XML Package Template (ext: .mtp)
        /// </summary>
        /// <param name="aliases">Package Template object</param>
        /// <param name="fileName">XML Package Template file name</param>
        public static void Save(PackagingTemplate aliases, string fileName)
        {
            if (xmlPackageTemplatesSerializer == null)
            {
                xmlPackageTemplatesSerializer = new XmlSerializer(typeof(PackagingTemplate));
            }

            // Write failures are passed on to the caller.
            using (TextWriter writer = new StreamWriter(fileName))
            {
                xmlPackageTemplatesSerializer.Serialize(writer, aliases);
            }
        }
    }
}
