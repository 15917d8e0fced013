/*
 * Shows a full-screen welcome page after account creation; its event handler pushes the profile
 * page onto the app's main navigation stack.
 */
using SafetyInspection.Services.Dialogs;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObdaRix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountCreated : ContentPage
    {
        private readonly IDialogService _DialogService;

        public AccountCreated()
        {
            InitializeComponent();
            // Hides the Shell navigation bar, so the page shows no header or back button.
            Shell.SetNavBarIsVisible(this, false);
            Shell.SetBackgroundColor(this, Color.White);
            Shell.SetForegroundColor(this, Color.Gray);
            this.lblMessage.Text = ObdaRix.Resources.AppResources.ObdaRixWelcomeMsg;
            _DialogService = Splat.Locator.Current.GetService<IDialogService>();
        }
        private async void CompleteProfileCommand(object sender, EventArgs e)
        {
            // Navigates through Application.Current.MainPage rather than this page's own
            // Navigation property.
            await Application.Current.MainPage.Navigation.PushAsync(new SafetyInspection.Views.ProfilePage());
        }
    }
}
