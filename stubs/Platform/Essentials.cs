// Stands in for the phone's platform (what Android does for the app): the MAUI Essentials services the app and
// Quararel.Maui call. Preferences and SecureStorage are JSON files in the data folder; Launcher, Email and
// WebAuthenticator print and record what they would open; the rest answer from PlatformSettings.
using System.Globalization;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Web;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.Authentication;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Media;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

namespace SafetyInspection.Platform
{
    /// <summary>String values kept in a JSON file, written on every change.</summary>
    class JsonFileStore
    {
        readonly string path;
        protected readonly Dictionary<string, string> values;

        public JsonFileStore(string path)
        {
            this.path = path;
            values = File.Exists(path)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path))
                : new Dictionary<string, string>();
        }

        protected void Save() =>
            File.WriteAllText(path, JsonSerializer.Serialize(values, new JsonSerializerOptions { WriteIndented = true }));

        protected string Read(string key)
        {
            lock (values)
                return values.TryGetValue(key, out var value) ? value : null;
        }

        protected bool Write(string key, string value)
        {
            lock (values)
            {
                var had = value == null ? values.Remove(key) : (values[key] = value) != null;
                Save();
                return had;
            }
        }
    }

    class FilePreferences : JsonFileStore, IPreferences
    {
        public FilePreferences(string path) : base(path) { }
        static string Key(string key, string sharedName) => sharedName == null ? key : sharedName + "/" + key;

        public bool ContainsKey(string key, string sharedName = null) => Read(Key(key, sharedName)) != null;
        public void Remove(string key, string sharedName = null) => Write(Key(key, sharedName), null);

        public void Clear(string sharedName = null)
        {
            lock (values)
                foreach (var key in values.Keys.Where(k => k.StartsWith(Key("", sharedName)) && (sharedName != null || !k.Contains('/'))).ToList())
                    Write(key, null);
        }

        public void Set<T>(string key, T value, string sharedName = null) => Write(Key(key, sharedName), value switch
        {
            null => null,
            DateTime date => date.ToBinary().ToString(CultureInfo.InvariantCulture),
            DateTimeOffset date => date.ToString("O", CultureInfo.InvariantCulture),
            _ => Convert.ToString(value, CultureInfo.InvariantCulture),
        });

        public T Get<T>(string key, T defaultValue, string sharedName = null)
        {
            var text = Read(Key(key, sharedName));
            if (text == null)
                return defaultValue;
            try
            {
                if (typeof(T) == typeof(DateTime))
                    return (T)(object)DateTime.FromBinary(long.Parse(text, CultureInfo.InvariantCulture));
                if (typeof(T) == typeof(DateTimeOffset))
                    return (T)(object)DateTimeOffset.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                return (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                return defaultValue;
            }
        }
    }

    class FileSecureStorage : JsonFileStore, ISecureStorage
    {
        public FileSecureStorage(string path) : base(path) { }
        public Task<string> GetAsync(string key) => Task.FromResult(Read(key));
        public Task SetAsync(string key, string value)
        {
            Write(key, value ?? throw new ArgumentNullException(nameof(value)));
            return Task.CompletedTask;
        }
        public bool Remove(string key) => Write(key, null);
        public void RemoveAll()
        {
            lock (values)
                foreach (var key in values.Keys.ToList())
                    Write(key, null);
        }
    }

    class StandInFileSystem : IFileSystem
    {
        public StandInFileSystem(string dataFolder)
        {
            AppDataDirectory = Directory.CreateDirectory(Path.Combine(dataFolder, "files")).FullName;
            CacheDirectory = Directory.CreateDirectory(Path.Combine(dataFolder, "cache")).FullName;
        }
        public string CacheDirectory { get; }
        public string AppDataDirectory { get; }
        // The app package's files are those copied beside the program.
        public Task<Stream> OpenAppPackageFileAsync(string filename) =>
            Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));
        public Task<bool> AppPackageFileExistsAsync(string filename) =>
            Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
    }

    class StandInAppInfo(PlatformSettings settings) : IAppInfo
    {
        public string PackageName => settings.PackageName;
        public string Name => settings.AppName;
        public string VersionString => settings.Version;
        public Version Version => Version.TryParse(VersionString, out var version) ? version : new Version(1, 0);
        public string BuildString => settings.Build;
        public AppTheme RequestedTheme => AppTheme.Light;
        public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
        public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
        public void ShowSettingsUI() => PlatformStandIn.Record("open app settings");
    }

    /// <summary>The installed version only; no launch history is kept.</summary>
    class StandInVersionTracking(IAppInfo app) : IVersionTracking
    {
        public void Track() { }
        public bool IsFirstLaunchForVersion(string version) => false;
        public bool IsFirstLaunchForBuild(string build) => false;
        public bool IsFirstLaunchEver => false;
        public bool IsFirstLaunchForCurrentVersion => false;
        public bool IsFirstLaunchForCurrentBuild => false;
        public string CurrentVersion => app.VersionString;
        public string CurrentBuild => app.BuildString;
        public string PreviousVersion => null;
        public string PreviousBuild => null;
        public string FirstInstalledVersion => CurrentVersion;
        public string FirstInstalledBuild => CurrentBuild;
        public IReadOnlyList<string> VersionHistory => [CurrentVersion];
        public IReadOnlyList<string> BuildHistory => [CurrentBuild];
    }

    class StandInDeviceInfo(string model) : IDeviceInfo
    {
        public string Model => model;
        public string Manufacturer => "Google";
        public string Name => "Platform stand-in";
        public string VersionString => "14";
        public Version Version => new Version(14, 0);
        public DevicePlatform Platform => DevicePlatform.Android;
        public DeviceIdiom Idiom => DeviceIdiom.Phone;
        public DeviceType DeviceType => DeviceType.Virtual;
    }

    /// <summary>A 1080 x 2400 phone screen at density 2.625 (411 x 914 device-independent units), portrait.</summary>
    class StandInDeviceDisplay : IDeviceDisplay
    {
        public bool KeepScreenOn { get; set; }
        public DisplayInfo MainDisplayInfo => new DisplayInfo(1080, 2400, 2.625, DisplayOrientation.Portrait, DisplayRotation.Rotation0, 60);
        public event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged { add { } remove { } }
    }

    class StandInConnectivity : IConnectivity
    {
        public StandInConnectivity(NetworkAccess access) => NetworkAccess = access;
        public NetworkAccess NetworkAccess { get; private set; }
        public IEnumerable<ConnectionProfile> ConnectionProfiles =>
            NetworkAccess == NetworkAccess.None ? Array.Empty<ConnectionProfile>() : new[] { ConnectionProfile.WiFi };
        public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        public void Change(NetworkAccess access)
        {
            if (access == NetworkAccess)
                return;
            NetworkAccess = access;
            ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs(access, ConnectionProfiles));
        }
    }

    class StandInGeolocation(PlatformSettings settings) : IGeolocation
    {
        Location Here => settings.Latitude is double lat && settings.Longitude is double lon ? new Location(lat, lon, DateTimeOffset.Now) : null;
        public Task<Location> GetLastKnownLocationAsync() => Task.FromResult(Here);
        public Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken) => Task.FromResult(Here);
        public bool IsEnabled => Here != null;
        public bool IsListeningForeground => false;
        public Task<bool> StartListeningForegroundAsync(GeolocationListeningRequest request) => Task.FromResult(false);
        public void StopListeningForeground() { }
        public event EventHandler<GeolocationLocationChangedEventArgs> LocationChanged { add { } remove { } }
        public event EventHandler<GeolocationListeningFailedEventArgs> ListeningFailed { add { } remove { } }
    }

    // Named font sizes (FontSize="Small" in XAML, Device.GetNamedSize), in an Android phone's sizes.
    class AndroidFontSizes : Microsoft.Maui.Controls.Internals.IFontNamedSizeService
    {
        public double GetNamedSize(Microsoft.Maui.Controls.NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            Microsoft.Maui.Controls.NamedSize.Micro => 10, Microsoft.Maui.Controls.NamedSize.Medium => 17, Microsoft.Maui.Controls.NamedSize.Large => 22,
            Microsoft.Maui.Controls.NamedSize.Body or Microsoft.Maui.Controls.NamedSize.Subtitle => 16, Microsoft.Maui.Controls.NamedSize.Caption => 12,
            Microsoft.Maui.Controls.NamedSize.Header => 96, Microsoft.Maui.Controls.NamedSize.Title => 24, _ => 14,
        };
    }

    class RecordingLauncher : ILauncher
    {
        public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);
        public Task<bool> OpenAsync(Uri uri)
        {
            PlatformStandIn.Record("open " + uri);
            return Task.FromResult(true);
        }
        public Task<bool> OpenAsync(OpenFileRequest request)
        {
            PlatformStandIn.Record("open file " + request.File?.FullPath);
            return Task.FromResult(true);
        }
        public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);
    }

    class RecordingEmail : IEmail
    {
        public bool IsComposeSupported => true;
        public Task ComposeAsync(EmailMessage message)
        {
            PlatformStandIn.Record($"email to {string.Join(", ", message?.To ?? new List<string>())}: {message?.Subject}\n{message?.Body}");
            return Task.CompletedTask;
        }
    }

    class StandInContacts : IContacts
    {
        readonly List<Contact> contacts = new();

        public StandInContacts(string list)
        {
            foreach (var entry in (list ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                var match = Regex.Match(entry, @"^(.*?)\s*<(.+)>$");
                var name = match.Success ? match.Groups[1].Value : entry;
                var email = match.Success ? match.Groups[2].Value : entry;
                contacts.Add(new Contact((contacts.Count + 1).ToString(), null, name, null, null, null,
                    Array.Empty<ContactPhone>(), new[] { new ContactEmail(email) }, name));
            }
        }

        public Task<Contact> PickContactAsync() => Task.FromResult(contacts.FirstOrDefault());
        public Task<IEnumerable<Contact>> GetAllAsync(CancellationToken cancellationToken = default) =>
            Task.FromResult<IEnumerable<Contact>>(contacts);
    }

    /// <summary>The sign-in stand-in: the user signs in at once and the callback brings SignInCode (and the request's state).</summary>
    class StandInWebAuthenticator(PlatformSettings settings) : IWebAuthenticator
    {

        public Task<WebAuthenticatorResult> AuthenticateAsync(WebAuthenticatorOptions options) => AuthenticateAsync(options, default);

        public Task<WebAuthenticatorResult> AuthenticateAsync(WebAuthenticatorOptions options, CancellationToken cancellationToken)
        {
            PlatformStandIn.Record("sign in at " + options.Url);
            if (settings.SignInCode == null)
                return Task.FromException<WebAuthenticatorResult>(new TaskCanceledException("The user closed the sign-in page."));
            var properties = new Dictionary<string, string> { ["code"] = settings.SignInCode };
            var state = HttpUtility.ParseQueryString(options.Url.Query)["state"];
            if (state != null)
                properties["state"] = state;
            return Task.FromResult(new WebAuthenticatorResult(properties));
        }
    }

    class StandInMediaPicker(PlatformSettings settings) : IMediaPicker
    {
        FileResult Photo => File.Exists(settings.MediaFile) ? new FileResult(Path.GetFullPath(settings.MediaFile)) : null;
        List<FileResult> Photos => Photo is FileResult photo ? new List<FileResult> { photo } : new List<FileResult>();

        public bool IsCaptureSupported => true;
        public Task<FileResult> PickPhotoAsync(MediaPickerOptions options = null) => Task.FromResult(Photo);
        public Task<List<FileResult>> PickPhotosAsync(MediaPickerOptions options = null) => Task.FromResult(Photos);
        public Task<FileResult> CapturePhotoAsync(MediaPickerOptions options = null) => Task.FromResult(Photo);
        public Task<FileResult> PickVideoAsync(MediaPickerOptions options = null) => Task.FromResult<FileResult>(null);
        public Task<List<FileResult>> PickVideosAsync(MediaPickerOptions options = null) => Task.FromResult(new List<FileResult>());
        public Task<FileResult> CaptureVideoAsync(MediaPickerOptions options = null) => Task.FromResult<FileResult>(null);
    }
}
