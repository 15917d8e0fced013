using System;
using System.Collections;
using System.ComponentModel;
using System.Threading.Tasks;
using Quararel.Maui.Extensions;
using Quararel.Maui.Models;
using Quararel.Maui.Resources.LocalizationResources;
using Quararel.Maui.Services;

namespace Quararel.Maui.Controls
{
    // The list members of the Xamarin.Forms DropDownList, brought over to MAUI.
    public partial class DropDownList
    {
        public static readonly BindableProperty ImageSourceOfProperty = BindableProperty.Create(nameof(ImageSourceOf),
            typeof(ImageSource), typeof(DropDownList), ImageSource.FromFile("downbutton.png"));

        public ImageSource ImageSourceOf
        {
            get => (ImageSource) GetValue(ImageSourceOfProperty);
            set => SetValue(ImageSourceOfProperty, value);
        }

        /// <summary>
        /// This is the most rows Auto will show, and the row count it uses when the item count is
        /// unknown.
        /// </summary>
        private const int DefaultItemCount = 5;

        public static readonly BindableProperty IsListVisibleProperty = BindableProperty.Create(nameof(IsListVisible),
            typeof(bool), typeof(DropDownList), false);

        public bool IsListVisible
        {
            get => (bool) GetValue(IsListVisibleProperty);
            set => SetValue(IsListVisibleProperty, value);
        }

        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(DropDownList), null);

        public IEnumerable ItemsSource
        {
            get => (IEnumerable) GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem),
            typeof(object), typeof(DropDownList), null, propertyChanged: SelectedItemPropertyChanged);

        /// <summary>
        /// This runs on every change, including bindings, but not for the initial null default.
        /// </summary>
        private static void SelectedItemPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((DropDownList) bindable).OnItemSelected(newValue);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public static readonly BindableProperty ListHasUnevenRowsProperty =
            BindableProperty.Create(nameof(ListHasUnevenRows), typeof(bool), typeof(DropDownList), false);

        public bool ListHasUnevenRows
        {
            get => (bool) GetValue(ListHasUnevenRowsProperty);
            set => SetValue(ListHasUnevenRowsProperty, value);
        }

        public static readonly BindableProperty ItemFontSizePhoneProperty = BindableProperty.Create(
            nameof(ItemFontSizePhone), typeof(double), typeof(DropDownList), 16d, propertyChanged: ItemFontSizePhonePropertyChanged);

        private static void ItemFontSizePhonePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((DropDownList) bindable).SetItemFontSize();
        }

        [TypeConverter(typeof(FontSizeConverter))]
        public double ItemFontSizePhone
        {
            get => (double) GetValue(ItemFontSizePhoneProperty);
            set => SetValue(ItemFontSizePhoneProperty, value);
        }

        public static readonly BindableProperty ItemFontSizeTabletProperty = BindableProperty.Create(
            nameof(ItemFontSizeTablet), typeof(double), typeof(DropDownList),
            16d,
            propertyChanged: ItemFontSizeTabletPropertyChanged);

        private static void ItemFontSizeTabletPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((DropDownList) bindable).SetItemFontSize();
        }

        [TypeConverter(typeof(FontSizeConverter))]
        public double ItemFontSizeTablet
        {
            get => (double) GetValue(ItemFontSizeTabletProperty);
            set => SetValue(ItemFontSizeTabletProperty, value);
        }

        /// <summary>
        /// Only SetItemFontSize assigns this, copying the phone or tablet value.
        /// </summary>
        public static readonly BindableProperty ItemFontSizeProperty = BindableProperty.Create(
            nameof(ItemFontSize), typeof(double), typeof(DropDownList),
            14d);

        [TypeConverter(typeof(FontSizeConverter))]
        public double ItemFontSize
        {
            get => (double) GetValue(ItemFontSizeProperty);
            private set => SetValue(ItemFontSizeProperty, value);
        }

        public static readonly BindableProperty ItemMaxLinesProperty =
            BindableProperty.Create(nameof(ItemMaxLines), typeof(int), typeof(DropDownList), 1);

        public int ItemMaxLines
        {
            get => (int) GetValue(ItemMaxLinesProperty);
            set => SetValue(ItemMaxLinesProperty, value);
        }

        public static readonly BindableProperty ItemLineBreakModeProperty = BindableProperty.Create(
            nameof(ItemLineBreakMode), typeof(LineBreakMode), typeof(DropDownList), LineBreakMode.MiddleTruncation);

        public LineBreakMode ItemLineBreakMode
        {
            get => (LineBreakMode) GetValue(ItemLineBreakModeProperty);
            set => SetValue(ItemLineBreakModeProperty, value);
        }

        public static readonly BindableProperty CanFilterProperty =
            BindableProperty.Create(nameof(CanFilter), typeof(bool), typeof(DropDownList), false);

        public bool CanFilter
        {
            get => (bool) GetValue(CanFilterProperty);
            set => SetValue(CanFilterProperty, value);
        }

        public static readonly BindableProperty FilterTextProperty =
            BindableProperty.Create(nameof(FilterText), typeof(string), typeof(DropDownList));

        public string FilterText
        {
            get => (string) GetValue(FilterTextProperty);
            set => SetValue(FilterTextProperty, value);
        }

        public static readonly BindableProperty FilterCommandProperty = BindableProperty.Create(
            nameof(FilterCommand), typeof(Command), typeof(DropDownList), null, BindingMode.OneWay);

        public Command FilterCommand
        {
            get => (Command) GetValue(FilterCommandProperty);
            set => SetValue(FilterCommandProperty, value);
        }

        public static readonly BindableProperty RowHeightProperty =
            BindableProperty.Create(nameof(RowHeight), typeof(int), typeof(DropDownList), 40,
                propertyChanged: RowHeightPropertyChanged);

        private static void RowHeightPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((DropDownList) bindable).RecalculateListHeight();
        }

        public int RowHeight
        {
            get => (int) GetValue(RowHeightProperty);
            set => SetValue(RowHeightProperty, value);
        }

        public static readonly BindableProperty VisibleItemCountProperty = BindableProperty.Create(
            nameof(VisibleItemCount), typeof(ItemCount), typeof(DropDownList), ItemCount.Auto,
            propertyChanged: VisibleItemCountPropertyChanged);

        private static void VisibleItemCountPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((DropDownList) bindable).RecalculateListHeight();
        }

        public ItemCount VisibleItemCount
        {
            get => (ItemCount) GetValue(VisibleItemCountProperty);
            set => SetValue(VisibleItemCountProperty, value);
        }

        /// <summary>
        /// 200 equals the default 40-pixel rows times DefaultItemCount. It holds until the first
        /// recalculation.
        /// </summary>
        public static readonly BindableProperty CalculatedListHeightProperty = BindableProperty.Create(
            nameof(CalculatedListHeight), typeof(int), typeof(DropDownList), 200);

        public int CalculatedListHeight
        {
            get => (int) GetValue(CalculatedListHeightProperty);
            private set => SetValue(CalculatedListHeightProperty, value);
        }

        public static readonly BindableProperty DisabledMessageProperty = BindableProperty.Create(
            nameof(DisabledMessage), typeof(string), typeof(DropDownList), string.Empty);

        public string DisabledMessage
        {
            get => (string) GetValue(DisabledMessageProperty);
            set => SetValue(DisabledMessageProperty, value);
        }

        public static readonly BindableProperty ShowDisabledMessageProperty = BindableProperty.Create(
            nameof(ShowDisabledMessage), typeof(bool), typeof(DropDownList), false);

        public bool ShowDisabledMessage
        {
            get => (bool) GetValue(ShowDisabledMessageProperty);
            set => SetValue(ShowDisabledMessageProperty, value);
        }

        public event EventHandler<Events.ItemSelectedEventArgs> ItemSelected;

        private async void DownImageButton_Clicked(object sender, EventArgs e)
        {
            // While a disabled message is set to show, tapping only shows it and the list never
            // toggles.
            if (ShowDisabledMessage && !string.IsNullOrWhiteSpace(DisabledMessage))
            {
                var dialogService = new DialogService();
                await dialogService.DisplayAlert(string.Empty, DisabledMessage, AppResources.DialogsOk);
                return;
            }
            
            await ToggleList(!IsListVisible);
        }

        private async void ItemsListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Picking an item always closes the list.
            await ToggleList(false);
        }

        private async Task ToggleList(bool open)
        {
            double rotate = 0;
            
            if (open)
                rotate = 180;

            // The rotation finishes before the list is shown or hidden. 180 flips the arrow while
            // open, and 0 restores it.
            await DownImageButton.RotateXTo(rotate, 10);

            // The height is recomputed on every toggle, so Auto uses the item count at the moment
            // of opening.
            RecalculateListHeight();
            
            if (open)
                ScrollSelectedItemInToView();

            IsListVisible = open;
        }

        /// <summary>
        /// Sets the list height from the row count. Absolute uses its own count, so RowHeight 40
        /// with a value of 3 gives 120. Auto is worked out below. If VisibleItemCount is neither,
        /// the height stays as it was.
        /// </summary>
        private void RecalculateListHeight()
        {
            if (VisibleItemCount.IsAbsolute)
                CalculatedListHeight = RowHeight * VisibleItemCount.Value;

            if (VisibleItemCount.IsAuto)
            {
                var count = ItemsSource.TryCount();
                // Auto shows the item count only when it is 1 to 4. A null or 0 count, or 5 and
                // more, uses DefaultItemCount. With RowHeight 40: 3 items give 120, 12 items give
                // 200, an unknown count gives 200.
                var actualCount = count.GetValueOrDefault() > 0 && count.GetValueOrDefault() < DefaultItemCount ? count.GetValueOrDefault() : DefaultItemCount;

                CalculatedListHeight = RowHeight * actualCount;
            }
        }

        /// <summary>
        /// Scrolls the list to the new item and raises ItemSelected, passing the new value, which
        /// may be null.
        /// </summary>
        protected void OnItemSelected(object item)
        {
            ScrollSelectedItemInToView();
            ItemSelected?.Invoke(this, new Events.ItemSelectedEventArgs(item));
        }

        private void SetItemFontSize()
        {
            // Every idiom other than Phone uses the tablet size.
            if (DeviceInfo.Idiom == DeviceIdiom.Phone)
            {
                ItemFontSize = ItemFontSizePhone;
            }
            else
            {
                ItemFontSize = ItemFontSizeTablet;
            }
        }

        private void ScrollSelectedItemInToView()
        {
            // The target is taken now, not when the timer fires. A null SelectedItem falls back to
            // the first item in ItemsSource.
            var scrollToItem = SelectedItem ?? ItemsSource?.FirstOrDefault();

            // The scroll is deferred by 0.25 s and posted to the main thread. It therefore runs
            // after ToggleList has set IsListVisible. Returning false makes the timer fire once.
            Dispatcher.StartTimer(TimeSpan.FromSeconds(0.25), () =>
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    ItemsListView.ScrollTo(item: scrollToItem, position: ScrollToPosition.Center, animated: false);
                });

                return false;
            });
        }
    }
}
