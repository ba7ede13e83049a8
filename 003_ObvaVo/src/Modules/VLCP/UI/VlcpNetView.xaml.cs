using System.Windows;
using System.Windows.Controls;
using ObvaVo.VLCP;

namespace ObvaVo.Modules.VLCP.UI
{
	/// <summary>
	/// Interaction logic for VlcpDeviceGraph.xaml
	/// </summary>
	public partial class VlcpDeviceGraph : UserControl
	{
		/// <summary>
		/// Only loads the XAML. This view has no logic of its own.
		/// </summary>
		public VlcpDeviceGraph()
		{ InitializeComponent(); }
	}
}
