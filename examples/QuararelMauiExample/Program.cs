// Quararel.Maui's own jobs off a device: a small Application whose page holds the library's controls, opened through
// host/'s window and screen (Session) on the platform stand-in, fed a fixed script of input lines as a user would type
// them; it then prints what each control holds, and what the loggers handed on.
// Usage: dotnet run --project examples/QuararelMauiExample -- [--server URL] [image file]
// Without --server it starts stubs/Server (built beside it) on a free loopback port.
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Microsoft.Maui.Dispatching;
using Newtonsoft.Json.Linq;
using Quararel.Maui.Controls;
using Quararel.Maui.Extensions;
using Quararel.Maui.Logging;
using Quararel.Maui.Models;
using Quararel.Maui.Models.Enums;
using Quararel.Maui.Services;
using RGPopup.Maui.Services;
using SafetyInspection.Host;
using SafetyInspection.Platform;
using Sentry;
using Sentry.Maui;
using SkiaSharp;

var serverIndex = Array.IndexOf(args, "--server");
var server = serverIndex >= 0 && serverIndex + 1 < args.Length ? args[serverIndex + 1].TrimEnd('/') : null;
var image = args.Where((a, i) => serverIndex < 0 || (i != serverIndex && i != serverIndex + 1)).FirstOrDefault() ?? SampleImage.Create();
using var serverProcess = server == null ? StartServer(out server) : null;
try
{
    // The phone: its location and the photo its gallery returns.
    PlatformStandIn.Install(new PlatformSettings { DataFolder = Path.Combine(Path.GetTempPath(), "quararel-maui-example"), Latitude = 37.7793, Longitude = -122.4193, MediaFile = image });
    Environment.SetEnvironmentVariable("QUARAREL_MEDIA_FILE", image);
    Requests.Watch();

    // The seed user's account names the safety documents the server gives.
    var login = await new HttpClient().PostAsync(server + "/loginserv.asmx/getuseruuid", new FormUrlEncodedContent(new Dictionary<string, string>
        { ["username"] = "inspector@harbor.example", ["password"] = "Harbor#2024", ["syskey"] = "YOUR_SYSKEY" }));
    var user = (JObject)JArray.Parse((await login.Content.ReadAsStringAsync()).RemoveXmlElements())[0];
    Console.WriteLine($"Server {server}: signed in as {user["n"]}, account {user["a"]}");

    var sentEvents = new List<SentryEvent>();
    var session = new Session();
    ExampleApp app = null;
    await PlatformStandIn.Dispatcher.DispatchAsync(() =>
    {
        Quararel.Maui.Platform.DeviceService = new DeviceInfoService();
        Quararel.Maui.Platform.Init();
        var mauiApp = MauiApp.CreateBuilder()
            .UseMauiApp<ExampleApp>()
            .UseQuararelFonts()
            // Sentry's SDK gets an address, so it runs; each event is kept here and none is sent.
            .UseSentry(options =>
            {
                options.Dsn = server.Replace("://", "://example@") + "/1";
                options.SendClientReports = false;
                options.SetBeforeSend((sentryEvent, hint) => { lock (sentEvents) sentEvents.Add(sentryEvent); return null; });
            })
            .Build();
        app = (ExampleApp)mauiApp.Services.GetRequiredService<IApplication>();
        app.Controls.Docs.SafetyDocProvider = new WebServiceSafetyDocItemProvider(server + "/SafetyDocs.asmx/GetActiveSafetyDocs",
            new Dictionary<string, string> { ["accountId"] = (string)user["a"], ["productId"] = "1", ["syskey"] = "YOUR_SYSKEY" });
        app.Controls.NoticeUrl = server + "/admin/AdminPopUpView.aspx";
        session.Open(app, mauiApp.Services);
    });
    Console.Write(await session.Settle(500));

    string[] script =
    {
        "tap Gallery", "tap Ok", "tap Save",
        "tap datetimebutton", "pick Inspected on = 2024-03-05", "pick Inspected on = 14:30", "tap OK",
        "tap datebutton", "pick Due = 2024-04-01", "tap OK",
        "tap High",
        "tap Add location",
        "tap imagedocspickeradd", "tap Safety Programs", "tap Fall Protection Plan",
        "tap Good",
        "tap Not compliant",
        "tap Show notice", "tap OK",
        "tap Alert", "tap OK", "tap Toast", "tap Snackbar",
    };
    foreach (var line in script)
    {
        Console.WriteLine($"> {line}");
        var error = await session.Input(line);
        if (error != null)
            Console.WriteLine($"! {error}");
        // The page of controls is shown again at the end; other pages and dialogs as they come.
        var screen = await session.Settle(500);
        if (!screen.StartsWith($"=== {app.Controls.Title} ===") || screen.Contains("--- dialog ---"))
            Console.Write(screen);
    }
    Console.Write(await session.Settle(500));

    Console.WriteLine("What each control holds:");
    await PlatformStandIn.Dispatcher.DispatchAsync(() => app.Controls.Report(image));

    Console.WriteLine("The loggers:");
    FileLogger.LogException(new InvalidOperationException("Example: the camera failed"));
    var log = FileLogger.GetErrorLogs() ?? "";
    Console.WriteLine($"  FileLogger: {log.Length} characters in Errors.log; the last entry: {log.Substring(log.LastIndexOf("Time: ")).Split('\n')[1].Trim()}");
    var sentry = new SentryLogger();
    sentry.AddUserInfo((string)user["i"], "inspector@harbor.example", (string)user["n"]);
    sentry.LogInfo("Example: inspection opened");
    sentry.LogError(new InvalidOperationException("Example: upload failed"));
    sentry.RemoveUserInfo();
    sentry.LogWarning("Example: signed out");
    await SentrySdk.FlushAsync(TimeSpan.FromSeconds(2));
    lock (sentEvents)
        foreach (var e in sentEvents)
            Console.WriteLine($"  SentryLogger -> Sentry SDK: {e.Level} '{e.Message?.Message ?? e.Exception?.Message}' user={e.User?.Email ?? "(none)"}");
    var segment = new SegmentLogger("EXAMPLE_WRITE_KEY");
    Console.Write("  SegmentLogger -> ");
    segment.IdentifyUser((string)user["a"], "inspector@harbor.example", (string)user["n"], true);
    Console.Write("  SegmentLogger -> ");
    segment.LogAction("Example", "Photo added", "600x540", true);
    return 0;
}
finally
{
    try { serverProcess?.Kill(true); } catch { }
}

// stubs/Server, as built beside this example, on a free loopback port.
static Process StartServer(out string url)
{
    var dir = new DirectoryInfo(AppContext.BaseDirectory);
    var configuration = dir.Parent.Name;
    while (!File.Exists(Path.Combine(dir.FullName, "SafetyInspection.sln")))
        dir = dir.Parent;
    var listener = new TcpListener(IPAddress.Loopback, 0);
    listener.Start();
    url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
    listener.Stop();
    var dll = Path.Combine(dir.FullName, "stubs", "Server", "bin", configuration, "net10.0", "Server.dll");
    var process = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --urls {url}") { RedirectStandardOutput = true, RedirectStandardError = true });
    process.OutputDataReceived += (s, e) => { };
    process.ErrorDataReceived += (s, e) => { };
    process.BeginOutputReadLine();
    process.BeginErrorReadLine();
    using var http = new HttpClient();
    for (var tries = 0; ; tries++)
    {
        try { http.GetAsync(url + "/admin/AdminPopUpView.aspx").Result.EnsureSuccessStatusCode(); return process; }
        catch when (tries < 100) { Thread.Sleep(200); }
    }
}

/// <summary>The example's application: one window showing the page of controls, as a phone creates it.</summary>
public class ExampleApp : Application
{
    public ControlsPage Controls { get; } = new();

    protected override Window CreateWindow(IActivationState activationState) => new Window(new NavigationPage(Controls));
}

/// <summary>A page holding the library's controls, and buttons that open its popup and dialogs.</summary>
public class ControlsPage : ContentPage
{
    public readonly PhotoPicker Photo = new() { HeaderText = "Photo" };
    public readonly Quararel.Maui.Controls.DatePicker Inspected = new() { HeaderText = "Inspected on", IncludeTime = true };
    public readonly DatePickerMaui Due = new() { HeaderText = "Due" };
    public readonly SegmentList Risk = new() { HeaderText = "Risk" };
    public readonly GeoLocation Site = new() { HeaderText = "Site" };
    public readonly SafetyDocsPicker Docs = new() { HeaderText = "Safety document" };
    public readonly List<RatingButton> Ratings = new[] { "Poor", "Fair", "Good" }.Select(l => new RatingButton { Label = l, Value = l }).ToList();
    public readonly List<ColoredRadioButton> Findings = new()
    {
        new() { Label = "Compliant", Value = "Y", CheckedColor = RadioButtonColor.Green },
        new() { Label = "Not compliant", Value = "N", CheckedColor = RadioButtonColor.Red },
    };
    public string NoticeUrl;
    readonly List<string> _Done = new();
    readonly IDialogService _Dialogs = new DialogService();
    ContentPopup _Notice;

    public ControlsPage()
    {
        Title = "Quararel.Maui controls";
        Risk.ItemsSource = new ObservableCollection<RadioButtonListItem>
        {
            new() { Value = "1", Label = "Low" }, new() { Value = "2", Label = "Medium" }, new() { Value = "3", Label = "High" },
        };
        // As a rating list or radio list would: one choice at a time.
        foreach (var rating in Ratings)
            rating.Tapped += (s, e) => Ratings.Where(r => r != s).ToList().ForEach(r => r.IsSelected = false);
        foreach (var finding in Findings)
            finding.CheckedChanged += (s, e) => { if (e.Value) Findings.Where(f => f != s).ToList().ForEach(f => f.IsChecked = false); };

        var ratings = new HorizontalStackLayout();
        Ratings.ForEach(ratings.Add);
        var findings = new VerticalStackLayout();
        Findings.ForEach(findings.Add);
        var layout = new VerticalStackLayout { Photo, Inspected, Due, Risk, Site, Docs, ratings, findings };
        layout.Add(Button("Show notice", async () =>
        {
            _Notice = new ContentPopup("Notice", 200, NoticeUrl);
            _Notice.CallbackOkayEvent += (s, e) => _Done.Add("the notice closed with OK");
            _Notice.CallbackCloseEvent += (s, e) => _Done.Add("the notice closed");
            await PopupNavigation.Instance.PushAsync(_Notice);
        }));
        layout.Add(Button("Alert", async () => { await _Dialogs.DisplayAlert("Inspection", "The inspection is saved.", "OK"); _Done.Add("the alert answered"); }));
        layout.Add(Button("Toast", () => _Dialogs.DisplayToast("Photo saved")));
        layout.Add(Button("Snackbar", async () => _Done.Add($"the snackbar's action {(await _Dialogs.DisplaySnackbar("Inspection submitted", "Undo", null) ? "" : "not ")}tapped")));
        Content = new ScrollView { Content = layout };
    }

    static Button Button(string text, Func<Task> act)
    {
        var button = new Button { Text = text };
        button.Clicked += async (s, e) => await act();
        return button;
    }

    public void Report(string image)
    {
        using (var photo = SKBitmap.Decode(Photo.ImageBytes ?? Array.Empty<byte>()))
            Console.WriteLine($"  PhotoPicker '{Photo.HeaderText}' from {Path.GetFileName(image)}: " +
                (photo == null ? $"no photo ({Photo.ErrorMessage})" : $"{photo.Width}x{photo.Height} JPEG, {Photo.ImageBytes.Length} bytes"));
        Console.WriteLine($"  DatePicker '{Inspected.HeaderText}': {Inspected.DateAndTimeString} (Date {Inspected.Date:yyyy-MM-dd HH:mm})");
        Console.WriteLine($"  DatePickerMaui '{Due.HeaderText}': {Due.DateAndTimeString} (Date {Due.Date:yyyy-MM-dd})");
        var risk = Risk.SelectedItem as RadioButtonListItem;
        Console.WriteLine($"  SegmentList '{Risk.HeaderText}': {risk?.Label ?? "(none)"} (value {risk?.Value}, segment {Risk.SelectedIndex})");
        Console.WriteLine($"  GeoLocation '{Site.HeaderText}': {(Site.Coordinates == null ? "(none)" : $"{Site.Coordinates.Latitude}, {Site.Coordinates.Longitude}")}");
        Console.WriteLine($"  SafetyDocsPicker '{Docs.HeaderText}': {Docs.SelectedDocument?.Name ?? "(none)"} ({Docs.SelectedDocument?.FullName})");
        Console.WriteLine($"  RatingButton: {string.Join(", ", Ratings.Where(r => r.IsSelected).Select(r => r.Value))} selected");
        Console.WriteLine($"  ColoredRadioButton: {string.Join(", ", Findings.Where(f => f.IsChecked).Select(f => $"{f.Label} ({f.Value}, {f.CheckedImageSource})"))} checked");
        Console.WriteLine($"  ContentPopup '{_Notice?.HeaderTitle}' ({_Notice?.Source}); popups open: {PopupNavigation.Instance.PopupStack.Count}");
        Console.WriteLine($"  DialogService: {string.Join("; ", _Done)}");
    }
}
