using System.Windows.Controls;


namespace ObvaVo.VLCP
{
    /// <summary>
    /// Interaction logic for VLCPConnection_USB.xaml
    /// </summary>
    public partial class Connection_USB : UserControl
    {
        /// <summary>
        /// Holds no logic; the view is only its XAML Grid.
        /// </summary>
        public Connection_USB()
        {
            InitializeComponent();
        }
    }
}
