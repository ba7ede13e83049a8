/*
 * Describes hardware registers loaded from XML. RegisterInfo holds one register's name, hex
 * address, size, per-bit labels and groups, plus a CachedValue that raises property change
 * notices. MultiRegister groups registers under a hex base address. Its Sync shifts each
 * register's address to an absolute one and wraps the register in a RegisterEditorViewModel. Sync
 * has to run before RegistersVM is used, since that list is not serialized and starts out null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ObvaVo.SydaLix.ViewModel;
using ObvaVo.UI;
using ObvaVo;

namespace ObvaVo
{
    /// <summary>
    /// A RegisterInfo Class
    /// </summary>
    [Serializable]
    public class RegisterInfo : BasicViewModel
    {
        [System.Xml.Serialization.XmlAttribute("name")]
        public string Name { get; set; }
        [System.Xml.Serialization.XmlAttribute("label")]
        public string Label { get; set; }
        [System.Xml.Serialization.XmlAttribute("comment")]
        public string Comment { get; set; }
        [System.Xml.Serialization.XmlAttribute("layout")]
        public string Layout { get; set; }
        /// <summary>
        /// Hex text without a prefix, e.g. "1A"; MultiRegister.Sync parses it with
        /// NumberStyles.HexNumber and overwrites it with the shifted address.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("address")]
        public string Address { get; set; }
        [System.Xml.Serialization.XmlAttribute("size")]
        public int size { get; set; }
        /// <summary>
        /// Bit0 to Bit7 and Bit0Group to Bit7Group are plain XML attributes, one pair per bit
        /// position 0 to 7; Sync hands the whole register to the editor through RegisterData.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("bit0")]
        public string Bit0 { get; set; }
        [System.Xml.Serialization.XmlAttribute("bit1")]
        public string Bit1 { get; set; }
        [System.Xml.Serialization.XmlAttribute("bit2")]
        public string Bit2 { get; set; }
        [System.Xml.Serialization.XmlAttribute("bit3")]
        public string Bit3 { get; set; }
        [System.Xml.Serialization.XmlAttribute("bit4")]
        public string Bit4 { get; set; }
        [System.Xml.Serialization.XmlAttribute("bit5")]
        public string Bit5 { get; set; }
        [System.Xml.Serialization.XmlAttribute("bit6")]
        public string Bit6 { get; set; }
        [System.Xml.Serialization.XmlAttribute("bit7")]
        public string Bit7 { get; set; }

        [System.Xml.Serialization.XmlAttribute("bit0Group")]
        public string Bit0Group { get; set; }
        [System.Xml.Serialization.XmlAttribute("bit1Group")]
        public string Bit1Group { get; set; }
        [System.Xml.Serialization.XmlAttribute("bit2Group")]
        public string Bit2Group { get; set; }
        [System.Xml.Serialization.XmlAttribute("bit3Group")]
        public string Bit3Group { get; set; }
        [System.Xml.Serialization.XmlAttribute("bit4Group")]
        public string Bit4Group { get; set; }
        [System.Xml.Serialization.XmlAttribute("bit5Group")]
        public string Bit5Group { get; set; }
        [System.Xml.Serialization.XmlAttribute("bit6Group")]
        public string Bit6Group { get; set; }
        [System.Xml.Serialization.XmlAttribute("bit7Group")]
        public string Bit7Group { get; set; }
        /// <summary>
        ///        private version of CachedValue
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        private string _CachedValue { get; set; }
        /// <summary>
        ///        CachedValue propertyChanged
        /// </summary>
        public string CachedValue
        {
            get
            {
                return _CachedValue;
            }
            // Setting always raises the change notice, even when the value is unchanged, so bound
            // views refresh on every write.
            set
            {
                _CachedValue = value;
                NotifyPropertyChanged("CachedValue");
            }
        }

        /// <summary>
        ///        To string
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return string.Format("Reg: {0} - {1}", Address, Name);
        }
    }

    /// <summary>
    /// A MultiRegister Class
    /// </summary>
    [Serializable]
    public class MultiRegister : BasicViewModel
    {
        /// <summary>
        /// MultiRegister default ctor
        /// </summary>
        public MultiRegister()
        {
            Registers = new List<RegisterInfo>();
        }

        [System.Xml.Serialization.XmlAttribute("name")]
        public string Name { get; set; }
        [System.Xml.Serialization.XmlAttribute("label")]
        public string Label { get; set; }
        [System.Xml.Serialization.XmlAttribute("comment")]
        public string Comment { get; set; }
        /// <summary>
        /// Hex text added to each register's address in Sync; a null value is replaced by "0"
        /// there.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("baseAddress")]
        public string BaseAddress { get; set; }

        /// <summary>
        /// Serialized as a Registers element holding one Register element per entry.
        /// </summary>
        [System.Xml.Serialization.XmlArray("Registers")]
        [System.Xml.Serialization.XmlArrayItem("Register")]
        public List<RegisterInfo> Registers { get; set; }
        
        /// <summary>
        ///        ViewModelList
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public AsyncObservableCollection<RegisterEditorViewModel> RegistersVM { get; set; }

        /// <summary>
        ///        To string
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return string.Format("Name: {0}, Reg: {1}", Name, Registers.Count());
        }

        /// <summary>
        /// Sync the Multiviewmodel
        /// </summary>
        /// <param name="mvm"></param>
        public void Sync(ValvalinViewModel mvm, HardwareComponent component, int baseAddress)
        {
            if (BaseAddress == null)
            {
                BaseAddress = "0";
            }

            // An existing collection is reused and cleared rather than replaced, so anything bound
            // to it keeps the same instance.
            if (RegistersVM == null)
            {
                RegistersVM = new AsyncObservableCollection<RegisterEditorViewModel>();
            }
            else
            {
                RegistersVM.Clear();
            }
            foreach (var reg in Registers)
            {
                // Absolute address = register offset + baseAddress + BaseAddress, where
                // baseAddress is an int and the others are hex text. For example, reg "10",
                // BaseAddress "100", baseAddress 0x20 gives 0x10+0x100+0x20 = 0x130, stored as
                // "130" (uppercase, no padding). Because the result is written back into
                // reg.Address, a second Sync adds the offsets again. A "0x" prefix or other
                // non-hex text throws FormatException.
                reg.Address = (int.Parse(reg.Address, NumberStyles.HexNumber) + (baseAddress + int.Parse(BaseAddress, NumberStyles.HexNumber))).ToString("X");

                var layout = RegisterEditorViewModel.EBitsLayoutType.Horizontal;
                if (reg.Layout != null) // Default is Horizontal
                {
                    // Layout must match an EBitsLayoutType name exactly, letter case included;
                    // otherwise Enum.Parse throws and Sync stops part way, leaving RegistersVM
                    // partly filled.
                    layout = (RegisterEditorViewModel.EBitsLayoutType)Enum.Parse(typeof(RegisterEditorViewModel.EBitsLayoutType), reg.Layout);
                }
                RegistersVM.Add(new RegisterEditorViewModel(mvm, layout, false, true, new RegisterData(component, reg) ));
            }
        }
    }
}
