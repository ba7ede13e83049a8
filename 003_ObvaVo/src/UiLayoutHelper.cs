using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Controls;

namespace ObvaVo
{
   public static class UiLayoutHelper
    {
        /// <summary>
        /// Collects the descendants of a given item in the visual tree that match the type parameter.
        /// Matching items are not searched further.
        /// </summary>
        /// <typeparam name="childItem">The type of the queried items.</typeparam>
        /// <param name="obj">The item whose descendants are searched.</param>
        /// <param name="desiredItems">The list the matching items are added to.</param>
        public static void FindVisualChild<childItem>(DependencyObject obj, List<childItem> desiredItems)
            where childItem : DependencyObject
        {
            // A matching node is added but not searched further, so matches nested inside it are
            // not collected.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is childItem)
                    desiredItems.Add((childItem)child);
                else
                    FindVisualChild<childItem>(child, desiredItems);
            }
        }

        /// <summary>
        /// Finds a parent of a given item on the visual tree.
        /// </summary>
        /// <typeparam name="T">The type of the queried item.</typeparam>
        /// <param name="child">A direct or indirect child of the
        /// queried item.</param>
        /// <returns>The first parent item that matches the submitted 
        /// type parameter. If not matching item can be found, a null 
        /// reference is being returned.</returns>
        public static T FindVisualParent<T>(DependencyObject child) where T : DependencyObject
        {
            // get parent item
            DependencyObject parentObject = VisualTreeHelper.GetParent(child);

            // we’ve reached the end of the tree
            if (parentObject == null) return null;

            // check if the parent matches the type we’re looking for
            T parent = parentObject as T;
            // Walks up one level at a time and returns null at the root of the tree.
            if (parent != null)
                return parent;
            else
                return FindVisualParent<T>(parentObject);
        }

        /// <summary>
        /// Checks whether a key press should be blocked for a numeric input.
        /// </summary>
        /// <param name="curVal">The current text of the input.</param>
        /// <param name="k">The pressed key.</param>
        /// <param name="maxVal">The exclusive upper limit of the value.</param>
        /// <returns>False for navigation and editing keys and for digits
        /// that keep the value below the limit, otherwise true.</returns>
        public static bool IsKeyValid(string curVal, Key k, int maxVal)
        {
            // Returns true when the key should be blocked. Navigation and editing keys return
            // false, which lets them through.
            if (k == Key.Right || k == Key.Left || k == Key.Delete || k == Key.Insert || k == Key.Back || k == Key.Tab || k == Key.LeftCtrl || k == Key.RightCtrl || k == Key.LeftShift || k == Key.RightShift) // allow arrows && debug
                return false;

            if (k == Key.D0 || k == Key.D1 || k == Key.D2 || k == Key.D3 || k == Key.D4 || k == Key.D5 || k == Key.D6 || k == Key.D7 || k == Key.D8 || k == Key.D9 ||
                 k == Key.NumPad0 || k == Key.NumPad1 || k == Key.NumPad2 || k == Key.NumPad3 || k == Key.NumPad4 || k == Key.NumPad5 || k == Key.NumPad6 || k == Key.NumPad7 || k == Key.NumPad8 || k == Key.NumPad9)
            {
                // A maxVal of zero or less means there is no limit, so every digit is allowed.
                if (maxVal > 0)
                {
                    char pressNum = '0';
                    if (k >= Key.NumPad0 && k <= Key.NumPad9)
                        k = Key.D0 + (k - Key.NumPad0);
                    switch (k)
                    {
                        case Key.D0: pressNum = '0'; break;
                        case Key.D1: pressNum = '1'; break;
                        case Key.D2: pressNum = '2'; break;
                        case Key.D3: pressNum = '3'; break;
                        case Key.D4: pressNum = '4'; break;
                        case Key.D5: pressNum = '5'; break;
                        case Key.D6: pressNum = '6'; break;
                        case Key.D7: pressNum = '7'; break;
                        case Key.D8: pressNum = '8'; break;
                        case Key.D9: pressNum = '9'; break;
                    }

                    // The digit is always added at the end, whatever the caret position. With
                    // curVal "25" and maxVal 256, D6 gives 256 and is blocked, while D5 gives 255
                    // and is allowed.
                    string sNumber = curVal + pressNum;
                    // int.Parse throws if curVal has non-digit text or the combined value does not
                    // fit in an int.
                    if (int.Parse(sNumber) >= maxVal)
                        return true;
                    else
                        return false;
                }
                else
                    return false;
            }
            else
                return true;
        }
    }
}
