/*
 * Lets the user click a port's status circle in the preset preview to make that port the preset's
 * selected source. Clicks on anything other than an Ellipse bound to a PortPresetInfoViewModel are
 * ignored.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using ObvaVo.Switch.ViewModel;

namespace ObvaVo.UI.Switch
{
    /// <summary>
    ///     Interaction logic for PresetsSelectionPreview.xaml
    /// </summary>
    public partial class PresetsSelectionPreview : UserControl
    {
        public PresetsSelectionPreview()
        {
            InitializeComponent();
        }

        public void sourceStatusCircle_MouseLeftButtonUp(Object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Ellipse ellipse = sender as Ellipse;
            if (ellipse == null)
                return;
            PortPresetInfoViewModel vm = ellipse.DataContext as PortPresetInfoViewModel;
            if (vm == null)
                return;
            // Ports that are not active as a source cannot be selected, so the click is ignored.
            if (!vm.IsActiveAsSource)
                return;

            vm.Row.Preset.CurrentlySelectedSourcePort = vm;
        }
    }
}
