/*
 * Presents a list of RadioButtonListItem objects as Syncfusion segment items and keeps a two-way
 * SelectedItem in step with the segmented control's selection. Assigning ItemsSource, or changing
 * an ObservableCollection<RadioButtonListItem> assigned to it, rebuilds InternalItems, with each
 * segment carrying its source item as BindingContext. A selection event maps the segment index
 * back to that item and writes SelectedItem. Writing SelectedItem looks up the item's position and
 * updates SelectedIndex.
 */
using Newtonsoft.Json.Linq;
using Quararel.Xamarin.Models;
using Syncfusion.XForms.Buttons;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Quararel.Xamarin.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SegmentList : PrimaryControlBase
    {
        /// <summary>
        /// The default is one List object created once, when the property is registered; no changed
        /// callback runs for it, so InternalItems starts empty until ItemsSource is set.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty=
            BindableProperty.Create(
                "ItemsSource", typeof(IEnumerable), typeof(SegmentList), 
                new List<RadioButtonListItem>(), BindingMode.OneWay, null, 
                ItemsSourcePropertyChanged);
        public static readonly BindableProperty SelectedItemProperty=
            BindableProperty.Create(
                "SelectedItem",typeof(object),typeof(SegmentList),null,BindingMode.TwoWay,null,
                SelectedItemPropertyChanged);
        public static readonly BindableProperty SegmentHeightProperty= 
            BindableProperty.Create(
                "SegmentHeight",typeof(double),typeof(SegmentList),double.Parse("30"));
        public static readonly BindableProperty CornerRadiusPropety =
            BindableProperty.Create(
                "CornerRadius", typeof(double), typeof(SegmentList), double.Parse("15"));
        public static readonly BindableProperty ListColorProperty =
            BindableProperty.Create(
                "ListColor",typeof(Color),typeof(SegmentList),Color.FromHex("#0A9C4A"));
        public static readonly BindableProperty SelectedTextColorProperty =
                   BindableProperty.Create(
                       "SelectedTextColor", typeof(Color), typeof(SegmentList),Color.White);

        /// <summary>
        /// Moves the CollectionChanged subscription from the old collection to the new one so a
        /// replaced collection no longer triggers rebuilds. Any other IEnumerable is read only at
        /// assignment time.
        /// </summary>
        private static void ItemsSourcePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var Control = bindable as SegmentList;
            if(oldValue is ObservableCollection<RadioButtonListItem> oldColl)
                oldColl.CollectionChanged -= Control.ItemsSource_CollectionChanged;
            if (newValue is ObservableCollection<RadioButtonListItem> newColl)
                newColl.CollectionChanged += Control.ItemsSource_CollectionChanged; 
            Control.UpdateSFItems();
        }
        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set=>SetValue(ItemsSourceProperty, value);
        }
        private static void SelectedItemPropertyChanged(BindableObject bindable, object oldValue, object newValue)=>
            (bindable as SegmentList).SetSelectedIndex();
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
            set => SetValue(SelectedTextColorProperty,value);
        }
        /// <summary>
        /// Segment items built from ItemsSource, one per source item and in the same order, so an
        /// index here is also a position in ItemsSource.
        /// </summary>
        ObservableCollection<SfSegmentItem> _InternalItems;
        public  ObservableCollection<SfSegmentItem> InternalItems
        {
            get=>_InternalItems;
            set
            {
                _InternalItems = value;
                OnPropertyChanged(nameof(InternalItems));
            }
        }
        int _SelectedIndex;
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
            // Created before InitializeComponent because UpdateSFItems calls Clear on it and would
            // fail on null.
            InternalItems = new ObservableCollection<SfSegmentItem>();
            InitializeComponent();
        }
        /// <summary>
        /// Rebuilds from scratch on every change rather than applying the individual collection
        /// edit. Each element is cast to RadioButtonListItem, so an element of another type throws.
        /// ListColor is copied into each segment when it is built, so a later ListColor change
        /// affects only segments built after it.
        /// </summary>
        void UpdateSFItems()
        {
            InternalItems.Clear();
            if(ItemsSource==null) 
                return;
            foreach(RadioButtonListItem Item in ItemsSource)
            {
                var Segment = new SfSegmentItem
                {
                    Text = Item.Label,
                    SelectionBackgroundColor = ListColor,
                    BindingContext = Item
                };
                InternalItems.Add(Segment);
            }
        }
        /// <summary>
        /// Walks ItemsSource until an item matches SelectedItem by ==. For example, with items A,
        /// B, C and SelectedItem B, it sets SelectedIndex to 1. If nothing matches, as with a null
        /// SelectedItem, SelectedIndex keeps its old value.
        /// </summary>
        void SetSelectedIndex()
        {
            if(ItemsSource==null)
                return;
            int index = 0;
            foreach(var Obj in ItemsSource)
            {
                if((RadioButtonListItem)Obj == SelectedItem)
                {
                    // When the index already matches, it stops without a setter call, so no extra
                    // PropertyChanged is raised.
                    if(SelectedIndex == index)
                        break;
                    SelectedIndex = index;
                    return;
                }
                index++;
            }
        }
        private void ItemsSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateSFItems();
        }
        private void SfSegmentedControl_SelectionChanged
            (object sender, Syncfusion.XForms.Buttons.SelectionChangedEventArgs e)
        {
            // Out-of-range indexes, such as a negative index when nothing is selected, are
            // ignored, and SelectedItem stays as it was.
            if(e.Index < 0 || e.Index>= InternalItems.Count)
                return;
            SfSegmentItem Item = InternalItems[e.Index];
            // The check skips a redundant write. A real write runs SelectedItemPropertyChanged,
            // which stops early once SelectedIndex already equals this index.
            if(Item.BindingContext!=SelectedItem)
                SelectedItem = Item.BindingContext;
        }
    }
}
