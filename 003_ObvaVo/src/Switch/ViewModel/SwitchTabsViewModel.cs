/*
 * Holds the selected main tab and the selected sub-tab of each tab group, and exposes each one
 * both as its enum and as an int cast of it for index-based binding. Every selection setter also
 * raises SelectedTabToolTip, so the help text is rebuilt from the current main and sub-tab pair.
 * The constructor sets starting tabs and listens to the multi-switch view model. When its
 * "Products" property changes, UpdateSelectedTab steers the user to Troubleshooting, to
 * Setup/Zones, or leaves the tab as it is, and then picks the first product. SaveCurrentTab and
 * RestoreCurrentTab keep one saved main tab.
 */
using System;
using System.Linq;

namespace ObvaVo.Switch.ViewModel
{
    public class SwitchTabsViewModel : BasicViewModel
    {
        /// <summary>
        /// Supplies the Products, Zones, SwitchSettingsOptions and SelectedSwitchProduct that
        /// UpdateSelectedTab reads and writes.
        /// </summary>
        public MultiSwitchViewModel Msvm { get; set; }

        private EMelveViaTabs _SelectedMainTab { get; set; }
        public EMelveViaTabs SelectedMainTab 
        { 
            get { return _SelectedMainTab; }
            // SelectedMainTabInt and SelectedTabToolTip have no storage of their own and are
            // computed from this field, so they must be re-announced here or bound controls would
            // show stale values.
            set { _SelectedMainTab = value; NotifyPropertyChanged("SelectedMainTab"); NotifyPropertyChanged("SelectedMainTabInt"); NotifyPropertyChanged("SelectedTabToolTip"); }
        }
        /// <summary>
        /// The casts in both directions do no range check. An int with no matching named value is
        /// stored as it is, and the tooltip then falls through to the "No topic" text.
        /// </summary>
        public int SelectedMainTabInt { get { return (int)SelectedMainTab; } set { SelectedMainTab = (EMelveViaTabs)value; } }

        private ESetupTabs _SelectedSetupTab { get; set; }
        public ESetupTabs SelectedSetupTab
        {
            get { return _SelectedSetupTab; }
            set { _SelectedSetupTab = value; NotifyPropertyChanged("SelectedSetupTab"); NotifyPropertyChanged("SelectedSetupTabInt"); NotifyPropertyChanged("SelectedTabToolTip"); }
        }
        /// <summary>
        /// Sub-tab selections are kept separately from the main tab and are not reset when the main
        /// tab changes, so returning to a group shows its last sub-tab and that sub-tab's help
        /// text.
        /// </summary>
        public int SelectedSetupTabInt { get { return (int)SelectedSetupTab; } set { SelectedSetupTab = (ESetupTabs)value; } }

        private ERoutingTabs _SelectedRoutingTab { get; set; }
        public ERoutingTabs SelectedRoutingTab
        {
            get { return _SelectedRoutingTab; }
            set { _SelectedRoutingTab = value; NotifyPropertyChanged("SelectedRoutingTab"); NotifyPropertyChanged("SelectedRoutingTabInt"); NotifyPropertyChanged("SelectedTabToolTip"); }
        }
        public int SelectedRoutingTabInt { get { return (int)SelectedRoutingTab; } set { SelectedRoutingTab = (ERoutingTabs)value; } }

        private EStatusTabs _SelectedStatusTab { get; set; }
        public EStatusTabs SelectedStatusTab
        {
            get { return _SelectedStatusTab; }
            set { _SelectedStatusTab = value; NotifyPropertyChanged("SelectedStatusTab"); NotifyPropertyChanged("SelectedStatusTabInt"); NotifyPropertyChanged("SelectedTabToolTip"); }
        }
        public int SelectedStatusTabInt { get { return (int)SelectedStatusTab; } set { SelectedStatusTab = (EStatusTabs)value; } }
        
        private ESettingsTabs _SelectedSettingsTab { get; set; }
        public ESettingsTabs SelectedSettingsTab
        {
            get { return _SelectedSettingsTab; }
            set { _SelectedSettingsTab = value; NotifyPropertyChanged("SelectedSettingsTab"); NotifyPropertyChanged("SelectedSettingsTabInt"); NotifyPropertyChanged("SelectedTabToolTip"); }
        }
        public int SelectedSettingsTabInt { get { return (int)SelectedSettingsTab; } set { SelectedSettingsTab = (ESettingsTabs)value; } }

        private ETroubleShootingTabs _SelectedTroubleShootingTab { get; set; }
        public ETroubleShootingTabs SelectedTroubleShootingTab
        {
            get { return _SelectedTroubleShootingTab; }
            set { _SelectedTroubleShootingTab = value; NotifyPropertyChanged("SelectedTroubleShootingTab"); NotifyPropertyChanged("SelectedTroubleShootingTabInt"); NotifyPropertyChanged("SelectedTabToolTip"); }
        }
        public int SelectedTroubleShootingTabInt { get { return (int)SelectedTroubleShootingTab; } set { SelectedTroubleShootingTab = (ETroubleShootingTabs)value; } }

        private EAboutTab _SelectedAboutTab { get; set; }
        public EAboutTab SelectedAboutTab
        {
            get { return _SelectedAboutTab; }
            set { _SelectedAboutTab = value; NotifyPropertyChanged("SelectedAboutTab"); NotifyPropertyChanged("SelectedAboutTabInt"); NotifyPropertyChanged("SelectedTabToolTip"); }
        }
        public int SelectedAboutTabInt { get { return (int)SelectedAboutTab; } set { SelectedAboutTab = (EAboutTab)value; } }

        
        /// <summary>
        /// Rebuilt on every get by a nested switch: first on the main tab, then on that group's
        /// sub-tab. For example, Setup with Zones returns the zone text, while Setup with any
        /// sub-tab value that has no case reaches the inner break and then the fallback string.
        /// </summary>
        public string SelectedTabToolTip
        {
            get
            {
                switch (SelectedMainTab)
                {
                    case EMelveViaTabs.Setup:
                        switch (SelectedSetupTab)
                        {
                            case ESetupTabs.Connections:
                                return @"Configure in this Tab how you want to connect to a switch." + Environment.NewLine +
                                       @"It is possible to connect using a serial COM port or Ethernet" + Environment.NewLine +
                                       @"The application can also try to scan all serial ports or" + Environment.NewLine +
                                       @"a range or IP addresses to find a switch." + Environment.NewLine +
                                       @"To determine the exact IP settings of a switch, you can connect using a serial port" + Environment.NewLine +
                                       @"and then go to the 'Settings -> Ethernet' tab." + Environment.NewLine +
                                       @"From there you can use the current address or set your own IP address.";
                            case ESetupTabs.Switches:
                                return @"If you have more than one switches, you can organize the links that are used to 'bridge'" + Environment.NewLine +
                                       @"two switches together." + Environment.NewLine +
                                       @"It is also possible to name each switch in this page.";
                            case ESetupTabs.Zones:
                                return @"To be able to route switches, there must be at least 1 'Sources' zone and 1 'Destination' zone." + Environment.NewLine +
                                       @"Then, you can assign ports to a specific zone by selecting the zone and then by clicking on the port numbers" + Environment.NewLine +
                                       @"A port can only be in one zone.";
                            case ESetupTabs.Ports:
                                return @"The tab is used to give a user friendly name and/or description to each ports on the switch";
                            case ESetupTabs.Presets:
                                return @"Once a switch has been routed as desired, it is possible to save the whole routing configuration into presets." + Environment.NewLine +
                                       @"A preset can be selected from this tab or from the 'Routing' tab (in the lower section).";
                        }
                        // Each inner break is reached only when the sub-tab has no case; it exits
                        // to the shared fallback below.
                        break;
                    case EMelveViaTabs.About:
                        switch (SelectedAboutTab)
                        {
                            case EAboutTab.General:
                                return @"General (non switch specific) information.";
                            case EAboutTab.Switch:
                                return @"Switch specific information.";
                        }
                        break;
                    case EMelveViaTabs.Routing:
                        switch (SelectedRoutingTab)
                        {
                            case ERoutingTabs.Routing:
                                return @"This is the main tab that is used for switch routing" + Environment.NewLine +
                                       @"To be able to do any routing, a source zone and a destination zone must have been created." + Environment.NewLine +
                                       @"Finally, there must be at least one port in a source zone and one port in a destination zone." + Environment.NewLine +
                                       @"To route, simply select a source port (video source) and press the -> arrow." + Environment.NewLine +
                                       @"Then select or unselect any destination port(s) (syncs) which you want to route or unroute" + Environment.NewLine +
                                       @"Finally, press Take to apply changes." + Environment.NewLine +
                                       @"From this tab, you can also apply any preset you would habe saved in the 'Setup->Presets' tab";
                            case ERoutingTabs.Rs232:
                                return @"This is the main tab that is used for switch RS-232 routing" + Environment.NewLine +
                                       @"To be able to do any routing, a zone with at least one port must have been created." + Environment.NewLine +
                                       @"To route RS-232 messages from the COM2 (located at the back of the switch)," + Environment.NewLine +
                                       @"select or unselect any port(s) which you want the RS-232 to route to." + Environment.NewLine +
                                       @"Finally, press Take to apply changes.";
                        }
                        break;
                    case EMelveViaTabs.Settings:
                        switch (SelectedSettingsTab)
                        {
                            case ESettingsTabs.General:
                                return @"In this tab, you can modify switch general settings";
                            case ESettingsTabs.Serial:
                                return @"In this tab, you can setup each COM port of the switch." + Environment.NewLine +
                                       @"COM-1 and COM-2 are behind the switch. COM-F1 is behind the switch" + Environment.NewLine +
                                       @"COM-Internal is used by the touchscreen (if present) and can't be modified.";
                            case ESettingsTabs.Ethernet:
                                return @"In this tab, you can setup the ethernet settings of the switch and enable/disable DHCP." + Environment.NewLine +
                                       @"Note that if you are already connected Ethernet using DHCP, you are limited to what can be changed.";
                            case ESettingsTabs.USB:
                                return @"In this tab, you can setup the ethernet settings of the switch using a USB connection between the PC and the switch.";
                        }
                        break;
                    case EMelveViaTabs.Status:
                        switch (SelectedStatusTab)
                        {
                            case EStatusTabs.Fans:
                                return @"In this tab you can monitor fans rpm.";
                            case EStatusTabs.Temperature:
                                return @"In this tab you can monitor temperature of switch components (Power Supplies, Backplane, I/O cards)";
                            case EStatusTabs.Voltage:
                                return @"In this tab you can monitor switch voltages from the Power Supply";
                        }
                        break;
                    case EMelveViaTabs.Troubleshooting:
                        switch (SelectedTroubleShootingTab)
                        {
                            case ETroubleShootingTabs.Log:
                                return @"All log information is save in a log file that can be opened from this tab. One log is created per day." + Environment.NewLine +
                                       @"From the 'Settings -> General' section, it is possible to manage log files duration.";
                            case ETroubleShootingTabs.UpdateFirmware:
                                return @"In this tab you can update the firmware of different switch components (Backplane FPGA, Micro-Controller, I/O Card)";
                        }
                        break;
                }
                // This fallback also covers a main tab value that has no case in the outer switch.
                return "No topic found on the current selection.";
            }
        }


        /// <summary>
        /// The starting tabs are assigned through the setters, so notifications fire before any
        /// binding listens. Sub-tabs not set here keep their enum's zero value.
        /// </summary>
        public SwitchTabsViewModel(MultiSwitchViewModel msvm)
        {
            Msvm = msvm;

            // Troubleshooting/Log is chosen so the tooltip has text and the user has somewhere
            // useful to land before any product is known.
            SelectedMainTab = EMelveViaTabs.Troubleshooting;
            SelectedRoutingTab = ERoutingTabs.Routing;
            SelectedTroubleShootingTab = ETroubleShootingTabs.Log;

            // The handler compares the property name as a string, so it reacts only when Msvm
            // raises exactly "Products"; every other change notification is ignored.
            Msvm.PropertyChanged += delegate(object s, System.ComponentModel.PropertyChangedEventArgs arg)
            {
                if(arg.PropertyName == "Products")
                {
                    UpdateSelectedTab();   
                }
            };
        }

        /// <summary>
        /// There is a single saved slot: a second SaveCurrentTab overwrites the first.
        /// RestoreCurrentTab before any save sets the zero value of EMelveViaTabs.
        /// </summary>
        private EMelveViaTabs BackupTab { get; set; }
        public void SaveCurrentTab()
        {
            BackupTab = SelectedMainTab;
        }
        public void RestoreCurrentTab()
        {
            // Restoring goes through the setter, so the int mirror and tooltip are refreshed. Only
            // the main tab is restored; sub-tab choices are whatever they currently are.
            SelectedMainTab = BackupTab;
        }
        /// <summary>
        /// Applies a priority order: with no products go to Troubleshooting; else with no zones go
        /// to Setup/Zones; else go to Setup/Zones if any zone in the current switch mode has no
        /// ports; otherwise keep the current tab.
        /// </summary>
        private void UpdateSelectedTab()
        {
            // Count() from LINQ enumerates the sequence, so this works for any IEnumerable that
            // Products exposes.
            if (Msvm.Products.Count() == 0)
            {
                SelectedMainTab = EMelveViaTabs.Troubleshooting;
            }
            else if (Msvm.Zones.Count() == 0)
            {
                SelectedMainTab = EMelveViaTabs.Setup;
                SelectedSetupTab = ESetupTabs.Zones;
            }
            else
            {
                // Only zones whose ZoneMode equals the current SwitchMode are checked. The first
                // empty one redirects and stops the loop. Empty zones of another mode do not
                // redirect, and if none match, the main tab is left unchanged.
                foreach (ZoneViewModel zone in Msvm.Zones)
                {
                    if ((zone.ZoneMode == Msvm.SwitchSettingsOptions.SwitchMode) && (zone.Ports.Count() == 0))
                    {
                        SelectedMainTab = EMelveViaTabs.Setup;
                        SelectedSetupTab = ESetupTabs.Zones;
                        break;
                    }
                }
            }

            // Product selection runs after whichever tab branch was taken and does not depend on
            // it. It picks index 0 when there is at least one product and clears the selection
            // when there are none.
            if (Msvm.Products.Count() > 0)
            {
                Msvm.SelectedSwitchProduct = Msvm.Products[0];
            }
            else
            {
                Msvm.SelectedSwitchProduct = null;
            }
        }
        
    }
}
