using System.Windows;
using System.Windows.Controls;

namespace ObvaVo.UI.Switch
{
    /// <summary>
    ///     Interaction logic for FanSpeedTab.xaml
    /// </summary>
    public partial class FanSpeedTab : UserControl
    {
        /// <summary>
        /// The XAML must load here before any named element is used.
        /// </summary>
        public FanSpeedTab()
        {
            InitializeComponent();
        }
    }
}
