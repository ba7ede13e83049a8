using System.Windows;
using System.Windows.Controls;
using System.Collections.Specialized;

namespace ObvaVo
{
    /// <summary>
    /// Jump or join ListBox to have more functionality.
    /// http://stackoverflow.com/questions/2346325/how-can-i-set-i-scroll-twice-if-scrolled-to-end-in-wpf-listbox
    /// </summary>
    public class ListBoxExtenders : DependencyObject
    {
        /// <summary>
        /// Determine if the ListBox should autoscroll when a new item is added
        /// </summary>
		public static readonly DependencyProperty AutoScrollToEndProperty = DependencyProperty.RegisterAttached("AutoScrollToEnd", typeof(bool), typeof(ListBoxExtenders), new UIPropertyMetadata(false, OnIsAutoscrollChanged));

        private static readonly DependencyProperty AutoScrollHandlerProperty = DependencyProperty.RegisterAttached("AutoScrollHandler", typeof(NotifyCollectionChangedEventHandler), typeof(ListBoxExtenders), new UIPropertyMetadata(null));

        public static bool GetAutoScrollToEnd(DependencyObject obj)
        {
            return (bool)obj.GetValue(AutoScrollToEndProperty);
        }

        public static void SetAutoScrollToEnd(DependencyObject obj, bool value)
        {
            obj.SetValue(AutoScrollToEndProperty, value);
        }

        /// <summary>
        /// The handler is kept on the ListBox, so removing it later detaches the one that was
        /// attached. This needs a ListBox whose source raises collection changes, otherwise it
        /// throws on null.
        /// </summary>
        public static void OnIsAutoscrollChanged(DependencyObject s, DependencyPropertyChangedEventArgs e)
        {
            ListBox listBox = s as ListBox;
            ItemCollection listBoxItems = listBox.Items;
            INotifyCollectionChanged dataSource = listBoxItems.SourceCollection as INotifyCollectionChanged;
            NotifyCollectionChangedEventHandler handler = (s1, e1) =>
            {
                // Selects the last item and scrolls it into view after any change to the
                // collection.
                if (listBox.Items.Count > 0)
                {
                    object item = listBox.Items[listBox.Items.Count - 1];
                    listBoxItems.MoveCurrentTo(item);
                    listBox.ScrollIntoView(item);
                }
            };
            if ((bool)e.NewValue)
            {
                dataSource.CollectionChanged += handler;
                listBox.SetValue(AutoScrollHandlerProperty, handler);
            }
            else
            {
                dataSource.CollectionChanged -= (NotifyCollectionChangedEventHandler)listBox.GetValue(AutoScrollHandlerProperty);
                listBox.ClearValue(AutoScrollHandlerProperty);
            }
        }
    }
}
