using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml.Linq;

namespace SafetyInspection.Host.Tests;

/// <summary>Test helper: finds the built programs of this checkout.</summary>
static class Programs
{
    static readonly string Configuration = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(System.IO.Path.DirectorySeparatorChar)).Parent!.Name;
    static readonly string Root = FindRoot();

    static string FindRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(System.IO.Path.Combine(dir.FullName, "SafetyInspection.sln")))
            dir = dir.Parent!;
        return dir.FullName;
    }

    public static string Path(string project, string dll) => System.IO.Path.Combine(Root, project, "bin", Configuration, "net10.0", dll);

    /// <summary>One of the app's texts (AppResources), as its resources word it now.</summary>
    public static string AppText(string key) => XDocument.Load(System.IO.Path.Combine(Root, "SafetyInspection/src/ObdaRix/Resources/AppResources.resx"))
        .Root!.Elements("data").Single(d => (string)d.Attribute("name") == key).Element("value")!.Value;

    public static Process Start(string dll, string arguments)
    {
        var info = new ProcessStartInfo("dotnet", $"\"{dll}\" {arguments}")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            WorkingDirectory = System.IO.Path.GetDirectoryName(dll),
        };
        return Process.Start(info)!;
    }
}

/// <summary>Test helper: stubs/Server on a free loopback port, fresh from its seed data.</summary>
public sealed class BackEnd : IDisposable
{
    readonly Process _Process;
    public string Url { get; }
    public HttpClient Http { get; }

    public BackEnd()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        Url = $"http://127.0.0.1:{port}";
        _Process = Programs.Start(Programs.Path("stubs/Server", "Server.dll"), $"--urls {Url}");
        _Process.OutputDataReceived += (s, e) => { };
        _Process.ErrorDataReceived += (s, e) => { };
        _Process.BeginOutputReadLine();
        _Process.BeginErrorReadLine();
        Http = new HttpClient { BaseAddress = new Uri(Url) };
        for (var tries = 0; ; tries++)
        {
            try { Http.GetAsync("/admin/AdminPopUpView.aspx").Result.EnsureSuccessStatusCode(); break; }
            catch when (tries < 100) { Thread.Sleep(200); }
        }
    }

    /// <summary>A form post to one of the server's operations, as the app sends it.</summary>
    public string Post(string path, params (string Key, string Value)[] fields) =>
        Http.PostAsync(path, new FormUrlEncodedContent(fields.Select(f => new KeyValuePair<string, string>(f.Key, f.Value)))).Result.Content.ReadAsStringAsync().Result;

    public void Dispose()
    {
        try { _Process.Kill(true); } catch { }
        Http.Dispose();
    }
}

/// <summary>Test helper: the phone, i.e. the app started through host/ with its own data folder.</summary>
public class Phone
{
    readonly BackEnd _BackEnd;
    public string DataFolder { get; } = Path.Combine(Path.GetTempPath(), "si-phone-" + Guid.NewGuid().ToString("N"));
    public string MediaFile { get; set; }
    public string SignInCode { get; set; }
    public string Location { get; set; }
    public string Contacts { get; set; }

    public Phone(BackEnd backEnd) => _BackEnd = backEnd;

    /// <summary>Starts the app, types each input line, and returns every screen it showed, the first at the start.</summary>
    public Screens Run(params string[] inputs)
    {
        var arguments = new StringBuilder($"--server {_BackEnd.Url} --data \"{DataFolder}\"");
        if (MediaFile != null) arguments.Append($" --media \"{MediaFile}\"");
        if (SignInCode != null) arguments.Append($" --signin-code {SignInCode}");
        if (Contacts != null) arguments.Append($" --contacts \"{Contacts}\"");
        if (Location != null) arguments.Append($" --lat {Location.Split(',')[0]} --lon {Location.Split(',')[1]}");
        var process = Programs.Start(Programs.Path("host", "SafetyInspection.Host.dll"), arguments.ToString());
        var output = new StringBuilder();
        process.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
        process.ErrorDataReceived += (s, e) => { };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        foreach (var line in inputs)
            process.StandardInput.WriteLine(line);
        process.StandardInput.Close();
        if (!process.WaitForExit(300_000))
        {
            process.Kill(true);
            throw new TimeoutException("the app did not finish its input:\n" + output);
        }
        process.WaitForExit();
        lock (output)
            return new Screens(output.ToString());
    }

    /// <summary>Starts the app and logs in with the given account from the landing page.</summary>
    public Screens LogIn(string email, string password, params string[] then) =>
        Run(new[] { "tap Login", $"type Email/Username = {email}", $"type Password = {password}", "tap Login", "tap OK", "tap Download" }.Concat(then).ToArray());
}

/// <summary>The screens the app showed: the one at the start, then one after each input.</summary>
public class Screens
{
    public string Output { get; }
    public IReadOnlyList<string> All { get; }

    public Screens(string output)
    {
        Output = output;
        var screens = new List<string>();
        var current = new StringBuilder();
        foreach (var line in output.Split('\n'))
        {
            if (line.StartsWith("> ") && current.Length > 0)
            {
                screens.Add(current.ToString());
                current.Clear();
            }
            if (line.StartsWith("===") || line.StartsWith("> ") || current.Length > 0)
                current.AppendLine(line.TrimEnd('\r'));
        }
        screens.Add(current.ToString());
        All = screens;
    }

    public string First => All[0];
    public string Last => All[^1];
    public override string ToString() => Output;
}
