using System.Windows;
using System.Windows.Controls;

namespace ObvaVo.UI.Switch
{
    /// <summary>
    /// Interaction logic for SingleSwitchInfo.xaml
    /// </summary>
    public partial class SingleSwitchInfo : UserControl
    {
        public SingleSwitchInfo()
        {
            // Builds the XAML content, an empty Grid with no named elements.
            InitializeComponent();
        }
    }
}
