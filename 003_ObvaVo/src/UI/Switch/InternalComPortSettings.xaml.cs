/*
 * Code-behind for a WPF user control whose only work is loading the content declared in its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace ObvaVo.UI.Switch
{
    /// <summary>
    /// Interaction logic for InternalComPortSettings.xaml
    /// </summary>
    public partial class InternalComPortSettings : UserControl
    {
        public InternalComPortSettings()
        {
            // Without this call the XAML-declared elements are never created.
            InitializeComponent();
        }
    }
}
