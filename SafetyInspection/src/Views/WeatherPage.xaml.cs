/*
 * A MAUI page that hides its navigation bar, then loads its XAML-defined layout.
 */
using Microsoft.Maui.Controls;

namespace SafetyInspection.Views;

public partial class WeatherPage : ContentPage
{
    public WeatherPage()
    {
        NavigationPage.SetHasNavigationBar(this, false);
        InitializeComponent();
    }
}
