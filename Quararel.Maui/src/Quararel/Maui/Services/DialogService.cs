/*
 * Shows alerts, yes/no prompts, action sheets, toasts and snackbars, and opens URLs. Each call is
 * forwarded to the application's main page, the CommunityToolkit alerts or the platform launcher.
 */
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using System;
using System.Threading.Tasks;

namespace Quararel.Maui.Services
{
    public class DialogService : IDialogService
    {
        public Task DisplayAlert(string title, string message, string cancelButtonLabel)
        {
            // Every page-based dialog here needs Application.Current.MainPage to be set when it is
            // called.
            return Application.Current.MainPage.DisplayAlert(title, message, cancelButtonLabel);
        }

        public Task<bool> DisplayYesNoAlert(string title, string message, string yesLabel = "Yes", string noLabel = "No")
        {
            return Application.Current.MainPage.DisplayAlert(title, message, yesLabel, noLabel);
        }

        public Task<string> DisplayMultipleChoiceAlert(string title, string cancelName, string destroyName, params string[] choices)
        {
            // The returned string is the label of the button the user picked.
            return Application.Current.MainPage.DisplayActionSheet(title, cancelName, destroyName, choices);
        }

        public Task DisplayToast(string message, double displayTimeSeconds = 3.5)
        {
            var cancellationTokenSource = new System.Threading.CancellationTokenSource();
            // The toast length is fixed to the toolkit's long duration, with a 14-point font.
            var duration = CommunityToolkit.Maui.Core.ToastDuration.Long;
            var fontSize = 14;
            var toast = CommunityToolkit.Maui.Alerts.Toast.Make(message, duration, fontSize);

            return toast.Show(cancellationTokenSource.Token);
        }

        public async Task<bool> DisplaySnackbar(string message, string actionButtonText,
            Func<Task> executeWhenButtonTapped, double displayTimeSeconds = 3.5)
        {
            // With the default of 3.5, the snackbar shows for 3.5 seconds. The action lambda sets
            // the captured flag before it runs the callback, so the result is true only if the
            // button was tapped before the awaited display ends. A null callback is skipped.
            var duration = TimeSpan.FromSeconds(displayTimeSeconds);
            var tapped = false;
            await CommunityToolkit.Maui.Alerts.SnackbarVisualElementExtension.DisplaySnackbar(Application.Current.MainPage, message, () => { tapped = true; executeWhenButtonTapped?.Invoke(); }, actionButtonText, duration);
            return tapped;
        }

        public Task OpenUrl(string url)
        {
            return Launcher.OpenAsync(url);
        }
    }
}
