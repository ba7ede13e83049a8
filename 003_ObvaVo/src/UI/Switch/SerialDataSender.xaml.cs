using System.Windows.Controls;

namespace ObvaVo.UI.Switch
{
    /// <summary>
    /// View over a SerialDataSenderViewModel: text to send, macros and the received text.
    /// </summary>
    public partial class SerialDataSender : UserControl
    {
        public SerialDataSender()
        {
            InitializeComponent();
        }
    }
}
