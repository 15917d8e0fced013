/*
 * Shows a welcome page with the shell's navigation bar and tab bar hidden and a localized welcome
 * text. It keeps the view model it was given and hands it on to the profile page when the user
 * chooses to complete the profile.
 */
using SafetyInspection.Services.Dialogs;
using ObdaRix.ViewModels;
using Splat;


namespace SafetyInspection.Views;

public partial class AccountCreated : ContentPage
{
    private readonly IDialogService _DialogService;
    public CalendlyViewModel model;
    public AccountCreated(CalendlyViewModel model = null)
	{
        InitializeComponent();
        Shell.SetNavBarIsVisible(this, false);
        Shell.SetBackgroundColor(this, Colors.White);
        Shell.SetForegroundColor(this, Colors.Gray);
        Shell.SetTabBarIsVisible(this, false);
        lblMessage.Text = ObdaRix.Resources.AppResources.ObdaRixWelcomeMsg;
        _DialogService = Locator.Current.GetService<IDialogService>();
        this.model = model;
    }

    /// <summary>
    /// Pushes onto the application's main page navigation stack rather than this page's own, and
    /// passes along the constructor's model, which may be null.
    /// </summary>
    private async void CompleteProfileCommand(object sender, EventArgs e)
    {
        await Application.Current.MainPage.Navigation.PushAsync(new ProfilePage(model));
    }
}
