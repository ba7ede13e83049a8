/*
 * Code-behind for a WPF user control that loads its XAML layout in the constructor and filters key
 * presses in its text boxes, letting UiLayoutHelper.IsKeyValid decide for each key whether the
 * keystroke is swallowed.
 */
namespace ObvaVo.UI.Switch
{
    using System;
    using System.CodeDom.Compiler;
    using System.Windows;
    using System.Windows.Controls;
    using System.Runtime.CompilerServices;
    using System.Windows.Markup;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for ConnectionToSwitchViaEternet.xaml
    /// </summary>
    public partial class ConnectionToSwitchViaEternet : UserControl
    {
        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public ConnectionToSwitchViaEternet()
        {
            InitializeComponent();
        }
        #endregion

        private void AllowOnlyNumeric(object sender, KeyEventArgs e)
        {
            TextBox senderTextBox = sender as TextBox;

            // The result goes straight into e.Handled, so a true result stops the key from
            // reaching the text box; a string Tag such as "3" is parsed and passed as 3, any other
            // Tag passes 0.
            e.Handled = UiLayoutHelper.IsKeyValid(senderTextBox.Text, e.Key, senderTextBox.Tag is String?Int32.Parse((String)senderTextBox.Tag):0);
        }
    }
}
