namespace SafetyInspection.Views;

public partial class InAppUpgradePage : ContentPage
{
    public InAppUpgradePage()
    {
        InitializeComponent();
    }

    private async void OnClose(object sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }
}
