/*
 * A one-way WPF converter that shows an aux module's name, or a fixed message when no module is
 * bound.
 */
using System;
using System.Windows.Data;

namespace ObvaVo.UI
{
	[ValueConversion (typeof(ValvalinAuxModule), typeof(string))]
	public class AuxModuleToModuleDescription : IValueConverter
	{
		public object Convert(object value, Type targetType,
			object parameter, System.Globalization.CultureInfo culture)
		{
			// A null value passes the cast and gets the message. A value of any other type throws
			// here.
			ValvalinAuxModule AuxModule = (ValvalinAuxModule)value;
            if (AuxModule == null)
                return "No AUX Module Connected";

            return AuxModule.GetModuleName;
		}

		public object ConvertBack(object value, Type targetType,
			object parameter, System.Globalization.CultureInfo culture)
		{
			// Bindings that use this converter must be one-way.
			throw new System.NotSupportedException (
				"Can't convert string to ValvalinAuxModule");
		}
	}
}
