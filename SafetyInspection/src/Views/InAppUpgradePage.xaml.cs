namespace SafetyInspection.Views;

public partial class InAppUpgradePage : ContentPage
{
    public InAppUpgradePage()
    {
        InitializeComponent();
    }

    private async void OnClose(object sender, EventArgs e)
    {
        if (Navigation.ModalStack.Contains(this))
            await Navigation.PopModalAsync();
        else
            await Navigation.PopAsync();
    }
}
