/*
 * Builds the editable selection for one packaging template. The constructor reads the available
 * menus, options, scripts and automated scripts from PackagingOptions and marks each one selected
 * according to the PackagingTemplate, wrapping each in a PackageItemViewModel that remembers its
 * initial state. Three list commands select all, clear all or restore those defaults, depending on
 * a string parameter. CreatePackage writes the menu and each flag back into PackagingOptions by
 * index and asks it to build the package. This relies on each view-model list having been built in
 * the same order and with the same count as its data list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.IO;

namespace ObvaVo.SydaLix.ViewModel
{
    /// <summary>
    /// One checkable entry in an option or script list; Default holds the initial selection so a
    /// "reset" can restore it.
    /// </summary>
    public class PackageItemViewModel : BasicViewModel
    {
        /// <summary>
        /// Whether the item is selected by default or not
        /// </summary>
        public Boolean Default { get; set; }

        /// <summary>
        /// Backing store only; changes must go through IsSelected to raise the notification.
        /// </summary>
        private Boolean _IsSelected { get; set; }

        /// <summary>
        /// Whether the item is selected
        /// </summary>
        public Boolean IsSelected { 
            get{
                return _IsSelected;
            }
            set
            {
                _IsSelected = value;
                NotifyPropertyChanged("IsSelected");
            }
        }

        private String _Name { get; set; }

        /// <summary>
        /// The name of the option
        /// </summary>
        public String Name
        {
            get
            {
                return _Name;
            }
            set
            {
                _Name = value;
                NotifyPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">Name of the option or the script</param>
        /// <param name="isSelected">Whether it is selected or not</param>
        public PackageItemViewModel(String name, Boolean isSelected)
        {
            Name = name;
            IsSelected = isSelected;
            // Default is copied once here, so later changes to IsSelected never move the reset
            // target.
            Default = IsSelected;
        }
    }

    public class PackageTemplateViewModel : BasicViewModel
    {
        public PackagerViewModel Pvm { get; set; }
        /// <summary>
        /// Read in the constructor and written back by CreatePackage; its Available lists must keep
        /// the count and order they had when this view model was built.
        /// </summary>
        private PackagingOptions Data { get; set; }
        private PackagingTemplate PackageTemplate { get; set; }

        public String Name
        {
            get
            {
                return PackageTemplate.Name;
            }
            set
            {
                PackageTemplate.Name = value;
                NotifyPropertyChanged("Name");
            }
        }
        /// <summary>
        /// This class never assigns FileName; whoever creates the view model must set it before
        /// CreatePackage runs.
        /// </summary>
        public String FileName { get; set; }
        /// <summary>
        /// Holds lowercased copies of the menu names, while SelectedMenu starts as the template's
        /// layout name unchanged, so the two can differ in case.
        /// </summary>
        public AsyncObservableCollection<String> AvailableMenus { get; set; }
        private String _SelectedMenu { get; set; }
        public String SelectedMenu
        {
            get
            {
                return _SelectedMenu;
            }
            set
            {
                _SelectedMenu = value;
                NotifyPropertyChanged("SelectedMenu");
            }
        }
        public System.Collections.ObjectModel.ObservableCollection<PackageItemViewModel> Options { get; set; }
        public System.Collections.ObjectModel.ObservableCollection<PackageItemViewModel> Scripts { get; set; }
        public System.Collections.ObjectModel.ObservableCollection<PackageItemViewModel> AutomatedScripts { get; set; }

        private RelayCommand _SelectAllOptions;
        public System.Windows.Input.ICommand SelectAllOptions
        {
            get
            {
                if (_SelectAllOptions == null)
                {
                    _SelectAllOptions = new RelayCommand(
                        param =>
                        {
                            foreach (PackageItemViewModel option in this.Options)
                            {
                                // A parameter that is not one of the strings "true", "false" or
                                // "reset", including a non-string or null, matches no case, and
                                // the loop changes nothing. For example, "reset" on an item that
                                // started selected and was later cleared selects it again.
                                switch (param as String)
                                {
                                    case "true":
                                        option.IsSelected = true;
                                        break;
                                    case "false":
                                        option.IsSelected = false;
                                        break;
                                    case "reset":
                                        option.IsSelected = option.Default;
                                        break;
                                }
                            }
                        },
                        param => true
                    );
                }
                return _SelectAllOptions;
            }
        }

        private RelayCommand _SelectAllScripts;
        public System.Windows.Input.ICommand SelectAllScripts
        {
            get
            {
                if (_SelectAllScripts == null)
                {
                    _SelectAllScripts = new RelayCommand(
                        param =>
                        {
                            // Same three-way handling as for Options, applied to the Scripts list.
                            foreach (PackageItemViewModel option in this.Scripts)
                            {
                                switch (param as String)
                                {
                                    case "true":
                                        option.IsSelected = true;
                                        break;
                                    case "false":
                                        option.IsSelected = false;
                                        break;
                                    case "reset":
                                        option.IsSelected = option.Default;
                                        break;
                                }
                            }
                        },
                        param => true
                    );
                }
                return _SelectAllScripts;
            }
        }

        private RelayCommand _SelectAllAutomatedScripts;
        public System.Windows.Input.ICommand SelectAllAutomatedScripts
        {
            get
            {
                if (_SelectAllAutomatedScripts == null)
                {
                    _SelectAllAutomatedScripts = new RelayCommand(
                        param =>
                        {
                            // Same three-way handling, applied to the AutomatedScripts list.
                            foreach (PackageItemViewModel option in this.AutomatedScripts)
                            {
                                switch (param as String)
                                {
                                    case "true":
                                        option.IsSelected = true;
                                        break;
                                    case "false":
                                        option.IsSelected = false;
                                        break;
                                    case "reset":
                                        option.IsSelected = option.Default;
                                        break;
                                }
                            }
                        },
                        param => true
                    );
                }
                return _SelectAllAutomatedScripts;
            }
        }

        private RelayCommand _CreatePackage;
        public System.Windows.Input.ICommand CreatePackage
        {
            get
            {
                if (_CreatePackage == null)
                {
                    _CreatePackage = new RelayCommand(
                        param =>
                        {
                            //If input is true, we have a request to create a package with selection as given by the user
                            //Any other input means we have a request to create a package with the saved selection (as defined in the package template
                            Boolean createWithEditSelection = (param is Boolean) && (Boolean)param == true;
                            // The edited menu and flags must be copied into Data before
                            // CreatePackage, which receives only the file name and the mode flag.
                            Data.SelectedMenu = this.SelectedMenu;
                            // Each loop is bounded by the Data count and indexes the matching
                            // view-model list, which the constructor filled with exactly one entry
                            // per data item, in order.
                            for (int i = 0; i < Data.AvailableOptions.Count(); i++)
                                Data.AvailableOptions[i].Value = Options[i].IsSelected;
                            for (int i = 0; i < Data.AvailableScripts.Count(); i++)
                                Data.AvailableScripts[i].Value = Scripts[i].IsSelected;
                            for (int i = 0; i < Data.AvailableAutomatedScripts.Count(); i++)
                                Data.AvailableAutomatedScripts[i].Value = AutomatedScripts[i].IsSelected;
                            Data.CreatePackage(this.FileName, createWithEditSelection);
                        },
                        param => true
                    );
                }
                return _CreatePackage;
            }
        }

        public PackageTemplateViewModel(PackagerViewModel pvm, PackagingOptions data, PackagingTemplate packageTemplate)
        {
            this.Pvm = pvm;
            this.Data = data;
            this.PackageTemplate = packageTemplate;

            // The null lists are replaced on the template object itself so that the Find calls
            // below always have a list to search.
            if (packageTemplate.Scripts == null)
                packageTemplate.Scripts = new List<PackageTemplateScript>();
            if (packageTemplate.AutomScripts == null)
                packageTemplate.AutomScripts = new List<PackageTemplateAutomScript>();
            AvailableMenus = new AsyncObservableCollection<string>();
            foreach (String menu in data.AvailableMenus)
                AvailableMenus.Add(menu.ToLower());

            SelectedMenu = packageTemplate.MenuLayout.Name;
            Options = new System.Collections.ObjectModel.ObservableCollection<PackageItemViewModel>();
            foreach (MyKeyValuePair<String, Boolean> pair in data.AvailableOptions)
            {
                PackageTemplateOption option;
                // Find takes the first Misc entry that matches. The entry "Switch" matches keys
                // containing a fixed product phrase, "Packages Templates" matches keys containing
                // "Packaging", and any other entry matches when the key contains its name,
                // case-sensitively. For example, a key "Packaging tool" is matched by "Packages
                // Templates". An option with no matching entry starts unselected.
                option = packageTemplate.Misc.Find(item =>
                {
                    switch (item.Name)
                    {
                        case "Switch":
                            return pair.Key.Contains("Valvalin Control software");
                        case "Packages Templates":
                            return pair.Key.Contains("Packaging");
                        default:
                            return pair.Key.Contains(item.Name);
                    }
                });
                if (option != null)
                    Options.Add(new PackageItemViewModel(pair.Key, option.Show));
                else
                    Options.Add(new PackageItemViewModel(pair.Key, false));
            }

            // Only an exact "All" forces every script to be selected. Otherwise a script takes the
            // Show flag of the template entry whose name matches it ignoring case, and scripts
            // with no entry start unselected.
            Boolean isSelectAllScriptsOn = packageTemplate.AttScripts == "All";
            Scripts = new System.Collections.ObjectModel.ObservableCollection<PackageItemViewModel>();
            foreach (MyKeyValuePair<string, bool> pair in data.AvailableScripts)
            {
                PackageTemplateScript script = packageTemplate.Scripts.Find(item => String.Compare(pair.Key, item.Name, true) == 0);
                if (script != null)
                    Scripts.Add(new PackageItemViewModel(pair.Key, isSelectAllScriptsOn || script.Show));
                else
                    Scripts.Add(new PackageItemViewModel(pair.Key, isSelectAllScriptsOn));
            }

            // Same rule for automated scripts, driven by AttAutomScripts and AutomScripts.
            Boolean isSelectAllAutomatedScriptsOn = packageTemplate.AttAutomScripts == "All";
            AutomatedScripts = new System.Collections.ObjectModel.ObservableCollection<PackageItemViewModel>();
            foreach (MyKeyValuePair<string, bool> pair in data.AvailableAutomatedScripts)
            {
                PackageTemplateAutomScript script = packageTemplate.AutomScripts.Find(item => String.Compare(pair.Key, item.Name, true) == 0);
                if (script != null)
                    AutomatedScripts.Add(new PackageItemViewModel(pair.Key, isSelectAllAutomatedScriptsOn || script.Show));
                else
                    AutomatedScripts.Add(new PackageItemViewModel(pair.Key, isSelectAllAutomatedScriptsOn));
            }

            // The folder path is joined by plain concatenation, so where it lands depends on
            // whether ApplicationPath ends with a separator. Any failure while creating the folder
            // is swallowed, and construction still completes.
            if (!Directory.Exists(Constants.ApplicationPath + "Packages"))
            {
                try
                {
                    Directory.CreateDirectory(Constants.ApplicationPath + "Packages");
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
