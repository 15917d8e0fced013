/*
 * Backs a profile form that collects a first name, a last name and a phone number, checks them,
 * and sends them to a REST service before opening the safety checklist page. The bound properties
 * drive each field's frame color and error label through SetProperty. The checklist command runs
 * RegisterUserProfile. That method validates the fields, builds a parameter dictionary and calls
 * TryToRegisterInRestService, then either pushes SafetyChecklistPage or shows an alert. Phone
 * input is filtered as it changes, because the OnPropertyChanged override watches PhoneNumber and
 * trims characters until the text parses as a number.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Newtonsoft.Json;
using SafetyInspection.Services;
using SafetyInspection.Services.Dialogs;
using SafetyInspection.Services.Routing;
using SafetyInspection.Views;
using ObdaRix.Models;
using ObdaRix.Resources;
using ObdaRix.ViewModels;
using Splat;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;

namespace SafetyInspection.ViewModels
{
    internal class ProfileViewModel : BaseViewModel
    {
        #region --Properties--

        private readonly IRoutingService _NavigationService;
        private readonly IDialogService _DialogService;
        private readonly IRestService _RestService;
        private readonly IVariables _Variables;
        private readonly IRoutingService _Routing;
        /// <summary>
        /// Supplies Email, CompanyName and Password to the model passed to the checklist page; when
        /// this is null, those three values are null there too.
        /// </summary>
        public CalendlyViewModel model;
        private string _FirstName;
        private string _LastName;
        private string _PhoneNumber;
        private bool _IsFirstNameErrorVisible;
        private Color _FirstNameFrameBackgroundColor;
        private bool _IsLastNameErrorVisible;
        private Color _LastNameFrameBackgroundColor;
        private bool _IsPhoneErrorVisible;
        private Color _PhoneFrameBackgroundColor;
        private int _FrameCornerRadius;
        private string _PhoneNumberErrorMessage;

        #endregion

        #region --Commands--

        public ICommand SafetyChecklistCommand { get; set; }

        #endregion

        #region --Public Properties--

        public string FirstName
        {
            get { return _FirstName; }
            set { SetProperty(ref _FirstName, value); }
        }

        public string LastName
        {
            get { return _LastName; }
            set { SetProperty(ref _LastName, value); }
        }

        public string PhoneNumber
        {
            get { return _PhoneNumber; }
            set { SetProperty(ref _PhoneNumber, value); }
        }

        public bool IsFirstNameErrorVisible
        {
            get { return _IsFirstNameErrorVisible; }
            set { SetProperty(ref _IsFirstNameErrorVisible, value); }
        }

        public Color FirstNameFrameBackgroundColor
        {
            get { return _FirstNameFrameBackgroundColor; }
            set { SetProperty(ref _FirstNameFrameBackgroundColor, value); }
        }

        public bool IsLastNameErrorVisible
        {
            get { return _IsLastNameErrorVisible; }
            set { SetProperty(ref _IsLastNameErrorVisible, value); }
        }

        public Color LastNameFrameBackgroundColor
        {
            get { return _LastNameFrameBackgroundColor; }
            set { SetProperty(ref _LastNameFrameBackgroundColor, value); }
        }

        public bool IsPhoneErrorVisible
        {
            get { return _IsPhoneErrorVisible; }
            set { SetProperty(ref _IsPhoneErrorVisible, value); }
        }

        public Color PhoneFrameBackgroundColor
        {
            get { return _PhoneFrameBackgroundColor; }
            set { SetProperty(ref _PhoneFrameBackgroundColor, value); }
        }

        public int FrameCornerRadius
        {
            get { return _FrameCornerRadius; }
            set { SetProperty(ref _FrameCornerRadius, value); }
        }

        public string PhoneNumberErrorMessage
        {
            get { return _PhoneNumberErrorMessage; }
            set { SetProperty(ref _PhoneNumberErrorMessage, value); }
        }

        #endregion


        /// <summary>
        /// Each injected service falls back to the Splat locator when null, so the parameterless
        /// and model-taking constructors get every service from the locator.
        /// </summary>
        public ProfileViewModel(IRoutingService navigationService = null, IDialogService dialogService = null, IRestService restService = null, IRoutingService routing = null) : base(routing)
        {
            _NavigationService = navigationService ?? Locator.Current.GetService<IRoutingService>();
            _DialogService = dialogService ?? Locator.Current.GetService<IDialogService>();
            _RestService = restService ?? Locator.Current.GetService<IRestService>();
            _Variables = Locator.Current.GetService<IVariables>();
            _Routing = Locator.Current.GetService<IRoutingService>();
            // Frames start black and only turn red after a failed validation in
            // RegisterUserProfile.
            FirstNameFrameBackgroundColor = Colors.Black;
            LastNameFrameBackgroundColor = Colors.Black;
            PhoneFrameBackgroundColor = Colors.Black;
            // Corner radius is 2 on every platform except iOS, which gets 6.
            FrameCornerRadius = 2;
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                FrameCornerRadius = 6;
            }

            // The lambda starts RegisterUserProfile without awaiting it, so the command returns at
            // once while validation, the request and navigation continue.
            SafetyChecklistCommand = new Command(() =>
            {
                RegisterUserProfile();
            });
        }
        public ProfileViewModel() : this(null, null, null, null)
        { }
        /// <summary>
        /// Keeps the incoming model so its account fields can be copied forward once registration
        /// succeeds.
        /// </summary>
        public ProfileViewModel(CalendlyViewModel model = null) : this(null, null, null, null)
        {
            this.model = model;
        }

        /// <summary>
        /// Validates the form, then registers the profile and, on success, opens the checklist page
        /// with a new model. That model merges the entered name and phone with the account fields
        /// of the stored model.
        /// </summary>
        private async Task RegisterUserProfile()
        {
            bool isEverythingOk = true;
            // All three fields are checked before any early return, so every bad field is flagged
            // at once. A valid field resets to black with its error hidden, which clears errors
            // left from an earlier attempt.
            if (string.IsNullOrWhiteSpace(FirstName))
            {
                FirstNameFrameBackgroundColor = Colors.Red;
                IsFirstNameErrorVisible = true;
                isEverythingOk = false;
            }
            else
            {
                FirstNameFrameBackgroundColor = Colors.Black;
                IsFirstNameErrorVisible = false;
            }

            if (string.IsNullOrWhiteSpace(LastName))
            {
                LastNameFrameBackgroundColor = Colors.Red;
                IsLastNameErrorVisible = true;
                isEverythingOk = false;
            }
            else
            {
                LastNameFrameBackgroundColor = Colors.Black;
                IsLastNameErrorVisible = false;
            }

            if (string.IsNullOrWhiteSpace(PhoneNumber))
            {
                PhoneFrameBackgroundColor = Colors.Red;
                PhoneNumberErrorMessage = "Please enter your Phone Number";
                IsPhoneErrorVisible = true;
                isEverythingOk = false;
            }
            else if (!string.IsNullOrWhiteSpace(PhoneNumber) && PhoneNumber.Length < 6)
            {
                PhoneFrameBackgroundColor = Colors.Red;
                PhoneNumberErrorMessage = "Please enter valid Phone Number";
                IsPhoneErrorVisible = true;
                isEverythingOk = false;
            }
            else
            {
                PhoneFrameBackgroundColor = Colors.Black;
                IsPhoneErrorVisible = false;
            }


            // Nothing is sent while any field is flagged.
            if (!isEverythingOk)
            {
                return;
            }

            // The request carries the syskey entry, the user id held in IVariables, and the three
            // form values under the service's key names.
            var parameters = new Dictionary<string, string>();
            parameters["syskey"] = "YOUR_SYSKEY";
            parameters["userid"] = _Variables.Userid;
            parameters["firstName"] = FirstName;
            parameters["lastName"] = LastName;
            parameters["workPhone"] = PhoneNumber;

            WebServiceResponse serviceResponse = await TryToRegisterInRestService(parameters);

            // A null response comes from an exception in TryToRegisterInRestService and falls
            // through to the generic alert at the end.
            if (serviceResponse != null && serviceResponse.ResponseCode == HttpStatusCode.OK)
            {
                var _model = new CalendlyViewModel
                {
                    FullName = FirstName + " " + LastName,
                    Phone= PhoneNumber,
                    Email= model?.Email,
                    CompanyName = model?.CompanyName,
                    Password = model?.Password
               };
                
                // FullName joins the two names with one space, so "Ann" and "Lee" become "Ann
                // Lee".
                await Application.Current.MainPage.Navigation.PushAsync(new SafetyChecklistPage(_model));
                
            }
            else if (serviceResponse != null && serviceResponse.ResponseCode == HttpStatusCode.BadRequest)
            {
                // On BadRequest, the server's own header and message are shown when a header is
                // present; otherwise the generic registration error is shown.
                if (!string.IsNullOrEmpty(serviceResponse.MessageHeader))
                {
                    await _DialogService.DisplayAlert(serviceResponse.MessageHeader, serviceResponse.ResponseMessage, AppResources.BtnOkay);
                }
                else
                {
                    await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.RegistrationErrorOccurredMsg, AppResources.BtnOkay);
                }
            }
            else
            {
                // Something went wrong! Display error message.
                await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle,AppResources.RegistrationErrorOccurredMsg,AppResources.BtnOkay);
            }
        }
        /// <summary>
        /// Any exception from the REST call is turned into null, so network or parsing failures
        /// reach the user as the generic registration error instead of escaping the command.
        /// </summary>
        private async Task<WebServiceResponse> TryToRegisterInRestService(Dictionary<string, string> parameters)
        {
            try
            {
                return await _RestService.RegisterInspectionUserProfile(parameters);
            }
            catch (Exception)
            {
                return null;
             
            }
        }

        /// <summary>
        /// Runs the base notification first, then applies the phone filter only for PhoneNumber
        /// changes.
        /// </summary>
        protected override async void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == "PhoneNumber")
            {
                PhoneTextChangedCommand();
            }
        }

        /// <summary>
        /// Drops the last character whenever the text holds a dot, space or comma, or fails
        /// Double.TryParse. Setting PhoneNumber goes back through SetProperty, so when that raises
        /// the notification again this check repeats on the shorter text until it passes or becomes
        /// empty.
        /// </summary>
        private void PhoneTextChangedCommand()
        {
            if (string.IsNullOrEmpty(PhoneNumber))
                return;
            double val;
            // For example, "12a" fails to parse and becomes "12", which parses and stops. "1a2"
            // loses "2" and then "a", ending as "1", because trimming always removes the last
            // character rather than the bad one.
            if ((PhoneNumber.Contains(".") || PhoneNumber.Contains(" ") || PhoneNumber.Contains(",") || !Double.TryParse(PhoneNumber, out val)))
            {
                PhoneNumber = PhoneNumber.Substring(0, PhoneNumber.Length - 1);
            }
        }
    }
}
