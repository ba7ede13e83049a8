using System.Windows;
using System.Windows.Controls;

namespace ObvaVo.UI
{
    /// <summary>
    /// Interaction logic for PackagerControl.xaml
    /// </summary>
    public partial class PackagerControl : UserControl
    {
        /// <summary>
        /// Only loads the XAML layout; no event handlers are attached here.
        /// </summary>
        public PackagerControl()
        {
            InitializeComponent();
        }
    }
}
