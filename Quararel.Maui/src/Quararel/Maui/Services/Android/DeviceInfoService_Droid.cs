/*
 * Reports Android device, OS and app details and keeps a per-install tracking id in app
 * preferences. The constructor creates a new GUID only when no id is stored yet, so every later
 * instance reads back the same value.
 */
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;

namespace Quararel.Maui.Services.Android;

public class DeviceInfoService_Droid : IDeviceInfoService
{
    private const string TrackingIdKey = "TrackingId";

    public DeviceInfoService_Droid()
    {
        if (!Preferences.ContainsKey(TrackingIdKey))
        {
            var trackingId = Guid.NewGuid().ToString();
            Preferences.Set(TrackingIdKey, trackingId);
        }
        TrackingId = Preferences.Get(TrackingIdKey, string.Empty);
    }

    public string? Platform => DeviceInfo.Current.Platform.ToString();
    public string? AppId => AppInfo.PackageName;
    /// <summary>
    /// Gives the name of the SDK enum value, while OsVersion casts the same value to its integer
    /// API level.
    /// </summary>
    public string? OsName => global::Android.OS.Build.VERSION.SdkInt.ToString();
    public string? OsVersion => ((int)global::Android.OS.Build.VERSION.SdkInt).ToString();
    public string? AppVersion => AppInfo.Current.VersionString;
    public string? AppBuild => AppInfo.Current.BuildString;
    public string? DeviceMfg => global::Android.OS.Build.Manufacturer;
    public string? DeviceModel => global::Android.OS.Build.Model;
    public string? DeviceName => global::Android.OS.Build.Device;

    public string TrackingId { get; private set; }
}
