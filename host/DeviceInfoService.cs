// The host's part of a phone, off a device: what the Android-only DeviceInfoService_Droid tells the library.
namespace SafetyInspection.Host
{
    /// <summary>What the Android-only DeviceInfoService_Droid tells the library, for this phone.</summary>
    class DeviceInfoService : Quararel.Maui.Services.IDeviceInfoService
    {
        public string Platform => DeviceInfo.Platform.ToString();
        public string AppId => AppInfo.PackageName;
        public string TrackingId => Preferences.Get("TrackingId", null) ?? SetTrackingId();
        public string AppVersion => AppInfo.VersionString;
        public string AppBuild => AppInfo.BuildString;
        public string OsName => DeviceInfo.Platform.ToString();
        public string OsVersion => DeviceInfo.VersionString;
        public string DeviceMfg => DeviceInfo.Manufacturer;
        public string DeviceModel => DeviceInfo.Model;

        static string SetTrackingId()
        {
            var id = Guid.NewGuid().ToString();
            Preferences.Set("TrackingId", id);
            return id;
        }
    }
}
