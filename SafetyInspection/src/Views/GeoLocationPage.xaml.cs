/*
 * Page code-behind that hides its navigation bar, then builds the XAML-defined layout.
 */
using SafetyInspection.Helpers;
using SafetyInspection.ViewModels;

namespace SafetyInspection.Views;

public partial class GeoLocationPage : ContentPage
{
	public GeoLocationPage()
	{
        NavigationPage.SetHasNavigationBar(this, false);
		InitializeComponent();
	}
}
