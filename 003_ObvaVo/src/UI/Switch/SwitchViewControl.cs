/*
 * Code-behind for a WPF user control that adds no behavior of its own; its constructor only loads
 * the layout defined in the matching XAML.
 */
namespace ObvaVo.UI.Switch
{
    using ObvaVo.Switch.ViewModel;

    using System.CodeDom.Compiler;
    using System.Windows;
    using System.Windows.Controls;
    using System.Runtime.CompilerServices;
    using System.Windows.Markup;

    /// <summary>
    /// Interaction logic for SwitchViewControl.xaml
    /// </summary>
    public partial class SwitchViewControl : UserControl
    {
        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public SwitchViewControl()
        {
            InitializeComponent();
        }
        #endregion
    }
}
