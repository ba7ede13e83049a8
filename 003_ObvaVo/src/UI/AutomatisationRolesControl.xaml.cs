/*
 * Code-behind for a WPF user control whose constructor only builds the layout defined in its XAML
 * markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace ObvaVo.UI
{
    /// <summary>
    /// Interaction logic for AutomatisationRolesControl.xaml
    /// </summary>
    public partial class AutomatisationRolesControl : UserControl
    {
        public AutomatisationRolesControl()
        {
            InitializeComponent();
        }
    }
}
