/*
 * Hosts an editor view for EDID data whose bindings read from an Edid object set as the
 * DataContext, and moves data between two forms of that object. RefreshUiFromBin builds a fresh
 * Edid from the text in tbBinaryEdidData, parses it and binds it, while RefreshBinFromUi asks the
 * bound Edid to regenerate its data and raw string and then rebinds it so the displayed fields
 * update. The four bool dependency properties all default to false, and their change callbacks
 * have no body, so setting them here only stores the value.
 */
using System.Windows;
using System.Windows.Controls;

namespace ObvaVo.UI
{
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using ObvaVo;

    /// <summary>
    /// Interaction logic for EdidViewer.xaml
    /// </summary>
    public partial class EdidViewer : UserControl
    {
        #region Dependency properties
        #region ShowBasicTab dependency property
        /// <summary>
        /// Registered as a bool with default false; the callback passed in the metadata runs on
        /// each value change but does nothing.
        /// </summary>
        public static DependencyProperty ShowBasicTabProperty = DependencyProperty.Register(
            "ShowBasicTab",
            typeof(bool),
            typeof(EdidViewer),
            new FrameworkPropertyMetadata(false, OnShowBasicTabChanged));

        private static void OnShowBasicTabChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
        }

        public bool ShowBasicTab
        {
            get { return (bool)GetValue(ShowBasicTabProperty); }
            set { SetValue(ShowBasicTabProperty, value); }
        }
        #endregion

        #region ShowExtendedTab dependency property
        public static DependencyProperty ShowExtendedTabProperty = DependencyProperty.Register(
            "ShowExtendedTab",
            typeof(bool),
            typeof(EdidViewer),
            new FrameworkPropertyMetadata(false, OnShowExtendedTabChanged));

        private static void OnShowExtendedTabChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
        }

        public bool ShowExtendedTab
        {
            get { return (bool)GetValue(ShowExtendedTabProperty); }
            set { SetValue(ShowExtendedTabProperty, value); }
        }
        #endregion

        #region ShowBasicBinaryTab dependency property
        public static DependencyProperty ShowBasicBinaryTabProperty = DependencyProperty.Register(
            "ShowBasicBinaryTab",
            typeof(bool),
            typeof(EdidViewer),
            new FrameworkPropertyMetadata(false, OnShowBasicBinaryTabChanged));

        private static void OnShowBasicBinaryTabChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
        }

        public bool ShowBasicBinaryTab
        {
            get { return (bool)GetValue(ShowBasicBinaryTabProperty); }
            set { SetValue(ShowBasicBinaryTabProperty, value); }
        }
        #endregion

        #region ReadOnly dependency property
        /// <summary>
        /// Follows the same pattern as the tab flags: default false and a change callback with no
        /// body.
        /// </summary>
        public static DependencyProperty ReadOnlyProperty = DependencyProperty.Register(
            "ReadOnly",
            typeof(bool),
            typeof(EdidViewer),
            new FrameworkPropertyMetadata(false, new PropertyChangedCallback(OnReadOnlyChanged)));

        private static void OnReadOnlyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
        }

        public bool ReadOnly
        {
            get { return (bool)GetValue(ReadOnlyProperty); }
            set { SetValue(ReadOnlyProperty, value); }
        }
        #endregion
        #endregion

        #region Constructors
        public EdidViewer()
        {
            InitializeComponent();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Replaces the bound object with a new Edid rather than updating the old one, so any edits
        /// held only in the previous DataContext are dropped.
        /// </summary>
        public void RefreshUiFromBin()
        {
            // Parse runs before the assignment so that the bindings see the parsed fields the
            // first time they read the new object.
            Edid modifiedEdid = new Edid(tbBinaryEdidData.Text);
            modifiedEdid.Parse();
            this.DataContext = modifiedEdid;
        }

        /// <summary>
        /// Works in the opposite direction from RefreshUiFromBin by keeping the same Edid instance
        /// and regenerating its data from the current field values.
        /// </summary>
        public void RefreshBinFromUi()
        {
            // A null DataContext or an object of any other type makes this a no-op.
            if (!(this.DataContext is Edid)) return;

            Edid edidToModify = (Edid)this.DataContext;

            // Generate runs before GenerateRawEdidString, and both run before the rebind so that
            // the bindings read the updated values.
            edidToModify.Generate();
            edidToModify.GenerateRawEdidString();

            // Setting the DataContext to the same reference raises no change notification, so it
            // is cleared first to force every binding to re-read the object.
            this.DataContext = null;
            this.DataContext = edidToModify;
        }

        #endregion
    }
}
