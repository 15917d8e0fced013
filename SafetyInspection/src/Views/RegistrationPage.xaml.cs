/*
 * XAML page code-behind whose constructor only loads the page's compiled XAML layout.
 */
namespace SafetyInspection.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class RegistrationPage : ContentPage
{
	public RegistrationPage()
	{
		InitializeComponent();
	}
}
