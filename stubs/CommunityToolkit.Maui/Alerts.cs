// Stand-in for CommunityToolkit.Maui's Toast and Snackbar: there is no device screen, so the text is written to the
// console and the call completes at once.
using Microsoft.Maui.Controls;

namespace CommunityToolkit.Maui.Core
{
    public enum ToastDuration { Short, Long }

    public interface IToast
    {
        Task Show(CancellationToken token = default);
    }
}

namespace CommunityToolkit.Maui.Alerts
{
    using CommunityToolkit.Maui.Core;

    public class Toast : IToast
    {
        public string Text { get; init; }
        public ToastDuration Duration { get; init; }
        public double TextSize { get; init; }

        public static IToast Make(string message, ToastDuration duration = ToastDuration.Short, double textSize = 14)
            => new Toast { Text = message, Duration = duration, TextSize = textSize };

        public Task Show(CancellationToken token = default)
        {
            token.ThrowIfCancellationRequested();
            Console.WriteLine($"Toast ({Duration}): {Text}");
            return Task.CompletedTask;
        }
    }

    public static class SnackbarVisualElementExtension
    {
        /// <summary>
        /// Nobody taps the action button here, so the action never runs.
        /// </summary>
        public static Task DisplaySnackbar(this VisualElement visualElement, string message, Action action = null,
            string actionButtonText = "OK", TimeSpan? duration = null, CancellationToken token = default)
        {
            token.ThrowIfCancellationRequested();
            Console.WriteLine($"Snackbar ({(duration ?? TimeSpan.FromSeconds(3)).TotalSeconds}s): {message} [{actionButtonText}]");
            return Task.CompletedTask;
        }
    }
}
