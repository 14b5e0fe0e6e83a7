/*
 * WPF binding converter that yields true when the bound integer is 2 or more (1 gives false, 2
 * gives true); converting back always gives false.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ScreenRecorderLeClient.Classes
{
    public class BtnEndeadConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (int)value >= 2;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return false;
        }
    }
}
