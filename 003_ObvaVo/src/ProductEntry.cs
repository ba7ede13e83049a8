/*
 * One registry row: the vendorId, productId, name and productDefinitionFile attributes map onto
 * these strings, and LandeNexFactory uses the definition file of the first row matching a device.
 */
using System;
using System.Xml.Serialization;

namespace ObvaVo
{
    /// <summary>
    /// Product Entry in the Product Registry
    /// </summary>
    [Serializable]
    public class ProductEntry
    {
        #region Variables
        [XmlAttribute("vendorId")]
        public string VendorId { get; set; }

        [XmlAttribute("productId")]
        public string ProductId { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("productDefinitionFile")]
        public string ProductDefinitionFile { get; set; }
        #endregion
    }
}
