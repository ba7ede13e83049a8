using System.Windows.Controls;

namespace ObvaVo.UI
{
    /// <summary>
    /// Interaction logic for EdidUploaderControl.xaml
    /// </summary>
    public partial class EdidUploaderControl : UserControl
    {
        public EdidUploaderControl()
        {
            // Builds the XAML tree; until then the btUploadEdid field stays null.
            InitializeComponent();
        }
    }
}
