using System.Windows;
using System.Windows.Controls;

namespace ObvaVo.UI
{
	/// <summary>
	/// Interaction logic for FirmwareInjectorControl.xaml
	/// </summary>
	public partial class FirmwareInjectorControl : UserControl
	{
		public FirmwareInjectorControl()
		{
			// Loads the XAML layout, which holds only an empty Grid.
			this.InitializeComponent();
		}
	}
}
