/*
 * Code-behind for the product selection user control: it only loads the XAML-defined layout and
 * adds no logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace ObvaVo.UI
{
    /// <summary>
    /// Logique d'interaction pour ProductSelectionControl.xaml
    /// </summary>
    public partial class ProductSelectionControl : UserControl
    {
        public ProductSelectionControl()
        {
            InitializeComponent();
        }
    }
}
