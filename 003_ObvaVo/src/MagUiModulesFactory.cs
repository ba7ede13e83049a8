/*
 * Builds the tree of UI modules from the application's Settings.xml and keeps a static
 * id-to-module lookup for selecting a module later. CreateModules first clears the lookup and
 * reads the window title and package text into static properties. It then turns the first
 * Settings/Module element into MagUiModule objects through AddModule, recursively, registering
 * each one by its EMagUIModule id. Finally it picks the starting module from the saved user
 * setting, falling back to Information, and SelectModule marks that module selected and expands
 * its ancestors. All state is static and shared, so each CreateModules call replaces the lookup
 * built by the previous one.
 */
namespace ObvaVo
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using ObvaVo.SydaLix.ViewModel;
    using ObvaVo.Modules;
    using System.Windows.Data;
    using ObvaVo.Properties;

    public class MagUiModulesFactory
    {
        /// <summary>
        /// Filled only by AddModule; when two elements share an id, the later one overwrites the
        /// earlier entry.
        /// </summary>
        public static Dictionary<EMagUIModule, MagUiModule> ModulesFinder = new Dictionary<EMagUIModule, MagUiModule>();
        public static string MagUIFlavor { get; set; }
        public static string PackageVersion { get; set;}

        /// <summary>
        /// Returns null when the element is not named Module, has no name attribute, or its name
        /// does not parse as an EMagUIModule.
        /// </summary>
        private static MagUiModule AddModule(ValvalinViewModel mvm, MagUiModule parent, XmlElement element)
        {
            if (element.Name != "Module")
            {
                return null;
            }
            MagUiModule mod = null;

            string name = ""; bool selected = false; bool expanded = false; bool showDestination = false;
            if (element.HasAttribute("name"))           { name = element.Attributes["name"].Value; }        else { return null; }
            // Flag attributes are compared case-insensitively to "true". "True" gives true, while
            // "yes", "1" or a missing attribute give false.
            if (element.HasAttribute("selected"))       { selected = element.Attributes["selected"].Value.ToLower() == "true"; }
            if (element.HasAttribute("expanded"))       { expanded = element.Attributes["expanded"].Value.ToLower() == "true"; }
            if (element.HasAttribute("showDestination")) { showDestination = element.Attributes["showDestination"].Value.ToLower() == "true"; }

            EMagUIModule id;
            bool resultParseId = Enum.TryParse<EMagUIModule>(name, out id);
            if (resultParseId == false) { return null; }

            // Only TimingsInfo gets the specialised view model subclass; every other id uses the
            // plain MagUiModule.
            if (id == EMagUIModule.TimingsInfo)
            {
                mod = new TimingsInfoViewModel(mvm, parent, id, selected, expanded);
            }
            else
            {
                mod = new MagUiModule(mvm, parent, id, selected, expanded);
            }
            mod.ShowDestination = showDestination;
            ModulesFinder[id] = mod;
            // Children are read only from Module elements nested inside a Modules element, and
            // other child nodes are skipped. Each child receives this module as its parent.
            for (XmlNode childnode = element.FirstChild; childnode != null; childnode = childnode.NextSibling)
            {
                if (childnode.Name == "Modules")
                {
                    for (XmlNode kids = childnode.FirstChild; kids != null; kids = kids.NextSibling)
                    {
                        if (kids.Name == "Module")
                        {
                            mod.Modules.Add(AddModule(mvm, mod, (XmlElement)kids));
                        }
                    }
                }
            }
            return mod;
        }

        public static MagUiModule CreateModules(ValvalinViewModel mvm)
        {
            ModulesFinder.Clear();
            String MagUiModulesFile = Constants.ApplicationPath + "Resources\\Settings\\Settings.xml";
            // Without the file, a lone MagUi root is returned, ModulesFinder stays empty and no
            // module is selected.
            if (!File.Exists(MagUiModulesFile)) { return new MagUiModule(mvm, null, EMagUIModule.MagUi, true, false); }

            XmlDataProvider settingsProvider = new XmlDataProvider();
            // Synchronous loading makes Refresh fill Data before it returns, so each query result
            // can be read on the very next line.
            settingsProvider.IsAsynchronous = false;
            settingsProvider.Source = new Uri(MagUiModulesFile);
            try
            {
                settingsProvider.XPath = "Settings/MainWindow/Title";
                settingsProvider.Refresh();
                ICollection myCollection1 = (ICollection)settingsProvider.Data;
                XmlElement MagUiObject1 = myCollection1.OfType<XmlElement>().FirstOrDefault();
                if (MagUiObject1 != null)
                {
                    MagUIFlavor = MagUiObject1.InnerText;
                }
                else
                {
                    // Used when the Title element is absent. A load or query error instead skips
                    // these assignments and is only logged.
                    MagUIFlavor = "Developpers";
                }

                settingsProvider.XPath = "Settings/MainWindow/Package";
                settingsProvider.Refresh();
                ICollection myCollection2 = (ICollection)settingsProvider.Data;
                XmlElement MagUiObject2 = myCollection2.OfType<XmlElement>().FirstOrDefault();
                if (MagUiObject2 != null)
                {
                    PackageVersion = MagUiObject2.InnerText;
                }
                else
                {
                    PackageVersion = "";
                }
            
            }
            catch (Exception ex)
            {
                mvm.Logger.Log = new LogEntry("Init", LogEntryStatus.Error, ex.Message);
            }


            try
            {
                settingsProvider.XPath = "Settings/Module";
                settingsProvider.Refresh();
            }
            catch (Exception ex)
            {
                mvm.Logger.Log = new LogEntry("Init", LogEntryStatus.Error, ex.Message);
            }

            ICollection myCollection = (ICollection)settingsProvider.Data;
            if (myCollection == null) { return new MagUiModule(mvm, null, EMagUIModule.MagUi, true, false); }
            MagUiModule root = null;
            // Only the first Settings/Module element becomes the root; any further ones are
            // ignored.
            foreach (object ob in myCollection)
            {
                root = AddModule(mvm, null, ob as XmlElement);
                break;
            }
            EMagUIModule id;
            // The saved setting is replaced with Information and saved when it does not parse, or
            // when it names a module missing from the loaded tree. The next start then begins from
            // a valid value.
            if (Enum.TryParse<EMagUIModule>(Settings.Default.InitialMagUIModule, out id) == false)
            {
                id = EMagUIModule.Information;
                Settings.Default.InitialMagUIModule = "Information";
                Settings.Default.Save();
            }
            if ((ModulesFinder.ContainsKey(id) == false))
            {
                id = EMagUIModule.Information;
                Settings.Default.InitialMagUIModule = "Information";
                Settings.Default.Save();
            }
            SelectModule(id);
            return root;
        }
        public static void SelectModule(EMagUIModule module)
        {
            // An unregistered id falls back to Information, which must then be in ModulesFinder or
            // the lookup below throws KeyNotFoundException.
            if ((ModulesFinder.ContainsKey(module) == false))
            {
                module = EMagUIModule.Information;
            }
            ObvaVo.SydaLix.ViewModel.MagUiModule mod = ModulesFinder[module];
            // Every collapsed ancestor up to the root is expanded so the selected module is
            // visible.
            for (ObvaVo.SydaLix.ViewModel.MagUiModule parent=mod.Parent ; parent !=null ; parent = parent.Parent)
            {
                if (parent.IsExpanded == false)
                {
                    parent.IsExpanded = true;
                }
            }
            mod.IsSelected = true; 
            
        }
    }
}
