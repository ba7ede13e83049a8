using System.Windows;
using System.Windows.Controls;

namespace ObvaVo.UI
{
	/// <summary>
	/// Interaction logic for ProductInfoControl.xaml
	/// </summary>
	public partial class ProductInfoControl : UserControl
	{
		public ProductInfoControl()
		{
			// Loads the XAML layout; until then tbProductName and tbEEPROMVersion are null.
			this.InitializeComponent();
		}
	}
}
