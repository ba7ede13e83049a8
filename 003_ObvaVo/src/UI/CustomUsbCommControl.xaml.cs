/*
 * Sends a USB report when Return is released in this control's text box, by running the send
 * command of the view model taken from DataContext.
 */
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ObvaVo.SydaLix.ViewModel;
using ThreadState = System.Threading.ThreadState;



namespace ObvaVo.UI
{
    /// <summary>
    /// Interaction logic for CustomUsbCommControl.xaml
    /// </summary>
    public partial class CustomUsbCommControl : UserControl
    {
        /// <summary>
        /// Null while DataContext is unset or holds another type, which is why the key handler
        /// checks it.
        /// </summary>
        private ValvalinViewModel VM { get { return DataContext as ValvalinViewModel; } }

        public CustomUsbCommControl()
        {
            InitializeComponent();
        }

        private void tbData_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (VM == null)
                    return;

                // The command runs only when its own CanExecute allows it.
                if (VM.CustomUsbComm.SendUsbReport.CanExecute(null))
                    VM.CustomUsbComm.SendUsbReport.Execute(null);
            }
        }

    }
}
