/*
 * Adds a bindable SelectedBackgroundColor to a ViewCell, storing its value in the Xamarin.Forms
 * bindable property system rather than in a backing field.
 */
using Xamarin.Forms;

namespace Quararel.Xamarin.Controls
{
    /// <summary>
    /// global:: keeps Xamarin from resolving to the enclosing Quararel.Xamarin namespace.
    /// </summary>
    public class ExtendedViewCell : global::Xamarin.Forms.ViewCell
    {
        /// <summary>
        /// Defaults to Color.Default; OneWay means bindings push source values into the cell but
        /// not back to the source.
        /// </summary>
        public static readonly BindableProperty SelectedBackgroundColorProperty = BindableProperty.Create(
        "SelectedBackgroundColor",
         typeof(Color),
          typeof(ExtendedViewCell),
          Color.Default,
          BindingMode.OneWay);

        public Color SelectedBackgroundColor
        {
            get
            {
                return (Color)GetValue(SelectedBackgroundColorProperty);
            }

            set
            {
                SetValue(SelectedBackgroundColorProperty, value);
            }
        }
    }
}
