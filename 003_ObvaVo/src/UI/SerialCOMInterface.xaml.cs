using System.Windows;
using System.Windows.Controls;

namespace ObvaVo.UI
{
    /// <summary>
    /// Interaction logic for SerialCOMInterface.xaml
    /// </summary>
    public partial class SerialCOMInterface : UserControl
    {
        public SerialCOMInterface()
        {
            // Loads the XAML markup; must run before its elements are used.
            InitializeComponent();
        }
    }
}
