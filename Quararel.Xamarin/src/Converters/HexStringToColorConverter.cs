/*
 * Two-way converter between hex strings and Forms colors. A non-string source yields the default
 * Color. ConvertBack returns a Color's hex text, or null for any other value.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Quararel.Xamarin.Converters
{
	public class HexStringToColorConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (!(value is string strColor))
				return default(Color);
			return Color.FromHex(strColor);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			Color color;
			if (value is Color)
			{
				color = (Color)value;
			}
			else
			{
				return null;
			}

			return color.ToHex();
		}
	}
}
