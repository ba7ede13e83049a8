/*
 * Maps a Menu XML element, whose name attribute is held in Name.
 */
using System.Xml.Serialization;

namespace ObvaVo
{
    [XmlRoot("Menu")]
    public class PackageMenuLayout
    {
        #region Attributes

        [XmlAttribute("name")]
        public string Name { get; set; }

        #endregion
    }
}
