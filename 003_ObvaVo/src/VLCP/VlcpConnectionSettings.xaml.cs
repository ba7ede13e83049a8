namespace ObvaVo.VLCP
{
    using System.Windows.Controls;
    /// <summary>
    /// Interaction logic for VlcpConnectionSettings.xaml
    /// </summary>
    public partial class VlcpConnectionSettings : UserControl
    {
        /// <summary>
        /// InitializeComponent must run first; the XAML declares no named elements.
        /// </summary>
        public VlcpConnectionSettings()
        {
            this.InitializeComponent();
        }
    }
}
