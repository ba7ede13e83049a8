/*
 * WPF user control code-behind; the constructor builds the control from its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace ObvaVo.VLCP
{
    /// <summary>
    /// VoyagerStatusDrawingControl.xaml 的交互逻辑
    /// </summary>
    public partial class VoyagerStatusDrawingControl : UserControl
    {
        public VoyagerStatusDrawingControl()
        {
            // Named XAML elements stay null until this call runs.
            this.InitializeComponent();
        }
    }
}
