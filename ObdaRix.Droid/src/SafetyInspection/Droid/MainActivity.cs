/*
 * Hosts the Xamarin.Forms app on Android: it pins the font scale and portrait orientation, starts
 * the Quararel crash-reporting platform, then Xamarin.Essentials and Forms, and loads App.
 * Permission and activity results are passed on to the libraries that wait for them, and on
 * Android 13 or later storage read/write requests are reported as granted first. A private helper
 * copies string and int entries from a shared-preferences XML file into Essentials Preferences and
 * deletes the file only when the copy raised no exception.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Plugin.Media;
using Quararel.Xamarin.Android;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace SafetyInspection.Droid
{
    [Activity(MainLauncher = false,Label = "ObdaRix", Icon = "@mipmap/icon",Theme = "@style/MainTheme",ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize)]
    public class MainActivity : FormsAppCompatActivity
    {
        /// <summary>
        /// Order matters here: font metrics and orientation are set before base.OnCreate, and the
        /// Quararel init is awaited before Essentials and Forms are initialized and App is loaded.
        /// </summary>
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            initFontScale();
            Quararel.Xamarin.Platform.DisplayCrashReports = true;
            RequestedOrientation = ScreenOrientation.Portrait;
            base.OnCreate(savedInstanceState);
            await Quararel.Xamarin.Android.Platform.Init(this, savedInstanceState, "https://examplePublicKey@o0.ingest.sentry.io/0");

            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Xamarin.Forms.Forms.Init(this, savedInstanceState);
            LoadApplication(new App());
        }

        /// <summary>
        /// Pins the font scale to 1 so the system text-size setting does not enlarge text; with
        /// density 2.75, ScaledDensity becomes 1 × 2.75 = 2.75, so sp and dp measure the same.
        /// </summary>
        private void initFontScale()
        {
            var configuration = Resources.Configuration;
            configuration.FontScale = 1;

            var metrics = new DisplayMetrics();
            WindowManager.DefaultDisplay.GetMetrics(metrics);
            metrics.ScaledDensity = configuration.FontScale * metrics.Density;
            // Uses the device's stable density instead of any user display-size override.
            configuration.DensityDpi = DisplayMetrics.DensityDeviceStable;
            BaseContext.ApplicationContext.CreateConfigurationContext(configuration);
            BaseContext.Resources.DisplayMetrics.SetTo(metrics);
        }
        
        /// <summary>
        /// On Android 13 or later, storage permissions are rewritten to Granted before any handler
        /// sees them.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions,[GeneratedEnum] Permission[] grantResults)
        {
            if (DeviceInfo.Version.Major >= 13)
            {
                if (permissions.Where(p  => p.Equals(Android.Manifest.Permission.WriteExternalStorage)).Any() 
                    || permissions.Where(p => p.Equals(Android.Manifest.Permission.ReadExternalStorage)).Any())
                {
                    // Example: permissions [ReadExternalStorage, Camera] with results [Denied,
                    // Granted] becomes [Granted, Granted]; other entries keep their results.
                    int indexForWrite = Array.IndexOf(permissions, Android.Manifest.Permission.WriteExternalStorage);
                    int indexForRead = Array.IndexOf(permissions, Android.Manifest.Permission.ReadExternalStorage);
                    
                    if (indexForWrite != -1 && indexForWrite < permissions.Length)
                    {
                        grantResults[indexForWrite] = Permission.Granted;
                    }
                    
                    if (indexForRead != -1 && indexForRead < permissions.Length)
                    {
                        grantResults[indexForRead] = Permission.Granted;
                    }
                }
            }
            
            // Essentials must receive the result to complete its pending permission request.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Keeps Essentials' tracking of the current activity up to date.
            Xamarin.Essentials.Platform.OnResume();
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            // Quararel gets the activity result before the base class handles it.
            Quararel.Xamarin.Android.Platform.OnActivityResult(requestCode, resultCode, data);
            base.OnActivityResult(requestCode, resultCode, data);
        }

        /// <summary>
        /// Copies settings from the titanium.xml shared-preferences file into Essentials
        /// Preferences, then deletes that file.
        /// </summary>
        private static async Task MigrateAppceleratorSettings()
        {
            String titaniumFilePath = "/data/data/" + Xamarin.Essentials.AppInfo.PackageName + "/shared_prefs/titanium.xml";
            if (!System.IO.File.Exists(titaniumFilePath)) return;
            Boolean doneWithFile = true;
            System.IO.FileStream file = null;
            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
            CancellationToken cancellationToken = cancellationTokenSource.Token;
            try
            {
                file = System.IO.File.OpenRead(titaniumFilePath);
                XDocument preferences = await XDocument.LoadAsync(file, LoadOptions.None, cancellationToken);
                // Expects a root map element; children look like <string name="k">v</string> or
                // <int name="k" value="5"/>, and other element types are skipped.
                foreach (XElement e in preferences.Element("map").Elements())
                {
                    String key = e.Attribute("name").Value;
                    if (e.Name == "string")
                    {
                        String value = e.Value;
                        Xamarin.Essentials.Preferences.Set(key, value);
                    }
                    else if(e.Name == "int")
                    {
                        String value = e.Attribute("value").Value;
                        // A non-numeric value leaves that key unmigrated without failing the rest.
                        if(Int32.TryParse(value, out int intValue))
                        {
                            Xamarin.Essentials.Preferences.Set(key, intValue);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                file?.Close();
                file?.Dispose();
                // Any exception, such as malformed XML or a missing name attribute, keeps the file
                // so it is not deleted.
                doneWithFile = false;
            }
            //If migration was successful, delete the titanium preferences file:
            try
            {
                if (doneWithFile)
                {
                    System.IO.File.Delete(titaniumFilePath);
                }
            }
            catch (Exception e)
            {
                //This exception isn't too important to do anything...
            }
        }
    }
}
