/*
 * Shows a list of radio buttons bound to ItemsSource and keeps the chosen item in SelectedItem.
 * When a button becomes checked, its handler looks up the matching RadioButtonListItem by Value
 * and writes it to SelectedItem. The SelectedItem change callback then sets IsChecked on each
 * item. Replacing ItemsSource moves the CollectionChanged subscription from the old collection to
 * the new one. Both a replacement and later changes to the collection re-pick the layout
 * direction, unless ItemLayoutMode is Manual.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Quararel.Xamarin.Extensions;
using Quararel.Xamarin.Models;
using Quararel.Xamarin.Models.Enums;
using Xamarin.Forms;

namespace Quararel.Xamarin.Controls
{
    public partial class RadioButtonList : PrimaryControlBase
    {
        /// <summary>
        /// The default empty list is one instance, used by every control that never sets
        /// ItemsSource.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            "ItemsSource", typeof(IEnumerable), typeof(RadioButtonList), new List<RadioButtonListItem>(), BindingMode.OneWay, propertyChanged: ItemsSourcePropertyChanged);

        private static void ItemsSourcePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            RadioButtonList instance = (RadioButtonList)bindable;

            // First remove event handler
            if (oldValue != null)
            {
                // Unsubscribing the old collection stops it from calling UpdateLayout on this
                // control after ItemsSource has been replaced.
                if (oldValue is ObservableCollection<RadioButtonListItem> collection)
                    collection.CollectionChanged -= instance.ItemsSource_CollectionChanged;
            }

            // Then add event handler
            if (newValue != null)
            {
                // Only an ObservableCollection of RadioButtonListItem is watched, so edits to any
                // other collection type leave the layout as it was until ItemsSource itself is
                // replaced.
                if (newValue is ObservableCollection<RadioButtonListItem> collection)
                    collection.CollectionChanged += instance.ItemsSource_CollectionChanged;
            }

            // Update the display control with new source
            instance.UpdateLayout();
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(
            "SelectedItem", typeof(object), typeof(RadioButtonList), null, BindingMode.TwoWay, propertyChanged: SelectedItemPropertyChanged);

        private static void SelectedItemPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((RadioButtonList)bindable).CheckSelectedRadioButton();
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public static readonly BindableProperty ItemLayoutDirectionProperty = BindableProperty.Create(
            "ItemLayoutDirection", typeof(FlexDirection), typeof(RadioButtonList), FlexDirection.Column, BindingMode.OneWay);

        public FlexDirection ItemLayoutDirection
        {
            get { return (FlexDirection)GetValue(ItemLayoutDirectionProperty); }
            set { SetValue(ItemLayoutDirectionProperty, value); }
        }

        public static readonly BindableProperty ItemLayoutModeProperty = BindableProperty.Create(
            "ItemLayoutMode", typeof(RadioButtonListLayoutMode), typeof(RadioButtonList), RadioButtonListLayoutMode.Auto, BindingMode.OneWay);

        public RadioButtonListLayoutMode ItemLayoutMode
        {
            get { return (RadioButtonListLayoutMode)GetValue(ItemLayoutModeProperty); }
            set { SetValue(ItemLayoutModeProperty, value); }
        }

        public RadioButtonList()
        {
            InitializeComponent();
        }

        private void ColoredRadioButton_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // Unchecking the previous button also raises this event, and returning here keeps that
            // from overwriting the new selection.
            if (!e.Value) return;

            var radioButton = (ColoredRadioButton)sender;
            string selectedValue = radioButton.Value as string;
            // Picks the first item whose Value matches the button's Value read as a string, and
            // sets SelectedItem to null when nothing matches.
            SelectedItem = ItemsSource.OfType<RadioButtonListItem>().Where(x => x.Value == selectedValue).FirstOrDefault();
        }

        private void CheckSelectedRadioButton()
        {
            if (ItemsSource == null)
                return;

            // Each RadioButtonListItem is checked exactly when it equals SelectedItem, and entries
            // of other types are skipped.
            foreach (var item in ItemsSource)
            {
                RadioButtonListItem listItem = item as RadioButtonListItem;
                if (listItem != null)
                    listItem.IsChecked = item.Equals(SelectedItem);
            }
        }

        private void UpdateLayout()
        {
            if (ItemLayoutMode == RadioButtonListLayoutMode.Manual)
                return;

            // For example, four items give Row while three give Column, using the count that
            // TryCount reports.
            if (ItemsSource != null && ItemsSource.TryCount() > 3)
                ItemLayoutDirection = FlexDirection.Row;
            else
                ItemLayoutDirection = FlexDirection.Column;
        }

        private void ItemsSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any add, remove or reset of the watched collection reruns the count-based choice of
            // direction.
            UpdateLayout();
        }
    }
}
