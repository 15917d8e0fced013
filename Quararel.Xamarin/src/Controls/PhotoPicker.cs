/*
 * Builds the picker's layout in code, with every binding sourced from the control itself.
 */
using System;
using System.Reflection;
using System.Windows.Input;
using Quararel.Xamarin.Converters;
using Quararel.Xamarin.Extensions;
using Quararel.Xamarin.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Quararel.Xamarin.Controls
{
    public partial class PhotoPicker : PrimaryControlBase
    {
        /// <summary>
        /// Sets Resources before any element reads its named styles from them.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ResourceDictionary();
            resources.SetAndLoadSource(
                new Uri("/Resources/DefaultStyles.xaml;assembly=Quararel.Xamarin", UriKind.RelativeOrAbsolute),
                "Resources/DefaultStyles.xaml",
                typeof(PhotoPicker).GetTypeInfo().Assembly,
                null);
            Resources = resources;

            var multiPhotoImageStyle = new Style(typeof(Image));
            multiPhotoImageStyle.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = new OnIdiom<double> { Phone = 100d, Tablet = 150d } });
            multiPhotoImageStyle.Setters.Add(new Setter { Property = VisualElement.WidthRequestProperty, Value = new OnIdiom<double> { Phone = 100d, Tablet = 150d } });

            var multiPhotoGridStyle = new Style(typeof(Grid));
            multiPhotoGridStyle.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = new OnIdiom<double> { Phone = 100d, Tablet = 150d } });
            multiPhotoGridStyle.Setters.Add(new Setter { Property = VisualElement.WidthRequestProperty, Value = new OnIdiom<double> { Phone = 100d, Tablet = 150d } });
            multiPhotoGridStyle.Setters.Add(new Setter { Property = global::Xamarin.Forms.Layout.PaddingProperty, Value = new OnIdiom<Thickness> { Phone = new Thickness(0d, 10d, 10d, 0d), Tablet = new Thickness(0d, 10d, 10d, 0d) } });

            var multiPhotoDeleteButtonStyle = new Style(typeof(Button));
            multiPhotoDeleteButtonStyle.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = new OnIdiom<double> { Phone = 30d, Tablet = 30d } });
            multiPhotoDeleteButtonStyle.Setters.Add(new Setter { Property = VisualElement.WidthRequestProperty, Value = new OnIdiom<double> { Phone = 30d, Tablet = 30d } });
            multiPhotoDeleteButtonStyle.Setters.Add(new Setter { Property = Button.CornerRadiusProperty, Value = new OnIdiom<int> { Phone = 15, Tablet = 15 } });
            multiPhotoDeleteButtonStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new OnIdiom<Thickness> { Phone = new Thickness(0d, -10d, -10d, 0d), Tablet = new Thickness(0d, -10d, -10d, 0d) } });
            multiPhotoDeleteButtonStyle.Setters.Add(new Setter { Property = Button.TextColorProperty, Value = Color.Red });
            multiPhotoDeleteButtonStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.LightGray });
            multiPhotoDeleteButtonStyle.Setters.Add(new Setter { Property = Button.PaddingProperty, Value = new Thickness(0d) });
            multiPhotoDeleteButtonStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand });
            multiPhotoDeleteButtonStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.FillAndExpand });
            multiPhotoDeleteButtonStyle.Setters.Add(new Setter { Property = Button.FontSizeProperty, Value = new OnIdiom<double> { Phone = 16d, Tablet = 20d } });
            multiPhotoDeleteButtonStyle.Setters.Add(new Setter { Property = Button.FontAttributesProperty, Value = FontAttributes.Bold });
            multiPhotoDeleteButtonStyle.Setters.Add(new Setter { Property = Button.BorderColorProperty, Value = Color.Gray });
            multiPhotoDeleteButtonStyle.Setters.Add(new Setter { Property = Button.BorderWidthProperty, Value = 1d });

            var grid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                ColumnSpacing = 3d,
                RowSpacing = 10d,
            };
            grid.Resources = new ResourceDictionary
            {
                { "InvertBool", new InverseBoolConverter() },
                { "MultiPhotoImageStyle", multiPhotoImageStyle },
                { "MultiPhotoGridStyle", multiPhotoGridStyle },
                { "MultiPhotoDeleteButtonStyle", multiPhotoDeleteButtonStyle },
            };
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Header and picker buttons
            var buttonsStack = new StackLayout();
            Grid.SetRow(buttonsStack, 0);

            var buttonsLayout = new FlexLayout();
            buttonsLayout.SetBinding(FlexLayout.DirectionProperty, new Binding("ButtonLayoutDirection", source: this));
            buttonsLayout.SetBinding(FlexLayout.JustifyContentProperty, new Binding("JustifyButtons", source: this));

            var headerLabel = new Label { Margin = new Thickness(5d) };
            headerLabel.SetBinding(Label.TextProperty, new Binding("HeaderText", stringFormat: "{0}:", source: this));
            headerLabel.Style = (Style)Resources["ControlHeaderLabelStyle"];
            headerLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsHeaderVisible", source: this));
            buttonsLayout.Children.Add(headerLabel);

            var cameraFrame = new Frame
            {
                Style = (Style)Resources["PhotoPickerButtonFrameStyle"],
                Margin = new Thickness(5d),
                HasShadow = false,
            };
            cameraFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsCameraButtonShown", source: this));
            var cameraTap = new TapGestureRecognizer();
            cameraTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("UseCameraCommand", source: this));
            cameraFrame.GestureRecognizers.Add(cameraTap);

            var cameraGrid = new Grid();
            cameraGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            cameraGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            var cameraLabel = new Label();
            cameraLabel.SetBinding(Label.TextProperty, new TranslateExtension { Text = "LabelTextCamera" }.ProvideValue(null));
            cameraLabel.Style = (Style)Resources["PhotoPickerButtonLabelStyle"];
            cameraGrid.Children.Add(cameraLabel);
            var cameraImage = new Image();
            Grid.SetColumn(cameraImage, 1);
            cameraImage.Source = (ImageSource)new ImageResourceExtension { Source = "Quararel.Xamarin.Images.Camera.png" }.ProvideValue(null);
            cameraImage.Style = (Style)Resources["PhotoPickerButtonImageStyle"];
            cameraGrid.Children.Add(cameraImage);
            cameraFrame.Content = cameraGrid;
            buttonsLayout.Children.Add(cameraFrame);

            var galleryFrame = new Frame
            {
                Style = (Style)Resources["PhotoPickerButtonFrameStyle"],
                Margin = new Thickness(5d),
                MinimumWidthRequest = 250d,
                HasShadow = false,
            };
            galleryFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsGalleryButtonShown", source: this));
            var galleryTap = new TapGestureRecognizer();
            galleryTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("UseGalleryCommand", source: this));
            galleryFrame.GestureRecognizers.Add(galleryTap);

            var galleryGrid = new Grid();
            galleryGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            galleryGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            var galleryLabel = new Label();
            galleryLabel.SetBinding(Label.TextProperty, new TranslateExtension { Text = "LabelTextGallery" }.ProvideValue(null));
            galleryLabel.Style = (Style)Resources["PhotoPickerButtonLabelStyle"];
            galleryGrid.Children.Add(galleryLabel);
            var galleryImage = new Image();
            Grid.SetColumn(galleryImage, 1);
            galleryImage.Source = (ImageSource)new ImageResourceExtension { Source = "Quararel.Xamarin.Images.Gallery.png" }.ProvideValue(null);
            galleryImage.Style = (Style)Resources["PhotoPickerButtonImageStyle"];
            galleryGrid.Children.Add(galleryImage);
            galleryFrame.Content = galleryGrid;
            buttonsLayout.Children.Add(galleryFrame);

            buttonsStack.Children.Add(buttonsLayout);
            grid.Children.Add(buttonsStack);

            // Single image
            var singleImage = new Image();
            Grid.SetRow(singleImage, 1);
            singleImage.SetBinding(Image.SourceProperty, new Binding("ImageSource", source: this));
            singleImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowSingleImage", source: this));
            grid.Children.Add(singleImage);

            // Multiple images
            var imagesLayout = new FlexLayout
            {
                Wrap = FlexWrap.Wrap,
                JustifyContent = FlexJustify.SpaceAround,
            };
            Grid.SetRow(imagesLayout, 1);
            imagesLayout.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("ImageSources", source: this));
            imagesLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowMultipleImages", source: this));
            BindableLayout.SetItemTemplate(imagesLayout, new DataTemplate(LoadImageTemplate));
            grid.Children.Add(imagesLayout);

            var busyIndicator = new ActivityIndicator();
            busyIndicator.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsBusy", source: this));
            busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsBusy", source: this));
            Grid.SetRow(busyIndicator, 1);
            busyIndicator.Color = Color.Green;
            grid.Children.Add(busyIndicator);

            var errorLabel = new Label();
            Grid.SetRow(errorLabel, 2);
            errorLabel.SetBinding(Label.TextProperty, new Binding("ErrorMessage", source: this));
            errorLabel.TextColor = Color.Red;
            errorLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasError", source: this));
            grid.Children.Add(errorLabel);

            Children.Add(grid);
        }
    }
}
