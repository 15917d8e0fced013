namespace SafetyInspection.Views;

public partial class RolePage : ContentPage
{
    public RolePage()
    {
        InitializeComponent();
    }

    private async void OnContinue(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new CreateAccountPage());
    }
}
