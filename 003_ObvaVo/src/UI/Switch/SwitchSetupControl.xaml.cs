/*
 * WPF user-control code-behind whose constructor only loads the XAML layout and adds no other
 * logic.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Xml.XPath;
using System.Windows.Threading;

namespace ObvaVo.UI.Switch
{
	/// <summary>
	/// Interaction logic for SwitchItemControl.xaml
	/// </summary>
	public partial class SwitchItemControl : UserControl
	{
		public SwitchItemControl()
		{
			// Must run before any XAML-named element is used, since it creates them.
			this.InitializeComponent();
		}
	}
}
