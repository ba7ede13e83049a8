using System.Windows.Controls;

namespace ObvaVo.UI.Switch
{
    /// <summary>
    /// RS-232 routing: the source, the output ports ticked for it and Take.
    /// </summary>
    public partial class Rs232Routing : UserControl
    {
        public Rs232Routing()
        {
            InitializeComponent();
        }
    }
}
