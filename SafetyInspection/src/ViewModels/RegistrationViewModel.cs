/*
 * Drives a two-step sign-up form shown as a modal page. When the page appears it fills the "how
 * did you hear about us" and state lists locally, fetches the checkbox groups from the server, and
 * shows step one. Continue validates the personal fields, posts them, keeps the user id the server
 * returns in newUserId, and switches to step two. Register validates again, requires a company,
 * builds the address, phone and service-list parameters, and posts them with that id. On success
 * it closes the modal. Every command dereferences SelectedHowDidYouHearAboutUs, so OnPageAppearing
 * must run before any command does.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http.Json;
using System.Windows.Input;
using Newtonsoft.Json;
using SafetyInspection.Models;
using SafetyInspection.Services;
using SafetyInspection.Services.Dialogs;
using SafetyInspection.Services.Routing;
using ObdaRix.Models;
using ObdaRix.Resources;
using ObdaRix.Utilities;
using Splat;
using Quararel.Maui.Models;
using Quararel.Maui.Models.Enums;
using Color = Microsoft.Maui.Graphics.Color;

namespace SafetyInspection.ViewModels;

class RegistrationViewModel : BaseViewModel
    {
        #region Fields

        private readonly IRoutingService _NavigationService;
        private readonly IDialogService _DialogService;
        private readonly IRestService _RestService;
        private readonly IVariables _Variables;
        private readonly IRoutingService _Routing;
        #endregion Fields

        #region Properties               
        /// <summary>
        /// Set in OnPageAppearing from _Variables.JobStat: "online" picks the plain logo and any
        /// other value picks the red one.
        /// </summary>
        private string _HeaderImg;
        public string HeaderImg
        {
            get => _HeaderImg;
            set => SetProperty(ref _HeaderImg, value);
        }

        /// <summary>
        /// Every assignment in this class sets these two flags to opposite values, so exactly one
        /// step panel is visible. Step two appears only after step one gets a "200" response.
        /// </summary>
        private bool _IsStepOneVisible;
        public bool IsStepOneVisible
        {
            get => _IsStepOneVisible;
            set => SetProperty(ref _IsStepOneVisible, value);
        }

        private bool _IsStepTwoVisible;
        public bool IsStepTwoVisible
        {
            get => _IsStepTwoVisible;
            set => SetProperty(ref _IsStepTwoVisible, value);
        }

        private string _FirstName;
        public string FirstName
        {
            get => _FirstName;
            set => SetProperty(ref _FirstName, value);
        }

        private string _LastName;
        public string LastName
        {
            get => _LastName;
            set => SetProperty(ref _LastName, value);
        }
                
        private string _JobTitle;
        public string JobTitle
        {
            get => _JobTitle;
            set => SetProperty(ref _JobTitle, value);
        }

        private string _Email;
        public string Email
        {
            get => _Email;
            set => SetProperty(ref _Email, value);
        }

        private string _ConfirmEmail;
        public string ConfirmEmail
        {
            get => _ConfirmEmail;
            set => SetProperty(ref _ConfirmEmail, value);
        }

        /// <summary>
        /// None of the register or validation paths checks this for null. LoadHowDidYouHearAboutUs
        /// sets it to the "Select" item, and an item whose Text is "Select" or empty counts as no
        /// choice.
        /// </summary>
        private DropDownListItem _SelectedHowDidYouHearAboutUs;
        public DropDownListItem SelectedHowDidYouHearAboutUs
        {
            get => _SelectedHowDidYouHearAboutUs;
            set => SetProperty(ref _SelectedHowDidYouHearAboutUs, value);
        }
        public ObservableCollection<DropDownListItem> HowDidYouHearAboutUs { get; }

        private string _Company;
        public string Company
        {
            get => _Company;
            set => SetProperty(ref _Company, value);
        }

        private string _Address1;
        public string Address1
        {
            get => _Address1;
            set => SetProperty(ref _Address1, value);
        }

        private string _Address2;
        public string Address2
        {
            get => _Address2;
            set => SetProperty(ref _Address2, value);
        }

        private string _City;
        public string City
        {
            get => _City;
            set => SetProperty(ref _City, value);
        }

        /// <summary>
        /// No default is set, so this stays null until the user picks a state; step two then sends
        /// a null "state" parameter.
        /// </summary>
        private DropDownListItem _SelectedState;
        public DropDownListItem SelectedState
        {
            get => _SelectedState;
            set => SetProperty(ref _SelectedState, value);
        }
        public ObservableCollection<DropDownListItem> States { get; }

        private string _ZipCode;
        public string ZipCode
        {
            get => _ZipCode;
            set => SetProperty(ref _ZipCode, value);
        }

        private string _PhoneNumber;
        public string PhoneNumber
        {
            get => _PhoneNumber;
            set => SetProperty(ref _PhoneNumber, value);
        }
        private string _CellPhoneNumber;
        public string CellPhoneNumber
        {
            get => _CellPhoneNumber;
            set => SetProperty(ref _CellPhoneNumber, value);
        }
        /// <summary>
        /// Filled from the server's service groups, one item per group, by LoadChecklists.
        /// </summary>
        public ObservableCollection<CheckboxListItem> CheckboxItems { get; }
        /// <summary>
        /// RegisterStepTwo casts each element to CheckboxListItem, so an element of any other type
        /// throws InvalidCastException there. Only items whose IsChecked is true are counted.
        /// </summary>
        public IList<object> SelectedCheckboxItems { get; }
                
        #endregion Properties        
        #region Commands

        public ICommand CancelCommand { get; set; }
        public ICommand ContinueCommand { get; set; }
        public ICommand RegisterCommand { get; set; }
        

        #endregion Commands

        /// <summary>
        /// Holds "0" until step one succeeds and then holds the server's ResponseData. It is sent
        /// as "userid" in step two and reset to "0" when step-two validation fails.
        /// </summary>
        private string newUserId = "0";

        #region Constructors

        /// <summary>
        /// Each service that is passed in is used as given, and each null one is resolved from
        /// Splat's Locator. The base class receives the raw routing argument, which may be null,
        /// while _Routing and _Variables always come from the Locator.
        /// </summary>
        public RegistrationViewModel(
            IRoutingService? navigationService = null,
            IDialogService? dialogService = null,
            IRestService? restService = null,
            IRoutingService? routing = null
            ) : base(routing)
        {
            _NavigationService = navigationService ?? Locator.Current.GetService<IRoutingService>();
            _DialogService = dialogService ?? Locator.Current.GetService<IDialogService>();
            _RestService = restService ?? Locator.Current.GetService<IRestService>();
            _Variables = Locator.Current.GetService<IVariables>();
            _Routing = Locator.Current.GetService<IRoutingService>();

            // The handlers are async void methods started by the command, so a command returns
            // before its network call and alerts finish.
            CancelCommand = new Command(() => Cancel());
            ContinueCommand = new Command(() => RegisterStepOne());
            RegisterCommand = new Command(() => RegisterStepTwo());

            // The collections start empty and are filled on page appearance; the loaders treat a
            // non-empty collection as already loaded.
            States = new ObservableCollection<DropDownListItem>();
            HowDidYouHearAboutUs = new ObservableCollection<DropDownListItem>();
            CheckboxItems = new ObservableCollection<CheckboxListItem>();
            SelectedCheckboxItems = new List<object>();

        }

        /// <summary>
        /// Lets the page create the view model without arguments, so every dependency comes from
        /// the Locator.
        /// </summary>
        public RegistrationViewModel() : this(null, null, null, null)
        {
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// IsBusy is set to false before LoadChecklists finishes, because that async void call is
        /// not awaited. The checkbox items can therefore arrive after the busy state is already
        /// cleared.
        /// </summary>
        protected override Task OnPageAppearing()
        {
            IsBusy = true;
            // The header image is set only when SelectedApp is not Apps.EHS; otherwise HeaderImg
            // keeps whatever value it had.
            if (_Variables.SelectedApp != (int)Apps.EHS)
            {
                if (_Variables.JobStat == "online")
                {
                    HeaderImg = "obdarix_logo.png";
                }
                else
                {
                    HeaderImg = "obdarix_logo_red.png";
                }
            }
            // The three loaders return early when their collection already has items, so appearing
            // again does not duplicate entries.
            LoadHowDidYouHearAboutUs();
            LoadStates();
            LoadChecklists();
            // Each time the page appears it goes back to step one, but newUserId keeps any value
            // set by an earlier successful step one.
            IsStepOneVisible = true;
            IsStepTwoVisible = false;
            IsBusy = false;
            return base.OnPageAppearing();
        }

        /// <summary>
        /// Closes the page by popping the top modal page from the main page's navigation stack,
        /// without sending anything.
        /// </summary>
        private async void Cancel()
        {
            await Application.Current.MainPage.Navigation.PopModalAsync();
        }

        private void LoadHowDidYouHearAboutUs()
        {
            // The "Select" item is added first, so Count > 0 means the list is already loaded.
            if (HowDidYouHearAboutUs.Count > 0)
            {
                return;
            }

            // Value "0" with Text "Select" is the placeholder. Validation rejects it by its Text,
            // not by its Value.
            HowDidYouHearAboutUs.Add(new DropDownListItem { Value = "0", Text = "Select" });
            HowDidYouHearAboutUs.Add(new DropDownListItem { Value = "1", Text = "Friend/Colleague" });
            HowDidYouHearAboutUs.Add(new DropDownListItem { Value = "2", Text = "Website/Search Engines" });
            HowDidYouHearAboutUs.Add(new DropDownListItem { Value = "3", Text = "Magazine Advertisement" });
            HowDidYouHearAboutUs.Add(new DropDownListItem { Value = "4", Text = "Direct Email" });
            HowDidYouHearAboutUs.Add(new DropDownListItem { Value = "5", Text = "Magazine Article" });
            HowDidYouHearAboutUs.Add(new DropDownListItem { Value = "6", Text = "Trade Association" });
            HowDidYouHearAboutUs.Add(new DropDownListItem { Value = "7", Text = "Trade Show" });
            HowDidYouHearAboutUs.Add(new DropDownListItem { Value = "8", Text = "Social Media" });
            HowDidYouHearAboutUs.Add(new DropDownListItem { Value = "9", Text = "App Search" });
            HowDidYouHearAboutUs.Add(new DropDownListItem { Value = "10", Text = "Other" });

            // Selects the placeholder item so that SelectedHowDidYouHearAboutUs is not null when
            // the commands run.
            SelectedHowDidYouHearAboutUs = HowDidYouHearAboutUs.FirstOrDefault(x => x.Value == "0");
        }

        private void LoadStates()
        {
            // Guard against adding the state codes twice when the page appears again.
            if (States.Count > 0)
            {
                return;
            }

            // Value and Text are the same code, and step two sends Value.
            States.Add(new DropDownListItem { Value = "AK", Text = "AK" });
            States.Add(new DropDownListItem { Value = "AL", Text = "AL" });
            States.Add(new DropDownListItem { Value = "AR", Text = "AR" });
            States.Add(new DropDownListItem { Value = "AZ", Text = "AZ" });
            States.Add(new DropDownListItem { Value = "CA", Text = "CA" });
            States.Add(new DropDownListItem { Value = "CO", Text = "CO" });
            States.Add(new DropDownListItem { Value = "CT", Text = "CT" });
            States.Add(new DropDownListItem { Value = "DE", Text = "DE" });
            States.Add(new DropDownListItem { Value = "FL", Text = "FL" });
            States.Add(new DropDownListItem { Value = "GA", Text = "GA" });
            States.Add(new DropDownListItem { Value = "HI", Text = "HI" });
            States.Add(new DropDownListItem { Value = "IA", Text = "IA" });
            States.Add(new DropDownListItem { Value = "ID", Text = "ID" });
            States.Add(new DropDownListItem { Value = "IL", Text = "IL" });
            States.Add(new DropDownListItem { Value = "IN", Text = "IN" });
            States.Add(new DropDownListItem { Value = "KS", Text = "KS" });
            States.Add(new DropDownListItem { Value = "KY", Text = "KY" });
            States.Add(new DropDownListItem { Value = "LA", Text = "LA" });
            States.Add(new DropDownListItem { Value = "MA", Text = "MA" });
            States.Add(new DropDownListItem { Value = "MD", Text = "MD" });
            States.Add(new DropDownListItem { Value = "ME", Text = "ME" });
            States.Add(new DropDownListItem { Value = "MI", Text = "MI" });
            States.Add(new DropDownListItem { Value = "MN", Text = "MN" });
            States.Add(new DropDownListItem { Value = "MO", Text = "MO" });
            States.Add(new DropDownListItem { Value = "MS", Text = "MS" });
            States.Add(new DropDownListItem { Value = "MT", Text = "MT" });
            States.Add(new DropDownListItem { Value = "NC", Text = "NC" });
            States.Add(new DropDownListItem { Value = "ND", Text = "ND" });
            States.Add(new DropDownListItem { Value = "NE", Text = "NE" });
            States.Add(new DropDownListItem { Value = "NH", Text = "NH" });
            States.Add(new DropDownListItem { Value = "NJ", Text = "NJ" });
            States.Add(new DropDownListItem { Value = "NM", Text = "NM" });
            States.Add(new DropDownListItem { Value = "NV", Text = "NV" });
            States.Add(new DropDownListItem { Value = "NY", Text = "NY" });
            States.Add(new DropDownListItem { Value = "OH", Text = "OH" });
            States.Add(new DropDownListItem { Value = "OK", Text = "OK" });
            States.Add(new DropDownListItem { Value = "OR", Text = "OR" });
            States.Add(new DropDownListItem { Value = "PA", Text = "PA" });
            States.Add(new DropDownListItem { Value = "RI", Text = "RI" });
            States.Add(new DropDownListItem { Value = "SC", Text = "SC" });
            States.Add(new DropDownListItem { Value = "SD", Text = "SD" });
            States.Add(new DropDownListItem { Value = "TN", Text = "TN" });
            States.Add(new DropDownListItem { Value = "TX", Text = "TX" });
            States.Add(new DropDownListItem { Value = "UT", Text = "UT" });
            States.Add(new DropDownListItem { Value = "VT", Text = "VT" });
            States.Add(new DropDownListItem { Value = "VA", Text = "VA" });
            States.Add(new DropDownListItem { Value = "WA", Text = "WA" });
            States.Add(new DropDownListItem { Value = "WI", Text = "WI" });
            States.Add(new DropDownListItem { Value = "WV", Text = "WV" });
            States.Add(new DropDownListItem { Value = "WY", Text = "WY" });
        }

        private async void LoadChecklists()
        {
            // A failed fetch leaves the collection empty, so the next page appearance tries again.
            if (CheckboxItems.Count > 0)
            {
                return;
            }

            // TryToGetServiceGroups has already shown an alert when it returns null, so this
            // method just stops.
            List<Checklist> serviceGroups = await TryToGetServiceGroups();
            if (serviceGroups == null)
                return;
            foreach (var sg in serviceGroups)
            {
                // Each group's i becomes the item Value, and n becomes the Label with "Industry"
                // shortened to "Ind"; for example, n = "General Industry" gives the Label "General
                // Ind".
                CheckboxItems.Add(new CheckboxListItem {
                    Color = CheckboxColor.Default,
                    Value=sg.i,
                    Label = sg.n.Replace("Industry","Ind")
                });

            }
        }

        private async void RegisterStepOne()
        {
            // ValidateUserInput shows its own alert for the first failing check, so this method
            // only stops on false.
            if (!await ValidateUserInput()) return;

            var parameters = new Dictionary<string, string>();
            parameters["syskey"] = "YOUR_SYSKEY";
            parameters["firstName"] = FirstName;
            parameters["lastName"] = LastName;
            parameters["title"] = JobTitle;
            parameters["email"] = Email;
            // Builds platform codes that are sent with the request: "B"/"1" when
            // DeviceInfo.Platform prints as "iOS", and "F"/"2" on any other platform.
            string platform, platform2;
            if (Microsoft.Maui.Devices.DeviceInfo.Platform.ToString() == "iOS")
            { platform = "B"; platform2 = "1"; }
            else
            { platform = "F"; platform2 = "2"; }
            // For example, "Trade Show" on iOS gives "Trade Show~B~1". The empty/"Select" branch
            // cannot be reached after validation, because validation already rejected those
            // values.
            parameters["servlist"] = string.IsNullOrEmpty(SelectedHowDidYouHearAboutUs.Text) || SelectedHowDidYouHearAboutUs.Text == "Select" ? "" : $"{SelectedHowDidYouHearAboutUs.Text}~{platform}~{platform2}";
            
            try
            {
                var response = await _RestService.RegisterStepOneAsync(parameters);
                // "200" moves to step two, and "400" shows the server's own header and message. A
                // null response, any other code, or an exception shows the generic registration
                // error.
                if (response != null && response.ResponseCode == "200")
                {
                    // The response data is taken as the new user's id and sent back as "userid" in
                    // step two.
                    newUserId = response.ResponseData;
                    IsStepOneVisible = false;
                    IsStepTwoVisible = true;
                }

                else if (response != null && response.ResponseCode == "400")
                {
                    await _DialogService.DisplayAlert(response.MessageHeader, response.ResponseMessage, AppResources.BtnOkay);
                }
                else
                {
                    await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.RegistrationErrorOccurredMsg, AppResources.BtnOkay);
                }
            }
            catch
            {
                await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.RegistrationErrorOccurredMsg, AppResources.BtnOkay);
            }
        }

        private async void RegisterStepTwo()
        {
            // Failing validation here sends the user back to step one and clears the id, so they
            // must complete step one again.
            if (!await ValidateUserInput())
            {
                newUserId = "0";
                IsStepOneVisible = true;
                IsStepTwoVisible = false;
                return;
            }

            // Company is the only field that step two requires beyond the step-one checks.
            if (string.IsNullOrWhiteSpace(Company))
            {
                await _DialogService.DisplayAlert(AppResources.MissingCompanyTitle, AppResources.MissingCompanyMsg, AppResources.BtnOkay);
                return;
            }

            var parameters = new Dictionary<string, string>();
            parameters["syskey"] = "YOUR_SYSKEY";
            parameters["userid"] = newUserId;
            parameters["firstName"] = FirstName;
            parameters["lastName"] = LastName;
            parameters["companyname"] = Company;
            parameters["address1"] = Address1;
            parameters["address2"] = Address2;
            parameters["city"] = City;
            // Gives null when no state is selected and the selected item's Value otherwise.
            parameters["state"] = SelectedState == null ? null : SelectedState?.Value;
            parameters["zipCode"] = ZipCode;
            parameters["email"] = Email;
            parameters["workPhone"] = PhoneNumber;
            parameters["cellPhone"] = CellPhoneNumber;

            // The service list starts with "~" plus the source text, then adds the Values of
            // checked items separated by commas. For example, "Trade Show" with checked values 12
            // and 15 gives "~Trade Show,12,15".
            string servicelist = "";
            if (SelectedHowDidYouHearAboutUs.Text != "" && SelectedHowDidYouHearAboutUs.Text != "Select")
            {
                servicelist = "~" + SelectedHowDidYouHearAboutUs.Text;
            }
            // cc counts checked items in the order they are enumerated.
            int cc = 0;
            foreach (CheckboxListItem row in SelectedCheckboxItems)
            {
                if (row.IsChecked)
                {
                    cc++;
                    // This branch runs only when servicelist is still empty; after validation the
                    // list always starts with "~" plus the source text, so in practice each
                    // checked value is added with a leading comma.
                    if (servicelist == "")
                    {
                        servicelist += row.Value;  
                        
                    }
                    else
                    {
                        servicelist += "," + row.Value;
                    }
                    // When a third checked item is reached it is unchecked and an alert is shown,
                    // and nothing is sent. The user must go back to at most two checked items and
                    // press Register again.
                    if (cc > 2)
                    {
                        row.IsChecked = false;
                        await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.TwoListValidateMsg, AppResources.BtnOkay);
                        return;
                    }
                }
            }
            parameters["servlist"] = servicelist;
            string platform;
            if (Microsoft.Maui.Devices.DeviceInfo.Platform.ToString() == "iOS")
            { platform = "B"; }
            else
            { platform = "F"; }
            // The platform code goes into the title; for example, JobTitle "Inspector" on Android
            // gives "Inspector~F".
            parameters["title"] = $"{JobTitle}~{platform}";

            // Any exception from the call becomes null here, which leads to the generic error
            // alert below.
            var response = await TryToRegisterInRestService(parameters);
            if (response != null && response.ResponseCode == "200")
            {
                    // On success the user sees a confirmation, and then the modal registration
                    // page is popped.
                    await _DialogService.DisplayAlert(AppResources.NotificationAlertTitle, AppResources.RegistrationSuccessMsg, AppResources.BtnOkay);
                    await Application.Current.MainPage.Navigation.PopModalAsync();
            }
            else if (response != null && response.ResponseCode == "400")
            {
                // When a "400" response has no header, the generic error is shown instead of an
                // alert with an empty title.
                if (string.IsNullOrEmpty(response.MessageHeader))
                {
                    await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.RegistrationErrorOccurredMsg, AppResources.BtnOkay);
                }
                else
                {
                    await _DialogService.DisplayAlert(response.MessageHeader, response.ResponseMessage, AppResources.BtnOkay);
                }
            }
            else
            {
                await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.RegistrationErrorOccurredMsg, AppResources.BtnOkay);
            }
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure, showing that check's alert:
        /// first name, last name, email present, email format, confirm-email present, confirm-email
        /// format, match, and source selected.
        /// </summary>
        private async Task<bool> ValidateUserInput()
        {
            if (string.IsNullOrWhiteSpace(FirstName))
            {
                await _DialogService.DisplayAlert(AppResources.MissingFirstNameTitle, AppResources.MissingFirstNameMsg, AppResources.BtnOkay);
                return false;
            }

            if (string.IsNullOrWhiteSpace(LastName))
            {
                await _DialogService.DisplayAlert(AppResources.MissingLastNameTitle, AppResources.MissingLastNameMsg, AppResources.BtnOkay);
                return false;
            }

            if (string.IsNullOrWhiteSpace(Email))
            {
                await _DialogService.DisplayAlert(AppResources.MissingEmailTitle, AppResources.MissingEmailMsg, AppResources.BtnOkay);
                return false;
            }

            if (!string.IsNullOrWhiteSpace(Email) && !ValidateMethods.IsValidEmail(Email))
            {
                await _DialogService.DisplayAlert(AppResources.InvalidEmailTitle, AppResources.InvalidEmailMsg, AppResources.BtnOkay);
                return false;
            }

            if (string.IsNullOrWhiteSpace(ConfirmEmail))
            {
                await _DialogService.DisplayAlert(AppResources.ConfirmEmailTitle, AppResources.ConfirmEmailMsg, AppResources.BtnOkay);
                return false;
            }

            if (!string.IsNullOrWhiteSpace(ConfirmEmail) && !ValidateMethods.IsValidEmail(ConfirmEmail))
            {
                await _DialogService.DisplayAlert(AppResources.InvalidConfirmEmailTitle, AppResources.InvalidConfirmEmailMsg, AppResources.BtnOkay);
                return false;
            }

            if (!string.Equals(Email, ConfirmEmail, System.StringComparison.InvariantCultureIgnoreCase))
            {
                await _DialogService.DisplayAlert(AppResources.EmailDonotMatchTitle, AppResources.EmailDonotMatchMsg, AppResources.BtnOkay);
                return false;
            }

            // Reads Text without a null check, so SelectedHowDidYouHearAboutUs must already be
            // set, which LoadHowDidYouHearAboutUs does.
            if (SelectedHowDidYouHearAboutUs.Text=="" || SelectedHowDidYouHearAboutUs.Text=="Select")
            {
                await _DialogService.DisplayAlert(AppResources.HearAboutUsTitle, AppResources.HearAboutUsMsg, AppResources.BtnOkay);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Turns any exception from the step-two call into null, so callers handle failures through
        /// a single null check.
        /// </summary>
        private async Task<HttpResponse<Registration>> TryToRegisterInRestService(Dictionary<string, string> parameters)
        {
            try
            {
                return await _RestService.RegisterStepTwoAsync(parameters);
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// JSON shape of one element of the service-group array. The properties map to JSON members
        /// named exactly "i" and "n", and LoadChecklists reads them as Value and Label.
        /// </summary>
        public class Checklist
        {
            [JsonProperty("i")]
            public string i { get; set; }
            [JsonProperty("n")]
            public string n { get; set; }

        }
        /// <summary>
        /// Any exception here, whether from the network call or from deserializing, shows the
        /// service-groups alert and returns null. The caller then leaves the checkbox list empty.
        /// </summary>
        private async Task<List<Checklist>> TryToGetServiceGroups()
        {
            try
            {
                var parameters = new Dictionary<string, string>();
                parameters["syskey"] = "YOUR_SYSKEY";

                // The URL is the server domain from _Variables followed by the getservicegroups
                // path, and the request carries a single syskey parameter.
                var response = await _RestService.PostWebServiceAsync(
                    $"{_Variables.GetServerDomain()}/loginserv.asmx/getservicegroups"
                    , parameters);

                List<Checklist> cl = null;
                
                // The response string must be a JSON array of objects with i and n members. A JSON
                // null body gives a null list, which the caller treats as a failure.
                cl  = JsonConvert.DeserializeObject<List<Checklist>>(response);
                response.Replace("/g", "");
                return cl;
            }
            catch
            {
                await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.ServiceGroupsErrorMsg, AppResources.BtnOkay);
                return null;
            }
        }

        #endregion Methods
    }
