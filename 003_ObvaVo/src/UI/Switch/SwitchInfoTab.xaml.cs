using System.Windows;
using System.Windows.Controls;

namespace ObvaVo.UI.Switch
{
    /// <summary>
    /// Interaction logic for SwitchInfoTab.xaml
    /// </summary>
    public partial class SwitchInfoTab : UserControl
    {
        public SwitchInfoTab()
        {
            // Loads the paired XAML; must run before any code touching its elements.
            InitializeComponent();
        }
    }
}
