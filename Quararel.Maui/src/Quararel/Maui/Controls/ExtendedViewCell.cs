namespace Quararel.Maui.Controls
{
    public class ExtendedViewCell : ViewCell
    {
        /// <summary>
        /// The name string must match the SelectedBackgroundColor property so bindings find it.
        /// </summary>
        public static readonly BindableProperty SelectedBackgroundColorProperty = BindableProperty.Create(
        "SelectedBackgroundColor",
         typeof(Color),
          typeof(ExtendedViewCell),
          null,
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
