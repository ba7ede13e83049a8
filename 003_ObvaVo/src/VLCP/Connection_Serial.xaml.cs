/*
 * WPF user control whose constructor loads its XAML-declared visual tree through
 * InitializeComponent.
 */
using System.IO.Ports;
using System.Net.Sockets;
using System.Windows.Controls;

namespace ObvaVo.VLCP
{
    public partial class Connection_Serial : UserControl
    {
        public Connection_Serial()
        {
            InitializeComponent();
        }
    }
}
