/*
 * Builds the inspection page's visual tree in code: a busy-indicator layout wrapping a grid with a
 * summary header, a toolbar, statistics, an ad hoc observation list and a category list. Controls
 * bind to the InspectViewModel set as BindingContext, and the visibility flags choose between the
 * ad hoc and the normal inspection sections. Small helpers create the event-to-command behaviors,
 * header labels, tap gestures, idiom-dependent sizes, translated bindings and resource lookups.
 */
using System.Collections.ObjectModel;
using ObdaRix.Services;
using RGPopup.Maui.Pages;
using Point = Microsoft.Maui.Graphics.Point;
using Rect = Microsoft.Maui.Graphics.Rect;
using Color = Microsoft.Maui.Graphics.Color;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Layouts;
using Quararel.Maui.Behaviors;
using Quararel.Maui.Converters;
using SafetyInspection.Helpers;
using SafetyInspection.Templates;
using SafetyInspection.ViewModels;

namespace SafetyInspection.Views;

public partial class InspectPage : ContentPage, IHasListView
{
    /// <summary>
    /// Also registered by name in the page's name scope, so it can be found as "CatView".
    /// </summary>
    private ListView CatView;

    private void InitializeComponent()
    {
        INameScope nameScope = NameScope.GetNameScope(this) ?? new NameScope();
        NameScope.SetNameScope(this, nameScope);
        nameScope.RegisterName("this", this);

        var phoneTemplate = new DataTemplate(LoadDataTemplate);
        var tabletTemplate = CreateOpenCellTemplate();
        var observationTemplate = CreateObservationRowTemplate();
        var templateSelector = new CategoryStatusTemplateSelector
        {
            PhoneTemplate = phoneTemplate,
            TabletTemplate = tabletTemplate
        };

        Resources = new ResourceDictionary
        {
            { "Accent", Colors.LightGreen },
            { "InvertBool", new InverseBoolConverter() },
            { "PhoneTemplate", phoneTemplate },
            { "TabletTemplate", tabletTemplate },
            { "ObsTemplate", observationTemplate },
            { "CategoryStatusTemplateSelector", templateSelector }
        };

        BindingContext = new InspectViewModel();

        Behaviors.Add(CreateCommandBehavior("Appearing", "PageAppearingCommand"));
        Behaviors.Add(CreateCommandBehavior("Disappearing", "PageDisappearingCommand"));

        var busyLayout = new Quararel.Maui.Controls.WaitIndicatingLayout();
        busyLayout.SetBinding(Quararel.Maui.Controls.WaitIndicatingLayout.IsBusyProperty, "IsBusy");
        busyLayout.SetValue(Quararel.Maui.Controls.WaitIndicatingLayout.MessageColorProperty, FindResource("Primary"));
        busyLayout.SetBinding(Quararel.Maui.Controls.WaitIndicatingLayout.BusyMessageProperty, Translate("PleaseWait"));
        busyLayout.SetValue(Quararel.Maui.Controls.WaitIndicatingLayout.ActivityIndicatorColorProperty, FindResource("Primary"));

        var mainGrid = new Grid
        {
            BackgroundColor = new Color(1f, 1f, 1f, 1f),
            Padding = new Thickness(0, 0, 0, 0),
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star)
            }
        };
        AbsoluteLayout.SetLayoutBounds(mainGrid, new Rect(0, 0, 1, 1));
        AbsoluteLayout.SetLayoutFlags(mainGrid, AbsoluteLayoutFlags.All);

        // Inspection summary
        var headerStack = new StackLayout
        {
            BackgroundColor = Colors.White,
            VerticalOptions = LayoutOptions.FillAndExpand,
            HorizontalOptions = LayoutOptions.Fill,
            Spacing = 0,
            Margin = new Thickness(0, 5, 0, 5)
        };
        Grid.SetRow(headerStack, 0);
        headerStack.Children.Add(CreateHeaderLabel("Company", TextAlignment.Start));
        headerStack.Children.Add(CreateHeaderLabel("Inspection", TextAlignment.Start));
        var dateScoreStack = new StackLayout { Orientation = StackOrientation.Horizontal };
        dateScoreStack.Children.Add(CreateHeaderLabel("InspectionDate", TextAlignment.Start));
        dateScoreStack.Children.Add(CreateHeaderLabel("SafetyScore", TextAlignment.End));
        headerStack.Children.Add(dateScoreStack);
        headerStack.Children.Add(CreateHeaderLabel("Location", TextAlignment.Start));
        mainGrid.Children.Add(headerStack);

        // Toolbar
        var toolbarStack = new StackLayout { Margin = new Thickness(0, -10, 0, -15) };
        Grid.SetRow(toolbarStack, 1);
        var toolbarGrid = new Grid
        {
            RowDefinitions = { new RowDefinition(GridLength.Auto) },
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(25, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(30, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(11, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(11, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(11, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(11, GridUnitType.Star))
            }
        };

        var editStack = new StackLayout { Padding = new Thickness(10, 0, 2, 15) };
        Grid.SetRow(editStack, 0);
        Grid.SetColumn(editStack, 0);
        var editButton = new Button
        {
            Style = (Style)FindResource("Btn_White_Small_Submit"),
            HeightRequest = ForIdiom(44, 60),
            WidthRequest = ForIdiom(100, 140),
            FontSize = ForIdiom(11, 20)
        };
        editButton.SetBinding(Button.CommandProperty, "EditCommand");
        editButton.SetBinding(Button.TextProperty, Translate("BtnEdit"));
        editStack.Children.Add(editButton);
        toolbarGrid.Children.Add(editStack);

        var submitStack = new StackLayout();
        Grid.SetRow(submitStack, 0);
        Grid.SetColumn(submitStack, 1);
        var submitButton = new Button
        {
            Margin = new Thickness(15, 10, 0, 0),
            Style = (Style)FindResource("Btn_Green_Small_Submit"),
            WidthRequest = 100,
            HeightRequest = ForIdiom(44, 60),
            FontSize = ForIdiom(11, 20)
        };
        submitButton.WidthRequest = ForIdiom(100, 140);
        submitButton.SetBinding(Button.CommandProperty, "SubmitCommand");
        submitButton.SetBinding(Button.TextProperty, Translate("BtnSubmit"));
        submitStack.Children.Add(submitButton);
        toolbarGrid.Children.Add(submitStack);

        var searchStack = new StackLayout { VerticalOptions = LayoutOptions.CenterAndExpand };
        Grid.SetRow(searchStack, 0);
        Grid.SetColumn(searchStack, 2);
        searchStack.SetBinding(VisualElement.IsVisibleProperty, "IsNormalInspectionAndOnline");
        var searchImage = new Image
        {
            Source = ImageSource.FromFile("search.png"),
            HorizontalOptions = LayoutOptions.StartAndExpand,
            VerticalOptions = LayoutOptions.CenterAndExpand,
            Margin = new Thickness(8, 0, 0, 0),
            HeightRequest = ForIdiom(35, 70),
            WidthRequest = ForIdiom(35, 70)
        };
        AddTapCommand(searchImage, "BindingContext.SearchCommand");
        searchStack.Children.Add(searchImage);
        toolbarGrid.Children.Add(searchStack);

        var locationStack = new StackLayout { VerticalOptions = LayoutOptions.CenterAndExpand };
        Grid.SetRow(locationStack, 0);
        Grid.SetColumn(locationStack, 3);
        var locationImage = new Image
        {
            HorizontalOptions = LayoutOptions.StartAndExpand,
            VerticalOptions = LayoutOptions.CenterAndExpand,
            Margin = new Thickness(0, 0, 0, 0),
            HeightRequest = ForIdiom(45, 70),
            WidthRequest = ForIdiom(45, 70)
        };
        locationImage.SetBinding(Image.SourceProperty, "LocationPinImg");
        locationImage.SetBinding(VisualElement.IsVisibleProperty, "IsOnlineMode");
        AddTapCommand(locationImage, "BindingContext.GeoCommand");
        locationStack.Children.Add(locationImage);
        toolbarGrid.Children.Add(locationStack);

        var weatherStack = new StackLayout { VerticalOptions = LayoutOptions.CenterAndExpand };
        Grid.SetRow(weatherStack, 0);
        Grid.SetColumn(weatherStack, 4);
        var weatherImage = new Image
        {
            HorizontalOptions = LayoutOptions.StartAndExpand,
            VerticalOptions = LayoutOptions.CenterAndExpand,
            Margin = new Thickness(0, 0, 0, 0),
            HeightRequest = ForIdiom(45, 70),
            WidthRequest = ForIdiom(45, 70)
        };
        weatherImage.SetBinding(Image.SourceProperty, "WXImg");
        weatherImage.SetBinding(VisualElement.IsVisibleProperty, "IsOnlineMode");
        AddTapCommand(weatherImage, "BindingContext.WxCommand");
        weatherStack.Children.Add(weatherImage);
        toolbarGrid.Children.Add(weatherStack);

        var signatureStack = new StackLayout { VerticalOptions = LayoutOptions.End };
        Grid.SetRow(signatureStack, 0);
        Grid.SetColumn(signatureStack, 5);
        var signatureImage = new Image
        {
            HorizontalOptions = LayoutOptions.StartAndExpand,
            VerticalOptions = LayoutOptions.CenterAndExpand,
            Margin = new Thickness(0, 0, 0, 14),
            HeightRequest = ForIdiom(45, 80),
            WidthRequest = ForIdiom(45, 80)
        };
        signatureImage.SetBinding(Image.SourceProperty, "SigImg");
        AddTapCommand(signatureImage, "BindingContext.SigCommand");
        signatureStack.Children.Add(signatureImage);
        toolbarGrid.Children.Add(signatureStack);

        toolbarStack.Children.Add(toolbarGrid);
        mainGrid.Children.Add(toolbarStack);

        // Observation statistics
        var statsStack = new StackLayout();
        Grid.SetRow(statsStack, 2);
        statsStack.SetBinding(VisualElement.IsVisibleProperty, "ShowObservationStats");
        var statsLabel = new Label
        {
            Margin = new Thickness(10, 24, 0, 0),
            TextColor = Colors.Red,
            FontAttributes = FontAttributes.Bold,
            HorizontalOptions = LayoutOptions.Start,
            HorizontalTextAlignment = TextAlignment.Start
        };
        statsLabel.SetBinding(VisualElement.IsVisibleProperty, "ShowObservationStats");
        statsLabel.SetBinding(Label.FontSizeProperty, "FontSizeToUse");
        statsLabel.SetBinding(Label.TextProperty, "ObservationStats");
        statsStack.Children.Add(statsLabel);
        mainGrid.Children.Add(statsStack);

        // Ad hoc inspection: observations
        var adHocStack = new StackLayout();
        Grid.SetRow(adHocStack, 3);
        adHocStack.SetBinding(VisualElement.IsVisibleProperty, "IsAdHocInspection");

        var countStack = new StackLayout();
        var countLabel = new Label
        {
            Margin = new Thickness(15, 5, 0, 0),
            TextColor = Colors.Red,
            FontAttributes = FontAttributes.Bold,
            HorizontalOptions = LayoutOptions.Start,
            HorizontalTextAlignment = TextAlignment.Start
        };
        countLabel.SetBinding(VisualElement.IsVisibleProperty, "IsAdHocInspection");
        countLabel.SetBinding(Label.FontSizeProperty, "FontSizeToUse");
        countLabel.SetBinding(Label.TextProperty, "ObservationsCount");
        countStack.Children.Add(countLabel);
        adHocStack.Children.Add(countStack);

        var newObservationButton = new Button
        {
            Margin = new Thickness(10, 10, 5, 5),
            Padding = new Thickness(0, 0, 0, 0),
            Style = (Style)FindResource("Btn_Green_Submit"),
            HorizontalOptions = LayoutOptions.Start,
            HeightRequest = ForIdiom(44, 60),
            WidthRequest = ForIdiom(200, 300),
            FontSize = ForIdiom(11, 20)
        };
        newObservationButton.SetBinding(Button.CommandProperty, "NewObsCommand");
        newObservationButton.SetBinding(Button.TextProperty, Translate("BtnStartNewObservation"));
        newObservationButton.SetBinding(VisualElement.IsVisibleProperty, "IsAdHocInspection");
        adHocStack.Children.Add(newObservationButton);

        var observationListStack = new StackLayout
        {
            BackgroundColor = Colors.White,
            VerticalOptions = LayoutOptions.FillAndExpand,
            HorizontalOptions = LayoutOptions.Fill,
            Spacing = 0,
            Padding = new Thickness(0, 5, 0, 5)
        };
        var observationList = new ListView(ListViewCachingStrategy.RecycleElement)
        {
            Margin = new Thickness(0),
            HasUnevenRows = true,
            ItemTemplate = observationTemplate
        };
        observationList.SetBinding(ListView.ItemsSourceProperty, "Observations");
        observationList.SetBinding(ListView.SelectedItemProperty, "SelectedObservation", BindingMode.TwoWay);

        var observationHeader = new Grid
        {
            Style = (Style)FindResource("ListViewHeaderGridStyle"),
            RowSpacing = 0,
            ColumnDefinitions = { new ColumnDefinition(new GridLength(100)) },
            RowDefinitions = { new RowDefinition(new GridLength(1)) }
        };
        var observationDivider = new BoxView
        {
            BackgroundColor = Colors.Black,
            HorizontalOptions = LayoutOptions.FillAndExpand
        };
        Grid.SetRow(observationDivider, 0);
        Grid.SetColumnSpan(observationDivider, 2);
        observationHeader.Children.Add(observationDivider);
        observationList.Header = observationHeader;

        observationListStack.Children.Add(observationList);
        adHocStack.Children.Add(observationListStack);
        mainGrid.Children.Add(adHocStack);

        // Normal inspection: categories
        var categoryHeaderStack = new StackLayout
        {
            BackgroundColor = Colors.White,
            VerticalOptions = LayoutOptions.Fill,
            HorizontalOptions = LayoutOptions.Fill,
            Spacing = 0,
            Padding = new Thickness(0, 5, 0, 5)
        };
        Grid.SetRow(categoryHeaderStack, 3);
        categoryHeaderStack.SetBinding(VisualElement.IsVisibleProperty, "IsNormalInspection");
        AbsoluteLayout.SetLayoutBounds(categoryHeaderStack, new Rect(0, 0, 1, 1));
        AbsoluteLayout.SetLayoutFlags(categoryHeaderStack, AbsoluteLayoutFlags.All);

        var categoryHeader = new Grid
        {
            Style = (Style)FindResource("ListViewHeaderGridStyle"),
            RowSpacing = 0,
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(53, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(33, GridUnitType.Star))
            },
            RowDefinitions =
            {
                new RowDefinition(new GridLength(1)),
                new RowDefinition(new GridLength(30))
            }
        };
        var categoryDivider = new BoxView
        {
            BackgroundColor = Colors.Black,
            HorizontalOptions = LayoutOptions.FillAndExpand
        };
        Grid.SetRow(categoryDivider, 0);
        Grid.SetColumnSpan(categoryDivider, 2);
        categoryHeader.Children.Add(categoryDivider);

        var categoryLabel = new Label { Style = (Style)FindResource("ListViewHeaderLabelStyle") };
        categoryLabel.SetBinding(Label.TextProperty, Translate("LblCategory"));
        Grid.SetRow(categoryLabel, 1);
        Grid.SetColumn(categoryLabel, 0);
        categoryLabel.SetBinding(Label.FontSizeProperty, "FontSizeToUse");
        categoryHeader.Children.Add(categoryLabel);

        var ratingLabel = new Label
        {
            Style = (Style)FindResource("ListViewHeaderLabelStyle"),
            HorizontalOptions = LayoutOptions.End
        };
        ratingLabel.SetBinding(Label.TextProperty, "NAPoorFairGood");
        Grid.SetRow(ratingLabel, 1);
        Grid.SetColumn(ratingLabel, 1);
        ratingLabel.SetBinding(Label.FontSizeProperty, "FontSizeToUse");
        categoryHeader.Children.Add(ratingLabel);

        categoryHeaderStack.Children.Add(categoryHeader);
        mainGrid.Children.Add(categoryHeaderStack);

        CatView = new ListView
        {
            Margin = new Thickness(0),
            Background = Brush.White,
            HasUnevenRows = true,
            ItemTemplate = templateSelector
        };
        nameScope.RegisterName("CatView", CatView);
        Grid.SetRow(CatView, 5);
        CatView.SetBinding(VisualElement.IsVisibleProperty, "IsNormalInspection");
        CatView.SetBinding(ListView.ItemsSourceProperty, "Categories");
        CatView.SetBinding(ListView.SelectedItemProperty, "SelectedCategory", BindingMode.TwoWay);
        mainGrid.Children.Add(CatView);

        busyLayout.Children.Add(mainGrid);
        Content = busyLayout;
    }

    private static EventHandlerBehavior CreateCommandBehavior(string eventName, string commandPath)
    {
        var action = new InvokeCommandAction();
        action.SetBinding(InvokeCommandAction.CommandProperty, commandPath);
        var behavior = new EventHandlerBehavior();
        behavior.SetValue(EventHandlerBehavior.EventNameProperty, eventName);
        ((Collection<IAction>)behavior.GetValue(BehaviorPropertiesBase.ActionsProperty)).Add(action);
        return behavior;
    }

    private static Label CreateHeaderLabel(string textPath, TextAlignment alignment)
    {
        var label = new Label
        {
            Margin = new Thickness(5, 5, 5, 0),
            TextColor = Colors.Black,
            FontAttributes = FontAttributes.Bold,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            HorizontalTextAlignment = alignment
        };
        label.SetBinding(Label.FontSizeProperty, "FontSizeToUse");
        label.SetBinding(Label.TextProperty, textPath);
        return label;
    }

    private void AddTapCommand(View view, string commandPath)
    {
        var tap = new TapGestureRecognizer();
        // The binding's source is the page itself, so the path starts with "BindingContext." to
        // reach a command on the view model.
        tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(commandPath, source: this));
        view.GestureRecognizers.Add(tap);
    }

    private static double ForIdiom(double phone, double tablet)
    {
        // The OnIdiom value is converted to a double, giving the phone or the tablet number for
        // the current device.
        return new OnIdiom<double> { Phone = phone, Tablet = tablet };
    }

    private static BindingBase Translate(string key)
    {
        var extension = new TranslateExtension { Text = key };
        return extension.ProvideValue(null);
    }

    private object FindResource(string key)
    {
        // Page resources are checked before application resources, and null is returned when
        // neither has the key.
        if (Resources.TryGetValue(key, out object value))
            return value;
        if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
            return value;
        return null;
    }
}
