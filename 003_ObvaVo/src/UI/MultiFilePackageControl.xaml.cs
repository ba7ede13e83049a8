using System.Windows.Controls;

namespace ObvaVo.UI
{
    /// <summary>
    /// The MFP package creation page.
    /// </summary>
    public partial class MultiFilePackageControl : UserControl
    {
        public MultiFilePackageControl()
        {
            InitializeComponent();
        }
    }
}
