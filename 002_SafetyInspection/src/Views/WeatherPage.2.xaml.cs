using SafetyInspection.ViewModels;

namespace SafetyInspection.Views;
public partial class WeatherPage : ContentPage
{
    public WeatherPage()
    {
        this.InitializeComponent();
        // Replaces the view model created in the XAML; bindings use this instance.
        this.BindingContext = new WeatherViewModel();
    }
}
