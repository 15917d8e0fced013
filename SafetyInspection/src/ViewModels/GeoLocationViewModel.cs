/*
 * Builds the address of a server geolocation page from the device's position and closes the
 * inspection modal on cancel. Each time the page appears, it checks the network, picks a header
 * logo from the job status and gets a location fix. It then puts latitude, longitude, current job,
 * user and language into GeoURL. The cancel command fetches the jobs, sets the shared
 * CurrentGeoSet flag from their coordinates and pops the modal.
 */
using System.Globalization;
using System.Net.Http.Headers;
using Microsoft.Maui.Devices.Sensors;
using SafetyInspection.Services;
using SafetyInspection.Services.Dialogs;
using SafetyInspection.Services.Routing;
using ObdaRix.Models;
using ObdaRix.Resources;
using ObdaRix.ViewModels;
using Splat;

namespace SafetyInspection.ViewModels;

public partial class GeoLocationViewModel : BaseViewModel
{
    readonly IRestService _Service;
    readonly IRoutingService _Routing;
    readonly IVariables _Variables;
    readonly IDialogService _DialogService;

    private string _HeaderImg;
    public string HeaderImg
    {
        get { return _HeaderImg; }
        set
        {
            SetProperty(ref _HeaderImg, value);
        }
    }

    private string _GeoURL;
    public string GeoURL
    {
        get { return _GeoURL; }
        set
        {
            SetProperty(ref _GeoURL, value);
        }
    }

    /// <summary>
    /// Null arguments, as the parameterless constructor passes, are resolved from the Splat
    /// locator; the other two services always come from it.
    /// </summary>
    public GeoLocationViewModel(
        IRestService service, IRoutingService routing)
        : base(routing)
    {
        _Service = service ?? Locator.Current.GetService<IRestService>();
        _Routing = routing ?? Locator.Current.GetService<IRoutingService>();
        _Variables = Locator.Current.GetService<IVariables>();
        _DialogService = Locator.Current.GetService<IDialogService>();

        CancelInspectionCommand = new Command(async () => await CancelInspection());
    }
    public GeoLocationViewModel()
        : this(null, null)
    {

    }

    protected async override Task OnPageAppearing()
    {
        try
        {
            var hasnetwork = await _Variables.HasNetwork(true);
            if (hasnetwork)
            {
                // In the Inspection app HeaderImg is left unchanged.
                if (_Variables.SelectedApp != (int)Apps.Inspection)
                {
                    if (_Variables.JobStat == "online")
                    {
                        HeaderImg = "obdarix_logo.png";
                    }
                    else
                    {
                        HeaderImg = "obdarix_logo_red.png";
                    }
                }

                // The cached fix is tried first to avoid waiting; a fresh fix is requested only
                // when none is cached.
                var location = await Geolocation.GetLastKnownLocationAsync();
                if (location == null)
                {
                    location = await Geolocation.GetLocationAsync(); ;
                }

                if (location != null)
                {
                    // English is the default unless a stored language preference exists.
                    var lang = ObdaRix.Models.AppsLanguages.en.ToString();
                    if (Preferences.Get("UserPreferedLanguage", null) != null)
                        lang = Preferences.Get("UserPreferedLanguage", null) ?? ObdaRix.Models.AppsLanguages.en.ToString();
                    // Invariant culture keeps a dot as the decimal separator, so 47.5 is never
                    // written as "47,5" under a comma-decimal culture.
                    GeoURL = _Variables.GetServerDomain() + "/geoLocation.aspx?lat=" + location.Latitude.ToString(CultureInfo.InvariantCulture) + "&lon=" + location.Longitude.ToString(CultureInfo.InvariantCulture)
                                                    + "&jobId=" + _Variables.CurrentJobId + "&userId=" + _Variables.Userid + "&lang=" + lang.GetLangInt(); 
                }
                else
                {
                    await _DialogService.DisplayAlert(AppResources.NotificationAlertTitle, AppResources.ErrorGettingLocationMsg, AppResources.BtnOkay);
                }
            }
        }
        catch
        {
        }
    }

    public Command CancelInspectionCommand { get; }
    /// <summary>
    /// Offline, or with a null or empty job list, nothing is changed and the modal stays open.
    /// </summary>
    async Task CancelInspection()
    {
        var canInternet = await _Variables.HasNetwork(true);
        if (canInternet)
        {
            var req = await _Service.GetJobAsync();
            if (req == null || !req.Any()) return;

            foreach (var job in req)
            {
                // Each job overwrites the flag, so the last job decides: for jobs ("12.3","4.5")
                // then ("0","0"), CurrentGeoSet ends as "0".
                if (job.lat != "0" && job.lon != "0" && job.lat != null && job.lon != null)
                {
                    _Variables.CurrentGeoSet = "1";
                }
                else
                {
                    _Variables.CurrentGeoSet = "0";
                }
            }
            await Application.Current.MainPage.Navigation.PopModalAsync();
        }
    }
}
