namespace ObvaVo.UI
{
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Register exerciser control.
    /// </summary>
    public partial class RegisterEditor : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the RegisterEditor class.
        /// </summary>
        public RegisterEditor()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Event that attempts to perform a read operation through a key event in the address box.
        /// </summary>
        private void Address_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Keys do nothing unless the data context is a RegisterEditorViewModel. Handled is
            // never set, so the text box still receives every key.
            if (DataContext is RegisterEditorViewModel)
            {
                RegisterEditorViewModel editor = (RegisterEditorViewModel)DataContext;

                // Return is acted on at key up, so a read runs once per press rather than once for
                // each auto-repeated key down.
                if (e.Key == Key.Return)
                {
                    editor.Read.Execute(null);
                }
            }
        }

        /// <summary>
        /// Event that performs unique key event functions in the address box.
        /// </summary>
        private void Address_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (DataContext is RegisterEditorViewModel)
            {
                RegisterEditorViewModel editor = (RegisterEditorViewModel)DataContext;

                // Arrows are acted on at key down, which repeats while held, so holding Up or Down
                // keeps stepping the address.
                if (e.Key == Key.Up)
                {
                    editor.IncrementAddress.Execute(null);
                }
                else if (e.Key == Key.Down)
                {
                    editor.DecrementAddress.Execute(null);
                }
            }
        }

        /// <summary>
        /// Event that attempts to perform a write operation through a key event in the value box.
        /// </summary>
        private void Value_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (DataContext is RegisterEditorViewModel)
            {
                RegisterEditorViewModel editor = (RegisterEditorViewModel)DataContext;

                if (e.Key == Key.Return)
                {
                    editor.Write.Execute(null);
                }
            }
        }

        /// <summary>
        /// Event that performs unique key event functions in the value box.
        /// </summary>
        private void Value_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (DataContext is RegisterEditorViewModel)
            {
                RegisterEditorViewModel editor = (RegisterEditorViewModel)DataContext;

                // This steps the value the same way the address box steps the address.
                if (e.Key == Key.Up)
                {
                    editor.IncrementValue.Execute(null);
                }
                else if (e.Key == Key.Down)
                {
                    editor.DecrementValue.Execute(null);
                }
            }
        }
    }
}
