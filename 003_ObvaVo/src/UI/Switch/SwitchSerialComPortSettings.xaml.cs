/*
 * Code-behind for the serial port settings control, exposing a bool ShowPorts dependency property
 * defaulting to false for parent XAML to set or bind. Its change callback does nothing, so any
 * visible effect comes from bindings in the markup.
 */
using System.Windows;
using System.Windows.Controls;
using ObvaVo.Switch.ViewModel;
using ObvaVo.Switch;

namespace ObvaVo.UI.Switch
{
    /// <summary>
    /// Interaction logic for SwitchSerialComPortSettings.xaml
    /// </summary>
    public partial class SwitchSerialComPortSettings : UserControl
    {
        public static DependencyProperty ShowPortsProperty = DependencyProperty.Register("ShowPorts", typeof(bool), typeof(SwitchSerialComPortSettings), new FrameworkPropertyMetadata(false, OnShowPortsChanged));

        private static void OnShowPortsChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Only wraps GetValue and SetValue; WPF bindings bypass this accessor, so code placed in
        /// it would not run for them.
        /// </summary>
        public bool ShowPorts
        {
            get
            {
                return (bool)GetValue(ShowPortsProperty);
            }
            set
            {
                SetValue(ShowPortsProperty, value);
            }
        }

        public SwitchSerialComPortSettings()
        {
            InitializeComponent();
        }
    }
}
