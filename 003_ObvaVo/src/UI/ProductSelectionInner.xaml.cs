using System.Management;
using System.Windows;
using System.Windows.Controls;


namespace ObvaVo.UI
{
    /// <summary>
    /// Interaction logic for ProductSelectionInner.xaml
    /// </summary>
    public partial class ProductSelectionInner : UserControl
    {

        public ProductSelectionInner()
        {
            // Creates buttonRefresh and cbSelectedLandeNex; both fields stay null until this
            // runs.
            InitializeComponent();
        }

    }
}
