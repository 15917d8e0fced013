/*
 * A Xamarin.Forms checklist control shows checkbox items and keeps SelectedItems in step with
 * which boxes are checked. Each ColoredCheckbox registers itself in CheckboxList when its binding
 * context is set, and takes the control's label styling then. When a box is checked or unchecked,
 * the change handler finds the matching CheckboxListItem by its string Value and adds it to or
 * removes it from SelectedItems. Once two or more items are selected, every other box is greyed
 * and made read-only, and unchecking a selected box enables all boxes again. Setting ScrollToItem
 * scrolls the view so that item's row is at the top.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Quararel.Xamarin.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Quararel.Xamarin.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SafetyChecklistCheckboxList : PrimaryControlBase
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SafetyChecklistCheckboxList), new List<CheckboxListItem>(), BindingMode.TwoWay);
        /// <summary>
        /// The defaultValueCreator gives each control instance its own new list, so selections are
        /// not shared between controls.
        /// </summary>
        public static readonly BindableProperty SelectedItemsProperty = BindableProperty.Create(nameof(SelectedItems), typeof(IList<object>), typeof(SafetyChecklistCheckboxList), null, BindingMode.OneWay, defaultValueCreator: bindable => new List<object>());
        /// <summary>
        /// Filled by ColoredCheckbox_BindingContextChanged and walked by
        /// ColoredCheckbox_CheckedChanged when it greys out or enables checkboxes.
        /// </summary>
        public static readonly BindableProperty CheckboxListProperty = BindableProperty.Create(nameof(CheckboxList), typeof(IList<ColoredCheckbox>), typeof(SafetyChecklistCheckboxList), null, BindingMode.OneWay, defaultValueCreator: bindable => new List<ColoredCheckbox>());
        public static readonly BindableProperty LabelFontSizeProperty = BindableProperty.Create(nameof(LabelFontSize), typeof(double), typeof(SafetyChecklistCheckboxList), Device.GetNamedSize(NamedSize.Large, typeof(Label)), BindingMode.OneWay);
        public static readonly BindableProperty LabelTextColorProperty = BindableProperty.Create(nameof(LabelTextColor), typeof(Color), typeof(SafetyChecklistCheckboxList), Color.Black, BindingMode.OneWay);
        public static readonly BindableProperty LabelMaxLinesProperty = BindableProperty.Create(nameof(LabelMaxLines), typeof(int), typeof(SafetyChecklistCheckboxList), -1, BindingMode.OneWay);
        public static readonly BindableProperty LabelLineBreakModeProperty = BindableProperty.Create(nameof(LabelLineBreakMode), typeof(LineBreakMode), typeof(SafetyChecklistCheckboxList), LineBreakMode.WordWrap, BindingMode.OneWay);

        /// <summary>
        /// Runs when ScrollToItem is given a new value. Setting the same item again does not raise
        /// the change, so it does not scroll a second time. Anything that is not a CheckboxListItem
        /// is ignored.
        /// </summary>
        private static async void ScrollToItemPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            SafetyChecklistCheckboxList checkboxStackList = bindable as SafetyChecklistCheckboxList;

            CheckboxListItem itemToScroll = newValue as CheckboxListItem;

            if (checkboxStackList == null || itemToScroll == null) return;

            await checkboxStackList.ScrollToItemAsync(itemToScroll);
        }

        public static readonly BindableProperty ScrollToItemProperty = BindableProperty.Create(
            nameof(ScrollToItem), typeof(CheckboxListItem), typeof(SafetyChecklistCheckboxList), null, BindingMode.OneWay,
            propertyChanged: ScrollToItemPropertyChanged);

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public IList<object> SelectedItems
        {
            get { return (IList<object>)GetValue(SelectedItemsProperty); }
            set { SetValue(SelectedItemsProperty, value); }
        }

        public IList<ColoredCheckbox> CheckboxList
        {
            get { return (IList<ColoredCheckbox>)GetValue(CheckboxListProperty); }
            set { SetValue(CheckboxListProperty, value); }
        }

        [TypeConverter(typeof(FontSizeConverter))]
        public double LabelFontSize
        {
            get { return (double)GetValue(LabelFontSizeProperty); }
            set { SetValue(LabelFontSizeProperty, value); }
        }

        public Color LabelTextColor
        {
            get { return (Color)GetValue(LabelTextColorProperty); }
            set { SetValue(LabelTextColorProperty, value); }
        }

        public int LabelMaxLines
        {
            get { return (int)GetValue(LabelMaxLinesProperty); }
            set { SetValue(LabelMaxLinesProperty, value); }
        }

        public LineBreakMode LabelLineBreakMode
        {
            get { return (LineBreakMode)GetValue(LabelLineBreakModeProperty); }
            set { SetValue(LabelLineBreakModeProperty, value); }
        }

        public CheckboxListItem ScrollToItem
        {
            get { return (CheckboxListItem)GetValue(ScrollToItemProperty); }
            set { SetValue(ScrollToItemProperty, value); }
        }

        public SafetyChecklistCheckboxList()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Finds the first row in ItemsStackLayout whose BindingContext is this item, by reference,
        /// and scrolls to it with animation so it sits at the top. If no row is bound to the item,
        /// nothing happens.
        /// </summary>
        public async Task ScrollToItemAsync(CheckboxListItem item)
        {
            if (item == null) return;

            View itemView = ItemsStackLayout.Children.Where(x => x.BindingContext == item).FirstOrDefault();

            if (itemView == null) return;

            await ItemsScrollView.ScrollToAsync(itemView, ScrollToPosition.Start, true);
        }

        private void ColoredCheckbox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // With no SelectedItems list there is nothing to track, so the greying rule is skipped
            // too.
            if (SelectedItems == null) return;

            var checkbox = (ColoredCheckbox)sender;
            // Checkboxes and items are linked only through their string Value. If no item has that
            // Value, source is null.
            var checkboxValue = (checkbox.Value as string);
            var source = this.ItemsSource.OfType<CheckboxListItem>().Where(x => x.Value == checkboxValue).Cast<object>().FirstOrDefault();

            // Unchecking only has an effect if the item was selected. Then every checkbox in
            // CheckboxList is set back to black and editable, not just the ones greyed earlier.
            if (!e.Value)
            {
                if (SelectedItems.Contains(source))
                {
                    SelectedItems.Remove(source);

                    //Make the other items in the checkbox collection enabled para di sila mag-gray
                    foreach (var checkboxListItem in this.CheckboxList)
                    {
                        checkboxListItem.LabelTextColor = Color.Black;
                        checkboxListItem.IsReadOnly = false;
                    }
                }
            }
            else
            {
                // For example, check A and then B: after B the count is 2, so each item whose
                // IsChecked is still false has its checkbox greyed and made read-only, while A and
                // B stay editable.
                SelectedItems.Add(source);

                if (SelectedItems.Count >= 2)
                {
                    foreach (var item in ItemsSource.Cast<CheckboxListItem>().Where(x => x.IsChecked == false))
                    {
                        // The checkbox Value is compared through ToString with the item's string
                        // Value, so one item can match several checkboxes.
                        foreach (var chk in this.CheckboxList.Where(y => y.Value.ToString() == item.Value))
                        {
                            chk.LabelTextColor = Color.Gray;
                            chk.IsReadOnly = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The label settings are copied once, when the binding context is set. Changing
        /// LabelFontSize, LabelTextColor, LabelMaxLines or LabelLineBreakMode afterwards does not
        /// update checkboxes that are already bound.
        /// </summary>
        private void ColoredCheckbox_BindingContextChanged(object sender, EventArgs e)
        {
            var coloredCheckbox = sender as ColoredCheckbox;
            coloredCheckbox.LabelFontSize = this.LabelFontSize;
            coloredCheckbox.LabelTextColor = this.LabelTextColor;
            coloredCheckbox.LabelMaxLines = this.LabelMaxLines;
            coloredCheckbox.LabelLineBreakMode = this.LabelLineBreakMode;
            // The checkbox is appended each time this event fires, which puts it in reach of the
            // greying and enabling loops.
            this.CheckboxList.Add(coloredCheckbox);
        }
    }
}
