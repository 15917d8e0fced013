/*
 * Supplies Android file locations: the absolute path of the app-specific external files directory
 * for documents, and the packaged assets URL for resources.
 */
using Android.Content;
using Android.OS;
using Android.Provider;
using Quararel.Maui.Controls;

namespace Quararel.Maui.Android;

public class FileHelper : IFileHelper
{
    public string DocumentFilePath => GetLocalFilePath();
    private string GetLocalFilePath()
    {
        return global::Android.App.Application.Context.GetExternalFilesDir(null).AbsolutePath;
    }

    public string ResourcesBaseUrl
    {
        get { return "file:///android_asset/"; }
    }
}
