/*
 * Code-behind for a WPF user control whose constructor only loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace ObvaVo.VLCP
{
    /// <summary>
    /// VlcpF2Bar.xaml 的交互逻辑
    /// </summary>
    public partial class VlcpF2Bar : UserControl
    {
        public VlcpF2Bar()
        {
            this.InitializeComponent();
        }
    }
}
