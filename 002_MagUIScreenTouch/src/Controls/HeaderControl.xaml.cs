/*
 * A header button that toggles the Windows on-screen keyboard. If any osk process is running, all
 * of them are killed; otherwise osk.exe is started through the shell.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace MagUIScreenTouch.Controls
{
    /// <summary>
    /// Interaction logic for HeaderControl.xaml
    /// </summary>
    public partial class HeaderControl : UserControl
    {
        /// <summary>
        /// Imports the kernel32 function that turns off WOW64 file system redirection for the
        /// calling thread, returning the previous state through ptr.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool Wow64DisableWow64FsRedirection(ref IntPtr ptr);


        public HeaderControl()
        {
            InitializeComponent();
        }

        private void btToggleKeyboard_Click(object sender, RoutedEventArgs e) {
            var processes = Process.GetProcessesByName("osk");
            // Any count above zero means the keyboard is showing, so every matching instance is
            // killed, not just the first.
            if (processes.Count() > 0) {
                foreach (var process in processes) {
                    process.Kill();
                }
            }
            else {
                // UseShellExecute lets the shell find osk.exe by name, with no full path.
                var pi = new ProcessStartInfo { FileName = "osk.exe", UseShellExecute = true };
                Process p = new Process();
                p.StartInfo = pi;
                p.Start();
            }
        }
    }
}
