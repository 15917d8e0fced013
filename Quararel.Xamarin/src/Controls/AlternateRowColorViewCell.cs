/*
 * Colors each row by its position when the cell appears inside a ListView, using EvenColor for
 * even indexes and UnevenColor for odd ones.
 */
using Xamarin.Forms;

namespace Quararel.Xamarin.Controls 
{
    public class AlternateRowColorViewCell:ViewCell
    {
        public static BindableProperty BackgroundColorProperty = BindableProperty.Create(
         propertyName: "BackgroundColor", returnType: typeof(Color),
         declaringType: typeof(AlternateRowColorViewCell), defaultValue: Color.Transparent, defaultBindingMode: BindingMode.OneWay);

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

        // Only a cell whose parent is a ListView gets colored; any other cell keeps its
        // BackgroundColor.
        var listView = Parent as ListView;
        if (listView != null)
        {
            var index = listView.TemplatedItems.IndexOf(this);

            // With grouping on, the index within the group is used instead, so each group starts
            // again at EvenColor.
            if (listView.IsGroupingEnabled)
            {
                index = listView.TemplatedItems.GetGroupAndIndexOfItem(this.BindingContext).Item2;
            }

            // An index of -1 means the cell was not found and its color stays unchanged; for
            // example, index 3 gets UnevenColor.
            if (index > -1)
            {
                this.BackgroundColor = (index % 2 == 0) ? EvenColor : UnevenColor;
                    //This is for alternate evenrow
                }
            }
        }
    }
}
