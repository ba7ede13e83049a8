/*
 * A WPF user control drawn by its XAML, exposing LedColor and FlashPattern as dependency
 * properties that markup, styles and bindings can set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ObvaVo.UI
{
    /// <summary>
    /// Interaction logic for LedControl.xaml
    /// </summary>
    public partial class LedControl : UserControl
    {
        //-----------------------------------------------------------------------------
        public static DependencyProperty LedColorProperty = DependencyProperty.Register(
            "LedColor",
            typeof(Color),
            typeof(LedControl),
            null
        );

        /// <summary>
        /// Registered with no metadata, so it holds default(Color) until set and runs no change
        /// callback.
        /// </summary>
        public Color LedColor
        {
            get
            {
                return  (Color)GetValue(LedColorProperty);
            }
            set
            {
                // Bindings and XAML call SetValue directly, bypassing this setter, so logic added
                // here would not run for them.
                SetValue(LedColorProperty, value);
            }
        }

        //-----------------------------------------------------------------------------
        public static DependencyProperty FlashPatternProperty = DependencyProperty.Register(
            "FlashPattern",
            typeof(EFlashPattern),
            typeof(LedControl),
            null
        );

        /// <summary>
        /// With no metadata, this starts at the enum's zero value.
        /// </summary>
        public EFlashPattern FlashPattern
        {
            get
            {
                return (EFlashPattern)GetValue(FlashPatternProperty);
            }
            set
            {
                SetValue(FlashPatternProperty, value);
            }
        }

        public LedControl()
        {
            // Loads LedControl.xaml; its named elements exist only after this call.
            InitializeComponent();
        }
    }
}
