// Stands in for the phone's platform (what Android does for the app): one UI thread with a dispatcher and a
// SynchronizationContext (so bindings, Dispatcher.StartTimer, MainThread and await continuations behave as on the
// main looper), the Essentials services of Essentials.cs, and Permissions that the user always grants.
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.ExceptionServices;
using HarmonyLib;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.Authentication;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Media;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

namespace SafetyInspection.Platform
{
    public static class PlatformStandIn
    {
        static readonly UiThread ui = new UiThread();
        static StandInConnectivity connectivity;
        static bool permissionsPatched;

        /// <summary>The UI thread's dispatcher: run the app's work on it with Dispatcher.DispatchAsync(...).</summary>
        public static IDispatcher Dispatcher => ui;
        public static PlatformSettings Settings { get; private set; }
        /// <summary>What Launcher, Email and WebAuthenticator would have opened, oldest first.</summary>
        public static ConcurrentQueue<string> Opened { get; } = new ConcurrentQueue<string>();

        /// <summary>Installs the dispatcher and the Essentials services; may be called again with other settings.</summary>
        public static void Install(PlatformSettings settings)
        {
            Settings = settings ??= new PlatformSettings();
            Directory.CreateDirectory(settings.DataFolder);
            DispatcherProvider.SetCurrent(ui);
            Set(typeof(MainThread), "SetCustomImplementation",
                new Func<bool>(() => !ui.IsDispatchRequired), new Action<Action>(a => ui.Dispatch(a)));

            var appInfo = new StandInAppInfo(settings);
            Set(typeof(AppInfo), "SetCurrent", appInfo);
            Set(typeof(VersionTracking), "SetDefault", new StandInVersionTracking(appInfo));
            Set(typeof(Preferences), "SetDefault", new FilePreferences(Path.Combine(settings.DataFolder, "preferences.json")));
            Set(typeof(SecureStorage), "SetDefault", new FileSecureStorage(Path.Combine(settings.DataFolder, "securestorage.json")));
            Set(typeof(FileSystem), "SetCurrent", new StandInFileSystem(settings.DataFolder));
            Set(typeof(DeviceInfo), "SetCurrent", new StandInDeviceInfo(settings.DeviceModel));
            Set(typeof(DeviceDisplay), "SetCurrent", new StandInDeviceDisplay());
            Set(typeof(Connectivity), "SetCurrent", connectivity = new StandInConnectivity(settings.NetworkAccess));
            Set(typeof(Geolocation), "SetDefault", new StandInGeolocation(settings));
            Set(typeof(Launcher), "SetDefault", new RecordingLauncher());
            Set(typeof(Email), "SetDefault", new RecordingEmail());
            Set(typeof(Contacts), "SetDefault", new StandInContacts(settings.Contacts));
            Set(typeof(WebAuthenticator), "SetDefault", new StandInWebAuthenticator(settings));
            Set(typeof(MediaPicker), "SetDefault", new StandInMediaPicker(settings));
            Microsoft.Maui.Controls.DependencyService.RegisterSingleton<Microsoft.Maui.Controls.Internals.IFontNamedSizeService>(new AndroidFontSizes());
            PatchPermissions();
        }

        /// <summary>The phone goes on or off line: ConnectivityChanged is raised on the UI thread.</summary>
        public static Task SetNetworkAccess(NetworkAccess access) => ui.DispatchAsync(() => connectivity.Change(access));

        internal static void Record(string what)
        {
            Opened.Enqueue(what);
            Console.WriteLine("[platform] " + what);
        }

        static void Set(Type type, string method, params object[] args) =>
            type.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
                .Invoke(null, args);

        // Permissions has no install hook (each permission class throws on net10.0), so its base methods are patched:
        // every check and request answers Granted, as on a phone whose user allowed everything.
        static void PatchPermissions()
        {
            if (permissionsPatched)
                return;
            permissionsPatched = true;
            var harmony = new Harmony("SafetyInspection.Platform");
            foreach (var (method, prefix) in new[] { ("CheckStatusAsync", nameof(Granted)), ("RequestAsync", nameof(Granted)),
                         ("ShouldShowRationale", nameof(NoRationale)), ("EnsureDeclared", nameof(Skip)) })
                harmony.Patch(typeof(Permissions.BasePlatformPermission).GetMethod(method),
                    prefix: new HarmonyMethod(typeof(PlatformStandIn).GetMethod(prefix, BindingFlags.Static | BindingFlags.NonPublic)));
        }

        static bool Granted(ref Task<PermissionStatus> __result)
        {
            __result = Task.FromResult(PermissionStatus.Granted);
            return false;
        }

        static bool NoRationale(ref bool __result) => __result = false;
        static bool Skip() => false;
    }

    /// <summary>The main thread: runs posted work in order; exceptions the app leaves unhandled are printed.</summary>
    sealed class UiThread : SynchronizationContext, IDispatcher, IDispatcherProvider
    {
        readonly BlockingCollection<(SendOrPostCallback Callback, object State)> queue = new();
        readonly Thread thread;

        public UiThread()
        {
            thread = new Thread(Run) { IsBackground = true, Name = "UI thread (platform stand-in)" };
            thread.Start();
        }

        void Run()
        {
            SetSynchronizationContext(this);
            foreach (var (callback, state) in queue.GetConsumingEnumerable())
            {
                try { callback(state); }
                catch (Exception e) { Console.Error.WriteLine("[platform] unhandled exception on the UI thread: " + e); }
            }
        }

        public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (!IsDispatchRequired)
            {
                d(state);
                return;
            }
            ExceptionDispatchInfo error = null;
            using var done = new ManualResetEventSlim();
            Post(_ =>
            {
                try { d(state); }
                catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                finally { done.Set(); }
            }, null);
            done.Wait();
            error?.Throw();
        }

        public override SynchronizationContext CreateCopy() => this;
        public bool IsDispatchRequired => Thread.CurrentThread != thread;
        public bool Dispatch(Action action)
        {
            Post(_ => action(), null);
            return true;
        }
        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            Task.Delay(delay).ContinueWith(_ => Dispatch(action));
            return true;
        }
        public IDispatcherTimer CreateTimer() => new UiTimer(this);
        // One UI thread serves every thread, so views made off it still find a dispatcher.
        public IDispatcher GetForCurrentThread() => this;
    }

    sealed class UiTimer(UiThread ui) : IDispatcherTimer
    {
        Timer timer;

        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => timer != null;
        public event EventHandler Tick;

        public void Start()
        {
            if (timer != null)
                return;
            var interval = Interval > TimeSpan.Zero ? Interval : TimeSpan.FromMilliseconds(1);
            Timer created = null;
            created = timer = new Timer(_ => ui.Dispatch(() => OnTick(created)), null, interval,
                IsRepeating ? interval : Timeout.InfiniteTimeSpan);
        }

        void OnTick(Timer from)
        {
            if (timer != from)
                return; // stopped (or restarted) since this tick was queued
            if (!IsRepeating)
                Stop();
            Tick?.Invoke(this, EventArgs.Empty);
        }

        public void Stop()
        {
            timer?.Dispose();
            timer = null;
        }
    }
}
