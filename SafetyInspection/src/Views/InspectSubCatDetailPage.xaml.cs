/*
 * Builds a Shell content page that hides the navigation bar, sets a template for the photo list,
 * resizes an add button for non-English phone layouts, and reloads its title view every time the
 * page appears.
 */
namespace SafetyInspection.Views;

using System;
using System.Diagnostics.CodeAnalysis;
using Helpers;
using Splat;

/// <summary>
/// Interaction logic for InspectSubCatDetailPage.xaml
/// </summary>
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class InspectSubCatDetailPage : ContentPage
{
    #region Declarations

    private readonly IVariables _Variables;

    #endregion

    #region Constructor
    public InspectSubCatDetailPage()
    {
        NavigationPage.SetHasNavigationBar(this, false);

        _Variables = Locator.Current.GetService<IVariables>();

        InitializeComponent();
        // PhotoList is created by InitializeComponent, so the template can only be assigned after
        // it.
        PhotoList.ItemTemplate = LoadDataTemplate();

        SetElementSize();
    }
    #endregion

    private void SetElementSize()
    {
        // Both checks must fail: a non-English phone gets width 300, and on Android also height
        // 60.
        if (!_Variables.IsEnglish() && !_Variables.IsTablet()) {
            // ARB Mobile
            BtnAddNewParties.WidthRequest = 300;

            if (_Variables.IsAndroid()) {
                // Android
                BtnAddNewParties.HeightRequest = 60;
            }
        }
    }

    protected async override void OnAppearing()
    {
        SetHeaderTitle();
    }

    public async void SetHeaderTitle()
    {
        Shell.SetTitleView(this, await _Variables.GetHeaderAsync());
    }

}
