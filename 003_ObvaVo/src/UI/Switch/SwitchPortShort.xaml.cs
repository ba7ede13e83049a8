/*
 * Code-behind for a WPF user control that shows one port. Its dependency properties let the host
 * set add and remove button visibility, a connector type and the add and remove commands. A button
 * click runs the matching command, with the control's DataContext as the parameter. The control
 * hides itself while it has no DataContext, and it checks this on load and whenever the inner grid
 * reports a data context change.
 */
using ObvaVo.Switch;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ObvaVo.UI.Switch
{
    /// <summary>
    /// Interaction logic for SwitchPortShort.xaml
    /// </summary>
    public partial class SwitchPortShort : UserControl
    {
        /// <summary>
        /// The registered name must match the CLR property name so that XAML bindings resolve. It
        /// defaults to Collapsed, so the button stays hidden unless the host sets the value.
        /// </summary>
        public static DependencyProperty ButtonRemoveVisibilityProperty = DependencyProperty.Register("ButtonRemoveVisibility", typeof(Visibility), typeof(SwitchPortShort), new FrameworkPropertyMetadata(Visibility.Collapsed, OnShowButtonRemoveChanged));

        public Visibility ButtonRemoveVisibility
        {
            get { return (Visibility)GetValue(ButtonRemoveVisibilityProperty); }
            set { SetValue(ButtonRemoveVisibilityProperty, value); }
        }

        /// <summary>
        /// The callback takes no action on change.
        /// </summary>
        private static void OnShowButtonRemoveChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
        }

        public static DependencyProperty ButtonAddVisibilityProperty = DependencyProperty.Register("ButtonAddVisibility", typeof(Visibility), typeof(SwitchPortShort), new FrameworkPropertyMetadata(Visibility.Collapsed, OnShowButtonAddChanged));

        public Visibility ButtonAddVisibility
        {
            get { return (Visibility)GetValue(ButtonAddVisibilityProperty); }
            set { SetValue(ButtonAddVisibilityProperty, value); }
        }

        private static void OnShowButtonAddChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// When no value is set, the connector type defaults to EPortConnector.Both.
        /// </summary>
        public static DependencyProperty PortTypeProperty = DependencyProperty.Register("PortType", typeof(EPortConnector), typeof(SwitchPortShort), new FrameworkPropertyMetadata(EPortConnector.Both, OnPortTypeChanged));

        public EPortConnector PortType
        {
            get { return (EPortConnector)GetValue(PortTypeProperty); }
            set { SetValue(PortTypeProperty, value); }
        }

        private static void OnPortTypeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// The default is null, so clicking the add button does nothing until a command is bound.
        /// </summary>
        public static readonly DependencyProperty AddCommandProperty = DependencyProperty.Register("AddCommand", typeof(ICommand), typeof(SwitchPortShort), new UIPropertyMetadata(null));

        public ICommand AddCommand
        {
            get { return (ICommand)GetValue(AddCommandProperty); }
            set { SetValue(AddCommandProperty, value); }
        }

        private void btAdd_Click(object sender, RoutedEventArgs e)
        {
            // CanExecute gets the same DataContext that Execute receives, so the command can
            // refuse a particular port.
            if (AddCommand != null && AddCommand.CanExecute(DataContext))
                AddCommand.Execute(DataContext);
        }

        public static readonly DependencyProperty RemoveCommandProperty = DependencyProperty.Register("RemoveCommand", typeof(ICommand), typeof(SwitchPortShort), new UIPropertyMetadata(null));

        public ICommand RemoveCommand
        {
            get { return (ICommand)GetValue(RemoveCommandProperty); }
            set { SetValue(RemoveCommandProperty, value); }
        }

        private void btRemove_Click(object sender, RoutedEventArgs e)
        {
            // This follows the same null and CanExecute guard as the add button.
            if (RemoveCommand != null && RemoveCommand.CanExecute(DataContext))
                RemoveCommand.Execute(DataContext);
        }

        public SwitchPortShort()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The handler is wired to the grid's DataContextChanged, but UpdateControlVisibility reads
        /// the control's own DataContext.
        /// </summary>
        private void gdContent_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateControlVisibility();
        }

        private void userControl_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateControlVisibility();
        }

        private void UpdateControlVisibility()
        {
            // Hidden rather than Collapsed keeps the control's layout space reserved, so nearby
            // items do not shift while there is no port to show.
            Visibility = (DataContext == null) ? Visibility.Hidden : Visibility.Visible;
        }
    }
}
