/*
 * The main window builds the shared ValvalinViewModel when it loads and exposes it through a
 * static property, so other controls such as the footer can reach it. If that construction throws
 * a SwitchException, a message is shown and the application exits. On close, the window's state
 * and size are copied into Msvm and Terminate is run. F11 toggles a borderless window.
 */
using System;
using System.Windows;
using System.Windows.Input;
using ObvaVo;
using ObvaVo.SydaLix.ViewModel;
using ObvaVo.Switch;
using MagUIScreenTouch.Controls;

namespace MagUIScreenTouch {
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window {
        /// <summary>
        /// The style to restore when leaving borderless mode. It is set on load and refreshed each
        /// time F11 enters borderless mode.
        /// </summary>
        private WindowStyle InitialStyle;

        public static Exception InitError { get; set; }
        public static ValvalinViewModel Mvm { get; set; }

        public MainWindow() {
            InitializeComponent();
        }

        void Window_Loaded(object sender, RoutedEventArgs arg) {
            try {
                // Only SwitchException is caught here. It is stored in InitError and reported
                // below.
                Mvm = new ValvalinViewModel(false, true);
                InitialStyle = this.WindowStyle;
                DataContext = Mvm;
            }
            catch (SwitchException ex) {
                InitError = ex;
            }
            // InitError is static and publicly settable, so a value assigned before load also
            // causes the message and shutdown.
            if (InitError != null) {
                MessageBox.Show(
                    InitError.Message,
                    "PelriRex",
                    MessageBoxButton.OK
                    );
                Application.Current.Shutdown();
            }
        }

        void Window_Closed(object sender, EventArgs e) {
            // Mvm stays null if construction failed, so saving state and Terminate are both
            // skipped.
            if (Mvm != null) {
                if (Mvm.Msvm != null) {
                    Mvm.Msvm.WindowState = this.WindowState;
                    // The int casts drop fractions, so a width of 1024.6 is saved as 1024.
                    Mvm.Msvm.Width = (int)this.Width;
                    Mvm.Msvm.Height = (int)this.Height;
                }
                Mvm.Terminate.Execute(null);
            }
        }

        // F11: toggle full screen mode (has practical effect only for adjusting a new window location
        // before closing the application.
        private void mainWindow_KeyUp(object sender, KeyEventArgs arg) {
            if (arg.Key == Key.F11)
                if (this.WindowStyle == WindowStyle.None)
                    this.WindowStyle = InitialStyle;
                else {
                    // The current style is saved just before going borderless, so a style changed
                    // since load is the one restored.
                    InitialStyle = this.WindowStyle;
                    this.WindowStyle = WindowStyle.None;
                }
        }
    }
}
