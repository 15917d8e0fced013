using System;
using System.Globalization;

namespace Quararel.Maui.Converters
{
	public class NonEmptyStringToVisibilityConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Null, non-strings and whitespace-only strings all give false; only text with a
			// visible character gives true.
			if (!(value is string str))
				return false;

			return !string.IsNullOrWhiteSpace(str);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return string.Empty;
		}
	}
}
