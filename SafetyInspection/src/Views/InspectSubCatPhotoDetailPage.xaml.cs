/*
 * Hides the navigation bar and, each time the page appears, sets the Shell title view to a header
 * fetched asynchronously from the IVariables service resolved through Splat.
 */
using SafetyInspection.ViewModels;

using Splat;

namespace SafetyInspection.Views;

public partial class InspectSubCatPhotoDetailPage : ContentPage
{
    private readonly IVariables _Variables;

    public InspectSubCatPhotoDetailPage()
    {
        NavigationPage.SetHasNavigationBar(this, false);

        _Variables = Locator.Current.GetService<IVariables>();
        InitializeComponent();
    }

    protected override async void OnAppearing()
    {
        // SetHeaderTitle is async void, so OnAppearing returns before the header arrives.
        SetHeaderTitle();
    }

    public async void SetHeaderTitle()
    {
        Shell.SetTitleView(this, await _Variables.GetHeaderAsync());
    }
}
