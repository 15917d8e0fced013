/*
 * Lets XAML write an ItemCount as text. Trimmed "auto" in any letter case maps to ItemCount.Auto,
 * and an invariant-culture integer becomes an ItemCount of that number. Null yields null, and
 * anything else throws FormatException.
 */
using System;
using System.Globalization;
using Quararel.Xamarin.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Quararel.Xamarin.Converters
{
	[TypeConversion(typeof(ItemCount))]
	public class ItemCountTypeConverter : TypeConverter
	{
		public override object ConvertFromInvariantString(string value)
		{
			if (value == null)
			{
				return null;
			}

			value = value.Trim();

			if (String.Compare(value, "auto", StringComparison.OrdinalIgnoreCase) == 0)
			{
				return ItemCount.Auto;
			}

			// NumberStyles.Number also accepts a sign and thousands separators, so "1,200" becomes
			// 1200.
			if (int.TryParse(value, NumberStyles.Number, NumberFormatInfo.InvariantInfo, out int result))
			{
				return new ItemCount(result);
			}

			throw new FormatException();
		}
	}
}
