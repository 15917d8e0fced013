// The host's part of a phone, off a device: the application's window as a phone creates it, and the wait for
// the app to finish what an input started before the screen is shown again.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Dispatching;
using SafetyInspection.Platform;

namespace SafetyInspection.Host
{
    /// <summary>One start of the app on the platform stand-in, with its window and screen.</summary>
    public partial class Session
    {
        public Screen Screen { get; private set; }
        public Window Window { get; private set; }
        Page _Shown;
        static readonly System.Reflection.PropertyInfo IsPlatformEnabled = typeof(VisualElement).GetProperty("IsPlatformEnabled", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);

        /// <summary>Creates the application's window as a phone does, with its screen, and lets it show its first page.</summary>
        public void Open(Application app, IServiceProvider appServices)
        {
            Screen = new Screen();
            var services = new ServiceCollection();
            Screen.AddDialogServices(services);
            var context = new MauiContext(new HostServices(appServices, services.BuildServiceProvider()));
            Window = ((IApplication)app).CreateWindow(new ActivationState(context)) as Window;
            Screen.Window = Window;
            Window.Handler = new WindowHandler(context, Window);
            // As a phone's window does once it has its handler: alerts now reach the screen.
            var alerts = typeof(Window).GetProperty("AlertManager", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(Window);
            alerts.GetType().GetMethod("Subscribe").Invoke(alerts, null);
            ((IWindow)Window).Created();
            ((IWindow)Window).Activated();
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

}
