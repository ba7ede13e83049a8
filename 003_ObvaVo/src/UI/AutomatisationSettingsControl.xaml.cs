/*
 * Lets the user choose the firmware folder, the scripts folder and per-variable files for
 * automation. Folder picks are stored in the application settings with a trailing backslash and
 * saved at once. The chosen path is then shown in the matching text box. File picks go to the
 * AutomatisationVariable bound to the clicked row. When the control is initialized, an empty
 * location text box gets a default folder under the application path, and both boxes are then
 * saved.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace ObvaVo.UI
{
    /// <summary>
    /// Interaction logic for AutomatisationSettingsControl.xaml
    /// </summary>
    public partial class AutomatisationSettingsControl : UserControl
    {
        public AutomatisationSettingsControl()
        {
            InitializeComponent();
        }

        void butFirmwareBrowse_Click(object sender, RoutedEventArgs e)
        {
            // Show the folder selection dialog
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            dialog.ShowNewFolderButton = true;
            dialog.Description = "Select the folder where all firmware are located";
            // Opens the dialog at the currently stored firmware folder.
            dialog.SelectedPath = Properties.Settings.Default.Production_FirmwareLocation;
            System.Windows.Forms.DialogResult result = dialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                // Adds a separator so the stored path ends like the defaults set at
                // initialization, e.g. C:\Fw becomes C:\Fw\.
                Properties.Settings.Default.Production_FirmwareLocation = dialog.SelectedPath + "\\";
                Properties.Settings.Default.Save();
                // Shows the saved path in the text box, so a later SaveGlobalSettings writes the
                // same value back.
                tbFirmwareLocation.Text = Properties.Settings.Default.Production_FirmwareLocation;
            }
        }

        void butScriptsBrowse_Click(object sender, RoutedEventArgs e)
        {
            // Show the folder selection dialog
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            dialog.ShowNewFolderButton = true;
            dialog.Description = "Select the folder where all scripts are located";
            dialog.SelectedPath = Properties.Settings.Default.Production_ScriptsLocation;
            System.Windows.Forms.DialogResult result = dialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                // Adds a trailing backslash, as for the firmware folder.
                Properties.Settings.Default.Production_ScriptsLocation = dialog.SelectedPath + "\\";
                Properties.Settings.Default.Save();
                tbScriptsLocation.Text = Properties.Settings.Default.Production_ScriptsLocation;
            }
        }

        private void fileBrowse_Click(object sender, RoutedEventArgs e)
        {
            Button clickedButton = (Button)sender;
            // The button's DataContext is its row's variable; the cast throws if it is anything
            // else.
            ObvaVo.Automatisation.AutomatisationVariable context = (ObvaVo.Automatisation.AutomatisationVariable)clickedButton.DataContext;

            // Configure open file dialog box
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Filter = "Files (*.*)|*.*"; // Filter files by extension
            dialog.CheckFileExists = true;

            // Show open file dialog box
            Nullable<bool> result = dialog.ShowDialog();
            if (result == true)
            {
                // The chosen full path becomes the variable's value.
                context.Value = dialog.FileName;
                // Redraws the list so the new value shows in its row.
                lvVariables.Items.Refresh();
            }
        }

        public void SaveGlobalSettings()
        {
            // Stores the text box contents unchanged, without adding the backslash that the browse
            // handlers add.
            Properties.Settings.Default.Production_FirmwareLocation = tbFirmwareLocation.Text;
            Properties.Settings.Default.Production_ScriptsLocation = tbScriptsLocation.Text;
            Properties.Settings.Default.Save();
        }


        private void UserControl_Initialized(object sender, EventArgs e)
        {
            bool bSave = false;
            if ((tbFirmwareLocation.Text.ToCharArray().Count() == 0))
            {
                tbFirmwareLocation.Text = Constants.ApplicationPath + "Resources\\Firmware\\";
                bSave = true;
            }
            if ((tbScriptsLocation.Text.ToCharArray().Count() == 0))
            {
                tbScriptsLocation.Text = Constants.ApplicationPath + "Resources\\Scripts\\";
                bSave = true;
            }
            // Saves only when at least one default was filled in.
            if (bSave)
            {
                SaveGlobalSettings();
            }
        }
    }
}
