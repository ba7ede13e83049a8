/*
 * Sets up the switch main tab. It loads SwitchSettings.xml from the application's Resources\Switch
 * folder into the "Settings" XmlDataProvider resource, rooted at the SwitchSettings element. It
 * also registers a dispatcher shutdown handler that runs the MultiSwitchViewModel's save-settings
 * and save-aliases commands.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using ObvaVo.Switch.ViewModel;

namespace ObvaVo.UI.Switch
{
    public partial class SwitchMainTab : UserControl
    {
        public SwitchMainTab()
        {
            InitializeComponent();

            //set the path to the Switches settings file.
            System.Windows.Data.XmlDataProvider dp = TryFindResource("Settings") as System.Windows.Data.XmlDataProvider;
            // If the resource or the file is missing, the provider is left untouched and no
            // settings are loaded.
            if (dp != null && File.Exists(Constants.ApplicationPath + "Resources\\Switch\\SwitchSettings.xml"))
            {
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                doc.Load(Constants.ApplicationPath + "Resources\\Switch\\SwitchSettings.xml");
                dp.Document = doc;
                dp.XPath = "SwitchSettings";
            }

            //when the application is closed then we force the save settings method in the view model.
            this.Dispatcher.ShutdownStarted += (s, e) =>
                {
                    // The type is checked when shutdown starts, so the data context current at
                    // that moment is saved; any other type skips both saves.
                    if (DataContext is MultiSwitchViewModel)
                    {
                        (DataContext as MultiSwitchViewModel).SaveSettingsCommand.Execute(null);
                        (DataContext as MultiSwitchViewModel).SaveAliasesCommand.Execute(null);
                    }
                };
        }
    }
}
