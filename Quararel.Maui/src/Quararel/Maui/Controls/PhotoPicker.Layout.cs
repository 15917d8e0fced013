using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics.Platform;
using Microsoft.Maui.Layouts;
using Quararel.Maui.Converters;
using Quararel.Maui.Helpers;

namespace Quararel.Maui.Controls;

// The constructor, dirty tracking and media-connector calls below belong to another API
// generation of this control (IsDirty, GetMediaConnector, CustomOptions, TriggerValueChanged exist
// nowhere) and nothing calls them; they stay out of the build. PhotoPicker.xaml.cs holds the live ones.
#if PHOTOPICKER_PREVIOUS_API
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class PhotoPicker : PrimaryControlBase
{
    #region Constructors

    public PhotoPicker()
    {
        InitializeComponent();
    }

    #endregion

    #region Public Methods

    public override bool IsDirty()
    {
        return _ValueIsDirty;
    }

    /// <summary>
    /// This only clears the flag. The next value change can set it again.
    /// </summary>
    public override void MarkAsUndirty()
    {
        _ValueIsDirty = false;
    }

    #endregion

    #region Event Handlers

    void OnUseCameraCommand()
    {
        // The command handler cannot await, so the returned task is discarded.
        _ = UseCameraAsync();
    }

    void OnUseGalleryCommand()
    {
        _ = UseGalleryAsync();
    }
    #endregion

    #region Methods

    private async Task UseCameraAsync()
    {
        await TakePhotoAsync();
    }

    private async Task UseGalleryAsync()
    {
        // Only the multi-image pick shows the spinner. The single pick runs without it and shows
        // its result at once.
        if (HasMultipleImages)
        {
            BeginIsBusy();
            await PickImagesAsync();
            EndIsBusy();
        }
        else
        {
            await PickImageAsync();
        }
    }

    /// <summary>
    /// By default, picked images are limited to 1600 by 1600 pixels at quality 60.
    /// </summary>
    private async Task PickImageAsync(int maxWidth = 1600, int maxHeight = 1600, int quality = 60)
    {
        try
        {
            var media = GetMediaConnector();
             var customOptions = new CustomOptions {
                MediaType = MediaType.Image,
                MaxWidth = maxWidth,
                MaxHeight = maxHeight,
                Quality = quality
            };
            var fileResult = await media.PickImageAsync(customOptions);
            // A null result leaves the current image, HasImage and the change notification
            // untouched.
            if (fileResult != null)
            {
                // In single mode each pick replaces the previous image instead of adding to it.
                ImageSource = ImageSource.FromFile(fileResult.Path);
                HasImage = true;
                TriggerValueChanged(ValueProperty);
            }
        }
        catch
        {
            // Ignore all exception on purpose
        }
    }
    private async Task PickImagesAsync(int maxWidth = 1600, int maxHeight = 1600, int quality = 60)
    {
        try
        {
            var media = GetMediaConnector();
            var customOptions = new CustomOptions {
                MediaType = MediaType.Image,
                MaxWidth = maxWidth,
                MaxHeight = maxHeight,
                Quality = quality,
            };
            var fileResults = await media.PickImagesAsync(customOptions);
            if (fileResults != null)
            {
                foreach (var fileResult in fileResults)
                {
                    // New picks are appended, so images from earlier picks stay in the gallery.
                    ImageSources.Add(ImageSource.FromFile(fileResult.Path));
                }

                // Value change is raised only if the gallery holds at least one image after the
                // pick.
                if (ImageSources.Count > 0)
                {
                    HasImage = true;
                    TriggerValueChanged(ValueProperty);
                }
            }
        }
        catch
        {
            // Ignore all exception on purpose
        }
    }
    #endregion

#else
public partial class PhotoPicker : PrimaryControlBase
{
#endif
    #region Layout

    /// <summary>
    /// Row 1 is shared by the single image, the gallery and the spinner. Their IsVisible bindings
    /// decide which one shows.
    /// </summary>
    private void InitializeComponent()
    {
        Resources = new ResourceDictionary();
        Microsoft.Maui.Controls.Xaml.ResourceDictionaryHelpers.LoadFromSource(Resources,
            new Uri("/Resources/Styles/Styles.xaml;assembly=Quararel.Maui", UriKind.RelativeOrAbsolute),
            "Resources/Styles/Styles.xaml",
            typeof(PhotoPicker).Assembly,
            null);

        var multiPhotoImageStyle = new Style(typeof(Image))
        {
            Setters =
            {
                new Setter { Property = VisualElement.HeightRequestProperty, Value = new OnIdiom<double> { Phone = 100, Tablet = 150 } },
                new Setter { Property = VisualElement.WidthRequestProperty, Value = new OnIdiom<double> { Phone = 100, Tablet = 150 } }
            }
        };

        var multiPhotoGridStyle = new Style(typeof(Grid))
        {
            Setters =
            {
                new Setter { Property = VisualElement.HeightRequestProperty, Value = new OnIdiom<double> { Phone = 100, Tablet = 150 } },
                new Setter { Property = VisualElement.WidthRequestProperty, Value = new OnIdiom<double> { Phone = 100, Tablet = 150 } },
                new Setter { Property = Microsoft.Maui.Controls.Layout.PaddingProperty, Value = new OnIdiom<Thickness> { Phone = new Thickness(0, 10, 10, 0), Tablet = new Thickness(0, 10, 10, 0) } }
            }
        };

        var multiPhotoDeleteButtonStyle = new Style(typeof(Button))
        {
            Setters =
            {
                new Setter { Property = VisualElement.HeightRequestProperty, Value = new OnIdiom<double> { Phone = 30, Tablet = 30 } },
                new Setter { Property = VisualElement.WidthRequestProperty, Value = new OnIdiom<double> { Phone = 30, Tablet = 30 } },
                new Setter { Property = Button.CornerRadiusProperty, Value = new OnIdiom<int> { Phone = 15, Tablet = 15 } },
                new Setter { Property = View.MarginProperty, Value = new OnIdiom<Thickness> { Phone = new Thickness(0, -10, -10, 0), Tablet = new Thickness(0, -10, -10, 0) } },
                new Setter { Property = Button.TextColorProperty, Value = Colors.Red },
                new Setter { Property = VisualElement.BackgroundColorProperty, Value = Colors.LightGray },
                new Setter { Property = Button.PaddingProperty, Value = new Thickness(0) },
                new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand },
                new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.FillAndExpand },
                new Setter { Property = Button.FontSizeProperty, Value = new OnIdiom<double> { Phone = 16, Tablet = 20 } },
                new Setter { Property = Button.FontAttributesProperty, Value = FontAttributes.Bold },
                new Setter { Property = Button.BorderColorProperty, Value = Colors.Gray },
                new Setter { Property = Button.BorderWidthProperty, Value = 1d }
            }
        };

        var mainGrid = new Grid
        {
            VerticalOptions = LayoutOptions.FillAndExpand,
            ColumnSpacing = 3,
            RowSpacing = 10,
            ColumnDefinitions = { new ColumnDefinition() },
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Auto)
            }
        };
        mainGrid.Resources = new ResourceDictionary
        {
            { "InvertBool", new InverseBoolConverter() },
            { "MultiPhotoImageStyle", multiPhotoImageStyle },
            { "MultiPhotoGridStyle", multiPhotoGridStyle },
            { "MultiPhotoDeleteButtonStyle", multiPhotoDeleteButtonStyle }
        };

        var headerLabel = new Label
        {
            WidthRequest = new OnIdiom<double> { Phone = 80, Tablet = 150 },
            Margin = new Thickness(5)
        };
        headerLabel.SetBinding(Label.TextProperty, new Binding("HeaderText", stringFormat: "{0}:", source: this));
        headerLabel.SetDynamicResource(VisualElement.StyleProperty, "ControlHeaderLabelStyle");
        headerLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsHeaderVisible", source: this));

        var buttonsLayout = new FlexLayout();
        buttonsLayout.SetBinding(FlexLayout.DirectionProperty, new Binding("ButtonLayoutDirection", source: this));
        buttonsLayout.SetBinding(FlexLayout.JustifyContentProperty, new Binding("JustifyButtons", source: this));
        buttonsLayout.Children.Add(headerLabel);
        buttonsLayout.Children.Add(CreateButtonFrame("IsCameraButtonShown", "UseCameraCommand", "LabelTextCamera", "ImageSourceCamera"));
        buttonsLayout.Children.Add(CreateButtonFrame("IsGalleryButtonShown", "UseGalleryCommand", "LabelTextGallery", "ImageSourceGallery"));

        var buttonsStack = new StackLayout { Children = { buttonsLayout } };
        Grid.SetRow(buttonsStack, 0);
        mainGrid.Children.Add(buttonsStack);

        var singleImage = new Image();
        Grid.SetRow(singleImage, 1);
        singleImage.SetBinding(Image.SourceProperty, new Binding("ImageSource", source: this));
        singleImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowSingleImage", source: this));
        mainGrid.Children.Add(singleImage);

        var imagesLayout = new FlexLayout
        {
            Wrap = FlexWrap.Wrap,
            JustifyContent = FlexJustify.SpaceEvenly
        };
        Grid.SetRow(imagesLayout, 1);
        imagesLayout.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("ImageSources", source: this));
        imagesLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowMultipleImages", source: this));
        BindableLayout.SetItemTemplate(imagesLayout, new DataTemplate(LoadPhotoTemplate));
        mainGrid.Children.Add(imagesLayout);

        var busyIndicator = new ActivityIndicator { Color = Colors.Green };
        busyIndicator.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsBusy", source: this));
        busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsBusy", source: this));
        Grid.SetRow(busyIndicator, 1);
        mainGrid.Children.Add(busyIndicator);

        var errorLabel = new Label { TextColor = Colors.Red };
        Grid.SetRow(errorLabel, 2);
        errorLabel.SetBinding(Label.TextProperty, new Binding("ErrorMessage", source: this));
        errorLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasError", source: this));
        mainGrid.Children.Add(errorLabel);

        Children.Add(mainGrid);
    }

    private Frame CreateButtonFrame(string isShownPath, string commandPath, string textKey, string imageSourcePath)
    {
        var frame = new Frame
        {
            Margin = new Thickness(5),
            MinimumWidthRequest = new OnIdiom<double> { Phone = 150, Tablet = 300 },
            HasShadow = false
        };
        frame.SetDynamicResource(VisualElement.StyleProperty, "PhotoPickerButtonFrameStyle");
        frame.SetBinding(VisualElement.IsVisibleProperty, new Binding(isShownPath, source: this));

        var tapGesture = new TapGestureRecognizer();
        tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(commandPath, source: this));
        frame.GestureRecognizers.Add(tapGesture);

        IMarkupExtension<BindingBase> translation = new TranslateExtension { Text = textKey };
        var label = new Label();
        // The translation binding is produced directly from the markup extension, with no service
        // provider passed.
        label.SetBinding(Label.TextProperty, translation.ProvideValue(null));
        label.SetDynamicResource(VisualElement.StyleProperty, "PhotoPickerButtonLabelStyle");

        var image = new Image();
        // The icon sits in the auto-sized second column, and the label fills the rest.
        Grid.SetColumn(image, 1);
        image.SetBinding(Image.SourceProperty, new Binding(imageSourcePath, source: this));
        image.SetDynamicResource(VisualElement.StyleProperty, "PhotoPickerButtonImageStyle");

        frame.Content = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)
            },
            Children = { label, image }
        };
        return frame;
    }

    #endregion
}
