/*
 * Mouse-up handlers forward clicks to the Apply command of the VlcpScalerViewModel held as
 * DataContext. Each handler pairs a suffix F1, F2 or F3 with the left or right mouse button,
 * giving six parameter strings such as ScalerF2_Right. If DataContext is null or another type, the
 * click does nothing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ObvaVo.VLCP
{
    /// <summary>
    /// Interaction logic for VlcpScalerBar.xaml
    /// </summary>
    public partial class VlcpScalerBar : UserControl
    {
        #region Constructor

        public VlcpScalerBar()
        {
            InitializeComponent();
        }

        #endregion Constructor

        #region 響應滑鼠事件

        /// <summary>
        /// This handles the preview (tunneling) mouse-up, so it runs before the element under the
        /// pointer gets the release. Apply.Execute is called without checking CanExecute first.
        /// </summary>
        private void Button_PreviewMouseLeftButtonUp_F1(object sender, MouseButtonEventArgs e)
        {
            if (this.DataContext is VlcpScalerViewModel)
            {
                (this.DataContext as VlcpScalerViewModel).Apply.Execute("ScalerF1_Left");
            }
        }

        /// <summary>
        /// The right-button release on F1 sends its own parameter, so one button gives two distinct
        /// actions.
        /// </summary>
        private void Button_PreviewMouseRightButtonUp_F1(object sender, MouseButtonEventArgs e)
        {
            if (this.DataContext is VlcpScalerViewModel)
            {
                (this.DataContext as VlcpScalerViewModel).Apply.Execute("ScalerF1_Right");
            }
        }

        private void Button_PreviewMouseLeftButtonUp_F2(object sender, MouseButtonEventArgs e)
        {
            if (this.DataContext is VlcpScalerViewModel)
            {
                (this.DataContext as VlcpScalerViewModel).Apply.Execute("ScalerF2_Left");
            }
        }

        private void Button_PreviewMouseRightButtonUp_F2(object sender, MouseButtonEventArgs e)
        {
            if (this.DataContext is VlcpScalerViewModel)
            {
                (this.DataContext as VlcpScalerViewModel).Apply.Execute("ScalerF2_Right");
            }
        }

        private void Button_PreviewMouseLeftButtonUp_F3(object sender, MouseButtonEventArgs e)
        {
            if (this.DataContext is VlcpScalerViewModel)
            {
                (this.DataContext as VlcpScalerViewModel).Apply.Execute("ScalerF3_Left");
            }
        }

        private void Button_PreviewMouseRightButtonUp_F3(object sender, MouseButtonEventArgs e)
        {
            if (this.DataContext is VlcpScalerViewModel)
            {
                (this.DataContext as VlcpScalerViewModel).Apply.Execute("ScalerF3_Right");
            }
        }

        #endregion 響應滑鼠事件
    }
}
