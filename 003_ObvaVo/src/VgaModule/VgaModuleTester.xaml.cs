/*
 * Code-behind for a WPF user control whose only behavior is loading its XAML-declared content on
 * construction.
 */
namespace ObvaVo.VgaModule
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;


    using Microsoft.Win32;


    using System.Windows.Threading;
    using System.Security;
    using System.Timers;
    using System.Collections.Concurrent;
    using ObvaVo;

    /// <summary>
    /// Interaction logic for VgaModuleTester.xaml
    /// </summary>
    public partial class VgaModuleTester : UserControl
    {
        public VgaModuleTester()
        {
            // Builds the elements declared in the XAML; without this call the control shows
            // nothing.
            InitializeComponent();
        }
    
    }
}
