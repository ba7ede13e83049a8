namespace ObvaVo.UI.Switch {
    using System.Windows.Controls;
    
    
    /// <summary>
    /// SwitchSystemStatusTab
    /// </summary>
    public partial class SwitchSystemStatusTab : System.Windows.Controls.UserControl {
        
        public SwitchSystemStatusTab() {
            InitializeComponent();
        }
    }
}
