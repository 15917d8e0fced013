/*
 * A tappable geotag control. Tapping with no coordinates reads the device's last known position
 * into Coordinates, and tapping again clears it. Every change to Coordinates, whether it comes
 * from a binding or from this control, runs CoordinatesPropertyChanged into ShowPin. ShowPin keeps
 * the pin image (red when empty, green when set) and the label text in step with the value. MapUrl
 * separately shows or hides the embedded web view through ShowMap, and location-service errors
 * appear as label text instead of being thrown.
 */
using Microsoft.Maui.Devices.Sensors;
using Quararel.Maui.Models;
using Quararel.Maui.Resources.LocalizationResources;

namespace Quararel.Maui.Controls
{
    public partial class GeoLocation : PrimaryControlBase
    {
        /// <summary>
        /// Label texts for the two states; a missing resource falls back to an empty label.
        /// </summary>
        private string AddGeoLocation = AppResources.TextAddGeoTag ?? "";
        private string RemoveGeoLocation = AppResources.ConstRemoveGeoLocation ?? "";

        /// <summary>
        /// Two-way, so a location captured by a tap flows back to the bound model, and a null
        /// pushed from the model resets the pin through ShowPin.
        /// </summary>
        public static readonly BindableProperty
            CoordinatesProperty = BindableProperty.Create(propertyName: "Coordinates",
                returnType: typeof(Models.Location),
                declaringType: typeof(GeoLocation),
                defaultBindingMode: BindingMode.TwoWay,
                defaultValue: null,
                propertyChanged: CoordinatesPropertyChanged);

        public static readonly BindableProperty
            MapUrlProperty = BindableProperty.Create(propertyName: "MapUrl",
                returnType: typeof(string),
                declaringType: typeof(GeoLocation),
                defaultBindingMode: BindingMode.TwoWay,
                defaultValue: null,
                propertyChanged: MapUrlPropertyChanged);

        /// <summary>
        /// Backing store for ImageSourceLocation; one-way because only the control itself picks the
        /// pin image.
        /// </summary>
        public static readonly BindableProperty
            LocationPinProperty = BindableProperty.Create(propertyName: "ImageSourceLocation",
                returnType: typeof(ImageSource),
                declaringType: typeof(DropDownList),
                defaultBindingMode: BindingMode.OneWay,
                defaultValue: null);

        public Quararel.Maui.Models.Location Coordinates
        {
            get => (Models.Location)GetValue(CoordinatesProperty);
            set => SetValue(CoordinatesProperty, value);
        }

        private static void CoordinatesPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            GeoLocation geoLocation = (GeoLocation)bindable;
            geoLocation.ShowPin((Models.Location)newValue);
        }

        public string MapUrl
        {
            get => (string)GetValue(MapUrlProperty);
            set => SetValue(MapUrlProperty, value);
        }

        private static void MapUrlPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            GeoLocation geoLocation = (GeoLocation)bindable;
            geoLocation.ShowMap((string)newValue);
        }

        public ImageSource ImageSourceLocation
        {
            get => (ImageSource)GetValue(LocationPinProperty);
            set => SetValue(LocationPinProperty, value);
        }

        public GeoLocation()
        {
            InitializeComponent();
            // The string converts implicitly to a file image source, so the control starts in the
            // empty, red-pin state.
            ImageSourceLocation = "locationpinred.png";
        }

        /// <summary>
        /// An async void event handler; SetLocation catches every exception, so none escape from
        /// the await here.
        /// </summary>
        private async void FrameBorder_Tapped(object sender, EventArgs e)
        {
            if (Coordinates == null)
                await SetLocation();
            else
                ClearLocation();
        }

        private void ClearLocation()
        {
            // Setting null already runs ShowPin through the property-changed callback, which takes
            // its null branch.
            Coordinates = null;
            AddGeoTagLabel.Text = AddGeoLocation;

            SetPinToRed();
        }

        private void SetPinToRed()
        {
            ImageSourceLocation = "locationpinred.png";
        }

        private void SetPinToGreen()
        {
            ImageSourceLocation = "locationpingreen.png";
        }

        private async Task SetLocation()
        {
            try
            {
                // Reads the cached last known fix rather than requesting a fresh one, so it can
                // return null when nothing is cached; Coordinates then stays null and the next tap
                // tries again.
                Microsoft.Maui.Devices.Sensors.Location? location = await Geolocation.GetLastKnownLocationAsync();

                if (location == null)
                {
                    AddGeoTagLabel.Text = AppResources.ErrFailedAddGeoTag ?? "";
                    return;
                }

                // Copies only latitude and longitude into the app's own model; this assignment
                // triggers ShowPin and pushes the value back through the two-way binding.
                Coordinates = new Quararel.Maui.Models.Location
                {
                    Latitude = location.Latitude,
                    Longitude = location.Longitude
                };

                SetPinToGreen();

                AddGeoTagLabel.Text = RemoveGeoLocation;
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                // Each specific location exception gets its own message, with the exception text
                // appended for detail.
                AddGeoTagLabel.Text = AppResources.ErrNotSpportAddGeoTag + " " + fnsEx.Message;
            }
            catch (FeatureNotEnabledException fneEx)
            {
                AddGeoTagLabel.Text = AppResources.ErrNotEnableAddGeoTag + " - " + fneEx.Message;
            }
            catch (PermissionException pEx)
            {
                AddGeoTagLabel.Text = AppResources.ErrPermissionAddGeoTag + " - " + pEx.Message;
            }
            catch (Exception ex)
            {
                // Any other failure falls through to this generic message; Coordinates is left
                // unchanged.
                AddGeoTagLabel.Text = AppResources.ErrFailedLocationService + " - " + ex.Message;
            }
        }

        private void ShowPin(Models.Location? location)
        {
            if (location != null)
            {
                SetPinToGreen();
                AddGeoTagLabel.Text = RemoveGeoLocation;
            }
            else
            {
                SetPinToRed();
                AddGeoTagLabel.Text = AddGeoLocation;
            }
        }

        private void ShowMap(string url)
        {
            // Only null hides the view; any other string, including an empty one, is assigned as
            // the web view's URL source.
            if (url == null)
            {
                MapWebView.IsVisible = false;
                return;
            }

            MapWebView.Source = url;
            MapWebView.IsVisible = true;
        }
    }
}
