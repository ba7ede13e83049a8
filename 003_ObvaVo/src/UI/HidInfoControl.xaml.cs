/*
 * WPF user control whose constructor only loads its XAML layout.
 */
namespace ObvaVo.UI {
    
    /// <summary>
    /// HidInfoControl
    /// </summary>
    public partial class HidInfoControl : System.Windows.Controls.UserControl {
        
        public HidInfoControl() {
            // Until this runs, XAML-named element fields stay null.
            InitializeComponent();
        }
    }
}
