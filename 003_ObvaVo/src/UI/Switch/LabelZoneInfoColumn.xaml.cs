/*
 * Code-behind for a column control that only calls InitializeComponent, so its content and data
 * bindings come entirely from the XAML file.
 */
using System.Windows;
using System.Windows.Controls;
using ObvaVo.Switch.ViewModel;
using ObvaVo.Switch;
using ObvaVo.UI;

namespace ObvaVo.UI.Switch
{
    /// <summary>
    /// Interaction logic for LabelZoneInfoColumn.xaml
    /// </summary>
    public partial class LabelZoneInfoColumn : UserControl
    {
        #region Constructor
        public LabelZoneInfoColumn()
        {
            InitializeComponent();
        }
        #endregion
    }
}
