/*
 * Provides a script editor panel and its view model. The control shows the caret's line and
 * column. When it loads, it hands its editor and output text boxes to the ScriptEditorViewModel
 * held by the ValvalinViewModel data context. From then on the view model reads and writes those
 * boxes directly: it loads a file or the base template into the editor, saves the editor text to a
 * script file and runs the saved file through Script.RunScript. While a run is in progress,
 * IsRunning disables new, open, save and run and enables cancel; the notification that ends the
 * run clears it.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ObvaVo.Scripts;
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

        /// <summary>
        /// Empties the output box only; the editor text is left alone.
        /// </summary>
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
            // Runs on key release so that arrow keys, typing and deletions all refresh the
            // position display.
            UpdateCarretPos();
        }

        private void tbEditor_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Covers caret moves made with the mouse, which raise no key event.
            UpdateCarretPos();
        }

        private void UpdateCarretPos()
        {
            int zeile = tbEditor.GetLineIndexFromCharacterIndex(tbEditor.CaretIndex);
            // The column is the offset from the first character of the caret's line, made 1-based.
            // With no selection, a caret at index 12 on a line starting at index 8 gives column 12
            // - 8 + 1 = 5.
            int spalte = tbEditor.SelectionStart - tbEditor.GetCharacterIndexFromLineIndex(zeile) + 1;
            zeile = zeile + 1;
            tbLine.Text = zeile.ToString();
            tbCol.Text = spalte.ToString();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The text boxes are only wired up when the data context is the main view model and it
            // already has a script editor view model; otherwise the view model's commands have no
            // boxes to work on.
            if (DataContext is ValvalinViewModel)
            {
                if ((DataContext as ValvalinViewModel).ScriptEditorVm != null)
                {
                    (DataContext as ValvalinViewModel).ScriptEditorVm.InputTextBox = tbEditor;
                    (DataContext as ValvalinViewModel).ScriptEditorVm.OutputTextBox = outputControl;

                    if (IsVisible)
                    {
                        // A file is loaded only into an empty editor, so text already in the
                        // editor is not replaced when the handler runs again.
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

    /// <summary>
    /// The script editor: opens, saves and runs the script shown in the editor box; the script
    /// output goes to the output box.
    /// </summary>
    public class ScriptEditorViewModel : BasicViewModel
    {
        /// <summary>
        /// The main view model that each run passes to Script.RunScript.
        /// </summary>
        private ValvalinViewModel Mvm { get; set; }

        /// <summary>
        /// Both boxes stay null until the control's Loaded handler sets them, and every command
        /// that edits or shows text relies on that having happened.
        /// </summary>
        public TextBox InputTextBox { get; set; }
        public TextBox OutputTextBox { get; set; }

        private string _CurrentFileName { get; set; }
        public string CurrentFileName
        {
            get { return _CurrentFileName; }
            set
            {
                _CurrentFileName = value;
                // Raises the change notification so that bindings to the file name refresh.
                NotifyPropertyChanged("CurrentFileName");
            }
        }

        private bool _IsRunning { get; set; }
        public bool IsRunning
        {
            get { return _IsRunning; }
            set
            {
                _IsRunning = value;
                // The notification lets bindings follow the running state; run, save, open and new
                // are enabled only while this is false, and cancel only while it is true.
                NotifyPropertyChanged("IsRunning");
            }
        }

        public ScriptEditorViewModel(ValvalinViewModel mvm)
        {
            Mvm = mvm;
            // An empty name means there is no file yet, so the first save asks for a name.
            CurrentFileName = "";
        }

        /// <summary>
        /// Shows the current file in the editor, or an empty script when there is none.
        /// </summary>
        public void DisplayCurrentFile()
        {
            // A missing or empty name fails File.Exists, so the editor gets the base code for a
            // new script.
            if (File.Exists(CurrentFileName))
                InputTextBox.Text = File.ReadAllText(CurrentFileName);
            else
                InputTextBox.Text = ScriptFunction.NewScriptBaseCode;
        }

        public ICommand NewCmd
        {
            get
            {
                return new RelayCommand(param =>
                {
                    // Clearing the name makes DisplayCurrentFile show the base template and makes
                    // the next save ask for a file name.
                    CurrentFileName = "";
                    DisplayCurrentFile();
                }, param => !IsRunning);
            }
        }

        public ICommand OpenCmd
        {
            get
            {
                return new RelayCommand(param =>
                {
                    var dialog = new Microsoft.Win32.OpenFileDialog();
                    dialog.Filter = "Scripts (*.xml)|*.xml|All files (*.*)|*.*";
                    dialog.InitialDirectory = Constants.ScriptPath;
                    if (dialog.ShowDialog() == true)
                    {
                        CurrentFileName = dialog.FileName;
                        DisplayCurrentFile();
                    }
                }, param => !IsRunning);
            }
        }

        public ICommand SaveCmd
        {
            get { return new RelayCommand(param => Save(false), param => !IsRunning); }
        }

        public ICommand SaveAsCmd
        {
            get { return new RelayCommand(param => Save(true), param => !IsRunning); }
        }

        /// <summary>
        /// Puts one of the command templates at the caret.
        /// </summary>
        public ICommand InsertCmd
        {
            get
            {
                return new RelayCommand(param =>
                {
                    int caret = InputTextBox.CaretIndex;
                    // Replacing Text moves the caret, so it is set again afterwards to sit just
                    // past the inserted template. For example, caret 4 plus a 3-character template
                    // gives caret 7. The parameter must be a string.
                    InputTextBox.Text = InputTextBox.Text.Insert(caret, (string)param);
                    InputTextBox.CaretIndex = caret + ((string)param).Length;
                    InputTextBox.Focus();
                }, param => InputTextBox != null);
            }
        }

        /// <summary>
        /// Saves the editor text and runs it; the output of the script is added to the output box.
        /// </summary>
        public ICommand RunCmd
        {
            get
            {
                return new RelayCommand(param =>
                {
                    // The script runs from the file, not from the editor text, so the text is
                    // saved first. If the save dialog is cancelled, nothing runs.
                    if (!Save(false))
                        return;
                    IsRunning = true;
                    OutputTextBox.Clear();
                    // Each notification is sent through DispatcherExtensions.Dispatch with the
                    // output box before ShowNotification writes to that box.
                    Script.RunScript(Mvm, CurrentFileName, (s, sni) =>
                        DispatcherExtensions.Dispatch(OutputTextBox, new Action(() => ShowNotification(sni))));
                }, param => !IsRunning);
            }
        }

        public ICommand CancelCmd
        {
            get { return new RelayCommand(param => Script.Cancel(), param => IsRunning); }
        }

        private void ShowNotification(ScriptNotificationInfo sni)
        {
            if (!string.IsNullOrEmpty(sni.OutputMessage))
                OutputTextBox.AppendText(sni.OutputMessage);
            // Errors add their log message on its own line, after any output message.
            if (sni.Status == EScriptStatus.Error)
                OutputTextBox.AppendText(sni.LogMessage + Environment.NewLine);
            // Only a completed script, or an error with no current object, ends the run. An error
            // that has a current object is logged but leaves IsRunning set.
            if (sni.Status == EScriptStatus.ScriptCompleted || (sni.Status == EScriptStatus.Error && sni.CurrentObject == null))
            {
                IsRunning = false;
                // The log name is the script path plus .txt, so C:\s\a.xml reports C:\s\a.xml.txt.
                OutputTextBox.AppendText(string.Format("Script done, log in {0}.txt{1}", CurrentFileName, Environment.NewLine));
            }
            OutputTextBox.ScrollToEnd();
        }

        private bool Save(bool askName)
        {
            // A dialog is shown for Save As, or when no file name is set yet. Cancelling it
            // returns false and keeps the old name.
            if (askName || CurrentFileName.Count() == 0)
            {
                var dialog = new Microsoft.Win32.SaveFileDialog();
                dialog.Filter = "Scripts (*.xml)|*.xml";
                dialog.InitialDirectory = Constants.ScriptPath;
                if (dialog.ShowDialog() != true)
                    return false;
                CurrentFileName = dialog.FileName;
            }
            // Replaces the whole file with the editor text.
            File.WriteAllText(CurrentFileName, InputTextBox.Text);
            return true;
        }
    }
}
