namespace Quararel.Maui.Services;

public interface IDialogService
{
    Task DisplayAlert(string title, string message, string cancelButtonLabel);

    Task<bool> DisplayYesNoAlert(string title, string message, string yesLabel = "Yes", string noLabel = "No");

    Task<string> DisplayMultipleChoiceAlert(string title, string cancelName, string destroyName, params string[] choices);

    Task DisplayToast(string message, double displayTimeSeconds = 3.5);

    /// <summary>
    /// Display times are in seconds, defaulting to 3.5, and the callback is passed for the action
    /// button tap.
    /// </summary>
    Task<bool> DisplaySnackbar(string message, string actionButtonText, Func<Task> executeWhenButtonTapped, double displayTimeSeconds = 3.5);

    Task OpenUrl(string url);
}
