using System.Windows.Controls;

namespace ObvaVo.UI.Switch
{
    /// <summary>
    /// Interaction logic for PresetsHorizontalList.xaml
    /// </summary>
    public partial class PresetsHorizontalList : UserControl
    {
        public PresetsHorizontalList()
        {
            // Loads the XAML markup; without this call the control renders empty.
            InitializeComponent();
        }
    }
}
