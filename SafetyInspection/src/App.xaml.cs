/*
 * Bootstraps the MAUI application. The constructor registers services in Splat's locator as lazy
 * singletons, initializes a platform library, loads components, merges a style dictionary chosen
 * by screen size, and sets the shell as the main page. Services are registered first so that later
 * code, and the lazily opened static Database, can resolve them. Any 401 handling wired into the
 * REST service logs the user out, shows an alert and routes to the login page.
 */
using Microsoft.Maui.Controls;
using SafetyInspection.Models;
using SafetyInspection.Services;
using SafetyInspection.Services.Identity;
using SafetyInspection.Services.Dialogs;
using System;
using System.Windows.Input;
using Splat;
using SafetyInspection.Services.Routing;
using System.IO;
using Microsoft.Maui.Devices;

namespace SafetyInspection;

public partial class App : Application
{
    #region Constant Fields

    /// <summary>
    /// Limits in device-independent units; a display counts as small only if it is within both of
    /// them.
    /// </summary>
    private const int _SmallWidthResolution = 480;
    private const int _SmallHeightResolution = 768;

    #endregion

    #region Properties

    public static Database Database
    {
        get
        {
            if (_Database == null)
            {
                // Only runs on first access, so IVariables must already be registered, which the
                // constructor does before anything else.
                var variables = Locator.Current.GetService<IVariables>();

                // iOS joins folder and file with Path.Combine. Other platforms concatenate the
                // strings, so there the folder path must already end with a separator.
                if (DeviceInfo.Platform.ToString() == "iOS")
                {
                    if (File.Exists(Path.Combine(variables.GetDatabasePath(), variables.GetDatabaseFileName())))
                    {
                        _Database = new Database(Path.Combine(variables.GetDatabasePath(), variables.GetDatabaseFileName()));
                    }
                    else
                    {
                        // Creates the folder before the database file is opened in it.
                        // CreateDirectory does nothing if the folder already exists.
                        Directory.CreateDirectory(variables.GetDatabasePath());
                        _Database = new Database(Path.Combine(variables.GetDatabasePath(), variables.GetDatabaseFileName()));
                    }
                }
                else
                {
                    if (File.Exists(variables.GetDatabasePath() + variables.GetDatabaseFileName()))
                    {
                        _Database = new Database(variables.GetDatabasePath() + variables.GetDatabaseFileName());
                    }
                    else
                    {
                        Directory.CreateDirectory(variables.GetDatabasePath());
                        _Database = new Database(variables.GetDatabasePath() + variables.GetDatabaseFileName());
                    }
                }
            }
            return _Database;
        }
    }

    private static Database _Database;

    #endregion

    public App()
    {
        // Initialize dependency injection.
        InitializeDi();

        Quararel.Maui.Platform.Init();
        Quararel.Maui.Platform.ShouldBeAvailableOffline = true;

        InitializeComponent();

        LoadStyles();

        MainPage = new AppShell();
        OnMainPageCreated();
    }

    partial void OnMainPageCreated();

    /// <summary>
    /// Each read builds a new Command. A null parameter falls back to the session-expired message.
    /// </summary>
    public ICommand UnauthorizedRequestCommand => new Command<string>(x =>
    {
        x ??= "Your session has expired. Please log back in.";

        HandleUnauthorizedRequest(x);
    });

    /// <summary>
    /// Logout runs before the alert. Navigation to the login route waits until the alert is
    /// dismissed.
    /// </summary>
    private async void HandleUnauthorizedRequest(string message)
    {
        var variables = Locator.Current.GetService<IVariables>();
        variables.Logout();

        var dialogService = Locator.Current.GetService<IDialogService>();
        await dialogService.DisplayAlert("Unauthorized", message, "OK");

        var routeService = Locator.Current.GetService<IRoutingService>();
        await routeService.NavigateTo("login");
    }
    private void InitializeDi()
    {
        Locator.CurrentMutable.RegisterLazySingleton<IVariables>(() => new Variables());
        // The REST service gets the unauthorized command, so failed authorization in requests goes
        // through HandleUnauthorizedRequest.
        Locator.CurrentMutable.RegisterLazySingleton<IRestService>(() => new RestService(null, UnauthorizedRequestCommand));
        Locator.CurrentMutable.RegisterLazySingleton<IRoutingService>(() => new ShellRoutingService());
        Locator.CurrentMutable.RegisterLazySingleton<IIdentityService>(() => new IdentityService(null, null, null));
        Locator.CurrentMutable.RegisterLazySingleton<IDialogService>(() => new FormsDialogService());
        Locator.CurrentMutable.RegisterLazySingleton<Quararel.Maui.Logging.ISentryLogger>(() => new Quararel.Maui.Logging.SentryLogger());
        Locator.CurrentMutable.RegisterLazySingleton<Quararel.Maui.Logging.ISegmentLogger>(() => new Quararel.Maui.Logging.SegmentLogger("<SEGMENT_WRITE_KEY>"));
    }

    private void LoadStyles()
    {
        // Exactly one size-specific dictionary is merged. The choice is made once, at startup.
        if (IsASmallDevice())
        {
            dictionary.MergedDictionaries.Add(DevicesStyleSmall.SharedInstance);
        }
        else
        {
            dictionary.MergedDictionaries.Add(DevicesStyleGeneral.SharedInstance);
        }
    }

    public static bool IsASmallDevice()
    {
        var displayInfo = DeviceDisplay.MainDisplayInfo;
        int width = (int)displayInfo.Width;
        int height = (int)displayInfo.Height;
        // Density is kept as a double, so fractional densities such as 2.625 or values below 1
        // are used as reported.
        double density = displayInfo.Density;
        // Physical pixels are turned into device-independent units by dividing by the density:
        // a 1080 x 1920 display at density 3 gives 360 x 640 and counts as small.
        var widthBasedOnDensity = width / density;
        var heightBasedOnDensity = height / density;

        // Both scaled dimensions must pass. For example, 1440 x 2560 at density 3 gives 480 x
        // 853.3; the width passes but the height exceeds 768, so the general styles apply.
        return widthBasedOnDensity <= _SmallWidthResolution &&
            heightBasedOnDensity <= _SmallHeightResolution;
    }

    /// <summary>
    /// Lifecycle hooks are left empty, so start, sleep and resume add no behavior of their own.
    /// </summary>
    protected override void OnStart()
    {
    }

    protected override void OnSleep()
    {
    }

    protected override void OnResume()
    {
    }
}
