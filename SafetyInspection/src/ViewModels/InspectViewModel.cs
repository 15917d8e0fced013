/*
 * Drives an inspection screen and a start-up routing screen. When the inspection page appears it
 * sizes the rating header, checks the login, download and job state, then loads either categories
 * or, for job type 6, observations: from the REST service when the job is online, or from the
 * local database otherwise. After loading it computes a safety score and, in app mode "B", fetches
 * observation statistics. Choosing a category or observation moves to a detail page, passing data
 * through a query string or a static property. The loading view model verifies tokens or stored
 * logins and picks the first page the user sees.
 */
using CommunityToolkit.Maui.Core.Extensions;
using SafetyInspection.Models;
using ObdaRix.Resources;
using SafetyInspection.Services;
using SafetyInspection.Services.Identity;
using SafetyInspection.Services.Routing;
using ObdaRix.Services;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Web;
using CommunityToolkit.Maui.Views;
using SafetyInspection.Views;
using SafetyInspection;
using SafetyInspection.Services.Dialogs;
using System.Runtime.CompilerServices;
using Splat;

namespace SafetyInspection.ViewModels
{
    /// <summary>
    /// Shared job state lives in IVariables (CurrentJobId, JobStat, CurrentJobType and others), so
    /// the values shown here depend on what other pages set there before this page appears.
    /// </summary>
    public class InspectViewModel : BaseViewModel, IHasListViewModel
    {
        private readonly IRestService _Service;
        private readonly IRoutingService _Routing;
        private readonly IVariables _Variables;
        private readonly IDialogService _DialogService;
        private readonly INavigation _Navigation;
        public IHasListView View { get; set; }

        public static jobobs UpdatedItemFromObservationPage { get; set; }

        public Command EditCommand { get; }
        public Command SubmitCommand { get; }
        public Command SearchCommand { get; }
        public Command GeoCommand { get; }
        public Command WxCommand { get; }
        public Command SigCommand { get; }
        public Command NewObsCommand { get; }

        private bool _IsTablet;
        public bool IsTablet
        {
            get => _IsTablet;
            set => SetProperty(ref _IsTablet, value);
        }

        private bool _IsPhone;
        public bool IsPhone
        {
            get => _IsPhone;
            set => SetProperty(ref _IsPhone, value);
        }

        private bool _IsOnlineMode;
        public bool IsOnlineMode
        {
            get => _IsOnlineMode;
            set => SetProperty(ref _IsOnlineMode, value);
        }

        private bool _IsNormalInspection;
        public bool IsNormalInspection
        {
            get => _IsNormalInspection;
            set => SetProperty(ref _IsNormalInspection, value);
        }

        private bool _IsNormalInspectionAndOnline;
        public bool IsNormalInspectionAndOnline
        {
            get => _IsNormalInspectionAndOnline;
            set => SetProperty(ref _IsNormalInspectionAndOnline, value);
        }
        private bool _IsAdHocInspection;
        public bool IsAdHocInspection
        {
            get => _IsAdHocInspection;
            set => SetProperty(ref _IsAdHocInspection, value);
        }

        private string _Company;
        public string Company
        {
            get => _Company;
            set => SetProperty(ref _Company, value);
        }

        private string _Inspection;
        public string Inspection
        {
            get => _Inspection;
            set => SetProperty(ref _Inspection, value);
        }

        private string _InspectionDate;
        public string InspectionDate
        {
            get => _InspectionDate;
            set => SetProperty(ref _InspectionDate, value);
        }

        private string _Location;
        public string Location
        {
            get => _Location;
            set => SetProperty(ref _Location, value);
        }

        private string _SafetyScore;
        public string SafetyScore
        {
            get => _SafetyScore;
            set => SetProperty(ref _SafetyScore, value);
        }

        private string _LocationPinImg = "redlocationpin.png";
        public string LocationPinImg
        {
            get => _LocationPinImg;
            set => SetProperty(ref _LocationPinImg, value);
        }

        private string _WXImg = "wxRed.png";
        public string WXImg
        {
            get => _WXImg;
            set => SetProperty(ref _WXImg, value);
        }

        private string _sigImg = "wxRed.png";
        public string SigImg
        {
            get => _sigImg;
            set => SetProperty(ref _sigImg, value);
        }

        private string _ObservationsCount;
        public string ObservationsCount
        {
            get => _ObservationsCount;
            set => SetProperty(ref _ObservationsCount, value);
        }

        private bool _ShowObservationStats;
        public bool ShowObservationStats
        {
            get => _ShowObservationStats;
            set => SetProperty(ref _ShowObservationStats, value);
        }

        private string _ObservationStats;
        public string ObservationStats
        {
            get => _ObservationStats;
            set => SetProperty(ref _ObservationStats, value);
        }

        private string _NAPoorFairGood;
        public string NAPoorFairGood
        {
            get => _NAPoorFairGood;
            set => SetProperty(ref _NAPoorFairGood, value);
        }

        public ObservableCollection<jobcat> Categories { get; }

        private jobcat _SelectedCategory;
        public jobcat SelectedCategory
        {
            get => _SelectedCategory;
            set => SetProperty(ref _SelectedCategory, value);
        }

        private jobcat _PreviousSelectedCategory;
        public jobcat PreviousSelectedCategory
        {
            get => _PreviousSelectedCategory;
            set => SetProperty(ref _PreviousSelectedCategory, value);
        }

        public ObservableCollection<jobobs> Observations { get; }

        private jobobs _SelectedObservation;
        public jobobs SelectedObservation
        {
            get => _SelectedObservation;
            set => SetProperty(ref _SelectedObservation, value);
        }

        private int _fontSizeToUse = 10;
        public int FontSizeToUse
        {
            get => _fontSizeToUse;
            set => SetProperty(ref _fontSizeToUse, value);
        }

        /// <summary>
        /// A null service argument falls back to the Splat locator; variables, dialogs and
        /// navigation always come from the locator. The parameterless constructor passes nulls, so
        /// there both services also come from the locator.
        /// </summary>
        public InspectViewModel(IRestService service, IRoutingService routing) : base(routing)
        {
            _Service = service ?? Locator.Current.GetService<IRestService>();
            _Routing = routing ?? Locator.Current.GetService<IRoutingService>();
            _Variables = Locator.Current.GetService<IVariables>();
            _DialogService = Locator.Current.GetService<IDialogService>();
            _Navigation = Locator.Current.GetService<INavigation>();

            Categories = new ObservableCollection<jobcat>();
            Observations = new ObservableCollection<jobobs>();

            // Each command wraps an async method in a lambda, so exceptions inside those methods
            // are not caught here.
            EditCommand = new Command(async () => await EditInspection());

            SubmitCommand = new Command(async () => await SubmitInspection());

            SearchCommand = new Command(async () => await SearchCategories());

            GeoCommand = new Command(async () => await Geo());

            WxCommand = new Command(async () => await Wx());

            SigCommand = new Command(async () => await Sig());

            NewObsCommand = new Command(async () => await NewObs());
        }

        public InspectViewModel() : this(default(IRestService), default(IRoutingService)) { }

        /// <summary>
        /// Runs each time the page appears. The header text and device flags are set before any
        /// auth or network check, so they are correct even when the method returns early.
        /// </summary>
        protected async override Task OnPageAppearing()
        {
            try
            {
                // Reset first so stale ad hoc or stats panels from an earlier job are hidden while
                // this run decides what to show.
                IsAdHocInspection = false;
                ShowObservationStats = false;
                // The platform name is lower-cased before comparing, so any casing of "Android"
                // matches. Only the spacing of the N/A, Poor, Fair and Good header changes between
                // branches, lining the labels up with the rating columns on each layout.
                if (DeviceInfo.Platform.ToString().ToLower() == "android")
                {
                    if (_Variables.IsTablet())
                    {
                        NAPoorFairGood = $" {AppResources.LblNA}  {AppResources.LblPoor}  {AppResources.LblFair}  {AppResources.LblGood} ";
                        IsTablet = true;
                        IsPhone = false;
                    }
                    else if (Preferences.Get("UserPreferedLanguage", default(string)) != null && Preferences.Get("UserPreferedLanguage", default(string)) == "es")
                    {
                        NAPoorFairGood = $"{AppResources.LblNA}   {AppResources.LblPoor}   {AppResources.LblFair}  {AppResources.LblGood}   ";
                        IsTablet = false;
                        IsPhone = true;
                    }
                    else
                    {
                        NAPoorFairGood = $"{AppResources.LblNA}  " +
                                         $"    {AppResources.LblPoor}       {AppResources.LblFair}      {AppResources.LblGood}    ";
                        IsTablet = false;
                        IsPhone = true;
                    }
                }
                else
                {
                    if (_Variables.IsTablet())
                    {
                        NAPoorFairGood = $"{AppResources.LblNA} {AppResources.LblPoor} {AppResources.LblFair} {AppResources.LblGood}";
                        IsTablet = true;
                        IsPhone = false;
                    }
                    else
                    {
                        var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
                        // Non-Android phones choose spacing by screen density: exactly 1 and
                        // exactly 2 get padded text, and any other density gets single spaces.
                        if (mainDisplayInfo.Density == 1)
                            NAPoorFairGood = $" {AppResources.LblNA}    {AppResources.LblPoor}   " +
                                             $" {AppResources.LblFair}   {AppResources.LblGood}  ";
                        else if (mainDisplayInfo.Density == 2)
                            NAPoorFairGood = $"{AppResources.LblNA}   " +
                                             $" {AppResources.LblPoor}   " +
                                             $" {AppResources.LblFair}    {AppResources.LblGood}  ";
                        else
                            NAPoorFairGood = $"{AppResources.LblNA} {AppResources.LblPoor} {AppResources.LblFair} {AppResources.LblGood}";

                        IsTablet = false;
                        IsPhone = true;
                    }
                }
                // With Auth at 0 nothing job-related is loaded; only the header set above takes
                // effect.
                if (_Variables.Auth == 0) return;
                // While jobs are still downloading, the user is warned and sent back to login
                // rather than shown partial data.
                if (_Variables.Downloading == 1)
                {
                    await _DialogService.DisplayAlert(AppResources.NotificationAlertTitle, AppResources.InspectionDownloadingAlertMsg, AppResources.BtnOkay);
                    await Shell.Current.GoToAsync($"//login");
                    return;
                }
                // The alert fires when the Inspect tab is current and the job id is 0, or when the
                // job id is negative while the job is online. The user is then switched to tab 0,
                // but the method keeps running. int.Parse throws on a non-numeric id, and that
                // exception lands in the catch below.
                if (((AppShell)Application.Current.MainPage).CurrentItem.CurrentItem.Title == AppResources.BottomMenuInspect && int.Parse(_Variables.CurrentJobId) == 0 || (int.Parse(_Variables.CurrentJobId) < 0 && _Variables.JobStat == "online"))
                {
                    await _DialogService.DisplayAlert(AppResources.InspectionAlertTitle, AppResources.InspSelectValidateMsg, AppResources.BtnOkay);
                    ((AppShell)Application.Current.MainPage).SwitchtoTab(0);
                }
                // -999 is reset to "0" and the load is skipped, so the next appearance goes
                // through the normal checks.
                if (int.Parse(_Variables.CurrentJobId) == -999)
                {
                    _Variables.CurrentJobId = "0";
                    return;
                }
                // All data loading depends on HasNetwork returning true; if it returns false, the
                // fields keep their previous values.
                if (await _Variables.HasNetwork(true))
                {
                    IsBusy = true;
                    Company = AppResources.LblCompany + ": " + _Variables.CurrentCompany;
                    Inspection = AppResources.LblInspectionName + ": " + _Variables.CurrentJobName;
                    InspectionDate = AppResources.LblInspDate + ": " + _Variables.DueDate;
                    Location = AppResources.LblLocationDescr + ".: " + _Variables.CurrentLocation;
                    // Each status icon is green only when its flag is exactly "1"; any other
                    // value, including null, shows red.
                    if (_Variables.CurrentGeoSet == "1")
                        LocationPinImg = "greenlocationpin.png";
                    else
                        LocationPinImg = "redlocationpin.png";
                    if (_Variables.CurrentWxSet == "1")
                        WXImg = "wxgreen.png";
                    else
                        WXImg = "wxred.png";

                    if (_Variables.CurrentSignatureSet == "1")
                        SigImg = "greensignature.png";
                    else
                        SigImg = "redsignature.png";

                    // Job type 6 shows a flat observation list instead of categories. Task.WhenAll
                    // runs the base appearing logic alongside the load, so neither waits for the
                    // other.
                    if (_Variables.CurrentJobType == 6)
                    {
                        IsNormalInspection = false;
                        IsNormalInspectionAndOnline = false;
                        IsAdHocInspection = true;
                        await Task.WhenAll(
                            base.OnPageAppearing(),
                            LoadObservations()
                        );
                    }
                    else
                    {
                        IsNormalInspection = true;
                        if (_Variables.JobStat == "online")
                            IsNormalInspectionAndOnline = true;
                        else
                            IsNormalInspectionAndOnline = false;
                        IsAdHocInspection = false;
                        await Task.WhenAll(
                            base.OnPageAppearing(),
                            LoadCategories()
                        );
                    }
                    // Runs after the categories or observations are loaded, and in turn reads from
                    // the REST service or the local database depending on JobStat.
                    await LoadJobSummary();
                    if (_Variables.JobStat == "online")
                        IsOnlineMode = true;
                    else
                        IsOnlineMode = false;

                    // Tablets on iOS get 19 and on Android 10. A tablet on any other platform
                    // keeps the previous value, which starts at 10. Phones always get 12.
                    if (_Variables.IsTablet())
                    {
                        if (DeviceInfo.Platform == DevicePlatform.iOS)
                        {
                            FontSizeToUse = 19;
                        }
                        else if (DeviceInfo.Platform == DevicePlatform.Android)
                        {
                            FontSizeToUse = 10;
                        }
                    }
                    else
                    {
                        FontSizeToUse = 12;
                    }

                    // Statistics are requested only in app mode "B". Otherwise they are cleared so
                    // text from an earlier job does not stay visible.
                    if (_Variables.AppMode == "B")
                        await CheckAppModeStats();
                    else
                    {
                        ObservationStats = "";
                        ShowObservationStats = false;
                    }
                    IsBusy = false;
                }
            }
            catch (Exception)
            {
                // Any failure, such as a parse error or a service exception, only clears the busy
                // flag. No message is shown, and fields already set keep their values.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Selection is handled by watching property changes rather than through a command. The
        /// method is async void, so the navigation awaits run after the setter has already
        /// returned.
        /// </summary>
        protected async override void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            base.OnPropertyChanged(propertyName);
            // Only non-null selections navigate, so clearing SelectedCategory or
            // SelectedObservation to null does nothing here.
            if (propertyName == nameof(SelectedCategory) && SelectedCategory != null)
            {
                IsBusy = true;
                // Name and comment are URL-encoded because they are free text placed in the query
                // string. The c and jc values are inserted as they are.
                await _Routing.NavigateTo($"InspectSubCat?catId={SelectedCategory.c}&" +
                                 $"jobCatId={SelectedCategory.jc}&name={HttpUtility.UrlEncode(SelectedCategory.n)}&comment={HttpUtility.UrlEncode(SelectedCategory.m)}");
                // Stored as job id, "~" and category id, for example "42~7". LoadCategories
                // compares this against each category's j and c to find PreviousSelectedCategory
                // and scroll back to it.
                _Variables.SelectedCatId = _Variables.CurrentJobId + "~" + SelectedCategory.c;
                IsBusy = false;
            }
            else if (propertyName == nameof(SelectedObservation) && SelectedObservation != null)
            {
                IsBusy = true;

                // The observation is handed over through a static property set before navigating,
                // so it is already in place when the InspectObservation route is resolved.
                InspectObservationViewModel.PassedSelectedItem = SelectedObservation;
                await _Routing.NavigateTo("InspectObservation");

                IsBusy = false;
            }
        }
        private async Task EditInspection()
        {
            await Application.Current.MainPage.Navigation.PushAsync(new EditInspectionPage());
        }
        private async Task SubmitInspection()
        {
            await Application.Current.MainPage.Navigation.PushAsync(new ReportPage());
        }
        private async Task SearchCategories()
        {
            await _Routing.NavigateTo("SearchPage");
        }
        private async Task Geo()
        {
            await Application.Current.MainPage.Navigation.PushAsync(new GeoLocationPage());
        }
        private async Task Wx()
        {
            await Application.Current.MainPage.Navigation.PushAsync(new WeatherPage());
        }
        private async Task Sig()
        {
            await Application.Current.MainPage.Navigation.PushAsync(new SignaturePage());
        }
        private async Task NewObs()
        {
            // A blank observation for a new entry: ids of "0", an ii of "-1", a pass/fail value of
            // "f" and empty text fields. It uses the same static handoff as a selected
            // observation.
            InspectObservationViewModel.PassedSelectedItem = new jobobs { jcid = "0", cid = "0", scid = "0", ii = "-1", obsd = "", obs = "", rec = "",
                pf = "f", ic = "", sr = "", cf = "", scl = "" };
            await _Routing.NavigateTo("InspectObservation");
        }
        /// <summary>
        /// Produces the score text and stores the bare number in CurrentJobScore for other pages.
        /// Online scores come from the server; offline scores are computed from local sub-category
        /// rows.
        /// </summary>
        private async Task LoadJobSummary()
        {
            if (_Variables.JobStat == "online")
            {
                var summary = await TryToGetJobSummary();

                // A null result (including a failed request, after its alert) or an empty list is
                // shown as 100%.
                if (summary == null || !summary.Any()) 
                {
                    _Variables.CurrentJobScore = "100";
                    SafetyScore = $"{AppResources.LblSafetyScore}: 100%";
                    return;
                }

                // Each item overwrites SafetyScore, so only the last summary row's rounded score
                // is kept. Decimal.Parse uses the invariant culture, matching the server's format.
                foreach (var sum in summary)
                    SafetyScore = Math.Round(Decimal.Parse(sum.s, CultureInfo.InvariantCulture)).ToString();             
                
                _Variables.CurrentJobScore = (SafetyScore);
                SafetyScore = $"{AppResources.LblSafetyScore}: {SafetyScore}%";
            }
            else
            {
                // Reads every sub-category row of the current job: the single rating letter i,
                // pass and fail counts p and f, and the ip rating code.
                var result = await App.Database.QueryJobSubCatDisplayTable("SELECT i, p, f, ip FROM jobsubcat WHERE mj = ?", _Variables.CurrentJobId.ToString());
                double pass = 0, fail = 0, na = 0, poor = 0, score = 0;

                foreach (var item in result)
                {
                    // In job mode "0" each row counts once, according to its letter "P" or "F". In
                    // mode "1" the numeric p and f values are added up, for example p=3 and f=1 on
                    // one row give 3 passes and 1 fail. Any other mode counts neither, so the
                    // score stays 0.
                    if (_Variables.CurrentJobMode == "0")
                    {
                        if (item.i != "")
                        {
                            if (item.i == "P") { pass++; }
                            else if (item.i == "F") { fail++; }
                        }
                    }
                    else if (_Variables.CurrentJobMode == "1")
                    {
                        pass = pass + Int32.Parse(item.p);
                        fail = fail + Int32.Parse(item.f);
                    }
                    // ip 4 counts as N/A and ip 5 as poor. Int32.Parse throws on an empty or
                    // non-numeric ip, which aborts the whole appearing run through its catch.
                    if (Int32.Parse(item.ip) == 4) { na++; }
                    else if (Int32.Parse(item.ip) == 5) { poor++; }
                }

                // With no passes or fails the score stays 0 and the N/A and poor deductions are
                // not applied.
                if ((pass + fail) > 0)
                {
                    score = pass / (pass + fail);
                    score = score * 100;
                    // Worked example: 8 passes, 2 fails, 1 N/A and 1 poor give 80 - 5 - 10 = 65.
                    // N/A items subtract 5 each and poor items subtract 10 each, so the result
                    // cannot go above 100.
                    score = score - (na * 5) - (poor * 10);
                }
                // Deductions can push the score below zero, for example 1 pass, 1 fail and 10 N/A
                // give 50 - 50 - 0 = 0, and 11 N/A would give -5, so it is clamped at 0 before
                // rounding to two decimals.
                if (score < 0) { score = 0; }
                score = Math.Round(score, 2);
                _Variables.CurrentJobScore = score.ToString();
                SafetyScore = $"{AppResources.LblSafetyScore}: {score}%";
            }
        }
        /// <summary>
        /// Scrolls without animation to the category the user last opened. View must have been
        /// assigned; otherwise the exception is swallowed by the catch in LoadCategories.
        /// </summary>
        private void ScrollToLastCat()
        {
            if (PreviousSelectedCategory != null) View.LView.ScrollTo(PreviousSelectedCategory, ScrollToPosition.Start, false);
        }
        /// <summary>
        /// A null result means the request failed and an alert was already shown, so the previous
        /// stats are left unchanged. CRLF pairs are removed so the text displays as one block, and
        /// an empty string hides the stats panel.
        /// </summary>
        private async Task CheckAppModeStats()
        {
            string result = await TryToCheckAppModeStats();
            if (result == null) return;
            result = result.Replace("\r\n", "");
            ObservationStats = result;
            if (result != "")
                ShowObservationStats = true;
            else
                ShowObservationStats = false;
        }
        /// <summary>
        /// The list is cleared before the await so old categories vanish at once. An empty result
        /// returns before scrolling, leaving the list empty. Offline rows are ordered by t.
        /// Exceptions are swallowed, so a failed load simply shows an empty or partly filled list.
        /// </summary>
        private async Task LoadCategories()
        {
            try
            {
                if (_Variables.JobStat == "online")
                {
                    Categories.Clear();
                    var cats = await _Service.GetCategoriesAsync();

                    if(cats == null || !cats.Any())
                    {
                        return;
                    }
                    foreach (var cat in cats)
                    {
                        Categories.Add(cat);
                        // When several categories match the stored selection key, the last match
                        // wins.
                        if (_Variables.SelectedCatId == cat.j + "~" + cat.c)
                            PreviousSelectedCategory = cat;
                    }
                }
                else
                {
                    Categories.Clear();
                    var cats = await App.Database.QueryJobCatTable("SELECT  mj, c, n, r, j, jc, m, i, t FROM jobcat WHERE mj = ? ORDER BY t", 
                            _Variables.CurrentJobId.ToString());
                    if (cats == null || !cats.Any())
                    {
                        return;
                    }
                    foreach (var cat in cats)
                    {
                        Categories.Add(cat);
                        if (_Variables.SelectedCatId == (cat.j + "~" + cat.c))
                            PreviousSelectedCategory = cat;
                    }
                }
                ScrollToLastCat();
            }
            catch
            {

            }
        }
        /// <summary>
        /// The count is set to 0 first, so an early return on empty data or an exception still
        /// shows a count of zero.
        /// </summary>
        private async Task LoadObservations()
        {
            try
            {
                ObservationsCount = AppResources.LblObservations + ": 0";
                if (_Variables.JobStat == "online")
                {
                    Observations.Clear();
                    var obs = await _Service.GetObservationsAsync();
                    if (obs == null || !obs.Any())
                    {
                        return;
                    }
                    obs.ForEach(j => Observations.Add(j));
                }
                else
                {
                    Observations.Clear();
                    // Offline observations are built from sub-category rows, newest ii first. The
                    // ic column is read as obs, and i, iv, ip and udfOne are read as pf, ic, sr
                    // and cf.
                    var obs = await App.Database.QueryJobObsTable("SELECT '0' AS jcid, jobsubcat.c AS cid, jobsubcat.s AS scid, jobsubcat.ii, jobsubcat.ic AS obs, " +
                            "jobsubcat.i AS pf, jobsubcat.iv AS ic, jobsubcat.ip AS sr, jobsubcat.udfOne AS cf, jobsubcat.scl FROM jobsubcat WHERE jobsubcat.mj = ? ORDER BY jobsubcat.ii DESC",
                            _Variables.CurrentJobId.ToString());
                    if (obs == null || !obs.Any())
                    {
                        return;
                    }
                    foreach (var o in obs)
                    {
                        var jobCopy = o;
                        // Observation text and recommendation are stored together, split by "~".
                        // For example "Loose rail~Replace rail" gives obs and obsd "Loose rail"
                        // and rec "Replace rail". Text after a second "~" is dropped.
                        if (o.obs.Contains("~"))
                        {
                            var split = o.obs.Split('~');
                            jobCopy.obs = split[0];
                            jobCopy.obsd = split[0];
                            jobCopy.rec = split[1];
                        }
                        else
                        {
                            jobCopy.obs = o.obs;
                            jobCopy.obsd = o.obs;
                            jobCopy.rec = "";
                        }
                        Observations.Add(jobCopy);
                    }
                }
                // Observations.Count() counts everything added, so online and offline loads report
                // the same way.
                ObservationsCount = AppResources.LblObservations + ": " + Observations.Count().ToString();
            }
            catch
            {

            }
        }
        /// <summary>
        /// Turns any service exception into an alert and a null result. LoadJobSummary then shows
        /// that null as a 100% score.
        /// </summary>
        private async Task<List<jobsummary>> TryToGetJobSummary()
        {
            try
            {
                var result = await _Service.GetJobSummaryAsync();
                return result;
            }
            catch
            {
                await _DialogService.DisplayAlert(AppResources.NetworkErrorAlertTitle, AppResources.JobSummaryErrorMsg, AppResources.BtnOkay);
                return null;
            }
        }
        private async Task<string> TryToCheckAppModeStats()
        {
            try
            {
                // The request is form-encoded. It asks for the ObservationStats setting of the
                // current job and user, with a category id of "0", meaning no single category.
                var values = new Dictionary<string, string>
                        {
                            {"syskey", "SYSKEY_PLACEHOLDER" },
                            {"uuid", _Variables.UUID},
                            {"userid", _Variables.Userid},
                            {"setting", "ObservationStats"},
                            {"jobid", _Variables.CurrentJobId},
                            {"catid", "0"},
                        };
                // The endpoint is built from the server domain returned by IVariables. The raw
                // response string is returned as is.
                var result = await _Service.PostWebServiceAsync(_Variables.GetServerDomain() + "/loginserv.asmx/CheckAppModeStats", values);
                return result;
            }
            catch
            {
                await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.AppModeStatsErrorMsg, AppResources.BtnOkay);
                return null;
            }
        }
    }
    /// <summary>
    /// Decides the first page after start-up: it verifies a refresh token or a stored login when a
    /// network is available and the job is online, and falls back to login pages otherwise.
    /// </summary>
    class LoadingViewModel : BaseViewModel
    {
        private readonly IRoutingService _NavigationService;
        private readonly IIdentityService _IdentityService;
        private readonly IVariables _Variables;
        private readonly IRestService _RestService;

        /// <summary>
        /// The first routing argument is passed to the base class and also becomes the navigation
        /// service; missing identity, variables and routing services come from the Splat locator.
        /// The REST service always comes from the locator.
        /// </summary>
        public LoadingViewModel(IRoutingService navigationService = default, IIdentityService identityService = default, IVariables variables = default, IRoutingService routing = default)
                                : base(navigationService)
        {
            _IdentityService = identityService ?? Locator.Current.GetService<IIdentityService>();
            _Variables = variables ?? Locator.Current.GetService<IVariables>();
            _NavigationService = navigationService ?? Locator.Current.GetService<IRoutingService>();
            _RestService = Locator.Current.GetService<IRestService>();

        }
        public LoadingViewModel() : this(default, default, default, default) { }

        protected override async Task OnPageAppearing()
        {
            try
            {
                IsBusy = true;
                // The token and login checks run only when a network is available and JobStat is
                // "online".
                if (await _Variables.HasNetwork(false) && _Variables.JobStat == "online")
                {
                    // A stored refresh token takes priority over a stored user login.
                    if (!string.IsNullOrWhiteSpace(_Variables.RefreshToken))
                    {
                        var isAuthenticated = await _IdentityService.VerifyAccessToken();
                        // On a failed token check the app first routes to home, then the shell
                        // goes to login. On success the menu is loaded over HTTP.
                        if (!isAuthenticated)
                        {
                            await _NavigationService.NavigateTo("///home");
                            await Shell.Current.GoToAsync($"//login");
                        }

                        if (isAuthenticated)
                        {
                            await ((AppShell)Shell.Current).GetMenuHttp();
                        }
                    }
                    else
                    {
                        // With no refresh token, a stored login and Auth equal to 1 are
                        // re-verified. Success loads the menu; failure goes to the newLogin route.
                        if (!string.IsNullOrWhiteSpace(_Variables.UsersLogin) && _Variables.Auth == 1)
                        {
                            var isAuthenticated = await _IdentityService.VerifyLogin();
                            if (isAuthenticated)
                            {
                                await ((AppShell)Shell.Current).GetMenuHttp();
                            }
                            if (!isAuthenticated)
                            {
                                await _NavigationService.NavigateTo("///newLogin");
                            }
                        }
                        else if (_Variables.SelectedApp == (int)ObdaRix.Models.Apps.Single && _Variables.Auth == 0)
                        {
                            if (await _RestService.IsNewInspectionsAccountCreationFlow())
                            {
                                await Application.Current.MainPage.Navigation.PushAsync(new LandingPage());
                            }
                            else
                            {
                                await _NavigationService.NavigateTo("///newLogin");
                            }
                        }
                        else
                        {
                            await _NavigationService.NavigateTo("//login");
                        }
                    }
                }
                else
                {
                    // With no network or an offline job, only users with Auth equal to 1 are
                    // redirected; everyone else stays on the current page.
                    if (_Variables.Auth == 1)
                    {
                        await _NavigationService.NavigateTo("///newLogin");
                    }
                }
                IsBusy = false;
            }
            catch (Exception)
            {
                // Any exception from verification or navigation only clears the busy flag, and the
                // user stays on the loading page.
                IsBusy = false;
            }
        }
    }
}
