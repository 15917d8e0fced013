using System;
using System.ComponentModel;
using System.Globalization;
using Quararel.Maui.Models;

namespace Quararel.Maui.Converters
{
	public class ItemCountTypeConverter : TypeConverter
	{
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
			=> sourceType == typeof(string);

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if (value == null)
			{
				return null;
			}

			var text = ((string)value).Trim();

			// Matches "auto" in any case after trimming, e.g. " Auto "; anything else must parse
			// as an invariant integer.
			if (String.Compare(text, "auto", StringComparison.OrdinalIgnoreCase) == 0)
			{
				return ItemCount.Auto;
			}

			if (int.TryParse(text, NumberStyles.Number, NumberFormatInfo.InvariantInfo, out int result))
			{
				return new ItemCount(result);
			}

			throw new FormatException();
		}
	}
}
