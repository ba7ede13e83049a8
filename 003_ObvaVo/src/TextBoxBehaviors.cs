/*
 * Attached properties that keep a bindable CursorPos in step with a TextBox caret in both
 * directions. Setting MonitorCursorPos to true subscribes the box to SelectionChanged, which
 * copies CaretIndex into CursorPos; when a binding changes CursorPos, the caret moves to it.
 */
using System.Windows;
using System.Windows.Controls;

namespace ObvaVo
{
    public class TextBoxBehaviors
    {
        #region Fields
        public static readonly DependencyProperty MonitorCursorPosProperty =
            DependencyProperty.RegisterAttached("MonitorCursorPos", typeof(bool),
                typeof(TextBoxBehaviors),
                new UIPropertyMetadata(false, OnMonitorCursorPosChanged));

        public static readonly DependencyProperty CursorPosProperty =
            DependencyProperty.RegisterAttached("CursorPos", typeof(int),
                typeof(TextBoxBehaviors),
                new UIPropertyMetadata(0, OnCursorPosChanged));
        #endregion

        #region Getters/Setters
        public static bool GetMonitorCursorPos(DependencyObject obj)
        {
            return (bool)obj.GetValue(MonitorCursorPosProperty);
        }

        public static void SetMonitorCursorPos(DependencyObject obj, bool value)
        {
            obj.SetValue(MonitorCursorPosProperty, value);
        }

        private static void OnMonitorCursorPosChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            // Only TextBoxes are handled; on any other element the flag is stored but has no
            // effect.
            if (d is TextBox)
            {
                var tb = d as TextBox;
                if ((bool)e.NewValue)
                {
                    // The callback runs only when the value actually changes, so each switch to
                    // true adds one subscription and the following false removes it.
                    tb.SelectionChanged += tb_SelectionChanged;
                }
                else
                {
                    tb.SelectionChanged -= tb_SelectionChanged;
                }
            }
        }

        static void tb_SelectionChanged(object sender, RoutedEventArgs e)
        {
            var tb = sender as TextBox;
            SetCursorPos(tb, tb.CaretIndex);
        }

        public static int GetCursorPos(DependencyObject obj)
        {
            return (int)obj.GetValue(CursorPosProperty);
        }

        public static void SetCursorPos(DependencyObject obj, int value)
        {
            obj.SetValue(CursorPosProperty, value);
        }

        private static void OnCursorPosChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            if (d is TextBox && e.NewValue is int)
            {
                var tb = d as TextBox;
                // The comparison stops the update that comes from tb_SelectionChanged from setting
                // CaretIndex again. For example, moving the caret to 5 stores 5, and this callback
                // then finds CaretIndex already at 5.
                if (tb.CaretIndex != (int)e.NewValue)
                {
                    tb.CaretIndex = (int)e.NewValue;
                }
            }
        }
        #endregion
    } // TextBoxBehaviors
}
