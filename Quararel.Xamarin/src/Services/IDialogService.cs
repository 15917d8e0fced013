/*
 * User-facing prompts: alerts, yes/no and multiple-choice questions, timed toasts and snackbars,
 * and opening a URL.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Quararel.Xamarin.Services
{
    public interface IDialogService
    {
        Task DisplayAlert(string title, string message, string cancelButtonLabel);
        Task<bool> DisplayYesNoAlert(string title, string message, string yesLabel = "Yes", string noLabel = "No");
        /// <summary>
        /// Choices are passed as params after the cancel and destroy labels, and the result is the
        /// chosen text.
        /// </summary>
        Task<string> DisplayMultipleChoiceAlert(string title, string cancelName, string destroyName, params string[] choices);
        Task DisplayToast(string message, double displayTimeSeconds = 3.5);
        /// <summary>
        /// Runs the given action when its button is tapped. Like the toast, it shows for 3.5
        /// seconds unless a time is given.
        /// </summary>
        Task<bool> DisplaySnackbar(string message, string actionButtonText, Func<Task> executeWhenButtonTapped, double displayTimeSeconds = 3.5);
        Task OpenUrl(string url);
    }
}
