/*
 * Shows a message page with two buttons: one opens an external scheduling link, and the other
 * pushes the login page onto the app's main page navigation. The constructor hides the Shell
 * navigation bar, sets the colours and gives both buttons the same device-based font size.
 */
using ObdaRix.Resources;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObdaRix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WhatNextPage : ContentPage
    {
        public WhatNextPage()
        {
            InitializeComponent();

            Shell.SetNavBarIsVisible(this, false);

            Shell.SetBackgroundColor(this, Color.White);
            Shell.SetForegroundColor(this, Color.Gray);

            lblMessage.Text = AppResources.SafetyInspectionWhatNextMsg;

            btnScheduleWalkthrough.FontSize = GetFontSizeBasedOnDevice();
            // Copies the first button's size so both buttons always match.
            btnContinueToApp.FontSize = btnScheduleWalkthrough.FontSize;
        }

        private async void ScheduleWalkthroughCommand(object sender, EventArgs e)
        {
            await Launcher.OpenAsync(new Uri(AppResources.CalendlyIntegrationLink));
        }

        private async void ContinueToAppCommand(object sender, EventArgs e)
        {
            await Application.Current.MainPage.Navigation.PushAsync(new SafetyInspection.Views.LoginPage());
        }

        public double GetFontSizeBasedOnDevice()
        {
            // Width is in pixels, so dividing by density gives device-independent units; for
            // example, 1080 px at density 3 is 360, which is under 480 and picks Small.
            if ((DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density) < 480)
            {
                return Device.GetNamedSize(NamedSize.Small, typeof(Button));
            }
            else
            {
                return Device.GetNamedSize(NamedSize.Medium, typeof(Button));
            }
        }
    }
}
