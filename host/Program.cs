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

    public partial class Session
    {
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

                session.Open(app, mauiApp.Services);
            });
            return session;
        }

    }
}
