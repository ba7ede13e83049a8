/*
 * Code-behind for a switch configuration control that exposes a bool ProdMode dependency property
 * defaulting to false, which parent XAML can set or bind. The change callback is empty, so a new
 * value affects the control only through bindings on ProdMode.
 */
using ObvaVo.Switch.ViewModel;
using ObvaVo.UI;
using System.Windows;
using System.Windows.Controls;

namespace ObvaVo.UI.Switch
{
    /// <summary>
    /// Interaction logic for SwitchConfigSettings.xaml
    /// </summary>
    public partial class SwitchConfigSettings : UserControl
    {
        public static DependencyProperty ProdModeProperty = DependencyProperty.Register("ProdMode", typeof(bool), typeof(SwitchConfigSettings), new FrameworkPropertyMetadata(false, OnProdModeChanged));

        private static void OnProdModeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Plain CLR wrapper; bindings and styles call GetValue and SetValue directly, so logic
        /// added here would be skipped.
        /// </summary>
        public bool ProdMode
        {
            get
            {
                return (bool)
                GetValue(ProdModeProperty);
            }
            set
            {
                SetValue(ProdModeProperty, value);
            }
        }

        public SwitchConfigSettings()
        {
            InitializeComponent();
        }
    }
}
