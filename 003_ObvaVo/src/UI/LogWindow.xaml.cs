/*
 * Copies the log entries selected in the lvLog list to the clipboard, either as each entry's full
 * description or as its message alone. Each copy action is a lazily built command that
 * context-menu click handlers execute directly.
 */
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ObvaVo.UI
{
    /// <summary>
    /// Interaction logic for LogWindow.xaml
    /// </summary>
    public partial class LogWindow : UserControl
    {
        /// <summary>
        /// Backing field, filled on first read of OnCopySelectedCmd and reused afterwards.
        /// </summary>
        private RelayCommand _OnCopySelectedCmd;

        public LogWindow()
        {
            InitializeComponent();
        }

        public ICommand OnCopySelectedCmd
        {
            get
            {
                // The command is built once; its can-execute check always returns true, so it
                // stays enabled even with nothing selected.
                if (_OnCopySelectedCmd == null)
                    _OnCopySelectedCmd = new RelayCommand(param =>
                    {
                        var str = new StringBuilder();
                        // Selected items that are not LogEntry are skipped; each entry adds one
                        // line, so three selected entries give three lines.
                        foreach (var sel in lvLog.SelectedItems)
                            if (sel is LogEntry)
                            {
                                var le = sel as LogEntry;
                                str.AppendLine(le.FullDescription);
                            }
                        Clipboard.SetText(str.ToString()); 
                    }, param => true);
                return _OnCopySelectedCmd;
            }
        }

        private RelayCommand _OnCopyLogMessageSelectedCmd;
        public ICommand OnCopyLogMessageSelectedCmd
        {
            get
            {
                if (_OnCopyLogMessageSelectedCmd == null)
                    _OnCopyLogMessageSelectedCmd = new RelayCommand(param =>
                    {
                        var str = new StringBuilder();
                        foreach (var sel in lvLog.SelectedItems)
                            if (sel is LogEntry)
                            {
                                var le = sel as LogEntry;
                                // Same as the full copy, but only the message text is appended.
                                str.AppendLine(le.Message);
                            }
                        Clipboard.SetText(str.ToString());
                    }, param => true);
                return _OnCopyLogMessageSelectedCmd;
            }
        }

        private void OnCopy_Click(object sender, RoutedEventArgs e)
        {
            // Null is passed because the command's action ignores its parameter.
            OnCopySelectedCmd.Execute(null);
        }

        private void OnCopyOnlyLog_Click(object sender, RoutedEventArgs e)
        {
            OnCopyLogMessageSelectedCmd.Execute(null);
        }   
    }
}
