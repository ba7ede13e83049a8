using System.Windows.Controls;

namespace ObvaVo.VLCP
{
    /// <summary>
    /// VLCP Device Information User Control
    /// </summary>
    public partial class VlcpDeviceInfo : UserControl
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public VlcpDeviceInfo()
        {
            // Loads the XAML layout; named elements exist only after this call.
            InitializeComponent();
        }
    }
}
