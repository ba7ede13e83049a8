namespace ObvaVo.UI.Switch {
    using System.Windows.Controls;
    
    
    /// <summary>
    /// SingleSwitchPreset
    /// </summary>
    public partial class SingleSwitchPreset : System.Windows.Controls.UserControl {
        
        public SingleSwitchPreset() {
            InitializeComponent();
        }
    }
}
