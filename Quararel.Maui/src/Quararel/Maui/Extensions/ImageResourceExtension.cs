using System;

namespace Quararel.Maui.Extensions
{
	using System;
	using Microsoft.Maui.Controls;
	using Microsoft.Maui.Controls.Xaml;

	/// <summary>
	/// Image resource extension.
	/// </summary>
	[ContentProperty (nameof (Source))]
	public class ImageResourceExtension: IMarkupExtension
	{	/// <summary>
		/// Gets or sets the source.
		/// </summary>
		/// <value>The source.</value>
		public string Source { get; set; }

		/// <summary>
		/// Provides the value.
		/// </summary>
		/// <returns>The value.</returns>
		/// <param name="serviceProvider">Service provider.</param>
		public object ProvideValue (IServiceProvider serviceProvider)
		{
			// A null Source yields no image instead of throwing.
			if (Source == null)
				return null;

			// Source must be the full embedded resource name, not a file path.
			return ImageSource.FromResource(Source);
		}
	}
}
