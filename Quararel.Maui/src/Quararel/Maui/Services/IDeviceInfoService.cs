namespace Quararel.Maui.Services;

/// <summary>
/// All values are strings, version formats included. They differ by platform, with three parts on
/// Android and four on Windows, so parse versions before comparing rather than comparing text.
/// TrackingId comes from the build, not from the device.
/// </summary>
public interface IDeviceInfoService
{
    /// <summary>
    /// Returns apps platform (Windows, Android, iOS, or MacCatalyst).
    /// </summary>
    string Platform { get; }

    /// <summary>
    /// Returns the apps bundle identifier / package name.
    /// </summary>
    string AppId { get; }

    /// <summary>
    /// Returns the builds tracking way which is built during the CI/CD pipeline by the Azure DevOps.
    /// </summary>
    string TrackingId { get; }

    /// <summary>
    /// Returns the "human-readable" app version as defined in the app manifest (i.e. "6.0.3" for Android, "3.6.4.0" for windows, etc)
    /// </summary>
    string AppVersion { get; }

    /// <summary>
    /// Returns the "build" version of the app which the app manifest.
    /// </summary>
    string AppBuild { get; }

    /// <summary>
    /// Returns the devices OS name: iOS, Android, WinUI, macOS, tvOS
    /// </summary>
    string OsName { get; }

    /// <summary>
    /// Returns the devices OS version
    /// </summary>
    string OsVersion { get; }

    /// <summary>
    /// Returns the devices manufacturer (i.e. Apple, Samsung, etc)
    /// </summary>
    string DeviceMfg { get; }

    /// <summary>
    /// Returns the specific model of the device being used (i.e. iPhone, iPad, Lenovoo ThinkPad, Samsung Galaxy S24+).
    /// </summary>
    string DeviceModel { get; }
}
