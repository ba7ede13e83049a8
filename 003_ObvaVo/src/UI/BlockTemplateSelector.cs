/*
 * Chooses the WPF template for a descriptor block from its runtime type, using five template
 * properties usually set in XAML. The type checks run in order and the first match wins. Any other
 * item, or a block of an unlisted type, gets null, which leaves the choice to WPF's default.
 */
using System.Windows;
using System.Windows.Controls;

namespace ObvaVo.UI
{
    public class BlockTemplateSelector : DataTemplateSelector
    {
        public DataTemplate MonitorNameTemplate { get; set; }
        public DataTemplate SerialNumberTemplate { get; set; }
        public DataTemplate MonitorRangeTemplate { get; set; }
        public DataTemplate DetailedTimingsTemplate { get; set; }
        public DataTemplate CustomDataTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is DescriptorBlock)
            {
                DescriptorBlock v = item as DescriptorBlock;
                if (v is MonitorNameBlock)
                    return MonitorNameTemplate;
                if (v is SerialnumberBlock)
                    return SerialNumberTemplate;
                if (v is MonitorRangeLimitsBlock)
                    return MonitorRangeTemplate;
                if (v is DetailedTimingBlock)
                    return DetailedTimingsTemplate;
                if (v is ASCIIStringBlock)
                    return CustomDataTemplate;
            }
            return null;
        }
    }
}
