namespace ObvaVo.UI
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    /// <summary>
    /// Validates an Enable button based on an integer value.
    /// </summary>
    [ValueConversion(typeof(int), typeof(bool))]
    public class ValidateItemSelection : IValueConverter
    {
        /// <summary>
        /// Only 0 disables. Any other index, including -1 for no selection, gives true. The value
        /// must be a boxed int or the cast throws.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            /* 0 is the unselected item */
            return ((int)value == 0) ? false : true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Can't do this conversion");
        }
    }
}
