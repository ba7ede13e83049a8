/*
 * Base view model for one node of a module tree. Each node holds its ID, a localized Name, a
 * Parent and a child Modules collection, plus IsBusy and ProgressStatus for derived modules to
 * report work. Selecting a node makes it the CurrentModule, expands it and collapses its siblings.
 * CurrentModule lives in a static field, so all nodes share it, and each assignment also saves an
 * ID to application settings.
 */
using System;
using System.Linq;
using System.Text;
using ObvaVo.Localization;
using System.Windows;
using Microsoft.Win32;
using System.Reflection;
using Ionic.Zip;

namespace ObvaVo.SydaLix.ViewModel
{
    public class MagUiModule : BasicViewModel
    {
        //============ VIEW MODEL FIELDS & PROPERTIES ===============
        public ValvalinViewModel Mvm { get; protected set; }

        //============ MODULE FIELDS & PROPERTIES ===============
        private EMagUIModule _ID { get; set; }
        public EMagUIModule ID
        {
            get { return _ID; }
            set
            {
                _ID = value;
                NotifyPropertyChanged("ID");
            }
        }

        private string _Name { get; set; }
        public string Name
        {
            get { return _Name; }
            set
            {
                _Name = value;
                NotifyPropertyChanged("Name");
            }
        }

        /// <summary>
        /// The backing field is static, so every instance reads and writes the same current module.
        /// The saved setting is the ID of the instance whose setter runs. When the setter is
        /// reached through IsSelected, that is the module just selected. Settings are saved on
        /// every assignment.
        /// </summary>
        private static MagUiModule _CurrentModule { get; set; }
        public MagUiModule CurrentModule
        {
            get { return _CurrentModule; }
            set
            {
                _CurrentModule = value;
                Properties.Settings.Default.InitialMagUIModule = ID.ToString();
                Properties.Settings.Default.Save();
                NotifyPropertyChanged("CurrentModule");
            }
        }

        private AsyncObservableCollection<MagUiModule> _Modules { get; set; }
        public AsyncObservableCollection<MagUiModule> Modules
        {
            get { return _Modules; }
            set
            {
                _Modules = value;
                NotifyPropertyChanged("Modules");
            }
        }

        private bool _ShowDestination { get; set; }
        public bool ShowDestination
        {
            get { return _ShowDestination; }
            set
            {
                _ShowDestination = value;
                NotifyPropertyChanged("ShowDestination");
            }
        }

        private bool _IsExpanded { get; set; }
        public bool IsExpanded
        {
            get { return _IsExpanded; }
            set
            {
                _IsExpanded = value;
                NotifyPropertyChanged("IsExpanded");
            }
        }

        private bool _IsSelected { get; set; }
        public bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                _IsSelected = value;
                // Selecting a node makes it the shared current module. Deselecting leaves
                // CurrentModule unchanged.
                if (IsSelected)
                    CurrentModule = this;


                //Logic to prevent multiple selection across grand-father/father/son
                IsExpanded = IsSelected;
                // Siblings are only collapsed, not deselected, so their IsSelected values stay as
                // they were. This block also runs when the value is false, so deselecting a node
                // still collapses its siblings.
                if (Parent != null)
                {
                    foreach (MagUiModule module in Parent.Modules)
                    {
                        if (module != this)
                            module.IsExpanded = false;
                    }
                }
                NotifyPropertyChanged("IsSelected");
            }
        }

        private bool _IsBusy { get; set; }
        public bool IsBusy
        {
            get { return _IsBusy; }
            set
            {
                _IsBusy = value;
                NotifyPropertyChanged("IsBusy");
            }
        }

        private int _ProgressStatus { get; set; }
        public int ProgressStatus
        {
            get { return _ProgressStatus; }
            set
            {
                _ProgressStatus = value;
                NotifyPropertyChanged("ProgressStatus");
            }
        }

        private MagUiModule _Parent { get; set; }
        public MagUiModule Parent
        {
            get { return _Parent; }
            set
            {
                _Parent = value;
                NotifyPropertyChanged("Parent");
            }
        }

        public override string ToString()
        {
            // Example: a module with three children prints "ID (Name) -> 3". Modules must be
            // non-null, which the constructor ensures.
            return string.Format("{0} ({1}) -> {2}", ID, Name, Modules.Count());
        }

        public MagUiModule(ValvalinViewModel mvm, MagUiModule parent, EMagUIModule id, bool isSelected = false, bool isExpanded = false)
        {
            Mvm = mvm;
            Parent = parent;
            ID = id;
            // ResourceManager.GetString returns null when the resource has no entry for the enum
            // name. In that case the enum text itself becomes the name.
            Name = LocMainWindow.ResourceManager.GetString(id.ToString());
            if (Name == null)
                Name = ID.ToString();

            // Assigning IsSelected runs its setter, which sets IsExpanded to false and collapses
            // any children already in Parent.Modules. Parent therefore has to be set before this
            // line, as it is above.
            IsExpanded = false;
            IsSelected = false;

            Modules = new AsyncObservableCollection<MagUiModule>();
        }

        /// <summary>
        /// Select a choosen module (through Tree view)
        /// </summary>
        /// <param name="module">Module to select</param>
        public void SelectModule(EMagUIModule module)
        {
            // Selection goes through the static MagUiModulesFactory, so it does not depend on
            // which instance this is called on.
            MagUiModulesFactory.SelectModule(module);
        }
    }
}
