using SafetyInspection.ViewModels;
using SafetyInspection.Models;
using Quararel.Maui.Abstractions;
using Quararel.Maui.Helpers;
using SafetyInspection.Helpers;

namespace SafetyInspection.Views;

public partial class InspectSubCatPage : ContentPage
{
	public InspectSubCatPage()
	{
		// Loads the XAML; row taps reach commands through this page's BindingContext.
		InitializeComponent();
	}
}
