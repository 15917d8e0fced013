/*
 * Builds a drop-down control in code: a header with an optional filter, a value box showing the
 * list's selected item's text and color, and a list two-way bound to SelectedItem.
 */
using System;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using Quararel.Maui.Converters;
using Quararel.Maui.Helpers;
using Quararel.Maui.Templates;

namespace Quararel.Maui.Controls
{
    public partial class DropDownList : PrimaryControlBase
    {
        private Frame MainFrame;
        private Entry SelectedValueEntry;
        private ImageButton DownImageButton;
        private ListView ItemsListView;

        public DropDownList()
        {
            InitializeComponent();
        }

        protected override object ProvideSelectedValue()
        {
            // With no selection, this returns a new plain object rather than null.
            if (ItemsListView.SelectedItem == null) return new object();

            return ((Models.DropDownListItem)ItemsListView.SelectedItem).Value;
        }

        private void InitializeComponent()
        {
            var resources = new ResourceDictionary();
            Microsoft.Maui.Controls.Xaml.ResourceDictionaryHelpers.LoadFromSource(resources,
                new Uri("/Resources/Styles/Styles.xaml;assembly=Quararel.Maui", UriKind.RelativeOrAbsolute),
                "Resources/Styles/Styles.xaml",
                typeof(DropDownList).Assembly,
                null);

            object FindResource(string key)
            {
                if (resources.TryGetValue(key, out var value))
                {
                    return value;
                }

                return Application.Current?.Resources[key];
            }

            var rootGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                ColumnSpacing = 0d,
                RowSpacing = 0d,
                BackgroundColor = Colors.Transparent,
                Resources = resources
            };
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            // Header and filter row
            var headerRow = new StackLayout { Orientation = StackOrientation.Horizontal };

            var headerStackLayout = new StackLayout();
            headerStackLayout.Style = (Style)FindResource("ControlHeaderStackLayoutStyle");
            headerStackLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsHeaderVisible", source: this));

            var headerLabel = new Label { Margin = new Thickness(0d) };
            headerLabel.SetBinding(Label.TextProperty, new Binding("HeaderText", stringFormat: "{0}:", source: this));
            headerLabel.Style = (Style)FindResource("ControlHeaderLabelStyle");
            headerLabel.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsEnabled", source: this));
            headerStackLayout.Children.Add(headerLabel);
            headerRow.Children.Add(headerStackLayout);

            var filterEntry = new Entry { Background = Brush.White };
            filterEntry.SetBinding(Entry.TextProperty, new Binding("FilterText", source: this));
            filterEntry.SetBinding(VisualElement.IsVisibleProperty, new Binding("CanFilter", source: this));
            filterEntry.Style = (Style)FindResource("DropDownListFilterEntryStyle");
            filterEntry.SetBinding(Entry.PlaceholderProperty,
                new TranslateExtension { Text = "PlaceholderFilter" }.ProvideValue(null));
            filterEntry.SetBinding(Entry.PlaceholderColorProperty, new Binding("PlaceholderColor", source: this));
            filterEntry.SetBinding(Entry.ReturnCommandProperty, new Binding("FilterCommand", source: this));
            headerRow.Children.Add(filterEntry);

            var filterButton = new ImageButton
            {
                Source = ImageSource.FromFile("search.png"),
                WidthRequest = 30d,
                HeightRequest = 30d
            };
            filterButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("CanFilter", source: this));
            filterButton.SetBinding(ImageButton.CommandProperty, new Binding("FilterCommand", source: this));
            filterButton.Style = (Style)FindResource("DropDownListFilterImageButtonStyle");
            headerRow.Children.Add(filterButton);

            rootGrid.Children.Add(headerRow);

            // Selected value row
            MainFrame = new Frame { HasShadow = false };
            Grid.SetRow(MainFrame, 1);
            MainFrame.Style = (Style)FindResource("ControlFrameStyle");
            MainFrame.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsEnabled", source: this));

            var valueGrid = new Grid();
            var invertBoolConverter = new InverseBoolConverter();
            valueGrid.Resources.Add("InvertBoolConv", invertBoolConverter);
            valueGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            valueGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            SelectedValueEntry = new Entry();
            SelectedValueEntry.Style = (Style)FindResource("DropDownEntryStyle");
            SelectedValueEntry.Background = Brush.White;
            valueGrid.Children.Add(SelectedValueEntry);

            DownImageButton = new ImageButton();
            Grid.SetColumn(DownImageButton, 1);
            DownImageButton.Clicked += DownImageButton_Clicked;
            DownImageButton.Style = (Style)FindResource("DropDownImageButtonStyle");
            DownImageButton.SetBinding(ImageButton.SourceProperty, new Binding("ImageSourceOf", source: this));
            valueGrid.Children.Add(DownImageButton);

            var disabledOverlay = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Color = new Color(1f, 1f, 1f, 0.5019608f)
            };
            Grid.SetColumnSpan(disabledOverlay, 2);
            disabledOverlay.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("IsEnabled", converter: invertBoolConverter, source: this));
            valueGrid.Children.Add(disabledOverlay);

            MainFrame.Content = valueGrid;
            rootGrid.Children.Add(MainFrame);

            // List row
            var listFrame = new Frame { HasShadow = false };
            Grid.SetRow(listFrame, 2);
            listFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsListVisible", source: this));
            listFrame.Style = (Style)FindResource("DropDownListFrameStyle");

            ItemsListView = new ListView { VerticalOptions = LayoutOptions.Start };
            ItemsListView.SetBinding(ListView.RowHeightProperty, new Binding("RowHeight", source: this));
            ItemsListView.SetBinding(VisualElement.HeightRequestProperty, new Binding("CalculatedListHeight", source: this));
            ItemsListView.Style = (Style)FindResource("DropDownListViewStyle");
            ItemsListView.SetBinding(ListView.ItemsSourceProperty, new Binding("ItemsSource", source: this));
            ItemsListView.SetBinding(ListView.SelectedItemProperty, new Binding("SelectedItem", BindingMode.TwoWay, source: this));
            ItemsListView.ItemSelected += ItemsListView_ItemSelected;
            ItemsListView.SetBinding(ListView.HasUnevenRowsProperty, new Binding("ListHasUnevenRows", source: this));

            var itemTemplateSelector = new DropDownListItemTemplateSelector
            {
                SingleLineTemplate = new DataTemplate(LoadSingleLineItemTemplate),
                TwoLineTemplate = new DataTemplate(LoadTwoLineItemTemplate)
            };
            ItemsListView.ItemTemplate = itemTemplateSelector;

            listFrame.Content = ItemsListView;
            rootGrid.Children.Add(listFrame);

            // Bindings that refer to the list view by name
            SelectedValueEntry.SetBinding(Entry.TextProperty, new Binding("SelectedItem.Text", source: ItemsListView));
            SelectedValueEntry.SetBinding(VisualElement.BackgroundColorProperty, new Binding("SelectedItem.Color", source: ItemsListView));
            SelectedValueEntry.SetBinding(Entry.PlaceholderProperty, new Binding("HeaderText", source: this));
            SelectedValueEntry.SetBinding(Entry.PlaceholderColorProperty, new Binding("PlaceholderColor", source: this));

            Children.Add(rootGrid);
        }
    }
}
