/*
 * WPF user control whose constructor loads its XAML-defined layout through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace ObvaVo.UI
{
    public partial class SerialNumberEditorControl : UserControl
    {
        public SerialNumberEditorControl()
        {
            InitializeComponent();
        }
    }
}
