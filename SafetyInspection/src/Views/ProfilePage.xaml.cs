using ObdaRix.ViewModels;
using SafetyInspection.ViewModels;

namespace SafetyInspection.Views;

public partial class ProfilePage : ContentPage
{
    public ProfilePage(CalendlyViewModel model = null)
    {
        InitializeComponent();
        BindingContext = new ProfileViewModel(model);
    }
}
