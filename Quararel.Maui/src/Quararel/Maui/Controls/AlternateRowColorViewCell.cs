namespace Quararel.Maui.Controls
{
    /// <summary>
    /// A list row whose BackgroundColor alternates between EvenColor and UnevenColor by its index
    /// in the ListView. MAUI copy of the Xamarin.Forms twin.
    /// </summary>
    public class AlternateRowColorViewCell : ViewCell
    {
        public static BindableProperty BackgroundColorProperty = BindableProperty.Create(
         propertyName: "BackgroundColor", returnType: typeof(Color),
         declaringType: typeof(AlternateRowColorViewCell), defaultValue: Colors.Transparent, defaultBindingMode: BindingMode.OneWay);

        public Color BackgroundColor
        {
            get
            {
                return (Color)GetValue(AlternateRowColorViewCell.BackgroundColorProperty);
            }
            set { SetValue(AlternateRowColorViewCell.BackgroundColorProperty, value); }
        }

        public Color EvenColor { get; set; }
        public Color UnevenColor { get; set; }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            var listView = Parent as ListView;
            if (listView != null)
            {
                var index = listView.TemplatedItems.IndexOf(this);

                if (listView.IsGroupingEnabled)
                {
                    index = listView.TemplatedItems.GetGroupAndIndexOfItem(this.BindingContext).Item2;
                }

                if (index > -1)
                {
                    this.BackgroundColor = (index % 2 == 0) ? EvenColor : UnevenColor;
                    if (View != null)
                        View.BackgroundColor = this.BackgroundColor;
                }
            }
        }
    }
}
