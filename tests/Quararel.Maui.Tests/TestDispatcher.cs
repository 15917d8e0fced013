using Microsoft.Maui.Dispatching;

namespace Quararel.Maui.Tests;

/// <summary>
/// Test helper: the dispatcher a platform would give, running work at once on the calling thread.
/// </summary>
public sealed class TestDispatcher : IDispatcher, IDispatcherProvider
{
    public static void Install() => DispatcherProvider.SetCurrent(new TestDispatcher());

    public bool IsDispatchRequired => false;
    public IDispatcher GetForCurrentThread() => this;
    public bool Dispatch(Action action) { action(); return true; }
    public bool DispatchDelayed(TimeSpan delay, Action action) { action(); return true; }
    public IDispatcherTimer CreateTimer() => new Timer();

    sealed class Timer : IDispatcherTimer
    {
        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; }
        public bool IsRunning { get; private set; }
        public event EventHandler Tick;
        public void Start() { IsRunning = true; Tick?.Invoke(this, EventArgs.Empty); IsRunning = false; }
        public void Stop() => IsRunning = false;
    }
}
