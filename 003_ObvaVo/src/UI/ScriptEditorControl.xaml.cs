using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ObvaVo.SydaLix.ViewModel;

namespace ObvaVo.UI
{
    /// <summary>
    ///     Interaction logic for ScriptEditorControl.xaml
    /// </summary>
    public partial class ScriptEditorControl : UserControl
    {
        public ScriptEditorControl()
        {
            InitializeComponent();
        }

        private void MenuItemOutput_Click(object sender, RoutedEventArgs e)
        {
            outputControl.Clear();
        }

        //Menu
        private void TextBoxEditorClear(object sender, RoutedEventArgs e)
        {
            tbEditor.Clear();
        }


        //Editor
        private void tbEditor_KeyUp(object sender, KeyEventArgs e)
        {
            // Arrow keys and typing move the caret, so the position is refreshed on every key
            // release.
            UpdateCarretPos();
        }

        private void tbEditor_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            UpdateCarretPos();
        }

        private void UpdateCarretPos()
        {
            int zeile = tbEditor.GetLineIndexFromCharacterIndex(tbEditor.CaretIndex);
            // Column is one-based. For example, a caret at index 7 on a line starting at index 5
            // gives column 3.
            int spalte = tbEditor.SelectionStart - tbEditor.GetCharacterIndexFromLineIndex(zeile) + 1;
            // The line index is zero-based, so it is shown plus one.
            zeile = zeile + 1;
            tbLine.Text = zeile.ToString();
            tbCol.Text = spalte.ToString();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is ValvalinViewModel)
            {
                // The view model gets the editor and output boxes directly so it can read and
                // write them.
                if ((DataContext as ValvalinViewModel).ScriptEditorVm != null)
                {
                    (DataContext as ValvalinViewModel).ScriptEditorVm.InputTextBox = tbEditor;
                    (DataContext as ValvalinViewModel).ScriptEditorVm.OutputTextBox = outputControl;

                    if (IsVisible)
                    {
                        // The current file is loaded only into an empty, visible editor, so typed
                        // text is never overwritten.
                        if (tbEditor.Text == null ||
                            tbEditor.Text.Count() == 0)
                        {
                            (DataContext as ValvalinViewModel).ScriptEditorVm.DisplayCurrentFile();
                        }
                    }
                    
                }
            }
        }
    }
}
