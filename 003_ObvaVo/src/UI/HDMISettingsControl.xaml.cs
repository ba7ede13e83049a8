using System.Windows;
using System.Windows.Controls;

namespace ObvaVo.UI
{
    /// <summary>
    /// Interaction logic for HdmiSettingsControl.xaml
    /// </summary>
    public partial class HdmiSettingsControl : UserControl
    {
        /// <summary>
        /// Only loads the XAML layout; the combo boxes get no items here.
        /// </summary>
        public HdmiSettingsControl()
        {
            InitializeComponent();
        }
    }
}
