/*
 * Code-behind for a page that hides its navigation bar, gets a shared settings service from the
 * Splat locator, and widens one text element on non-English phones, also setting its height on
 * Android.
 */
using RGPopup.Maui.Extensions;
using RGPopup.Maui.Pages;
using SafetyInspection.Helpers;
using SafetyInspection.Services;
using Microsoft.Maui.Layouts;
using Path = System.IO.Path;
using Microsoft.Maui.Storage;
using Splat;

namespace SafetyInspection.Views;

public partial class EditInspectionPage : ContentPage
{
    private readonly IVariables _Variables;
    public EditInspectionPage()
    {
        NavigationPage.SetHasNavigationBar(this, false);
        _Variables = Locator.Current.GetService<IVariables>()!;
        InitializeComponent();
        // Must follow InitializeComponent, since the element it resizes exists only after the XAML
        // loads, and it needs _Variables set first.
        SetElementSize();
    }
    private void SetElementSize()
    {
        if (!_Variables.IsEnglish() && !_Variables.IsTablet())
        {
            RPSelectAllRemoveAllText.WidthRequest = 150;
            if (_Variables.IsAndroid())
                RPSelectAllRemoveAllText.HeightRequest = 60;
        }
    }
}
