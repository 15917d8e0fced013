/*
 * Android IFileHelper: documents live in the app's external files directory, found through the
 * application context, and resources resolve against the packaged asset folder URL.
 */
using Quararel.Xamarin.Controls;

namespace Quararel.Xamarin.Android
{
    public class FileHelper : IFileHelper
    {
        public string DocumentFilePath
        {
            get
            {
                return GetLocalFilePath();
            }
        }
        private string GetLocalFilePath()
        {
            // Passing null asks for the root of the app-specific external directory rather than a
            // typed subfolder.
            return global::Android.App.Application.Context.GetExternalFilesDir(null).AbsolutePath;
        }

        public string ResourcesBaseUrl
        {
            get { return "file:///android_asset/"; }
        }
    }
}
