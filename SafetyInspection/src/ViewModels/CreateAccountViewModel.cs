/*
 * Backs the account-creation screen: it holds the company name, email and password the user
 * enters, plus per-field error flags, frame colors and error texts for the view to bind to.
 * CreateAccountCommand runs CreateAccount, which first calls ValidateUserInput to mark each
 * invalid field and stops if any check fails. Valid input is packed into a string dictionary with
 * platform-dependent mode and platform entries and sent through the REST service's
 * CreateUserAccount. The response picks the next step: a new account opens AccountCreated, an
 * incomplete registration opens ProfilePage, and other outcomes show an alert through the dialog
 * service.
 */
using System.Text.RegularExpressions;
using SafetyInspection.Services.Dialogs;
using ObdaRix.Utilities;
using SafetyInspection.Views;
using ObdaRix.ViewModels;
using System.Windows.Input;
using SafetyInspection.Services;
using SafetyInspection.Services.Routing;
using ObdaRix.Models;
using ObdaRix.Resources;
using Splat;


namespace SafetyInspection.ViewModels
{
    public class CreateAccountViewModel : BaseViewModel
    {
        private readonly IDialogService _DialogService;
        private readonly IRestService _RestService;
        private readonly IVariables _Variables;
        private readonly IRoutingService _Routing;
        private string _CompanyName;
        private string _Email;
        private string _Password;
        private bool _IsCompanyErrorVisible;
        private Color _CompanyFrameBackgroundColor;
        private bool _IsEmailErrorVisible;
        private Color _EmailFrameBackgroundColor;
        private bool _IsPasswordErrorVisible;
        private Color _PasswordFrameBackgroundColor;
        private string _PasswordErrorText;
        private string _EmailErrorText;
        private int _FrameCornerRadius;

        public string CompanyName
        {
            get => _CompanyName;
            set => SetProperty(ref _CompanyName, value);
        }

        public string Email
        {
            get => _Email;
            set => SetProperty(ref _Email, value);
        }

        public string Password
        {
            get => _Password;
            set => SetProperty(ref _Password, value);
        }

        public bool IsCompanyErrorVisible
        {
            get => _IsCompanyErrorVisible;
            set => SetProperty(ref _IsCompanyErrorVisible, value);
        }

        public Color CompanyFrameBackgroundColor
        {
            get => _CompanyFrameBackgroundColor;
            set => SetProperty(ref _CompanyFrameBackgroundColor, value);
        }

        public bool IsEmailErrorVisible
        {
            get => _IsEmailErrorVisible;
            set => SetProperty(ref _IsEmailErrorVisible, value);
        }

        public Color EmailFrameBackgroundColor
        {
            get => _EmailFrameBackgroundColor;
            set => SetProperty(ref _EmailFrameBackgroundColor, value);
        }

        public bool IsPasswordErrorVisible
        {
            get => _IsPasswordErrorVisible;
            set => SetProperty(ref _IsPasswordErrorVisible, value);
        }

        public Color PasswordFrameBackgroundColor
        {
            get => _PasswordFrameBackgroundColor;
            set => SetProperty(ref _PasswordFrameBackgroundColor, value);
        }

        public string PasswordErrorText
        {
            get => _PasswordErrorText;
            set => SetProperty(ref _PasswordErrorText, value);
        }

        public string EmailErrorText
        {
            get => _EmailErrorText;
            set => SetProperty(ref _EmailErrorText, value);
        }

        public int FrameCornerRadius
        {
            get => _FrameCornerRadius;
            set => SetProperty(ref _FrameCornerRadius, value);
        }

        /// <summary>
        /// Bound to the create action and assigned in the constructor.
        /// </summary>
        public ICommand CreateAccountCommand { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dialogService"></param>
        /// <param name="restService"></param>
        /// <param name="routing"></param>
        public CreateAccountViewModel(
            IDialogService dialogService = null,
            IRestService restService = null,
            IRoutingService routing = null
        ) : base(routing)
        {
            // A passed-in service is used when given; a null argument falls back to the Splat
            // service locator, while _Variables and _Routing always come from the locator whatever
            // routing argument reached the base.
            _DialogService = dialogService ?? Locator.Current.GetService<IDialogService>();
            _RestService = restService ?? Locator.Current.GetService<IRestService>();
            _Variables = Locator.Current.GetService<IVariables>();
            _Routing = Locator.Current.GetService<IRoutingService>();

            // Every frame starts black so no field looks invalid before the first validation; the
            // corner radius is 2, raised to 6 on iOS.
            CompanyFrameBackgroundColor = Colors.Black;
            EmailFrameBackgroundColor = Colors.Black;
            PasswordFrameBackgroundColor = Colors.Black;
            FrameCornerRadius = 2;

            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                FrameCornerRadius = 6;
            }

            CreateAccountCommand = new Command(() => CreateAccount());
        }

        /// <summary>
        /// Parameterless constructor.
        /// </summary>
        public CreateAccountViewModel() : this(null, null, null)
        {
        }

        /// <summary>
        /// Create an Account for a new Customer
        /// </summary>
        /// <returns></returns>
        public async Task CreateAccount()
        {
            // Validation runs first and marks each bad field; when it returns false nothing is
            // sent and the method ends with the error flags showing.
            var success = ValidateUserInput();

            if (success)
            {
                // Form fields for the request; the password goes in unchanged under pwd.
                Dictionary<string, string> data = new() {
                    { "syskey", "YOUR_SYSKEY" },
                    { "companyName", CompanyName },
                    { "email", Email },
                    { "pwd", Password },
                };

                // iOS sends mode B with platform 1; every other platform sends mode F with
                // platform 2.
                string mode;
                string platform;
                if (DeviceInfo.Platform.ToString() == "iOS"){
                    mode = "B";
                    platform = "1";
                }
                else{
                    mode = "F";
                    platform = "2";
                }
                
                data.Add("mode", mode + "");
                data.Add("platform", platform + "");

                try
                {
                    // Any exception from this call, or from handling its response below, lands in
                    // the catch, and its message is shown in an alert.
                    var response = await _RestService.CreateUserAccount(data);
                    // The entered details are copied once and handed to whichever page opens next.
                    var calendlyUserData = new CalendlyViewModel()
                    {
                        Email = Email,
                        CompanyName = CompanyName,
                        Password = Password
                    };

                    // A null response skips every branch that reads it and reaches the generic
                    // error alert.
                    if (response != null && response.ResponseCode == System.Net.HttpStatusCode.OK)
                    {
                        // ResponseData is taken as the new user id and stored in the shared
                        // variables before AccountCreated opens.
                        _Variables.Userid = response.ResponseData;
                        await Application.Current.MainPage.Navigation.PushAsync(new AccountCreated(calendlyUserData));
                    }
                    else if (response != null && response.ResponseCode == System.Net.HttpStatusCode.BadRequest && response.MessageHeader.Contains("Incomplete Registration"))
                    {
                        // The incomplete-registration test must come before the plain BadRequest
                        // branch, which would otherwise catch this case too. ResponseData is split
                        // on '~' and the part at index 1 becomes the user id, so "a~42" gives
                        // "42". With no '~' the index throws and the catch shows the exception
                        // message.
                        var completedUserId = response.ResponseData.Split('~');
                        _Variables.Userid = completedUserId[1];
                        await _DialogService.DisplayAlert("Complete Profile", "Account already exists, please complete your profile.", AppResources.BtnOkay);
                        // Opens ProfilePage rather than AccountCreated so the existing account's
                        // profile can be completed.
                        await Application.Current.MainPage.Navigation.PushAsync(new ProfilePage(calendlyUserData));
                    }
                    else if (response != null && response.ResponseCode == System.Net.HttpStatusCode.BadRequest )
                    {
                        // Other BadRequest replies show the server's own header and message.
                        await _DialogService.DisplayAlert(response.MessageHeader, response.ResponseMessage, AppResources.BtnOkay);
                    }
                    else
                    {
                        // Any other status falls back to the localized registration error.
                        await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.RegistrationErrorOccurredMsg, AppResources.BtnOkay);
                    }
                }
                catch (Exception exception)
                {
                    await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle, exception.Message, AppResources.BtnOkay);   
                }
            }
        }

        /// <summary>
        /// Validate the user has entered the required data
        /// </summary>
        /// <returns>success</returns>
        private bool ValidateUserInput()
        {
            // Every field is checked even after one fails, so a single submit flags all invalid
            // fields at once; a valid field resets its frame to black and hides its error,
            // clearing marks left by an earlier attempt.
            bool success = true;

            // Company has no error text, only the flag and color; whitespace-only input counts as
            // empty.
            if (string.IsNullOrWhiteSpace(CompanyName))
            {
                CompanyFrameBackgroundColor = Colors.Red;
                IsCompanyErrorVisible = true;
                success = false;
            }
            else
            {
                CompanyFrameBackgroundColor = Colors.Black;
                IsCompanyErrorVisible = false;
            }

            // Email has two messages, one for empty input and one for input that
            // ValidateMethods.IsValidEmail rejects; on the valid path EmailErrorText keeps its old
            // value but is hidden.
            if (string.IsNullOrWhiteSpace(Email))
            {
                EmailErrorText = "Please enter your Email";
                EmailFrameBackgroundColor = Colors.Red;
                IsEmailErrorVisible = true;
                success = false;
            }
            // If the Email is entered, but is invalid
            else if (!string.IsNullOrWhiteSpace(Email) && !ValidateMethods.IsValidEmail(Email))
            {
                EmailErrorText = "Not a valid Email";
                EmailFrameBackgroundColor = Colors.Red;
                IsEmailErrorVisible = true;
                success = false;
            }
            else
            {
                EmailFrameBackgroundColor = Colors.Black;
                IsEmailErrorVisible = false;
            }

            if (string.IsNullOrWhiteSpace(Password))
            {
                PasswordErrorText = "Please enter your Password";
                PasswordFrameBackgroundColor = Colors.Red;
                IsPasswordErrorVisible = true;
                success = false;
            }
            else
            {
                // Lookaheads anchored at the start require at least 8 characters, a lowercase
                // letter, an uppercase letter and a digit anywhere; "Passw0rd" passes, "password1"
                // fails for want of an uppercase letter and "Pa1" fails on length. A match running
                // past 200 ms throws RegexMatchTimeoutException.
                var hasNumber = new Regex(@"^(?=.{8,})(?=.*[a-z])(?=.*[A-Z])(?=.*\d)", RegexOptions.None, TimeSpan.FromMilliseconds(200));
                var match = hasNumber.Match(Password);

                // if Not matching then error
                if (match.Success)
                {
                    PasswordFrameBackgroundColor = Colors.Black;
                    IsPasswordErrorVisible = false;
                }
                else
                {
                    PasswordFrameBackgroundColor = Colors.Red;
                    IsPasswordErrorVisible = true;
                    PasswordErrorText = "Password doesn't meet requirements";
                    success = false;
                }
            }

            // True only when all three fields passed.
            return success;
        }
    }
}
