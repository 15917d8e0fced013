/*
 * Shows the follow-up screen after sign-up, where the user can book a walkthrough or go straight
 * into the app. Both buttons start the same sign-in, SendLoginStepOne, built from the details held
 * in _Calendy. AwaitLogin turns any failure into an alert. On success the session variables,
 * crash-report user and shell menu are loaded in that order. IsBusy is shared between the sign-in
 * and its error handler.
 */
using Microsoft.Extensions.Logging;
using SafetyInspection.Models;
using SafetyInspection.Services;
using ObdaRix;
using ObdaRix.Models;
using ObdaRix.Resources;
using ObdaRix.ViewModels;
using Quararel.Maui.Logging;

namespace SafetyInspection.Views;

public partial class WhatNextPage : ContentPage
{
    /// <summary>
    /// All four services come from the Splat locator in the constructor, not from constructor
    /// parameters.
    /// </summary>
    private readonly IVariables _Variables;
    private readonly IRestService _RestService;
    private readonly ISentryLogger _CrashReporting;
    private readonly ISegmentLogger _Segments;
    /// <summary>
    /// Every handler reads the sign-up details from this model. It defaults to null when the page
    /// is built without one.
    /// </summary>
    private CalendlyViewModel _Calendy { get; set; }
    public WhatNextPage(CalendlyViewModel model = null)
    {
        InitializeComponent();
        Shell.SetNavBarIsVisible(this, false);
        Shell.SetBackgroundColor(this, Colors.White);
        Shell.SetForegroundColor(this, Colors.Gray);
        lblMessage.Text = AppResources.SafetyInspectionWhatNextMsg;
        // Both buttons use the same size, chosen from the display width. The second button copies
        // the first rather than measuring again.
        btnScheduleWalkthrough.FontSize = GetFontSizeBasedOnDevice();
        btnContinueToApp.FontSize = btnScheduleWalkthrough.FontSize;
        _Calendy = model;
        _RestService = Splat.Locator.Current.GetService<IRestService>();
        _Variables = Splat.Locator.Current.GetService<IVariables>();
        _CrashReporting = Splat.Locator.Current.GetService<ISentryLogger>();
        _Segments = Splat.Locator.Current.GetService<ISegmentLogger>();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Identifies the user by company, email and full name each time the page appears.
        _Segments?.IdentifyUser(_Calendy.CompanyName, _Calendy.Email, _Calendy.FullName, true);
    }

    private async void ScheduleWalkthroughCommand(object sender, EventArgs e)
    {
        var ticketGeneralMessage = $"Name: {_Calendy.FullName}" +
            $"Email: {_Calendy.Email}" +
            $"Phone: {_Calendy.Phone}" +
            $"Company: {_Calendy.CompanyName}";
        _Segments?.LogAction("LandingPage", "Schedule Walkthrough", ticketGeneralMessage, true);
        // Appends name, email, phone as a1 and company as a2 to the scheduling link's query
        // string.
        var calendlyUrl = AppResources.CalendlyIntegrationLink +
            $"?name={_Calendy.FullName}" +
            $"&email={_Calendy.Email}" +
            $"&a1={_Calendy.Phone}" +
            $"&a2={_Calendy.CompanyName}";

        // Sign-in and opening the link run at the same time.
        var login = SendLoginStepOne();
        // The sign-in task was started before this line. Its request is in flight while the
        // browser opens, and it is awaited only afterwards.
        await Launcher.OpenAsync(new Uri(calendlyUrl));
        await AwaitLogin(login);
    }

    private async void ContinueToAppCommand(object sender, EventArgs e)
    {
        await AwaitLogin(SendLoginStepOne());
    }

    /// <summary>
    /// Any exception from the sign-in task clears IsBusy and shows a network alert. The task's
    /// string result is discarded.
    /// </summary>
    private async Task AwaitLogin(Task login)
    {
        try
        {
            await login;
        }
        catch
        {
            IsBusy = false;
            await DisplayAlert("Error", "There was a problem logging in. Please ensure you have a network connection.", "OK");
        }
    }

    private async Task<string> SendLoginStepOne()
    {
        // Set back to false at the end of this method, or by AwaitLogin's catch if a step throws.
        IsBusy = true;
        // syskey joins a fixed prefix, the platform, the app version and the device model,
        // separated by "~".
        var parameters = new Dictionary<string, string>
        {
            { "username", _Calendy.Email },
            { "password", _Calendy.Password },
            { "syskey", "YOUR_SYSKEY~" + DeviceInfo.Platform.ToString() + "~" + Variables.AppVer + "~" + DeviceInfo.Model }
        };
        var ticketGeneralMessage = $"Name: {_Calendy.FullName}" +
            $"Email: {_Calendy.Email}" +
            $"Phone: {_Calendy.Phone}" +
            $"Company: {_Calendy.CompanyName}";
        _Segments?.LogAction("LandingPage", "Continue to App", ticketGeneralMessage, true);
        string Response = await _RestService.PostWebServiceAsync(_Variables.GetServerDomain() + "/loginserv.asmx/LoginInspectionUser", parameters);
        var rawResponse = Response;
        Response = Response.Replace("/g", "");
        // A body that parses as WebServiceResponse is handled as a failure and skips sign-in. Only
        // a body that does not parse leads on to load the user. userObj is read from the raw text,
        // before "/g" was stripped.
        if (!TryParseJSON(Response))
        {
            var userObj = Newtonsoft.Json.JsonConvert.DeserializeObject<List<InspUser>>(rawResponse);
            // Falls back to false when the flag request throws, so sign-in goes on.
            bool photoControlFlag = await TryGetPhotoControlFlagAsync();
            // Only the first user in the list supplies the account data and session token.
            _Variables.LoadVariablesAfterSuccessfulLogin(userObj[0], _Calendy.Email, _Calendy.Password, photoControlFlag, userObj[0].SessionToken);
            _CrashReporting.AddUserInfo(_Variables.Userid, _Variables.UsersEmail, _Variables.UsersName);
            Shell.SetNavBarIsVisible(this, false);
            // The menu is fetched after the variables are loaded, so the request uses the new
            // session.
            await (Shell.Current as AppShell).GetMenuHttp();
        }
        IsBusy = false;
        // Returns "0" whether or not sign-in ran. The callers ignore it.
        return "0";
    }

    private bool TryParseJSON(string json)
    {
        try
        {
            // Only the absence of an exception counts here; the result itself is not inspected.
            Newtonsoft.Json.JsonConvert.DeserializeObject<WebServiceResponse>(json);
            return true;
        }
        catch
        {
            return false;
        }
    }

    private async Task<bool> TryGetPhotoControlFlagAsync()
    {
        try
        {
            return await _RestService.GetPhotoControlFlagAsync();
        }
        catch
        {
            return false;
        }
    }

    public double GetFontSizeBasedOnDevice()
    {
        var appWidth = DeviceDisplay.Current.MainDisplayInfo.Width /
                                    DeviceDisplay.Current.MainDisplayInfo.Density;

        // For example, 1080 pixels at density 2.75 gives about 393 units, which is under 480, so
        // the Small size is used.
        if (appWidth < 480)
            return Device.GetNamedSize(NamedSize.Small, typeof(Button));
        else
            return Device.GetNamedSize(NamedSize.Large, typeof(Button));
    }
}
