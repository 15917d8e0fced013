/*
 * Signs a user in and then fills the local database with the reference data the inspection screens
 * use. Sign-in takes one of two routes: a username and password posted to the login web service
 * (SendLoginStepOne), or a browser sign-in whose authorization code is exchanged for tokens
 * (SSOLoginCommand, ProcessSSOCode, ProcessUserAfterLogin). Either route records the session in
 * the shared IVariables state and then offers a download. The download is a chain of awaited
 * loaders: each fetches one list, saves it through App.Database, updates the two
 * DefaultDownloadStatus labels and then calls the next loader. The chain runs a full reload or,
 * when the selected download type has Value "2", an incremental pass driven by comparing the
 * server's sync table with the local one.
 */
using Microsoft.Maui.Authentication;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Newtonsoft.Json;
using SafetyInspection.Models;
using Sentry;
using Quararel.Maui.Extensions;
using Quararel.Maui.Logging;
using Quararel.Maui.Models;
using Quararel.Maui.Models.Enums;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace SafetyInspection.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class NewLoginPage : ContentPage
{
    /// <summary>
    /// One-shot flag read by OnAppearing after the job list loads. When it is true, both the login
    /// and download layouts are hidden, and it is reset to false so later appearances show the
    /// normal layout again.
    /// </summary>
    public static bool ShowSync { get; set; }

    /// <summary>
    /// Change-notifying setter used by every bindable backing field below. If the default equality
    /// comparer finds the old and new values equal, it returns false and raises nothing. For
    /// example, setting IsErrorVisible to false while it is already false raises no
    /// PropertyChanged. Otherwise it stores the value, runs onChanged, and then raises
    /// PropertyChanged with the caller's property name, which the CallerMemberName attribute
    /// supplies.
    /// </summary>
    protected bool SetProperty<T>(
        ref T backingStore, T value,
        Action onChanged = null,
        [CallerMemberName] string propertyName = "")
    {
        if (EqualityComparer<T>.Default.Equals(backingStore, value))
            return false;

        backingStore = value;
        onChanged?.Invoke();
        OnPropertyChanged(propertyName);
        return true;
    }

    /// <summary>
    /// Bindable, two-way checkbox color. The constructor assigns it from _Variables.IsValvoToEHS
    /// (blue when true, green otherwise), so it is set only after the services are resolved.
    /// </summary>
    public static readonly BindableProperty  CheckboxColorProperty = BindableProperty.Create("CheckboxColor", typeof(CheckboxColor), typeof(NewLoginPage), null, BindingMode.TwoWay);
    public CheckboxColor CheckboxColor
    {
        get => (CheckboxColor)GetValue(CheckboxColorProperty);
        set => SetValue(CheckboxColorProperty, value);
    }

    private string _MasterAccountsTitle;
    public string MasterAccountsTitle
    {
        get
        {
            return _MasterAccountsTitle;
        }
        set
        {
            SetProperty(ref _MasterAccountsTitle, value);
        }
    }

    private DropDownListItem _SelectedMasterAccount;
    public DropDownListItem SelectedMasterAccount
    {
        get
        {
            return _SelectedMasterAccount;
        }
        set
        {
            SetProperty(ref _SelectedMasterAccount, value);
        }
    }

    /// <summary>
    /// Account choices, filled once by LoadMasterAccounts. The Count guard there keeps later
    /// appearances of the page from fetching or adding duplicates.
    /// </summary>
    public ObservableCollection<DropDownListItem> MasterAccounts { get; }

    private RadioButtonListItem _SelectedDownloadType;
    public RadioButtonListItem SelectedDownloadType
    {
        get
        {
            return _SelectedDownloadType;
        }
        set
        {
            SetProperty(ref _SelectedDownloadType, value);
        }
    }

    /// <summary>
    /// Holds exactly two items once LoadDownloadTypes has run: Value "1" (Full) and Value "2"
    /// (Incremental). DownloadDefaultDatabases and LoadChecklists branch on the selected item's
    /// Value, not on its label.
    /// </summary>
    public ObservableCollection<RadioButtonListItem> DownloadType { get; }

    /// <summary>
    /// First progress line during a default download. Each loader rewrites it as "Progress (step n
    /// of 10): p%". OnAppearing sets it to the last download date, or blank when none is stored.
    /// </summary>
    private string _DefaultDownloadStatusOneLbl = "";
    public string DefaultDownloadStatusOneLbl
    {
        get
        {
            return _DefaultDownloadStatusOneLbl;
        }
        set
        {
            SetProperty(ref _DefaultDownloadStatusOneLbl, value);
        }
    }

    /// <summary>
    /// Second progress line, naming the table being loaded and its own percentage, or "Download
    /// Complete" at the end.
    /// </summary>
    private string _DefaultDownloadStatusTwoLbl = "";
    public string DefaultDownloadStatusTwoLbl
    {
        get
        {
            return _DefaultDownloadStatusTwoLbl;
        }
        set
        {
            SetProperty(ref _DefaultDownloadStatusTwoLbl, value);
        }
    }

    /// <summary>
    /// The three "existing inspections" labels are assigned only in OnAppearing, from
    /// _Variables.DBSyncDate. The first shows "Downloaded: " plus that value when it is non-empty;
    /// the other two are always blanked.
    /// </summary>
    private string _ExistingInspectionsDownloadStatusOneLbl = "";
    public string ExistingInspectionsDownloadStatusOneLbl
    {
        get
        {
            return _ExistingInspectionsDownloadStatusOneLbl;
        }
        set
        {
            SetProperty(ref _ExistingInspectionsDownloadStatusOneLbl, value);
        }
    }

    private string _ExistingInspectionsDownloadStatusTwoLbl = "";
    public string ExistingInspectionsDownloadStatusTwoLbl
    {
        get
        {
            return _ExistingInspectionsDownloadStatusTwoLbl;
        }
        set
        {
            SetProperty(ref _ExistingInspectionsDownloadStatusTwoLbl, value);
        }
    }

    private string _ExistingInspectionsDownloadStatusThreeLbl = "";
    public string ExistingInspectionsDownloadStatusThreeLbl
    {
        get
        {
            return _ExistingInspectionsDownloadStatusThreeLbl;
        }
        set
        {
            SetProperty(ref _ExistingInspectionsDownloadStatusThreeLbl, value);
        }
    }

    /// <summary>
    /// Shows the inline credential error. SendLoginStepOne sets it to true for an "Invalid UUID"
    /// reply; it is cleared on a successful login and when LoginCommand's input check fails.
    /// </summary>
    private bool _IsErrorVisible;
    public bool IsErrorVisible
    {
        get
        {
            return _IsErrorVisible;
        }
        set
        {
            SetProperty(ref _IsErrorVisible, value);
        }
    }

    private string _CredentialError;
    public string CredentialError
    {
        get
        {
            return _CredentialError;
        }
        set
        {
            SetProperty(ref _CredentialError, value);
        }
    }

    /// <summary>
    /// Mirrors _Variables.AutoCropPhotos. OnAppearing sets it to true only when that value is
    /// exactly "Y"; any other value, including empty, gives false.
    /// </summary>
    private bool _AutoCropIsChecked;
    public bool AutoCropIsChecked
    {
        get
        {
            return _AutoCropIsChecked;
        }
        set
        {
            SetProperty(ref _AutoCropIsChecked, value);
        }
    }

    /// <summary>
    /// 1 while a default download chain is running, 0 otherwise. It is copied into
    /// _Variables.Downloading, so OnAppearing reopens the download layout if the page appears
    /// mid-download. It is set back to 0 only where a chain reaches "Download Complete".
    /// </summary>
    private int _DownloadDefaultStarted = 0;

    private readonly IVariables _Variables;
    private readonly Services.IRestService _RestService;
    private readonly Services.Dialogs.IDialogService _DialogService;
    private readonly Services.Routing.IRoutingService _Routing;
    private readonly ISentryLogger _CrashReporting;

    /// <summary>
    /// Category types saved by the latest LoadChecklists run. LoadCustomers iterates it to fetch
    /// categories and subcategories for each type, so LoadChecklists must run first in a full
    /// download.
    /// </summary>
    ArrayList checklistArrayList = new ArrayList();
    /// <summary>
    /// Categories returned by the incremental request with category id 0. getInspectionSubCatsInc
    /// walks them by index across several awaited calls, so this list must stay unchanged until
    /// that walk ends.
    /// </summary>
    List<wsCat> catsObj;

    /// <summary>
    /// syncTable entries built by LoadSyncTable(true) that still need fetching.
    /// LoadIncrementalDBDownload walks it by index.
    /// </summary>
    ArrayList incrementalDBDownload = new ArrayList();
    ArrayList jobsArrayList = new ArrayList();

    private DropDownListItem _SelectedJobToSync;
    public DropDownListItem SelectedJobToSync
    {
        get
        {
            return _SelectedJobToSync;
        }
        set
        {
            SetProperty(ref _SelectedJobToSync, value);
        }
    }

    /// <summary>
    /// Local jobs whose u column is 'Y'. LoadJobsToSync rebuilds the list on every appearance.
    /// </summary>
    public ObservableCollection<DropDownListItem> JobsToSync { get; }

    private string _SyncInspectionStatusOneLbl = "";
    public string SyncInspectionStatusOneLbl
    {
        get
        {
            return _SyncInspectionStatusOneLbl;
        }
        set
        {
            SetProperty(ref _SyncInspectionStatusOneLbl, value);
        }
    }

    string _SyncLog = "";
    string JobToSync = "";
    int _Syncing = 0;



    /// <summary>
    /// Builds the page. The collections are created before InitializeComponent so that the XAML
    /// bindings find non-null collections when they are applied. The services are resolved from the
    /// Splat locator, and CheckboxColor reads _Variables, so that assignment has to follow the
    /// service lookups.
    /// </summary>
    public NewLoginPage()
    {
        Shell.SetNavBarIsVisible(this, true);
        Shell.SetBackgroundColor(this, Colors.White);
        Shell.SetForegroundColor(this, Colors.Gray);
        Shell.SetTabBarIsVisible(this, false);

        MasterAccounts = new ObservableCollection<DropDownListItem>();
        DownloadType = new ObservableCollection<RadioButtonListItem>();

        JobsToSync = new ObservableCollection<DropDownListItem>();

        InitializeComponent();

        EmailFrame.BackgroundColor = Colors.Black;
        PasswordFrame.BackgroundColor = Colors.Black;

        // On iOS the two input frames get a 6-unit corner radius; other platforms keep the XAML
        // value.
        if (DeviceInfo.Platform == DevicePlatform.iOS)
        {
            EmailFrame.CornerRadius = 6;
            PasswordFrame.CornerRadius = 6; 
        }
        _Variables = Splat.Locator.Current.GetService<IVariables>();
        _RestService = Splat.Locator.Current.GetService<Services.IRestService>();
        _DialogService = Splat.Locator.Current.GetService<Services.Dialogs.IDialogService>();
        _Routing = Splat.Locator.Current.GetService<Services.Routing.IRoutingService>();
        _CrashReporting = (ISentryLogger)Splat.Locator.Current.GetService<ISentryLogger>();

        CheckboxColor = _Variables.IsValvoToEHS ? CheckboxColor.mBlueCheckbox : CheckboxColor.mGreenCheckbox;

        // Taps are wired in code: the eye image toggles password masking, the SSO button starts
        // the browser sign-in, and the assistance label pushes a LoginAssistance page onto the
        // main page's navigation stack.
        RevealPasswordImg.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => RevealPassword()) });

        SsoLoginButton.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => SSOLoginCommand()) });

        LoginAssistanceLabel.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(async () => await (App.Current.MainPage).Navigation.PushAsync(new LoginAssistance(true))) });
    }

    /// <summary>
    /// Runs each time the page shows. With no network it does nothing at all. A download in
    /// progress (_Variables.Downloading == 1) shows only the download layout. Otherwise it sets up
    /// the login form: when _Variables.Auth is 1, the stored login and pass code fill the fields
    /// and the download status labels are restored; when it is not, the fields are blanked and
    /// login assistance is offered.
    /// </summary>
    protected override async void OnAppearing()
    {
        if (await _Variables.HasNetwork(true))
        {
            if (_Variables.Downloading == 1)
            {
                LoginStackLayout.IsVisible = false;
                DownloadLayout.IsVisible = true;
            }
            else
            {
                // An empty job status defaults to "online". Master accounts are loaded below only
                // when the app mode is "F" and the status is "online".
                if (_Variables.JobStat == "")
                {
                    _Variables.JobStat = "online";
                }

                // Must run before the DownloadType[0] lookups below, which would throw on an empty
                // collection.
                LoadDownloadTypes();

                if (_Variables.Auth == 1)
                {
                    LoginStackLayout.IsVisible = true;
                    DownloadLayout.IsVisible = false;
                    
                    if (_Variables.AppMode == "F" && _Variables.JobStat == "online")
                    {
                        await LoadMasterAccounts();
                    }

                    EmailEntry.Text = _Variables.UsersLogin;
                    PasswordEntry.Text = _Variables.PassCode;
                    LoginAssistanceLabel.IsVisible = false;
                    SsoLoginButton.IsVisible = !AppShell.CurrentInstance.IsCombinedApp;

                    if (_Variables.AutoCropPhotos == "Y")
                    {
                        AutoCropIsChecked = true;
                    }
                    else
                    {
                        AutoCropIsChecked = false;
                    }

                    // Both branches select Full (DownloadType[0]); they differ only in whether the
                    // last download date is shown.
                    if (_Variables.DBDownload == "")
                    {
                        DefaultDownloadStatusOneLbl = "";
                        DefaultDownloadStatusTwoLbl = "";
                        SelectedDownloadType = DownloadType[0];
                    }
                    else
                    {
                        DefaultDownloadStatusOneLbl = "Downloaded: " + _Variables.DBDownload;
                        DefaultDownloadStatusTwoLbl = "";
                        SelectedDownloadType = DownloadType[0];
                    }

                    if (_Variables.DBSyncDate == "")
                    {
                        ExistingInspectionsDownloadStatusOneLbl = "";
                        ExistingInspectionsDownloadStatusTwoLbl = "";
                        ExistingInspectionsDownloadStatusThreeLbl = "";
                    }
                    else
                    {
                        ExistingInspectionsDownloadStatusOneLbl = "Downloaded: " + _Variables.DBSyncDate;
                        ExistingInspectionsDownloadStatusTwoLbl = "";
                        ExistingInspectionsDownloadStatusThreeLbl = "";
                    }

                    // Runs on every authenticated appearance, so the job list reflects the
                    // database even if nothing else changed.
                    await LoadJobsToSync();
                    if (ShowSync)
                    {
                        LoginStackLayout.IsVisible = false;
                        DownloadLayout.IsVisible = false;
                        ShowSync = false;
                    }
                }
                else
                {
                    LoginStackLayout.IsVisible = true;
                    DownloadLayout.IsVisible = false;
                    EmailEntry.Text = "";
                    PasswordEntry.Text = "";
                    LoginAssistanceLabel.IsVisible = true;
                }

                this.IsBusy = false;
            }

            this.IsBusy = false;
        }
    }
    /// <summary>
    /// Adds the Full and Incremental options once, in blue when IsValvoToEHS is set and in green
    /// otherwise, with Full pre-checked. The Count guard keeps repeated OnAppearing calls from
    /// adding duplicates. A selection made earlier is kept; otherwise Full is selected.
    /// </summary>
    private void LoadDownloadTypes()
    {
        if(DownloadType.Count > 0)
        {
            return;
        }
        if (_Variables.IsValvoToEHS)
        {
            DownloadType.Add(new RadioButtonListItem()
            {
                Value = "1",
                Color = RadioButtonColor.Blue,
                Label = "Full",
                IsChecked = true
            });

            DownloadType.Add(new RadioButtonListItem()
            {
                Value = "2",
                Color = RadioButtonColor.Blue,
                Label = "Incremental"
            });
        }
        else
        {
            DownloadType.Add(new RadioButtonListItem()
            {
                Value = "1",
                Color = RadioButtonColor.Green,
                Label = "Full",
                IsChecked = true
            });

            DownloadType.Add(new RadioButtonListItem()
            {
                Value = "2",
                Color = RadioButtonColor.Green,
                Label = "Incremental"
            });
        }

        if (SelectedDownloadType == null)
        {
            SelectedDownloadType = DownloadType[0];
        }
    }
    /// <summary>
    /// Toggles masking on the password entry. The icon is swapped to match: unmasking shows
    /// conceal.png, masking again shows reveal.png. The tap command ignores the returned string.
    /// </summary>
    private string RevealPassword()
    {
        if (PasswordEntry.IsPassword)
        {
            RevealPasswordImg.Source = "conceal.png";
            PasswordEntry.IsPassword = false;
        }
        else
        {
            RevealPasswordImg.Source = "reveal.png";
            PasswordEntry.IsPassword = true;
        }
        return "";
    }

    /// <summary>
    /// Login button handler. Validation marks the frames first. On failure it hides the credential
    /// error and stops; on success it runs the password login. Any exception from SendLoginStepOne,
    /// including a network failure or a reply that parses as neither expected shape, is caught
    /// here: the busy state is cleared and a generic network alert is shown.
    /// </summary>
    async void LoginCommand(System.Object sender, System.EventArgs e)
    {
        if (IsValidLoginInput() == false)
        {
            IsErrorVisible = false;
            return;
        }

        if (EmailEntry.IsVisible)
        {
            if (string.IsNullOrWhiteSpace(EmailEntry.Text) || string.IsNullOrWhiteSpace(PasswordEntry.Text))
            {
                await _DialogService.DisplayAlert("Notification", "Please enter a username and password.", "OK");
            }
            else
            {
                try
                {
                    await SendLoginStepOne();
                }
                catch
                {
                    IsBusy = false;
                    await _DialogService.DisplayAlert("Error", "There was a problem logging in. Please ensure you have a network connection.", "OK");
                }
            }
        }
    }

    /// <summary>
    /// Check InputView For Validity
    /// </summary>
    /// <returns>true if valid, false if not valid</returns>
    private bool IsValidLoginInput()
    {
        // Checks both fields without short-circuiting, so a single tap can mark both frames. For
        // example, an email of "a@b" with a password of "  " colours the email frame black and the
        // password frame red, shows only the password error, and returns false.
        bool retVal = true;
        if (String.IsNullOrWhiteSpace(EmailEntry.Text))
        {
            EmailFrame.BackgroundColor = Colors.Red;
            EmailRequiredError.IsVisible = true;
            retVal = false;
        }
        else
        {
            EmailFrame.BackgroundColor = Colors.Black;
            EmailRequiredError.IsVisible = false;
        }

        if (String.IsNullOrWhiteSpace(PasswordEntry.Text))
        {
            PasswordFrame.BackgroundColor = Colors.Red;
            PasswordRequiredError.IsVisible = true;
            retVal = false;
        }
        else
        {
            PasswordFrame.BackgroundColor = Colors.Black;
            PasswordRequiredError.IsVisible = false;
        }

        return retVal;
    }

    /// <summary>
    /// Handles initiation and orchestration of a SSO
    /// </summary>
    /// <returns></returns>
    private async Task SSOLoginCommand()
    {
        try
        {
            // 16 random bytes become a 32-character hex string. The same value must come back in
            // the callback's "state" property, which ties the reply to this request.
            var state = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
            var authUri = new Uri("https://login.microsoftonline.com/common/oauth2/authorize?client_id=YOUR_CLIENT_ID&response_type=code&redirect_uri=obdarix://auth&scope=openid&state=" + state + "&response_mode=query");
            // The callback URI has to match the redirect_uri in authUri, because WebAuthenticator
            // completes only when the browser lands on that scheme.
            var callbackUri = new Uri("obdarix://auth");
            var webAuthResult = await WebAuthenticator.AuthenticateAsync(authUri, callbackUri);

            // The reply is rejected unless it exists, carries the same state and includes a
            // "code". Any of these failures shows "Invalid Login", and no token request is made.
            if (webAuthResult == null || !webAuthResult.Properties.TryGetValue("state", out var returnedState) || returnedState != state
                || !webAuthResult.Properties.TryGetValue("code", out var code))
            {
                await _DialogService.DisplayAlert("Alert", "Invalid Login", "Ok");
                return;
            }

            // If the user closes the browser, WebAuthenticator throws TaskCanceledException, and
            // the catch below ends sign-in silently.
            await ProcessSSOCode(code);
        }
        catch (TaskCanceledException e)
        {
            // User stopped auth.
        }
    }

    /// <summary>
    /// An SSO code has been retrived so we need to get the access token from Microsoft to follow up with the SI Services.
    /// </summary>
    /// <param name="code">Code retreived from Microsoft SSO</param>
    /// <returns></returns>
    private async Task ProcessSSOCode(string code)
    {
        // Authorization-code exchange. The form fields go to Constants.OAuthTokenURL, and
        // redirect_uri must equal the one used to obtain the code.
        Dictionary<string, string> queryDict = new()
        {
            ["grant_type"] = "authorization_code",
            ["client_id"] = "YOUR_CLIENT_ID",
            ["code"] = code,
            ["redirect_uri"] = "obdarix://auth"
        };

        var microsoftResponse = await _RestService.PostWebServiceAsync(Constants.OAuthTokenURL, queryDict);

        // An empty or whitespace reply stops here with "Invalid Login", before any tokens are
        // stored.
        if (string.IsNullOrWhiteSpace(microsoftResponse))
        {
            await _DialogService.DisplayAlert("Alert", "Invalid Login", "Ok");
            return;
        }

        var microsoftToken = JsonConvert.DeserializeObject<Models.MicrosoftAuthResponse>(microsoftResponse);

        // An ID token is three dot-separated segments. subs[1] is the payload segment, which is
        // passed on to ProcessLoginTokenAsync. A token with no dot would make subs[1] throw.
        string[] subs = microsoftToken.IdToken.Split('.');

        // The tokens are stored before the login-token call, so they are already in _Variables
        // whatever that call returns.
        _Variables.AccessToken = microsoftToken.AccessToken;
        _Variables.RefreshToken = microsoftToken.RefreshToken;

        var user = await _RestService.ProcessLoginTokenAsync(subs[1]);

        await ProcessUserAfterLogin(user);
    }

    /// <summary>
    /// Logic for returned user objects.
    /// </summary>
    /// <param name="user"></param>
    /// <returns></returns>
    private async Task ProcessUserAfterLogin(Models.InspUser user)
    {
        // Applies the user returned by the SSO route. A null user and the sentinel UUID strings
        // ("Invalid UUID", "Account On Hold", "Expired") each show an alert and reset session
        // fields; on-hold clears the stored account data and job context. Any other user is
        // treated as a successful login. The menu is refreshed on every path at the end.
        IsBusy = true;

        if (user == null)
        {
            await _DialogService.DisplayAlert("Invalid Account", "The username and password combination entered is invalid.", "Ok");
        }

        else if (user?.UUID == "Invalid UUID")
        {
            await _DialogService.DisplayAlert("Login Failed", "Your login information is not valid or not currently active. Please verify your username and password.", "Ok");
            _Variables.UUID = "xxxxxx";
            _Variables.Userid = "0";
            _Variables.UserType = "f";
            _Variables.Auth = 0;
        }
        else if (user?.UUID == "Account On Hold")
        {
            await _DialogService.DisplayAlert("Account On Hold", "Your account is on hold.", "Ok");
            _Variables.UUID = "";
            _Variables.Userid = "0";
            _Variables.UserType = "";
            _Variables.UsersEmail = "";
            _Variables.UsersLogin = "";
            _Variables.PassCode = "";

            _Variables.AccountID = 0;
            _Variables.IsFree = true;
            _Variables.CurrentJobId = "0";
            _Variables.CurrentJobName = "";
            _Variables.CurrentCompany = "";
            _Variables.CurrentLocation = "";
            _Variables.CurrentJobMode = "";
            _Variables.CurrentJobType = 1;
            _Variables.PerpetualJob = "";
            _Variables.DueDate = "";
            _Variables.AppMode = "F";
            _Variables.PhotoGalleryEnabled = false;
        }
        else if (user?.UUID == "Expired")
        {
            await _DialogService.DisplayAlert("Expired Account", "Your account has expired. Please contact the vendor to subscribe: (555) 010-0100 ext. 1 sales@vendor.example.", "Ok");
            _Variables.UUID = "xxxxxx";
            _Variables.Userid = "0";
            _Variables.UserType = "f";
            _Variables.Auth = 0;
        }
        else
        {
            // The email and password passed here are whatever the entry fields hold at that
            // moment, which may be empty on the SSO route.
            _Variables.LoadVariablesAfterSuccessfulLogin(user, EmailEntry.Text, PasswordEntry.Text, false, user?.SessionToken);
            // The flag is asked for the account just logged in, once its id is stored.
            _Variables.PhotoGalleryEnabled = await TryGetPhotoControlFlagAsync();

            // Resets the choice to Full, so the download offered below is a full reload.
            SelectedDownloadType = DownloadType.FirstOrDefault(x => x.Value == "1");
            LoginAssistanceLabel.IsVisible = false;

            _CrashReporting.AddUserInfo(_Variables.Userid, _Variables.UsersEmail, _Variables.UsersName);
            await _DialogService.DisplayAlert("Login Success", "Your account has been authenticated.", "OK");

            // Job tables are dropped and the download flag cleared before the prompt, so a
            // cancelled prompt still leaves no jobs from a previous user.
            await App.Database.DropJobsTablesAsync();
            _Variables.Downloading = 0;

            bool answerDefaultDownload = await DisplayAlert("Download Default Databases", "Click download to install the default databases.", "Download", "Cancel");
            if (answerDefaultDownload)
            {
                LoginStackLayout.IsVisible = false;
                DownloadLayout.IsVisible = true;
                await DownloadDefaultDatabases();
            }

            // Display Menu
            AppShell appShell = Shell.Current as AppShell;
            await appShell.GetMenuHttp();
        }

        IsBusy = false;

        // Set Menu
        AppShell appShell1 = Shell.Current as AppShell;
        await appShell1.GetMenuHttp();
    }

    /// <summary>
    /// Returns true when the text deserializes as a single WebServiceResponse object and false on
    /// any exception. A JSON array, which is the shape of a user list, fails object
    /// deserialization, so SendLoginStepOne uses this check to tell a status object from a list of
    /// users.
    /// </summary>
    private bool TryParseJSON(string json)
    {
        try
        {
            var resUser = JsonConvert.DeserializeObject<ObdaRix.Models.WebServiceResponse>(json);
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Sends Username and Password to loginserv.asmx/LoginInspectionUser. If UUID is invalid, displays an error message.
    /// </summary>
    /// <returns></returns>
    private async Task<string> SendLoginStepOne()
    {
        // Password login. Posts the entry texts plus a "~"-separated syskey that carries platform,
        // app version and device model. A reply that parses as a status object returns "" straight
        // away, after opening the profile page only for a BadRequest whose header contains
        // "Incomplete Registration". Otherwise the reply is read as a user list and its first
        // element decides the outcome. The method returns "0" on every path that reaches the end.
        IsBusy = true;
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters["username"] = EmailEntry.Text;
        parameters["password"] = PasswordEntry.Text;
        parameters["syskey"] = "YOUR_SYSKEY~" + DeviceInfo.Platform.ToString() + "~" + Variables.AppVer + "~" + DeviceInfo.Model;
        
        string jsonString = await _RestService.PostWebServiceAsync(_Variables.GetServerDomain() + "/loginserv.asmx/LoginInspectionUser", parameters); 
        if (TryParseJSON(jsonString))
        {
            var resUser = JsonConvert.DeserializeObject<ObdaRix.Models.WebServiceResponse>(jsonString);
            if (resUser != null && resUser.ResponseCode == System.Net.HttpStatusCode.BadRequest && resUser.MessageHeader.Contains("Incomplete Registration"))
            {
                Dictionary<string, string> compParameters = new Dictionary<string, string>();
                compParameters["username"] = EmailEntry.Text;
                string companyName = await _RestService.PostWebServiceAsync(_Variables.GetServerDomain() + "/loginserv.asmx/GetLoginInspectionUserDetail", compParameters);
                var calendlyUserData = new ObdaRix.ViewModels.CalendlyViewModel()
                {
                    Email = EmailEntry.Text,
                    CompanyName = companyName,
                    Password = PasswordEntry.Text
                };

                // ResponseData is split on '~', and the second element is stored as the user id;
                // this assumes at least two parts.
                string[] resList = resUser.ResponseData.Split('~');
                _Variables.Userid = resList[1];
                await _DialogService.DisplayAlert("Complete Profile", "Account already exists, please complete your profile.", ObdaRix.Resources.AppResources.BtnOkay);
                await (App.Current.MainPage).Navigation.PushAsync(new ProfilePage(calendlyUserData));
            }
            return "";
        }

        // Reached only when TryParseJSON returned false, so the reply is expected to be a JSON
        // array of users.
        var userObj = JsonConvert.DeserializeObject<List<SafetyInspection.Models.InspUser>>(jsonString);

        jsonString = jsonString.Replace("/g", ""); //Remove /g in string null values

        // An empty array means the credentials matched no user. The busy flag is cleared here
        // because this path returns before the shared reset at the end.
        if (userObj.Count == 0)
        {          
            await _DialogService.DisplayAlert("Invalid Account", "The username and password combination entered is invalid.", "Ok");
            IsBusy = false;
            return "";
        }

        // "Invalid UUID" shows an inline error instead of a dialog. "Expired" and "Expired
        // Account" are separate sentinels with different messages.
        if (userObj[0].UUID == "Invalid UUID")
        {
            CredentialError = "Your login information is not valid or not currently active. Please verify your username and password.";
            IsErrorVisible = true;
            _Variables.UUID = "xxxxxx";
            _Variables.Userid = "0";
            _Variables.UserType = "f";
        }

        else if (userObj[0].UUID == "Account On Hold")
        {
            await _DialogService.DisplayAlert("Account On Hold", "Your account is on hold.", "Ok");
            _Variables.UUID = "";
            _Variables.Userid = "0";
            _Variables.UserType = "";
            _Variables.UsersEmail = "";
            _Variables.UsersLogin = "";
            _Variables.UsersHistoryUrl = "";
            _Variables.PassCode = "";

            _Variables.AccountID = 0;
            _Variables.IsFree = true;
            _Variables.CurrentJobId = "0";
            _Variables.CurrentJobName = "";
            _Variables.CurrentCompany = "";
            _Variables.CurrentLocation = "";
            _Variables.CurrentJobMode = "";
            _Variables.CurrentJobType = 1;
            _Variables.PerpetualJob = "";
            _Variables.DueDate = "";
            _Variables.AppMode = "F";
            _Variables.PhotoGalleryEnabled = false;
        }
        else if (userObj[0].UUID == "Expired")
        {
            await _DialogService.DisplayAlert("Expired Account", "Your account has expired. Please contact the vendor to subscribe: (555) 010-0100 ext. 1 sales@vendor.example.", "Ok");
            _Variables.UUID = "xxxxxx";
            _Variables.Userid = "0";
            _Variables.UserType = "f";
        }
        else if (userObj[0].UUID == "Expired Account")
        {
            await _DialogService.DisplayAlert("Expired Account", "You are not entitled to use this safety module. Please contact the support team to upgrade or inquire about getting access to this module.", "Ok");
            _Variables.UUID = "xxxxxx";
            _Variables.Userid = "0";
            _Variables.UserType = "f";
        }
        else
        {
            IsErrorVisible = false;

            // Stores the first user together with the typed credentials and session token. The
            // photo gallery flag is then read for the newly stored account.
            _Variables.LoadVariablesAfterSuccessfulLogin(userObj[0], EmailEntry.Text, PasswordEntry.Text, false, userObj[0].SessionToken);
            // The flag is asked for the account just logged in, once its id is stored.
            _Variables.PhotoGalleryEnabled = await TryGetPhotoControlFlagAsync();

            SelectedDownloadType = DownloadType.FirstOrDefault(x => x.Value == "1");
            LoginAssistanceLabel.IsVisible = false;
            
            _CrashReporting.AddUserInfo(_Variables.Userid, _Variables.UsersEmail, _Variables.UsersName);
            // Hides the shell's navigation bar once the user is authenticated.
            Shell.SetNavBarIsVisible(this, false);
            await _DialogService.DisplayAlert("Login Success", "Your account has been authenticated.", "OK");
            
            await App.Database.DropJobsTablesAsync();
            _Variables.Downloading = 0;
            
            bool answerDefaultDownload = await DisplayAlert("Download Default Databases", "Click download to install the default databases.", "Download", "Cancel");
            if (answerDefaultDownload)
            {
                LoginStackLayout.IsVisible = false;
                DownloadLayout.IsVisible = true;
                await DownloadDefaultDatabases();
            }

            SsoLoginButton.IsVisible = !AppShell.CurrentInstance.IsCombinedApp;

            // Master accounts load unless the user's mode is "B" in a standalone app. For example,
            // mode "F" loads them, mode "B" in the combined app loads them, and mode "B"
            // standalone skips them.
            if ((userObj[0].Mode == "B" && !AppShell.CurrentInstance.IsCombinedApp) == false)
            {
                await LoadMasterAccounts();                
            }

            // Display Menu
            AppShell appShell = Shell.Current as AppShell;
            await appShell.GetMenuHttp();
        }

        IsBusy = false;

        return "0";
    }

    /// <summary>
    /// Fills MasterAccounts once per page instance. If an active account's id differs from the
    /// stored AccountID, that account becomes the current one: the current job is cleared and a
    /// Full default download starts before the next account is added. After the loop, the item
    /// matching AccountID is selected, or none if no item matches.
    /// </summary>
    private async Task LoadMasterAccounts()
    {
        if(MasterAccounts.Count > 0)
        {
            return;
        }
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters["uuid"] = _Variables.UUID;
        parameters["userid"] = _Variables.Userid;
        parameters["syskey"] = "YOUR_SYSKEY";
        MasterAccountsTitle = "Selected Account";
        string jsonUserAccounts;
        using (var httpClient = new HttpClient())
        {
            jsonUserAccounts = await _RestService.PostWebServiceAsync(_Variables.GetServerDomain() + "/loginserv.asmx/GetMasterUserAccounts", parameters);
            // "&amp;" is turned back into "&" before parsing, so account names show the plain
            // ampersand.
            if (!string.IsNullOrWhiteSpace(jsonUserAccounts) && jsonUserAccounts.Contains("&amp;"))
            {
                jsonUserAccounts = jsonUserAccounts.Replace("&amp;", "&");
            }
        }

        List<MasterAccount> masterAccountObj = null;
        // An empty reply, or JSON that parses to null, becomes an empty list, so the loop below
        // adds nothing.
        masterAccountObj = (string.IsNullOrWhiteSpace(jsonUserAccounts) ? null : JsonConvert.DeserializeObject<List<MasterAccount>>(jsonUserAccounts)) ?? new List<MasterAccount>();
        foreach (MasterAccount ma in masterAccountObj)
        {
            DropDownListItem ddlItem = new DropDownListItem();
            ddlItem.Value = ma.accountId;
            if (ma.active == "Y")
            {
                ddlItem.Text = ma.name;
                // accountId must be an integer string, because int.Parse throws otherwise. Each
                // active account that differs triggers the switch, so with stored id 0 and active
                // accounts "42" then "57", both are downloaded in turn and AccountID ends as 57.
                if (int.Parse(ma.accountId) != _Variables.AccountID)
                {
                    _Variables.AccountID = int.Parse(ma.accountId);
                    _Variables.CurrentJobId = "";
                    LoginStackLayout.IsVisible = false;
                    DownloadLayout.IsVisible = true;
                    SelectedDownloadType = DownloadType.FirstOrDefault(x => x.Value == "1");
                    await DownloadDefaultDatabases();
                }
            }
            else
                ddlItem.Text = ma.name;
            ddlItem.Color = Microsoft.Maui.Graphics.Color.FromArgb("#fff");
            MasterAccounts.Add(ddlItem);
        }
        SelectedMasterAccount = MasterAccounts.FirstOrDefault(x => x.Value == _Variables.AccountID.ToString());
    }

    /// <summary>
    /// Turns any failure of the photo-control request into false, so an error disables the gallery
    /// instead of aborting the login that calls it.
    /// </summary>
    private async Task<bool> TryGetPhotoControlFlagAsync()
    {
        try
        {
            return await _RestService.GetPhotoControlFlagAsync();
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Get Jobs From SQL Lite and Load
    /// </summary>
    /// <returns></returns>
    async Task LoadJobsToSync()
    {
        // Cleared first, because the list is rebuilt on every appearance.
        JobsToSync.Clear();
        List<jobs> jobsObj = await App.Database.QueryJobsTable("SELECT * FROM jobs WHERE u = 'Y'");

        if (jobsObj.Count > 0)
        {
            foreach (jobs j in jobsObj)
            {
                
                DropDownListItem ddlItem = new DropDownListItem();
                // Value holds the job id, DescriptionText the job's n column and Text its cn
                // column.
                ddlItem.Value = j.j.ToString();
                ddlItem.DescriptionText = j.n;
                ddlItem.Text = j.cn;
                ddlItem.Color = Microsoft.Maui.Graphics.Color.FromArgb("#fff");
                JobsToSync.Add(ddlItem);
            }
        }
        // Selects the job whose id is "0", or nothing when no such job exists.
        SelectedJobToSync = JobsToSync.FirstOrDefault(x => x.Value == "0");
    }

    /// <summary>
    /// Starts a default download if there is a network. It marks the download as running and blanks
    /// the last-download date, so an interrupted run leaves no date. The chosen type decides which
    /// local tables are dropped before LoadChecklists begins the chain. SelectedDownloadType must
    /// not be null here.
    /// </summary>
    private async Task DownloadDefaultDatabases()
    {
        if (!await _Variables.HasNetwork(true))
            return;

        _DownloadDefaultStarted = 1;
        _Variables.Downloading = _DownloadDefaultStarted;
        _Variables.DBDownload = "";

        // Incremental drops eight tables and keeps company, cat, subcat and the job bank tables,
        // which the incremental pass updates in place. Full drops all fifteen listed tables and
        // reloads everything.
        if (SelectedDownloadType.Value == "2")
        {
            await App.Database.DropCatTypeAsync();
            await App.Database.DropJobTypesAsync();
            await App.Database.DropAccountSettingsAsync();
            await App.Database.DropSeverityRatingsAsync();
            await App.Database.DropContributingFactorsAsync();
            await App.Database.DropResponsiblePartiesAsync();
            await App.Database.DropResponsiblePartiesCustomerExcludesAsync();
            await App.Database.DropResponsiblePartiesCustomerIncludesAsync();
            await LoadChecklists();
        }
        else
        {
            await App.Database.DropCatTypeAsync();
            await App.Database.DropCompanyAsync();
            await App.Database.DropCatAsync();
            await App.Database.DropSubCatAsync();
            await App.Database.DropJobTypesAsync();
            await App.Database.DropAccountSettingsAsync();
            await App.Database.DropSeverityRatingsAsync();
            await App.Database.DropContributingFactorsAsync();
            await App.Database.DropResponsiblePartiesAsync();
            await App.Database.DropResponsiblePartiesCustomerExcludesAsync();
            await App.Database.DropResponsiblePartiesCustomerIncludesAsync();
            await App.Database.DropJobBankGroupsAsync();
            await App.Database.DropJobBankJobsAsync();
            await App.Database.DropJobBankCommentsAsync();
            await App.Database.DropJobBankJobsGroupsXrefAsync();

            DefaultDownloadStatusOneLbl = "Progress (step 1 of 10): 0%";
            DefaultDownloadStatusTwoLbl = "Inspection Lists: 0%";
            await LoadChecklists();
        }
    }
    /// <summary>
    /// Step 1 for both download types. It saves the category types returned by the server into cat
    /// type storage and into checklistArrayList. It then branches: incremental goes to the
    /// sync-table comparison, full goes to customers. A failed request or parse shows an alert, but
    /// the chain still continues to the next step.
    /// </summary>
    private async Task LoadChecklists()
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters["uuid"] = _Variables.UUID;
        parameters["userid"] = _Variables.Userid;

        try
        {
            var jsonString = await _RestService.PostWebServiceAsync(_Variables.GetSyncDomain() + "/loginserv.asmx/getcategorytypes", parameters);
            List<cattype> cattypeObj = null;
            var userJson = FormatResponseContent(jsonString);
            // After FormatResponseContent strips line breaks, quotes and "/g", a reply body of the
            // quoted string "Invalid UUID" compares equal. It is treated as an empty list, so
            // nothing is saved and the chain moves on.
            if (!string.IsNullOrWhiteSpace(userJson) && userJson.Equals("Invalid UUID"))
            {
                cattypeObj = new List<cattype>();
            }
            else
            {
                cattypeObj = JsonConvert.DeserializeObject<List<cattype>>(jsonString);
            }

            // Reset on each run, so the type list LoadCustomers walks holds only this download's
            // types.
            checklistArrayList = new ArrayList();
            foreach (cattype ct in cattypeObj)
            {
                await App.Database.SaveCatTypeAsync(ct);
                checklistArrayList.Add(ct);
            }
        }
        catch
        {
            await _DialogService.DisplayAlert("Error", "There was a problem loading checklists. Please ensure you have a network connection.", "OK");
        }


        if (SelectedDownloadType.Value == "2") // INCREMENTAL
        {
            DefaultDownloadStatusOneLbl = "Progress (step 1 of 10): 0%";
            DefaultDownloadStatusTwoLbl = "Sync Table: 0%";

            await LoadSyncTable(true);
        }
        else
        {
            DefaultDownloadStatusOneLbl = "Progress (step 1 of 10): 10%";
            DefaultDownloadStatusTwoLbl = "Inspection Lists: 100%";
            await LoadCustomers();
        }
    }

    /// <summary>
    /// Removes CRLF pairs, double quotes and every "/g" from the reply. The loaders use the result
    /// only for the "Invalid UUID" comparison and deserialize the unmodified text. A null reply
    /// throws here.
    /// </summary>
    private string FormatResponseContent(string content)
    {
        return content.Replace("\r\n", "").Replace("\"", "").Replace("/g", "");
    }

    /// <summary>
    /// Step 2 saves companies. Step 3 then fetches categories and subcategories once per category
    /// type collected in step 1, one after another. Step 4 follows with job types. A company
    /// failure is caught and reported, and the chain still goes on.
    /// </summary>
    private async Task LoadCustomers()
    {
        DefaultDownloadStatusOneLbl = "Progress (step 2 of 10): 10%";
        DefaultDownloadStatusTwoLbl = "Company Lists: 0%";

        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters["uuid"] = _Variables.UUID;
        parameters["userid"] = _Variables.Userid;
        parameters["syskey"] = "YOUR_SYSKEY";

        try
        {
            var jsonString = await _RestService.PostWebServiceAsync(_Variables.GetSyncDomain() + "/loginserv.asmx/getcustomers", parameters);
            jsonString = jsonString.RemoveXmlElements();
            
            List<company> companyObj = null;
            var userJson = FormatResponseContent(jsonString);
            if (!string.IsNullOrWhiteSpace(userJson) && userJson.Equals("Invalid UUID"))
            {
                companyObj = new List<company>();
            }
            else
            {
                companyObj = JsonConvert.DeserializeObject<List<company>>(jsonString);
            }

            foreach (company co in companyObj)
            {
                await App.Database.SaveCompanyAsync(co);
            }
        }
        catch
        {
            await _DialogService.DisplayAlert("Error", "There was a problem loading customers. Please ensure you have a network connection.", "OK");
        }

        DefaultDownloadStatusOneLbl = "Progress (step 2 of 10): 20%";
        DefaultDownloadStatusTwoLbl = "Company Lists: 100%";

        foreach (cattype ct in checklistArrayList)
        {
            DefaultDownloadStatusOneLbl = "Progress (step 3 of 10): 30%";
            DefaultDownloadStatusTwoLbl = (ct.n + " Cats & Subs: 0%");
            await LoadChecklistCategoriesAndSubCategories(ct);
        }

        await LoadJobTypes();
    }

    /// <summary>
    /// Fetches every category of one report type (catid "0" means all) with the subcategories
    /// nested in each. All rows are inserted in a single ExecuteTrans batch. Text values have each
    /// ' doubled for SQL literals, so a name like O'Brien becomes 'O''Brien'. Numeric ids and sort
    /// values are spliced in as they arrive. New rows get j and jc of -1 and an 'N' flag.
    /// </summary>
    private async Task LoadChecklistCategoriesAndSubCategories(cattype ct)
    {
        string jsonString = "";
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters["userid"] = _Variables.Userid;
        parameters["uuid"] = _Variables.UUID;
        parameters["reporttype"] = ct.r;
        parameters["catid"] = "0";
        try
        {
            
            jsonString = await _RestService.PostWebServiceAsync(_Variables.GetSyncDomain() + "/loginserv.asmx/getCatsAndSubs", parameters);
            jsonString = jsonString.RemoveXmlElements();

            List<catDownload> catsObj = null;
            var userJson = FormatResponseContent(jsonString);
            if (!string.IsNullOrWhiteSpace(userJson) && userJson.Equals("Invalid UUID"))
            {
                catsObj = new List<catDownload>();
            }
            else
            {
                catsObj = JsonConvert.DeserializeObject<List<catDownload>>(jsonString);
            }

            ArrayList queries = new ArrayList();
            foreach (catDownload cat in catsObj)
            {
                queries.Add(
                    "INSERT INTO cat(c, n, r, j, jc, m, i, s) VALUES(" +
                        cat.c.ToString() + ", " +
                        "'" + cat.cn.Replace("'", "''") + "', " +
                        "'" + cat.r.Replace("'", "''") + "', " +
                        (-1).ToString() + ", " +
                        (-1).ToString() + ", " +
                        "'', " +
                        "'N'," +
                        cat.cs + ")"
                    );

                // Each subcategory row gets fixed defaults for the local columns: 'N' flags, -1
                // for j and jc, and 0 for p, f and m. Only s, c, the name, st and nr come from the
                // server.
                foreach (wsSubCat subCat in cat.subCats)
                {
                    queries.Add(
                        "INSERT INTO subcat(s, c, n, i, j, jc, yb, nb, p, f, m, st, nr) VALUES(" +
                            subCat.s.ToString() + ", " +
                            subCat.c.ToString() + ", " +
                            "'" + subCat.sn.Replace("'", "''") + "', " +
                            "'N', " +
                            (-1).ToString() + ", " +
                            (-1).ToString() + ", " +
                            "'N', " +
                            "'N', " +
                            (0).ToString() + ", " +
                            (0).ToString() + ", " +
                            (0).ToString() + ", " +
                            subCat.ss + ", " +
                            "'" + subCat.nr.Replace("'", "''") + "')");
                }
            }
            await App.Database.ExecuteTrans(queries);

            DefaultDownloadStatusOneLbl = "Progress (step 3 of 10): 30%";
            DefaultDownloadStatusTwoLbl = ct.n + " -  Cats & Subs: 100%";

        }
        catch
        {
            await _DialogService.DisplayAlert("Error", "There was a problem loading checklist categories And sub categories. Please ensure you have a network connection.", "OK");
        }
    }

    /// <summary>
    /// Step 4, and also where an incremental pass rejoins the full chain once every sync entry is
    /// processed. It saves job types for the current AccountID. The catch covers failures of this
    /// step only.
    /// </summary>
    private async Task LoadJobTypes()
    {
        DefaultDownloadStatusOneLbl = "Progress (step 4 of 10): 30%";
        DefaultDownloadStatusTwoLbl = "Job Type Lists: 0%";

        string jobsObj = "";
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters["uuid"] = _Variables.UUID;
        parameters["userid"] = _Variables.Userid;
        parameters["accountID"] = _Variables.AccountID.ToString();

        try
        {
            
            jobsObj = await _RestService.PostWebServiceAsync(_Variables.GetSyncDomain() + "/loginserv.asmx/getJobTypesByUser", parameters);

            List<jobTypes> jobTypesObj = null;
            var userJson = FormatResponseContent(jobsObj);
            if (!string.IsNullOrWhiteSpace(userJson) && userJson.Equals("Invalid UUID"))
            {
                jobTypesObj = new List<jobTypes>();
            }
            else
            {
                jobTypesObj = JsonConvert.DeserializeObject<List<jobTypes>>(jobsObj);
            }

            foreach (jobTypes jt in jobTypesObj)
            {
                await App.Database.SaveJobTypesAsync(jt);
            }
        }
        catch
        {
            await _DialogService.DisplayAlert("Error", "There was a problem loading a photo. Please ensure you have a network connection.", "OK");
        }

        DefaultDownloadStatusOneLbl = "Progress (step 4 of 10): 40%";
        DefaultDownloadStatusTwoLbl = "Job Type Lists: 100%";

        await LoadAccountSettings();
    }
    /// <summary>
    /// Step 5. Copies each web-service setting object into the local accountSettings row, field by
    /// field, under the short column names, then saves it.
    /// </summary>
    private async Task LoadAccountSettings()
    {
        DefaultDownloadStatusOneLbl = "Progress (step 5 of 10): 40%";
        DefaultDownloadStatusTwoLbl = "Account Settings: 0%";

        string accountSettings = "";
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters["uuid"] = _Variables.UUID;
        parameters["userid"] = _Variables.Userid;
        parameters["accountID"] = _Variables.AccountID.ToString();

        try
        {
            
            accountSettings = await _RestService.PostWebServiceAsync(_Variables.GetSyncDomain() + "/loginserv.asmx/getAccountSettings", parameters);
            accountSettings = accountSettings.RemoveXmlElements();

            List<wsAccountSettings> wsAccountSettingsObj = null;
            var userJson = FormatResponseContent(accountSettings);
            if (!string.IsNullOrWhiteSpace(userJson) && userJson.Equals("Invalid UUID"))
            {
                wsAccountSettingsObj = new List<wsAccountSettings>();
            }
            else
            {
                wsAccountSettingsObj = JsonConvert.DeserializeObject<List<wsAccountSettings>>(accountSettings);
            }

            foreach (wsAccountSettings was in wsAccountSettingsObj)
            {
                accountSettings aSettings = new accountSettings();
                aSettings.fOne = was.f1;
                aSettings.fTwo = was.f2;
                aSettings.fThree = was.f3;
                aSettings.mon = was.miscOneName;
                aSettings.mov = was.miscOneValue;
                aSettings.mtn = was.miscTwoName;
                aSettings.mtv = was.miscTwoValue;
                aSettings.ujb = was.useJobBank;
                aSettings.cgf = was.cgf;
                aSettings.rdiv = was.RequireDivision;
                aSettings.rl = was.RequireLocation;
                aSettings.rsc = was.RequireSiteContact;
                aSettings.rpt = was.RequirePositionTitle;
                aSettings.rgc = was.RequireGenContractor;
                aSettings.rdesc = was.RequireDescription;
                aSettings.re = was.RequireEmployees;
                aSettings.rc = was.RequireContractors;
                aSettings.rcc = was.RequireClosingComments;
                aSettings.sci = was.SubContractorInclude;
                aSettings.dtsip = was.DefaultToScheduledInProgress;
                await App.Database.SaveAccountSettingsAsync(aSettings);
            }
        }
        catch
        {
            await _DialogService.DisplayAlert("Error", "There was a problem loading account settings. Please ensure you have a network connection.", "OK");
        }
        DefaultDownloadStatusOneLbl = "Progress (step 5 of 10): 50%";
        DefaultDownloadStatusTwoLbl = "Account Settings: 100%";
        await LoadSeverityRatings();
    }
    /// <summary>
    /// Step 6 saves severity ratings; failures are alerted and the chain continues.
    /// </summary>
    private async Task LoadSeverityRatings()
    {
        DefaultDownloadStatusOneLbl = "Progress (step 6 of 10): 50%";
        DefaultDownloadStatusTwoLbl = "Severity Ratings: 0%";

        string contributingFactors = "";
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters["uuid"] = _Variables.UUID;
        parameters["userid"] = _Variables.Userid;

        try
        {
            contributingFactors = await _RestService.PostWebServiceAsync(_Variables.GetSyncDomain() + "/loginserv.asmx/selectSeverityRatings", parameters);

            List<severityRatings> severityRatingsObj = null;
            var userJson = FormatResponseContent(contributingFactors);
            if (!string.IsNullOrWhiteSpace(userJson) && userJson.Equals("Invalid UUID"))
            {
                severityRatingsObj = new List<severityRatings>();
            }
            else
            {
                severityRatingsObj = JsonConvert.DeserializeObject<List<severityRatings>>(contributingFactors);
            }

            foreach (severityRatings sr in severityRatingsObj)
            {
                await App.Database.SaveSeverityRatingsAsync(sr);
            }
        }
        catch
        {
            await _DialogService.DisplayAlert("Error", "There was a problem loading severity ratings. Please ensure you have a network connection.", "OK");
        }


        DefaultDownloadStatusOneLbl = "Progress (step 6 of 10): 60%";
        DefaultDownloadStatusTwoLbl = "Severity Ratings: 100%";
        await LoadContributingFactors();
    }

    /// <summary>
    /// Step 7 saves contributing factors. Unlike the earlier steps it has no try/catch. From here
    /// on, a failed request or unparseable reply throws out of the whole chain to whoever awaited
    /// DownloadDefaultDatabases, and the later steps do not run.
    /// </summary>
    private async Task LoadContributingFactors()
    {
        DefaultDownloadStatusOneLbl = "Progress (step 7 of 10): 60%";
        DefaultDownloadStatusTwoLbl = "Contributing Factors: 0%";

        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters["uuid"] = _Variables.UUID;
        parameters["userid"] = _Variables.Userid;
        string contributingFactors = await _RestService.PostWebServiceAsync(_Variables.GetSyncDomain() + "/loginserv.asmx/selectContributingFactors", parameters);
        contributingFactors = contributingFactors.RemoveXmlElements();

        List<contributingFactors> contributingFactorsObj = null;
        var userJson = FormatResponseContent(contributingFactors);
        if (!string.IsNullOrWhiteSpace(userJson) && userJson.Equals("Invalid UUID"))
        {
            contributingFactorsObj = new List<contributingFactors>();
        }
        else
        {
            contributingFactorsObj = JsonConvert.DeserializeObject<List<contributingFactors>>(contributingFactors);
        }

        foreach (contributingFactors cf in contributingFactorsObj)
        {
            await App.Database.SaveContributingFactorsAsync(cf);
        }

        DefaultDownloadStatusOneLbl = "Progress (step 7 of 10): 70%";
        DefaultDownloadStatusTwoLbl = "Contributing Factors: 100%";
        await LoadResponsibleParties();
    }

    /// <summary>
    /// Step 8 runs in three parts: responsible parties, their customer excludes, then their
    /// customer includes, each saved row by row for the current AccountID.
    /// </summary>
    private async Task LoadResponsibleParties()
    {
        DefaultDownloadStatusOneLbl = "Progress (step 8 of 10): 70%";
        DefaultDownloadStatusTwoLbl = "Responsible Parties: 0%";

        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters["uuid"] = _Variables.UUID;
        parameters["userid"] = _Variables.Userid;
        parameters["accountID"] = _Variables.AccountID.ToString();
        string responsibleParties = await _RestService.PostWebServiceAsync(_Variables.GetSyncDomain() + "/loginserv.asmx/getrespparty", parameters);
        responsibleParties = responsibleParties.RemoveXmlElements();

        List<responsibleParties> responsiblePartiesObj = null;
        var userJson = FormatResponseContent(responsibleParties);
        if (!string.IsNullOrWhiteSpace(userJson) && userJson.Equals("Invalid UUID"))
        {
            responsiblePartiesObj = new List<responsibleParties>();
        }
        else
        {
            responsiblePartiesObj = JsonConvert.DeserializeObject<List<responsibleParties>>(responsibleParties);
        }

        foreach (responsibleParties res in responsiblePartiesObj)
        {
            await App.Database.SaveResponsiblePartiesAsync(res);
        }

        DefaultDownloadStatusOneLbl = "Progress (step 8 of 10): 73%";
        DefaultDownloadStatusTwoLbl = "Responsible Parties: 100%";
        await LoadResponsiblePartiesCustomerExcludes();
    }

    private async Task LoadResponsiblePartiesCustomerExcludes()
    {
        DefaultDownloadStatusOneLbl = "Progress (step 8 of 10): 73%";
        DefaultDownloadStatusTwoLbl = "Responsible Parties Customer Excludes: 0%";

        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters["uuid"] = _Variables.UUID;
        parameters["userid"] = _Variables.Userid;
        parameters["accountID"] = _Variables.AccountID.ToString();
        string responsiblePartiesCustomerExcludes = await _RestService.PostWebServiceAsync(_Variables.GetSyncDomain() + "/loginserv.asmx/getresppartycompanyexcludes", parameters);
        List<responsiblePartiesCustomerExcludes> responsiblePartiesCustomerExcludesObj = null;
        var userJson = FormatResponseContent(responsiblePartiesCustomerExcludes);
        if (!string.IsNullOrWhiteSpace(userJson) && userJson.Equals("Invalid UUID"))
        {
            responsiblePartiesCustomerExcludesObj = new List<responsiblePartiesCustomerExcludes>();
        }
        else
        {
            responsiblePartiesCustomerExcludesObj = JsonConvert.DeserializeObject<List<responsiblePartiesCustomerExcludes>>(responsiblePartiesCustomerExcludes);
        }

        foreach (responsiblePartiesCustomerExcludes res in responsiblePartiesCustomerExcludesObj)
        {
            await App.Database.SaveResponsiblePartiesCustomerExcludesAsync(res);
        }

        DefaultDownloadStatusOneLbl = "Progress (step 8 of 10): 76%";
        DefaultDownloadStatusTwoLbl = "Responsible Parties Customer Excludes: 100%";
        await LoadResponsiblePartiesCustomerIncludes();
    }

    private async Task LoadResponsiblePartiesCustomerIncludes()
    {
        DefaultDownloadStatusOneLbl = "Progress (step 8 of 10): 76%";
        DefaultDownloadStatusTwoLbl = "Responsible Parties Customer Includes: 0%";

        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters["uuid"] = _Variables.UUID;
        parameters["userid"] = _Variables.Userid;
        parameters["accountID"] = _Variables.AccountID.ToString();
        string responsiblePartiesCustomerIncludes = await _RestService.PostWebServiceAsync(_Variables.GetSyncDomain() + "/loginserv.asmx/getresppartycompanyincludes", parameters);
        
        List<responsiblePartiesCustomerIncludes> responsiblePartiesCustomerIncludesObj = null;
        var userJson = FormatResponseContent(responsiblePartiesCustomerIncludes);
        if (!string.IsNullOrWhiteSpace(userJson) && userJson.Equals("Invalid UUID"))
        {
            responsiblePartiesCustomerIncludesObj = new List<responsiblePartiesCustomerIncludes>();
        }
        else
        {
            responsiblePartiesCustomerIncludesObj = JsonConvert.DeserializeObject<List<responsiblePartiesCustomerIncludes>>(responsiblePartiesCustomerIncludes);
        }

        foreach (responsiblePartiesCustomerIncludes res in responsiblePartiesCustomerIncludesObj)
        {
            await App.Database.SaveResponsiblePartiesCustomerIncludesAsync(res);
        }

        DefaultDownloadStatusOneLbl = "Progress (step 8 of 10): 80%";
        DefaultDownloadStatusTwoLbl = "Responsible Parties Customer Includes: 100%";

        // In app mode "B" the download ends here: job bank steps and the sync-table save are
        // skipped, the date is stored as "MM/dd/yyyy" and the running flag is cleared. Other modes
        // continue to the job bank.
        if (_Variables.AppMode == "B")
        {         
            DefaultDownloadStatusOneLbl = "Progress (step 10 of 10): 100%";
            DefaultDownloadStatusTwoLbl = "Download Complete";

            _Variables.DBDownload = DateTime.Now.ToString("MM/dd/yyyy");
            _DownloadDefaultStarted = 0;
            _Variables.Downloading = _DownloadDefaultStarted;
            IsBusy = false;
        }
        else
        {
            await LoadJobBankGroups();
        }            
    }

    /// <summary>
    /// Step 9, first part. Each group is copied into a local jobBankGroups row, with its id in g
    /// and its name in n.
    /// </summary>
    private async Task LoadJobBankGroups()
    {
        DefaultDownloadStatusOneLbl = "Progress (step 9 of 10): 80%";
        DefaultDownloadStatusTwoLbl = "Job Bank Groups: 0%";

        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters["uuid"] = _Variables.UUID;
        parameters["userid"] = _Variables.Userid;
        parameters["accountid"] = _Variables.AccountID.ToString();

        string jobBankGroups = await _RestService.PostWebServiceAsync(_Variables.GetSyncDomain() + "/loginserv.asmx/getjobbankgroups", parameters);
        jobBankGroups = jobBankGroups.RemoveXmlElements();

        List<wsJobBankGroups> jobBankGroupsObj = null;
        var userJson = FormatResponseContent(jobBankGroups);
        if (!string.IsNullOrWhiteSpace(userJson) && userJson.Equals("Invalid UUID"))
        {
            jobBankGroupsObj = new List<wsJobBankGroups>();
        }
        else
        {
            jobBankGroupsObj = JsonConvert.DeserializeObject<List<wsJobBankGroups>>(jobBankGroups);
        }

        foreach (wsJobBankGroups jbg in jobBankGroupsObj)
        {
            jobBankGroups newGroup = new jobBankGroups();
            newGroup.g = jbg.jbg;
            newGroup.n = jbg.gn;
            await App.Database.SaveJobBankGroupsAsync(newGroup);
        }

        DefaultDownloadStatusOneLbl = "Progress (step 9 of 10): 83%";
        DefaultDownloadStatusTwoLbl = "Job Bank Groups: 100%";
        await LoadJobBankJobs();
    }

    /// <summary>
    /// Step 9, second part. Saves each job bank job and a matching comments row keyed by the same
    /// job id. counter gives each job a 1-based order o that follows the server's order. cu and mj
    /// must be integer strings. ne and nc are parsed only when non-empty, so an empty value leaves
    /// the comment field at its default.
    /// </summary>
    private async Task LoadJobBankJobs()
    {
        DefaultDownloadStatusOneLbl = "Progress (step 9 of 10): 83%";
        DefaultDownloadStatusTwoLbl = "Job Bank Jobs: 0%";

        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters["uuid"] = _Variables.UUID;
        parameters["userid"] = _Variables.Userid;
        parameters["accountid"] = _Variables.AccountID.ToString();
        parameters["jobid"] = "0";
        parameters["jobbankgroupid"] = "0";

        string jobBankJobs = await _RestService.PostWebServiceAsync(_Variables.GetSyncDomain() + "/loginserv.asmx/getjobbankjobs", parameters);
        jobBankJobs = jobBankJobs.RemoveXmlElements();

        List<wsJobBankJobs> jobBankJobsObj = null;
        var userJson = FormatResponseContent(jobBankJobs);
        if (!string.IsNullOrWhiteSpace(userJson) && userJson.Equals("Invalid UUID"))
        {
            jobBankJobsObj = new List<wsJobBankJobs>();
        }
        else
        {
            jobBankJobsObj = JsonConvert.DeserializeObject<List<wsJobBankJobs>>(jobBankJobs);
        }

        int counter = 0;
        foreach (wsJobBankJobs jbj in jobBankJobsObj)
        {
            counter += 1;
            jobBankJobs newJob = new jobBankJobs();
            newJob.j = jbj.j;
            newJob.n = jbj.n;
            newJob.cn = jbj.c;
            newJob.ci = int.Parse(jbj.cu);
            newJob.d = jbj.desc;
            newJob.dv = jbj.dv;
            newJob.l = jbj.l;
            newJob.t = jbj.t;
            newJob.c = jbj.jc;
            newJob.s = jbj.s;
            newJob.p = jbj.p;
            newJob.g = jbj.g;
            newJob.m = int.Parse(jbj.mj);
            newJob.r = jbj.rt;
            newJob.i = jbj.m;
            newJob.u = "N";
            newJob.o = counter;
            newJob.pe = jbj.pe;
            newJob.oj = jbj.j;
            newJob.dd = jbj.d;
            newJob.scl = jbj.scl;
            newJob.sinp = jbj.sinp;
            newJob.siURL = jbj.siURL;
            newJob.sid = jbj.sid;
            // The raw date is kept in dd, and a "yyyy-MM-dd" copy is stored in dueDate.
            // DateTime.Parse uses the current culture and throws on text it cannot read.
            newJob.dueDate = System.DateTime.Parse(jbj.d).ToString("yyyy-MM-dd");
            newJob.pgp = jbj.pgp;
            jobBankJobsComments jbjc = new jobBankJobsComments();
            jbjc.j = jbj.j;
            jbjc.cc = jbj.cc;
            jbjc.dm = jbj.dm;
            jbjc.pm = jbj.pm;
            jbjc.cm = jbj.cm;
            if (jbj.ne != "")
            {
                jbjc.ne = int.Parse(jbj.ne);
            }
            if (jbj.nc != "")
            {
                jbjc.nc = int.Parse(jbj.nc);
            }
            jbjc.mo = jbj.m1;
            jbjc.mt = jbj.m2;
            await App.Database.SaveJobBankJobsAsync(newJob);
            await App.Database.SaveJobBankCommentsAsync(jbjc);
        }

        DefaultDownloadStatusOneLbl = "Progress (step 9 of 10): 87%";
        DefaultDownloadStatusTwoLbl = "Job Bank Jobs: 100%";
        await LoadJobBankGroupsXRef();
    }

    /// <summary>
    /// Step 9, last part: saves job-to-group links, then starts step 10. The 100% label pair is
    /// replaced by the step 10 labels with no await in between.
    /// </summary>
    private async Task LoadJobBankGroupsXRef()
    {
        DefaultDownloadStatusOneLbl = "Progress (step 9 of 10): 87%";
        DefaultDownloadStatusTwoLbl = "Job Bank Jobs Groups: 0%";

        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters["uuid"] = _Variables.UUID;
        parameters["userid"] = _Variables.Userid;
        parameters["accountid"] = _Variables.AccountID.ToString();
        string jobsJobBankGroupXRef = await _RestService.PostWebServiceAsync(_Variables.GetSyncDomain() + "/loginserv.asmx/getjobsjobbankgroupxref", parameters);

        List<jobBankJobsGroupsXref> jobsJobBankGroupXRefObj = null;
        var userJson = FormatResponseContent(jobsJobBankGroupXRef);
        if (!string.IsNullOrWhiteSpace(userJson) && userJson.Equals("Invalid UUID"))
        {
            jobsJobBankGroupXRefObj = new List<jobBankJobsGroupsXref>();
        }
        else
        {
            jobsJobBankGroupXRefObj = JsonConvert.DeserializeObject<List<jobBankJobsGroupsXref>>(jobsJobBankGroupXRef);
        }

        foreach (jobBankJobsGroupsXref jw in jobsJobBankGroupXRefObj)
        {
            await App.Database.SaveJobBankJobsGroupsXrefAsync(jw);
        }

        DefaultDownloadStatusOneLbl = "Progress (step 9 of 10): 100%";
        DefaultDownloadStatusTwoLbl = "Job Bank Jobs Groups: 100%";

        DefaultDownloadStatusOneLbl = "Progress (step 10 of 10): 0%";
        DefaultDownloadStatusTwoLbl = "Sync Table: 0%";
        await LoadSyncTable(false);
    }

    /// <summary>
    /// Fetches the server's sync table. With compareLocalDb true, it queues the entries whose local
    /// copy is missing or differs, then starts the incremental walk. With false, it replaces the
    /// local sync table with the server's list and marks the download complete. The incremental
    /// walk, and the whole remaining chain it triggers, runs inside this try, so any exception in
    /// it ends with the "synching table" alert.
    /// </summary>
    private async Task LoadSyncTable(bool compareLocalDb)
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters["uuid"] = _Variables.UUID;
        parameters["userId"] = _Variables.Userid;
        parameters["accountId"] = _Variables.AccountID.ToString();

        try
        {
            string syncTable = await _RestService.PostWebServiceAsync(_Variables.GetSyncDomain() + "/loginserv.asmx/getSyncTable", parameters);
            var userJson = FormatResponseContent(syncTable);
            List<syncTable> syncTableObj;
            if (!string.IsNullOrWhiteSpace(userJson) && userJson.Equals("Invalid UUID"))
            {
                syncTableObj = new List<syncTable>();
            }
            else
            {
                syncTableObj = JsonConvert.DeserializeObject<List<syncTable>>(syncTable);
            }

            if (compareLocalDb)
            {
                DefaultDownloadStatusOneLbl = "Progress (step 1 of 10): 10%";
                DefaultDownloadStatusTwoLbl = "Table Comparison: 100%";

                incrementalDBDownload = new ArrayList();
                // Each server entry is looked up locally by table name, account and key. For
                // example, a server row Category/R1 with SyncId 15 whose local copy has SyncId 12
                // is queued with 12, so the server returns changes after 12. A row with no local
                // copy is queued with 0, and an equal SyncId is not queued.
                foreach (syncTable st in syncTableObj)
                {
                    List<syncTable> syncTObj = await App.Database.QuerySyncTable("SELECT SyncTable, SyncId, AccountId, KeyValue " +
                                                            "FROM syncTable " +
                                                            "WHERE SyncTable = ? and AccountId = ? and KeyValue = ?", st.SyncTable, st.AccountId.ToString(), st.KeyValue);
                    // if sync not found add to incremental download
                    if (syncTObj.Count == 0)
                    {
                        syncTable newST = new syncTable();
                        newST.AccountId = st.AccountId;
                        newST.SyncTable = st.SyncTable;
                        newST.KeyValue = st.KeyValue;
                        newST.SyncId = 0;
                        incrementalDBDownload.Add(newST);
                    }
                    else
                    {
                        foreach (syncTable syncT in syncTObj)
                        {
                            if (syncT.SyncId != st.SyncId)
                            {
                                syncTable newST = new syncTable();
                                newST.AccountId = st.AccountId;
                                newST.SyncTable = st.SyncTable;
                                newST.KeyValue = st.KeyValue;
                                newST.SyncId = syncT.SyncId;
                                incrementalDBDownload.Add(newST);
                            }
                        }
                    }

                }

                await LoadIncrementalDBDownload(0);
            }
            else
            {
                // Replacing the local sync table here gives the next incremental comparison this
                // download's snapshot. Incremental passes also end here, because their chain
                // rejoins at LoadJobTypes.
                await App.Database.DropSyncTablesAsync();
                foreach (syncTable st in syncTableObj)
                {
                    await App.Database.SaveSyncTablesAsync(st);
                }

                _Variables.DBDownload = DateTime.Now.ToString("MM/dd/yyyy");

                DefaultDownloadStatusOneLbl = "Progress (step 10 of 10): 100%";
                DefaultDownloadStatusTwoLbl = "Download Complete";
                _DownloadDefaultStarted = 0;
                _Variables.Downloading = _DownloadDefaultStarted;
                IsBusy = false;
            }
        }
        catch
        {
            await _DialogService.DisplayAlert("Error", "There was a problem synching table. Please ensure you have a network connection.", "OK");
        }
    }
    /// <summary>
    /// Processes the queued sync entry at syncTableIndex. Each handler eventually calls this method
    /// again with the next index; entries with an unrecognised table name are skipped. Past the
    /// last entry, the chain moves on to LoadJobTypes. Because every call awaits the rest of the
    /// walk, the category and customer archive deletes run only after all later entries and the
    /// remaining steps are done. For example, with [Customer, Category], the Category archive runs
    /// before the Customer archive.
    /// </summary>
    private async Task LoadIncrementalDBDownload(int syncTableIndex)
    {
        DefaultDownloadStatusOneLbl = "Progress (step 2 of 10): 10%";
        DefaultDownloadStatusTwoLbl = "Processing Changes: 0%";

        if (syncTableIndex <= (incrementalDBDownload.Count - 1))
        {
            syncTable st = (syncTable)incrementalDBDownload[syncTableIndex];
            if (st.SyncTable == "Category")
            {
                // For a Category entry, KeyValue is the report type, and SyncId limits the fetch
                // to changes after that id.
                await LoadChecklistsIncremental(syncTableIndex, 0, st.KeyValue, 0, st.SyncId);
                await LoadCategoryArchive(st.KeyValue, st.SyncId);
            }
            else if (st.SyncTable == "SubCategory")
            {
                await LoadSubCategoryArchive(syncTableIndex, st.KeyValue, st.SyncId);
            }
            else if (st.SyncTable == "Customer")
            {
                await LoadCompanyIncremental(syncTableIndex, st.SyncId);
                await LoadCustomerArchive(st.SyncId);
            }
            else
            {
                await LoadIncrementalDBDownload(syncTableIndex + 1);
            }
        }
        else
        {
            DefaultDownloadStatusOneLbl = "Progress (step 2 of 10): 20%";
            DefaultDownloadStatusTwoLbl = "Processing Changes: 100%";
            await LoadJobTypes();
        }
    }

    /// <summary>
    /// Fetches incremental checklist data for a report type. With cid 0 the reply is the category
    /// list, stored in catsObj and upserted. With any other cid it is that category's subcategory
    /// list. catIndex is passed along so the subcategory step knows which category comes next.
    /// </summary>
    private async Task LoadChecklistsIncremental(int syncTableIndex, int catIndex, string rpt, int cid, int syncId)
    {
        DefaultDownloadStatusOneLbl = "Progress (step 2 of 10): 15%";
        DefaultDownloadStatusTwoLbl = "Processing Changes: 50%";

        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters["uuid"] = _Variables.UUID;
        parameters["userid"] = _Variables.Userid;
        parameters["reporttype"] = rpt;
        parameters["catid"] = cid.ToString();
        parameters["syncId"] = syncId.ToString();

        string jsonData = await _RestService.PostWebServiceAsync(_Variables.GetSyncDomain() + "/loginserv.asmx/getinspectionlistsInc", parameters);

        if (cid == 0)
        {
            catsObj = null;
            catsObj = JsonConvert.DeserializeObject<List<wsCat>>(jsonData);
            await LoadChecklistsCatIncremental(syncTableIndex, cid);
        }
        else
        {
            List<wsSubCat> subCatsObj = null;
            subCatsObj = JsonConvert.DeserializeObject<List<wsSubCat>>(jsonData);
            await LoadChecklistsSubCatIncremental(syncTableIndex, catIndex, subCatsObj, cid);
        }
    }
    /// <summary>
    /// Deletes each archived category and all subcategories whose c matches it, in one transaction.
    /// It does not advance the walk, because LoadIncrementalDBDownload calls it after that walk has
    /// already been continued.
    /// </summary>
    private async Task LoadCategoryArchive(string rpt, int syncId)
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters["uuid"] = _Variables.UUID;
        parameters["userId"] = _Variables.Userid;
        parameters["reportType"] = rpt;
        parameters["accountId"] = _Variables.AccountID.ToString();
        parameters["syncId"] = syncId.ToString();

        string jsonData = await _RestService.PostWebServiceAsync(_Variables.GetSyncDomain() + "/loginserv.asmx/getCategoryArchive", parameters);

        List<CategoryArchive> CategoryArchiveObj = JsonConvert.DeserializeObject<List<CategoryArchive>>(jsonData);

        ArrayList queries = new ArrayList();
        foreach (CategoryArchive ca in CategoryArchiveObj)
        {
            queries.Add("DELETE FROM cat WHERE c = " + ca.CatId.ToString());
            queries.Add("DELETE FROM subcat WHERE c = " + ca.CatId.ToString());
        }
        if (queries.Count > 0)
        {
            await App.Database.ExecuteTrans(queries);
            queries = new ArrayList();
        }
    }

    /// <summary>
    /// Deletes archived subcategories by id, then advances the walk to the next sync entry.
    /// </summary>
    private async Task LoadSubCategoryArchive(int syncTableIndex, string rpt, int syncId)
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters["uuid"] = _Variables.UUID;
        parameters["userId"] = _Variables.Userid;
        parameters["reportType"] = rpt;
        parameters["accountId"] = _Variables.AccountID.ToString();
        parameters["syncId"] = syncId.ToString();

        string jsonData = await _RestService.PostWebServiceAsync(_Variables.GetSyncDomain() + "/loginserv.asmx/getSubCategoryArchive", parameters);

        List<SubCategoryArchive> SubCategoryArchiveObj = JsonConvert.DeserializeObject<List<SubCategoryArchive>>(jsonData);

        ArrayList queries = new ArrayList();
        foreach (SubCategoryArchive ca in SubCategoryArchiveObj)
        {
            queries.Add("DELETE FROM subcat WHERE s = " + ca.SubCatId.ToString());
        }
        if (queries.Count > 0)
        {
            await App.Database.ExecuteTrans(queries);
            queries = new ArrayList();
        }

        await LoadIncrementalDBDownload(syncTableIndex + 1);
    }

    /// <summary>
    /// Deletes archived companies by id in one transaction. Like the category archive, it does not
    /// advance the walk.
    /// </summary>
    private async Task LoadCustomerArchive(int syncId)
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters["uuid"] = _Variables.UUID;
        parameters["userId"] = _Variables.Userid;
        parameters["accountId"] = _Variables.AccountID.ToString();
        parameters["syncId"] = syncId.ToString();

        string jsonData = await _RestService.PostWebServiceAsync(_Variables.GetSyncDomain() + "/loginserv.asmx/getCustomerArchive", parameters);

        List<companyArchive> companyArchiveObj = JsonConvert.DeserializeObject<List<companyArchive>>(jsonData);


        ArrayList queries = new ArrayList();
        foreach (companyArchive ca in companyArchiveObj)
        {
            queries.Add("DELETE FROM company WHERE i = " + ca.CustomerId.ToString());
        }
        if (queries.Count > 0)
        {
            await App.Database.ExecuteTrans(queries);
            queries = new ArrayList();
        }
    }

    /// <summary>
    /// Upserts the categories in catsObj. A category id missing locally is inserted with the same
    /// defaults as a full download; an existing row has only n and s updated, so its local j, jc, m
    /// and i values are kept. It then walks subcategories from index 0, or goes to the next sync
    /// entry when there are no categories.
    /// </summary>
    private async Task LoadChecklistsCatIncremental(int syncTableIndex, int cid)
    {
        ArrayList queries = new ArrayList();
        foreach (wsCat cat in catsObj)
        {
            if ((await App.Database.QueryCatTable("SELECT * FROM cat WHERE c = ?", cat.c.ToString())).Count == 0)
            {
                queries.Add("INSERT INTO cat(c, n, r, j, jc, m, i, s) VALUES(" + cat.c.ToString() + ", '" + cat.cn.Replace("'", "''") + "', '" + cat.r.Replace("'", "''") + "', " + (-1).ToString() + ", " + (-1).ToString() + ", '', 'N'," + cat.cs + ")");
            }
            else
            {
                queries.Add("UPDATE cat SET n = '" + cat.cn.Replace("'", "''") + "', s = " + cat.cs + " WHERE c = " + cat.c.ToString());
            }
        }
        if (queries.Count > 0)
        {
            await App.Database.ExecuteTrans(queries);
            queries = new ArrayList();
        }

        if (catsObj.Count > 0)
        {
            await getInspectionSubCatsInc(syncTableIndex, 0);
        }
        else
        {
            await LoadIncrementalDBDownload(syncTableIndex + 1);
        }
    }

    /// <summary>
    /// Walks catsObj by index. Each category's subcategory fetch uses the local "SubCategory" sync
    /// id stored under the category's report type (the first match, or 0). For example, with three
    /// categories, indices 0, 1 and 2 are fetched, and index 3 is past Count - 1, so the next sync
    /// entry starts.
    /// </summary>
    private async Task getInspectionSubCatsInc(int syncTableIndex, int catIndex)
    {
        if (catIndex <= (catsObj.Count - 1))
        {
            wsCat cat = catsObj[catIndex];
            int syncId = 0;
            List<syncTable> stObj = await App.Database.QuerySyncTable("SELECT SyncTable, SyncId, AccountId, KeyValue " +
                                                            "FROM syncTable " +
                                                            "WHERE SyncTable = ? and KeyValue = ?", "SubCategory", cat.r);
            if (stObj.Count > 0)
            {
                syncId = stObj[0].SyncId;
            }
            await LoadChecklistsIncremental(syncTableIndex, catIndex, cat.r, cat.c, syncId);
        }
        else
        {
            await LoadIncrementalDBDownload(syncTableIndex + 1);
        }
    }

    /// <summary>
    /// Upserts one category's subcategories by s. New rows get the same local defaults as a full
    /// download, and existing rows have only n, st and nr updated. It then returns to the walk with
    /// the next category.
    /// </summary>
    private async Task LoadChecklistsSubCatIncremental(int syncTableIndex, int catIndex, List<wsSubCat> subCatsObj, int cid)
    {
        ArrayList queries = new ArrayList();
        foreach (wsSubCat subCat in subCatsObj)
        {
            if ((await App.Database.QuerySubCatTable("SELECT * FROM subcat WHERE s = ?", subCat.s.ToString())).Count == 0)
            {
                queries.Add(
                    "INSERT INTO subcat(s, c, n, i, j, jc, yb, nb, p, f, m, st, nr) VALUES(" +
                        subCat.s.ToString() + "," +
                        subCat.c.ToString() + "," +
                        "'" + subCat.sn.Replace("'", "''") +"'," +
                        "'N'," +
                        (-1).ToString() + "," +
                        (-1).ToString() + "," +
                        "'N'" + "," +
                        "'N'" + "," +
                        (0).ToString() + "," +
                        (0).ToString() + "," +
                        (0).ToString() + "," +
                        subCat.ss + "," +
                        "'" + subCat.nr.Replace("'", "''") + "')");
            }
            else
            {
                queries.Add("UPDATE subcat SET n = '" + subCat.sn.Replace("'", "''") + "', st = " + subCat.ss + ", nr = '" + subCat.nr.Replace("'", "''") + "' WHERE s = " + subCat.s.ToString());
            }
        }
        if (queries.Count > 0)
        {
            await App.Database.ExecuteTrans(queries);
            queries = new ArrayList();
        }
        await getInspectionSubCatsInc(syncTableIndex, catIndex + 1);
    }
    /// <summary>
    /// Fetches the companies changed after syncId and upserts them by i. An existing company has
    /// its name and u updated, and a new one is inserted. All statements go in one transaction, and
    /// then the walk moves to the next sync entry; the customer archive runs only after this call
    /// returns.
    /// </summary>
    private async Task LoadCompanyIncremental(int syncTableIndex, int syncId)
    {
        DefaultDownloadStatusOneLbl = "Progress (step 3 of 10): 20%";
        DefaultDownloadStatusTwoLbl = "Processing Companies: 0%";

        string jsonString = "";
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters["uuid"] = _Variables.UUID;
        parameters["userid"] = _Variables.Userid;
        parameters["syskey"] = "YOUR_SYSKEY";
        parameters["syncId"] = syncId.ToString();

        jsonString = await _RestService.PostWebServiceAsync(_Variables.GetSyncDomain() + "/loginserv.asmx/getcustomersInc", parameters);

        List<company> companyObj = null;
        companyObj = JsonConvert.DeserializeObject<List<company>>(jsonString.RemoveXmlElements());
        ArrayList queries = new ArrayList();
        foreach (company co in companyObj)
        {
            if ((await App.Database.QueryCompany("SELECT * FROM company WHERE i = ?", co.i.ToString())).Count == 0)
            {
                queries.Add("INSERT INTO company(i, n, u) VALUES(" + co.i.ToString() + ",'" + co.n.Replace("'", "''") + "'," + co.u.ToString() + ")");
            }
            else
            {
                queries.Add("UPDATE company SET n = '" + co.n.Replace("'", "''") + "', u = " + co.u.ToString() + " WHERE i = " + co.i.ToString());
            }
        }
        if (queries.Count > 0)
        {
            await App.Database.ExecuteTrans(queries);
            queries = new ArrayList();
        }
       

        await LoadIncrementalDBDownload(syncTableIndex + 1);

    }

}
