using System.Windows;
using System.Windows.Controls;

namespace ObvaVo.UI
{
    /// <summary>
    /// Interaction logic for DestinationControl.xaml
    /// </summary>
    public partial class DestinationControl : UserControl
    {
        public DestinationControl()
        {
            // cbSwitchIoCardOverride is null until this call builds the XAML tree.
            InitializeComponent();
        }
    }
}
