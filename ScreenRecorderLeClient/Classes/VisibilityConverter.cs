/*
 * Binding converter that inverts visibility: Visible becomes Collapsed, and Hidden or Collapsed
 * becomes Visible. Converting back always gives Visible.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Animation;

namespace ScreenRecorderLeClient.Classes
{
    public class VisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed Visibility, or the cast throws.
            Visibility visibility = (Visibility)value;
            if (visibility == Visibility.Visible)
            {
                visibility = Visibility.Collapsed;
            }
            else
            {
                visibility = Visibility.Visible;
            }
            return visibility;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Visibility.Visible;
        }
    }
}
