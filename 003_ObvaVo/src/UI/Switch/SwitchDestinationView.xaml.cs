/*
 * Code-behind for a WPF user control that copies list-box selections into the MultiSwitchViewModel
 * held as its DataContext. A selection in the source list sets
 * DestinationTabOptions.SelectedPortFrom. A selection or click in the destination list sets PortTo
 * and derives PortFrom through the view model's SourcePort. Every handler does nothing while
 * DataContext is null, and casts it to MultiSwitchViewModel and the selected item to
 * PortViewModel.
 */
using ObvaVo.Switch;
using ObvaVo.Switch.ViewModel;
using System.Windows.Controls;
using System.Windows.Input;

namespace ObvaVo.UI.Switch
{
    /// <summary>
    /// Interaction logic for SwitchDestinationView.xaml
    /// </summary>
    public partial class SwitchDestinationView : UserControl
    {
        public SwitchDestinationView()
        {
            InitializeComponent();
        }

        private void ListBox_SelectionSourceChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DataContext == null)
                return;
            MultiSwitchViewModel viewModel = (MultiSwitchViewModel)DataContext;

            ListBox listBox = (ListBox)sender;

            // SelectedItem is null when the selection is cleared, and the cast passes that null
            // through.
            PortViewModel listBoxSelectedPort = (PortViewModel)listBox.SelectedItem;
            viewModel.DestinationTabOptions.SelectedPortFrom = listBoxSelectedPort;
        }

        private void ListBox_SelectionDestinationChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateListBoxSelection(sender);
        }

        /// <summary>
        /// Reruns the update on a click, because SelectionChanged is not raised when the already
        /// selected item is clicked again.
        /// </summary>
        private void ListBox_MouseUp(object sender, MouseButtonEventArgs e)
        {
            UpdateListBoxSelection(sender);
        }

        private void UpdateListBoxSelection(object sender)
        {
            if (DataContext == null)
                return;
            MultiSwitchViewModel viewModel = (MultiSwitchViewModel)DataContext;

            ListBox listBox = (ListBox)sender;

            PortViewModel listBoxSelectedPort = (PortViewModel)listBox.SelectedItem;
            viewModel.DestinationTabOptions.PortTo = listBoxSelectedPort;
            // PortFrom is looked up from the chosen destination, not taken from the source list.
            viewModel.DestinationTabOptions.PortFrom = viewModel.SourcePort(listBoxSelectedPort);
        }
    }
}
