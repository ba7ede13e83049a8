/*
 * Checks a serial number typed into the RS-232 override text box and, if it passes, stores it on
 * the current product's RS-232 settings through the view model taken from DataContext. Every
 * rejection or success is reported by assigning a new entry to the view model's logger.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ObvaVo.SydaLix.ViewModel;

namespace ObvaVo.UI
{
    /// <summary>
    /// Logique d'interaction pour RS232SettingsControl.xaml
    /// </summary>
    public partial class Rs232SettingsControl : UserControl
    {
        private ValvalinViewModel Mvm
        {
            // Null when DataContext is unset or not a ValvalinViewModel; the click handler then
            // does nothing.
            get { 
                return DataContext as ValvalinViewModel; }
        }

        public Rs232SettingsControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The checks run in order and stop at the first failure: view model, then selected
        /// product, then empty text, then exact length.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (Mvm==null) return;

            if (Mvm.CurrentProduct == null)
            {
                Mvm.Logger.Log = new LogEntry("RS-232", LogEntryStatus.Warning,"No product selected");
                return;
            }

            string inputText = tbRs232AddressOverride.Text ;

            if(inputText.Count()==0)
            {
                Mvm.Logger.Log = new LogEntry("RS-232", LogEntryStatus.Warning,"Please enter a non-null serial number");
                return;
            }

            // Length counts UTF-16 characters, so "ABC" (3) is rejected while any 16-character
            // string is accepted, whatever its characters.
            if(inputText.Count()!=16)
            {
                Mvm.Logger.Log = new LogEntry("RS-232", LogEntryStatus.Warning,"Please enter a 16 characters serial number.");
                return;
            }

            Mvm.CurrentProduct.Rs232Settings.SerialNumber =inputText;
            Mvm.Logger.Log = new LogEntry("RS-232", LogEntryStatus.Ok,"RS-232 address changed to '{0}'!",inputText);
        }
    }
}
