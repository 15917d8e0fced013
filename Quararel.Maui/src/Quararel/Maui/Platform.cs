using Syncfusion.Licensing;
using Microsoft.Maui.Networking;
using Quararel.Maui.Logging;
using Quararel.Maui.Services;

namespace Quararel.Maui
{
    public static class Platform
    {
        #region Variables

        public static bool IsInitialized { get; private set; }

        public static bool DisplayCrashReports { get; set; }

        public static bool ShouldBeAvailableOffline { get; set; }

        #endregion Variables

        #region Properties

        public static IDeviceInfoService DeviceService { get; set; }

        #endregion Properties

        #region Methods

        public static void Init()
        {
            // The key must be registered before any Syncfusion control is created, so this runs
            // first in Init.
            SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;

            // On Android 34 and above the connection is checked once at startup; below that, the
            // check runs only when connectivity changes.
            if (OperatingSystem.IsAndroidVersionAtLeast(34))
            {
                // The returned task is not awaited, so Init continues before the alert is shown.
                CheckInternetConnection();
            }
            else
            {
                Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
            }

#if ANDROID
            DeviceService = new Services.Android.DeviceInfoService_Droid();
#endif

            IsInitialized = true;
        }

        /// <summary>
        /// Async void so it can serve as an event handler; an exception thrown here is not returned
        /// to the caller.
        /// </summary>
        private static async void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            await CheckInternetConnection(e.NetworkAccess);
        }

        public static Task CheckInternetConnection()
        {
            return CheckInternetConnection(Connectivity.NetworkAccess);
        }

        /// <summary>
        /// Warns only when offline use is off and access is anything other than full Internet,
        /// including constrained or unknown access.
        /// </summary>
        public static async Task CheckInternetConnection(NetworkAccess networkAccess)
        {
            if (!ShouldBeAvailableOffline && networkAccess != NetworkAccess.Internet)
            {
                DialogService dialogService = new();

                try
                {
                    await dialogService.DisplayAlert("Internet Connection Required", "This app requires an internet connection. Please restore your connection and open the app again.", "OK");
                }
                catch { }
            }
        }

        private static void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            FileLogger.LogException(e.Exception);
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject may not be an Exception, in which case null is passed to the logger.
            FileLogger.LogException(e.ExceptionObject as Exception);
        }

        #endregion Methods
    }
}
