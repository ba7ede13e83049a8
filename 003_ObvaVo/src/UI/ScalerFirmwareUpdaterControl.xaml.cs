/*
 * WPF user control whose constructor builds the layout and named elements declared in its XAML
 * through the generated InitializeComponent call.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Ionic.Zip;
using FreescaleHelper;
using System.IO.Ports;

namespace ObvaVo.UI
{
    public partial class ScalerFirmwareUpdaterControl : UserControl
    {
        public ScalerFirmwareUpdaterControl ()
        {
            InitializeComponent ();
        }

    }
}
