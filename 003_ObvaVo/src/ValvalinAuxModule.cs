/*
 * Names the auxiliary module fitted to a product. The abstract base keeps the product and requires
 * a display name, and the generic subclass chooses that name once, in its constructor, from a
 * numeric id.
 */
namespace ObvaVo
{
    using System;

    /// <summary>
    /// Aux module id, the high nibble of register 0x4203; both values mean no module.
    /// </summary>
    public enum EAuxModuleType : byte
    {
        None = 0x0,
        NONE = 0xF
    }

    public abstract class ValvalinAuxModule
    {
        public abstract string GetModuleName { get; }

        private LandeNex Product { get; set; }

        public ValvalinAuxModule(LandeNex product)
        {
            this.Product = product;
        }
    }
    public class ValvalinGenericAuxModule : ValvalinAuxModule
    {
        protected string productName = "";
        public override string GetModuleName
        {
            get
            {
                return productName;
            }
        }

        public ValvalinGenericAuxModule(LandeNex product, Int32 id) :
            base(product)
        {
            // Only ids 7 and 13 have specific names; any other id, such as 0, falls back to the
            // generic name.
            switch (id)
            {
                case 7:
                    productName = "RX/TX-ISA module";
                    break;
                case 13:
                    productName = "Pro-Audio module";
                    break;
                default:
                    productName = "Generic AUX module";
                    break;
            }
        }
    }
}
