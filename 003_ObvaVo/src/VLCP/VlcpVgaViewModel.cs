/*
 * Exposes a VGA video module to the VLCP view. It wraps the core module's Video object, forwards
 * its version, panel list and current panel as bindable properties, and maps command names to
 * module calls that take the background worker. Selecting a panel takes two steps: setting
 * CurrentPanelIndex only changes the module's current panel, and the "SelectPanel" command then
 * sends that panel and resets the module.
 */
using System.ComponentModel;
using System.Linq;

namespace ObvaVo.VLCP
{
    public class VlcpVgaViewModel : VlcpModuleViewModel
    {
        #region Construction and Destruction
        public VlcpVgaViewModel(VlcpViewModel vvm, VlcpDeviceViewModel device, CoreModule coreModule)
            : base(vvm,device, coreModule)
        {
            // The as cast yields null when Video is not a VlcpVgaModule.
            Vga = coreModule.Video as VlcpVgaModule;
        }
        #endregion //Construction and Destruction

        #region Public Properties
        private VlcpVgaModule Vga { get; set; }
        public string Version { get { return Vga.Version; } }
        public AsyncObservableCollection<string> SupportedPanels
        {
            get
            {
                // Filled from the module only while the collection is empty. Once it holds items,
                // panels the module reports later do not appear, and a module with no panels is
                // queried again on every read.
                if (_SupportedPanels.Count() == 0)
                {
                    foreach (var panelName in Vga.SupportedPanels)
                    {
                        _SupportedPanels.Add(panelName);
                    }
                }
                return _SupportedPanels;
            }
        }

        public int CurrentPanelIndex
        { 
            get { return Vga.CurrentPanel; }
            set
            {
                Vga.CurrentPanel = value;
                // Raised after the module is updated, so bound views read back the value the
                // module now holds.
                this.NotifyPropertyChanged("CurrentPanelIndex");
            }
        }
        #endregion //Public Properties

        #region Private Attributes
        private AsyncObservableCollection<string> _SupportedPanels = new AsyncObservableCollection<string>();
        #endregion //Private Attributes

        #region Implemented Abstract Properties and Methods
        public override bool Supported { get { return true; } }
        public override string ModuleName { get { return "VGA Module"; } }
        protected override void RefreshData(BackgroundWorker bw)
        {
            Vga.Refresh(bw);
        } 
        #endregion //Implemented Abstract Properties and Methods

        #region Public Current Methods
        protected override void ApplyCommand(string commandName, BackgroundWorker bw)
        {
            // Command names not listed here are ignored without error.
            switch (commandName)
            {
                case "SelectPanel":
                    {
                        Vga.SelectPanel(Vga.CurrentPanel, bw);
                        // A reset follows every panel selection.
                        Vga.Reset(bw);
                        break;
                    }
                case "Reset":
                    {
                        Vga.Reset(bw);
                        break;
                    }
                case "ResetNvRam":
                    {
                        Vga.ResetNvRam(bw);
                        break;
                    }
                case "DoPhaseAdjust":
                    {
                        Vga.DoPhaseAdjust(bw);
                        break;
                    }
            }
           
        }
        #endregion //Public Current Methods

        #region Not Supported Methods
        /// <summary>
        /// Resetting data is not offered for this module, and this method always throws.
        /// </summary>
        protected override void ResetData(BackgroundWorker bw)
        {
            throw new System.NotSupportedException();
        }
        #endregion //Not Supported Methods

        /// <summary>
        /// Raises change notices for all three bindable properties so bound views read them again;
        /// SupportedPanels still returns its cached list.
        /// </summary>
        public override void RefreshProperties()
        {
            NotifyPropertyChanged("Version");
            this.NotifyPropertyChanged("SupportedPanels");
            this.NotifyPropertyChanged("CurrentPanelIndex");
        }
    }
}
