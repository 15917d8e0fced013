/*
 * Shows rating buttons for the items in ItemsSource and keeps each item's IsSelected in step with
 * SelectedItem. A tap marks items by matching values and assigns SelectedItem, whose change
 * handler then re-marks every item by reference.
 */
using Quararel.Xamarin.Models;
using System.Collections;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Quararel.Xamarin.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RatingButtonList : PrimaryControlBase
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(RatingButtonList), new List<RatingButtonListItem>(), BindingMode.TwoWay);
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(RatingButtonList), null, BindingMode.TwoWay, propertyChanged: SelectedItemPropertyChanged);

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        private static void SelectedItemPropertyChanged(BindableObject bindable, object oldValue, object newValue) => ((RatingButtonList)bindable).CheckSelectedButton();
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }

        public RatingButtonList()
        {
            InitializeComponent();
        }

        private void CheckSelectedButton()
        {
            if (ItemsSource==null)
                return;
            foreach (var ratingButtonItem in ItemsSource)
                if (ratingButtonItem is RatingButtonListItem r)
                {
                    // Matches by reference, so an equal but different object stays unselected;
                    // items of other types are skipped.
                    r.IsSelected = r == this.SelectedItem;
                }
        }
        private void RatingButton_Tapped(object sender, TappedEventArgs e)
        {
            var ratingButton = (RatingButton)sender;


            // Unlike CheckSelectedButton, this cast expects every item to be a
            // RatingButtonListItem.
            foreach (RatingButtonListItem item in ItemsSource)
            {
                item.IsSelected = (string)ratingButton.Value == item.Value;
                // Assigning SelectedItem fires SelectedItemPropertyChanged, so if two items share
                // the tapped value, the last one becomes SelectedItem and the earlier one is
                // cleared.
                if (item.IsSelected)
                    SelectedItem = item;
            }
        }
    }
}
