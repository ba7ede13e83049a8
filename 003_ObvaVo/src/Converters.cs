/*
 * WPF value converters for bindings. One turns a Sync value into its shared SyncItem record from
 * ModeSpecificTimings.SyncDictionary, and turns a SyncItem back into its Sync. The other maps a
 * Standard value to a display label and parses the label back, with DMT as the fallback in both
 * directions.
 */
using System;
using System.CodeDom;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Windows.Controls;
using System.Windows.Data;
using ObvaVo.Switch;
using ObvaVo.Switch.ViewModel;
using System.CodeDom.Compiler;
using ObvaVo.UI;

namespace ObvaVo
{
    /// <summary>
    /// Pairs a Sync value with its display text; the instances shown in lists are built once in the
    /// ModeSpecificTimings static constructor.
    /// </summary>
    public class SyncItem
    {
        public Sync Sync { get; set; }
        public string Text { get; set; }
    }
    [ValueConversion(typeof (Sync), typeof (SyncItem))]
    public class SyncEnumToSyncItem : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var sync = (Sync) value;

            // Returns the same instance stored in SyncItems, not a copy; a Sync with no entry in
            // the table throws KeyNotFoundException.
            return ModeSpecificTimings.SyncDictionary[sync];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var syncItem = (SyncItem) value;

            // A null selection falls back to digital separate sync with both polarities positive.
            if (syncItem == null)
            {
                return Sync.DigitalSeparate_HPos_VPos;
            }

            return syncItem.Sync;
        }
    }

    [ValueConversion(typeof (Standard), typeof (string))]
    public class StandardToString : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var s = (Standard) value;

            switch (s)
            {
                case Standard.DMT:
                    return "DMT";
                case Standard.CVT:
                    return "CVT";
                case Standard.CVT_Reduced_Blanking:
                    return "CVT (Reduced blanking)";
                default:
                    return "DMT";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var s = (string) value;

            if (s == "CVT") return Standard.CVT;
            if (s == "DMT") return Standard.DMT;
            if (s == "CVT (Reduced blanking)") return Standard.CVT_Reduced_Blanking;
            return Standard.DMT;
        }
    }
}
