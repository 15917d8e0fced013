/*
 * Code-behind for a login page that also hosts download and sync sections, switched by three tab
 * buttons and stacked layouts. The constructor creates the bound collections, builds the XAML,
 * resolves services from the Splat locator, styles the page for the ValvoToEHS build and attaches
 * tap handlers to labels and images. The page exposes its own bindable state through SetProperty,
 * which raises PropertyChanged only when a value actually changes. The logout handler resets the
 * form, shows a confirmation, and for Apps.Single may navigate to LandingPage depending on a REST
 * check.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Xaml;
using SafetyInspection.Models;
using SafetyInspection.Models.ApiArchive;
using SafetyInspection.Services;
using SafetyInspection.Services.Dialogs;
using ObdaRix.Models;
using Sentry;
using Quararel.Maui.Controls;
using Quararel.Maui.Logging;
using Newtonsoft.Json;
using Quararel.Maui.Models;
using Quararel.Maui.Models.Enums;
using SafetyInspection.Helpers;
using Microsoft.Maui.Platform;
using SQLite;
using Microsoft.Maui.Graphics;
using Syncfusion.Maui.Picker;
using System.Collections.Immutable;
using System.Data.Common;
using Image = Microsoft.Maui.Controls.Image;
using Microsoft.Maui.ApplicationModel;
using SafetyInspection.Services.Routing;
using System.Net.Http.Headers;
using System.Diagnostics.Metrics;
using System.Collections;
using Splat;

namespace SafetyInspection.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class LoginPage : ContentPage
{
    /// <summary>
    /// Services resolved from Locator.Current in the constructor. They are assigned after
    /// InitializeComponent, so nothing that runs during component setup can use them.
    /// </summary>
    private readonly IVariables _Variables;
    private readonly IRestService _RestService;
    private readonly IDialogService _DialogService;
    private readonly IRoutingService _Routing;
    private readonly ISentryLogger _CrashReporting;
    /// <summary>
    /// Backing field for IsShowBusy, changed only through SetProperty so bound views get notified.
    /// </summary>
    private bool _IsShowBusy;

    /// <summary>
    /// Static, so the flag is shared by every LoginPage instance rather than held per page.
    /// </summary>
    public static bool ShowSync { get; set; } = false;

    public bool IsShowBusy
    {
        get => _IsShowBusy;
        set => SetProperty(ref _IsShowBusy, value);
    }

    /// <summary>
    /// Compares with the default equality comparer and returns false without notifying when the
    /// value is unchanged. For example, setting IsShowBusy to true while it is already true leaves
    /// the field alone, skips onChanged and raises no PropertyChanged. CallerMemberName fills
    /// propertyName with the calling property's name, so each wrapper raises its own name.
    /// </summary>
    protected bool SetProperty<T>(ref T backingStore, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = "", Action onChanged = null)
    {
        if (EqualityComparer<T>.Default.Equals(backingStore, value))
            return false;

        backingStore = value;
        onChanged?.Invoke();
        OnPropertyChanged(propertyName);
        return true;
    }

    /// <summary>
    /// The property is registered under the name of QuararelCheckbox.CheckboxColor, so the name
    /// matches the checkbox property it is bound to.
    /// </summary>
    public static readonly BindableProperty CheckboxColorProperty =
        BindableProperty.Create(propertyName: nameof(QuararelCheckbox.CheckboxColor),
                                returnType: typeof(CheckboxColor),
                                declaringType: typeof(LoginPage));

    /// <summary>
    /// Stored in the bindable-property system through GetValue and SetValue rather than in a field,
    /// so XAML can bind to or style it like any BindableProperty.
    /// </summary>
    public CheckboxColor CheckboxColor
    {
        get => (CheckboxColor)GetValue(CheckboxColorProperty);
        set => SetValue(CheckboxColorProperty, value);
    }

    private string _MasterAccountsTitle;
    public string MasterAccountsTitle
    {
        get => _MasterAccountsTitle;
        set => SetProperty(ref _MasterAccountsTitle, value);
    }

    private DropDownListItem _SelectedMasterAccount;
    public DropDownListItem SelectedMasterAccount
    {
        get => _SelectedMasterAccount;
        set => SetProperty(ref _SelectedMasterAccount, value);
    }

    /// <summary>
    /// Get-only and created once in the constructor. Callers change the contents, never the
    /// instance, so bindings keep pointing at the same collection.
    /// </summary>
    public ObservableCollection<DropDownListItem> MasterAccounts { get; }

    /// <summary>
    /// Remains null until the very end of the constructor, so nothing that runs earlier in the
    /// constructor can use it.
    /// </summary>
    private TranslateExtension _translate;

    private RadioButtonListItem _SelectedDownloadType;
    public RadioButtonListItem SelectedDownloadType
    {
        get => _SelectedDownloadType;
        set => SetProperty(ref _SelectedDownloadType, value);
    }

    public ObservableCollection<RadioButtonListItem> DownloadType { get; }

    private string _DefaultDownloadStatusOneLbl = "";
    public string DefaultDownloadStatusOneLbl
    {
        get => _DefaultDownloadStatusOneLbl;
        set => SetProperty(ref _DefaultDownloadStatusOneLbl, value);
    }

    private string _DefaultDownloadStatusTwoLbl = "";
    public string DefaultDownloadStatusTwoLbl
    {
        get => _DefaultDownloadStatusTwoLbl;
        set => SetProperty(ref _DefaultDownloadStatusTwoLbl, value);
    }

    private string _ExistingInspectionsDownloadStatusOneLbl = "";
    public string ExistingInspectionsDownloadStatusOneLbl
    {
        get => _ExistingInspectionsDownloadStatusOneLbl;
        set => SetProperty(ref _ExistingInspectionsDownloadStatusOneLbl, value);
    }

    private string _ExistingInspectionsDownloadStatusTwoLbl = "";
    public string ExistingInspectionsDownloadStatusTwoLbl
    {
        get => _ExistingInspectionsDownloadStatusTwoLbl;
        set => SetProperty(ref _ExistingInspectionsDownloadStatusTwoLbl, value);
    }

    private string _ExistingInspectionsDownloadStatusThreeLbl = "";
    public string ExistingInspectionsDownloadStatusThreeLbl
    {
        get => _ExistingInspectionsDownloadStatusThreeLbl;
        set => SetProperty(ref _ExistingInspectionsDownloadStatusThreeLbl, value);
    }

    private bool _ClearInspectionsIsVisible;
    public bool ClearInspectionsIsVisible
    {
        get => _ClearInspectionsIsVisible;
        set => SetProperty(ref _ClearInspectionsIsVisible, value);
    }

    private bool _AutoCropIsChecked;
    public bool AutoCropIsChecked
    {
        get => _AutoCropIsChecked;
        set => SetProperty(ref _AutoCropIsChecked, value);
    }

    /// <summary>
    /// Counters set to 0 here; no shown code reads or changes them.
    /// </summary>
    private int _DownloadDefaultStarted = 0;
    private int _DownloadInspectionsStarted = 0;
    private ArrayList checklistArrayList = new ArrayList();
    private ArrayList incrementalDBDownload = new ArrayList();
    private List<wsCat> catsObj;

    private ArrayList jobsArrayList = new ArrayList();

    private DropDownListItem _SelectedJobToSync;
    public DropDownListItem SelectedJobToSync
    {
        get => _SelectedJobToSync;
        set => SetProperty(ref _SelectedJobToSync, value);
    }

    /// <summary>
    /// Like the other collections, it is allocated before InitializeComponent, so a binding
    /// resolved while the XAML is built finds an empty collection rather than null.
    /// </summary>
    public ObservableCollection<DropDownListItem> JobsToSync { get; }

    public ObservableCollection<DropDownListItem> Languages { get; }

    private string _SyncInspectionStatusOneLbl = "";
    public string SyncInspectionStatusOneLbl
    {
        get => _SyncInspectionStatusOneLbl;
        set => SetProperty(ref _SyncInspectionStatusOneLbl, value);
    }

    /// <summary>
    /// Nullable strings that start as empty, not null.
    /// </summary>
    private string? _SyncLog = "";
    private string? JobToSync = "";

    private DropDownListItem _SelectedLanguage;
    public DropDownListItem SelectedLanguage
    {
        get => _SelectedLanguage;
        set => SetProperty(ref _SelectedLanguage, value);
    }

    private string _PreferedLanguage;
    public string PreferedLanguage
    {
        get => _PreferedLanguage;
        set => SetProperty(ref _PreferedLanguage, value);
    }

    private int _Syncing = 0;

    public LoginPage()
	{
        // Hides the navigation bar for this page. The page is pushed onto a NavigationPage stack
        // elsewhere, and this call keeps it full-screen.
        NavigationPage.SetHasNavigationBar(this, false);
        MasterAccounts = new ObservableCollection<DropDownListItem>();
        DownloadType = new ObservableCollection<RadioButtonListItem>();
        JobsToSync = new ObservableCollection<DropDownListItem>();
        Languages = new ObservableCollection<DropDownListItem>();

        // Builds the XAML-defined elements; every named control used below (AppVersionLbl,
        // LogoutLbl and the others) exists only after this call.
        InitializeComponent();

        _Variables = Locator.Current.GetService<IVariables>();
        _RestService = Locator.Current.GetService<IRestService>();
        _DialogService = Locator.Current.GetService<IDialogService>();
        _Routing = Locator.Current.GetService<IRoutingService>();
        _CrashReporting = Locator.Current.GetService<ISentryLogger>();

        SetElementSize();
        SetDownloadType();

        // Reads the version from the static Variables type, not from the injected _Variables
        // instance.
        AppVersionLbl.Text = Variables.AppVersion + " " + Variables.BuildVersion;

        // The ValvoToEHS build uses the purple checkbox and the blue button background; every
        // other build uses the default checkbox and the green background.
        CheckboxColor = _Variables.IsValvoToEHS ? CheckboxColor.Purple : CheckboxColor.Default;
        
        // Chooses the button background by build: "#4c84fc" for ValvoToEHS, "#0A9C4A" otherwise.
        OnlineOfflineBtn.Background = _Variables.IsValvoToEHS ? Color.FromArgb("#4c84fc") : Color.FromArgb("#0A9C4A");

        // The language picker starts hidden; it is not made visible anywhere in this constructor.
        LanguageStack.IsVisible = false;

        LogoutLbl.GestureRecognizers.Add(new TapGestureRecognizer
        {
            Command = new Command(async () =>
            {
                // Starts the logout and then immediately resets the UI to the logged-out form:
                // account-only controls hidden, credentials cleared, login stack shown.
                PerformUserLogout();
                LoggedInAsLbl.Text = "";
                LogoutLbl.IsVisible = false;
                deleteAccountBtn.IsVisible = false;
                MasterAccountStack.IsVisible = false;
                FormsLoginStack.IsVisible = true;
                EmailEntry.Text = "";
                PasswordEntry.Text = "";
                AutoCropPhotosStack.IsVisible = false;
                LoginStackLayout.IsVisible = true;
                // Reset password is offered only for Apps.Unified, and create account for every
                // other app, so exactly one of the two labels shows after logout.
                ResetPasswordLabel.IsVisible = _Variables.SelectedApp == (int)Apps.Unified;
                // The login-assistance link is shown after logout for every app, unlike the reset
                // and create labels above.
                LoginAssistanceLabel.IsVisible = true;
                CreateAccountLabel.IsVisible = !(_Variables.SelectedApp == (int)Apps.Unified);
                // The success alert is shown before the language reset and the account-flow check,
                // so it appears even when the page then navigates away.
                _DialogService.DisplayAlert(ObdaRix.Resources.AppResources.NotificationAlertTitle, ObdaRix.Resources.AppResources.LogoutSuccessMsg, ObdaRix.Resources.AppResources.BtnOkay);

                // The language list is filled only for PreQuest (OnAppearing), so Apps.Single finds
                // it empty here; Single throws if the list holds no item, or more than one, whose
                // Value equals the current culture's two-letter code.
                if (_Variables.SelectedApp == (int)Apps.Single && Languages.Count > 0)
                {
                    SelectedLanguage = Languages.Single(p => p.Value == System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName);
                }

                // The account-creation check is only made for Apps.Single.
                if (_Variables.SelectedApp == (int)Apps.Single &&
                    await _RestService.IsNewInspectionsAccountCreationFlow()
                )
                {

                    // Auth is reset only on the branch that goes back to LandingPage; other apps
                    // keep their current auth mode after logout.
                    _Variables.Auth = DBAuth.None; //reset the default auth mode after logout
                    Application.Current.MainPage.Navigation.PushAsync(new LandingPage());
                }
            })
        });

        // Tapping the eye image calls RevealPassword, which handles the password entry's
        // visibility.
        RevealPasswordImg.GestureRecognizers.Add(new TapGestureRecognizer
        {
            Command = new Command(() =>
            {
                RevealPassword();
            })
        });

        // Tapping the label calls ResetPasswordHttp; the label is visible only for Apps.Unified
        // after logout.
        ResetPasswordLabel.GestureRecognizers.Add(new TapGestureRecognizer
        {
            Command = new Command(() =>
            {
                ResetPasswordHttp();
            })
        });

        // Pushes LoginAssistance with false as its argument and awaits the navigation.
        LoginAssistanceLabel.GestureRecognizers.Add(new TapGestureRecognizer
        {
            Command = new Command(async () =>
            {
                await Application.Current.MainPage.Navigation.PushAsync(new LoginAssistance(false));
            })
        });

        // Opens RegistrationPage; its label is shown after logout for every app except
        // Apps.Unified.
        CreateAccountLabel.GestureRecognizers.Add(new TapGestureRecognizer
        {
            Command = new Command(async () =>
            {
                await Application.Current.MainPage.Navigation.PushAsync(new RegistrationPage());
            })
        });

        // The three help labels each show a fixed localized message with the same title and OK
        // button, and change no state.
        DownloadHelpLbl.GestureRecognizers.Add(new TapGestureRecognizer
        {
            Command = new Command(() =>
            {
                _DialogService.DisplayAlert(ObdaRix.Resources.AppResources.NotificationAlertTitle, ObdaRix.Resources.AppResources.DefaultDatabaseSectionMsg, ObdaRix.Resources.AppResources.BtnOkay);
            })
        });

        DownloadTypeHelpLbl.GestureRecognizers.Add(new TapGestureRecognizer
        {
            Command = new Command(() =>
            {
                _DialogService.DisplayAlert(ObdaRix.Resources.AppResources.NotificationAlertTitle, ObdaRix.Resources.AppResources.FullIncrementalDownloadMsg, ObdaRix.Resources.AppResources.BtnOkay);
            })
        });

        DownloadInspHelpLbl.GestureRecognizers.Add(new TapGestureRecognizer
        {
            Command = new Command(() =>
            {
                _DialogService.DisplayAlert(ObdaRix.Resources.AppResources.NotificationAlertTitle, ObdaRix.Resources.AppResources.DownloadExistingInspectionsMsg, ObdaRix.Resources.AppResources.BtnOkay);
            })
        });

        // Tapping the inspections label calls SendSynclogHttp, so the tab label also acts as a
        // trigger for that call.
        InspectionsLbl.GestureRecognizers.Add(new TapGestureRecognizer
        {
            Command = new Command(() =>
            {
                SendSynclogHttp();
            })
        });
        // Created last, after every gesture is attached.
        _translate = new TranslateExtension();
    }

    /// <summary>
    /// Switches the visible section to Sync by hand: the Sync button gets the grey "#C9C9C9"
    /// background, and Account and Download get white ("#fff" is three-digit shorthand for white).
    /// Their layouts are hidden, and only SyncLayout stays visible.
    /// </summary>
    public void ShowTheSyncTab()
    {
        // Each tab is a button-and-layout pair, so switching means changing both of them. Hiding
        // only the layout would leave the previous tab's button still highlighted.
        AccountBtn.Background = Color.FromArgb("#fff");
        LoginStackLayout.IsVisible = false;

        DownloadBtn.Background = Color.FromArgb("#fff");
        DownloadLayout.IsVisible = false;

        SyncBtn.Background = Color.FromArgb("#C9C9C9");
        // Shown last, after the other two layouts have been hidden.
        SyncLayout.IsVisible = true;
    }
}
