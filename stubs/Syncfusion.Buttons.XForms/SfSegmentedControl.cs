// Stand-in for Syncfusion's SfSegmentedControl and SfSegmentItem (Syncfusion.Buttons.XForms, not served
// here): one Xamarin.Forms button per item; tapping a segment, or setting SelectedIndex, selects it,
// colours it and raises SelectionChanged.
using System;
using System.Collections;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    public class SfSegmentItem : BindableObject
    {
        public string Text { get; set; }
        public Color SelectionBackgroundColor { get; set; }
    }

    public class SelectionChangedEventArgs : EventArgs
    {
        public int Index { get; set; }
    }

    public class SfSegmentedControl : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfSegmentedControl),
            propertyChanged: (b, o, n) => ((SfSegmentedControl)b).OnItemsSourceChanged(o, n));
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SfSegmentedControl), -1, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SfSegmentedControl)b).OnSelectedIndexChanged());
        public static readonly BindableProperty VisibleSegmentsCountProperty = BindableProperty.Create(nameof(VisibleSegmentsCount), typeof(int), typeof(SfSegmentedControl), 0);
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(SfSegmentedControl), Color.Default);
        public static readonly BindableProperty FontColorProperty = BindableProperty.Create(nameof(FontColor), typeof(Color), typeof(SfSegmentedControl), Color.Default, propertyChanged: Restyle);
        public static readonly BindableProperty SelectionTextColorProperty = BindableProperty.Create(nameof(SelectionTextColor), typeof(Color), typeof(SfSegmentedControl), Color.Default, propertyChanged: Restyle);
        public static readonly BindableProperty SegmentHeightProperty = BindableProperty.Create(nameof(SegmentHeight), typeof(double), typeof(SfSegmentedControl), 40d);
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(double), typeof(SfSegmentedControl), 0d);

        readonly StackLayout _Segments = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };

        public SfSegmentedControl() => Content = _Segments;

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public int VisibleSegmentsCount { get => (int)GetValue(VisibleSegmentsCountProperty); set => SetValue(VisibleSegmentsCountProperty, value); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public Color FontColor { get => (Color)GetValue(FontColorProperty); set => SetValue(FontColorProperty, value); }
        public Color SelectionTextColor { get => (Color)GetValue(SelectionTextColorProperty); set => SetValue(SelectionTextColorProperty, value); }
        public double SegmentHeight { get => (double)GetValue(SegmentHeightProperty); set => SetValue(SegmentHeightProperty, value); }
        public double CornerRadius { get => (double)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        void OnItemsSourceChanged(object oldValue, object newValue)
        {
            if (oldValue is INotifyCollectionChanged oldItems)
                oldItems.CollectionChanged -= Items_CollectionChanged;
            if (newValue is INotifyCollectionChanged newItems)
                newItems.CollectionChanged += Items_CollectionChanged;
            BuildSegments();
        }

        void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => BuildSegments();

        void BuildSegments()
        {
            _Segments.Children.Clear();
            if (ItemsSource == null)
                return;
            foreach (SfSegmentItem item in ItemsSource)
            {
                var button = new Button { Text = item.Text, HorizontalOptions = LayoutOptions.FillAndExpand, BindingContext = item };
                button.SetBinding(HeightRequestProperty, new Binding(nameof(SegmentHeight), source: this));
                button.SetBinding(Button.BorderColorProperty, new Binding(nameof(BorderColor), source: this));
                button.Clicked += (s, e) => SelectedIndex = _Segments.Children.IndexOf((View)s);
                _Segments.Children.Add(button);
            }
            Restyle(this, null, null);
        }

        void OnSelectedIndexChanged()
        {
            Restyle(this, null, null);
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs { Index = SelectedIndex });
        }

        static void Restyle(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (SfSegmentedControl)bindable;
            for (var i = 0; i < control._Segments.Children.Count; i++)
            {
                var button = (Button)control._Segments.Children[i];
                var selected = i == control.SelectedIndex;
                button.BackgroundColor = selected ? ((SfSegmentItem)button.BindingContext).SelectionBackgroundColor : Color.Transparent;
                button.TextColor = selected ? control.SelectionTextColor : control.FontColor;
            }
        }
    }
}
