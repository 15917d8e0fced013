// Stands in for the phone's platform (what Android does for the app): the settings of the stand-in device, which a
// host fills from its command-line options or environment variables.
using Microsoft.Maui.Networking;

namespace SafetyInspection.Platform
{
    public class PlatformSettings
    {
        /// <summary>Where preferences, secure storage, AppDataDirectory (files/) and CacheDirectory (cache/) live.</summary>
        public string DataFolder { get; set; } = Path.Combine(Path.GetTempPath(), "SafetyInspection");
        /// <summary>The device's location; none means Geolocation has no fix (returns null).</summary>
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
        /// <summary>The image file MediaPicker returns; none means the user cancelled (null).</summary>
        public string MediaFile { get; set; }
        /// <summary>The "code" WebAuthenticator returns; none means the user cancelled (TaskCanceledException).</summary>
        public string SignInCode { get; set; }
        /// <summary>The phone's contacts: "Name &lt;email&gt;; Other Name &lt;other@example.com&gt;".</summary>
        public string Contacts { get; set; }
        public NetworkAccess NetworkAccess { get; set; } = NetworkAccess.Internet;
        public string PackageName { get; set; } = "com.example.safetyinspection";
        public string AppName { get; set; } = "SafetyInspection";
        public string Version { get; set; } = "1.0";
        public string Build { get; set; } = "1";
        public string DeviceModel { get; set; } = "Pixel 7";
    }
}
