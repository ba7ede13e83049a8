/*
 * Root element of the product registry XML; Products starts empty, so a registry without entries
 * yields an empty list.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace ObvaVo
{
    [Serializable]
    [XmlRoot("Valvalin")]
    public class Valvalin
    {
        #region Variables
        public List<ProductEntry> Products;
        #endregion

        public Valvalin()
        {
            this.Products = new List<ProductEntry>();
        }
    }
}
