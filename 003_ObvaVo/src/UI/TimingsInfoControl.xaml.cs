/*
 * WPF user control whose constructor only loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

using Microsoft.Win32;

namespace ObvaVo.UI
{
    public partial class TimingsInfoControl : System.Windows.Controls.UserControl
    {
        public TimingsInfoControl()
        {
            // Must run before any named XAML element is accessed.
            InitializeComponent();
        }
    }
}
