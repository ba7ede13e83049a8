/*
 * WPF value converter that maps an action status to the pack path of an image built into the
 * ObvaVo assembly, which an image binding can load directly. Each status has its own image, and
 * NotStartedYet shares the Ready image with any value not listed. Conversion back is refused.
 */
namespace ObvaVo.UI
{
    using System;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Media.Effects;

    [ValueConversion(typeof(ActionStatus), typeof(String))]
    public class ActionStatusToImagePathConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // This is an unboxing cast, so a null value throws and any type other than
            // ActionStatus throws an InvalidCastException.
            ActionStatus source = (ActionStatus)value;
            switch (source)
            {
                case ActionStatus.Pass:
                    return "/ObvaVo;component/Resources/Images/Pass.png";
                case ActionStatus.Fail:
                    return "/ObvaVo;component/Resources/Images/Fail.png";
                case ActionStatus.PassWithWarning:
                    return "/ObvaVo;component/Resources/Images/Warning.png";
                case ActionStatus.Skip:
                    return "/ObvaVo;component/Resources/Images/Skip.png";
                case ActionStatus.InProgress:
                    return "/ObvaVo;component/Resources/Images/InProgress.png";
                // A status value outside the listed members falls through here and shows the Ready
                // image.
                case ActionStatus.NotStartedYet:
                default:
                    return "/ObvaVo;component/Resources/Images/Ready.png";
            }
        }

        /// <summary>
        /// The converter works one way only.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("Can't convert back icons");
        }
    }
}
