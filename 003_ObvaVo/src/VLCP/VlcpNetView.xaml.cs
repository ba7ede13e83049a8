/*
 * Lets the user zoom and pan a list box shown inside a scroll viewer. The mouse wheel changes the
 * view model's ScaleFactor, and when the scroll extent changes, the offsets are shifted so a
 * remembered point stays under the pointer or the viewport centre. Left-button drag panning works
 * in three steps: the preview button-down handler records a start point, the move handler captures
 * the mouse and scrolls, and button-up or a released button ends the drag. The nullable point
 * fields and mouseCaptured carry state between these handlers.
 */
namespace ObvaVo.VLCP
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    /// <summary>
    /// Interaction logic for VlcpNetView.xaml
    /// </summary>
    public partial class NetView : UserControl
    {
        private Point? lastCenterPositionOnTarget;
        private Point? lastMousePositionOnTarget;
        private Point? lastDragPoint;
        private bool mouseCaptured;

        public NetView()
        {
            InitializeComponent();
            // Marking the request handled stops the scroll viewer from jumping to bring a selected
            // or focused item into view, which would override the drag and zoom offsets.
            listBox.RequestBringIntoView += (s, arg) => arg.Handled = true;
        }

        /// <summary>
        /// Each wheel event changes ScaleFactor by exactly 0.1 whatever the size of Delta, for
        /// example from 1.0 to 1.1 when scrolling up; no bound is applied here.
        /// </summary>
        private void ListBox_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (sender is ListBox && (sender as ListBox).DataContext is VlcpViewModel)
            {
                if ( e.Delta > 0)
                {
                    ((sender as ListBox).DataContext as VlcpViewModel).ScaleFactor += 0.1;
                }
                else
                {
                    ((sender as ListBox).DataContext as VlcpViewModel).ScaleFactor -= 0.1;
                }
            }
        }

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Plain scrolling is ignored; only extent changes, as a zoom causes, re-anchor the
            // view.
            if (e.ExtentHeightChange != 0 || e.ExtentWidthChange != 0)
            {
                Point? targetBefore = null;
                Point? targetNow = null;
                if (!this.lastMousePositionOnTarget.HasValue)
                {
                    if (this.lastCenterPositionOnTarget.HasValue)
                    {
                        var centerOfViewport = new Point(this.scrollViewer.ViewportWidth / 2, this.scrollViewer.ViewportHeight / 2);
                        var centerOfTargetNow = this.scrollViewer.TranslatePoint(centerOfViewport, this.listBox);

                        targetBefore = this.lastCenterPositionOnTarget;
                        targetNow = centerOfTargetNow;
                    }
                }
                else
                {
                    // The mouse anchor is used once and then cleared, so a later extent change
                    // falls back to the viewport centre if one is stored.
                    targetBefore = this.lastMousePositionOnTarget;
                    targetNow = Mouse.GetPosition(this.listBox);

                    this.lastMousePositionOnTarget = null;
                }

                if (targetBefore.HasValue)
                {
                    var dXInTargetPixels = targetNow.Value.X - targetBefore.Value.X;
                    var dYInTargetPixels = targetNow.Value.Y - targetBefore.Value.Y;

                    // The ratio of extent to list box Width converts a shift in target pixels into
                    // scroll offset: with extent 2000 and Width 1000 it is 2, so a point that
                    // moved by +10 lowers the offset by 20.
                    var multiplicatorX = e.ExtentWidth / this.listBox.Width;
                    var multiplicatorY = e.ExtentHeight / this.listBox.Height;

                    var newOffsetX = this.scrollViewer.HorizontalOffset - dXInTargetPixels * multiplicatorX;
                    var newOffsetY = this.scrollViewer.VerticalOffset - dYInTargetPixels * multiplicatorY;

                    // An unset Width or Height yields NaN, and then no scroll is applied.
                    if (double.IsNaN(newOffsetX) || double.IsNaN(newOffsetY))
                    {
                        return;
                    }

                    this.scrollViewer.ScrollToHorizontalOffset(newOffsetX);
                    this.scrollViewer.ScrollToVerticalOffset(newOffsetY);
                }
            }
        }

        private void ScrollViewer_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.scrollViewer.Cursor = Cursors.Arrow;
            this.scrollViewer.ReleaseMouseCapture();
            this.lastDragPoint = null;
            this.mouseCaptured = false;
        }

        private void ScrollViewer_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicks on parts of a button's template are left alone so the button still works.
            FrameworkElement fe = Mouse.DirectlyOver as FrameworkElement;
            if (fe != null && fe.TemplatedParent is Button)
            {
                return;
            }

            var mousePos = e.GetPosition(this.scrollViewer);
            // Presses outside the viewport, on the scrollbars, do not start a drag.
            if (mousePos.X <= this.scrollViewer.ViewportWidth && mousePos.Y < this.scrollViewer.ViewportHeight) //make sure we still can use the scrollbars
            {
                this.lastDragPoint = mousePos;
            }
        }

        private void ScrollViewer_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.lastDragPoint.HasValue)
            {
                // The button can be released without this control getting a button-up event, so
                // the drag is reset here the same way.
                if (Mouse.LeftButton != MouseButtonState.Pressed)
                {
                    this.scrollViewer.Cursor = Cursors.Arrow;
                    this.scrollViewer.ReleaseMouseCapture();
                    this.lastDragPoint = null;
                    this.mouseCaptured = false;
                    return;
                }

                Point posThisFrame = e.GetPosition(this.scrollViewer);

                double dX = posThisFrame.X - this.lastDragPoint.Value.X;
                double dY = posThisFrame.Y - this.lastDragPoint.Value.Y;

                // Capture and the move cursor start only after real movement, so a simple click
                // never grabs the mouse.
                if (Math.Abs(dX) > 0.01 || Math.Abs(dY) > 0.01)
                {
                    if (!this.mouseCaptured)
                    {
                        Mouse.Capture(this.scrollViewer);
                        this.scrollViewer.Cursor = Cursors.SizeAll;
                        this.mouseCaptured = true;
                    }

                    // The start point moves every frame, so each delta is incremental; subtracting
                    // it makes the content follow the pointer.
                    this.lastDragPoint = posThisFrame;
                    this.scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset - dX);
                    this.scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - dY);
                }
            }
        }
    }
}
