/*
 * Chooses the WPF data template for a module view by the module's EMagUIModule id. The template
 * properties must be set before first use. On its first call, SelectTemplate builds the
 * id-to-template dictionary, copying the property values as they are at that moment. It then looks
 * up the ID of the MagUiModule shown in the container. Several ids share one template, and ids
 * without an entry get no template.
 */
namespace ObvaVo 
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using ObvaVo.SydaLix.ViewModel;
    using ObvaVo.Modules;

    public class ModuleTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Built once, so template properties changed after the first SelectTemplate call are not
        /// seen unless CreateDictionary runs again.
        /// </summary>
        private Dictionary<EMagUIModule, DataTemplate> ModuleFromId;

        public DataTemplate InformationModuleTemplate { get; set; }
        public DataTemplate InfoTimingsTemplate { get; set; }
        public DataTemplate VlcpModuleTemplate { get; set; }
        public DataTemplate BasicIoModuleTemplate { get; set; }
        public DataTemplate ComponentsModuleTemplate{ get; set; }

        public DataTemplate ScriptsModuleTemplate { get; set; }
        public DataTemplate SerialNumberTemplate { get; set; }
        public DataTemplate EdidEditorModuleTemplate { get; set; }
        public DataTemplate FirmwareUpdateModuleTemplate { get; set; }
        public DataTemplate FirmwareUpdateSvnTemplate { get; set; }
        public DataTemplate AdvancedFirmwareUpdateModuleTemplate { get; set; }

        public DataTemplate ProductionModuleTemplate { get; set; }        
        public DataTemplate PackagingModuleTemplate { get; set; }
        public DataTemplate SerialCommModuleTemplate { get; set; }

        public DataTemplate ValvalinControlModuleTemplate { get; set; }
        public DataTemplate SwitchUsbSettingsModuleTemplate { get; set; }

        public DataTemplate SpiCreationModuleTemplate { get; set; }
        public DataTemplate MfpCreationModuleTemplate { get; set; }
        public DataTemplate FileInjectorModuleTemplate { get; set; }
        public DataTemplate FirmwareUpdateScalerTemplate { get; set; }
        public DataTemplate FirmwareUpdateVgaTemplate { get ; set ; }


        public void CreateDictionary()
        {
            ModuleFromId = new Dictionary<EMagUIModule, DataTemplate>();
            ModuleFromId[EMagUIModule.Information]= InformationModuleTemplate;
            // DeviceInfo reuses the Information template. FirmwareDev, SpiTester, AutomatedScripts
            // and SwitchConfig below likewise reuse another module's template.
            ModuleFromId[EMagUIModule.DeviceInfo] = InformationModuleTemplate;
            ModuleFromId[EMagUIModule.TimingsInfo] = InfoTimingsTemplate;
            ModuleFromId[EMagUIModule.VLCP] = VlcpModuleTemplate;
            ModuleFromId[EMagUIModule.FirmwareDev] = BasicIoModuleTemplate;
            ModuleFromId[EMagUIModule.BasicIO] = BasicIoModuleTemplate;
            ModuleFromId[EMagUIModule.Components] = ComponentsModuleTemplate;
            ModuleFromId[EMagUIModule.EdidEditor] = EdidEditorModuleTemplate;
            ModuleFromId[EMagUIModule.SpiTester] = AdvancedFirmwareUpdateModuleTemplate;
            ModuleFromId[EMagUIModule.Scripts] = ScriptsModuleTemplate;
            ModuleFromId[EMagUIModule.FirmwareUpdate] = FirmwareUpdateModuleTemplate;
            ModuleFromId[EMagUIModule.FirmwareUpdateSvn] = FirmwareUpdateSvnTemplate;
            ModuleFromId[EMagUIModule.Production] = ProductionModuleTemplate;
            ModuleFromId[EMagUIModule.AutomatedScripts] = ProductionModuleTemplate;
            ModuleFromId[EMagUIModule.SerialNumber] = SerialNumberTemplate;
            // This explicit null entry makes SelectTemplate return null for this id, the same
            // result as an id with no entry.
            ModuleFromId[EMagUIModule.FirmwareFilesCreation] = null;
            ModuleFromId[EMagUIModule.SpiCreation] = SpiCreationModuleTemplate;
            ModuleFromId[EMagUIModule.MfpCreation] = MfpCreationModuleTemplate;
            ModuleFromId[EMagUIModule.Packaging] = PackagingModuleTemplate;
            ModuleFromId[EMagUIModule.SerialCommunication] = SerialCommModuleTemplate;
            ModuleFromId[EMagUIModule.SwitchConfig] = ValvalinControlModuleTemplate;
            ModuleFromId[EMagUIModule.ValvalinControl] = ValvalinControlModuleTemplate;
            ModuleFromId[EMagUIModule.SwitchUsb] = SwitchUsbSettingsModuleTemplate;
            ModuleFromId[EMagUIModule.FirmwareUpdateScaler] = FirmwareUpdateScalerTemplate;
            ModuleFromId[EMagUIModule.FirmwareUpdateVga] = FirmwareUpdateVgaTemplate;
            ModuleFromId[EMagUIModule.FileInjection] = FileInjectorModuleTemplate;
            
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (ModuleFromId == null)
            {
                CreateDictionary();
            }
            
            // The item argument is not consulted; the module is read from the container instead.
            // The container must be a ContentPresenter, since its Content is read without a null
            // check.
            ContentPresenter presenter = container as ContentPresenter;
            if (!(presenter.Content is MagUiModule))
            {
                // Returning null from a template selector means no template is chosen, so WPF
                // presents the content in its default way.
                return null;
            }
            EMagUIModule objId = ((presenter.Content) as MagUiModule).ID;
            if (!ModuleFromId.ContainsKey(objId))
            {
                return null;
            }
            return ModuleFromId[objId];
        }
    }
}
