/*
 * Provides a scrollable, bindable list of checkboxes built on PrimaryControlBase. ItemsSource
 * supplies CheckboxListItem entries. Each check or uncheck on a ColoredCheckbox is mapped back, by
 * its string Value, to the matching entry, and that entry is added to or removed from
 * SelectedItems. Label styling is held on the list and copied onto a checkbox whenever that
 * checkbox's binding context changes. Scrolling matches an item against the binding contexts of
 * ItemsStackLayout's children and asks ItemsScrollView to scroll to that child, either through
 * ScrollToItemAsync or by setting ScrollToItem.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using QuararelModels = Quararel.Xamarin.Models;

namespace Quararel.Xamarin.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CheckboxList : PrimaryControlBase
    {

        #region Properties

        /// <summary>
        /// Gets or sets the source of the CheckboxList
        /// </summary>
        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }
        /// <summary>
        /// The default list is created once, when the static field is initialized, so every
        /// CheckboxList left at the default reads that same instance.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create("ItemsSource", typeof(IEnumerable), typeof(CheckboxList),
                                    defaultValue: new List<QuararelModels.CheckboxListItem>(), defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Gets or sets the SelectedItems of the CheckboxList
        /// </summary>
        public IList<object> SelectedItems
        {
            get => (IList<object>)GetValue(SelectedItemsProperty);
            set => SetValue(SelectedItemsProperty, value);
        }
        /// <summary>
        /// Each CheckboxList that keeps the default gets its own list,
        /// so additions show up only in that one.
        /// </summary>
        public static readonly BindableProperty SelectedItemsProperty =
            BindableProperty.Create("SelectedItems", typeof(IList<object>), typeof(CheckboxList),
                                    defaultBindingMode: BindingMode.OneWay, defaultValueCreator: bindable => new List<object>());

        /// <summary>
        /// Gets or sets the Label Font of this CheckboxList
        /// </summary>
        [TypeConverter(typeof(FontSizeConverter))]
        public double LabelFontSize
        {
            get => (double)GetValue(LabelFontSizeProperty);
            set => SetValue(LabelFontSizeProperty, value);
        }
        public static readonly BindableProperty LabelFontSizeProperty =
            BindableProperty.Create("LabelFontSize", typeof(double), typeof(CheckboxList),
                                    defaultValue: Device.GetNamedSize(NamedSize.Large, typeof(Label)), defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Gets or sets the Text Color of the Label for this CheckboxList
        /// </summary>
        public Color LabelTextColor
        {
            get => (Color)GetValue(LabelTextColorProperty);
            set => SetValue(LabelTextColorProperty, value);
        }
        public static readonly BindableProperty LabelTextColorProperty =
            BindableProperty.Create("LabelTextColor", typeof(Color), typeof(CheckboxList),
                                    defaultValue: Color.Black, defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Gets or sets the Maximum Lines of this CheckboxList
        /// </summary>
        public int LabelMaxLines
        {
            get => (int)GetValue(LabelMaxLinesProperty);
            set => SetValue(LabelMaxLinesProperty, value);
        }
        public static readonly BindableProperty LabelMaxLinesProperty =
            BindableProperty.Create("LabelMaxLines", typeof(int), typeof(CheckboxList),
                                    defaultValue: -1, defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Gets or sets the Line Break Mode this CheckboxList
        /// </summary>
        public LineBreakMode LabelLineBreakMode
        {
            get => (LineBreakMode)GetValue(LabelLineBreakModeProperty);
            set => SetValue(LabelLineBreakModeProperty, value);
        }
        public static readonly BindableProperty LabelLineBreakModeProperty =
            BindableProperty.Create("LabelLineBreakMode", typeof(LineBreakMode), typeof(CheckboxList),
                                    defaultValue: LineBreakMode.WordWrap, defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Set an item to instantly scroll the list to
        /// </summary>
        public QuararelModels.CheckboxListItem ScrollToItem
        {
            get => (QuararelModels.CheckboxListItem)GetValue(ScrollToItemProperty);
            set => SetValue(ScrollToItemProperty, value);

        }
        public static readonly BindableProperty ScrollToItemProperty =
            BindableProperty.Create("ScrollToItem", typeof(QuararelModels.CheckboxListItem),
                typeof(CheckboxList), defaultValue: null, defaultBindingMode: BindingMode.OneWay,
                propertyChanged: ScrollToItemPropertyChanged);

        /// <summary>
        /// Only scrolls when the new value is a CheckboxListItem, so setting ScrollToItem to null
        /// does nothing. Being async void, it hands control back to the property system before the
        /// scroll finishes.
        /// </summary>
        static async void ScrollToItemPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is CheckboxList cbl && newValue is QuararelModels.CheckboxListItem item)
            {
                await cbl.ScrollToItemAsync(item);
            }
        }

        #endregion Properties

        #region Constructor
        /// <summary>
        /// Create a CheckboxList
        /// </summary>
        public CheckboxList()
        {
            // Loads the XAML-defined children, including ItemsStackLayout and ItemsScrollView,
            // which the scroll and event code rely on.
            InitializeComponent();
	    }

        #endregion Constructor

        #region Public Members

        /// <summary>
        /// Scroll to an item within the list asynchronously
        /// </summary>
        public async System.Threading.Tasks.Task ScrollToItemAsync(QuararelModels.CheckboxListItem item)
        {
            if (item == null)
            {
                return;
            }

            // BindingContext is typed object, so == here is reference equality and an equal but
            // distinct instance is not found. An item with no rendered child leads to the early
            // return below.
            View itemView = ItemsStackLayout.Children.Where(x => x.BindingContext == item).FirstOrDefault();

            if (itemView == null)
            {
                return;
            }

            // Animates the scroll so the item's view lands at the top edge of the scroll view.
            await ItemsScrollView.ScrollToAsync(itemView, ScrollToPosition.Start, true);
        }

        #endregion Public Members

        #region Event Handlers

        private void ColoredCheckbox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // Nothing is tracked while SelectedItems has been bound or set to null, though the
            // checkbox itself still changes state.
            if (SelectedItems == null)
            {
                return;
            }

            ColoredCheckbox coloredCheckbox = (ColoredCheckbox)sender;

            var checkboxValue = coloredCheckbox.Value as string;
            // OfType skips any ItemsSource entries that are not CheckboxListItem. Taking the first
            // match means two entries sharing a Value always resolve to the earlier one. When
            // nothing matches, checkboxItem is null, and null is what gets added or removed.
            var checkboxItem = ItemsSource.OfType<QuararelModels.CheckboxListItem>().Where(x => x.Value == checkboxValue).Cast<object>().FirstOrDefault();

            // e.Value is the new checked state: false removes the entry if present, and true
            // appends it.
            if (!e.Value)
            {
                if(SelectedItems.Contains(checkboxItem))
                    SelectedItems.Remove(checkboxItem);
                return;
            }

            // Appends at the end, so SelectedItems keeps the order in which boxes were checked.
            SelectedItems.Add(checkboxItem);
        }

        /// <summary>
        /// Copies the current label settings onto the checkbox each time its binding context
        /// changes. Later changes to LabelFontSize or the other label properties do not reach
        /// checkboxes whose context stays the same.
        /// </summary>
        private void ColoredCheckbox_BindingContextChanged(object sender, EventArgs e)
        {
            (sender as ColoredCheckbox).LabelFontSize = LabelFontSize;
            (sender as ColoredCheckbox).LabelTextColor = LabelTextColor;
            (sender as ColoredCheckbox).LabelMaxLines = LabelMaxLines;
            (sender as ColoredCheckbox).LabelLineBreakMode = LabelLineBreakMode;
        }

        #endregion Event Handlers
    }
}
