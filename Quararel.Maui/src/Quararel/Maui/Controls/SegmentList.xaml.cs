/*
 * A segmented-choice control that mirrors a bindable ItemsSource of RadioButtonListItem objects
 * into an observable list of SfSegmentItem entries, exposed as InternalItems, together with a
 * SelectedIndex. Setting ItemsSource, or changing it when it is an
 * ObservableCollection<RadioButtonListItem>, rebuilds that list. Setting SelectedItem moves
 * SelectedIndex to the matching position. A segment selection event writes a copy of the matching
 * source item back into SelectedItem, which is two-way bound.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using Quararel.Maui.Models;
using Syncfusion.Maui.Buttons;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Quararel.Maui.Controls;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class SegmentList : PrimaryControlBase
{
    /// <summary>
    /// The default List is created once in this static initializer, so every instance left at the
    /// default shares that one empty list.
    /// </summary>
    public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SegmentList), new List<RadioButtonListItem>(), BindingMode.OneWay, propertyChanged: ItemsSourcePropertyChanged);

    public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SegmentList), null, BindingMode.TwoWay, propertyChanged: SelectedItemPropertyChanged);

    public static readonly BindableProperty SegmentHeightProperty = BindableProperty.Create(nameof(SegmentHeight), typeof(double), typeof(SegmentList), 30.0);

    public static readonly BindableProperty CornerRadiusPropety = BindableProperty.Create(nameof(CornerRadius), typeof(double), typeof(SegmentList), 15.0);

    public static readonly BindableProperty ListColorProperty = BindableProperty.Create(nameof(ListColor), typeof(Color), typeof(SegmentList), Color.FromArgb("#0A9C4A"));

    public static readonly BindableProperty SelectedTextColorProperty = BindableProperty.Create(nameof(SelectedTextColor), typeof(Color), typeof(SegmentList), Microsoft.Maui.Graphics.Colors.LightGray);

    private static void ItemsSourcePropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var control = (SegmentList)bindable;

        // The handler is removed from the old collection so that a replaced source no longer
        // rebuilds this control's segments.
        if (oldValue is ObservableCollection<RadioButtonListItem> oldCollection)
            oldCollection.CollectionChanged -= control.ItemsSource_CollectionChanged;

        if (newValue is ObservableCollection<RadioButtonListItem> newCollection)
            newCollection.CollectionChanged += control.ItemsSource_CollectionChanged;

        // Any other IEnumerable is read once here and is not tracked afterward.
        control.UpdateSFItems();
    }

    public IEnumerable ItemsSource
    {
        get => (IEnumerable)GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    private static void SelectedItemPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        ((SegmentList)bindable).SetSelectedIndex();
    }

    public object SelectedItem
    {
        get => GetValue(SelectedItemProperty);
        set => SetValue(SelectedItemProperty, value);
    }

    public double SegmentHeight
    {
        get => (double)GetValue(SegmentHeightProperty);
        set => SetValue(SegmentHeightProperty, value);
    }

    public double CornerRadius
    {
        get => (double)GetValue(CornerRadiusPropety);
        set => SetValue(CornerRadiusPropety, value);
    }

    public Color ListColor
    {
        get => (Color)GetValue(ListColorProperty);
        set => SetValue(ListColorProperty, value);
    }

    public Color SelectedTextColor
    {
        get => (Color)GetValue(SelectedTextColorProperty);
        set => SetValue(SelectedTextColorProperty, value);
    }

    private ObservableCollection<SfSegmentItem> _InternalItems;
    public ObservableCollection<SfSegmentItem> InternalItems
    {
        get => _InternalItems;
        set
        {
            _InternalItems = value;
            OnPropertyChanged(nameof(InternalItems));
        }
    }

    private int _SelectedIndex;
    public int SelectedIndex
    {
        get => _SelectedIndex;
        set
        {
            _SelectedIndex = value;
            OnPropertyChanged(nameof(SelectedIndex));
        }
    }

    public SegmentList()
    {
        // The list must exist before InitializeComponent, because bindings applied there can fire
        // ItemsSourcePropertyChanged, which clears and fills InternalItems.
        InternalItems = new ObservableCollection<SfSegmentItem>();
        InitializeComponent();
    }

    void ItemsSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        UpdateSFItems();
    }

    private void UpdateSFItems()
    {
        // Rebuilds the whole list on every change rather than patching it. ListColor is copied
        // into each item here, so later ListColor changes reach segments only at the next rebuild.
        InternalItems.Clear();

        if (ItemsSource is null)
            return;

        // The cast inside foreach throws InvalidCastException if any element is not a
        // RadioButtonListItem.
        foreach (RadioButtonListItem item in ItemsSource)
        {
            var sfSegmentItem = new SfSegmentItem
            {
                Text = item.Label,
                SelectedSegmentBackground = ListColor,
            };
            InternalItems.Add(sfSegmentItem);
        }
    }

    private void SetSelectedIndex()
    {
        // If no item matches, SelectedIndex keeps its previous value.
        int index = 0;

        if (ItemsSource is null)
            return;

        foreach (var item in ItemsSource)
        {
            // Matching uses the == operator of RadioButtonListItem after the cast, so the result
            // depends on how that type defines equality.
            if ((RadioButtonListItem)item == SelectedItem)
            {
                // Skipping an equal index avoids raising a redundant PropertyChanged for
                // SelectedIndex.
                if (SelectedIndex == index)
                    break;

                SelectedIndex = index;
                break;
            }

            index += 1;
        }
    }

    private void SfSegmentedControl_SelectionChanged(object sender, Syncfusion.Maui.Buttons.SelectionChangedEventArgs e)
    {
        int? selection = e.NewIndex;
        // A null NewIndex fails both comparisons and is ignored. With three segments, index 2
        // passes and index 3 is rejected.
        if (selection >= 0 && selection < InternalItems.Count)
        {
            int newIndex = selection ?? 0;
            var selectedSegmentItem = InternalItems[newIndex];
            // Source items are found by label text, and the loop does not break, so when two items
            // share a label the later one becomes SelectedItem.
            foreach (RadioButtonListItem item in ItemsSource)
            {
                if (item.Label.Equals(selectedSegmentItem.Text))
                {
                    // A new instance carrying only Value and Label is assigned, which raises
                    // SelectedItemPropertyChanged and so runs SetSelectedIndex.
                    this.SelectedItem = new RadioButtonListItem
                    {
                        Value = item.Value,
                        Label = item.Label
                    };
                }
            }
        }
    }
}
