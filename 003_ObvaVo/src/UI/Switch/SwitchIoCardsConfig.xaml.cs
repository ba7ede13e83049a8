using System.Windows.Controls;

namespace ObvaVo.UI.Switch
{
    /// <summary>
    /// The I/O cards of the selected switch and the names of the chosen card's ports.
    /// </summary>
    public partial class SwitchIoCardsConfig : UserControl
    {
        public SwitchIoCardsConfig()
        {
            InitializeComponent();
        }
    }
}
