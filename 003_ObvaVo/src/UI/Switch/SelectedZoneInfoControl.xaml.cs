/*
 * Code-behind for the selected-zone info control; its constructor only loads the XAML, so whatever
 * it displays depends on the DataContext it inherits.
 */
using System.Windows;
using System.Windows.Controls;
using ObvaVo.Switch.ViewModel;
using ObvaVo.Switch;
using ObvaVo.UI;

namespace ObvaVo.UI.Switch
{
    /// <summary>
    /// Interaction logic for SelectedZoneInfoControl.xaml
    /// </summary>
    public partial class SelectedZoneInfoControl : UserControl
    {
        #region Constructor and initializer

        /// <summary>
        /// Constructor
        /// </summary>
        public SelectedZoneInfoControl()
        {
            // Builds the element tree from the XAML; the control has no other code-behind logic.
            InitializeComponent();
        }
        #endregion
    }
}
