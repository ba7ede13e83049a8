/*
 * Code-behind for a user control whose only code loads its XAML through InitializeComponent, so
 * all layout and bindings live in the markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using ObvaVo.Switch;
using ObvaVo.Switch.ViewModel;

namespace ObvaVo.UI.Switch
{
    /// <summary>
    /// Interaction logic for FanControl.xaml
    /// </summary>
    public partial class FanControl : UserControl
    {
        #region Constructor
        public FanControl()
        {
            this.InitializeComponent();
        }
        #endregion
    }
}
