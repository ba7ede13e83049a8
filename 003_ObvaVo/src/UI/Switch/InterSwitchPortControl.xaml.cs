/*
 * WPF user-control code-behind that only loads its XAML-declared layout when constructed.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Xml.XPath;
using System.Windows.Threading;


namespace ObvaVo.UI.Switch
{
	/// <summary>
	/// Interaction logic for InterSwitchPortControl.xaml
	/// </summary>
	public partial class InterSwitchPortControl : UserControl
	{
		public InterSwitchPortControl()
		{
			// Named XAML elements stay null until this call builds the control tree.
			this.InitializeComponent();
		}



	}
}
