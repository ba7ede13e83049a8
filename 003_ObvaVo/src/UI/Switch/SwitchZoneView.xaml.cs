using System.Windows.Controls;

namespace ObvaVo.UI.Switch
{
    /// <summary>
    /// Zones of the selected switch: list, add/remove, the selected zone and its ports.
    /// </summary>
    public partial class SwitchZoneView : UserControl
    {
        public SwitchZoneView()
        {
            InitializeComponent();
        }
    }
}
