/*
 * Shows a one-button alert on the application's current main page and completes once the user
 * dismisses it.
 */
using Application = Microsoft.Maui.Controls.Application;

namespace SafetyInspection.Services.Dialogs {
    public class FormsDialogService : IDialogService {

        public async Task DisplayAlert(string title, string message, string cancelButtonLabel) {
            await Application.Current.MainPage.DisplayAlert(title, message, cancelButtonLabel);
        }

    }
}
