/*
 * Two-way binding converter: Convert reports whether the bound value equals the parameter, and
 * ConvertBack turns true back into the parameter.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Quararel.Xamarin.Converters
{
    public class EqualToParameterConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || parameter == null)
            {
                return false;
            }

            // Uses the value's own Equals, so an int 1 against a XAML string parameter "1" gives
            // false.
            return value.Equals(parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            // A non-bool value makes this cast throw; false yields null.
            if ((bool) value)
            {
                return parameter;
            }

            return null;
        }
    }
}
