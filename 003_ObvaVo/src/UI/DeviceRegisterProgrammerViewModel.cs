/*
 * Lets the user pick one hardware component of the current product and read or write its register
 * through a RegisterEditorViewModel. Selecting a component wraps it in a RegisterData and a new
 * editor, then immediately triggers a read. The three override properties edit fields of that
 * RegisterData as hexadecimal text. Whenever Mvm reports a new CurrentProduct, the component list
 * is rebuilt on the UI dispatcher and the previous selection is restored by name, while OldAddress
 * carries the register address across the change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace ObvaVo.UI
{
    public class DeviceRegisterProgrammerViewModel : BasicViewModel
    {
        public ObvaVo.SydaLix.ViewModel.ValvalinViewModel Mvm { get; set; }
        RegisterData RegData { get; set; }

        public RegisterEditorViewModel RegisterEditor { get; set; }

        private bool _IsEnabled { get; set; }

        /// <summary>
        /// Are the controls enabled
        /// </summary>
        public bool IsEnabled
        {
            get { return _IsEnabled; }
            // Notifies on every assignment, even when the value is unchanged.
            set
            {
                _IsEnabled = value;
                NotifyPropertyChanged("IsEnabled");
            }
        }

        /// <summary>
        /// Components (devices) visible on the dropdown list
        /// </summary>
        public AsyncObservableCollection<HardwareComponent> Components { get; set; }

        private HardwareComponent _SelectedComponent { get; set; }

        /// <summary>
        /// Address of the last register shown, so a newly selected component opens at the same
        /// address; it stays 0 until a RegisterData exists.
        /// </summary>
        private int OldAddress { get; set; }
        /// <summary>
        /// The selected component of the Components collection
        /// </summary>
        public HardwareComponent SelectedComponent
        {
            get
            {                
                return _SelectedComponent;
            }
            // There is no equality check, so assigning the same component again still rebuilds
            // RegData and the editor and rereads the register.
            set
            {
                if (RegData != null)
                {
                    // Read from the outgoing RegData before it is replaced below.
                    OldAddress = RegData.Address;
                }
                _SelectedComponent = value;
                if (_SelectedComponent == null)
                {
                    // With no component both are null, which makes the override getters return
                    // "--".
                    RegData = null;
                    RegisterEditor = null;
                }
                else
                {                    
                    // Create register info class to be able to use the existing register view
                    RegData = new RegisterData("Register", "", _SelectedComponent, OldAddress, new Dictionary<int, string>());

                    // Create view model for the register editor
                    RegisterEditor = new RegisterEditorViewModel(Mvm, RegisterEditorViewModel.EBitsLayoutType.Horizontal, // bits layout
                        true, // show hexadecimal editor
                        true, // show checkboxes in bits editor
                        RegData);
                }
                // The override properties read from RegData, so they are renotified together with
                // the editor after the swap.
                NotifyPropertyChanged("SelectedComponent");
                NotifyPropertyChanged("IoCardOverride");
                NotifyPropertyChanged("ComponentAddressOverride");
                NotifyPropertyChanged("InterfaceOverride");
                NotifyPropertyChanged("RegisterEditor");

                // Runs after the notifications, so the view is already bound to the new editor
                // when its read starts.
                if (value!=null)
                {
                    // Execute read functionality
                    RegisterEditor.Read.Execute(null);
                }
            }
        }

        /// <summary>
        /// IO Card value (in hexadecimal value)
        /// </summary>
        public string IoCardOverride
        {
            get
            {
                if (RegData == null) {
                    return "--";
                }
                return RegData.IoCardIndexOverride.ToString("X");
            }
            set
            {   
                int number = 0;
                // HexNumber accepts bare hex digits only: "1A" stores 26 and the getter shows it
                // back as "1A". Input such as "0x1A" or an empty string fails to parse, leaves the
                // stored value unchanged and logs an error.
                if(int.TryParse(value, System.Globalization.NumberStyles.HexNumber, null, out number))
                {
                    RegData.IoCardIndexOverride = number;
                    NotifyPropertyChanged("IoCardOverride");
                }
                else
                {
                    Mvm.Logger.Log = new LogEntry("RegisterProg", LogEntryStatus.Error, "Invalid value: {0}", value);
                }
                // Raised whether or not parsing succeeded.
                NotifyPropertyChanged("IsComponentValid");
            }
        }

        /// <summary>
        /// Component address value (in hexadecimal value)
        /// </summary>
        public string ComponentAddressOverride
        {
            get
            {
                if (RegData == null) {
                    return "--";
                }
                return RegData.ComponentAddressOverride.ToString("X");
            }
            set
            {
                int number = 0;
                if(int.TryParse(value, System.Globalization.NumberStyles.HexNumber, null, out number))
                {
                    RegData.ComponentAddressOverride = number;
                    NotifyPropertyChanged("ComponentAddressOverride");
                }
                else
                {
                    Mvm.Logger.Log = new LogEntry("RegisterProg", LogEntryStatus.Error, "Invalid value: {0}", value);
                }
                NotifyPropertyChanged("IsComponentValid");
            }
        }

        /// <summary>
        /// Interface value (in hexadecimal value)
        /// </summary>
        public string InterfaceOverride
        {
            get
            {
                if (RegData == null) {
                    return "--";
                }
                return RegData.ComponentInterfaceOverride.ToString("X");
            }
            set
            {
                int number = 0;
                if (int.TryParse(value, System.Globalization.NumberStyles.HexNumber, null, out number))
                {
                    RegData.ComponentInterfaceOverride = number;
                    NotifyPropertyChanged("InterfaceOverride");
                }
                else
                {
                    Mvm.Logger.Log = new LogEntry("RegisterProg", LogEntryStatus.Error, "Invalid value: {0}", value);
                }
                NotifyPropertyChanged("IsComponentValid");
            }
        }

        /// <summary>
        /// Lock object that serialises RefreshComponents, so two product-change callbacks cannot
        /// interleave clearing and refilling Components.
        /// </summary>
        object RefreshToken = new object();

        /// <summary>
        /// View model constructor
        /// </summary>
        /// <param name="mvm"></param>
        public DeviceRegisterProgrammerViewModel(ObvaVo.SydaLix.ViewModel.ValvalinViewModel mvm)
        {
            Mvm = mvm;
            Components = new AsyncObservableCollection<HardwareComponent>();
            // Goes through the setter while RegData is still null, so nothing is read and
            // RegisterEditor stays null.
            SelectedComponent = null;

            // Update components has to be done only when a Landenex is plugged (not when the device is blind i.e. no product plugged)
            Mvm.PropertyChanged += (s, arg) =>
            {
                if (arg.PropertyName == "CurrentProduct")
                {
                    // The update is marshalled to the application dispatcher because it changes
                    // bound properties and the Components collection.
                    Application.Current.Dispatch(() =>
                    {
                        // The controls are enabled only while a product is present.
                        IsEnabled = Mvm.CurrentProduct == null? false : true;
                        RefreshComponents();
                    });                    
                }
            };
        }

        /// <summary>
        /// Populates the dropdown box with HW components of the selected landenex.
        /// </summary>
        void RefreshComponents()
        {
            // Stays null when there is no product or the product lists no components, which clears
            // the selection.
            HardwareComponent backupComp = null;
            lock (RefreshToken)
            {
                // Save info about currently selected component
                string backupName = null;
                if (SelectedComponent != null)
                {
                    backupName = SelectedComponent.Name;
                }
                Components.Clear();

                // Get the list of devices
                if (Mvm.CurrentProduct != null)
                {
                    foreach (HardwareComponent comp in Mvm.CurrentProduct.HardwareComponents)
                    {
                        Components.Add(comp);
                    }

                    // Restore previous selection 
                    if (backupName != null)
                    {
                        // Matching is by Name. For example, with "X" selected and a new product
                        // listing A and X, X is selected again; if the new list has no X, the next
                        // step falls back to A.
                        backupComp = Components.FirstOrDefault(item => item.Name == backupName);
                    }
                    // ...or select first
                    if (backupComp == null && Components.Count() > 0)
                    {
                        backupComp = Components[0];
                    }

                }
                // Assigning through the setter rebuilds the editor and reads the register, or
                // clears both when backupComp is null.
                SelectedComponent = backupComp;
            }
        }
    }
}
