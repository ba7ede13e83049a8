/*
 * Chooses which DataTemplate displays a device view model by looking up the product type of its
 * device. The four template properties are read into a lookup table the first time a template is
 * requested. Any content that is not a VlcpDeviceViewModel gets no template, and so does any
 * product type without a table entry.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;

namespace ObvaVo.VLCP
{
    /// <summary>
    /// A ContentTemplateSelector derived class used to display specific devices.
    /// </summary>
    public class DeviceTemplateSelector : DataTemplateSelector
    {
        public DataTemplate NotSupportedTemplate { get; set; }
        public DataTemplate UnknownTemplate { get; set; }
        public DataTemplate VGCoreTemplate { get; set; }
        public DataTemplate MatrixTemplate { get; set; }


        /// <summary>
        /// Filled by CreateDictionary from the template properties as they stand at that moment, so
        /// a template property set after the first SelectTemplate call is not seen until
        /// CreateDictionary runs again.
        /// </summary>
        Dictionary<VlcpDevice.EProductType, DataTemplate> DeviceFromId;
        public void CreateDictionary()
        {
            this.DeviceFromId = new Dictionary<VlcpDevice.EProductType, DataTemplate>();
            this.DeviceFromId[VlcpDevice.EProductType.NotSupported] = this.NotSupportedTemplate;
            this.DeviceFromId[VlcpDevice.EProductType.Unknown] = this.UnknownTemplate;
            this.DeviceFromId[VlcpDevice.EProductType.CORE] = this.VGCoreTemplate;
            this.DeviceFromId[VlcpDevice.EProductType.VGM] = this.MatrixTemplate;
        }
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // make sure the dictionnary is created
            if (this.DeviceFromId == null)
            {
                this.CreateDictionary();
            }

            // get content presenter (parent that display this child)
            ContentPresenter p = container as ContentPresenter;
            // The content of the presenter is tested, not the item argument, and any other content
            // type yields a null template.
            if (p.Content is VlcpDeviceViewModel == false)
            {
                return (null);
            }


            // A type outside the four mapped values, or a mapped one whose template property was
            // left null, ends in a null template.
            VlcpDevice.EProductType Type = (p.Content as VlcpDeviceViewModel).Device.ProductType;
            // display based on ID
            if (this.DeviceFromId.ContainsKey(Type) == false)
            {
                return (null);
            }

            return (this.DeviceFromId[Type]);
        }
    }
}
