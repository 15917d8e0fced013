/*
 * Shows the weather at the device's location and lets the user store or clear a weather snapshot
 * for the current job. When the page appears and the network check passes, it finds a location,
 * fetches jobwx records through the REST service and copies them into the bound Current* and
 * Saved* properties, building a jobSaveWx snapshot in SavedWx along the way. SaveWx posts that
 * snapshot as a form to the server's UpdateJobWx endpoint, sets _Variables.CurrentWxSet, and then
 * reloads the weather. RemoveWx swaps SavedWx for a "Remove" marker and goes through the same
 * SaveWx path, so a real save carries data only after LoadWx has filled SavedWx.
 */
using SafetyInspection.Models;
using SafetyInspection.Services;
using SafetyInspection.Services.Dialogs;
using SafetyInspection.Services.Routing;
using SafetyInspection.Views;

namespace SafetyInspection.ViewModels
{
    /// <summary>
    /// Current* properties show the freshly fetched conditions and Saved* properties show the
    /// savedwx* fields of the same jobwx record; both sets are filled in one pass of LoadWx.
    /// </summary>
    public class WeatherViewModel : BaseViewModel
    {
        #region Local Properties
        /// <summary>
        /// _Service and _Routing come from the constructor arguments and fall back to the Splat
        /// locator when those are null; _Variables and _DialogService always come from the locator.
        /// </summary>
        readonly IRestService _Service;
        readonly IRoutingService _Routing;
        readonly IVariables _Variables;
        readonly IDialogService _DialogService;
        /// <summary>
        /// Holds an image file name and is set only in OnPageAppearing.
        /// </summary>
        string _HeaderImg;

        public string HeaderImg
        {
            get { return _HeaderImg; }
            set { SetProperty(ref _HeaderImg, value); }
        }

        string _CurrentLocation = "";
        string _CurrentAsOf = "";

        public string CurrentLocation
        {
            get { return _CurrentLocation; }
            set { SetProperty(ref _CurrentLocation, value); }
        }
        public string CurrentAsOf
        {
            get { return _CurrentAsOf; }
            set { SetProperty(ref _CurrentAsOf, value); }
        }

        /// <summary>
        /// Built from downloaded icon bytes; if the icon field is empty or the download or Uri
        /// parsing throws, it keeps its previous value.
        /// </summary>
        ImageSource _CurrentImg;
        public ImageSource CurrentImg
        {
            get { return _CurrentImg; }
            set { SetProperty(ref _CurrentImg, value); }
        }

        /// <summary>
        /// CurrentTempMore and CurrentWindGust are assigned only when their source field is
        /// non-empty, so otherwise they keep whatever they last held, which starts as "".
        /// </summary>
        string _CurrentConditions = "";
        string _CurrentTemp = "";
        string _CurrentTempMore = "";
        string _CurrentHumidity = "";
        string _CurrentWind = "";
        string _CurrentWindGust = "";

        public string CurrentConditions
        {
            get { return _CurrentConditions; }
            set { SetProperty(ref _CurrentConditions, value); }
        }
        public string CurrentTemp
        {
            get { return _CurrentTemp; }
            set { SetProperty(ref _CurrentTemp, value); }
        }
        public string CurrentTempMore
        {
            get { return _CurrentTempMore; }
            set { SetProperty(ref _CurrentTempMore, value); }
        }
        public string CurrentHumidity
        {
            get { return _CurrentHumidity; }
            set { SetProperty(ref _CurrentHumidity, value); }
        }
        public string CurrentWind
        {
            get { return _CurrentWind; }
            set { SetProperty(ref _CurrentWind, value); }
        }
        public string CurrentWindGust
        {
            get { return _CurrentWindGust; }
            set { SetProperty(ref _CurrentWindGust, value); }
        }

        /// <summary>
        /// Runs SaveWx, which posts SavedWx and then reloads the weather.
        /// </summary>
        public Command SaveWxCommand { get; }

        /// <summary>
        /// The Saved* fields are filled only when the record's savedwxcity is non-empty.
        /// </summary>
        string _SavedLocation = "";
        string _SavedTime = "";

        public string SavedLocation
        {
            get { return _SavedLocation; }
            set { SetProperty(ref _SavedLocation, value); }
        }
        public string SavedTime
        {
            get { return _SavedTime; }
            set { SetProperty(ref _SavedTime, value); }
        }

        ImageSource _SavedImg;
        public ImageSource SavedImg
        {
            get { return _SavedImg; }
            set { SetProperty(ref _SavedImg, value); }
        }

        string _SavedConditions = "";
        string _SavedTemp = "";
        string _SavedTempMore = "";
        string _SavedHumidity = "";
        string _SavedWind = "";
        string _SavedWindGust = "";

        public string SavedConditions
        {
            get { return _SavedConditions; }
            set { SetProperty(ref _SavedConditions, value); }
        }
        public string SavedTemp
        {
            get { return _SavedTemp; }
            set { SetProperty(ref _SavedTemp, value); }
        }
        public string SavedTempMore
        {
            get { return _SavedTempMore; }
            set { SetProperty(ref _SavedTempMore, value); }
        }
        public string SavedHumidity
        {
            get { return _SavedHumidity; }
            set { SetProperty(ref _SavedHumidity, value); }
        }
        public string SavedWind
        {
            get { return _SavedWind; }
            set { SetProperty(ref _SavedWind, value); }
        }
        public string SavedWindGust
        {
            get { return _SavedWindGust; }
            set { SetProperty(ref _SavedWindGust, value); }
        }

        /// <summary>
        /// The snapshot posted by TryToUpdateJobWx; LoadWx replaces it for each record, and
        /// RemoveWx replaces it with one whose city is "Remove", the value SaveWx and
        /// TryToUpdateJobWx check for.
        /// </summary>
        jobSaveWx SavedWx = new jobSaveWx();

        /// <summary>
        /// RemoveWxCommand asks for confirmation before clearing; CancelWxCommand only closes the
        /// modal page.
        /// </summary>
        public Command RemoveWxCommand { get; }
        public Command CancelWxCommand { get; }
        #endregion

        #region Constructor
        /// <summary>
        /// Command does not await its delegate, so each async lambda starts its task and Execute
        /// returns at once; exceptions escaping SaveWx surface on that task, not to the caller.
        /// </summary>
        public WeatherViewModel(IRestService service, IRoutingService routing) : base(routing)
        {
            _Service = service ?? Splat.Locator.Current.GetService<IRestService>();
            _Routing = routing ?? Splat.Locator.Current.GetService<IRoutingService>();
            _Variables = Splat.Locator.Current.GetService<IVariables>();
            _DialogService = Splat.Locator.Current.GetService<IDialogService>();

            SaveWxCommand = new Command(async () => await SaveWx());
            RemoveWxCommand = new Command(async () => await RemoveWx());
            CancelWxCommand = new Command(async () => await CancelWx());
        }

        /// <summary>
        /// Passes nulls so that every service is resolved through the Splat locator.
        /// </summary>
        public WeatherViewModel() : this(null, null)
        {
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Everything here sits in a try with an empty catch, so a failure in the network check,
        /// geolocation or loading ends the method without a message.
        /// </summary>
        protected override async Task OnPageAppearing()
        {
            try
            {
                bool HasServerNetwork = await _Variables.HasNetwork(true);
                if (HasServerNetwork == true)
                {
                    // The header image is set only when SelectedApp is not Apps.EHS; otherwise it
                    // keeps its earlier value.
                    if (_Variables.SelectedApp != (int)ObdaRix.Models.Apps.EHS)
                    {
                        // Only the exact string "online" selects the first logo; any other value,
                        // null included, selects the red one.
                        if (_Variables.JobStat == "online")
                        {
                            HeaderImg = "obdarix_logo.png";
                        }
                        else
                        {
                            HeaderImg = "obdarix_logo_red.png";
                        }
                    }
                    // Uses the cached fix first and asks for a fresh one only when no cached
                    // location exists.
                    var location = await Geolocation.GetLastKnownLocationAsync();
                    if (location == null)
                    {
                        location = await Geolocation.GetLocationAsync();
                    }
                    if (location != null)
                    {
                        // Formats with the invariant culture so coordinates always use a '.'
                        // decimal point, e.g. 40.7128 rather than "40,7128" on a comma-decimal
                        // locale.
                        await LoadWx(location.Latitude.ToString(System.Globalization.CultureInfo.InvariantCulture), location.Longitude.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    }
                    else
                    {
                        await _DialogService.DisplayAlert(ObdaRix.Resources.AppResources.NotificationAlertTitle, ObdaRix.Resources.AppResources.ErrorGettingLocationMsg, ObdaRix.Resources.AppResources.BtnOkay);
                    }
                }
            }
            catch { }

        }
        #endregion

        #region Methods

        /// <summary>
        /// Sets IsBusy to true and back to false on every path, including exceptions. A null or
        /// empty result changes nothing. Each record overwrites the same properties and SavedWx, so
        /// with several records the last one's values remain.
        /// </summary>
        async Task LoadWx(string lat, string lon)
        {
            try
            {
                IsBusy = true;
                List<jobwx> testJobWx = await TryToGetJobWx(lat, lon);
                if (testJobWx != null && testJobWx.Any())
                {
                    foreach (var jobwx in testJobWx)
                    {
                        CurrentLocation = jobwx.c + ", " + jobwx.s;
                        CurrentAsOf = jobwx.wxtime;

                        // Only the empty string is skipped; a null wxicon passes this check, then
                        // new Uri throws and the inner catch leaves CurrentImg as it was.
                        if (jobwx.wxicon != "")
                        {
                            try
                            {
                                var uri = new Uri(jobwx.wxicon);
                                byte[] imgBytes = await TryToGetByteArrayWithExtraHeaders(uri);
                                // The lambda captures imgBytes and creates a new MemoryStream each
                                // time the image source opens its stream.
                                CurrentImg = ImageSource.FromStream(() => new MemoryStream(imgBytes));
                            }
                            catch (Exception) { }
                        }
                        CurrentConditions = jobwx.wxdesc;
                        // With wxtemp "72" the text is the LblTemp resource, then ": ", then "72".
                        CurrentTemp = ObdaRix.Resources.AppResources.LblTemp + ": " + jobwx.wxtemp;

                        // Wind chill takes precedence over heat index; when both are empty
                        // CurrentTempMore is not touched.
                        if (jobwx.wxwindchill != "")
                        {
                            CurrentTempMore = " " + ObdaRix.Resources.AppResources.LblFeelsLike + ": " + jobwx.wxwindchill;
                        }
                        else if (jobwx.wxheatindex != "")
                        {
                            CurrentTempMore = " " + ObdaRix.Resources.AppResources.LblFeelsLike + ": " + jobwx.wxheatindex;
                        }
                        CurrentHumidity = ObdaRix.Resources.AppResources.LblHumidity + ": " + jobwx.wxhumidity;
                        // With wxwinddir "NW" and wxwindspeed "12" this gives the LblWind resource
                        // followed by ": NW 12 mph".
                        CurrentWind = ObdaRix.Resources.AppResources.LblWind + ": " + jobwx.wxwinddir + " " + jobwx.wxwindspeed + " mph";
                        if (jobwx.wxwindgust != "")
                        {
                            CurrentWindGust = ObdaRix.Resources.AppResources.LblWindGust + ": " + jobwx.wxwindgust + " mph";
                        }

                        // A fresh snapshot per record, so no field carries over from an earlier
                        // record or from a previous load.
                        SavedWx = new jobSaveWx();
                        SavedWx.city = jobwx.c;
                        SavedWx.state = jobwx.s;
                        SavedWx.timestamp = jobwx.wxtime;
                        SavedWx.saveddatetime = jobwx.saveddatetime;
                        SavedWx.desc = jobwx.wxdesc;
                        SavedWx.icon = jobwx.wxicon;
                        SavedWx.temp = jobwx.wxtemp;
                        SavedWx.windchill = jobwx.wxwindchill;
                        SavedWx.heatindex = jobwx.wxheatindex;
                        SavedWx.humidity = jobwx.wxhumidity;
                        SavedWx.stationone = jobwx.sone;
                        SavedWx.stationtwo = jobwx.stwo;
                        SavedWx.stationthree = jobwx.sthree;
                        // Lat and lon are stored exactly as received, formatted with the invariant
                        // culture by the caller's ToString.
                        SavedWx.lat = lat;
                        SavedWx.lon = lon;
                        SavedWx.wind = jobwx.wxwinddir + " " + jobwx.wxwindspeed + " mph";
                        // " mph" is appended unconditionally, so an empty gust is stored as "
                        // mph".
                        SavedWx.windgust = jobwx.wxwindgust + " mph";

                        // When savedwxcity is empty the whole saved block is skipped and the
                        // Saved* properties keep their previous values.
                        if (jobwx.savedwxcity != "")
                        {
                            SavedLocation = jobwx.savedwxcity + ", " + jobwx.savedwxstate;
                            SavedTime = jobwx.savedwxtime;

                            if (jobwx.savedwxicon != "")
                            {
                                try
                                {
                                    var uri2 = new Uri(jobwx.savedwxicon);
                                    byte[] imgBytes = await TryToGetByteArrayWithExtraHeaders(uri2);
                                    SavedImg = ImageSource.FromStream(() => new MemoryStream(imgBytes));
                                }
                                catch (Exception) { }
                            }
                            SavedConditions = jobwx.savedwxdesc;
                            SavedTemp = ObdaRix.Resources.AppResources.LblTemp + ": " + jobwx.savedwxtemp;

                            if (jobwx.savedwxwindchill != "")
                            {
                                SavedTempMore = ObdaRix.Resources.AppResources.LblFeelsLike + ": " + jobwx.savedwxwindchill;
                            }
                            else if (jobwx.savedwxheatindex != "")
                            {
                                SavedTempMore = ObdaRix.Resources.AppResources.LblFeelsLike + ": " + jobwx.savedwxheatindex;
                            }

                            SavedHumidity = ObdaRix.Resources.AppResources.LblHumidity + ": " + jobwx.savedwxhumidity;
                            SavedWind = ObdaRix.Resources.AppResources.LblWind + ": " + jobwx.savedwxwinddir + " " + jobwx.savedwxwindspeed + " mph";
                            // Both "" and " mph" count as no gust; unlike the current gust, this
                            // value is shown as received, with no " mph" appended.
                            if (jobwx.savedwxwindgust != "" && jobwx.savedwxwindgust != " mph")
                            {
                                SavedWindGust = " " + ObdaRix.Resources.AppResources.LblGust + ": " + jobwx.savedwxwindgust;
                            }
                        }
                    }
                    IsBusy = false;
                }
                else
                {
                    IsBusy = false;
                }
            }
            catch
            {
                IsBusy = false;
            }

        }
        /// <summary>
        /// Posts first and then branches on the marker: the "Remove" path alerts and sets
        /// CurrentWxSet to "0"; any other path sets "1" and, if location permission is granted,
        /// reloads using only the last known location, so a null cached fix leaves the display as
        /// it was.
        /// </summary>
        async Task SaveWx()
        {
            await TryToUpdateJobWx();
            if (SavedWx.city == "Remove")
            {
                await _DialogService.DisplayAlert(ObdaRix.Resources.AppResources.NotificationAlertTitle, ObdaRix.Resources.AppResources.RemovedWeatherMsg, ObdaRix.Resources.AppResources.BtnOkay);
                _Variables.CurrentWxSet = "0";
            }
            else
            {
                _Variables.CurrentWxSet = "1";
                // Only checks the permission; it never requests it, so a missing grant shows the
                // permission alert instead.
                var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
                if (status == PermissionStatus.Granted)
                {
                    var location2 = await Geolocation.GetLastKnownLocationAsync();
                    if (location2 != null)
                    {
                        await LoadWx(location2.Latitude.ToString(System.Globalization.CultureInfo.InvariantCulture), location2.Longitude.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    }
                }
                else
                {
                    await _DialogService.DisplayAlert(ObdaRix.Resources.AppResources.LocationPermissionTitle, ObdaRix.Resources.AppResources.LocationPermissionMsg, ObdaRix.Resources.AppResources.BtnOkay);
                }
            }
        }
        async Task RemoveWx()
        {
            // answer is true only when the BtnOkay button is chosen; BtnNo leaves SavedWx
            // untouched.
            var answer = await Application.Current.MainPage.DisplayAlert(ObdaRix.Resources.AppResources.RemoveWeatherConfirmTitle, ObdaRix.Resources.AppResources.RemoveWeatherConfirmMsg, ObdaRix.Resources.AppResources.BtnOkay, ObdaRix.Resources.AppResources.BtnNo);

            if (answer)
            {
                // Discards the loaded snapshot; only the "Remove" city matters, because
                // TryToUpdateJobWx then sends an empty jsonWx.
                SavedWx = new jobSaveWx();
                SavedWx.city = "Remove";
                await SaveWx();
            }

        }
        async Task CancelWx()
        {
            // Closes the topmost modal page on the main page's navigation stack.
            await Application.Current.MainPage.Navigation.PopModalAsync();
        }

        /// <summary>
        /// Returns null on any exception, which LoadWx handles the same way as an empty list.
        /// </summary>
        async Task<List<jobwx>?> TryToGetJobWx(string lat, string lon)
        {
            try
            {
                return await _Service.GetJobWxAsync(lat, lon);
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Returns null on any exception.
        /// </summary>
        async Task<byte[]> TryToGetByteArrayWithExtraHeaders(Uri uri)
        {
            try
            {
                return await _Service.GetByteArrayAsyncWithExtraHeaders(uri);
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Sends the form fields userid, jobid, jsonWx and syskey. jsonWx is SavedWx serialized
        /// with Newtonsoft.Json, or "" for the "Remove" marker. Any failure, whether building the
        /// form or in the post, shows an error alert and is not rethrown, so SaveWx continues with
        /// its own steps afterward.
        /// </summary>
        async Task TryToUpdateJobWx()
        {
            try
            {
                Dictionary<string, string> values = new Dictionary<string, string>
                {
                    { "userid", _Variables.Userid },
                    { "jobid", _Variables.CurrentJobId }
                };
                if (SavedWx.city == "Remove")
                {
                    values.Add("jsonWx", "");
                }
                else
                {
                    values.Add("jsonWx", Newtonsoft.Json.JsonConvert.SerializeObject(SavedWx));
                }
                values.Add("syskey", "YOUR_SYSKEY_HERE");
                var formContent = new FormUrlEncodedContent(values);
                // The URL is the domain from _Variables followed by the fixed path
                // "/loginserv.asmx/UpdateJobWx".
                await _Service.PostAsync(_Variables.GetServerDomain() + "/loginserv.asmx/UpdateJobWx", formContent);
            }
            catch
            {
                await _DialogService.DisplayAlert(ObdaRix.Resources.AppResources.ErrorAlertTitle, ObdaRix.Resources.AppResources.UpdateJobWxErrorMsg, ObdaRix.Resources.AppResources.BtnOkay);
            }
        }
        #endregion
    }
}
