/*
 * Android start-up for the library, called from the main activity. Init starts Sentry reporting
 * when a DSN is given and shows any logged crash report if the shared platform flag asks for it.
 * It then initializes NativeMedia with the activity and copies values from a titanium.xml
 * shared-preferences file into Xamarin.Essentials Preferences before setting IsInitialized. The
 * activity must forward OnActivityResult here so NativeMedia can finish the requests it started.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Java.IO;
using NativeMedia;
using Sentry;
using Quararel.Xamarin.Logging;
using Xamarin.Essentials;
using Xamarin.Forms.Platform.Android;
using Xml = System.Xml;
using Linq = System.Xml.Linq;
using XamarinEssentials = Xamarin.Essentials;
using Application = Android.App.Application;
using Color = Android.Graphics.Color;

namespace Quararel.Xamarin.Android
{
    public static class Platform
    {
        /// <summary>
        /// Becomes true only after every Init step, including the awaited migration, has finished;
        /// it stays false if an earlier step throws.
        /// </summary>
        public static bool IsInitialized { get; private set; }



        public static async Task Init(global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity activity, Bundle savedInstanceState, string sentryDsn = null)
        {
            // A null, empty or whitespace DSN skips Sentry setup entirely.
            if (!string.IsNullOrWhiteSpace(sentryDsn)) {
                SentryXamarin.Init(options =>
                {
                    options.Dsn = sentryDsn;
                    options.Debug = false; //set to true, it will give you more information where it fails
                    // A rate of 1.0 samples every transaction for tracing.
                    options.TracesSampleRate = 1.0;
                    options.AddXamarinFormsIntegration();
                });
            }

            if (Quararel.Xamarin.Platform.DisplayCrashReports)
            {
                DisplayCrashReport(activity);
            }

            global::NativeMedia.Platform.Init(activity, savedInstanceState);

            await MigrateAppceleratorSettings();

            IsInitialized = true;
        }

        public static void OnActivityResult(int requestCode, Result resultCode, Intent intent)
        {
            // Only results that NativeMedia recognises as its own are handed on; any other result
            // is ignored here.
            if (global::NativeMedia.Platform.CheckCanProcessResult(requestCode, resultCode, intent))
            {
                global::NativeMedia.Platform.OnActivityResult(requestCode, resultCode, intent);
            }
        }

        private static async Task MigrateAppceleratorSettings()
        {
            string path = "/data/data/" + AppInfo.PackageName + "/shared_prefs/titanium.xml";
            if (!System.IO.File.Exists(path))
                return; //no file to transfer

            // Starts true and flips to false only if opening or parsing throws, so the file is
            // deleted only after a full pass and a failed migration is tried again on the next
            // start. Values copied before a failure stay in Preferences.
            bool doneWithFile = true;
            System.IO.FileStream file = null;
            // The token comes from a fresh source that nothing cancels, so the load is never cut
            // short.
            var ctsToken = new System.Threading.CancellationTokenSource().Token; //prepare cancellation token
            try
            {
                file = System.IO.File.OpenRead(path);
                // DTDs are ignored, no resolver is used, whitespace nodes are skipped, and Async
                // must be on for LoadAsync to read through this reader.
                var settings = new Xml.XmlReaderSettings { DtdProcessing = Xml.DtdProcessing.Ignore, XmlResolver = null, IgnoreWhitespace = true, Async = true };
                var doc = await Linq.XDocument.LoadAsync(Xml.XmlReader.Create(file, settings), Linq.LoadOptions.None, ctsToken);
                // The expected layout is a root map element whose children are typed entries, each
                // carrying a name attribute.
                var root = doc.Element("map");
                var properties = root.Elements();
                foreach (Linq.XElement property in properties)
                {
                    var name = property.Attribute("name").Value;
                    // String entries copy their element text. Int entries store their value
                    // attribute only when it parses as an integer. Any other element name is
                    // skipped.
                    if (property.Name == "string")
                    {
                        var value = property.Value;
                        Preferences.Set(name, value);
                    }
                    else if (property.Name == "int")
                    {
                        if (int.TryParse(property.Attribute("value").Value, out var intValue) == true)
                            Preferences.Set(name, intValue);
                    }
                }

            }
            catch
            {
                file?.Close();
                file?.Dispose();
                doneWithFile = false;
            }

            try
            {
                if (doneWithFile == true)
                {
                    // Deletion errors are swallowed, so a failed delete never stops start-up.
                    System.IO.File.Delete(path);
                }
            }
            catch
            {
                //we tried to delete but something happened a file could still be open
            
            }
        }

        private static void DisplayCrashReport(global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity activity)
        {
            // The dialog appears only when the error log holds non-whitespace text. Clear empties
            // the log, while Close leaves it, so the report shows again on the next start.
            var error = FileLogger.GetErrorLogs();
            if (!string.IsNullOrWhiteSpace(error))
            {
                new AlertDialog.Builder(activity)
                    .SetPositiveButton("Clear", (sender, args) =>
                    {
                        FileLogger.ClearErrorLogs();
                    })
                    .SetNegativeButton("Close", (sender, args) =>
                    {
                    })
                    .SetMessage(error)
                    .SetTitle("Crash Report")
                    .Show();
            }
        }
    }
}
