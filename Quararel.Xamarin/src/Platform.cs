/*
 * Sets up app-wide hooks at startup: Init registers a license, sends unhandled and unobserved task
 * exceptions to the file logger, and subscribes to connectivity changes. Each connectivity change,
 * or a direct call, passes a network access value to CheckInternetConnection. That method shows an
 * alert only when offline use is not allowed and access is anything other than full internet.
 */
using System;
using System.Threading.Tasks;

namespace Quararel.Xamarin
{
    using System;
    using global::Xamarin.Essentials;

    public static class Platform
    {

        public static bool IsInitialized { get; private set; }
        public static bool DisplayCrashReports { get; set; } = false;
        public static bool ShouldBeAvailableOffline { get; set; }

        public static void Init()
        {
            Syncfusion.Licensing.SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");

            // Neither handler calls SetObserved or otherwise changes the event arguments; both
            // only log the exception.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;

            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;

            IsInitialized = true;
        }

        private static async void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            await Platform.CheckInternetConnection(e.NetworkAccess);
        }

        public static Task CheckInternetConnection() => CheckInternetConnection(Connectivity.NetworkAccess);

        public static async Task CheckInternetConnection(NetworkAccess networkAccess)
        {
            // For example, with offline use disallowed, ConstrainedInternet or Local access still
            // shows the alert, because only NetworkAccess.Internet skips it.
            if (ShouldBeAvailableOffline == false && networkAccess != NetworkAccess.Internet)
            {
                var dialogService = new Services.DialogService();
                try
                {
                    await dialogService.DisplayAlert("Internet Connection Required", "This app requires an internet connection. Please restore your connection and open the app again.", "OK");
                }
                catch { }
            }
        }

        private static void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            Logging.FileLogger.LogException(e.Exception);
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is typed as object, so a non-Exception value becomes null here
            // before reaching the logger.
            Logging.FileLogger.LogException(e.ExceptionObject as Exception);
        }
    }

    public class Constants
    {
        public const string languageKeyName = "UserPreferedLanguage";
    }
}
