/*
 * Plain holder for eight PLL configuration bytes, Pll0 to Pll7, carried by each
 * ModeSpecificTimings; it has no logic and every byte starts at zero.
 */
using System.CodeDom;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Windows.Controls;
using ObvaVo.Switch;
using ObvaVo.Switch.ViewModel;
using System.CodeDom.Compiler;
using ObvaVo.UI;

namespace ObvaVo
{
    public class PLL
    {
        public byte Pll0 { get; set; }
        public byte Pll1 { get; set; }
        public byte Pll2 { get; set; }
        public byte Pll3 { get; set; }
        public byte Pll4 { get; set; }
        public byte Pll5 { get; set; }
        public byte Pll6 { get; set; }
        public byte Pll7 { get; set; }
    }
}
