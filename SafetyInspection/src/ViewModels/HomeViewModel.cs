/*
 * Drives the home screen that lists inspection jobs and reacts to the user picking or starting
 * one. When the page appears it checks login and sync state, sizes the layout for tablet or phone,
 * may show a notification popup at most once a week per account, and loads jobs. When JobStat is
 * "online" the jobs come from the web service; otherwise they come from the local database.
 * Choosing a job either copies its fields into the shared IVariables and opens the inspect route,
 * or, for job type "5", builds a new job from it and reselects that job through a "-999~" marker
 * in CurrentJobId. An online load also copies unseen server jobs into the local tables so they can
 * be used offline.
 */
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using Microsoft.Maui.Controls;
using SafetyInspection.Models;
using Quararel.Maui.Extensions;
using Microsoft.Maui.Graphics;
using CommunityToolkit.Mvvm.ComponentModel;
using SafetyInspection.Views;
using System.Linq;
using CommunityToolkit.Maui.Core.Primitives;
using CommunityToolkit.Maui.Alerts;
using SafetyInspection.Services;
using SafetyInspection.Services.Routing;
using SafetyInspection.Services.Dialogs;
using ObdaRix.Resources;
using Splat;
using Microsoft.Maui.Controls.Internals;
using Newtonsoft.Json;
using Microsoft.Maui.Graphics.Text;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.ComponentModel.DataAnnotations;
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Maui.Extensions;
using Quararel.Maui.Models.Enums;
using RGPopup.Maui.Services;
using ObdaRix.Models;
using System;
using System.Threading.Tasks;
using System.Globalization;
using Application = Microsoft.Maui.Controls.Application;
using INavigation = Microsoft.Maui.Controls.INavigation;
using Color = Microsoft.Maui.Graphics.Color;
using Shell = Microsoft.Maui.Controls.Shell;
using Page = Microsoft.Maui.Controls.Page;
using NavigableElement = Microsoft.Maui.Controls.NavigableElement;
using StringExtensions = Quararel.Maui.Extensions.StringExtensions;
using Task = System.Threading.Tasks.Task;

namespace SafetyInspection.ViewModels;

public partial class HomeViewModel : BaseViewModel
{
    /// <summary>
    /// Holds the popup records that LoadPopupItem reads for the current AccountID; OpenContentPopup
    /// reads the first entry whose Id matches that account.
    /// </summary>
    public ObservableCollection<PopupItem> PopupItem { get; set; }
    /// <summary>
    /// The four services come from the constructor arguments when given, otherwise from the Splat
    /// locator.
    /// </summary>
    private readonly IRestService _Service;
    private readonly IRoutingService _Routing;
    private readonly IVariables _Variables;
    private readonly IDialogService _DialogService;

    /// <summary>
    /// Chosen once in the constructor from IsValvoToEHS and not updated afterwards.
    /// </summary>
    public CheckboxColor CheckboxColor { get; set; }

    bool _IsKeyShown = false;
    public bool IsKeyShown
    {
        get => _IsKeyShown;
        set => SetProperty(ref _IsKeyShown, value);
    }

    bool _IsTablet = false;
    public bool IsTablet
    {
        get => _IsTablet;
        set => SetProperty(ref _IsTablet, value);
    }

    bool _IsPhone = false;
    public bool IsPhone
    {
        get => _IsPhone;
        set => SetProperty(ref _IsPhone, value);
    }

    /// <summary>
    /// LoadJobs overwrites this for every job it adds, so after a load it reflects only the last
    /// job added.
    /// </summary>
    bool _IsSitePlan = true;
    public bool IsSitePlan
    {
        get => _IsSitePlan;
        set => SetProperty(ref _IsSitePlan, value);
    }

    bool _CanStartNew = true;
    public bool CanStartNew
    {
        get => _CanStartNew;
        set => SetProperty(ref _CanStartNew, value);
    }

    /// <summary>
    /// Set only in OnPageAppearing, and only when the network check succeeds; otherwise it keeps
    /// its last value.
    /// </summary>
    string _StartNewBtnColor = "";
    public string StartNewBtnColor
    {
        get => _StartNewBtnColor;
        set => SetProperty(ref _StartNewBtnColor, value);
    }

    /// <summary>
    /// The defaults here and in BoxSizeToUse and ColumnOneWidth stay in place until OnPageAppearing
    /// runs with network access and sets the tablet or phone values.
    /// </summary>
    int _fontSizeToUse = 10;
    public int FontSizeToUse
    {
        get => _fontSizeToUse;
        set => SetProperty(ref _fontSizeToUse, value);
    }

    int _boxSizeToUse = 10;
    public int BoxSizeToUse
    {
        get => _boxSizeToUse;
        set => SetProperty(ref _boxSizeToUse, value);
    }

    string _columnOneWidth = "20*";
    public string ColumnOneWidth
    {
        get => _columnOneWidth;
        set => SetProperty(ref _columnOneWidth, value);
    }

    bool _ShowLimitedObservationsMsg = false;
    public bool ShowLimitedObservationsMsg
    {
        get => _ShowLimitedObservationsMsg;
        set => SetProperty(ref _ShowLimitedObservationsMsg, value);
    }

    string _LimitedObservationsMsg;
    public string LimitedObservationsMsg
    {
        get => _LimitedObservationsMsg;
        set => SetProperty(ref _LimitedObservationsMsg, value);
    }

    /// <summary>
    /// Cleared and refilled by LoadJobs; the getter has no setter, so bindings keep the same
    /// collection instance.
    /// </summary>
    public ObservableCollection<SafetyInspection.Models.job> Jobs { get; }

    /// <summary>
    /// Assigning a non-null job here runs the SelectedJob branch of OnPropertyChanged, which either
    /// opens the job or creates a copy of it.
    /// </summary>
    SafetyInspection.Models.job _SelectedJob;
    public job SelectedJob
    {
        get => _SelectedJob;
        set => SetProperty(ref _SelectedJob, value);
    }

    public Command StartNewCommand { get; }

    bool _ShowInspectionsUsed = false;
    public bool ShowInspectionsUsed
    {
        get => _ShowInspectionsUsed;
        set => SetProperty(ref _ShowInspectionsUsed, value);
    }

    private string _InspectionsUsed = "";
    public string InspectionsUsed
    {
        get => _InspectionsUsed;
        set => SetProperty(ref _InspectionsUsed, value);
    }

    /// <summary>
    /// Toggling this makes OnPropertyChanged reload the job list with the status filter applied or
    /// removed.
    /// </summary>
    bool _OnlyShowIsChecked = false;
    public bool OnlyShowIsChecked
    {
        get => _OnlyShowIsChecked;
        set => SetProperty(ref _OnlyShowIsChecked, value);
    }

    /// <summary>
    /// The parameterless constructor passes nulls, so in that case every service is resolved from
    /// the locator.
    /// </summary>
    public HomeViewModel(IRestService service, IRoutingService routing) : base(routing)
    {
        _Service = service ?? Locator.Current.GetService<IRestService>();
        _Routing = routing ?? Locator.Current.GetService<IRoutingService>();
        _Variables = Locator.Current.GetService<IVariables>();
        _DialogService = Locator.Current.GetService<IDialogService>();

        Jobs = new ObservableCollection<SafetyInspection.Models.job>();

        //Whenever the model wants to execute a command,
        //it does it through these commands
        StartNewCommand = new Command(async () => await StartNew());

        // CheckboxColor on the right is the enum type, so this picks Tertiary or Primary and
        // stores it in the property of the same name.
        CheckboxColor = _Variables.IsValvoToEHS ? CheckboxColor.Tertiary : CheckboxColor.Primary;
        PopupItem = new ObservableCollection<ObdaRix.Models.PopupItem>();
    }

    public HomeViewModel() : this(null, null)
    { }

    /// <summary>
    /// Exits early when not logged in (Auth 0), before IsBusy is set, so the job list is not
    /// refreshed in that case.
    /// </summary>
    protected override async Task OnPageAppearing()
    {
        try
        {
            if (_Variables.Auth == 0) { return; }

            // Leaves the home page for the login route while a download is running, so jobs are
            // never listed against half-synced data.
            if (_Variables.Downloading == 1) //Will only be a 1 when a large inspection sync is in process.
            {
                await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle,
                   AppResources.InspectionDownloadingAlertMsg, AppResources.BtnOkay);
                await Shell.Current.GoToAsync("//login");
                return;
            }

            IsBusy = true;

            // Without network the whole styling and permission block below is skipped, but the
            // jobs are still loaded.
            bool hasNetworkConnectivity = await _Variables.HasNetwork(true);
            if (hasNetworkConnectivity)
            {
                LimitedObservationsMsg = "";

                // Only online mode can show the content popup and the key; offline mode uses a
                // fixed button colour.
                if (_Variables.JobStat == "online")
                {
                    //this is a quick call to see if we should display the content popup before we render anything else.
                    var flags = _Service.GetSRFlags();
                    var result = await flags;

                    if(result)
                    {
                        // The popup is shown only when the flags call returns true and the
                        // selected app is Apps.Single.
                        if(_Variables.SelectedApp == (int)Apps.Single)
                        {
                            await OpenContentPopup();
                        }
                    }

                    StartNewBtnColor = _Variables.BackGroundColor;
                    IsKeyShown = true;
                }
                else
                {
                    StartNewBtnColor = "#ec1c24";
                    IsKeyShown = false;
                }
                // Only user type "f" may start a new inspection; StartNew checks this again when
                // it runs.
                if (_Variables.UserType != "f")
                {
                    CanStartNew = false;
                }
                else
                {
                    CanStartNew = true;
                }

                // Tablet uses font 19, box 30 and column width "1"; phone uses 12, 16 and "2".
                if (_Variables.IsTablet())
                {
                    IsTablet = true;
                    IsPhone = false;
                    FontSizeToUse = 19;
                    BoxSizeToUse = 30;
                    ColumnOneWidth = "1";
                }
                else
                {
                    IsTablet = false;
                    IsPhone = true;
                    FontSizeToUse = 12;
                    BoxSizeToUse = 16;
                    ColumnOneWidth = "2";
                }
            }

            // The base appearing logic and LoadJobs run at the same time, and IsBusy stays true
            // until both finish.
            await Task.WhenAll(base.OnPageAppearing(), LoadJobs());

            IsBusy = false;
        }
        catch (Exception)
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// This is async void, so the setter that raised the change returns before the reload or job
    /// handling below has finished.
    /// </summary>
    protected override async void OnPropertyChanged([CallerMemberName] string propertyName = "")
    {
        // Always call this!
        base.OnPropertyChanged(propertyName);

        // The string comparisons must match the property names exactly, because CallerMemberName
        // supplies them from the setters.
        if (propertyName == "OnlyShowIsChecked")
        {
            IsBusy = true;
            await Task.WhenAll(base.OnPageAppearing(), LoadJobs());
            IsBusy = false;
        }
        else if (propertyName == "SelectedJob")
        {
            // Setting SelectedJob to null, as a list deselect may do, does nothing here.
            if (SelectedJob != null)
            {
                IsBusy = true;

                // Job type "5" is not opened directly; after the user confirms, a new job is made
                // from it, and every other type is opened at once.
                if (SelectedJob.jobType != "5")
                {
                    _Variables.CurrentJobId = SelectedJob.jobid;
                    _Variables.CurrentJobName = SelectedJob.jobname;
                    _Variables.CurrentPlanName = SelectedJob.planName;
                    _Variables.CurrentCompany = SelectedJob.comp;
                    _Variables.CurrentLocation = SelectedJob.loc;
                    _Variables.CurrentJobMode = SelectedJob.jobMode;
                    // int.Parse throws on a non-numeric jobType; the exception is not caught in
                    // this method.
                    _Variables.CurrentJobType = int.Parse(SelectedJob.jobType);
                    _Variables.PerpetualJob = SelectedJob.perpetual;
                    _Variables.DueDate = SelectedJob.dueDate;
                    _Variables.CurrentCustomerId = SelectedJob.customerId;
                    _Variables.JobOrigId = SelectedJob.joborigid;
                    _Variables.CurrentJobScore = SelectedJob.score;
                    // The geo flag is "1" only when both latitude and longitude differ from the
                    // string "0", so one zero coordinate counts as no location.
                    if (SelectedJob.lat != "0" && SelectedJob.lon != "0") { _Variables.CurrentGeoSet = "1"; } else { _Variables.CurrentGeoSet = "0"; }
                    if (SelectedJob.wx != "") { _Variables.CurrentWxSet = "1"; } else { _Variables.CurrentWxSet = "0"; }
                    if (SelectedJob.sid != "") { _Variables.CurrentSignatureSet = "1"; } else { _Variables.CurrentSignatureSet = "0"; }
                    // A null subcontractor list leaves the previous job's CurrentSubContractors in
                    // place.
                    if (SelectedJob.scl != null)
                    {
                        _Variables.CurrentSubContractors = SelectedJob.scl;
                    }
                    // Every current-job variable is set before this navigation, so the inspect
                    // page can read them.
                    await Shell.Current.GoToAsync("//inspect");
                }
                else
                {
                    if (await Application.Current.MainPage.DisplayAlert(AppResources.ConfirmationAlertTitle, AppResources.CreateInspectionConfirmMsg,
                            AppResources.BtnYes, AppResources.BtnNo))
                    {
                        if (_Variables.JobStat == "online")
                        {
                            var wsResult = await TryToCreateJobFromJobBankJob();
                            // A null result means the web call failed and its error alert has
                            // already been shown, so the busy flag is cleared and nothing else
                            // happens.
                            if (wsResult == null) { IsBusy = false; return; }
                            else
                            {
                                // The "-999~" prefix tells LoadJobs to find and select the new job
                                // by the id after the tilde.
                                _Variables.CurrentJobId = "-999~" + wsResult;
                                await LoadJobs();
                            }
                        }
                        else
                        {
                            // Local copies get negative ids: the new id is the smallest existing
                            // id minus 2, and any result of 0 or more becomes -1, so a smallest id
                            // of -3 gives -5 and a smallest id of 2 gives 0, which becomes -1.
                            var queries = new ArrayList();
                            int newJobId = 0;
                            List<jobs> lj = await App.Database.QueryJobsTable("SELECT MIN(j) - 2 as j from jobs");
                            if (lj.Count > 0) { foreach (var j in lj) { newJobId = j.j; } }
                            if (newJobId >= 0) { newJobId = -1; }
                            // Reads the source job row; the insert below uses jobsObj[0] and so
                            // expects exactly this row to exist.
                            var jobsObj = await App.Database.QueryJobsTable("SELECT * FROM jobs WHERE j = ?", new[] { SelectedJob.jobid });

                            // The copy takes most columns from the source, but sets t to '1', s to
                            // 'A', u to 'Y', o to the new id, dd and dueDate to today's MM-dd-yyyy
                            // date, and jbjid to the source job id.
                            queries.Add("INSERT INTO jobs(j, n, cn, ci, d, dv, l, t, c, s, p, g, m, r, i, u, o, pe, oj, dd, scl, sinp, siURL, sid, includeCCs, dueDate, sinpt, siURLt, sidt, pgp, jbjid) VALUES(" +
                                 newJobId + ",'" + jobsObj[0].n?.Replace("'", "''") + "', '" + jobsObj[0].cn?.Replace("'", "''") + "', " + jobsObj[0].ci + ", '" + jobsObj[0].d?.Replace("'", "''") + "', '" + jobsObj[0].dv?.Replace("'", "''") + "', '" + jobsObj[0].l?.Replace("'", "''") + "', '1','" + jobsObj[0].c?.Replace("'", "''") + "', 'A', '" + jobsObj[0].p?.Replace("'", "''") + "', '', 0, '" + jobsObj[0].r?.Replace("'", "''") + "', " + jobsObj[0].i + ", 'Y'," + newJobId +
                                 ",'" + jobsObj[0].pe?.Replace("'", "''") + "'," + jobsObj[0].oj + ", '" + DateTime.Now.ToString("MM-dd-yyyy") + "', '" + jobsObj[0].scl?.Replace("'", "''") + "', '', '', '', " + jobsObj[0].includeCCs + ", '" + DateTime.Now.ToString("MM-dd-yyyy") + "', '', '', '', '" + jobsObj[0].pgp?.Replace("'", "''") + "', " + SqlNumber(SelectedJob.jobid) + ")");
                            // Each category row of the source job is copied under the new id, with
                            // j set to -1, m empty and i 'NA'.
                            var cats = await App.Database.QueryJobCatTable("SELECT  mj, c, n, r, j, jc, m, i, t FROM jobcat WHERE mj = ?", new[] { SelectedJob.jobid.ToString() });
                            foreach (var cat in cats)
                            {
                                queries.Add("INSERT INTO jobcat (mj, c, n, r, j, jc, m, i, t) VALUES(" + newJobId + ", " + cat.c + ", '" + cat.n.Replace("'", "''") + "', '" + cat.r.Replace("'", "''") + "', -1," + cat.jc + ", '', 'NA', " + cat.t + ")");
                                // Subcategories are read from the subcat table for that category;
                                // cnt1 numbers them from 1 and restarts for each category, giving
                                // the t column.
                                var subcats = await App.Database.QuerySubCatTable("SELECT s, c, n, i, i, j, jc, yb, nb, p, f, p, f FROM subcat WHERE c = ? ORDER BY c,st", new[] { cat.c.ToString() });
                                var cnt1 = 1;
                                foreach (var subcat in subcats)
                                {
                                    queries.Add("INSERT INTO jobsubcat(mj, s, c, n, i, pi, j, jc, yb, nb, p, f, op, of, m, t, u, ic, iv, ip, scl, udfOne, udfTwo, ii, im) VALUES(" +
                                        newJobId + ", " + subcat.s + ", " + cat.c + ", '" + subcat.n.Replace("'", "''") + "', 'N', '', -1, -1, 'off', 'off', 0, 0, 0, 0, " + jobsObj[0].i + ", " + cnt1 + ", 'N', '', '', 0, '', '', '', 0, 0)");
                                    cnt1++;
                                }
                            }
                            // Only the first comments row of the source job is copied, and cc is
                            // left empty.
                            var jobsCommentsObj = await App.Database.QueryJobsCommentsTable("SELECT * FROM jobcomments WHERE j = ?", new[] { SelectedJob.jobid.ToString() });
                            queries.Add(("INSERT INTO jobcomments(j, cc, dm, pm, cm, mo, mt) VALUES(" + newJobId +
                                ",'','" + jobsCommentsObj[0].dm?.Replace("'", "''") + "','" + jobsCommentsObj[0].pm?.Replace("'", "''") + "','" + jobsCommentsObj[0].cm?.Replace("'", "''") + "','" + jobsCommentsObj[0].mo?.Replace("'", "''") + "','" + jobsCommentsObj[0].mt?.Replace("'", "''") + "')"));

                            // All inserts built above are sent together through ExecuteTrans, so
                            // none run until the whole list is built.
                            if (queries.Count > 0)
                            {
                                await App.Database.ExecuteTrans(queries);
                                queries = new ArrayList();
                            }
                            // Uses the same marker as the online path so that LoadJobs reselects
                            // the new local job.
                            _Variables.CurrentJobId = "-999~" + newJobId;
                            await LoadJobs();
                        }
                    }
                }
                IsBusy = false;
            }
        }
    }

    /// <summary>
    /// Offline, user type "f" goes straight to the create page; online it first needs a network and
    /// a Valid app-mode result.
    /// </summary>
    async Task StartNew()
    {
        IsBusy = true;
        if (_Variables.UserType == "f")
        {
            if (_Variables.JobStat == "online")
            {
                // When the quick network check fails, nothing is shown and only the busy flag is
                // reset.
                var hasNetwork = _Variables.HasNetworkNoTime();
                if (hasNetwork)
                {
                    await CheckAppModeSetting("InspectionsPerMonth");
                }
            }
            else
            {
                await Application.Current.MainPage.Navigation.PushModalAsync(new CreateInspectionPage());
            }
        }
        else
        {
            await _DialogService.DisplayAlert(AppResources.InspectionAlertTitle,
                   AppResources.CreateInspectionAuthMsg, AppResources.BtnOkay);
        }
        IsBusy = false;
    }

    /// <summary>
    /// Asks the server for inspection-usage text; non-empty text shows the limited-observations
    /// banner and empty text hides it.
    /// </summary>
    async Task TryToCheckAppModeStats()
    {
        try
        {
            var dict = new Dictionary<string, string>();
            dict["syskey"] = "YOUR_SYSKEY";
            dict["uuid"] = _Variables.UUID;
            dict["userid"] = _Variables.Userid;
            dict["setting"] = "InspectionStats";
            dict["jobid"] = "0";
            dict["catid"] = "0";

            var result = await _Service.PostWebServiceAsync(_Variables.GetServerDomain() + "/loginserv.asmx/CheckAppModeStats", dict);

            // CRLF pairs are removed so that a reply made only of line breaks counts as empty and
            // hides the banner.
            result = result.Replace("\r\n", "");
            LimitedObservationsMsg = result;
            if (result != "")
            {
                ShowLimitedObservationsMsg = true;
            }
            else
            {
                ShowLimitedObservationsMsg = false;
            }
        }
        catch
        {
            await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle,
                AppResources.AppModeSettingErrorMsg, AppResources.BtnOkay);
        }
    }

    /// <summary>
    /// A null result means the request failed and its alert has already been shown, so nothing else
    /// happens.
    /// </summary>
    async Task CheckAppModeSetting(string setting)
    {
        var result = await TryToCheckAppModeSettings(setting);

        if (result != null)
        {
            //result can be Valid, Limited, or Invalid
            if (result == "Valid")
            {
                await Application.Current.MainPage.Navigation.PushModalAsync(new CreateInspectionPage());
            }
            else if (result == "Limited")
            {
                await _DialogService.DisplayAlert(AppResources.InspectionAlertTitle,
                    AppResources.AppModeSettingLimitedMsg, AppResources.BtnOkay);
            }
            else
            {
                await Application.Current.MainPage.Navigation.PushAsync(new InAppUpgradePage());
            }
        }
    }

    /// <summary>
    /// Fills Jobs from the server when online or from the jobs table when offline, and then
    /// reselects a job created earlier if CurrentJobId carries the "-999~" marker.
    /// </summary>
    async Task LoadJobs()
    {
        try
        {
            if (_Variables.JobStat == "online")
            {
                Jobs.Clear();
                var jobs = await TryToGetJobs();
                if (jobs?.Count > 0)
                {
                    // Outside the EHS app, jobs that have a plan name are dropped, so only jobs
                    // with a null or empty planName remain.
                    if (_Variables.SelectedApp != (int)Apps.EHS) //not site plan
                    { //we do not want site plans in 
                        jobs = jobs.Where(x => string.IsNullOrEmpty(x.planName)).ToList();
                    }
                }

                // An empty or failed fetch returns here, which also skips the usage stats, the
                // offline caching and the reselect step below.
                if (jobs == null || jobs.Count() == 0) return;
                foreach (var job in jobs)
                {
                    // Because | binds tighter than && and ||, a job is added when the filter is
                    // off, or when its StatusImage is "white.png", "yellow.png" or
                    // "yellowgreen.png".
                    if ((OnlyShowIsChecked && job.StatusImage == "white.png" | job.StatusImage == "yellow.png"
                                || job.StatusImage == "yellowgreen.png") || !OnlyShowIsChecked)
                    {
                        // A null planName is not equal to "", so under EHS such a job also gets
                        // the site-plan message.
                        if (job.planName != "" && _Variables.SelectedApp == (int)Apps.EHS) //site plan
                        {
                            job.planNameValMsg = "Site Plan Requirement";
                            IsSitePlan = true;
                        }
                        else
                        {
                            IsSitePlan = false;
                        }
                        Jobs.Add(job);
                    }

                }

                // Runs after the list is filled; a failure here shows its own alert and does not
                // stop the caching step.
                await TryToCheckAppModeStats();

                // Caches server jobs locally so the offline branch can list them later.
                await LoadNewJobsForOffline();
            }
            else
            {
                Jobs.Clear();
                // Empty f and sa columns are added so the rows fit the job model used by the
                // online list.
                var jobs = await App.Database.QueryJobTable(
                    "SELECT *, '' as f, '' as sa FROM jobs ORDER BY j ASC");
                if (jobs == null || jobs.Count() == 0) return;
                (from j in jobs orderby DateTime.Parse(EnsureJobDueDateIsDateTime(j.DueDate)) descending select j)
                    .ToList().ForEach(f => Jobs.Add(f));
            }

            if (_Variables.CurrentJobId.Contains("-999~"))
            {
                // Setting SelectedJob runs OnPropertyChanged again; if the found job's type is not
                // "5", it opens the inspect route for the new job at once.
                SelectedJob = Jobs.FirstOrDefault(x => x.jobid == _Variables.CurrentJobId.Split('~')[1]);
            }
        }
        catch { }
    }

    /// <summary>
    /// Fetches all job-type "1" jobs for the user and, for each with sa "N" that is not stored yet,
    /// builds inserts for its job, comments, category and subcategory rows, then sends them
    /// together.
    /// </summary>
    async Task LoadNewJobsForOffline()
    {
        try
        {
            //get jobs list again but for ALL jobs not just the ones that are "open"
            var queries = new ArrayList();
            var dict = new Dictionary<string, string>();
            dict["uuid"] = _Variables.UUID;
            dict["userid"] = _Variables.Userid;
            dict["jobtype"] = "1";

            var result = await _Service.PostWebServiceAsync(_Variables.GetSyncDomain() + "/loginserv.asmx/getjobs", dict);
            List<wsJobs> wsJobs = null;
            // The reply is passed through RemoveXmlElements before it is read as JSON.
            wsJobs = JsonConvert.DeserializeObject<List<wsJobs>>(result.RemoveXmlElements());
            var counter = 0;
            foreach (var wsJob in wsJobs)
            {
                // Only jobs whose sa is "N" are cached; other values are skipped.
                if (wsJob.sa == "N")
                {
                    var jobsObj = await App.Database.QueryJobsTable("SELECT * FROM jobs WHERE j = ?", new[] { wsJob.j });
                    // Jobs already stored locally are left as they are, so running this again does
                    // not add duplicates.
                    if (jobsObj.Count == 0)
                    {

                        // peViewer holds the job id only for user type "f" when pe is "Y", and 0
                        // otherwise; it fills the oj column.
                        var peViewer = 0;
                        if (_Variables.UserType == "f")
                        {
                            if (wsJob.pe == "Y") { peViewer = int.Parse(wsJob.j); }
                        }

                        var dueDate = wsJob.d.Replace("'", "''");
                        // Turns an MM-dd-yyyy string into yyyy-MM-dd by position; a shorter string
                        // throws, and the outer catch then drops the whole batch without writing
                        // anything.
                        dueDate = dueDate.Substring(6, 4) + "-" + dueDate.Substring(0, 2) + "-" + dueDate.Substring(3, 2);

                        // The o column gets counter, which counts the new jobs in this run from 0;
                        // SqlNumber throws on a non-numeric id, which also aborts the batch.
                        queries.Add(("INSERT INTO jobs(j, n, cn, ci, d, dv, l, t, c, s, p, g, m, r, i, u, o, pe, oj, dd, scl, sinp, siURL, sid, dueDate, sinpt, siURLt, sidt, jbjid, pgp) VALUES(" +
                            SqlNumber(wsJob.j) + ",'" + wsJob.n.Replace("'", "''") + "', '" + wsJob.c.Replace("'", "''") + "', " + SqlNumber(wsJob.cu) + ",'" +
                            wsJob.desc.Replace("'", "''") + "', '" + wsJob.dv.Replace("'", "''") + "', '" + wsJob.l.Replace("'", "''") + "', '" +
                            wsJob.t.Replace("'", "''") + "', '" + wsJob.jc.Replace("'", "''") + "', '" + wsJob.s.Replace("'", "''") + "', '" +
                            wsJob.p.Replace("'", "''") + "', '" + wsJob.g.Replace("'", "''") + "', " + SqlNumber(wsJob.mj) + ",'" + wsJob.rt.Replace("'", "''") +
                            "', " + SqlNumber(wsJob.m) + ",'N'," + counter + ",'" + wsJob.pe.Replace("'", "''") + "', " + peViewer + ",'" + wsJob.d.Replace("'", "''") + "', '" + wsJob.scl.Replace("'", "''") +
                            "', '" + wsJob.sinp.Replace("'", "''") + "', '" + wsJob.siURL.Replace("'", "''") + "', '" + wsJob.sid.Replace("'", "''") + "', '" +
                            dueDate + "', '','', '', 0,'" + wsJob.pgp.Replace("'", "''") + "')"));

                        counter += 1;
                        // Empty ne or nc values are written as SQL null instead of a number.
                        var ne = wsJob.ne != "" ? SqlNumber(wsJob.ne) : "null";
                        ne = ne == "" ? "null" : ne;
                        var nc = wsJob.nc != "" ? SqlNumber(wsJob.nc) : "null";
                        nc = nc == "" ? "null" : nc;

                        queries.Add(("INSERT INTO jobcomments(j, cc, dm, pm, cm, ne, nc, mo, mt) VALUES(" +
                            SqlNumber(wsJob.j) + ",'" + wsJob.cc.Replace("'", "''") + "', '" + wsJob.dm.Replace("'", "''") + "', '" + wsJob.pm.Replace("'", "''") + "', '" + wsJob.cm.Replace("'", "''") +
                            "', " + ne + "," + nc + ",'" + wsJob.m1.Replace("'", "''") + "', '" + wsJob.m2.Replace("'", "''") + "')"));

                        // Categories come from the template cat table for the job's rt value,
                        // ordered by r and then s, and sortcnt1 numbers them from 1.
                        var cats = await App.Database.QueryCatTable(
                            "SELECT c, n, r, i, s FROM cat WHERE r = ? ORDER BY r,s", new[] { wsJob.rt });

                        var sortcnt1 = 1;
                        foreach (var cat in cats)
                        {
                            queries.Add(("INSERT INTO jobcat(mj, c, n, r, j, jc, m, i, t) VALUES (" + SqlNumber(wsJob.j) + ",'" + cat.c +
                                "', '" + cat.n.Replace("'", "''") + "', '" + cat.r + "', " + (-1).ToString() + "," + (-1).ToString() +
                                ",'','" + cat.i + "'," + sortcnt1.ToString() + ")"));

                            var subcats = await App.Database.QuerySubCatTable(
                                "SELECT s, c, n, i, i, j, jc, yb, nb, p, f, p, f FROM subcat WHERE c = ? ORDER BY c,st", new[] { cat.c.ToString() });
                            var cnt1 = 1;
                            foreach (var subcat in subcats)
                            {
                                // Subcategory rows start blank: flags 'N' or 'off', zero counts, j
                                // and jc set to -1, and t numbered from 1 within each category.
                                queries.Add(("INSERT INTO jobsubcat(mj, s, c, n, i, pi, j, jc, yb, nb, p, f, op, of, m, t, u, ic, iv, ip, scl, udfOne, udfTwo, ii, im) VALUES (" +
                                    SqlNumber(wsJob.j) + "," + subcat.s + "," + cat.c + ", '" + subcat.n.Replace("'", "''") +
                                    "', 'N', '', -1, -1, 'off', 'off', 0, 0, 0, 0, " + SqlNumber(wsJob.m) + ", " + cnt1.ToString() + ", 'N', '', '', 0, '', '', '', 0, 0)"));
                                cnt1++;
                            }
                            sortcnt1 += 1;
                        }
                    }
                }
            }
            // Nothing is sent when no new jobs were found.
            if (queries.Count > 0)
            {
                await App.Database.ExecuteTrans(queries);
                queries = new ArrayList();
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Converts a value to an invariant-culture number string for SQL text; for example "1,000"
    /// becomes "1000" and " 7 " becomes "7".
    /// </summary>
    private static string SqlNumber(object value)
    {
        var text = Convert.ToString(value, CultureInfo.InvariantCulture);
        // NumberStyles.Number accepts surrounding spaces, a leading or trailing sign, thousands
        // separators and a decimal point; null turns into an empty string, which fails here.
        if (decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out var number))
        {
            return number.ToString(CultureInfo.InvariantCulture);
        }
        // Callers depend on this throw to stop a non-numeric value from reaching the SQL text.
        throw new FormatException("Expected a numeric value.");
    }

    /// <summary>
    /// Parsing uses the current culture; any value that does not parse, including null or empty, is
    /// replaced with a far-future date so the offline sort still works.
    /// </summary>
    string EnsureJobDueDateIsDateTime(string value)
    {
        if (DateTime.TryParse(value, out _)) { return value; }
        else
        {
            return "01-01-3000";
        }
    }

    /// <summary>
    /// Asks the server to create a job from the selected job-bank job and returns the reply text,
    /// used as the new job id, or null after an error alert.
    /// </summary>
    async Task<string> TryToCreateJobFromJobBankJob()
    {
        try
        {
            var pr = new Dictionary<string, string>();
            pr["userid"] = _Variables.Userid;
            pr["jobbankjobid"] = SelectedJob.jobid;
            pr["syskey"] = "YOUR_SYSKEY";
            pr["uuid"] = _Variables.UUID;

            var result = await _Service.PostWebServiceAsync(_Variables.GetServerDomain() + "/loginserv.asmx/CreateJobFromJobBankJob", pr);

            // CRLF pairs, double quotes and the text "/g" are removed so that only the id is left
            // for the "-999~" marker.
            result = result.Replace("\r\n", "").Replace("\"", "").Replace("/g", "");
            return result;
        }
        catch
        {
            await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle,
                AppResources.CreateJobErrorMsg, AppResources.BtnOkay);
        }
        return null;
    }

    /// <summary>
    /// Returns null after showing an alert when the service call throws; LoadJobs treats null like
    /// an empty list.
    /// </summary>
    async Task<List<SafetyInspection.Models.job>> TryToGetJobs()
    {
        try
        {
            return await _Service.GetJobsAsync();
        }
        catch
        {
            await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle,
                AppResources.JobsErrorMsg, AppResources.BtnOkay);
        }
        return null;
    }

    /// <summary>
    /// Returns the server's reply with CRLF pairs removed, or null after an alert;
    /// CheckAppModeSetting expects "Valid" or "Limited", and anything else opens the upgrade page.
    /// </summary>
    async Task<string> TryToCheckAppModeSettings(string setting)
    {
        try
        {
            var pr = new Dictionary<string, string>();
            pr["uuid"] = _Variables.UUID;
            pr["userid"] = _Variables.Userid;
            pr["syskey"] = "YOUR_SYSKEY";
            pr["setting"] = setting;

            var result = await _Service.PostWebServiceAsync(_Variables.GetServerDomain() + "/loginserv.asmx/CheckAppModeSetting", pr);

            result = result.Replace("\r\n", "");
            return result;
        }
        catch
        {
            await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle,
                AppResources.AppModeSettingErrorMsg, AppResources.BtnOkay);
        }
        return null;
    }

    /// <summary>
    /// Reloads PopupItem from the database for the current account, replacing its contents.
    /// </summary>
    private async Task LoadPopupItem()
    {
        var popUpList = await App.Database.GetPopupItemAsync(_Variables.AccountID);

        PopupItem.Clear();

        foreach (var _popup in popUpList)
        {
            PopupItem.Add(_popup);
        }
    }

    /// <summary>
    /// Creates a popup record the first time for an account and resets it when the stored date is
    /// at least 7 days old, then shows the popup if the record is not acknowledged.
    /// </summary>
    private async Task OpenContentPopup()
    {
        await LoadPopupItem();

        string notificationUrl = _Variables.GetServerDomain() + $"/admin/AdminPopUpView.aspx";

        if (PopupItem == null || PopupItem.Count == 0)
        {
            await App.Database.SavePopupItemAsync(new PopupItem()
            {
                Id = _Variables.AccountID,
                PopupDate = DateTime.Now,
                isAcknowledged = false
            });

            await LoadPopupItem();
        }
        else
        {
            var dateTimeNow = DateTime.Now;
            // Only calendar days count, so a record stored late on day 1 is reset early on day 8,
            // because 7 whole dates have passed.
            dateTimeNow = dateTimeNow.Date;
            
            // First throws if no record matches the account; OnPageAppearing's catch then clears
            // the busy flag and the popup is not shown.
            var myPopupItemDate = PopupItem.First(x => x.Id == _Variables.AccountID).PopupDate.Date;

            var howLongSinceLastShown = dateTimeNow.Subtract(myPopupItemDate).Days;

            if (howLongSinceLastShown >= 7)
            {
                await App.Database.UpdatePopupItemAsync(new PopupItem()
                {
                    Id = _Variables.AccountID,
                    PopupDate = DateTime.Now,
                    isAcknowledged = false
                });

                await LoadPopupItem();
            }
        }

        if (PopupItem.First(x => x.Id == _Variables.AccountID).isAcknowledged == false)
        {
            var contentPopup = new Quararel.Maui.Controls.ContentPopup(AppResources.lblNotification, 200, notificationUrl, "", "", true, true, true);

            // Pressing okay stores an acknowledged record dated now, so the popup stays hidden
            // until 7 days later.
            contentPopup.CallbackOkayEvent += (sender, e) => CallbackOkayMethod(sender, e);

            await PopupNavigation.Instance.PushAsync(contentPopup, true);
        }

    }

    /// <summary>
    /// Marks the account's popup as acknowledged with the current date and refreshes PopupItem; it
    /// is async void, so the popup's okay handler does not wait for the save.
    /// </summary>
    private async void CallbackOkayMethod(object sender, object e)
    {
        await App.Database.UpdatePopupItemAsync(new PopupItem()
        {
            Id = _Variables.AccountID,
            PopupDate = DateTime.Now,
            isAcknowledged = true
        });

        await LoadPopupItem();
    }
}
