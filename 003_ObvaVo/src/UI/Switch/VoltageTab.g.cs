namespace ObvaVo.UI.Switch {
    using System.Windows.Controls;
    
    
    /// <summary>
    /// VoltageTab
    /// </summary>
    public partial class VoltageTab : System.Windows.Controls.UserControl {
        
        public VoltageTab() {
            InitializeComponent();
        }
    }
}
