// Stand-in for CommunityToolkit.Maui's Popup and ShowPopupAsync: there is no window to float it over, so showing only
// marks the popup open; the task ends with the result passed to Close.
using Microsoft.Maui.Controls;

namespace CommunityToolkit.Maui.Views
{
    public class PopupClosedEventArgs : EventArgs
    {
        public PopupClosedEventArgs(object result) => Result = result;

        public object Result { get; }
    }

    public class Popup : ContentView
    {
        TaskCompletionSource<object> _Result;

        public bool IsOpen => _Result != null;

        public event EventHandler<PopupClosedEventArgs> Closed;

        public void Close(object result = null)
        {
            var pending = _Result;
            if (pending == null)
                return;
            _Result = null;
            Closed?.Invoke(this, new PopupClosedEventArgs(result));
            pending.TrySetResult(result);
        }

        public Task CloseAsync(object result = null)
        {
            Close(result);
            return Task.CompletedTask;
        }

        internal Task<object> Open(Page parent)
        {
            Parent ??= parent;
            _Result = new TaskCompletionSource<object>();
            return _Result.Task;
        }
    }

    public static class PopupExtensions
    {
        public static Task<object> ShowPopupAsync(this Page page, Popup popup) => popup.Open(page);
    }
}
