/*
 * A one-way WPF converter that shows a video module's product name, or a fixed message when no
 * module is bound.
 */
using System;
using System.Windows.Data;

namespace ObvaVo.UI
{
	[ValueConversion (typeof(ValvalinVideoModule), typeof(string))]
	public class VideoModuleToModuleDescription : IValueConverter
	{
		public object Convert(object value, Type targetType,
			object parameter, System.Globalization.CultureInfo culture)
		{
			ValvalinVideoModule VideoModule = (ValvalinVideoModule)value;
            if (VideoModule == null) 
                return "No Video Module Connected";
            
            return VideoModule.ProductName;
		}

		public object ConvertBack(object value, Type targetType,
			object parameter, System.Globalization.CultureInfo culture)
		{
			// ConvertBack always throws, so any binding that uses this converter must be one-way.
			throw new System.NotSupportedException (
				"Can't convert string to ValvalinVideoModule");
		}
	}
}
