/*
 * Converts a TimeSpan or Duration to total seconds as a number for binding, and converts seconds
 * back to the requested type.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ScreenRecorderLeClient.Classes
{
    public class TimeSpanToSecondsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is TimeSpan)
                return ((TimeSpan)value).TotalSeconds;

            if (value is Duration)
            {
                var duration = (Duration)value;
                // A Duration without a time span, such as Automatic or Forever, counts as 0
                // seconds.
                return duration.HasTimeSpan ? duration.TimeSpan.TotalSeconds : 0;
            }

            return 0d;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is double))
                return 0d;

            // Seconds are scaled to ticks and rounded to a whole tick, so 1.5 gives 15,000,000
            // ticks.
            var timeSpan = TimeSpan.FromTicks(System.Convert.ToInt64(TimeSpan.TicksPerSecond * (double)value));

            if (targetType == typeof(TimeSpan))
                return timeSpan;

            if (targetType == typeof(Duration))
                return new Duration(timeSpan);

            // Any other target type gets a new instance from its parameterless constructor, which
            // for a value type is its default.
            return Activator.CreateInstance(targetType);
        }
    }
}
