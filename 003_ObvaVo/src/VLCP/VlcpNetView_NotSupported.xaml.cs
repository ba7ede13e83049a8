using System.Windows;
using System.Windows.Controls;

namespace ObvaVo.VLCP
{
	/// <summary>
	/// Interaction logic for VlcpNetView_NotSupported.xaml
	/// </summary>
	public partial class VlcpNetView_NotSupported : UserControl
	{
		/// <summary>
		/// Only loads the XAML. This view has no logic of its own.
		/// </summary>
		public VlcpNetView_NotSupported()
		{
			InitializeComponent();
		}
	}
}
