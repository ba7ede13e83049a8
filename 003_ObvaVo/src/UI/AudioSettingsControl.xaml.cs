using System.Windows;
using System.Windows.Controls;

namespace ObvaVo.UI
{
	/// <summary>
	/// Interaction logic for AudioSettingsControl.xaml
	/// </summary>
	public partial class AudioSettingsControl : UserControl
	{
		public AudioSettingsControl()
		{
			// Loads the XAML layout; the page is a single empty Grid.
			this.InitializeComponent();
		}
	}
}
