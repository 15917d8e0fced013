/*
 * A tappable geo-tag control that toggles between storing the device's last known position in the
 * two-way bindable Coordinates property and clearing it. Both the tap path and any outside change
 * to Coordinates end in the same pin image and label update, because setting Coordinates fires its
 * changed callback. MapUrl separately loads a web view, or hides it when the URL is null.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Quararel.Xamarin.Controls;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class GeoLocation : PrimaryControlBase
{
    #region Bindable Properties

    /// <summary>
    /// With two-way binding, coordinates captured here flow back to the bound source, and a changed
    /// value, including null, runs ShowPin.
    /// </summary>
    public static readonly BindableProperty CoordinatesProperty =
        BindableProperty.Create("Coordinates", typeof(Quararel.Xamarin.Models.Location),
            typeof(GeoLocation), null, BindingMode.TwoWay, null,
            CoordinatesPropertyChanged);

    private static void CoordinatesPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var control = (GeoLocation)bindable;
        control.ShowPin((Quararel.Xamarin.Models.Location)newValue);
    }

    public Quararel.Xamarin.Models.Location Coordinates
    {
        get { return (Quararel.Xamarin.Models.Location)GetValue(CoordinatesProperty); }
        set { SetValue(CoordinatesProperty, value); }
    }

    public static readonly BindableProperty MapUrlProperty =
        BindableProperty.Create("MapUrl", typeof(string),
            typeof(GeoLocation), null, BindingMode.TwoWay, null,
            MapUrlPropertyChanged);

    private static void MapUrlPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var control = (GeoLocation)bindable;
        control.ShowMap((string)newValue);
    }

    public string MapUrl
    {
        get { return (string)GetValue(MapUrlProperty); }
        set { SetValue(MapUrlProperty, value); }
    }

    #endregion

    /// <summary>
    /// Label texts are read from resources once, when the instance is created.
    /// </summary>
    string AddGeoLocation = Quararel.Xamarin.Resources.AppResources.TextAddGeoTag;
    string RemoveGeoLocation = Quararel.Xamarin.Resources.AppResources.ConstRemoveGeoLocation;

    #region Constructor

    public GeoLocation()
	{
		InitializeComponent ();
	}

    #endregion

    #region WebView Methods

    /// <summary>
    /// An event handler, hence async void: with no coordinates it captures a position, otherwise it
    /// clears the stored one.
    /// </summary>
    private async void FrameBorder_Tapped(object sender, EventArgs e)
    {
        if (Coordinates == null)
        {
            // Add Geo tag to this file.
            await SetLocation();
        }
        else
        {
            // Remove geo tag from this file.
            ClearLocation();
        }
    }

    private void ClearLocation()
    {
        // The old value is non-null here, so this fires CoordinatesPropertyChanged, which already
        // runs ShowPin; the next two lines set the same label and pin again.
        Coordinates = null;
        AddGeoTagLabel.Text = AddGeoLocation;
        SetPinToRed();
    }

    private void SetPinToRed()
    {
        PinImage.Source = ImageSource.FromResource("Quararel.Xamarin.Images.LocationPinRed.png");
    }

    private void SetPinToGreen()
    {
        PinImage.Source = ImageSource.FromResource("Quararel.Xamarin.Images.LocationPinGreen.png");
    }

    async Task SetLocation()
    {
        try
        {
            // Uses the cached last fix instead of requesting a fresh one, so it can return null;
            // that case only shows an error text and leaves Coordinates null.
            global::Xamarin.Essentials.Location location = await Geolocation.GetLastKnownLocationAsync();

            if (location == null)
            {
                AddGeoTagLabel.Text = Quararel.Xamarin.Resources.AppResources.ErrFailedAddGeoTag;
            }
            else
            {
                // Assigning a new object fires the changed callback, which through ShowPin already
                // sets the green pin and the remove text.
                Coordinates = new Quararel.Xamarin.Models.Location()
                {
                    Latitude = location.Latitude,
                    Longitude = location.Longitude
                };
                SetPinToGreen();
                AddGeoTagLabel.Text = RemoveGeoLocation;
            }
        }
        catch (FeatureNotSupportedException fnsEx)
        {
            // Each failure type writes its resource message plus the exception message into the
            // label and leaves Coordinates unchanged; this one alone has no " - " separator.
            AddGeoTagLabel.Text = Quararel.Xamarin.Resources.AppResources.ErrNotSpportAddGeoTag + fnsEx.Message;
        }
        catch (FeatureNotEnabledException fneEx)
        {
            AddGeoTagLabel.Text = Quararel.Xamarin.Resources.AppResources.ErrNotEnableAddGeoTag + " - " + fneEx.Message;
        }
        catch (PermissionException pEx)
        {
            AddGeoTagLabel.Text = Quararel.Xamarin.Resources.AppResources.ErrPermissionAddGeoTag + " - " + pEx.Message;
        }
        catch (Exception ex)
        {
            AddGeoTagLabel.Text = Quararel.Xamarin.Resources.AppResources.ErrFailedLocationService + " - " + ex.Message;
        }
    }

    private void ShowPin(Models.Location location)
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
        // Null hides the web view but keeps its old Source; any other string, even an empty one,
        // is loaded and shown.
        if (url == null)
        {
            MapWebView.IsVisible = false;
        }
        else
        {
            MapWebView.Source = url;
            MapWebView.IsVisible = true;
        }
    }

    #endregion
}
