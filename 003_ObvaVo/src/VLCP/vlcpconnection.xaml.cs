/*
 * Code-behind for the Connection user control; its constructor only loads the layout defined in
 * XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;


namespace ObvaVo.VLCP
{
    public partial class Connection : UserControl
    {
        public Connection()
        {
            InitializeComponent();
        }
    }
}
