/*
 * Hides the navigation bar, resolves the shared IVariables service and builds the page, then
 * replaces the Shell title view with a header fetched from that service each time the page
 * appears.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using static Microsoft.Maui.Controls.Button;
using static Microsoft.Maui.Controls.Page;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Platform;
using Stream = System.IO.Stream;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using Path = System.IO.Path;
using SafetyInspection.Services;
using Splat;

namespace SafetyInspection.Views;

public partial class InspectSubCatPage : ContentPage
{
    private readonly IVariables _Variables;

    public InspectSubCatPage()
    {
        NavigationPage.SetHasNavigationBar(this, false);
        // Resolved through Splat's Locator before the XAML and content are initialized.
        _Variables = Locator.Current.GetService<IVariables>();
        InitializeComponent();
        InitializeContent();
    }

    /// <summary>
    /// Runs on every appearance, so the header is refreshed on each return to this page.
    /// </summary>
    protected async override void OnAppearing()
    {
        // update header
        SetHeaderTitle();
    }

    public async void SetHeaderTitle()
    {
        // Awaits the header view from IVariables before attaching it as this page's Shell title
        // view.
        Shell.SetTitleView(this, await _Variables.GetHeaderAsync());
    }
}
