using ObdaRix.ViewModels;
using SafetyInspection.ViewModels;

namespace SafetyInspection.Views;

public partial class SafetyChecklistPage : ContentPage
{
    public SafetyChecklistPage(CalendlyViewModel model = null)
    {
        InitializeComponent();
        BindingContext = new SafetyChecklistViewModel(model);
    }
}
