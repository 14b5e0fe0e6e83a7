/*
 * Binding converter between a TimeSpan and whole milliseconds as a long. Null becomes 0 and
 * fractions are cut off, so 1500.7 ms gives 1500.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ScreenRecorderLeClient.Classes
{
    public class ImeSpanToLong : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return 0L;
            }
            return (long)(((TimeSpan)value).TotalMilliseconds);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return TimeSpan.FromMilliseconds((long)value);
        }
    }
}
