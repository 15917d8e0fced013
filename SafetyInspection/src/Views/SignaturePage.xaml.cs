/*
 * Hides the navigation bar for this page, then builds its compiled XAML layout.
 */
namespace SafetyInspection.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class SignaturePage : ContentPage
{
    public SignaturePage()
    {
        NavigationPage.SetHasNavigationBar(this, false);
        InitializeComponent();
    }
}
