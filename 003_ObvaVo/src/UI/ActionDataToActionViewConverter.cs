/*
 * WPF value converter that turns a list of script actions into a list of ActionView wrappers and
 * caches the result in a static dictionary. The key is the list instance, and List does not
 * override equality, so repeated conversions of the same list return the same wrapper objects.
 * Progress and status set on those wrappers are therefore seen by every binding. Actions added to
 * a list after its first conversion are not reflected.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Effects;

namespace ObvaVo.UI
{
    [ValueConversion(typeof(List<Actions.ScriptAction>), typeof(List<ActionView>))]
    public class ActionDataToActionViewConverter : IValueConverter
    {
        public static Dictionary<List<Automatisation.AutomatisationScriptAction>, List<ActionView>> Cache = new Dictionary<List<Automatisation.AutomatisationScriptAction>, List<ActionView>>();

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A value of another type makes this cast throw; only null gets through it and
            // produces the null result below.
            var source = (List<Automatisation.AutomatisationScriptAction>)value;
            if (source == null)
            {
                return null;
            }
            if (!Cache.ContainsKey(source))
            {
                List<ActionView> newActionViews = new List<ActionView>();
                foreach (Automatisation.AutomatisationScriptAction action in source)
                {
                    newActionViews.Add(new ActionView(action));
                }
                Cache[source] = newActionViews;
            }
            // The wrapper list is shared through the static cache, so it is the same instance for
            // every caller.
            return Cache[source];
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The converter works one way only; bindings must not write back through it.
            throw new NotSupportedException("Can't convert back ActionView.");
        }
    }
}
