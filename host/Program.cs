// The host's part of starting the app off a device: what Android does for it. It installs the platform
// stand-in (stubs/Platform), points the app at its server, calls MauiProgram.CreateMauiApp(), creates the
// Application's window (App and AppShell come up, the Shell shows LoadingPage), then shows the screen as text
// and reads the user's input from standard input, one line each (see README).
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Dispatching;
using SafetyInspection.Platform;
using Splat;

namespace SafetyInspection.Host
{
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            var session = await Session.Start(HostSettings.Read(args));
            Console.WriteLine(await session.Settle());
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length == 0 || line.TrimStart().StartsWith('#'))
                    continue;
                Console.WriteLine($"> {line}");
                var error = await session.Input(line);
                if (error != null)
                    Console.WriteLine($"! {error}");
                Console.WriteLine(await session.Settle());
            }
            return 0;
        }
    }

    /// <summary>The host's settings: command-line options, else environment variables (see README).</summary>
    public class HostSettings
    {
        public string Server { get; set; } = "http://127.0.0.1:5080";
        public PlatformSettings Platform { get; set; } = new();

        public static HostSettings Read(string[] args)
        {
            string Option(string name, string variable)
            {
                var index = Array.IndexOf(args, "--" + name);
                return index >= 0 && index + 1 < args.Length ? args[index + 1] : Environment.GetEnvironmentVariable(variable);
            }
            var settings = new HostSettings();
            settings.Server = Option("server", "SAFETY_SERVER") ?? settings.Server;
            settings.Platform.DataFolder = Option("data", "SAFETY_DATA") ?? settings.Platform.DataFolder;
            if (double.TryParse(Option("lat", "SAFETY_LAT"), System.Globalization.CultureInfo.InvariantCulture, out var lat)) settings.Platform.Latitude = lat;
            if (double.TryParse(Option("lon", "SAFETY_LON"), System.Globalization.CultureInfo.InvariantCulture, out var lon)) settings.Platform.Longitude = lon;
            settings.Platform.MediaFile = Option("media", "SAFETY_MEDIA");
            if (settings.Platform.MediaFile != null) Environment.SetEnvironmentVariable("QUARAREL_MEDIA_FILE", settings.Platform.MediaFile); // the Plugin.Media/NativeMedia stand-ins' file
            settings.Platform.SignInCode = Option("signin-code", "SAFETY_SIGNIN_CODE");
            settings.Platform.Contacts = Option("contacts", "SAFETY_CONTACTS");
            return settings;
        }
    }

    /// <summary>One start of the app on the platform stand-in, with its window and screen.</summary>
    public class Session
    {
        public Screen Screen { get; private set; }
        public Window Window { get; private set; }
        Page _Shown;
        static readonly System.Reflection.PropertyInfo IsPlatformEnabled = typeof(VisualElement).GetProperty("IsPlatformEnabled", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);

        public static async Task<Session> Start(HostSettings settings)
        {
            PlatformStandIn.Install(settings.Platform);
            Requests.Watch();
            var server = settings.Server.TrimEnd('/');
            var session = new Session();
            await PlatformStandIn.Dispatcher.DispatchAsync(() =>
            {
                Variables.DataFolder = settings.Platform.DataFolder;
                Constants.OAuthTokenURL = server + "/common/oauth2/token";
                Quararel.Maui.Platform.DeviceService = new DeviceInfoService();
                var mauiApp = MauiProgram.CreateMauiApp();
                var app = (Application)mauiApp.Services.GetRequiredService<IApplication>();
                ((Variables)Locator.Current.GetService<IVariables>()).ServerSSLDomain = server;

                session.Screen = new Screen();
                var services = new ServiceCollection();
                session.Screen.AddDialogServices(services);
                var context = new MauiContext(new HostServices(mauiApp.Services, services.BuildServiceProvider()));
                session.Window = ((IApplication)app).CreateWindow(new ActivationState(context)) as Window;
                session.Screen.Window = session.Window;
                session.Window.Handler = new WindowHandler(context, session.Window);
                // As a phone's window does once it has its handler: alerts now reach the screen.
                var alerts = typeof(Window).GetProperty("AlertManager", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(session.Window);
                alerts.GetType().GetMethod("Subscribe").Invoke(alerts, null);
                ((IWindow)session.Window).Created();
                ((IWindow)session.Window).Activated();
            });
            return session;
        }

        public Task<string> Input(string line) => PlatformStandIn.Dispatcher.DispatchAsync(() => Screen.Input(line));

        /// <summary>
        /// Lets the app finish what the last input started (its pages appear as a phone shows them), then
        /// returns the screen once it has stopped changing.
        /// </summary>
        public async Task<string> Settle(int quietMilliseconds = 1500, int maxMilliseconds = 30000)
        {
            string last = null;
            var stableSince = DateTime.UtcNow;
            var start = DateTime.UtcNow;
            while (true)
            {
                await Task.Delay(100);
                var screen = await PlatformStandIn.Dispatcher.DispatchAsync(() =>
                {
                    var page = Screen.CurrentPage;
                    // A page the phone shows has its native view: it may then show alerts.
                    foreach (var shown in new[] { Window.Page, page }.OfType<Page>())
                        IsPlatformEnabled.SetValue(shown, true);
                    if (page != _Shown)
                    {
                        _Shown?.SendDisappearing();
                        _Shown = page;
                        page?.SendAppearing();
                    }
                    return Screen.Render();
                });
                if (screen != last || Requests.InFlight > 0)
                {
                    last = screen;
                    stableSince = DateTime.UtcNow;
                }
                if (Requests.LastActivity > stableSince)
                    stableSince = Requests.LastActivity;
                else if ((DateTime.UtcNow - stableSince).TotalMilliseconds >= quietMilliseconds || (DateTime.UtcNow - start).TotalMilliseconds >= maxMilliseconds)
                    return screen;
            }
        }
    }

    /// <summary>Counts the app's HTTP requests under way, so the host waits for their answers before showing the screen.</summary>
    static class Requests
    {
        static int _InFlight;
        static bool _Watching;
        public static int InFlight => Volatile.Read(ref _InFlight);
        public static DateTime LastActivity { get; private set; }

        public static void Watch()
        {
            if (_Watching) return;
            _Watching = true;
            System.Diagnostics.DiagnosticListener.AllListeners.Subscribe(new Observer<System.Diagnostics.DiagnosticListener>(listener =>
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                    listener.Subscribe(new Observer<KeyValuePair<string, object>>(e =>
                    {
                        LastActivity = DateTime.UtcNow;
                        if (e.Key == "System.Net.Http.HttpRequestOut.Start") Interlocked.Increment(ref _InFlight);
                        else if (e.Key == "System.Net.Http.HttpRequestOut.Stop") Interlocked.Decrement(ref _InFlight);
                    }), name => name.StartsWith("System.Net.Http.HttpRequestOut"));
            }));
        }

        class Observer<T> : IObserver<T>
        {
            readonly Action<T> _OnNext;
            public Observer(Action<T> onNext) => _OnNext = onNext;
            public void OnNext(T value) => _OnNext(value);
            public void OnError(Exception error) { }
            public void OnCompleted() { }
        }
    }

    /// <summary>The app's services, with the host's own (the screen's dialogs) looked up first.</summary>
    class HostServices : IServiceProvider, IKeyedServiceProvider
    {
        readonly IServiceProvider _App, _Host;
        public HostServices(IServiceProvider app, IServiceProvider host) { _App = app; _Host = host; }
        public object GetService(Type type) => _Host.GetService(type) ?? _App.GetService(type);
        public object GetKeyedService(Type type, object key) => ((IKeyedServiceProvider)_Host).GetKeyedService(type, key) ?? (_App as IKeyedServiceProvider)?.GetKeyedService(type, key);
        public object GetRequiredKeyedService(Type type, object key) => GetKeyedService(type, key) ?? throw new InvalidOperationException($"No service {type} for {key}");
    }

    /// <summary>The window's handler as a phone's would be, with no native window behind it.</summary>
    class WindowHandler : IElementHandler
    {
        public WindowHandler(IMauiContext context, IElement window) { MauiContext = context; VirtualView = window; }
        public object PlatformView => null;
        public IElement VirtualView { get; private set; }
        public IMauiContext MauiContext { get; private set; }
        public void SetMauiContext(IMauiContext mauiContext) => MauiContext = mauiContext;
        public void SetVirtualView(IElement view) => VirtualView = view;
        public void UpdateValue(string property) { }
        public void Invoke(string command, object args = null) { }
        public void DisconnectHandler() { }
    }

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
