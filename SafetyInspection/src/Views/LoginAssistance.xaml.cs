/*
 * Backs a login help page that offers three ways to get help: it can request a password reset for
 * a typed email, post that email to a login help endpoint and show a message based on the reply,
 * or open the device mail composer addressed to support. Services come from the service locator.
 * The dismiss handler routes according to the selected app mode and the flag given at
 * construction, while the cancel command pops the modal. Button sizes are adjusted at construction
 * for non-English languages.
 */
using SafetyInspection.Services;
using SafetyInspection.Services.Dialogs;
using SafetyInspection.Services.Routing;
using ObdaRix.Resources;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Newtonsoft.Json;

namespace SafetyInspection.Views
{
    public partial class LoginAssistance : ContentPage
    {
        readonly IRoutingService _Routing;
        readonly IRestService _RestService;
        readonly IDialogService _DialogService;
        readonly bool _isNewLoginPage;
        /// <summary>
        /// Resolved in a field initializer, so it is already set when the constructor body runs and
        /// calls SetElementSize, before the other services are resolved.
        /// </summary>
        IVariables _Variables = Splat.Locator.Current.GetService<IVariables>();

        public Command CancelCommand { get; set; }

        public LoginAssistance(bool isNewLoginPage = false)
        {
            // Must run first: SetElementSize and the tap gesture below use named XAML elements
            // that exist only after this call.
            InitializeComponent();

            SetElementSize();

            _Routing = Splat.Locator.Current.GetService<IRoutingService>();
            CancelCommand = new Command(() =>
            {
                Cancel();
            });

            _RestService = Splat.Locator.Current.GetService<IRestService>();

            _DialogService = Splat.Locator.Current.GetService<IDialogService>();


            // The tap starts ResetPassword without awaiting it, so the "0" or "1" it returns is
            // not seen here.
            ResetPasswordLabel.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    ResetPassword();
                })
            });

            // Read by OnDismissButtonClicked to choose between the two login routes.
            _isNewLoginPage = isNewLoginPage;
        }

        /// <summary>
        /// Returns "0" after warning about a blank or whitespace email; otherwise returns "1" once
        /// the reset request completes and the success alert is closed.
        /// </summary>
        async Task<string> ResetPassword()
        {
            if (string.IsNullOrWhiteSpace(EmailEntry.Text))
            {
                await _DialogService.DisplayAlert(AppResources.NotificationAlertTitle, AppResources.ResetValidateEmailMsg, AppResources.BtnOkay);
                return "0";
            }
            await _RestService.ResetPassword(EmailEntry.Text);
            await _DialogService.DisplayAlert(AppResources.NotificationAlertTitle, AppResources.ResetSuccessMsg, AppResources.BtnOkay);
            return "1";
        }



        async void OnDismissButtonClicked(System.Object sender, System.EventArgs args)
        {
            // With SelectedApp at Apps.Single the screen returns to the previous page; otherwise it
            // routes to the login page it was opened for.
            if (_Variables.SelectedApp == (int)ObdaRix.Models.Apps.Single)
            {
                await _Routing.GoBack();
            }
            else if (_isNewLoginPage)
            {
                await _Routing.NavigateTo("///newLogin");
            }
            else
            {
                await _Routing.NavigateTo("//login");
            }
        }

        async void Cancel()
        {
            // Pops the top modal page of the main page's navigation stack, so it only closes this
            // page when the page was shown modally.
            await Application.Current.MainPage.Navigation.PopModalAsync();
        }

        async void EmailMyCredentialsCommand(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(EmailEntry.Text))
            {
                await Application.Current.MainPage.DisplayAlert("Notification", "Please enter your email.", "OK");
            }
            else
            {
                // Posts the typed email as the "email" parameter to the LoginHelp endpoint on the
                // current server domain and reads the body as a JSON string.
                RestService rest = new RestService(null, null);
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters["email"] = EmailEntry.Text;
                var response = JsonConvert.DeserializeObject<string>(await rest.PostWebServiceAsync(_Variables.GetServerDomain() + "/loginserv.asmx/LoginHelp", parameters));

                // Removes every "/g" before comparing; a reply of "Success-Verification/g" becomes
                // "Success-Verification".
                response = response.Replace("/g", "");

                // There are three outcomes: "Success-Verification" shows the verification notice,
                // "error" shows the not-found notice, and any other text counts as sent. Only the
                // two success paths clear the entry; after "error" the text stays so the user can
                // fix it.
                if(response == "Success-Verification")
                {
                    await Application.Current.MainPage.DisplayAlert("Notification", "A verification email has been sent. Please verify your account to login.", "OK");
                    EmailEntry.Text = "";
                }    
                else if(response != "error")
                {
                    await Application.Current.MainPage.DisplayAlert("Notification", "An email has been sent.", "OK");
                    EmailEntry.Text = "";
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Notification", "That email address could not be found.", "OK");

                }
            }
        }

        /// <summary>
        /// Opens the mail composer with a fixed recipient and subject and an empty body. Any
        /// exception, including lack of email support, is swallowed, so the page stays open with no
        /// message.
        /// </summary>
        async void EmailMyCredentialsCommandTwo(object sender, EventArgs e)
        {
            try
            {
                List<string> emailTo = new List<string>() { "support@helpdesk.example" };

                var message = new EmailMessage
                {
                    Subject = "Inspection App Login Assistance",
                    Body = "",
                    To = emailTo,
                };
                await Email.ComposeAsync(message);

            }
            catch (FeatureNotSupportedException)
            {
                // Email is not supported on this device
            }
            catch (Exception )
            {
                // Some other exception occurred
            }
        }

        /// <summary>
        /// Only non-English languages change sizes: tablets get 550-wide buttons with their XAML
        /// heights, and phones get 320 by 60. In English the XAML sizes are kept.
        /// </summary>
        private void SetElementSize()
        {
            if(!_Variables.IsEnglish())
            {
                if(_Variables.IsTablet())
                {
                    BtnEmailCredentials.WidthRequest = 550;
                    BtnEmailSupport.WidthRequest = 550;
                }
                else
                {
                    BtnEmailCredentials.WidthRequest = 320;
                    BtnEmailSupport.WidthRequest = 320;
                    BtnEmailCredentials.HeightRequest = 60;
                    BtnEmailSupport.HeightRequest = 60;
                }
            }
        }
    }
}
