using System.Windows.Controls;

namespace ObvaVo.UI
{
    /// <summary>
    /// Interaction logic for FirmwareUpdateControl.xaml
    /// </summary>
    public partial class FirmwareUpdateControl : UserControl
    {
        /// <summary>
        /// Only loads the XAML; the firmware-update expander is declared there.
        /// </summary>
        public FirmwareUpdateControl()
        {
            InitializeComponent();
        }

    }
}
