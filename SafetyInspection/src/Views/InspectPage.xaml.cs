/*
 * Code-behind for a MAUI page that passes itself to its view model so that view model can reach
 * the page's list view, and sets the shell title view from a header fetched each time the page
 * appears.
 */
using Microsoft.Maui.Controls;
using SafetyInspection.ViewModels;
using ObdaRix.Services;

namespace SafetyInspection.Views;

public partial class InspectPage : ContentPage, IHasListView
{
    private readonly IVariables _Variables;

    ListView IHasListView.LView => CatView;
    
    protected override void OnBindingContextChanged()
    {
        if (BindingContext is IHasListViewModel viewModel)
        {
            // Lets the view model reach CatView through IHasListView.LView; a binding context of
            // any other type is ignored.
            viewModel.View = this;
        }
        base.OnBindingContextChanged();
    }

    public InspectPage()
    {
		NavigationPage.SetHasNavigationBar(this, false);
		_Variables = Splat.Locator.Current.GetService<IVariables>();
        InitializeComponent();
	}
    
    protected override async void OnAppearing()
    {
        SetHeaderTitle();
    }

    public async void SetHeaderTitle()
    {
        // The title view is set only once GetHeaderAsync completes, so the page can appear briefly
        // without it.
        Shell.SetTitleView(this, await _Variables.GetHeaderAsync());
    }
}
