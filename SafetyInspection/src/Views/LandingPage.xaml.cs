/*
 * Entry screen with its shell navigation and tab bars hidden; its two buttons push the login page
 * or the role page onto the main page's navigation stack, and each appearance reports the install
 * to a segment logger resolved from Splat.
 */
using System;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Splat;
using Quararel.Maui.Logging;
using static Quararel.Maui.Platform;

namespace SafetyInspection.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class LandingPage : ContentPage
{
	public LandingPage()
	{
		InitializeComponent();
		Microsoft.Maui.Controls.Shell.SetNavBarIsVisible(this, false);
		Microsoft.Maui.Controls.Shell.SetTabBarIsVisible(this, false);
	}

    async void LoginCommand(System.Object sender, System.EventArgs e)
    {
		await Microsoft.Maui.Controls.Application.Current.MainPage.Navigation.PushAsync(new NewLoginPage());
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
		// Only the getters run here; both values are discarded.
		_ = DeviceService.AppVersion;
		_ = DeviceService.OsVersion;
		// The null-conditional skips logging when no ISegmentLogger is registered.
		Locator.Current.GetService<ISegmentLogger>()?.IdentifyInstall(true);
	}

    async void GetStartedCommand(System.Object sender, System.EventArgs e)
    {
		Locator.Current.GetService<ISegmentLogger>()?.LogAction("LandingPage", "Get Started", "", true);
		await Microsoft.Maui.Controls.Application.Current.MainPage.Navigation.PushAsync(new RolePage());
	}
}
