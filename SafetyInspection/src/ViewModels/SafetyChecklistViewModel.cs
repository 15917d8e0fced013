/*
 * Shows a list of checkboxes loaded from a server and sends the user's choice back to it. When the
 * page appears, LoadChecklists calls TryToGetServiceGroups once and fills CheckboxItems. The view
 * passes the chosen items in through SelectedCheckboxItems. FinishCommand runs
 * InsertSafetyChecklist, which needs one or two checked items, joins their values into a comma
 * list and sends it through TryToRegisterInRestService. A successful reply opens WhatNextPage and
 * passes it the model given to the constructor.
 */
using Microsoft.Maui.Controls;
using Newtonsoft.Json;
using SafetyInspection.Services;
using SafetyInspection.Services.Dialogs;
using SafetyInspection.Services.Routing;
using SafetyInspection.Views;
using ObdaRix.Models;
using ObdaRix.Resources;
using ObdaRix.ViewModels;
using Splat;
using Quararel.Maui.Models;
using Quararel.Maui.Models.Enums;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Input;

namespace SafetyInspection.ViewModels
{
    /// <summary>
    /// Each property is written under the JSON key in its attribute. includeScore is the only
    /// property whose C# name differs from its key, and it is written as "is".
    /// </summary>
    public class SubmitReport
    {
        [JsonProperty("ts")]
        public string ts { get; set; }
        [JsonProperty("ti")]
        public string ti { get; set; }
        [JsonProperty("w")]
        public string w { get; set; }
        [JsonProperty("l")]
        public string l { get; set; }
        [JsonProperty("p")]
        public string p { get; set; }
        [JsonProperty("r")]
        public string r { get; set; }
        [JsonProperty("is")]
        public string includeScore { get; set; }
        [JsonProperty("e")]
        public string e { get; set; }
        [JsonProperty("co")]
        public string co { get; set; }
        [JsonProperty("ic")]
        public string ic { get; set; }
        [JsonProperty("icc")]
        public string icc { get; set; }
        [JsonProperty("ec")]
        public string ec { get; set; }
        [JsonProperty("sd")]
        public string sd { get; set; }
        [JsonProperty("hp")]
        public string hp { get; set; }
    }
    class SafetyChecklistViewModel : BaseViewModel
    {
        private readonly IRoutingService _NavigationService;
        private readonly IDialogService _DialogService;
        private readonly IRestService _RestService;
        private readonly IVariables _Variables;
        /// <summary>
        /// Like _NavigationService, this resolves IRoutingService. It always comes from the
        /// locator, never from the routing argument, which only goes to the base class.
        /// </summary>
        private readonly IRoutingService _Routing;

        public CalendlyViewModel model;

        /// <summary>
        /// Any service argument left null is taken from Splat's Locator. _Variables has no
        /// parameter, so it is always looked up there.
        /// </summary>
        public SafetyChecklistViewModel(IRoutingService navigationService = null, IDialogService dialogService = null, IRestService restService = null, IRoutingService routing = null) : base(routing)
        {
            _NavigationService = navigationService ?? Locator.Current.GetService<IRoutingService>();
            _DialogService = dialogService ?? Locator.Current.GetService<IDialogService>();
            _RestService = restService ?? Locator.Current.GetService<IRestService>();
            _Variables = Locator.Current.GetService<IVariables>();
            _Routing = Locator.Current.GetService<IRoutingService>();
            CheckboxItems = new ObservableCollection<CheckboxListItem>();
            SelectedCheckboxItems = new List<object>();

            FinishCommand = new Command(() =>
            {
                InsertSafetyChecklist();
            });
        }
        /// <summary>
        /// Passes null for every service, so all dependencies come from the locator.
        /// </summary>
        public SafetyChecklistViewModel() : this(null, null, null)
        {
        }
        /// <summary>
        /// The stored model is handed to WhatNextPage after a successful submit.
        /// </summary>
        public SafetyChecklistViewModel(CalendlyViewModel model = null) : this()
        {
            this.model = model;
        }
        public ICommand FinishCommand { get; set; }
        private async Task InsertSafetyChecklist()
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters["syskey"] = "YOUR_SYSKEY";
            parameters["userid"] = _Variables.Userid;

            string checkstring = "";
            int ChekedCount = 0;
            // Only items whose IsChecked is true are counted and added. Their Value strings are
            // comma-joined in list order, so values "3" and "7" give "3,7".
            foreach (CheckboxListItem item in SelectedCheckboxItems.Cast<CheckboxListItem>())
            {
                if (item.IsChecked == true)
                {
                    ChekedCount = ChekedCount + 1;
                    if (checkstring == "")
                    {
                        checkstring += item.Value;
                    }
                    else
                    {
                        checkstring = checkstring + "," + item.Value;
                    }
                    // When a third checked item is reached, that item is unchecked and the method
                    // returns before anything is sent, even though its value was already added to
                    // checkstring.
                    if (ChekedCount > 2)
                    {
                        item.IsChecked = false;
                        await _DialogService.DisplayAlert("Error", "Please select only two lists.", "OK");
                        return;
                    }
                }
            }
            // With no checked item, nothing is sent.
            if (ChekedCount == 0)
            {
                await _DialogService.DisplayAlert("Error", "Please select At least one box.", "OK");
                return;
            }
            parameters["checkList"] = checkstring;

            var response = await TryToRegisterInRestService(parameters);
            // Success needs a non-null response with status 200. A null response means the call
            // threw inside TryToRegisterInRestService.
            if (response != null && response.ResponseCode == HttpStatusCode.OK)
            {
                await Application.Current.MainPage.Navigation.PushAsync(new WhatNextPage(model));
            }
            else
            {
                // When the response is null, the null-conditional access passes null for both the
                // header and the message.
                await _DialogService.DisplayAlert(response?.MessageHeader, response?.ResponseMessage, AppResources.BtnOkay);
            }
        }
        /// <summary>
        /// Any exception from the service is caught and turned into a null result, which the caller
        /// handles as a failure.
        /// </summary>
        private async Task<WebServiceResponse> TryToRegisterInRestService(Dictionary<string, string> parameters)
        {
            try
            {
                var response = await _RestService.UpdateSafetyCheckList(parameters);
                return response;
            }
            catch { return null; }
        }

        protected override Task OnPageAppearing()
        {
            // The load is started but not awaited, so the base appearing logic runs without
            // waiting for the list to fill.
            LoadChecklists();
            return base.OnPageAppearing();
        }

        private async Task LoadChecklists()
        {
            // Once the list holds items, later appearances skip the server call, so entries are
            // not added twice.
            if (CheckboxItems.Count > 0)
            {
                return;
            }
            var items = await TryToGetServiceGroups();
            if (items == null)
            {
                return;
            }

            foreach (var item in items)
            {
                // Every item gets the Danger colour. The label shortens "Industry" to "Ind", so
                // "Food Industry" shows as "Food Ind". Value holds the group's i.
                CheckboxItems.Add(new CheckboxListItem { Color = CheckboxColor.Danger, Value = item.i, Label = item.n.Replace("Industry", "Ind") });
            }
        }
        public class Checklist
        {
            [JsonProperty("i")]
            public string i { get; set; }

            [JsonProperty("n")]
            public string n { get; set; }
        }
        private async Task<List<Checklist>> TryToGetServiceGroups()
        {
            // A failed request or a reply that is not a JSON array of objects with i and n shows a
            // network alert and returns null, which makes LoadChecklists stop.
            try
            {
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters["syskey"] = "YOUR_SYSKEY";
                // The endpoint path is added to the server domain from IVariables, and the reply
                // is read as a raw JSON string.
                string resp = await _RestService.PostWebServiceAsync($"{_Variables.GetServerDomain()}{"/loginserv.asmx/getservicegroups"}", parameters);

                List<Checklist> s = null;

                s = JsonConvert.DeserializeObject<List<Checklist>>(resp);
                return s;
            }
            catch { await _DialogService.DisplayAlert("Error", "There was a problem getting service groups. Please ensure you have a network connection.", "OK"); return null; }
        }
        public ObservableCollection<CheckboxListItem> CheckboxItems { get; }
        public IList<object> SelectedCheckboxItems { get; }

    }
}
