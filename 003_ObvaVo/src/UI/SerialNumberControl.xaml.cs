using System.Windows.Controls;

namespace ObvaVo.UI
{
    /// <summary>
    /// Shows and edits a SerialNumberViewModel (its DataContext).
    /// </summary>
    public partial class SerialNumberControl : UserControl
    {
        public SerialNumberControl()
        {
            InitializeComponent();
        }
    }
}
