namespace ObvaVo.VLCP
{
    using System.Windows.Controls;
    /// <summary>
    /// Interaction logic for VlcpDeviceSettings.xaml
    /// </summary>
    public partial class VlcpDeviceSettings : UserControl
    {
        /// <summary>
        /// InitializeComponent must run first; the XAML declares no named elements.
        /// </summary>
        public VlcpDeviceSettings()
        {
            this.InitializeComponent();
        }
    }
}
