/*
 * Turns a string naming an embedded resource into an image source. Null, empty or whitespace-only
 * input yields null, and converting back always throws.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Quararel.Xamarin.Converters
{
	public class ImageResourceStringConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var imageString = value as string;
			if (string.IsNullOrWhiteSpace(imageString))
				return null;

			// Fetch the image resource to display.
			return ImageSource.FromResource(imageString);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
