using System.Windows.Controls;


namespace ObvaVo.VLCP
{
    /// <summary>
    /// Interaction logic for VLCPF1Bar.xaml
    /// </summary>
    public partial class VlcpF1Bar : UserControl
    {
        /// <summary>
        /// Has no behaviour beyond loading its empty Grid from XAML.
        /// </summary>
        public VlcpF1Bar()
        {
            InitializeComponent();
        }

    }
}
