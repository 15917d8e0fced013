// Stand-in for Syncfusion.Maui.Buttons' SfSegmentedControl: a MAUI view that shows one button per SfSegmentItem of
// ItemsSource (rebuilt when the collection changes), marks the selected one with its SelectedSegmentBackground, and
// raises SelectionChanged with the old and new index whenever SelectedIndex changes (a tapped segment sets it).
using System.Collections;
using System.Collections.Specialized;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Syncfusion.Maui.Core;

namespace Syncfusion.Maui.Buttons
{
    public class SfSegmentItem : BindableObject
    {
        public string Text { get; set; }
        public Color SelectedSegmentBackground { get; set; }
    }

    public class SelectionChangedEventArgs : EventArgs
    {
        public int? OldIndex { get; init; }
        public int? NewIndex { get; init; }
    }

    public class SfSegmentedControl : SfView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable),
            typeof(SfSegmentedControl), null, propertyChanged: (b, o, n) => ((SfSegmentedControl)b).OnItemsSourceChanged(o, n));

        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int?),
            typeof(SfSegmentedControl), null, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((SfSegmentedControl)b).OnSelectedIndexChanged((int?)o, (int?)n));

        public static readonly BindableProperty VisibleSegmentsCountProperty = BindableProperty.Create(nameof(VisibleSegmentsCount), typeof(int),
            typeof(SfSegmentedControl), 0);

        public static readonly BindableProperty SegmentHeightProperty = BindableProperty.Create(nameof(SegmentHeight), typeof(double),
            typeof(SfSegmentedControl), 40.0, propertyChanged: (b, o, n) => ((SfSegmentedControl)b)._Row.HeightRequest = (double)n);

        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(double),
            typeof(SfSegmentedControl), 0.0, propertyChanged: (b, o, n) => ((SfSegmentedControl)b).Rebuild());

        readonly Grid _Row = new() { HeightRequest = 40, ColumnSpacing = 0 };
        readonly List<(SfSegmentItem Item, Button Button)> _Segments = new();

        public SfSegmentedControl()
        {
            Content = _Row;
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public int? SelectedIndex
        {
            get => (int?)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        /// <summary>Held only: every segment gets an equal share of the width.</summary>
        public int VisibleSegmentsCount
        {
            get => (int)GetValue(VisibleSegmentsCountProperty);
            set => SetValue(VisibleSegmentsCountProperty, value);
        }

        public double SegmentHeight
        {
            get => (double)GetValue(SegmentHeightProperty);
            set => SetValue(SegmentHeightProperty, value);
        }

        public double CornerRadius
        {
            get => (double)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        void OnItemsSourceChanged(object oldValue, object newValue)
        {
            if (oldValue is INotifyCollectionChanged oldCollection)
                oldCollection.CollectionChanged -= OnItemsChanged;
            if (newValue is INotifyCollectionChanged newCollection)
                newCollection.CollectionChanged += OnItemsChanged;
            Rebuild();
        }

        void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => Rebuild();

        void Rebuild()
        {
            _Row.Clear();
            _Row.ColumnDefinitions.Clear();
            _Segments.Clear();
            var items = ItemsSource?.OfType<SfSegmentItem>().ToList() ?? new List<SfSegmentItem>();
            for (int i = 0; i < items.Count; i++)
            {
                int index = i;
                var button = new Button { Text = items[i].Text, CornerRadius = (int)CornerRadius };
                button.Clicked += (s, e) => SelectedIndex = index;
                _Row.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
                _Row.Add(button, i);
                _Segments.Add((items[i], button));
            }
            ShowSelection();
        }

        void OnSelectedIndexChanged(int? oldIndex, int? newIndex)
        {
            ShowSelection();
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs { OldIndex = oldIndex, NewIndex = newIndex });
        }

        void ShowSelection()
        {
            for (int i = 0; i < _Segments.Count; i++)
                _Segments[i].Button.BackgroundColor = i == SelectedIndex ? _Segments[i].Item.SelectedSegmentBackground : Colors.Transparent;
        }
    }
}
