using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace QuararelXamarinExample
{
    /// <summary>
    /// Stand-in for the host's part of Xamarin.Forms that a platform head (Forms.Init on Android or
    /// iOS) installs, so the library's controls can be created off a device: main-thread work runs at
    /// once on the calling thread, timers run on the thread pool, animations finish at once, named
    /// font sizes are fixed numbers, and an Application with an empty page is current. No renderer
    /// exists, so nothing is drawn.
    /// </summary>
    public static class XamarinHost
    {
        static readonly object _Lock = new object();
        static bool _Initialized;

        public static void Init()
        {
            lock (_Lock)
            {
                if (_Initialized)
                    return;
                _Initialized = true;
                Device.PlatformServices = new HostPlatformServices();
                Device.SetIdiom(TargetIdiom.Phone);
                DependencyService.Register<ISystemResourcesProvider, HostResources>();
                Application.Current = new Application { MainPage = new ContentPage() };
            }
        }

        class HostResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        class HostTicker : Ticker
        {
            public override bool SystemEnabled => false;
            protected override void EnableTimer() { }
            protected override void DisableTimer() { }
        }

        class HostPlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => false;
            public OSAppTheme RequestedTheme => OSAppTheme.Light;
            public string RuntimePlatform => "Linux";

            public void BeginInvokeOnMainThread(Action action) => action();
            public Ticker CreateTicker() => new HostTicker();
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            public string GetHash(string input) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(input)));
            public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
            public Color GetNamedColor(string name) => Color.Default;
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(Size.Zero);
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri, cancellationToken);
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("No isolated storage off a device.");
            public void OpenUriAction(Uri uri) => Console.WriteLine($"(open {uri})");
            public void QuitApplication() { }

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
            {
                NamedSize.Micro => 10,
                NamedSize.Small or NamedSize.Caption => 12,
                NamedSize.Medium or NamedSize.Subtitle => 16,
                NamedSize.Large or NamedSize.Title => 20,
                NamedSize.Header => 24,
                _ => 14,
            };

            public void StartTimer(TimeSpan interval, Func<bool> callback) =>
                Task.Delay(interval).ContinueWith(_ => { if (callback()) StartTimer(interval, callback); });
        }
    }
}
