/*
 * Chooses which WPF template shows an automation variable, based only on the variable's VarType.
 * Each template is a settable property. The selector compares VarType against a fixed list of
 * types with exact equality and returns the matching property, which is null if it was never
 * assigned. Anything that is not an AutomatisationVariable in a FrameworkElement container, or
 * whose type is not listed, gets null, so no template is selected here.
 */
using System.Windows;
using System.Windows.Controls;
using ObvaVo.Scripts;
using ObvaVo.Automatisation;
using System.IO;

namespace ObvaVo.UI
{
    public class VariableTemplateSelector : DataTemplateSelector
    {
        public DataTemplate BoolVariableTemplate { get; set; }
        public DataTemplate IntTextVariableTemplate { get; set; }
        public DataTemplate DestinationVariableTemplate { get; set; }
        public DataTemplate FirmwareTypeTemplate { get; set; }
        public DataTemplate FabricTypeTemplate { get; set; }
        public DataTemplate BrowseFileTypeTemplate { get; set; }
        public DataTemplate Voyager2xBlockTypeTemplate { get; set; }
        public DataTemplate Voyager4xBlockTypeTemplate { get; set; }
        public DataTemplate SwitchBlockTypeTemplate { get; set; }
        public DataTemplate IoCardBlockTypeTemplate { get; set; }
        public DataTemplate SerialNumberSourceTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            FrameworkElement element = container as FrameworkElement;

            // Both conditions must hold; a container that is not a FrameworkElement rejects even a
            // valid variable.
            if (element != null && item != null && item is AutomatisationVariable)
            {
                AutomatisationVariable variable = item as AutomatisationVariable;
                
                // Types are compared with ==, not IsAssignableFrom, so a derived type or a
                // nullable such as int? matches nothing and falls through to null.
                if (variable.VarType == typeof(bool))
                {
                    return BoolVariableTemplate;
                }
                else if (variable.VarType == typeof(int))
                {
                    // int, string and double all share IntTextVariableTemplate; only the type
                    // check differs.
                    return IntTextVariableTemplate;
                }
                else if (variable.VarType == typeof(string))
                {
                    return IntTextVariableTemplate;
                }
                else if (variable.VarType == typeof(double))
                {
                    return IntTextVariableTemplate;
                }
                else if (variable.VarType == typeof(EDestination))
                {
                    return DestinationVariableTemplate;
                }
                else if (variable.VarType == typeof(EFirmwareType))
                {
                    return FirmwareTypeTemplate;
                }
                else if (variable.VarType == typeof(EFabric))
                {
                    return FabricTypeTemplate;
                }
                else if( variable.VarType == typeof(System.IO.File))
                {
                     return BrowseFileTypeTemplate;
                }
                else if( variable.VarType == typeof(EVoyager2xBlockName))
                {
                    return Voyager2xBlockTypeTemplate;
                }
                else if( variable.VarType == typeof(EVoyager4xBlockName))
                {
                    return Voyager4xBlockTypeTemplate;
                }
                else if (variable.VarType == typeof(ESwitchBlockName))
                {
                    return SwitchBlockTypeTemplate;
                }
                else if (variable.VarType == typeof(ESwitchIoCardBlockName))
                {
                    return IoCardBlockTypeTemplate;
                }
                else if (variable.VarType == typeof(ESerialNumberSource))
                {
                    return SerialNumberSourceTemplate;
                }
            }

            // Reached for unmatched types as well as for the wrong kinds of item or container.
            return null;
        }
    }
}
