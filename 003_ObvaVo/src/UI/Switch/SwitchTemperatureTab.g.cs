namespace ObvaVo.UI.Switch {
    public partial class SwitchTemperatureTab : System.Windows.Controls.UserControl {
        
        public SwitchTemperatureTab() {
            InitializeComponent();
        }
    }
}
