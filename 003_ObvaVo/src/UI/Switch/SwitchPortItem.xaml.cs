using System.Windows.Controls;

namespace ObvaVo.UI.Switch
{
    /// <summary>
    /// Interaction logic for SwitchPortItem.xaml
    /// </summary>
    public partial class SwitchPortItem : UserControl
    {
        /// <summary>
        /// Loads the XAML only; this view has no code-behind logic.
        /// </summary>
        public SwitchPortItem()
        {
            InitializeComponent();
        }
    }
}
