/*
 * Maps one AutomScript XML element: name to Name, and the boolean select attribute to Show.
 */
using System.Xml.Serialization;

namespace ObvaVo
{
    [XmlRoot("AutomScript")]
    public class PackageTemplateAutomScript
    {
        #region Attributes

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("select")]
        public bool Show { get; set; }

        #endregion
    }
}
