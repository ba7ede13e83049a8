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
			this.InitializeComponent();
		}
	}
}
