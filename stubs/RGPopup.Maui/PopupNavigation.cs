// Stand-in for RGPopup.Maui: PopupPage is a ContentPage, and PopupNavigation.Instance keeps a real stack of the
// pushed popups, calling each page's OnAppearing / OnDisappearing as it is pushed and popped. Without a device window
// nothing is drawn over the app.
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;
using RGPopup.Maui.Pages;

namespace RGPopup.Maui.Pages
{
    public class PopupPage : ContentPage
    {
        internal void SendPopupAppearing() => OnAppearing();

        internal void SendPopupDisappearing() => OnDisappearing();
    }
}

namespace RGPopup.Maui.Services
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }
        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
        Task PopAllAsync(bool animate = true);
    }

    public class PopupNavigation : IPopupNavigation
    {
        readonly List<PopupPage> _Stack = new();

        public static IPopupNavigation Instance { get; } = new PopupNavigation();

        public IReadOnlyList<PopupPage> PopupStack => _Stack.ToList();

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            ArgumentNullException.ThrowIfNull(page);
            if (_Stack.Contains(page))
                throw new InvalidOperationException("The popup page is already shown.");
            _Stack.Add(page);
            page.SendPopupAppearing();
            return Task.CompletedTask;
        }

        public Task PopAsync(bool animate = true)
        {
            if (_Stack.Count == 0)
                throw new InvalidOperationException("No popup page to pop.");
            var page = _Stack[^1];
            _Stack.RemoveAt(_Stack.Count - 1);
            page.SendPopupDisappearing();
            return Task.CompletedTask;
        }

        public async Task PopAllAsync(bool animate = true)
        {
            while (_Stack.Count > 0)
                await PopAsync(animate);
        }
    }
}

namespace RGPopup.Maui.Extensions
{
    public static class MauiAppBuilderExtensions
    {
        /// <summary>The stand-in needs no handlers, so nothing is registered.</summary>
        public static MauiAppBuilder UseRGPopup(this MauiAppBuilder builder) => builder;
    }
}
