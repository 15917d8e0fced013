/*
 * Drives the report screen for the current inspection job. On each appearance it checks login,
 * download and job state; when the job id differs from the last one it reloads formats, user
 * defaults, report types and job emails from the web service in that order, because each step
 * reads state the previous one set. The user's choices, CC checkboxes, device contacts and up to
 * three typed addresses are folded into one SubmitReport and posted either as a preview, which
 * returns a link to show, or as a submission. Before either, a server check on the monthly preview
 * or submission allowance decides whether the report is built, refused or replaced by an upgrade
 * page. The TryTo methods show an alert when a call throws, and those that return a value return
 * null, which their callers treat as nothing to load.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using SafetyInspection.Models;
using SafetyInspection.Services;
using SafetyInspection.Services.Dialogs;
using SafetyInspection.Services.Routing;
using SafetyInspection.Views;
using Splat;
using Quararel.Maui.Extensions;
using Quararel.Maui.Models;
using Quararel.Maui.Models.Enums;
using Application = Microsoft.Maui.Controls.Application;
using INavigation = Microsoft.Maui.Controls.INavigation;
using LayoutOptions = Microsoft.Maui.Controls.LayoutOptions;
using ObdaRix.Services;
using ObdaRix.Resources;

namespace SafetyInspection.ViewModels
{
    /// <summary>
    /// Holds both the settings panel state and the preview state; MainIsVisible and
    /// PreviewIsVisible are always set as an opposite pair, so one view shows at a time.
    /// </summary>
    public class ReportViewModel : BaseViewModel, IHasScrollViewModel
    {
        /// <summary>
        /// Used for web service posts and for reading response text; the report email and CC-saving
        /// calls post with their own HttpClient but still read the body through this service.
        /// </summary>
        private readonly IRestService _Service;
        private readonly IRoutingService _Routing;
        /// <summary>
        /// Shared session state: user, job, account, app mode and server domain are read from here,
        /// and CurrentJobId and CurrentJobScore are written back.
        /// </summary>
        private readonly IVariables _Variables;
        private readonly IDialogService _DialogService;
        private readonly INavigation _Navigation;

        #region IHasScrollViewModel
        /// <summary>
        /// Set by the page; ScrollToTop dereferences it whenever a different job is loaded, so it
        /// must be assigned before OnPageAppearing gets that far.
        /// </summary>
        public IHasScrollView View { get; set; }

        /// <summary>
        /// Jumps to the top without animation and does not wait for the scroll to finish.
        /// </summary>
        private void ScrollToTop()
        {
            View.SView.ScrollToAsync(0, 0, false);
        }
        #endregion

        #region Defaults
        /// <summary>
        /// Chosen once in the constructor from IsValvoToEHS; contact checkboxes get the same color
        /// rule applied again in SearchMyContacts.
        /// </summary>
        public CheckboxColor CheckboxColor { get; set; }

        /// <summary>
        /// The job whose data the panels currently hold; OnPageAppearing reloads everything only
        /// when CurrentJobId differs from it. It starts at 0, so an appearance with job 0 skips the
        /// reload.
        /// </summary>
        private int _PreviousJobId;
        public int PreviousJobId
        {
            get => _PreviousJobId;
            set => SetProperty(ref _PreviousJobId, value);
        }

        private bool _MainIsVisible = true;
        public bool MainIsVisible
        {
            get => _MainIsVisible;
            set => SetProperty(ref _MainIsVisible, value);
        }

        private bool _PreviewIsVisible = false;
        public bool PreviewIsVisible
        {
            get => _PreviewIsVisible;
            set => SetProperty(ref _PreviewIsVisible, value);
        }

        /// <summary>
        /// Stays 10 until the first job load sets 19 on tablets or 12 otherwise.
        /// </summary>
        private int _fontSizeToUse = 10;
        public int FontSizeToUse
        {
            get => _fontSizeToUse;
            set => SetProperty(ref _fontSizeToUse, value);
        }

        private string _Company;
        public string Company
        {
            get => _Company;
            set => SetProperty(ref _Company, value);
        }

        private string _Inspection;
        public string Inspection
        {
            get => _Inspection;
            set => SetProperty(ref _Inspection, value);
        }

        private string _InspectionDate;
        public string InspectionDate
        {
            get => _InspectionDate;
            set => SetProperty(ref _InspectionDate, value);
        }

        private string _Location;
        public string Location
        {
            get => _Location;
            set => SetProperty(ref _Location, value);
        }

        /// <summary>
        /// Display text built in LoadJobSummary, already prefixed with the localized label and
        /// suffixed with a percent sign.
        /// </summary>
        private string _SafetyScore;
        public string SafetyScore
        {
            get => _SafetyScore;
            set => SetProperty(ref _SafetyScore, value);
        }

        private bool _FullUserEnabled;
        public bool FullUserEnabled
        {
            get => _FullUserEnabled;
            set => SetProperty(ref _FullUserEnabled, value);
        }

        private bool _PreviewsIsVisible;
        public bool PreviewsIsVisible
        {
            get => _PreviewsIsVisible;
            set => SetProperty(ref _PreviewsIsVisible, value);
        }

        /// <summary>
        /// Filled from the first tilde-separated part of the CheckAppModeStats reply; its
        /// visibility flag turns on only when the part is non-empty.
        /// </summary>
        private string _PreviewsUsed = "";
        public string PreviewsUsed
        {
            get => _PreviewsUsed;
            set => SetProperty(ref _PreviewsUsed, value);
        }

        private bool _SubmissionsIsVisible;
        public bool SubmissionsIsVisible
        {
            get => _SubmissionsIsVisible;
            set => SetProperty(ref _SubmissionsIsVisible, value);
        }

        private string _SubmissionsUsed = "";
        public string SubmissionsUsed
        {
            get => _SubmissionsUsed;
            set => SetProperty(ref _SubmissionsUsed, value);
        }

        /// <summary>
        /// Set on each job change: off when there is no account id or the account is free, on
        /// otherwise.
        /// </summary>
        private bool _ShowSafetyDocs;
        public bool ShowSafetyDocs
        {
            get => _ShowSafetyDocs;
            set => SetProperty(ref _ShowSafetyDocs, value);
        }
        #endregion

        #region Report Settings
        public Command ShowHideReportSettingsCommand { get; }
        /// <summary>
        /// In app mode "B" the panel stays closed and the user is offered the upgrade page instead;
        /// in any other mode the panel visibility is simply inverted.
        /// </summary>
        private async Task ShowHideReportSettings()
        {
            if (_Variables.AppMode == "B")
            {
                bool action = await Application.Current.MainPage.DisplayAlert(AppResources.UpgradeFullVersionTitle, AppResources.ReportSettingAccessMsg, AppResources.BtnUpgrade, AppResources.BtnCancel);
                if (action == true)
                {
                    var inAppUpgradePage = new InAppUpgradePage();
                    await Application.Current.MainPage.Navigation.PushModalAsync(inAppUpgradePage);
                }
            }
            else
            {
                if (ReportSettingsIsVisible)
                {
                    ReportSettingsIsVisible = false;
                }
                else
                {
                    ReportSettingsIsVisible = true;
                }
            }
        }

        private bool _ReportSettingsIsVisible;
        public bool ReportSettingsIsVisible
        {
            get => _ReportSettingsIsVisible;
            set => SetProperty(ref _ReportSettingsIsVisible, value);
        }

        /// <summary>
        /// Its Value is "i~d" from a report form row; CreateReport splits it on the tilde and reads
        /// index 1, so a value without a tilde would fail there.
        /// </summary>
        private DropDownListItem _SelectedReportType;
        public DropDownListItem SelectedReportType
        {
            get => _SelectedReportType;
            set => SetProperty(ref _SelectedReportType, value);
        }

        /// <summary>
        /// Cleared and refilled by LoadReportTypes on each job change.
        /// </summary>
        public ObservableCollection<DropDownListItem> ReportTypeList { get; }

        /// <summary>
        /// Expected to be one of the two Formats items; CreateReport reads its Value directly, so
        /// LoadFormats must have run before a report is built.
        /// </summary>
        private RadioButtonListItem _SelectedFormat;
        public RadioButtonListItem SelectedFormat
        {
            get => _SelectedFormat;
            set => SetProperty(ref _SelectedFormat, value);
        }

        public ObservableCollection<RadioButtonListItem> Formats { get; }

        private bool _IncludeCoverLetterCb;
        public bool IncludeCoverLetterCb
        {
            get => _IncludeCoverLetterCb;
            set => SetProperty(ref _IncludeCoverLetterCb, value);
        }

        private bool _IncludePituresCb;
        public bool IncludePituresCb
        {
            get => _IncludePituresCb;
            set => SetProperty(ref _IncludePituresCb, value);
        }

        /// <summary>
        /// When the photo gallery is disabled, LoadReportDefaults also clears IncludePituresCb, so
        /// a user default cannot turn on pictures that cannot be chosen.
        /// </summary>
        private bool _IncludePituresCbEnable;
        public bool IncludePituresCbEnable
        {
            get => _IncludePituresCbEnable;
            set => SetProperty(ref _IncludePituresCbEnable, value);
        }

        private bool _IncludeRecsCb;
        public bool IncludeRecsCb
        {
            get => _IncludeRecsCb;
            set => SetProperty(ref _IncludeRecsCb, value);
        }

        private bool _IncludeSfetyScoreCb;
        public bool IncludeSfetyScoreCb
        {
            get => _IncludeSfetyScoreCb;
            set => SetProperty(ref _IncludeSfetyScoreCb, value);
        }

        /// <summary>
        /// Starts checked and is re-checked on every job change; when checked, CreateReport sends
        /// EmailInspectorLbl as the address.
        /// </summary>
        private bool _EmailInspectorCb = true;
        public bool EmailInspectorCb
        {
            get => _EmailInspectorCb;
            set => SetProperty(ref _EmailInspectorCb, value);
        }

        /// <summary>
        /// Filled by LoadEmails from the last returned email row, HTML-decoded.
        /// </summary>
        private string _EmailInspectorLbl = "";
        public string EmailInspectorLbl
        {
            get => _EmailInspectorLbl;
            set => SetProperty(ref _EmailInspectorLbl, value);
        }

        /// <summary>
        /// Re-checked on every job change; when checked, CreateReport sends EmailCompanyContactLbl
        /// together with a "1" flag.
        /// </summary>
        private bool _EmailCompanyContactCb;
        public bool EmailCompanyContactCb
        {
            get => _EmailCompanyContactCb;
            set => SetProperty(ref _EmailCompanyContactCb, value);
        }

        private string _EmailCompanyContactLbl = "";
        public string EmailCompanyContactLbl
        {
            get => _EmailCompanyContactLbl;
            set => SetProperty(ref _EmailCompanyContactLbl, value);
        }


        public Command ShowHideCCsCommand { get; }
        /// <summary>
        /// Same gate as ShowHideReportSettings: app mode "B" gets the upgrade prompt, any other
        /// mode toggles the CC panel.
        /// </summary>
        private async Task ShowHideCCs()
        {
            if (_Variables.AppMode == "B")
            {
                bool action = await Application.Current.MainPage.DisplayAlert(AppResources.UpgradeFullVersionTitle, AppResources.ReportSettingAccessMsg, AppResources.BtnUpgrade, AppResources.BtnCancel);
                if (action == true)
                {
                    var inAppUpgradePage = new InAppUpgradePage();
                    await Application.Current.MainPage.Navigation.PushModalAsync(inAppUpgradePage);
                }
            }
            else
            {
                if (CCsIsVisible)
                {
                    CCsIsVisible = false;
                }
                else
                {
                    CCsIsVisible = true;
                }
            }
        }

        private bool _CCsIsVisible;
        public bool CCsIsVisible
        {
            get => _CCsIsVisible;
            set => SetProperty(ref _CCsIsVisible, value);
        }

        /// <summary>
        /// The initial text uses a literal "Of"; after any load or recount the word comes from
        /// AppResources.LblOf.
        /// </summary>
        private string _CCsSelected = "0 Of 0 " + AppResources.LblSelected;
        public string CCsSelected
        {
            get => _CCsSelected;
            set => SetProperty(ref _CCsSelected, value);
        }

        /// <summary>
        /// Each item's Value is "id~address"; CreateReport splits it, putting the address into the
        /// recipient list and the id into the list saved after a successful send.
        /// </summary>
        public ObservableCollection<CheckboxListItem> CCList { get; }
        /// <summary>
        /// Only its change events are used: any change triggers a recount of the checked items in
        /// CCList.
        /// </summary>
        public ObservableCollection<object> SelectedCCList { get; }

        public Command ShowHideContactsCommand { get; }
        /// <summary>
        /// Opening the panel runs a contact search, which reads device contacts the first time;
        /// closing keeps the cached list and its selections.
        /// </summary>
        private async Task ShowHideContacts()
        {
            if (_Variables.AppMode == "B")
            {
                bool action = await Application.Current.MainPage.DisplayAlert(AppResources.UpgradeFullVersionTitle, AppResources.FullProductAccessMsg, AppResources.BtnUpgrade, AppResources.BtnCancel);
                if (action == true)
                {
                    var inAppUpgradePage = new InAppUpgradePage();
                    await Application.Current.MainPage.Navigation.PushModalAsync(inAppUpgradePage);
                }
            }
            else
            {
                if (ContactsIsVisible)
                {
                    ContactsIsVisible = false;
                }
                else
                {
                    ContactsIsVisible = true;
                    await SearchMyContacts();
                }
            }
        }

        private bool _ContactsIsVisible;
        public bool ContactsIsVisible
        {
            get => _ContactsIsVisible;
            set => SetProperty(ref _ContactsIsVisible, value);
        }

        private string _ContactsSelected = "0 Of 0 " + AppResources.LblSelected;
        public string ContactsSelected
        {
            get => _ContactsSelected;
            set => SetProperty(ref _ContactsSelected, value);
        }

        /// <summary>
        /// Every change re-runs SearchMyContacts through OnPropertyChanged, so the list filters as
        /// the user types.
        /// </summary>
        private string _SearchMyContactsText = "";
        public string SearchMyContactsText
        {
            get => _SearchMyContactsText;
            set => SetProperty(ref _SearchMyContactsText, value);
        }
        public Command SearchMyContactsCommand { get; }

        /// <summary>
        /// Null until the first successful read and reset to null after a failure; checks are
        /// stored on these items, so they survive filtering and closing the panel.
        /// </summary>
        public List<CheckboxListItem> AllContactCheckboxes { get; set; }
        /// <summary>
        /// Holds only the items matching the search text, as the same objects found in
        /// AllContactCheckboxes, so checking one here marks it for CreateReport.
        /// </summary>
        public ObservableCollection<CheckboxListItem> ContactList { get; }
        public ObservableCollection<object> SelectedContactList { get; }

        /// <summary>
        /// Device contacts are read once and cached; a failed read caches nothing, so the next
        /// opening reads them again. Each email address becomes its own
        /// checkbox, sorted by label, so a contact with two addresses appears twice.
        /// </summary>
        private async Task SearchMyContacts()
        {
            try
            {
                if (AllContactCheckboxes is null)
                {
                    AllContactCheckboxes = new List<CheckboxListItem>();
                    // A contact with no email addresses adds no checkbox.
                    var contacts = await Microsoft.Maui.ApplicationModel.Communication.Contacts.Default.GetAllAsync();
                    foreach (var contact in contacts)
                    {
                        foreach (var email in contact.Emails)
                        {
                            var checkbox = new CheckboxListItem();
                            checkbox.Label = contact.DisplayName + " (" + email.EmailAddress + ")";
                            checkbox.Value = email.EmailAddress;
                            AllContactCheckboxes.Add(checkbox);
                        }
                    }
                    // The label starts with the display name followed by the address in
                    // parentheses, so sorting groups each contact's addresses together.
                    AllContactCheckboxes = AllContactCheckboxes.OrderBy(x => x.Label).ToList();
                }

                ContactList.Clear();

                if (AllContactCheckboxes is null)
                {
                    return;
                }

                // The count covers all cached contacts, not only those shown: 2 checked out of 40
                // reads as "2 Of 40 Selected" in the localized words even while the filter shows
                // 5.
                var countSelected = 0;
                foreach (var contact in AllContactCheckboxes)
                {
                    // Matching is a case-insensitive substring test on the label, so typing part
                    // of a name or of an address both find the contact; an empty search shows
                    // every contact.
                    if (SearchMyContactsText == "" || (contact.Label.ToLower().IndexOf(SearchMyContactsText.ToLower()) >= 0))
                    {
                        // Color is reapplied each time an item is shown.
                        contact.Color = _Variables.IsValvoToEHS ? CheckboxColor.Blue : CheckboxColor.Orange;
                        ContactList.Add(contact);
                    }

                    if (contact.IsChecked)
                        countSelected++;
                }
                ContactsSelected = countSelected.ToString() + " " + AppResources.LblOf + " " + AllContactCheckboxes.Count().ToString() + " " + AppResources.LblSelected;
            }
            catch (Exception ex)
            {
                // Any failure drops the cache so the next opening reads again, shows the
                // contacts-permission message and closes the panel.
                AllContactCheckboxes = null;
                await Application.Current.MainPage.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.ContactsAccessPermisionsMsg, AppResources.BtnOkay);
                ContactsIsVisible = false;
            }
        }

        /// <summary>
        /// Up to three typed addresses; each non-blank one must pass IsEmailAddress in
        /// GetClientSideValidationErrors before a report is built.
        /// </summary>
        private string _EmailOthersOne = "";
        public string EmailOthersOne
        {
            get => _EmailOthersOne;
            set => SetProperty(ref _EmailOthersOne, value);
        }

        private string _EmailOthersTwo = "";
        public string EmailOthersTwo
        {
            get => _EmailOthersTwo;
            set => SetProperty(ref _EmailOthersTwo, value);
        }

        private string _EmailOthersThree = "";
        public string EmailOthersThree
        {
            get => _EmailOthersThree;
            set => SetProperty(ref _EmailOthersThree, value);
        }

        /// <summary>
        /// Sent as "1" or "0" in CreateReport and reset to false on each job change.
        /// </summary>
        private bool _HighPriorityCb;
        public bool HighPriorityCb
        {
            get => _HighPriorityCb;
            set => SetProperty(ref _HighPriorityCb, value);
        }

        /// <summary>
        /// Sent as the report comment text; a preview appends "~preview" to it.
        /// </summary>
        private string _EmailComments = "";
        public string EmailComments
        {
            get => _EmailComments;
            set => SetProperty(ref _EmailComments, value);
        }

        /// <summary>
        /// Supplied by the constructor or built from the account, and rebuilt each time a new job
        /// loads.
        /// </summary>
        private ISafetyDocItemProvider _SafetyDocsProvider;
        public ISafetyDocItemProvider SafetyDocsProvider
        {
            get => _SafetyDocsProvider;
            set => SetProperty(ref _SafetyDocsProvider, value);
        }

        /// <summary>
        /// Up to three chosen documents; their FullName values are joined by
        /// CreateSafetyDocsUrlsList for a submission, and all three are cleared after a successful
        /// send or a job change.
        /// </summary>
        private SafetyDocItem _SafetyDoc1;
        public SafetyDocItem SafetyDoc1
        {
            get => _SafetyDoc1;
            set => SetProperty(ref _SafetyDoc1, value);
        }

        private SafetyDocItem _SafetyDoc2;
        public SafetyDocItem SafetyDoc2
        {
            get => _SafetyDoc2;
            set => SetProperty(ref _SafetyDoc2, value);
        }

        private SafetyDocItem _SafetyDoc3;
        public SafetyDocItem SafetyDoc3
        {
            get => _SafetyDoc3;
            set => SetProperty(ref _SafetyDoc3, value);
        }
        #endregion

        #region Preview
        /// <summary>
        /// Set on non-Android platforms from the part after the tilde of an "OK~url" preview reply.
        /// </summary>
        private string _PreviewUrl = "";
        public string PreviewUrl
        {
            get => _PreviewUrl;
            set => SetProperty(ref _PreviewUrl, value);
        }

        public Command CloseCommand { get; }
        /// <summary>
        /// Returns from the preview to the main view; nothing in it is awaited.
        /// </summary>
        private async Task ClosePreview()
        {
            MainIsVisible = true;
            PreviewIsVisible = false;
        }
        #endregion

        #region Action Buttons
        public Command PreviewCommand { get; }
        public Command SubmitCommand { get; }
        /// <summary>
        /// Asks the server whether one more preview or submission is allowed before any report is
        /// built. The userid field joins user id and job id with a tilde. The reply is matched as
        /// exact text: "Valid" proceeds to the chosen action, "Limited" shows the limit message,
        /// and any other reply opens the upgrade page.
        /// </summary>
        private async Task CheckAppModeSetting(string setting)
        {
            IsBusy = true;
            var content = new Dictionary<string, string>();
            content["syskey"] = "YOUR_SYSKEY";
            content["uuid"] = _Variables.UUID;
            content["userid"] = _Variables.Userid + "~" + _Variables.CurrentJobId;
            content["setting"] = setting;
            var jsonAccounts = await _Service.PostWebServiceAsync(_Variables.GetServerDomain() + "/loginserv.asmx/CheckAppModeSetting", content);
            // Line breaks in the reply would otherwise stop the exact comparisons below from
            // matching.
            jsonAccounts = jsonAccounts.Replace("\r\n", "");
            if (jsonAccounts == "Valid")
            {
                if (setting == "PreviewsPerMonth")
                {
                    await CreateReport(true);
                }
                if (setting == "SubmissionsPerMonth")
                {
                    // Full users ("f") sending on a day other than the due date must confirm
                    // first; the check compares text, so DueDate has to be stored in the same
                    // MM-dd-yyyy form as today's date to count as a match.
                    if (_Variables.UserType.ToLower() == "f" && DateTime.Now.ToString("MM-dd-yyyy") != _Variables.DueDate)
                    {
                        if (await Application.Current.MainPage.DisplayAlert(AppResources.ConfirmInspectionDateTitle, AppResources.InspectionDateValidationMsg1 + " " + _Variables.DueDate + AppResources.InspectionDateValidationMsg2, AppResources.BtnSendReport, AppResources.BtnModifyDate))
                        {
                            await CreateReport(false);
                        }
                        else
                        { 
                            // Choosing to modify the date opens the edit page and sends nothing.
                            await Application.Current.MainPage.Navigation.PushAsync(new EditInspectionPage());
                        }
                    }
                    else
                    {
                        await CreateReport(false);
                    }
                }
            }
            else
            {
                if (jsonAccounts == "Limited")
                {
                    await _DialogService.DisplayAlert(AppResources.InspectionAlertTitle, AppResources.ReportLimitedMsg, AppResources.BtnOkay);
                }
                else
                {
                    await Application.Current.MainPage.Navigation.PushAsync(new InAppUpgradePage());
                }
            }
            IsBusy = false;
        }

        /// <summary>
        /// Builds the SubmitReport from the panel state, posts it and handles the reply. Client
        /// checks run first: invalid typed addresses and a missing report type each stop with an
        /// alert before anything is sent.
        /// </summary>
        private async Task CreateReport(bool preview) 
        {
            SubmitReport report = new SubmitReport();

            var errors = GetClientSideValidationErrors();
            if(!string.IsNullOrWhiteSpace(errors))
            {
                await _DialogService.DisplayAlert(AppResources.InspectionAlertTitle, errors, AppResources.BtnOkay);
                return;
            }

            if (SelectedReportType == null)
            {
                await _DialogService.DisplayAlert(AppResources.InspectionAlertTitle, AppResources.ReportTypeValidateMsg, AppResources.BtnOkay);
                return;
            }

            // A Value of "12~34" gives ti = "12" and ts = "34", matching the i~d order used by
            // LoadReportTypes.
            report.ts = SelectedReportType.Value.Split('~')[1];
            report.ti = SelectedReportType.Value.Split('~')[0];
            // "1" for Word or "0" for PDF, as set in LoadFormats.
            report.w = SelectedFormat.Value;

            // Each checkbox is sent as the text "1" or "0".
            if (IncludeCoverLetterCb == true)
            {
                report.l = "1";
            }
            else
            {
                report.l = "0";
            }
            if (IncludePituresCb == true)
            {
                report.p = "1";
            }
            else
            {
                report.p = "0";
            }
            if (IncludeRecsCb == true)
            {
                report.r = "1";
            }
            else
            {
                report.r = "0";
            }
            if (IncludeSfetyScoreCb == true)
            {
                report.includeScore = "1";
            }
            else
            {
                report.includeScore = "0";
            }
            // An unchecked inspector box sends an empty address rather than leaving the field out.
            if (EmailInspectorCb == true)
            {
                report.e = EmailInspectorLbl;
            }
            else
            {
                report.e = "";
            }
            // The company contact sends both its address and a "1" or "0" flag.
            if (EmailCompanyContactCb == true)
            {
                report.co = EmailCompanyContactLbl;
                report.ic = "1";
            }
            else
            {
                report.co = "";
                report.ic = "0";
            }
            // Recipients are collected into one tilde-terminated string in this order: checked job
            // CCs, checked device contacts, then the typed addresses. A checked CC labelled "Site
            // Lead" with Value "17~addr" adds "Site Lead:addr~" here and "17," to ccIdList.
            var emailedCCs = "";
            var ccIdList = "";
            foreach (var cc in CCList)
            {
                if (cc.IsChecked == true)
                {
                    var extraSplit = cc.Value.Split('~');
                    emailedCCs = emailedCCs + cc.Label + ":" + extraSplit[1] + "~";
                    ccIdList = ccIdList + extraSplit[0] + ",";
                }
                
            }
            // Device contacts count only once the contacts panel has loaded; their values carry no
            // id, so only job CCs go into ccIdList and are saved back to the job.
            if(AllContactCheckboxes != null)
            {
                foreach (var contact in AllContactCheckboxes)
                {
                    if (contact.IsChecked == true)
                    {
                        emailedCCs = emailedCCs + contact.Label + ":" + contact.Value + "~";
                    }

                }
            }           

            // Typed addresses are added bare, without a label prefix.
            if (EmailOthersOne != "")
            {
                emailedCCs = emailedCCs + EmailOthersOne + "~";
            }
            if (EmailOthersTwo != "")
            {
                emailedCCs = emailedCCs + EmailOthersTwo + "~";
            }
            if (EmailOthersThree != "")
            {
                emailedCCs = emailedCCs + EmailOthersThree + "~";
            }
            report.icc = emailedCCs;
            report.ec = EmailComments;

            // A preview marks itself through the comment text and sends no safety documents; a
            // submission attaches them.
            if(preview)
            {
                report.ec = report.ec + "~preview";
            }
            else
            {
                report.sd = CreateSafetyDocsUrlsList();
            }
            
            if (HighPriorityCb == true)
            {
                report.hp = "1";
            }
            else
            {
                report.hp = "0";
            }

            // Read before sending so the Android check below can use the platform name.
            var platformVersion = DeviceInfo.Platform.ToString();

            // Null means the post failed and TryToEmailReport has already shown an alert.
            var response = await TryToEmailReport(report);
            if (response == null)
            {
                return;
            }
            // An empty reply or plain "OK" means the report was sent. After that, user type "s"
            // loses its current job id, while other users with checked job CCs get them saved for
            // the job; safety document picks are cleared and the shell returns to the first tab.
            if (response is "" || response == "OK")
            {
                await _DialogService.DisplayAlert(AppResources.InspectionAlertTitle, AppResources.ReportSendCompleteMsg, AppResources.BtnOkay);
                if (_Variables.UserType.ToLower() == "s")
                {
                    _Variables.CurrentJobId = "0";
                }
                else if (ccIdList != "")
                {
                    await TryToSaveEmailCCs(ccIdList);
                }

                SafetyDoc1 = null;
                SafetyDoc2 = null;
                SafetyDoc3 = null;

                ((AppShell)Application.Current.MainPage).SwitchtoTab(0);
            }
            else if(preview && response.IndexOf("OK~") >= 0)
            {
                // A preview reply looks like "OK~url"; Android opens the link through the system
                // launcher, while other platforms hide the main view and show the link in the
                // preview view.
                if (platformVersion.ToLower() == "android")
                {
                    await Launcher.OpenAsync(response.Split('~')[1]);
                }
                else
                {
                    MainIsVisible = false;
                    PreviewIsVisible = true;
                    PreviewUrl = response.Split('~')[1];
                }

                // In app mode "B" the allowance counters are refreshed so the shown preview count
                // includes this preview.
                if (_Variables.AppMode == "B")
                {
                    await TryToCheckAppModeStats();
                }
            }

            else if (response.IndexOf("required") > 0)
            {
                // IndexOf greater than 0 works because a validation reply starts with "Error~".
                // With Spanish chosen, each known English phrase is replaced by its resource text,
                // and the bare "is required" is replaced last so it covers any field not listed.
                if (Preferences.Get("UserPreferedLanguage", null) != null && Preferences.Get("UserPreferedLanguage", null) == "es")
                {
                    if (response.IndexOf("Division is required") > 0)
                    {
                        response = response.Replace("Division is required", AppResources.DivisionRequiredMsg);
                    }
                    if (response.IndexOf("Location is required") > 0)
                    {
                        response = response.Replace("Location is required", AppResources.LocationRequiredMsg);
                    }
                    if (response.IndexOf("Site Contact is required") > 0)
                    {
                        response = response.Replace("Site Contact is required", AppResources.SiteContactRequiredMsg);
                    }
                    if (response.IndexOf("Position/Title is required") > 0)
                    {
                        response = response.Replace("Position/Title is required", AppResources.PositionTitleRequiredMsg); 
                    }
                    if (response.IndexOf("Contractor is required") > 0)
                    {
                        response = response.Replace("Contractor is required", AppResources.ContractorRequiredMsg);
                    }
                    if (response.IndexOf("Description is required") > 0)
                    {
                        response = response.Replace("Description is required", AppResources.DescriptionRequiredMsg);
                    }
                    if (response.IndexOf("Number Of Employees is required") > 0)
                    {
                        response = response.Replace("Number Of Employees is required", AppResources.NumberEmployeesRequiredMsg);
                    }
                    if (response.IndexOf("Number of Contractors is required") > 0)
                    {
                        response = response.Replace("Number of Contractors is required", AppResources.NumberContractorsRequiredMsg);
                    }
                    if (response.IndexOf("Closing Comments is required") > 0)
                    {
                        response = response.Replace("Closing Comments is required", AppResources.ClosingCommentsRequiredMsg);
                    }
                    if (response.IndexOf("is required") > 0)
                    {
                        response = response.Replace("is required", AppResources.IsRequired);
                    }
                }
                // The "Error~" prefix is dropped, semicolons become line breaks, and PadLeft(100)
                // adds leading spaces until the text is at least 100 characters. The edit page
                // then opens so the missing fields can be filled.
                await _DialogService.DisplayAlert(AppResources.InspectionAlertTitle, AppResources.ReportViewRequiedFieldMsg + "\n\n" + response.Replace("Error~", "").Replace(";", "\n").PadLeft(100), AppResources.BtnOkay);
                await Application.Current.MainPage.Navigation.PushAsync(new EditInspectionPage());
            }
            else
            {
                // Any other reply, including an "OK~" reply to a submission, gets the generic
                // error message.
                await _DialogService.DisplayAlert(AppResources.InspectionAlertTitle, AppResources.ReportViewErrorOccurredMsg, AppResources.BtnOkay);
            }
        }

        /// <summary>
        /// Joins the FullName of each chosen document with tildes and skips empty slots without
        /// leaving gaps: slot 1 empty, slot 2 "a.pdf" and slot 3 "b.pdf" give "a.pdf~b.pdf"; no
        /// documents give an empty string.
        /// </summary>
        private string CreateSafetyDocsUrlsList()
        {
            string SafetyDocsUrlsList = string.Empty;

            if (!string.IsNullOrWhiteSpace(SafetyDoc1?.FullName))
            {
                SafetyDocsUrlsList += SafetyDoc1.FullName;
            }
            if (!string.IsNullOrWhiteSpace(SafetyDoc2?.FullName))
            {
                SafetyDocsUrlsList += (string.IsNullOrWhiteSpace(SafetyDocsUrlsList) ? "" : "~") + SafetyDoc2.FullName;
            }
            if (!string.IsNullOrWhiteSpace(SafetyDoc3?.FullName))
            {
                SafetyDocsUrlsList += (string.IsNullOrWhiteSpace(SafetyDocsUrlsList) ? "" : "~") + SafetyDoc3.FullName;
            }

            return SafetyDocsUrlsList;
        }
        #endregion

        #region Constructor & Load
        /// <summary>
        /// Null arguments fall back to the Splat locator, which is how the parameterless
        /// constructor works; the other services always come from the locator.
        /// </summary>
        public ReportViewModel(IRestService service, IRoutingService routing, ISafetyDocItemProvider safetyDocsProvider)
            : base(routing)
        {
            _Service = service ?? Locator.Current.GetService<IRestService>();
            _Routing = routing ?? Locator.Current.GetService<IRoutingService>();
            _Variables = Locator.Current.GetService<IVariables>();
            _DialogService = Locator.Current.GetService<IDialogService>();
            _Navigation = Locator.Current.GetService<INavigation>();

            // CreateSafetyDocsProvider reads _Variables, so this line has to stay after _Variables
            // is assigned.
            SafetyDocsProvider = safetyDocsProvider ?? CreateSafetyDocsProvider();

            ShowHideReportSettingsCommand = new Command( async () => await ShowHideReportSettings() );

            ReportTypeList = new ObservableCollection<DropDownListItem>();
            Formats = new ObservableCollection<RadioButtonListItem>();

            ShowHideCCsCommand = new Command(async () => await ShowHideCCs());
            CCList = new ObservableCollection<CheckboxListItem>();
            SelectedCCList = new ObservableCollection<object>();
            // The selected-item collections are used only for their change events, which recount
            // the checked items and update the summary text.
            SelectedCCList.CollectionChanged += SelectedCCList_CollectionChanged;

            ShowHideContactsCommand = new Command(async () => await ShowHideContacts());
            SearchMyContactsCommand = new Command(async () => await SearchMyContacts());
            ContactList = new ObservableCollection<CheckboxListItem>();
            SelectedContactList = new ObservableCollection<object>();
            SelectedContactList.CollectionChanged += SelectedContactList_CollectionChanged;

            CloseCommand = new Command(async () => await ClosePreview());

            PreviewCommand = new Command(async () => await CheckAppModeSetting("PreviewsPerMonth"));
            SubmitCommand = new Command(async () => await CheckAppModeSetting("SubmissionsPerMonth"));

            CheckboxColor = _Variables.IsValvoToEHS ? CheckboxColor.Blue : CheckboxColor.Orange;
        }

        public ReportViewModel()
            : this(null, null, null)
        {
        }
        #endregion

        #region Collection Section
        /// <summary>
        /// Counts IsChecked flags rather than the selection collection, so the total also reflects
        /// CCs pre-checked by LoadEmails.
        /// </summary>
        private void SelectedCCList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            var countSelected = 0;
            foreach (var cc in CCList)
            {
                if (cc.IsChecked == true)
                    countSelected++;
            }
            CCsSelected = countSelected.ToString() + " " + AppResources.LblOf + " " + CCList.Count().ToString() + " " + AppResources.LblSelected;
        }

        /// <summary>
        /// Counts across every cached contact, including those hidden by the search, and relies on
        /// AllContactCheckboxes having been loaded.
        /// </summary>
        private void SelectedContactList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            var countSelected = 0;
            foreach (var contact in AllContactCheckboxes)
            {
                if (contact.IsChecked == true)
                    countSelected++;
            }
            ContactsSelected = countSelected.ToString() + " " + AppResources.LblOf + " " + AllContactCheckboxes.Count().ToString() + " " + AppResources.LblSelected;
        }
        #endregion

        #region TryTo Server Calls
        /// <summary>
        /// runs server side generation to test for errors and also generate URL for preview
        /// responses can be: Error~{{pipedelimited field names}}  or  OK~{{string Url}}
        /// 
        /// </summary>
        /// <param name="report"></param>
        /// <returns></returns>
        private async Task<string> TryToEmailReport(SubmitReport report)
        {
            // The report goes as a one-element JSON array in the jsonObj form field, next to the
            // user, job and device identifiers.
            try
            {
                var content = new Dictionary<string, string>();
                content["userid"] = _Variables.Userid;
                content["jobid"] = _Variables.CurrentJobId.ToString();
                content["jsonObj"] = JsonConvert.SerializeObject(new List<SubmitReport>() { report });
                content["syskey"] = "YOUR_SYSKEY";
                content["uuid"] = _Variables.UUID;
                var responseMessage = default(HttpResponseMessage);
                // Posts with its own HttpClient rather than _Service, then reads the body through
                // _Service.GetJsonString.
                using (var httpClient = new HttpClient())
                {
                    responseMessage = await httpClient.PostAsync(_Variables.GetServerDomain() + "/loginserv.asmx/emailreport", new FormUrlEncodedContent(content));
                }
                var jsonDate = await _Service.GetJsonString(responseMessage);
                // Line breaks, double quotes and "/g" are stripped so callers can compare the
                // reply with plain strings such as "OK".
                jsonDate = jsonDate.Replace("\r\n", "").Replace("\"", "");
                if (jsonDate.Contains("/g"))
                    jsonDate = jsonDate.Replace("/g", "");
                return jsonDate;
            }
            catch (Exception ex)
            {
                // Any exception, from the post or from reading the body, shows the email error and
                // returns null, which CreateReport treats as a stop.
                await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.EmailReportErrorMsg, AppResources.BtnOkay);
                return null;
            }
        }

        /// <summary>
        /// Saves the checked job CC ids, as a comma-terminated list such as "17,23,", against the
        /// current job after a successful send; only a failure is shown to the user.
        /// </summary>
        private async Task TryToSaveEmailCCs(string ccIdList)
        {
            try
            {
                var content = new Dictionary<string, string>();
                content["userid"] = _Variables.Userid;
                content["jobid"] = _Variables.CurrentJobId.ToString();
                content["uuid"] = _Variables.UUID;
                content["cclist"] = ccIdList;
                using (var httpClient = new HttpClient())
                {
                    var responseMessage = await httpClient.PostAsync(_Variables.GetServerDomain() + "/loginserv.asmx/saveemailccsforjob", new FormUrlEncodedContent(content));
                    var jsonDate = await _Service.GetJsonString(responseMessage);
                    jsonDate = jsonDate.Replace("\r\n", "").Replace("\"", "").Replace("/g", "");
                }
            }
            catch
            {
                await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.SaveEmailCCsErrorMsg, AppResources.BtnOkay);
                return;
            }
        }

        /// <summary>
        /// Hides both counters first, so a failed call leaves them hidden. The reply's first two
        /// tilde-separated parts go to PreviewsUsed and SubmissionsUsed, and an empty part keeps
        /// its row hidden, so "~4" shows only the submissions counter. A reply without a tilde
        /// throws on the second part and is reported through the alert.
        /// </summary>
        private async Task TryToCheckAppModeStats()
        {
            try
            {
                PreviewsIsVisible = false;
                SubmissionsIsVisible = false;

                var content = new Dictionary<string, string>();
                content["syskey"] = "YOUR_SYSKEY";
                content["uuid"] = _Variables.UUID;
                content["userid"] = _Variables.Userid;
                content["setting"] = "ReportStats";
                content["jobid"] = "0";
                content["catid"] = "0";
                var json = await _Service.PostWebServiceAsync(_Variables.GetServerDomain() + "/loginserv.asmx/CheckAppModeStats", content);
                PreviewsUsed = json.Split('~')[0];
                if (PreviewsUsed != "")
                {
                    PreviewsIsVisible = true;
                }
                SubmissionsUsed = json.Split('~')[1];
                if (SubmissionsUsed != "")
                {
                    SubmissionsIsVisible = true;
                }
            }
            catch
            {
                await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.AppModeSettingErrorMsg, AppResources.BtnOkay);
                return;
            }
        }

        /// <summary>
        /// Returns null after an alert on failure; LoadJobSummary then leaves the score as it was.
        /// </summary>
        private async Task<List<SafetyInspection.Models.jobsummary>> TryToGetJobSummary()
        {
            try
            {
                return await _Service.GetJobSummaryAsync();
            }
            catch
            {
                await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.JobSummaryPhotoViewErrorMsg, AppResources.BtnOkay);
                return null;
            }
        }

        /// <summary>
        /// Asks for this user's saved report defaults for the current account and job; a reply that
        /// does not deserialize is reported through the same alert and returns null.
        /// </summary>
        private async Task<List<reportDefaultSettings>> TryToGetJobReportDefaultsForUser()
        {
            try
            {
                var content = new Dictionary<string, string>();
                content["userid"] = _Variables.Userid;
                content["uuid"] = _Variables.UUID;
                content["accountID"] = _Variables.AccountID.ToString();
                content["jobid"] = _Variables.CurrentJobId;
                var json = await _Service.PostWebServiceAsync(_Variables.GetServerDomain() + "/loginserv.asmx/getJobReportDefaultsForUser", content);
                var getJobDeafultsForUser = JsonConvert.DeserializeObject<List<reportDefaultSettings>>(json);
                return getJobDeafultsForUser;
            }
            catch
            {
                await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.JobReportErrorMsg, AppResources.BtnOkay);
                return null;
            }
        }

        /// <summary>
        /// Requests the report form list with fixed typeid and serviceid values; null on failure
        /// leaves the existing ReportTypeList untouched.
        /// </summary>
        private async Task<List<reportTypeSettings>> TryToGetReportForms()
        {
            try
            {
                var content = new Dictionary<string, string>();
                content["userid"] = _Variables.Userid;
                content["typeid"] = "1";
                content["serviceid"] = "1";
                content["uuid"] = _Variables.UUID;
                var resultJson = await _Service.PostWebServiceAsync(_Variables.GetServerDomain() + "/loginserv.asmx/getreportforms", content);
                List<reportTypeSettings> reportTypes = null;
                reportTypes = JsonConvert.DeserializeObject<List<reportTypeSettings>>(resultJson);
                resultJson.Replace("/g", "");
                return reportTypes;
            }
            catch
            {
                await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.ReportFormsErrorMsg, AppResources.BtnOkay);
                return null;
            }
        }

        /// <summary>
        /// Returns one row per email entry for the job; LoadEmails reads the inspector, company and
        /// CC fields from each row.
        /// </summary>
        private async Task<List<reportEmails>> TryToGetReportEmailsForJob()
        {
            try
            {
                var content = new Dictionary<string, string>();
                content["userid"] = _Variables.Userid;
                content["jobid"] = _Variables.CurrentJobId.ToString();
                content["uuid"] = _Variables.UUID;
                var resultJson = await _Service.PostWebServiceAsync(_Variables.GetServerDomain() + "/loginserv.asmx/getreportemailsForJob", content);
                List<reportEmails> reportEmails = null;
                reportEmails = JsonConvert.DeserializeObject<List<reportEmails>>(resultJson);
                resultJson.Replace("/g", "");
                return reportEmails;
            }
            catch
            {
                await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.AppModeSettingErrorMsg, AppResources.BtnOkay);
                return null;
            }
        }

        /// <summary>
        /// Online jobs take the score from the server summary, and any other JobStat computes it
        /// from the local jobsubcat rows. Either way the bare number goes to CurrentJobScore and
        /// the labelled percentage to SafetyScore.
        /// </summary>
        private async Task LoadJobSummary()
        {
            if (_Variables.JobStat == "online")
            {
                var getJobSummary = await TryToGetJobSummary();
                if (getJobSummary == null || !getJobSummary.Any())
                    return;
                foreach (var jobsummary in getJobSummary)
                {
                    // Only the last summary row's score survives the loop. Math.Round on a decimal
                    // rounds halves to even, so "87.5" gives 88 and "86.5" gives 86; the invariant
                    // culture makes a dot the decimal separator on every device.
                    SafetyScore = Math.Round(decimal.Parse(jobsummary.s, System.Globalization.CultureInfo.InvariantCulture)).ToString();
                }
                // The unlabelled number is stored before SafetyScore is rewritten with label and
                // percent sign.
                _Variables.CurrentJobScore = SafetyScore;
                SafetyScore = AppResources.LblSafetyScore + ": " + SafetyScore + "%";
            }
            else
            {
                // In job mode "0" each row counts as one pass or fail by its i value; in mode "1"
                // the rows' p and f counts are summed. In either mode a row can also add a
                // deduction by its ip value.
                var jobSubCats = await App.Database.QueryJobSubCatDisplayTable("SELECT i, p, f, ip FROM jobsubcat WHERE mj = ?", _Variables.CurrentJobId);
                double pass = 0, fail = 0, na = 0, immediate = 0, score = 0;
                double subPass, subFail;
                foreach (var x in jobSubCats)
                {
                    if (_Variables.CurrentJobMode == "0")
                    {
                        if (x.i != "")
                        {
                            if (x.i == "P")
                            {
                                pass++;
                            }
                            else if (x.i == "F")
                            {
                                fail++;
                            }
                        }
                    }
                    else if (_Variables.CurrentJobMode == "1")
                    {
                        pass = pass + int.Parse(x.p);
                        fail = fail + int.Parse(x.f);
                    }

                    // int.Parse throws on an empty or non-numeric ip, which ends the load in the
                    // caller's catch.
                    if (int.Parse(x.ip) == 4) // 4 is known as NA
                    {
                        na++;
                    }
                    else if (int.Parse(x.ip) == 5) // 5 is known as Immediate
                    {
                        immediate++;
                    }
                }
                // The score is the pass share as a percentage minus 5 per ip 4 row and 10 per ip 5
                // row. With 8 passes, 2 fails and one row of each: 8 / 10 * 100 = 80, minus 5 and
                // 10 gives 65. With no passes or fails the score stays 0 and no deduction applies.
                if ((pass + fail) > 0)
                {
                    score = (pass / (pass + fail));
                    score = score * 100;
                    score = score - (na * 5 + immediate * 10);
                }
                // Large deductions can push it below zero, so it is floored at 0 and then rounded
                // to two places.
                if (score < 0)
                {
                    score = 0;
                }
                score = Math.Round(score, 2);
                _Variables.CurrentJobScore = score.ToString();
                SafetyScore = AppResources.LblSafetyScore + ": " + score.ToString() + "%";
            }
        }
        #endregion

        #region Local Functions
        /// <summary>
        /// Fills the list only while it is empty, so it runs once per instance. Index 0 is Word and
        /// index 1 is PDF, and LoadReportDefaults relies on that order.
        /// </summary>
        private async Task LoadFormats()
        {
            // Winforms dd's: 1 = word, 0 = pdf
            if (Formats.Count > 0)
                return;
            
            if (_Variables.IsValvoToEHS)
            {
                Formats.Add(new RadioButtonListItem() { Value = "1", Color = RadioButtonColor.Blue, Label = "Word" });
                Formats.Add(new RadioButtonListItem() { Value = "0", Color = RadioButtonColor.Blue, Label = "PDF", IsChecked = true });
            }
            else
            {
                Formats.Add(new RadioButtonListItem() { Value = "1", Color = RadioButtonColor.Orange, Label = "Word" });
                Formats.Add(new RadioButtonListItem() { Value = "0", Color = RadioButtonColor.Orange, Label = "PDF", IsChecked = true });
            }

            // PDF is the starting choice when nothing is selected yet.
            if (SelectedFormat == null)
                SelectedFormat = Formats[1];
        }

        /// <summary>
        /// Kept as fields so LoadReportTypes can read defaultTid after LoadReportDefaults fills it;
        /// they keep their values between job loads, so an empty defaults list leaves the previous
        /// job's values in place.
        /// </summary>
        string defaultTid = "", defaultDocType = "", defaultCl = "", defaultP = "", defaultR = "", defaultIs = "";
        private async Task LoadReportDefaults()
        {
            var jobDeafultsForUser = await TryToGetJobReportDefaultsForUser();
            if (jobDeafultsForUser == null)
                return;

            // With several rows only the last row's values remain.
            foreach (var jobDefault in jobDeafultsForUser)
            {
                defaultTid = jobDefault.tId;
                defaultDocType = jobDefault.dt;
                defaultCl = jobDefault.cl;
                defaultP = jobDefault.p;
                defaultR = jobDefault.r;
                defaultIs = jobDefault.s;
            }
            // A doc type other than "WORD" or "PDF" leaves the current format unchanged.
            if (defaultDocType == "WORD")
            {
                SelectedFormat = Formats[0];
            }
            else if(defaultDocType == "PDF")
            {
                SelectedFormat = Formats[1];
            }

            // Flags arrive as text: "True" checks the box and any other value clears it; the
            // safety score flag uses "Y" instead.
            if (defaultCl == "True")
            {
                IncludeCoverLetterCb = true;
            }
            else
            {
                IncludeCoverLetterCb = false;
            }

            if (defaultP == "True")
            {
                IncludePituresCb = true;
            }
            else
            {
                IncludePituresCb = false;
            }

            var enabled = _Variables.PhotoGalleryEnabled;
            if (enabled)
            {
                IncludePituresCbEnable = enabled;
            }
            else
            {
                IncludePituresCb = enabled;
                IncludePituresCbEnable = enabled;
            }

            if (defaultR == "True")
            {
                IncludeRecsCb = true;
            }
            else
            {
                IncludeRecsCb = false;
            }

            if (defaultIs == "Y")
            {
                IncludeSfetyScoreCb = true;
            }
            else
            {
                IncludeSfetyScoreCb = false;
            }
        }

        /// <summary>
        /// Each form becomes a dropdown item with Value "i~d" and its name as text. In job mode "1"
        /// only forms whose t is "4", "5" or "7" are listed; in other modes forms whose a is "7"
        /// are left out.
        /// </summary>
        private async Task LoadReportTypes()
        {
            var reportTypes = await TryToGetReportForms();
            if (reportTypes == null)
                return;

            ReportTypeList.Clear();
            foreach (var reportType in reportTypes)
            {
                var itemType = new DropDownListItem();
                itemType.Value = reportType.i + "~" + reportType.d;
                itemType.Text = reportType.n;
                itemType.DescriptionText = "";
                if (_Variables.CurrentJobMode == "1")
                {
                    if (reportType.t == "4" || reportType.t == "5" || reportType.t == "7")
                    {
                        ReportTypeList.Add(itemType);
                    }
                }
                else
                {
                    if(reportType.a != "7")
                    {
                        ReportTypeList.Add(itemType);
                    }
                }

                // Selection is checked for every form, so the last match wins: a form with a = "0"
                // in mode "1", otherwise a form whose t equals defaultTid. If the matching form
                // was filtered out, FirstOrDefault finds nothing and the selection becomes null
                // until a later match.
                if (_Variables.CurrentJobMode == "1" && reportType.a == "0")
                {
                    SelectedReportType = ReportTypeList.FirstOrDefault(x => x.Value == reportType.i + "~" + reportType.d);
                }
                else if (defaultTid == reportType.t)
                {
                    SelectedReportType = ReportTypeList.FirstOrDefault(x => x.Value == reportType.i + "~" + reportType.d);
                }
            }
        }

        /// <summary>
        /// Each row overwrites the inspector and company labels, so the last row's values show.
        /// Rows with a non-empty cc become CC checkboxes, pre-checked when j parses above 0; a
        /// non-numeric j throws and ends the load.
        /// </summary>
        private async Task LoadEmails()
        {
            var reportEmailsForJob = await TryToGetReportEmailsForJob();
            if (reportEmailsForJob == null)
                return;

            CCList.Clear();
            foreach (var reportEmail in reportEmailsForJob)
            {
                EmailInspectorLbl = WebUtility.HtmlDecode(reportEmail.e);
                EmailCompanyContactLbl = WebUtility.HtmlDecode(reportEmail.c);
                if (reportEmail.cc != "")
                {
                    if (int.Parse(reportEmail.j) > 0)
                    {
                        CCList.Add(new CheckboxListItem() { Color = CheckboxColor.Orange, Value = reportEmail.id + "~" + reportEmail.cc, Label = WebUtility.HtmlDecode(reportEmail.ccn), IsChecked = true });
                    }
                    else
                    {
                        CCList.Add(new CheckboxListItem() { Color = CheckboxColor.Orange, Value = reportEmail.id + "~" + reportEmail.cc, Label = WebUtility.HtmlDecode(reportEmail.ccn), IsChecked = false });
                    }
                }
            }

            var countSelected = 0;
            foreach (var cc in CCList)
            {
                if (cc.IsChecked == true)
                    countSelected++;
            }

            CCsSelected = countSelected.ToString() + " " + AppResources.LblOf + " " + CCList.Count().ToString() + " " + AppResources.LblSelected;

            // Ten or fewer CCs open the panel by themselves; longer lists start collapsed.
            if (CCList.Count() <= 10)
            {
                CCsIsVisible = true;
            }
            else
            {
                CCsIsVisible = false;
            }
        }
        #endregion

        #region SafetyDocs Methods
        /// <summary>
        /// Builds a provider bound to the account id read at call time, so each job load gets a
        /// provider for the current account.
        /// </summary>
        private WebServiceSafetyDocItemProvider CreateSafetyDocsProvider()
        {
            var values = new Dictionary<string, string>()
            {
                { "accountId", _Variables.AccountID.ToString() },
                { "productId", "1" },
                { "syskey", "YOUR_SYSKEY" }
            };

            return new WebServiceSafetyDocItemProvider(_Variables.GetServerDomain() + "/SafetyDocs.asmx/GetSafetyDocs", values);
        }
        #endregion

        /// <summary>
        /// Runs on every appearance. It first resets to the main view, then returns without loading
        /// when not authenticated, while a download is running, when the job is offline, or when no
        /// valid job is selected.
        /// </summary>
        protected override async Task OnPageAppearing()
        {
            try
            {
                MainIsVisible = true;
                PreviewIsVisible = false;

                if (_Variables.Auth == 0)
                {
                    return;
                }
                // A running download sends the user to the login route instead of showing the
                // report.
                if (_Variables.Downloading == 1)
                {
                    await _DialogService.DisplayAlert(AppResources.NotificationAlertTitle, AppResources.InspectionDownloadingAlertMsg, AppResources.BtnOkay);
                    await Shell.Current.GoToAsync("//login");
                    return;
                }
                // The title of the shell section being shown tells whether the page was reached
                // from the submit tab.
                var returnPath = ((Application.Current.MainPage as AppShell).CurrentItem.CurrentItem as ShellSection).Title;
                if (_Variables.JobStat == "offline")
                {
                    await _DialogService.DisplayAlert(AppResources.InspectionAlertTitle, AppResources.ReportGenOfflineValidateMsg, AppResources.BtnOkay);
                    await Shell.Current.GoToAsync("//login");
                    return;
                }
                // Job id 0 is refused only on the submit tab, while a negative id is refused
                // whenever the job is online; both send the user back to the first tab.
                if ((returnPath == AppResources.BottomMenuSubmit && int.Parse(_Variables.CurrentJobId) == 0) || ((int.Parse(_Variables.CurrentJobId) < 0) && (_Variables.JobStat == "online")))
                {
                    await _DialogService.DisplayAlert(AppResources.InspectionAlertTitle, AppResources.InspSelectValidateMsg, AppResources.BtnOkay);
                    ((AppShell)Application.Current.MainPage).SwitchtoTab(0);
                    return;
                }

                // Header texts, score and counters refresh on every appearance with a network,
                // while the heavier reload below happens only for a new job.
                if (await _Variables.HasNetwork(true))
                {
                    Company = AppResources.LblCompany + ": " + _Variables.CurrentCompany;
                    Inspection = AppResources.LblInspectionName + ": " + _Variables.CurrentJobName;
                    InspectionDate = AppResources.LblInspDate + ": " + _Variables.DueDate;
                    Location = AppResources.LblLocationDescr + ".: " + _Variables.CurrentLocation;

                    await LoadJobSummary();

                    if (_Variables.AppMode == "B")
                    {
                        await TryToCheckAppModeStats();
                    }
                    else
                    {
                        PreviewsIsVisible = false;
                        SubmissionsIsVisible = false;
                    }

                    // A different job id resets every panel and selection and reloads from the
                    // server; returning to the same job keeps the user's unsent choices.
                    if (int.Parse(_Variables.CurrentJobId) != PreviousJobId)
                    {
                        PreviousJobId = int.Parse(_Variables.CurrentJobId);

                        IsBusy = true;

                        // Rebuilt so the provider carries the current account id.
                        SafetyDocsProvider = CreateSafetyDocsProvider();
                        if (_Variables.AccountID == 0 || _Variables.IsFree)
                        {
                            ShowSafetyDocs = false;
                        }
                        else
                        {
                            ShowSafetyDocs = true;
                        }

                        ScrollToTop();

                        if (_Variables.IsTablet())
                        {
                            FontSizeToUse = 19;
                        }
                        else
                        {
                            FontSizeToUse = 12;
                        }

                        // Compared case-sensitively here, unlike the lowercased user type checks
                        // in CheckAppModeSetting and CreateReport; only "f" enables the full-user
                        // parts.
                        if (_Variables.UserType != "f")
                        {
                            FullUserEnabled = false;
                        }
                        else
                        {
                            FullUserEnabled = true;
                        }

                        ReportSettingsIsVisible = false;
                        CCsIsVisible = false;
                        CCsSelected = "0 " + AppResources.LblOf + " 0 " + AppResources.LblSelected;
                        ContactsIsVisible = false;
                        ContactsSelected = "0 " + AppResources.LblOf + " 0 " + AppResources.LblSelected;
                        EmailInspectorCb = true;
                        EmailCompanyContactCb = true;

                        // Order matters: LoadFormats creates the items LoadReportDefaults indexes,
                        // and LoadReportDefaults sets defaultTid, which LoadReportTypes uses to
                        // preselect a type.
                        await LoadFormats();
                        await LoadReportDefaults();
                        await LoadReportTypes();
                        await LoadEmails();

                        // The shown search results are cleared, but cached device contacts and
                        // their checks carry over from the previous job.
                        ContactList.Clear();
                        EmailOthersOne = "";
                        EmailOthersTwo = "";
                        EmailOthersThree = "";
                        EmailComments = "";
                        SafetyDoc1 = null;
                        SafetyDoc2 = null;
                        SafetyDoc3 = null;
                        HighPriorityCb = false;

                        IsBusy = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including int.Parse on a non-numeric job id or an exception inside
                // a load step, only clears the busy flag; the remaining steps are skipped and the
                // panels keep what was loaded so far.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Each change of SearchMyContactsText re-filters the contact list after the base class has
        /// announced the change; SearchMyContacts catches its own exceptions, so nothing escapes
        /// this async void method from the search.
        /// </summary>
        protected override async void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            base.OnPropertyChanged(propertyName);

            switch (propertyName)
            {
                case nameof(SearchMyContactsText):
                    await SearchMyContacts();
                    break;
            }
        }

        /// <summary>
        /// Blank typed addresses are allowed; any non-blank one that fails IsEmailAddress yields
        /// the single generic message. Null means no errors, which CreateReport tests with
        /// IsNullOrWhiteSpace.
        /// </summary>
        private string GetClientSideValidationErrors()
        {
            if ((!string.IsNullOrWhiteSpace(EmailOthersOne) && !EmailOthersOne.IsEmailAddress())
                || (!string.IsNullOrWhiteSpace(EmailOthersTwo) && !EmailOthersTwo.IsEmailAddress())
                || (!string.IsNullOrWhiteSpace(EmailOthersThree) && !EmailOthersThree.IsEmailAddress()))
            {
                return AppResources.ClientSideValidationErrorMsg;
            }

            return null;
        }
    }
}
