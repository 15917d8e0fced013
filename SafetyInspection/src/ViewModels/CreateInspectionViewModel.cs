/*
 * Drives a screen for starting an inspection from scratch, from an earlier job chosen for repeat,
 * or from a job bank template, filling the form from the chosen source. OnPageAppearing loads
 * settings and dropdown lists, and the OnPropertyChanged override chains further loads when a job,
 * group, admin or company selection changes. Chosen responsible parties live in one shared string
 * of "id~label" pairs joined by "^", which the panel commands edit and the loaders and save step
 * read. CreateInspection validates, then SaveInspection posts online and mirrors locally, or
 * writes locally offline, before closing the modal page.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using Microsoft.Maui.Controls;
using Microsoft.Maui;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Splat;
using Newtonsoft.Json;
using Quararel.Maui.Models;
using Quararel.Maui.Models.Enums;
using ObdaRix.Resources;
using SafetyInspection.Services;
using SafetyInspection.Services.Dialogs;
using SafetyInspection.Services.Routing;
using SafetyInspection.Models;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;


namespace SafetyInspection.ViewModels
{
	/// <summary>
	/// Holds the form's bound state in plain backing fields. Assignments to the Selected…
	/// properties, including those made by the loaders below, reach the OnPropertyChanged override,
	/// which may start a cascading load.
	/// </summary>
	public class CreateInspectionViewModel : BaseViewModel
	{
        /// <summary>
        /// Resolved in the constructor. The passed-in services are used when given; otherwise the
        /// Splat locator supplies them.
        /// </summary>
        private readonly IRestService _Service;
        private readonly IRoutingService _Routing;
        /// <summary>
        /// Session state read throughout the class. JobStat equal to "online" switches every loader
        /// between web calls and the local database. It also holds the user, account and device
        /// ids, and CurrentJobId, which SaveInspection sets when a save succeeds.
        /// </summary>
        private readonly IVariables _Variables;
        private readonly IDialogService _DialogService;

        /// <summary>
        /// Set only in OnPageAppearing, and only when the selected app is not EHS: the normal logo
        /// when online, the red one when offline.
        /// </summary>
        private string _HeaderImg = "";
        public string HeaderImg { get { return _HeaderImg; } set { SetProperty(ref _HeaderImg, value); } }

        /// <summary>
        /// Kept as a string for binding; OnPageAppearing raises it from "50" to "100" on tablets.
        /// </summary>
        private string _RowHeight = "50";
        public string RowHeight { get { return _RowHeight; } set { SetProperty(ref _RowHeight, value); } }

        /// <summary>
        /// Mirrors JobStat for non-EHS apps; it is false when the page appears offline.
        /// </summary>
        private bool _OnlineIsVisible = true;
        public bool OnlineIsVisible { get { return _OnlineIsVisible; } set { SetProperty(ref _OnlineIsVisible, value); } }

        /// <summary>
        /// False while either responsible-party panel is shown. ShowSelectedRPs and AddMoreRPs hide
        /// it, and AcceptRPs shows it again.
        /// </summary>
        private bool _MainStackIsVisible = true;
        public bool MainStackIsVisible { get { return _MainStackIsVisible; } set { SetProperty(ref _MainStackIsVisible, value); } }

        /// <summary>
        /// LoadAccountSettings sets exactly one of JobRepeatIsVisible and JobBankIsVisible to true
        /// for each settings row: the job bank when ujb is "Y", the repeat list otherwise.
        /// </summary>
        private bool _JobRepeatIsVisible = true;
        public bool JobRepeatIsVisible { get { return _JobRepeatIsVisible; } set { SetProperty(ref _JobRepeatIsVisible, value); } }

        private bool _JobBankIsVisible = true;
        public bool JobBankIsVisible { get { return _JobBankIsVisible; } set { SetProperty(ref _JobBankIsVisible, value); } }

        /// <summary>
        /// Set to true when a job bank job is chosen, and back to false when a repeat job is chosen
        /// or the page appears.
        /// </summary>
        private bool _DropDownsDisabled = false;
        public bool DropDownsDisabled { get { return _DropDownsDisabled; } set { SetProperty(ref _DropDownsDisabled, value); } }

        private bool _CanFilterJobs = true;
        public bool CanFilterJobs { get { return _CanFilterJobs; } set { SetProperty(ref _CanFilterJobs, value); } }

        /// <summary>
        /// Matched case-insensitively against job names online, and through SQL LIKE offline; an
        /// empty value means no filter.
        /// </summary>
        private string _JobFilterText = "";
        public string JobFilterText { get { return _JobFilterText; } set { SetProperty(ref _JobFilterText, value); } }
        public Command FilterJobCommand { get; }
        /// <summary>
        /// Value has the form "jobId=responsiblePartyList", e.g. "42=7~Crew A^9~Crew B". Selecting
        /// it makes the override run LoadJob, which splits the value on "=".
        /// </summary>
        private DropDownListItem _SelectedJob;
        public DropDownListItem SelectedJob { get { return _SelectedJob; } set { SetProperty(ref _SelectedJob, value); } }
        public ObservableCollection<DropDownListItem> JobList { get; }

        /// <summary>
        /// Selecting a group reloads JobBankJobList. Value "0" is the "All" entry that
        /// LoadJobBankGroupList adds first.
        /// </summary>
        private DropDownListItem _SelectedJobBankGroup;
        public DropDownListItem SelectedJobBankGroup { get { return _SelectedJobBankGroup; } set { SetProperty(ref _SelectedJobBankGroup, value); } }
        public ObservableCollection<DropDownListItem> JobBankGroupList { get; }

        /// <summary>
        /// Value uses the same "jobId=responsiblePartyList" form as SelectedJob. Selecting it
        /// disables the dropdowns and runs LoadJobBankJob.
        /// </summary>
        private DropDownListItem _SelectedJobBankJob;
        public DropDownListItem SelectedJobBankJob { get { return _SelectedJobBankJob; } set { SetProperty(ref _SelectedJobBankJob, value); } }
        public ObservableCollection<DropDownListItem> JobBankJobList { get; }


        private string _InspectionName;
        public string InspectionName { 
            get { return _InspectionName; }
            set { 
                SetProperty(ref _InspectionName, value);
            }
        }


        /// <summary>
        /// Initialised to today at midnight. SaveInspection writes it as "MM-dd-yyyy" for both the
        /// dd and dueDate columns.
        /// </summary>
        private DateTime _Date;
        public DateTime Date { 
            get { return _Date; } 
            set { 
                SetProperty(ref _Date, value);
            } 
        }

        /// <summary>
        /// Starts as the time of day at construction, computed as now minus today's midnight; at
        /// 14:30:05 it holds 14:30:05.
        /// </summary>
        private TimeSpan _Time;
        public TimeSpan Time { 
            get { return _Time; } 
            set { 
                SetProperty(ref _Time, value);
            } 
        }

        /// <summary>
        /// Entries are "0" (Checkmark) and "1" (Numeric). The value is written unquoted into the
        /// local SQL, so it has to stay numeric.
        /// </summary>
        private DropDownListItem _SelectedInputMode;
        public DropDownListItem SelectedInputMode { get { return _SelectedInputMode; } set { SetProperty(ref _SelectedInputMode, value); } }
        public ObservableCollection<DropDownListItem> InputModeList { get; }

        /// <summary>
        /// Paired with SelectedChecklist under a guard held in listSet. Choosing a type whose text
        /// contains "Ad Hoc" also selects the ad hoc checklist, and choosing an ad hoc checklist
        /// also selects the ad hoc type.
        /// </summary>
        private DropDownListItem _SelectedInspectionType;
        public DropDownListItem SelectedInspectionType { get { return _SelectedInspectionType; } set { SetProperty(ref _SelectedInspectionType, value); } }
        public ObservableCollection<DropDownListItem> InspectionTypeList { get; }

        /// <summary>
        /// False when the jobTypes table has no rows. CreateInspection demands a type only while
        /// this is true, and SaveInspection then sends "0".
        /// </summary>
        private bool _InspectionTypeIsVisible = true;
        public bool InspectionTypeIsVisible { get { return _InspectionTypeIsVisible; } set { SetProperty(ref _InspectionTypeIsVisible, value); } }


        private DropDownListItem _SelectedChecklist;
        public DropDownListItem SelectedChecklist { get { return _SelectedChecklist; } set { SetProperty(ref _SelectedChecklist, value); } }
        public ObservableCollection<DropDownListItem> ChecklistList { get; }

        /// <summary>
        /// Taken from the account setting cgf; "Y" turns it on.
        /// </summary>
        private bool _CanFilterCustomers = false;
        public bool CanFilterCustomers { get { return _CanFilterCustomers; } set { SetProperty(ref _CanFilterCustomers, value); } }

        private string _CustomerFilterText = "";

        /// <summary>
        /// FilterCustomerCommand applies it as a LIKE pattern on company names. An empty value
        /// loads the first 1000 companies by name.
        /// </summary>
        public string CustomerFilterText { get { return _CustomerFilterText; } set { SetProperty(ref _CustomerFilterText, value); } }
        public Command FilterCustomerCommand { get; }

        /// <summary>
        /// Value is the company id. Besides being required for saving, it scopes the
        /// responsible-party search in LoadRPs.
        /// </summary>
        private DropDownListItem _SelectedCompany;
        public DropDownListItem SelectedCompany { get { return _SelectedCompany; } set { SetProperty(ref _SelectedCompany, value); } }

        public ObservableCollection<DropDownListItem> CompanyList { get; }

        /// <summary>
        /// Shown only when the account setting mon holds a real header, meaning it is not empty,
        /// null or "Undefined". Its items come from the mov setting.
        /// </summary>
        private bool _UDDDOneIsVisible = false;
        public bool UDDDOneIsVisible { get { return _UDDDOneIsVisible; } set { SetProperty(ref _UDDDOneIsVisible, value); } }

        /// <summary>
        /// True when the local accountSettings table has at least one row.
        /// </summary>
        private bool _AccountSettings = false;
        public bool AccountSettings { get { return _AccountSettings; } set { SetProperty(ref _AccountSettings, value); } }

        private string _UDDDOneHeader = "";
        public string UDDDOneHeader { get { return _UDDDOneHeader; } set { SetProperty(ref _UDDDOneHeader, value); } }

        private DropDownListItem _SelectedUDDDOne;
        public DropDownListItem SelectedUDDDOne { get { return _SelectedUDDDOne; } set { SetProperty(ref _SelectedUDDDOne, value); } }

        public ObservableCollection<DropDownListItem> UDDDOneList { get; }

        private bool _UDDDTwoIsVisible = false;
        public bool UDDDTwoIsVisible { get { return _UDDDTwoIsVisible; } set { SetProperty(ref _UDDDTwoIsVisible, value); } }

        private string _UDDDTwoHeader = "";
        public string UDDDTwoHeader { get { return _UDDDTwoHeader; } set { SetProperty(ref _UDDDTwoHeader, value); } }

        private DropDownListItem _SelectedUDDDTwo;
        public DropDownListItem SelectedUDDDTwo { get { return _SelectedUDDDTwo; } set { SetProperty(ref _SelectedUDDDTwo, value); } }
        
        public ObservableCollection<DropDownListItem> UDDDTwoList { get; }

        /// <summary>
        /// Each required-field header below gets a leading "*" when its account flag is the string
        /// "True".
        /// </summary>
        private string _DivisionHeader = "";
        public string DivisionHeader { get { return _DivisionHeader; } set { SetProperty(ref _DivisionHeader, value); } }

        private string _Division = "";
        public string Division { get { return _Division; } set { SetProperty(ref _Division, value); } }

        private string _LocationHeader = "";
        public string LocationHeader { get { return _LocationHeader; } set { SetProperty(ref _LocationHeader, value); } }

        private string _Location = "";
        public string Location { get { return _Location; } set { SetProperty(ref _Location, value); } }

        private string _ContactHeader = "";
        public string ContactHeader { get { return _ContactHeader; } set { SetProperty(ref _ContactHeader, value); } }

        private string _Contact = "";
        public string Contact { get { return _Contact; } set { SetProperty(ref _Contact, value); } }

        private string _PositionTitleHeader = "";
        public string PositionTitleHeader { get { return _PositionTitleHeader; } set { SetProperty(ref _PositionTitleHeader, value); } }

        private string _PositionTitle = "";
        public string PositionTitle { get { return _PositionTitle; } set { SetProperty(ref _PositionTitle, value); } }

        private string _ContractorHeader = "";
        public string ContractorHeader { get { return _ContractorHeader; } set { SetProperty(ref _ContractorHeader, value); } }

        private string _Contractor = "";
        public string Contractor { get { return _Contractor; } set { SetProperty(ref _Contractor, value); } }

        /// <summary>
        /// Each of the three free-text UDF fields is shown only when its account header (fOne, fTwo
        /// or fThree) is not empty, a single space or null.
        /// </summary>
        private bool _UDFOneIsVisible = false;
        public bool UDFOneIsVisible { get { return _UDFOneIsVisible; } set { SetProperty(ref _UDFOneIsVisible, value); } }

        private string _UDFOne = "";
        public string UDFOne { get { return _UDFOne; } set { SetProperty(ref _UDFOne, value); } }

        private string _UDFOneHeader = "";
        public string UDFOneHeader { get { return _UDFOneHeader; } set { SetProperty(ref _UDFOneHeader, value); } }

        private bool _UDFTwoIsVisible = false;
        public bool UDFTwoIsVisible { get { return _UDFTwoIsVisible; } set { SetProperty(ref _UDFTwoIsVisible, value); } }

        private string _UDFTwo = "";
        public string UDFTwo { get { return _UDFTwo; } set { SetProperty(ref _UDFTwo, value); } }

        private string _UDFTwoHeader = "";
        public string UDFTwoHeader { get { return _UDFTwoHeader; } set { SetProperty(ref _UDFTwoHeader, value); } }

        private bool _UDFThreeIsVisible = false;
        public bool UDFThreeIsVisible { get { return _UDFThreeIsVisible; } set { SetProperty(ref _UDFThreeIsVisible, value); } }

        private string _UDFThree = "";
        public string UDFThree { get { return _UDFThree; } set { SetProperty(ref _UDFThree, value); } }

        private string _UDFThreeHeader = "";
        public string UDFThreeHeader { get { return _UDFThreeHeader; } set { SetProperty(ref _UDFThreeHeader, value); } }

        private string _DescOfWork = "";
        public string DescOfWork { get { return _DescOfWork; } set { SetProperty(ref _DescOfWork, value); } }

        private string _DescOfWorkHeader = "";
        public string DescOfWorkHeader { get { return _DescOfWorkHeader; } set { SetProperty(ref _DescOfWorkHeader, value); } }

        /// <summary>
        /// True when the local responsibleParties table has any row; ShouldShowRPs sets it.
        /// </summary>
        private bool _ShowRPs = false;
        public bool ShowRPs { get { return _ShowRPs; } set { SetProperty(ref _ShowRPs, value); } }
        public Command AddRPCommand { get; }

        /// <summary>
        /// After the selection changes, this becomes the count, a space and BtnRPsSelected; three
        /// checked parties give "3 " followed by that resource text.
        /// </summary>
        private string _AddRPText = AppResources.BtnAddResponsibleParties;
        public string AddRPText { get { return _AddRPText; } set { SetProperty(ref _AddRPText, value); } }

        /// <summary>
        /// LoadAdmins resets all three flags to false, then turns them on according to the admins
        /// the server returns.
        /// </summary>
        private bool _AdminIsVisible = false;
        public bool AdminIsVisible { get { return _AdminIsVisible; } set { SetProperty(ref _AdminIsVisible, value); } }
        private bool _ProcoreIsVisible = false;
        public bool ProcoreIsVisible { get { return _ProcoreIsVisible; } set { SetProperty(ref _ProcoreIsVisible, value); } }
        private bool _PlanGridIsVisible = false;
        public bool PlanGridIsVisible { get { return _PlanGridIsVisible; } set { SetProperty(ref _PlanGridIsVisible, value); } }

        /// <summary>
        /// Names the integration the admin dropdown belongs to. LblProcoreAdmin wins over
        /// LblPlanGridAdmin when both flags are "Y".
        /// </summary>
        private string _AdminHeader = "";
        public string AdminHeader { get { return _AdminHeader; } set { SetProperty(ref _AdminHeader, value); } }

        /// <summary>
        /// Selecting an admin loads either PlanGridProjectList or ProcoreCompanyList, depending on
        /// usePlanGrid and useProcore.
        /// </summary>
        private DropDownListItem _SelectedAdmin;
        public DropDownListItem SelectedAdmin { get { return _SelectedAdmin; } set { SetProperty(ref _SelectedAdmin, value); } }
        public ObservableCollection<DropDownListItem> AdminList { get; }

        private string _ProcoreCompanyHeader = "";
        public string ProcoreCompanyHeader { get { return _ProcoreCompanyHeader; } set { SetProperty(ref _ProcoreCompanyHeader, value); } }

        /// <summary>
        /// Selecting a company loads ProcoreProjectList for the current admin and company.
        /// </summary>
        private DropDownListItem _SelectedProcoreCompany;
        public DropDownListItem SelectedProcoreCompany { get { return _SelectedProcoreCompany; } set { SetProperty(ref _SelectedProcoreCompany, value); } }
        public ObservableCollection<DropDownListItem> ProcoreCompanyList { get; }

        private string _ProcoreProjectHeader = "";
        public string ProcoreProjectHeader { get { return _ProcoreProjectHeader; } set { SetProperty(ref _ProcoreProjectHeader, value); } }

        private DropDownListItem _SelectedProcoreProject;
        public DropDownListItem SelectedProcoreProject { get { return _SelectedProcoreProject; } set { SetProperty(ref _SelectedProcoreProject, value); } }
        public ObservableCollection<DropDownListItem> ProcoreProjectList { get; }

        private string _PlanGridProjectHeader = "";
        public string PlanGridProjectHeader { get { return _PlanGridProjectHeader; } set { SetProperty(ref _PlanGridProjectHeader, value); } }

        private DropDownListItem _SelectedPlanGridProject;
        public DropDownListItem SelectedPlanGridProject { get { return _SelectedPlanGridProject; } set { SetProperty(ref _SelectedPlanGridProject, value); } }
        public ObservableCollection<DropDownListItem> PlanGridProjectList { get; }


        public Command CreateInspectionCommand { get; }
        public Command CancelInspectionCommand { get; }

        //Setup for Existing Responsible Parties
        private string subContractorInclude = "N";
        /// <summary>
        /// Panel one lists the parties already chosen (CurrentRPList); panel two lists parties that
        /// can be added (AvailableRPList).
        /// </summary>
        private bool _RPStackOneIsVisible = false;
        public bool RPStackOneIsVisible { get { return _RPStackOneIsVisible; } set { SetProperty(ref _RPStackOneIsVisible, value); } }
        public Command AddMoreRPsCommand { get; }
        public Command RemoveRPsCommand { get; }
        /// <summary>
        /// Chosen parties as "id~label" segments joined by "^", e.g. "5~Crew A^7~Crew B"; empty
        /// means none. It is filled from a picked job's Value, edited by AcceptRPs, AcceptNewRPs
        /// and RemoveRPs, and saved both to the server and to the local jobs row.
        /// </summary>
        private string SelectedSubContractorList = "";
        public ObservableCollection<CheckboxListItem> CurrentRPList { get; }
        //End Setup for Existing Responsible Parties

        private string PlanGridProject = "";

        /// <summary>
        /// Copied from a loaded job. EEs and cons are sent with the job comments, and they are
        /// cleared when the inspection repeats a job or loads a job bank job online.
        /// </summary>
        private string ClosingComments = "";
        private string EEs = "";
        private string cons = "";
        public IList<object> CurrentSelectedRPList { get; }
        public Command AcceptCurrentRPsCommand { get; }
        private bool _RPStackTwoIsVisible = false;
        public bool RPStackTwoIsVisible { get { return _RPStackTwoIsVisible; } set { SetProperty(ref _RPStackTwoIsVisible, value); } }
        private string _RPSearch = "";
        public string RPSearch { get { return _RPSearch; } set { SetProperty(ref _RPSearch, value); } }
        /// <summary>
        /// Toggled by SelectAllRPs. Its current text decides whether the next press checks or
        /// unchecks every available party, so "select" means it equals AppResources.BtnSelectAll.
        /// </summary>
        private string _RPSelectAllRemoveAllText = AppResources.BtnSelectAll;
        public string RPSelectAllRemoveAllText { get { return _RPSelectAllRemoveAllText; } set { SetProperty(ref _RPSelectAllRemoveAllText, value); } }
        public ObservableCollection<CheckboxListItem> AvailableRPList { get; }
        public IList<object> AvailableSelectedRPList { get; }
        public Command RPSearchCommand { get; }
        public Command RPSelectAllCommand { get; }
        public Command AcceptNewRPsCommand { get; }

        /// <summary>
        /// Filled from the user's settings when online. Offline, the input mode defaults to "0" and
        /// the report type to empty.
        /// </summary>
        private string defaultInputMode = "";
        private string defaultReportType = "";
        /// <summary>
        /// "Y"/"N" flags copied from the admin list in LoadAdmins; only "Y" counts as on.
        /// </summary>
        private string usePlanGrid = "N";
        private string useProcore = "N";


        /// <summary>
        /// Ids of the jobTypes and catType rows whose names contain "Ad Hoc", recorded while those
        /// lists load. When several rows match, the last one read is kept.
        /// </summary>
        private string AdHocInspectionTypeValue = "";
        private string AdHocChecklistValue = "";

        /// <summary>
        /// Services given as null fall back to the Splat locator, which is how the parameterless
        /// constructor gets all of them. Variables and dialogs always come from the locator. Every
        /// collection and command is created here, so bindings never see a null list.
        /// </summary>
        public CreateInspectionViewModel(IRestService service, IRoutingService routing) : base(routing) 
        {
            _Service = service ?? Locator.Current.GetService<IRestService>();
            _Routing = routing ?? Locator.Current.GetService<IRoutingService>(); 
            _Variables = Locator.Current.GetService<IVariables>();
            _DialogService = Locator.Current.GetService<IDialogService>();

            // Filtering reloads the repeat-job list using the current JobFilterText.
            FilterJobCommand = new Command(async () => await LoadJobList());
            JobList = new ObservableCollection<DropDownListItem>();

            JobBankGroupList = new ObservableCollection<DropDownListItem>();

            JobBankJobList = new ObservableCollection<DropDownListItem>();

            Date = DateTime.Now.Date;
            Time = DateTime.Now - Date;

            InputModeList = new ObservableCollection<DropDownListItem>();

            InspectionTypeList = new ObservableCollection<DropDownListItem>();

            ChecklistList = new ObservableCollection<DropDownListItem>();

            CompanyList = new ObservableCollection<DropDownListItem>();

            UDDDOneList = new ObservableCollection<DropDownListItem>();

            UDDDTwoList = new ObservableCollection<DropDownListItem>();
            
            FilterCustomerCommand = new Command(async () => await LoadCustomerList());

            AdminList = new ObservableCollection<DropDownListItem>();
            ProcoreCompanyList = new ObservableCollection<DropDownListItem>();
            ProcoreProjectList = new ObservableCollection<DropDownListItem>();
            PlanGridProjectList = new ObservableCollection<DropDownListItem>();

            // AddRPCommand passes true, so when nobody is chosen yet the user goes straight to the
            // list of available parties.
            AddRPCommand= new Command(async () => await ShowSelectedRPs(true));
            CreateInspectionCommand = new Command(async () => await CreateInspection());
            CancelInspectionCommand = new Command(async () => await CancelInspection());

            CurrentRPList = new ObservableCollection<CheckboxListItem>();
            CurrentSelectedRPList = new List<Object>();
            AddMoreRPsCommand = new Command(async () => await AddMoreRPs());
            RemoveRPsCommand = new Command(async () => await RemoveRPs());
            AcceptCurrentRPsCommand = new Command(async () => await AcceptRPs());

            AvailableRPList = new ObservableCollection<CheckboxListItem>();
            AvailableSelectedRPList = new List<Object>();
            RPSearchCommand = new Command(async () => await SearchRPs());
            RPSelectAllCommand = new Command(async () => await SelectAllRPs());
            AcceptNewRPsCommand = new Command(async () => await AcceptNewRPs());

        }
        public CreateInspectionViewModel() : this(null, null) { }

        /// <summary>
        /// Order matters here. Settings are refreshed from the server before LoadAccountSettings
        /// reads them back from the local table, and LoadUserSettings builds the input mode, type
        /// and checklist lists that LoadJob later matches against. Any exception only clears IsBusy
        /// and leaves the form partly filled.
        /// </summary>
        protected async override Task OnPageAppearing()
        {
            try
            {
                IsBusy = true;
                DropDownsDisabled = false;

                if (_Variables.IsTablet())
                {
                    RowHeight = "100";
                }

                //Get Latest AccountSettings if online
                if (_Variables.JobStat == "online")
                {
                    await RefreshAccountSettings();
                }

                await LoadAccountSettings();
                await LoadUserSettings();
                await LoadCustomerList();

                // The header image, online flag and admin list are handled only for apps other
                // than EHS. For EHS the admins are never loaded, so the integration pickers stay
                // hidden.
                if (_Variables.SelectedApp != (int)ObdaRix.Models.Apps.EHS)
                {
                    if (_Variables.JobStat == "online")
                    {
                        HeaderImg = "obdarix_logo.png";
                        OnlineIsVisible = true;
                        await LoadAdmins();
                    }
                    else
                    {
                        HeaderImg = "obdarix_logo_red.png";
                        OnlineIsVisible = false;
                    }
                }
                
                await ShouldShowRPs();

                IsBusy = false;
            }
            catch (Exception ex)
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Runs the base notification first, then reacts to changes of the selection properties.
        /// Because it is async void, a load starts when a setter fires and may finish after the
        /// setter has returned. Assignments made by the loaders re-enter this method.
        /// </summary>
        protected async override void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            base.OnPropertyChanged(propertyName);

            // A picked repeat job refills the form through LoadJob and leaves the dropdowns
            // editable.
            if (propertyName == "SelectedJob")
            {
                IsBusy = true;
                DropDownsDisabled = false;
                await LoadJob();
                IsBusy = false;
            }
            else if (propertyName == "SelectedJobBankGroup")
            {
                IsBusy = true;
                await LoadJobBankJobList();
                IsBusy = false;
            }
            else if (propertyName == "SelectedInspectionType")
            {
                IsBusy = true;
                // listSet stops the pairing from bouncing. Setting SelectedChecklist here
                // re-enters this method as "SelectedChecklist", where listSet is true, so the type
                // is not set back. Picking "Ad Hoc Walk" selects the checklist whose Value equals
                // AdHocChecklistValue, or null if none matches.
                if (SelectedInspectionType != null && !listSet && SelectedInspectionType.Text.Contains("Ad Hoc"))
                {
                    listSet = true;
                    SelectedChecklist = ChecklistList.FirstOrDefault(x => x.Value == AdHocChecklistValue);
                    listSet = false;
                }
                IsBusy = false;
            }
            else if (propertyName == "SelectedChecklist")
            {
                IsBusy = true;
                // Mirror of the branch above: an ad hoc checklist selects the ad hoc inspection
                // type.
                if (SelectedChecklist != null && !listSet && SelectedChecklist.Text.Contains("Ad Hoc"))
                {
                    listSet = true;
                    SelectedInspectionType = InspectionTypeList.FirstOrDefault(x => x.Value == AdHocInspectionTypeValue);
                    listSet = false;
                }
                IsBusy = false;
            }
            else if (propertyName == "SelectedJobBankJob")
            {
                IsBusy = true;
                // A job bank job fixes the dropdown values, so the dropdowns are disabled before
                // LoadJobBankJob fills them.
                DropDownsDisabled = true;
                await LoadJobBankJob();
                IsBusy = false;
            }
            else if (propertyName == "SelectedAdmin")
            {
                IsBusy = true;
                if (SelectedAdmin != null)
                {
                    // When both flags are "Y", only PlanGridProjectList is loaded.
                    if (usePlanGrid == "Y")
                    {
                        await LoadPlanGridProjects();
                    }
                    else if (useProcore == "Y")
                    {
                        await LoadProcoreCompanies();
                    }
                }
                IsBusy = false;
            }
            else if (propertyName == "SelectedProcoreCompany")
            {
                IsBusy = true;
                // Also reached when LoadProcoreCompanies selects its first company, so choosing an
                // admin chains through to the project list.
                if (SelectedProcoreCompany != null)
                {
                    //Get Procore projects
                    await LoadProcoreProjects();
                }
                IsBusy = false;
            }
        }


        /// <summary>
        /// Guard shared by the type and checklist branches of OnPropertyChanged; it is true only
        /// while one branch is setting the other.
        /// </summary>
        private bool listSet = false;

        /// <summary>
        /// Reads every accountSettings row. Each row overwrites the headers and visibility flags,
        /// so the last row decides them, while the two user dropdown lists gain items from every
        /// row. With no rows, the loop never runs and no job list is loaded.
        /// </summary>
        private async Task  LoadAccountSettings()
		{
			List<accountSettings> accountSettingList = await App.Database.QueryAccountSettingsTable("SELECT * FROM accountSettings");
			DropDownListItem item = new DropDownListItem();

			//If there are no settings then hide the account setting list because the owner doesn't want inspectors to see. 
			if (accountSettingList.Count == 0)
			{
                AccountSettings = false;
			}
			else 
			{ 
                AccountSettings = true;
			}
			
			//Loop through the settings and set the sections based on what the values are. 
			foreach (accountSettings setting in accountSettingList) 
			{
				// A header of "", null or "Undefined" hides the first user dropdown; any other
				// value becomes its header.
				if (setting.mon != "" && setting.mon != null && setting.mon != "Undefined")
				{
					UDDDOneHeader = setting.mon;
                    UDDDOneIsVisible = true;
				}
				else 
				{
                    UDDDOneIsVisible = false;
				}
				
				if (setting.mtn != "" && setting.mtn != null && setting.mtn != "Undefined")
				{
					UDDDTwoHeader = setting.mtn;
                    UDDDTwoIsVisible = true;
				}
				else 
                {
                    UDDDTwoIsVisible = false;
				}
				
				
				if (setting.fOne != "" && setting.fOne != " " && setting.fOne != null)
				{
					// "Project Manager" is replaced by the localised resource text, and the Dept.
					// and Constr. headers below work the same way. Other custom headers are shown
					// as entered.
					UDFOneHeader = (setting.fOne.Contains("Project Manager")) ? AppResources.DdlProjectManager : setting.fOne;
                    UDFOneIsVisible = true;
				}
				else 
				{
                    UDFOneIsVisible = false;
				}
				if (setting.fTwo != "" && setting.fTwo != " " && setting.fTwo != null)
				{
					UDFTwoHeader = (setting.fTwo.Contains("Dept. Manager")) ? AppResources.DdlDeptManager : setting.fTwo;
                    UDFTwoIsVisible = true;
				}
				else 
				{
                    UDFTwoIsVisible = false;
				}
				if (setting.fThree != "" && setting.fThree != " " && setting.fThree != null)
				{
					UDFThreeHeader = (setting.fThree.Contains("Constr. Manager")) ? AppResources.DdlConstrManager : setting.fThree;
                    UDFThreeIsVisible = true;
				}
				else 
				{
                    UDFThreeIsVisible = false;
				}

				if (setting.mov != "") {
					// mov lists the first dropdown's entries separated by "~". An entry may carry
					// "^flag", and a flag of "N" drops it. "North~South^N~East^Y~*None*" yields
					// North, East and *None*. *None* is shown as DdlItemNone in languages other
					// than English, while its Value stays "*None*".
					string[] sections = setting.mov.Split(Convert.ToChar("~"));
					foreach (string sect in sections)
					{
                        item = new DropDownListItem();

						int caa = 1;
						if (sect.IndexOf("^") > -1) {
							item.Value = sect.Split(Convert.ToChar("^"))[0];
							if (sect.Split(Convert.ToChar("^"))[1] == "N") {
								caa = 0;
							}
						} else 
						{
							item.Value = sect;
						}

						if (caa == 1) 
						{
							item.Text = item.Value;
							if (item.Text == "*None*" && !_Variables.IsEnglish()) 
							{
                                item.Text = AppResources.DdlItemNone;
							}
							
							UDDDOneList.Add(item);
						}
					}
				}
				if (setting.mtv != "")
				{
					// Same format and rules as mov, filling the second user dropdown.
					string[] sections = setting.mtv.Split(Convert.ToChar("~"));
					foreach (string sect in sections)
					{
                        item = new DropDownListItem();
                        
                        int caa = 1;
						if (sect.IndexOf("^") > -1) {
							item.Value = sect.Split(Convert.ToChar("^"))[0];
							if (sect.Split(Convert.ToChar("^"))[1] == "N") {
								caa = 0;
							}
						} else 
						{
							item.Value = sect;
						}

						if (caa == 1) {
							item.Text = item.Value;
							if (item.Text == "*None*" && !_Variables.IsEnglish()) 
							{
                                item.Text = AppResources.DdlItemNone;
							}
							UDDDTwoList.Add(item);
						}
					}
				}


				// Only the exact string "True" marks a field as required here, whereas
				// CreateInspection tests the same settings with Contains("True").
				if (setting.rdiv == "True") 
				{
                    DivisionHeader = "*" + AppResources.LblDivision;
				}
				else 
				{
    				DivisionHeader = AppResources.LblDivision;
				}
				if (setting.rl == "True") 
				{
    				LocationHeader = "*" + AppResources.LblLocationDescription;
				}
				else 
				{
					LocationHeader = AppResources.LblLocationDescription;
				}
				if (setting.rsc == "True") 
				{
    				ContactHeader = "*" + AppResources.LblSiteContact;
				}
				else 
				{
					ContactHeader = AppResources.LblSiteContact;
				}
				if (setting.rpt == "True") 
				{
					PositionTitleHeader = "*" + AppResources.LblPositionTitle;
				}
				else 
				{
					PositionTitleHeader = AppResources.LblPositionTitle;
				}
				if (setting.rgc == "True") 
				{
					ContractorHeader = "*" + AppResources.LblContractor;
				}
				else 
				{
					ContractorHeader = AppResources.LblContractor;
				}
				if (setting.rdesc == "True") 
				{
					DescOfWorkHeader = "*" + AppResources.LblDescriptionScopeWork;
				}
				else 
				{
					DescOfWorkHeader = AppResources.LblDescriptionScopeWork;
				}

                // Both job pickers start hidden. The ujb setting then shows exactly one of them
                // and loads its list.
                JobRepeatIsVisible = false;
                JobBankIsVisible = false;
				
				// turn off repeat jobs if usejobbankswitch is Y
                if (setting.ujb == "Y")
                {
                    JobBankIsVisible = true;
                    await LoadJobBankGroupList();
                }
                else
                {
                    JobRepeatIsVisible = true;
                    await LoadJobList();
                }

                if (setting.cgf == "Y")
                {
                    CanFilterCustomers = true;
                }
                else
                {
                    CanFilterCustomers = false;
                }

                // Stored for LoadRPs, which uses it to choose between the include query and the
                // exclude query.
                subContractorInclude = setting.sci;
			}
		}

        /// <summary>
        /// Online, the last row returned supplies defaultInputMode and defaultReportType; a failed
        /// call leaves both unchanged. The three list loaders must run in this order because the
        /// checklist choice depends on the inspection type already being selected.
        /// </summary>
        private async Task LoadUserSettings()
		{
			if (_Variables.JobStat == "online") 
            {
                List<userSettings> userSettings = await TryToGetUserSettings();

                if (userSettings == null)
                {
                    userSettings = new List<userSettings>();
                }

				foreach (userSettings us in userSettings)
				{
					defaultInputMode = us.dm;
					defaultReportType = us.dr;
				}
			}
			else 
			{
				defaultInputMode = "0";
				defaultReportType = "";
			}
            await LoadInputModeList();
            await LoadInspectionTypeList();
            await LoadChecklistList();
		}

        /// <summary>
        /// Rebuilds JobList on each call. Online, only jobs whose pe is "N" and whose name contains
        /// the filter are listed, labelled as "MMM dd - name" from their due date. Offline, the
        /// filter runs as SQL LIKE and the same pe rule applies. A failed online fetch leaves the
        /// list empty.
        /// </summary>
        private async Task LoadJobList()
		{
            JobList.Clear();
            
            DropDownListItem item = new DropDownListItem();

            if (_Variables.JobStat == "online") 
			{
                List<wsJobs> jobs = await TryToGetJobsForRepeat();

                if (jobs == null)
                {
                    return;
                }

				List<wsJobs> wsJobs = jobs;

				foreach (wsJobs job in wsJobs) {
					if (JobFilterText == "" || (JobFilterText != "" && job.n.ToLower().Contains(JobFilterText.ToLower()))) {
						if (job.pe == "N") {
							item = new DropDownListItem();
							// Value joins the job id and its scl party list with "=": job 42 with
							// scl "7~Crew A" gives "42=7~Crew A". LoadJob and SaveInspection split
							// it back apart.
							item.Value = job.j + "=" + job.scl;
							item.Text = ParseDueDate(job.d).ToString("MMM dd") + " - " + job.n;
							item.DescriptionText = job.c;
							JobList.Add(item);
						}
					}
				}
			}
			else 
			{
                List<jobs> jobs;
                if (JobFilterText == "")
                {
                    jobs = await App.Database.QueryJobsTable("SELECT * FROM jobs");
                }
                else
                {
                    jobs = await App.Database.QueryJobsTable("SELECT * FROM jobs WHERE n LIKE ?", "%" + JobFilterText + "%");
                }

                foreach (jobs job in jobs)
				{
					if (job.pe == "N")
					{
						string newJobCreated = "";
						if (job.dd != "")
						{
							newJobCreated = ParseDueDate(job.dd).ToString("MMM dd") + " - " + job.n;
						}
						else
						{
							newJobCreated = job.n;
						}

						// Negative ids mark jobs created on the device, and their absolute value
						// is appended to the label. Job -5 named "Roof" with no due date reads
						// "Roof - 5".
						if  (job.j < 0) 
						{
							if (job.dd != "")
							{
								newJobCreated = ParseDueDate(job.dd).ToString("MMM dd") + " - " + job.n + " - " + (job.j*-1).ToString();
							}
							else
							{
								newJobCreated = job.n + " - " + (job.j*-1).ToString();
							}
						}

 					    item = new DropDownListItem();
						item.Value = job.j.ToString() + "=" + job.scl;
						item.Text = newJobCreated;
						item.DescriptionText = job.cn;
						JobList.Add(item);
					}
				}
			}
		}

        /// <summary>
        /// Splits SelectedJob.Value into an id and a party list, adds those parties to
        /// CurrentRPList and updates the count text, then copies the job's fields into the form.
        /// Online the job comes from getjob; offline it comes from the jobs and jobcomments tables.
        /// Dropdowns are matched by Value, so a value missing from a list leaves that selection
        /// null.
        /// </summary>
        private async Task LoadJob() 
		{
			string[] values = SelectedJob.Value.Split(Convert.ToChar("="));
			SelectedSubContractorList = values[1];
            if (SelectedSubContractorList != "")
            {
                string[] rpList = SelectedSubContractorList.Split(Convert.ToChar("^"));
                string[] rp;
                foreach (string sub in rpList)
                {
                    if (sub != "")
                    {
                        rp = sub.Split(Convert.ToChar("~"));
                        CurrentRPList.Add(new CheckboxListItem() { Color = CheckboxColor.Blue, Value = rp[0], Label = rp[1], IsChecked = true });
                    }
                }
            }
            int numAdded = CurrentRPList.Count;
            AddRPText = numAdded.ToString() + " " + AppResources.BtnRPsSelected;

            if (_Variables.JobStat == "online") {
                List<wsJobs> jobs = await TryToGetJob(values);

                // A failed fetch has already shown an alert. The method stops here with the
                // parties loaded but the fields unchanged.
                if (jobs == null)
                {
                    return;
                }

				List<wsJobs> wsJobs = jobs;

				foreach (wsJobs job in wsJobs) {
					SelectedInputMode = InputModeList.FirstOrDefault(x => x.Value == job.mo.ToString());
					// The inspection type is reset to the entry whose Value is "1", whatever type
					// the job used.
					SelectedInspectionType = InspectionTypeList.FirstOrDefault(x => x.Value == "1");
					SelectedChecklist = ChecklistList.FirstOrDefault(x => x.Value == job.rt);
					SelectedCompany = CompanyList.FirstOrDefault(x => x.Value == job.cu);

                    InspectionName = job.n;
					Location = job.l;
					Division = job.dv;
					Contact = job.c;
					PositionTitle = job.p;
					Contractor = job.g;
					UDFOne = job.pm;
					UDFTwo = job.dm;
					UDFThree = job.cm;
					DescOfWork = job.d;

					SelectedUDDDOne = UDDDOneList.FirstOrDefault(x => x.Value == job.m1);
					SelectedUDDDTwo = UDDDTwoList.FirstOrDefault(x => x.Value == job.m2);
					ClosingComments = job.cc;
					EEs = job.ne;
					cons = job.nc;
					PlanGridProject = job.pgp;
					// Each SelectedAdmin assignment below re-enters OnPropertyChanged, which
					// starts reloading PlanGridProjectList or ProcoreCompanyList for that admin.
					// The project and company lookups that follow use whatever those lists hold at
					// that moment, and they are skipped while the lists are empty.
					string[] planGridProjectParts = PlanGridProject.Split(Convert.ToChar("~"));
					if (PlanGridProject != "")
					{
						if (usePlanGrid == "Y")
						{
							if (AdminList.Count > 0)
							{
								SelectedAdmin = AdminList.FirstOrDefault(x => x.Value == planGridProjectParts[0]);
							}
							if (PlanGridProjectList.Count > 0)
							{
								SelectedPlanGridProject = PlanGridProjectList.FirstOrDefault(x => x.Value == planGridProjectParts[1]);
                            }
						}

						if (useProcore == "Y")
						{
							if (AdminList.Count > 0)
							{
								SelectedAdmin = AdminList.FirstOrDefault(x => x.Value == planGridProjectParts[0]);
							}
							if (ProcoreCompanyList.Count > 0)
							{
								SelectedProcoreCompany = ProcoreCompanyList.FirstOrDefault(x => x.Value == planGridProjectParts[3]);
							}
							if (ProcoreProjectList.Count > 0)
							{
								SelectedProcoreProject = ProcoreProjectList.FirstOrDefault(x => x.Value == planGridProjectParts[1]);
							}
						}
                    }
                }
			}
			else 
			{
				// Offline, the job row and its comments row live in separate tables keyed by the
				// same id (values[0]). The UDF fields, closing comments, counts and user dropdowns
				// come from jobcomments.
				List<jobs> jobs = await App.Database.QueryJobsTable("SELECT * FROM jobs WHERE j = ?", values[0]);
				foreach (jobs job in jobs)
                {
					SelectedInputMode = InputModeList.FirstOrDefault(x => x.Value == job.i.ToString());
					SelectedInspectionType = InspectionTypeList.FirstOrDefault(x => x.Value == "1");
					SelectedChecklist = ChecklistList.FirstOrDefault(x => x.Value == job.r);
					SelectedCompany = CompanyList.FirstOrDefault(x => x.Value == job.ci.ToString());
					InspectionName = System.Net.WebUtility.HtmlDecode(job.n);
					Location = job.l;
					Division = job.dv;
					Contact = job.c;
					PositionTitle = job.p;
					Contractor = job.g;
					DescOfWork = job.d;
					PlanGridProject = job.pgp;
				}

				List<jobcomments> jbc = await App.Database.QueryJobsCommentsTable("SELECT * FROM jobcomments WHERE j = ?", values[0]);
				foreach (jobcomments jobComments in jbc)
                {
					UDFOne = jobComments.pm;
					UDFTwo = jobComments.dm;
					UDFThree = jobComments.cm;
					ClosingComments = jobComments.cc;
					EEs = jobComments.ne.ToString();
					cons = jobComments.nc.ToString();

					SelectedUDDDOne = UDDDOneList.FirstOrDefault(x => x.Value == jobComments.mo);
					SelectedUDDDTwo = UDDDTwoList.FirstOrDefault(x => x.Value == jobComments.mt);
				}
			}
		}

        /// <summary>
        /// Built once per view model; an already filled list returns at once. An "All" entry with
        /// Value "0" comes first and is selected at the end, which loads every job bank job through
        /// OnPropertyChanged. A failed online fetch leaves the list empty, so a later call tries
        /// again.
        /// </summary>
        private async Task LoadJobBankGroupList()
		{
            if (JobBankGroupList.Count > 0) {
                return;
            }

            DropDownListItem item = new DropDownListItem();

            if (_Variables.JobStat == "online") 
			{
                List<wsJobBankGroups> wsJobBankGroups = await TryToGetJobBankGroups();

                if (wsJobBankGroups == null)
                {
                    return;
                }

				item = new DropDownListItem();

				item.Value = "0";
				item.Text = "All";
				JobBankGroupList.Add(item);

				foreach (wsJobBankGroups jbg in wsJobBankGroups) {
						item = new DropDownListItem();
						item.Value = jbg.jbg.ToString();
						// Online group names arrive HTML-encoded and are decoded for display;
						// offline names are shown as stored.
						item.Text = System.Net.WebUtility.HtmlDecode(jbg.gn);
						JobBankGroupList.Add(item);
				}
                if(JobBankGroupList.Count > 0){
				    SelectedJobBankGroup = JobBankGroupList.FirstOrDefault(x => x.Value == "0");
                }
			}
			else 
			{
				List<jobBankGroups> jobBankGroups = await App.Database.QueryJobBankGroupsTable("SELECT * FROM jobBankGroups");
				item = new DropDownListItem();
				item.Value = "0";
				item.Text = "All";
				JobBankGroupList.Add(item);
				foreach (jobBankGroups jbg in jobBankGroups)
				{
					item = new DropDownListItem();
					item.Value = jbg.g.ToString();
					item.Text = jbg.n;
					JobBankGroupList.Add(item);
				}
                if(JobBankGroupList.Count > 0){
				    SelectedJobBankGroup = JobBankGroupList.FirstOrDefault(x => x.Value == "0");
                }
			}
		}

        /// <summary>
        /// Rebuilds JobBankJobList for the selected group. Online, the service receives job id "0"
        /// and the group id. Offline, group "0" or no group reads every job, and any other group
        /// reads only jobs linked to it through jobBankJobsGroupsXref.
        /// </summary>
        private async Task LoadJobBankJobList()
		{
            JobBankJobList.Clear();
            
            if (_Variables.JobStat == "online") 
			{
                string data = await TryToGetJobBankJobs(new string[]{"0"}, SelectedJobBankGroup.Value);

                if (data == null)
                {
                    return;
                }
				
                List<wsJobBankJobs> wsJobBankJobs = null;
                                
				wsJobBankJobs = Newtonsoft.Json.JsonConvert.DeserializeObject<List<wsJobBankJobs>>(data);
                data = data.Replace("/g", "");

				DropDownListItem item = new DropDownListItem();

				foreach (wsJobBankJobs jbj in wsJobBankJobs) {
					item = new DropDownListItem();
					item.Value = jbj.j + "=" + jbj.scl;
					item.Text = System.Net.WebUtility.HtmlDecode(jbj.n);
					item.DescriptionText = System.Net.WebUtility.HtmlDecode(jbj.c);
					JobBankJobList.Add(item);
				}
			}
			else 
			{
                List<jobBankJobs> jobBankJobs;
				DropDownListItem item = new DropDownListItem();
                if (SelectedJobBankGroup != null)
                {
                    if (SelectedJobBankGroup.Value == "0")
                    {
                        jobBankJobs = await App.Database.QueryJobBankJobsTable("SELECT * FROM jobBankJobs");
                    }
                    else
                    {
                        jobBankJobs = await App.Database.QueryJobBankJobsTable("SELECT * FROM jobBankJobs INNER JOIN jobBankJobsGroupsXref ON jobBankJobs.j = jobBankJobsGroupsXref.j WHERE jobBankJobsGroupsXref.g = ?", SelectedJobBankGroup.Value);
					}
				}
                else
                {
                    jobBankJobs = await App.Database.QueryJobBankJobsTable("SELECT * FROM jobBankJobs");
                }

                item = new DropDownListItem();
                item.Value = "0";
                item.Text = "All";

				foreach (jobBankJobs jbj in jobBankJobs)
				{
					item = new DropDownListItem();
					item.Value = jbj.j + "=" + jbj.scl;
					item.Text = jbj.n;
					item.DescriptionText = jbj.c;
					JobBankJobList.Add(item);
				}
			}
		}

        /// <summary>
        /// Follows the same flow as LoadJob for a job bank template: parties first, then fields.
        /// Online it calls getjobbankjobs with the job id and group "0"; offline it reads
        /// jobBankJobs and jobBankJobsComments. Afterwards it warns when the template's checklist
        /// or company matches no list entry, because CreateInspection refuses to save without them.
        /// </summary>
        private async Task LoadJobBankJob()
		{
			if (SelectedJobBankJob != null) 
			{
                string[] values = SelectedJobBankJob.Value.Split(Convert.ToChar("="));

                SelectedSubContractorList = values[1];
                if (SelectedSubContractorList != "")
                {
                    string[] rpList = SelectedSubContractorList.Split(Convert.ToChar("^"));
                    string[] rp;
                    foreach (string sub in rpList)
                    {
                        if (sub != "")
                        {
                            rp = sub.Split(Convert.ToChar("~"));
                            CurrentRPList.Add(new CheckboxListItem() { Color = CheckboxColor.Blue, Value = rp[0], Label = rp[1], IsChecked = true });
                        }
                    }
                }
                int numAdded = CurrentRPList.Count;
                AddRPText = numAdded.ToString() + " " + AppResources.BtnRPsSelected;

				if (_Variables.JobStat == "online") {
                    string data = await TryToGetJobBankJobs(values, "0");

                    if (data == null)
                    {
                        return;
                    }
				
                    List<wsJobBankJobs> wsJobBankJobs = null;

                    wsJobBankJobs = Newtonsoft.Json.JsonConvert.DeserializeObject<List<wsJobBankJobs>>(data);
                    data = data.Replace("/g", "");

					foreach (wsJobBankJobs jobBankJob in wsJobBankJobs)
					{
						SelectedInputMode = InputModeList.FirstOrDefault(x => x.Value == jobBankJob.m.ToString());
						SelectedInspectionType = InspectionTypeList.FirstOrDefault(x => x.Value == "1");
						SelectedChecklist = ChecklistList.FirstOrDefault(x => x.Value == jobBankJob.rt);
						SelectedCompany = CompanyList.FirstOrDefault(x => x.Value == jobBankJob.cu);
						InspectionName = System.Net.WebUtility.HtmlDecode(jobBankJob.n);
						Location = jobBankJob.l;
						Division = jobBankJob.dv;
						Contact = jobBankJob.c;
						PositionTitle = jobBankJob.p;
						Contractor = jobBankJob.g;
						UDFOne = jobBankJob.pm;
						UDFTwo = jobBankJob.dm;
						UDFThree = jobBankJob.cm;
						DescOfWork = jobBankJob.desc;

						SelectedUDDDOne = UDDDOneList.FirstOrDefault(x => x.Value == jobBankJob.m1);
						SelectedUDDDTwo = UDDDTwoList.FirstOrDefault(x => x.Value == jobBankJob.m2);
						ClosingComments = jobBankJob.cc;
						// Templates carry no employee or contractor counts online, so both are
						// cleared rather than kept from an earlier selection.
						EEs = "";
						cons = "";
						PlanGridProject = jobBankJob.pgp;
						if (PlanGridProject != "")
                        {
							string[] planGridProjectParts = PlanGridProject.Split(Convert.ToChar("~"));
							if (usePlanGrid == "Y")
							{
								if (AdminList.Count > 0)
								{
									SelectedAdmin = AdminList.FirstOrDefault(x => x.Value == planGridProjectParts[0]);
								}
								if (PlanGridProjectList.Count > 0)
								{
									SelectedPlanGridProject = PlanGridProjectList.FirstOrDefault(x => x.Value == planGridProjectParts[1]);
                                }
							}

							if (useProcore == "Y")
							{
								if (AdminList.Count > 0)
								{
									SelectedAdmin = AdminList.FirstOrDefault(x => x.Value == planGridProjectParts[0]);
								}
								if (ProcoreCompanyList.Count > 0)
								{
									SelectedProcoreCompany = ProcoreCompanyList.FirstOrDefault(x => x.Value == planGridProjectParts[3]);
								}
								if (ProcoreProjectList.Count > 0)
								{
									SelectedProcoreProject = ProcoreProjectList.FirstOrDefault(x => x.Value == planGridProjectParts[1]);
								}
							}
						}
					}

					// Null here means the template's checklist or company id is absent from the
					// local lists, and the user has to choose one by hand.
					if (SelectedChecklist == null)
					{
						await _DialogService.DisplayAlert(AppResources.InspectionAlertTitle, AppResources.ChecklistValidateMsg, AppResources.BtnOkay);
					}
                    if (SelectedCompany == null)
                    {
						await _DialogService.DisplayAlert(AppResources.InspectionAlertTitle, AppResources.CompanyValidateMsg, AppResources.BtnOkay);
					}
                }
				else 
				{
					List<jobBankJobs> jobBankJobs = await App.Database.QueryJobBankJobsTable("SELECT * FROM jobBankJobs WHERE j = ?", values[0]);

					foreach (jobBankJobs jobBankJob in jobBankJobs)
					{
						SelectedInputMode = InputModeList.FirstOrDefault(x => x.Value == jobBankJob.i.ToString());
						SelectedInspectionType = InspectionTypeList.FirstOrDefault(x => x.Value == "1");
						SelectedChecklist = ChecklistList.FirstOrDefault(x => x.Value == jobBankJob.r);
						SelectedCompany = CompanyList.FirstOrDefault(x => x.Value == jobBankJob.ci.ToString());
						InspectionName = System.Net.WebUtility.HtmlDecode(jobBankJob.n);
						Location = jobBankJob.l;
						Division = jobBankJob.dv;
						Contact = jobBankJob.c;
						PositionTitle = jobBankJob.p;
						Contractor = jobBankJob.g;
						DescOfWork = jobBankJob.d;
						PlanGridProject = jobBankJob.pgp;
					}

					List<jobBankJobsComments> jbj = await App.Database.QueryJobBankJobsCommentsTable("SELECT * FROM jobBankJobsComments WHERE j = ?", values[0]);

					foreach (jobBankJobsComments jobBankJobComment in jbj)
					{
						UDFOne = jobBankJobComment.pm;
						UDFTwo = jobBankJobComment.dm;
						UDFThree = jobBankJobComment.cm;
						ClosingComments = jobBankJobComment.cc;
						EEs = jobBankJobComment.ne.ToString();
						cons = jobBankJobComment.nc.ToString();

						SelectedUDDDOne = UDDDOneList.FirstOrDefault(x => x.Value == jobBankJobComment.mo);
						SelectedUDDDTwo = UDDDTwoList.FirstOrDefault(x => x.Value == jobBankJobComment.mt);
					}

					if (SelectedChecklist == null)
					{
						await _DialogService.DisplayAlert(AppResources.InspectionAlertTitle, AppResources.ChecklistValidateMsg, "OK");
					}
					if (SelectedCompany == null)
					{
						await _DialogService.DisplayAlert(AppResources.InspectionAlertTitle, AppResources.CompanyValidateMsg, AppResources.BtnOkay);
					}
				}
			}
		}

        /// <summary>
        /// The two input modes are fixed and built only on the first call. The user's default is
        /// applied then, and later calls change nothing.
        /// </summary>
        private async Task LoadInputModeList() 
		{
            if (InputModeList.Count > 0) {
                return;
            }

			DropDownListItem item = new DropDownListItem();
			item.Text = "Checkmark";
			item.Value = "0";
			InputModeList.Add(item);

			item = new DropDownListItem();
			item.Text = "Numeric";
			item.Value = "1";
			InputModeList.Add(item);
			
			if (!string.IsNullOrEmpty(defaultInputMode)) 
			{
				SelectedInputMode = InputModeList.FirstOrDefault(x => x.Value == defaultInputMode);
			}
		}

        /// <summary>
        /// Built once from jobTypes, then the first entry is selected, which settles the type
        /// before LoadChecklistList runs. An empty table hides the picker.
        /// </summary>
        private async Task LoadInspectionTypeList() 
		{
            if (InspectionTypeList.Count > 0) {
                return;
            }
            List<jobTypes> jobTypes = await App.Database.QueryJobTypesTable("SELECT * FROM jobTypes");

			DropDownListItem item = new DropDownListItem();

            if (jobTypes == null || jobTypes.Count == 0)
            {
                InspectionTypeIsVisible = false;
            }
            else
            {
                InspectionTypeIsVisible = true;
            }

			foreach (jobTypes jobType in jobTypes) 
			{
                item = new DropDownListItem();
				item.Text = jobType.jt;
				item.Value = jobType.id.ToString();
				InspectionTypeList.Add(item);
                // Remembers the id of an "Ad Hoc" type so that picking an ad hoc checklist can
                // select it.
                if (jobType.jt.Contains("Ad Hoc"))
                {
                    AdHocInspectionTypeValue = jobType.id.ToString();
				}
			}

			SelectedInspectionType = InspectionTypeList.FirstOrDefault();
		}

        /// <summary>
        /// Rebuilt on each call. While adding rows, it looks for the ad hoc checklist when the
        /// selected type is ad hoc, and otherwise selects the user's default report type. An ad hoc
        /// match overrides that default at the end.
        /// </summary>
        private async Task LoadChecklistList() 
		{
            ChecklistList.Clear();
            List<cattype> cattypes = await App.Database.QueryCatTypeTable("SELECT * FROM catType");

			DropDownListItem item = new DropDownListItem();
            string adHocChecklistVal = "";

			foreach (cattype cattype in cattypes)
			{
				item = new DropDownListItem();
				item.Text = cattype.n;
				item.Value = cattype.r;
				ChecklistList.Add(item);
				
				
				// With type "Ad Hoc", rows Daily (r "3") then Ad Hoc Walk (r "9"), and default
				// "3": Daily is selected on the first row, adHocChecklistVal becomes "9" on the
				// second, and the final step selects Ad Hoc Walk. With no type selected, nothing
				// is picked.
				if (SelectedInspectionType != null) 
				{
					if (SelectedInspectionType.Text.Contains("Ad Hoc") && cattype.n.Contains("Ad Hoc")) 
					{
						adHocChecklistVal = cattype.r;
					} 
					else if (adHocChecklistVal == "" && defaultReportType == cattype.r) 
					{
						SelectedChecklist = ChecklistList.FirstOrDefault(x => x.Value == cattype.r);
					}
				}

				// AdHocChecklistValue is recorded for every ad hoc row, whatever type is selected,
				// for use by the OnPropertyChanged pairing.
				if (cattype.n.Contains("Ad Hoc"))
				{
					AdHocChecklistValue = cattype.r;
				}
			}

			if (adHocChecklistVal != "") 
			{
				// This selection re-enters OnPropertyChanged, whose checklist branch sets the type
				// to AdHocInspectionTypeValue.
				SelectedChecklist = ChecklistList.FirstOrDefault(x => x.Value == adHocChecklistVal);
			}
		}

        /// <summary>
        /// Companies always come from the local company table, online or not, capped at 1000 in
        /// name order. The filter is bound as a parameter inside "%…%". Names are HTML-decoded for
        /// display, while Value keeps the numeric id.
        /// </summary>
        private async Task LoadCustomerList()
		{
            IsBusy = true;
            CompanyList.Clear();
			List<company> companyList;
			if (CustomerFilterText == "")
			{
				companyList = await App.Database.QueryCompanyTable("SELECT * FROM company ORDER BY n LIMIT 1000");
			}
			else
			{
				companyList = await App.Database.QueryCompanyTable("SELECT * FROM company WHERE n LIKE ? ORDER BY n LIMIT 1000", "%" + CustomerFilterText + "%");
            }
			
			DropDownListItem item = new DropDownListItem();

			foreach (company company in companyList) 
			{
				item = new DropDownListItem();
				item.Value = company.i.ToString();
				item.Text = System.Net.WebUtility.HtmlDecode(company.n);
                CompanyList.Add(item);
			}
            IsBusy = false;
		}

        /// <summary>
        /// Hides the integration pickers and clears AdminList, then fills it from getPlanGridAdmins
        /// when online. Each admin overwrites the flags, so the last admin decides them. Selecting
        /// the first admin at the end starts the project or company load through OnPropertyChanged.
        /// </summary>
        private async Task LoadAdmins()
		{
            AdminIsVisible = false;
            ProcoreIsVisible = false;
			PlanGridIsVisible = false;
			if (AdminList.Count > 0)
			{
				AdminList.Clear();
			}
			if (_Variables.JobStat == "online")
			{
                // A failed call leaves the pickers hidden and the flags unchanged.
                string data = await TryToGetPlangridAdmins();

                if (data == null)
                {
                    return;
                }

                List<admin> admins = null;

                admins = Newtonsoft.Json.JsonConvert.DeserializeObject<List<admin>>(data);
                data = data.Replace("/g", "");


                usePlanGrid = "N";
				useProcore = "N";
				if (admins != null)
				{
					foreach (admin admin in admins) {
						DropDownListItem item = new DropDownListItem();
						item.Value = admin.i;
						item.Text = admin.n;
						AdminList.Add(item);
						usePlanGrid = admin.usePlanGrid;
						useProcore = admin.useProcore;
					}

					// The admin picker is shown when usePlanGrid is "Y" and there is more than one
					// admin, or whenever useProcore is "Y". One admin with usePlanGrid "Y" shows
					// only the project picker.
					if ((admins.Count > 1 && usePlanGrid == "Y") || (useProcore == "Y"))
					{
						AdminIsVisible = true;
						if (usePlanGrid == "Y")
						{
							AdminHeader = AppResources.LblPlanGridAdmin;
						}

						if (useProcore == "Y")
						{
							AdminHeader = AppResources.LblProcoreAdmin;
						}
					}

					if (admins.Count >= 1 && usePlanGrid == "Y")
					{
						PlanGridIsVisible = true;
					}

					if (admins.Count >= 1 && useProcore == "Y")
					{
						ProcoreIsVisible = true;
					}

					SelectedAdmin = AdminList.FirstOrDefault();
				}
			}
			
		}

        /// <summary>
        /// Clears the company list, fetches companies for the selected admin and selects the first
        /// one, which loads its projects through OnPropertyChanged. A failed call leaves the list
        /// empty and selects nothing.
        /// </summary>
        private async Task LoadProcoreCompanies()
		{
			if (ProcoreCompanyList.Count > 0)
			{
				ProcoreCompanyList.Clear();
			}

            if (SelectedAdmin != null) {
                string data = await TryToGetProcoreCompanies();

                if (data == null)
                {
                    return;
                }

                List<planGridProject> planGridProjects = null;

                planGridProjects = Newtonsoft.Json.JsonConvert.DeserializeObject<List<planGridProject>>(data);
                data = data.Replace("/g", "");

                if (planGridProjects != null)
                {
                    foreach (planGridProject planGridProject in planGridProjects) {
						DropDownListItem item = new DropDownListItem();
						item.Value = planGridProject.i;
						// Company names are HTML-decoded; the two project loaders show project
						// names as received.
						item.Text = System.Net.WebUtility.HtmlDecode(planGridProject.n);
						ProcoreCompanyList.Add(item);
					}
                }

                SelectedProcoreCompany = ProcoreCompanyList.FirstOrDefault();
            }
		}

        /// <summary>
        /// Needs both an admin and a company. Nothing is selected afterwards, so the user picks the
        /// project unless LoadJob or LoadJobBankJob sets one.
        /// </summary>
        private async Task LoadProcoreProjects()
		{
			if (ProcoreProjectList.Count > 0)
			{
				ProcoreProjectList.Clear();
			}

			if (SelectedAdmin != null && SelectedProcoreCompany != null)
			{
                string data = await TryToGetProcoreProjects();
                if (data == null)
                {
                    return;
                }

                List<planGridProject> planGridProjects = null;

                planGridProjects = Newtonsoft.Json.JsonConvert.DeserializeObject<List<planGridProject>>(data);
                data = data.Replace("/g", "");

                if (planGridProjects != null)
                {
                    foreach (planGridProject planGridProject in planGridProjects)
					{
						DropDownListItem item = new DropDownListItem();
						item.Value = planGridProject.i;
						item.Text = planGridProject.n;
						ProcoreProjectList.Add(item);
					}
                }
			}
		}

        /// <summary>
        /// Same pattern for PlanGridProjectList, keyed only by the selected admin.
        /// </summary>
        private async Task LoadPlanGridProjects()
		{
            if (PlanGridProjectList.Count > 0)
            {
                PlanGridProjectList.Clear();
            }

            if (SelectedAdmin != null) {

				string data = await TryToGetPlanGridProjects();
                if (data == null)
                {
                    return;
                }

                List<planGridProject> planGridProjects = null;

                planGridProjects = Newtonsoft.Json.JsonConvert.DeserializeObject<List<planGridProject>>(data);
                data = data.Replace("/g", "");

                if (planGridProjects != null)
                {
                    foreach (planGridProject planGridProject in planGridProjects) {
						DropDownListItem item = new DropDownListItem();
						item.Value = planGridProject.i;
						item.Text = planGridProject.n;
						PlanGridProjectList.Add(item);
					}
                }
            }
		}

        /// <summary>
        /// Checks the rules in order and stops at the first failure, showing its alert; only when
        /// every rule passes is the inspection saved. The null checks on input mode, checklist and
        /// company come first, so the ad hoc rules can read SelectedChecklist.Text directly.
        /// </summary>
        private async Task CreateInspection()
		{
            List<accountSettings> accountSettingList = await App.Database.QueryAccountSettingsTable("SELECT * FROM accountSettings");
            // Required-field rules use the first settings row. That row is null when the table is
            // empty, and only the plain null checks then apply.
            accountSettings accountSetting = accountSettingList?.FirstOrDefault();

            if (InspectionName == null || InspectionName == "") 
			{
				await _DialogService.DisplayAlert(AppResources.InspectionAlertTitle, AppResources.InspectionNameRequiredMsg, AppResources.BtnOkay);
			}
			else if (SelectedInputMode == null) 
			{
				await _DialogService.DisplayAlert(AppResources.InspectionAlertTitle, AppResources.InputModeRequiredMsg, AppResources.BtnOkay);
			}
			else if (SelectedInspectionType == null && InspectionTypeIsVisible) 
			{
				await _DialogService.DisplayAlert(AppResources.InspectionAlertTitle, AppResources.InspectionTypeRequiredMsg, AppResources.BtnOkay);
			}
			else if (SelectedChecklist == null) 
			{
				await _DialogService.DisplayAlert(AppResources.InspectionAlertTitle, AppResources.ChecklistRequiredMsg, AppResources.BtnOkay);
			}
            else if (SelectedCompany == null) 
			{
				await _DialogService.DisplayAlert(AppResources.InspectionAlertTitle, AppResources.CompanyRequiredMsg, AppResources.BtnOkay);
			}
            else if (SelectedInspectionType != null && SelectedInspectionType.Text.Contains("Ad Hoc") && !SelectedChecklist.Text.Contains("Ad Hoc"))
            {
                await _DialogService.DisplayAlert(AppResources.InspectionAlertTitle, AppResources.InspTypeHocRequiredMsg, AppResources.BtnOkay);
            }
            else if (SelectedInspectionType != null && !SelectedInspectionType.Text.Contains("Ad Hoc") && SelectedChecklist.Text.Contains("Ad Hoc"))
            {
                await _DialogService.DisplayAlert(AppResources.InspectionAlertTitle, AppResources.InspTypeNotHocRequiredMsg, AppResources.BtnOkay);
            }
            else if ((Division == null || Division == "") && accountSetting != null && !string.IsNullOrEmpty(accountSetting.rdiv) && !string.IsNullOrWhiteSpace(accountSetting.rdiv) && accountSetting.rdiv.Contains("True")) 
			{
				await _DialogService.DisplayAlert(AppResources.InspectionAlertTitle, AppResources.DivisionRequiredMsg, AppResources.BtnOkay);
			}
            else if (Location == null || ((Location == "") && accountSetting != null && !string.IsNullOrEmpty(accountSetting.rl) && !string.IsNullOrWhiteSpace(accountSetting.rl) && accountSetting.rl.Contains("True")))
			{
				await _DialogService.DisplayAlert(AppResources.InspectionAlertTitle, AppResources.LocationRequiredMsg, AppResources.BtnOkay);
			}
            else if (Contact == null || ((Contact == "") && accountSetting != null && !string.IsNullOrEmpty(accountSetting.rsc) && !string.IsNullOrWhiteSpace(accountSetting.rsc) && accountSetting.rsc.Contains("True")))
			{
				await _DialogService.DisplayAlert(AppResources.InspectionAlertTitle, AppResources.SiteContactRequiredMsg, AppResources.BtnOkay);
			}
            else if (PositionTitle == null || ((PositionTitle == "") && accountSetting != null && !string.IsNullOrEmpty(accountSetting.rpt) && !string.IsNullOrWhiteSpace(accountSetting.rpt) && accountSetting.rpt.Contains("True")))
			{
				await _DialogService.DisplayAlert(AppResources.InspectionAlertTitle, AppResources.PositionTitleRequiredMsg, AppResources.BtnOkay);
			}
            else if (DescOfWork == null || ((DescOfWork == "") && accountSetting != null && !string.IsNullOrEmpty(accountSetting.rdesc) && !string.IsNullOrWhiteSpace(accountSetting.rdesc) && accountSetting.rdesc.Contains("True")))
			{
				await _DialogService.DisplayAlert(AppResources.InspectionAlertTitle, AppResources.DescriptionRequiredMsg, AppResources.BtnOkay);
			}
			else 
			{
                IsBusy = true;
                await SaveInspection();
                IsBusy = false;
            }
		}

        /// <summary>
        /// Strips CR/LF pairs, double quotes and "/g" from a service reply, so "\"Invalid
        /// UUID\"\r\n" becomes "Invalid UUID".
        /// </summary>
        private string FormatResponseContent(string content)
        {
            return content.Replace("\r\n", "").Replace("\"", "").Replace("/g", "");
        }

        /// <summary>
        /// Pulls the account's settings from the server and saves each entry into the local
        /// accountSettings table. The long field names are mapped to the short columns that
        /// LoadAccountSettings and CreateInspection read. Any failure shows one alert and returns,
        /// leaving the local settings as they were.
        /// </summary>
        private async Task RefreshAccountSettings()
		{			
            var dict = new Dictionary<string, string>();
            dict["uuid"] = _Variables.UUID;
            dict["userid"] = _Variables.Userid;
            dict["accountID"] = _Variables.AccountID.ToString();

            try
            {
                string response = await _Service.GetAccountSettings(dict);

                List<wsAccountSettings> accountSettings = null;

                string resp = FormatResponseContent(response);

                // An "Invalid UUID" reply saves nothing. Any other reply is deserialized from the
                // raw response, not from the stripped text.
                if (!string.IsNullOrWhiteSpace(resp) && resp.Equals("Invalid UUID"))
                {
                    accountSettings = new List<wsAccountSettings>();
                }
                else
                {
                    accountSettings = JsonConvert.DeserializeObject<List<wsAccountSettings>>(response);
                }

                foreach(wsAccountSettings acs in accountSettings)
                {
					accountSettings accountSetting = new accountSettings();
					accountSetting.fOne = acs.f1;
					accountSetting.fTwo = acs.f2;
					accountSetting.fThree = acs.f3;
					accountSetting.mon = acs.miscOneName;
					accountSetting.mov = acs.miscOneValue;
					accountSetting.mtn = acs.miscTwoName;
					accountSetting.mtv = acs.miscTwoValue;
					accountSetting.ujb = acs.useJobBank;
					accountSetting.cgf = acs.cgf;
					accountSetting.rdiv = acs.RequireDivision;
					accountSetting.rl = acs.RequireLocation;
					accountSetting.rsc = acs.RequireSiteContact;
					accountSetting.rpt = acs.RequirePositionTitle;
					accountSetting.rgc = acs.RequireGenContractor;
					accountSetting.rdesc = acs.RequireDescription;
					accountSetting.re = acs.RequireEmployees;
					accountSetting.rc = acs.RequireContractors;
					accountSetting.rcc = acs.RequireClosingComments;
					accountSetting.sci = acs.SubContractorInclude;
					accountSetting.dtsip = acs.DefaultToScheduledInProgress;
					await App.Database.SaveAccountSettingsAsync(accountSetting);
				}
			}
			catch
			{
                await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.LoadAccountSettingMsg, AppResources.BtnOkay);
			}
		}

        private async Task CancelInspection() 
        {
            // Asks for confirmation, then closes with PopModalAsync, so the page must have been
            // pushed modally; saving leaves the same way.
            if(await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert(AppResources.InspectionAlertTitle, AppResources.CancelInspectionMsg, AppResources.BtnOkay, AppResources.BtnCancel)){
                await Microsoft.Maui.Controls.Application.Current.MainPage.Navigation.PopModalAsync();
            }
        }

        /// <summary>
        /// Opens panel one and rebuilds CurrentRPList from SelectedSubContractorList, all checked;
        /// empty segments from a stray "^" are skipped. The back button is hidden so the panel is
        /// left through its own commands. With no parties and showAvailable true, panel two opens
        /// at once.
        /// </summary>
        private async Task ShowSelectedRPs(bool showAvailable)
        {
            NavigationPage.SetHasBackButton(Microsoft.Maui.Controls.Application.Current.MainPage, false);
            MainStackIsVisible = false;
            RPStackOneIsVisible = true;
            RPStackTwoIsVisible = false;

            CurrentRPList.Clear();
            if (SelectedSubContractorList != "")
            {
                string[] rpList = SelectedSubContractorList.Split(Convert.ToChar("^"));
                string[] rp;
                foreach(string sub in rpList)
                {
                    if (sub != "")
                    {
                        rp = sub.Split(Convert.ToChar("~"));
                        CurrentRPList.Add(new CheckboxListItem() { Color = CheckboxColor.Blue, Value = rp[0], Label = rp[1], IsChecked = true });
                    }
                }
            }
            else
            {
                if (showAvailable)
                {
                    await AddMoreRPs();
                }
            }
        }

        /// <summary>
        /// Opens panel two with the select-all toggle reset and shows the first 50 parties, none of
        /// them checked.
        /// </summary>
        private async Task AddMoreRPs()
        {
            NavigationPage.SetHasBackButton(Microsoft.Maui.Controls.Application.Current.MainPage, false);
            MainStackIsVisible = false;
            RPStackOneIsVisible = false;
            RPStackTwoIsVisible = true;
            RPSelectAllRemoveAllText = AppResources.BtnSelectAll;

            await LoadRPs("", false);
        }
        
        /// <summary>
        /// After confirmation, drops every chosen party from both the string and panel one. The
        /// count text stays as it was until the next accept.
        /// </summary>
        private async Task RemoveRPs()
        {


            if (await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert(AppResources.InspectionAlertTitle, AppResources.RemoveRPsMsg, AppResources.BtnRemove, AppResources.BtnCancel))
            {
                SelectedSubContractorList = "";
                CurrentRPList.Clear();
            }
            
        }

        /// <summary>
        /// Writes panel one's checkboxes back into SelectedSubContractorList and returns to the
        /// main panel. The count shown afterwards is the number of checked boxes.
        /// </summary>
        private async Task AcceptRPs()
        {
            MainStackIsVisible = true;
            RPStackOneIsVisible = false;
            RPStackTwoIsVisible = false;
            

            foreach (CheckboxListItem item in CurrentRPList)
            {
                if (item.IsChecked)
                {
                    // A checked party is appended with a "^" separator unless its "id~label" text
                    // is already present, so repeated accepts add no duplicates.
                    if (SelectedSubContractorList.IndexOf("^" + item.Value + "~" + item.Label) < 0 && SelectedSubContractorList.IndexOf(item.Value + "~" + item.Label) < 0)
                    {
                        if (SelectedSubContractorList == "")
                        {
                            SelectedSubContractorList = item.Value + "~" + item.Label;
                        }
                        else
                        {
                            SelectedSubContractorList = SelectedSubContractorList + "^" + item.Value + "~" + item.Label;
                        }
                    }
                }
                else
                {
                    // An unchecked party is removed in both forms it can take, with and without a
                    // leading "^". "5~A^7~B" with 5~A unchecked becomes "^7~B". The leading empty
                    // segment is skipped by the sub != "" checks and ignored when ids are joined
                    // for saving.
                    SelectedSubContractorList = SelectedSubContractorList.Replace("^" + item.Value + "~" + item.Label, "");
                    SelectedSubContractorList = SelectedSubContractorList.Replace(item.Value + "~" + item.Label, "");
                }
            }

            int numAdded = 0;
            foreach (CheckboxListItem item in CurrentRPList)
            {
                if (item.IsChecked)
                {
                    numAdded += 1;
                }
            }
            AddRPText = numAdded.ToString() + " " + AppResources.BtnRPsSelected;
        }

        private async Task SearchRPs()
        {
            // A search term raises the result cap in LoadRPs from 50 to 1000.
            await LoadRPs(RPSearch, false);
        }

        /// <summary>
        /// Reloads the available list with every box checked or unchecked and flips the button
        /// text, so ticks made by hand before the press are replaced.
        /// </summary>
        private async Task SelectAllRPs()
        {
            if (RPSelectAllRemoveAllText == AppResources.BtnSelectAll)
            {
                await LoadRPs(RPSearch, true);
                RPSelectAllRemoveAllText = AppResources.BtnRemoveAll;
            }
            else
            {
                await LoadRPs(RPSearch, false);
                RPSelectAllRemoveAllText = AppResources.BtnSelectAll;
            }
        }

        private async Task ShouldShowRPs()
        {
            List<responsibleParties> result = await App.Database.QueryRPTable("SELECT * FROM responsibleParties");
            if (result.Count > 0)
            {
                ShowRPs = true;
                
            }
            else
            {
                ShowRPs = false;
            }
        }

        /// <summary>
        /// Lists parties whose name contains the search text, up to 50 without a search and 1000
        /// with one. With a company chosen, subContractorInclude chooses between hiding the
        /// company's excluded parties and showing only its included ones. Parties already chosen
        /// are left out, and the rest start checked when selectAll is true.
        /// </summary>
        private async Task LoadRPs(string search, bool selectAll)
        {
            //Search RPs by company
            
            int limit = 1000;
            if (search == "")
            {
                limit = 50;
            }
            AvailableRPList.Clear();
            List<responsibleParties> rpList;
            if (SelectedCompany != null)
            {
                if (subContractorInclude == "N")
                {
                    string excludeSql = "SELECT i FROM responsiblePartiesCustomerExcludes WHERE c = ?";
                    // Parameters bind to the placeholders in order: name pattern, company id,
                    // limit.
                    rpList = await App.Database.QueryRPTable("SELECT * FROM responsibleParties WHERE n LIKE ? AND i NOT IN (" + excludeSql + ") LIMIT ?", "%" + search + "%", SelectedCompany.Value, limit.ToString());
                }
                else
                {
                    string includeSql = "SELECT i FROM responsiblePartiesCustomerIncludes WHERE c = ?";
                    rpList = await App.Database.QueryRPTable("SELECT * FROM responsibleParties WHERE n LIKE ? AND i IN (" + includeSql + ") LIMIT ?", "%" + search + "%", SelectedCompany.Value, limit.ToString());
                }
            }
            else
            {
                rpList = await App.Database.QueryRPTable("SELECT * FROM responsibleParties WHERE n LIKE ? LIMIT ?", "%" + search + "%", limit.ToString());
            }

            foreach (responsibleParties rp in rpList)
            {
                if (SelectedSubContractorList.IndexOf("^" + rp.i + "~" + rp.n) < 0 && SelectedSubContractorList.IndexOf(rp.i + "~" + rp.n) < 0)
                {
                    AvailableRPList.Add(new CheckboxListItem() { Color = CheckboxColor.Blue, Value = rp.i, Label = rp.n, IsChecked = selectAll });
                }
            }
        }

        /// <summary>
        /// Merges panel two's checked parties into the selection with the same append and remove
        /// rules as AcceptRPs. It then reopens panel one with showAvailable false, so an empty
        /// result stays there instead of looping back to panel two.
        /// </summary>
        private async Task AcceptNewRPs()
        {
            foreach (CheckboxListItem item in AvailableRPList)
            {
                if (item.IsChecked)
                {
                    if (SelectedSubContractorList.IndexOf("^" + item.Value + "~" + item.Label) < 0 && SelectedSubContractorList.IndexOf(item.Value + "~" + item.Label) < 0)
                    {
                        if (SelectedSubContractorList == "")
                        {
                            SelectedSubContractorList = item.Value + "~" + item.Label;
                        }
                        else
                        {
                            SelectedSubContractorList = SelectedSubContractorList + "^" + item.Value + "~" + item.Label;
                        }
                    }
                }
                else
                {
                    SelectedSubContractorList = SelectedSubContractorList.Replace("^" + item.Value + "~" + item.Label, "");
                    SelectedSubContractorList = SelectedSubContractorList.Replace(item.Value + "~" + item.Label, "");
                }

            }
            await ShowSelectedRPs(false);
        }

        /// <summary>
        /// Online, it posts the job, then on success sends the comments and parties, confirms,
        /// records CurrentJobId, closes the page and mirrors the job locally. Offline, it writes
        /// the job locally under a fresh negative id and closes the page without confirming. All
        /// local rows of one save go to ExecuteTrans together.
        /// </summary>
        private async Task SaveInspection() 
		{
			// Removes ";amp" from the location before it is sent or stored.
			Location = Location.Replace(";amp", "");
			// An account without inspection types has none selected.
			string inspectionType = (SelectedInspectionType != null) ? SelectedInspectionType.Value : "0";

            if (_Variables.JobStat == "online")
            {
                // Builds the integration link from the current pickers. When no matching project
                // is picked, the value loaded from a job, or "", is kept.
                if (SelectedAdmin != null) {
                    if (usePlanGrid == "Y" && SelectedPlanGridProject != null )
                    {
						PlanGridProject = SelectedAdmin.Value + "~" + SelectedPlanGridProject.Value + "~" + SelectedPlanGridProject.Text;
                    }
                    else if (useProcore == "Y" && SelectedProcoreProject != null && SelectedProcoreCompany != null )
                    {
						PlanGridProject = SelectedAdmin.Value + "~" + SelectedProcoreProject.Value + "~" + SelectedProcoreProject.Text + "~" + SelectedProcoreCompany.Value + "~" + SelectedProcoreCompany.Text;
					}
                    
                }

                string jsonString = "";
                // The job sent to the server. o and jbjid carry the repeat job id and the job bank
                // job id, taken from the part before "=", or "0" when there is none.
                UpdateJob updateJob = new UpdateJob();
                updateJob.n = InspectionName;
                updateJob.d = DescOfWork;
                updateJob.l = Location;
                updateJob.jt = inspectionType;
                updateJob.c = Contact;
                updateJob.cu = SelectedCompany.Value;
                updateJob.s = "A";
                updateJob.p = PositionTitle;
                updateJob.g = Contractor;
                updateJob.dv = Division;
                updateJob.m = "0";
                updateJob.j = "0";
                updateJob.u = _Variables.Userid;
                updateJob.r = SelectedChecklist.Value;
                updateJob.i = SelectedInputMode.Value;
                updateJob.o = (SelectedJob != null) ? SelectedJob.Value.Split(Convert.ToChar("="))[0] : "0";
                updateJob.jbjid = (SelectedJobBankJob != null) ? SelectedJobBankJob.Value.Split(Convert.ToChar("="))[0] : "0";
                updateJob.dd = Date.ToString("MM-dd-yyyy");
                updateJob.ic = "1";
                updateJob.pgp = PlanGridProject;

                var dict = new Dictionary<string, string>();
                dict["uuid"] = _Variables.UUID;
                dict["jobid"] = "0";
                dict["userid"] = _Variables.Userid;
                dict["syskey"] = "SYSKEY_PLACEHOLDER";
                List<UpdateJob> jobs = new List<UpdateJob>();
                jobs.Add(updateJob);
                dict["jsonObj"] = JsonConvert.SerializeObject(jobs);
                string url = "";

                // A repeat job goes to addjobPerpetual and everything else to updatejob, both with
                // jobid "0".
                if (SelectedJob != null)
				{
					url = "/loginserv.asmx/addjobPerpetual";
                }
                else 
				{
                    url = "/loginserv.asmx/updatejob";
                }

                jsonString = await TryToUpdateJobOrAddJobPerpetual(dict, url);


                if (jsonString == null)
                {
                    return;
                }



				// Success is a non-empty all-digit reply, which is the new job id. All returns
				// true for an empty string, hence the extra test. Any other reply shows the
				// generic error and writes nothing locally.
				if (jsonString.All(char.IsNumber) && jsonString != "")
				{
					await SaveInspectionComments(jsonString);
					
                    await _DialogService.DisplayAlert(AppResources.InspectionAlertTitle, AppResources.InspectionCreatedMsg, AppResources.BtnOkay);

					_Variables.CurrentJobId = "-999~" + jsonString;
					await Microsoft.Maui.Controls.Application.Current.MainPage.Navigation.PopModalAsync();


					//We must now get all the cat and subcat records and place them in the Jobcat and Jobsubcat tables
					ArrayList queries = new ArrayList();
					int sortcnt = 0;
					int caa = 0;
					string usingSubContractors = "N";
						
					// The local jobs row uses the server id for both j and o, with status 'A', pe
					// 'N', and zero for oj, includeCCs and jbjid. Text values have their single
					// quotes doubled for the SQL literals.
					queries.Add("INSERT INTO jobs(j, n, cn, ci, d, dv, l, t, c, s, p, g, m, r, i, u, o, pe, oj, dd, scl, sinp, siURL, sid, includeCCs, dueDate, sinpt, siURLt, sidt, pgp, jbjid) VALUES(" + jsonString + ",'" + InspectionName.Replace("'", "''") + "', '" + SelectedCompany.Text.Replace("'", "''") + "', " + SelectedCompany.Value + ", '" + DescOfWork.Replace("'", "''") + "', '" + Division.Replace("'", "''") + "', '" + Location.Replace("'", "''") + "', " + "'" + inspectionType.Replace("'", "''") + "','" + Contact.Replace("'", "''") + "', 'A', '" + PositionTitle.Replace("'", "''") + "', " + "'" + Contractor.Replace("'", "''") + "', 0, '" + SelectedChecklist.Value.Replace("'", "''") + "', " + SelectedInputMode.Value + ", '" + usingSubContractors + "'," + jsonString + ",'N'," + sortcnt.ToString() + ", '" + Date.ToString("MM-dd-yyyy") + "', '" + SelectedSubContractorList.Replace("'", "''") + "', '', '', '', " + caa.ToString() + ", '" + Date.ToString("MM-dd-yyyy") + "', '', '', '', '" + PlanGridProject.Replace("'", "''") + "', " + sortcnt.ToString() + ")");
										
					// Copies the checklist's categories and their subcategories from the master
					// cat and subcat tables into jobcat and jobsubcat. The category order t counts
					// from 1 across the checklist, and each category's subcategories restart at 1.
					List<cat> cats = await App.Database.QueryCatTable("SELECT c, n, r, i, s FROM cat WHERE r = ? ORDER BY r,s", SelectedChecklist.Value);
					sortcnt = 1;
							
					foreach (cat jc in cats) 
					{
						queries.Add("INSERT INTO jobcat(mj, c, n, r, j, jc, m, i, t) VALUES(" + jsonString + ", " + jc.c + ", '" + jc.n.Replace("'", "''") + "', '" + jc.r.Replace("'", "''") + "', -1,-1, '', '" + jc.i + "', " + sortcnt.ToString() + ")");
						sortcnt = sortcnt + 1;

                        List<subcat> subCats = await App.Database.QuerySubCatTable("SELECT s, c, n, i, i, j, jc, yb, nb, p, f, p, f FROM subcat WHERE c = ? ORDER BY c,st", jc.c.ToString());

                        int sortcnt2 = 1;
                        foreach (subcat sc in subCats) 
                        {
                            queries.Add("INSERT INTO jobsubcat(mj, s, c, n, i, pi, j, jc, yb, nb, p, f, op, of, m, t, u, ic, iv, ip, scl, udfOne, udfTwo, ii, im) " +
                                "VALUES(" + jsonString + ", " + sc.s + ", " + jc.c + ", '" + sc.n.Replace("'", "''") + "', 'N', '', -1, -1, 'off', 'off', 0, 0, 0, 0, " 
                                + SelectedInputMode.Value + ", " + sortcnt2.ToString() + ", 'N', '', '', 0, '', '', '', 0, 0)");
						
							sortcnt2 += 1;
                        };
						

                    };

					if (Int32.Parse(jsonString) != 0) 
					{
						string jobUDDDOne = (SelectedUDDDOne != null) ? SelectedUDDDOne.Value.Replace("'", "''") : "";
						string jobUDDDTwo = (SelectedUDDDTwo != null) ? SelectedUDDDTwo.Value.Replace("'", "''") : "";
						queries.Add("INSERT INTO jobcomments(j, cc, pm, dm, cm, mo, mt) VALUES(" + jsonString + ",'','" +  UDFOne.Replace("'", "''") + "','" +  UDFTwo.Replace("'", "''") + "','" + UDFThree.Replace("'", "''") + "','"+ jobUDDDOne.Replace("'", "''") + "','" + jobUDDDTwo.Replace("'", "''") + "')");
					}

					if (queries.Count > 0) 
					{
						await App.Database.ExecuteTrans(queries);
						queries = new ArrayList();
					}

				}
				else
				{
                    await _DialogService.DisplayAlert(AppResources.InspectionAlertTitle, AppResources.ErrorOccurredMsg, AppResources.BtnOkay);
				}
			}
			else 
			{
				ArrayList queries = new ArrayList();
				int newJobId = 0;
				int repeatJobId = 0;
				int jobBankJobId = 0;
				int includeCCs = 0;
                string usingSubContractors = "N";
				// A repeat job stores its id in oj, with pe 'R' and includeCCs 1. A job bank job
				// stores its id in jbjid.
				if (SelectedJob != null) 
				{
					repeatJobId = Int32.Parse(SelectedJob.Value.Split(Convert.ToChar("="))[0]);
					usingSubContractors = "R";
					includeCCs = 1;
				}
				else if (SelectedJobBankJob != null) 
				{
					jobBankJobId = Int32.Parse(SelectedJobBankJob.Value.Split(Convert.ToChar("="))[0]);
					usingSubContractors = "N";
				}
				else 
				{
					usingSubContractors = "N";
				}
			
				// The new id is two below the smallest existing id; ids 120 and -3 give -5.
				List<jobs> getCnt = await App.Database.QueryJobsTable("SELECT MIN(j) - 2 as j from jobs");
				if (getCnt.Count > 0) 
				{
					foreach(jobs job in getCnt)
					{
						newJobId = job.j;
					}
				}

				//We must delete the pics if this is a saved inspection and it's being opened.
				if (newJobId >= 0) {
					// A result of 0 or more, as when every stored id is 2 or more, is replaced by
					// -1 so that local ids stay negative. In that case this user's pictures for
					// the current job are deleted first.
					queries.Add("DELETE FROM jobpics WHERE jobpics.u = " + _Variables.Userid + " and jobpics.j = " + _Variables.CurrentJobId.ToString());
					newJobId = -1;
				}

				// Unlike the online row, u is 'Y' and o is the new local id.
				queries.Add("INSERT INTO jobs(j, n, cn, ci, d, dv, l, t, c, s, p, g, m, r, i, u, o, pe, oj, dd, scl, sinp, siURL, sid, includeCCs, dueDate, sinpt, siURLt, sidt, pgp, jbjid) VALUES(" + newJobId.ToString() + ",'" + InspectionName.Replace("'", "''") + "', '" + SelectedCompany.Text.Replace("'", "''") + "', " + SelectedCompany.Value + ", '" + DescOfWork.Replace("'", "''") + "', '" + Division.Replace("'", "''") + "', '" + Location.Replace("'", "''") + "', " + "'" + inspectionType.Replace("'", "''") + "','" + Contact.Replace("'", "''") + "', 'A', '" + PositionTitle.Replace("'", "''") + "', " + "'" + Contractor.Replace("'", "''") + "', 0, '" + SelectedChecklist.Value.Replace("'", "''") + "', " + SelectedInputMode.Value + ", 'Y'," + newJobId.ToString() + ",'" + usingSubContractors + "'," + repeatJobId.ToString() + ", '" + Date.ToString("MM-dd-yyyy") + "', '" + SelectedSubContractorList.Replace("'", "''") + "', '', '', '', " + includeCCs.ToString() + ", '" + Date.ToString("MM-dd-yyyy") + "', '', '', '', '" + PlanGridProject.Replace("'", "''") + "', " + jobBankJobId.ToString() + ")");
				
				
				// Only a positive repeat id copies the categories of that job's jobcat rows,
				// keeping their jc and t and setting i to 'NA'; subcategories still come from the
				// master subcat table. A negative, device-made repeat id falls through to the
				// master categories of the checklist.
				if (repeatJobId > 0)
				{
                    List<jobcat> jobCats = await App.Database.QueryJobCatTable("SELECT  mj, c, n, r, j, jc, m, i, t FROM jobcat WHERE mj = ?", repeatJobId.ToString());

                    foreach (jobcat jc in jobCats)
					{
						queries.Add("INSERT INTO jobcat (mj, c, n, r, j, jc, m, i, t) VALUES(" + newJobId.ToString() + ", " + jc.c + ", '" + jc.n.Replace("'", "''") + "', '" + jc.r.Replace("'", "''") + "', -1," + jc.jc + ", '', 'NA', " + jc.t + ")");

                        List<subcat> subCats = await App.Database.QuerySubCatTable("SELECT  s, c, n, i, i, j, jc, yb, nb, p, f, p, f FROM subcat WHERE c = ? ORDER BY c,st", jc.c.ToString());

                        int sortcnt2 = 1;
						foreach(subcat sc in subCats)
						{
							queries.Add("INSERT INTO jobsubcat(mj, s, c, n, i, pi, j, jc, yb, nb, p, f, op, of, m, t, u, ic, iv, ip, scl, udfOne, udfTwo, ii, im) VALUES(" + newJobId.ToString() + ", " + sc.s + ", " + jc.c + ", '" + sc.n.Replace("'", "''") + "', 'N', '', -1, -1, 'off', 'off', 0, 0, 0, 0, " + SelectedInputMode.Value + ", " + sortcnt2.ToString() + ", 'N', '', '', 0, '', '', '', 0, 0)");
						
						sortcnt2 += 1;
						}
					}
				}
				else 
				{
                    List<cat> cats = await App.Database.QueryCatTable("SELECT c, n, r, i, s FROM cat WHERE r = ? ORDER BY r,s", SelectedChecklist.Value);

                    int sortcnt2 = 1;
                    foreach (cat ct in cats) 
                    {
                        queries.Add("INSERT INTO jobcat(mj, c, n, r, j, jc, m, i, t) VALUES(" + newJobId.ToString() + ", " + ct.c + ", '" + ct.n.Replace("'", "''") + "', '" + ct.r.Replace("'", "''") + "', -1,-1, '', '" + ct.i + "', " + sortcnt2.ToString() + ")");

                        sortcnt2 += 1;

                        List<subcat> subCats = await App.Database.QuerySubCatTable("SELECT s, c, n, i, i, j, jc, yb, nb, p, f, p, f FROM subcat WHERE c = ? ORDER BY c, st", ct.c.ToString());

                        int sortcnt3 = 1;
                            foreach (subcat sc in subCats) 
                            {
                            queries.Add("INSERT INTO jobsubcat(mj, s, c, n, i, pi, j, jc, yb, nb, p, f, op, of, m, t, u, ic, iv, ip, scl, udfOne, udfTwo, ii, im) VALUES(" + newJobId.ToString() + ", " + sc.s + ", " + ct.c + ", '" + sc.n.Replace("'", "''") + "', 'N', '', -1, -1, 'off', 'off', 0, 0, 0, 0, " + SelectedInputMode.Value + ", " + sortcnt3.ToString() + ", 'N', '', '', 0, '', '', '', 0, 0)");

                            sortcnt3 += 1;
                            }
                    }
                }

				string jobUDDDOne = (SelectedUDDDOne != null) ? SelectedUDDDOne.Value.Replace("'", "''") : "";
				string jobUDDDTwo = (SelectedUDDDTwo != null) ? SelectedUDDDTwo.Value.Replace("'", "''") : "";
				
				if (newJobId != 0) 
				{
					queries.Add("INSERT INTO jobcomments(j, cc, pm, dm, cm, mo, mt) VALUES(" + newJobId.ToString() + ",'','" +  UDFOne.Replace("'", "''") + "','" +  UDFTwo.Replace("'", "''") + "','" + UDFThree.Replace("'", "''") + "','"+ jobUDDDOne.Replace("'", "''") + "','" + jobUDDDTwo.Replace("'", "''") + "')");
				}

				if (queries.Count > 0) 
				{
					await App.Database.ExecuteTrans(queries);
					queries = new ArrayList();
				}
				
				// Recorded in the same form as online, so -5 gives "-999~-5".
				_Variables.CurrentJobId = "-999~" + newJobId.ToString();
				await Microsoft.Maui.Controls.Application.Current.MainPage.Navigation.PopModalAsync();
				
			}
        }

		/// <summary>
		/// For a repeat job, the employee and contractor counts are sent empty. Parties are posted
		/// only when at least one is chosen.
		/// </summary>
		private async Task SaveInspectionComments(string jobId)
		{
            if (SelectedJob != null)
            {
                EEs = "";
                cons = "";
            }
			UpdateJobComments updateJobComments = new UpdateJobComments();
			updateJobComments.c = "";
            updateJobComments.pm = UDFOne;
            updateJobComments.dm = UDFTwo;
            updateJobComments.cm = UDFThree;
            updateJobComments.ne = EEs;
            updateJobComments.nc = cons;
            updateJobComments.m = (SelectedUDDDOne != null) ? SelectedUDDDOne.Value.Replace("'", "''") : "";
            updateJobComments.mm = (SelectedUDDDTwo != null) ? SelectedUDDDTwo.Value.Replace("'", "''") : "";
			
            await TryToUpdateJobComments(jobId, updateJobComments);

			if (SelectedSubContractorList != "")
			{
				await SaveInspectionRPs(jobId);
            }
		}

        /// <summary>
        /// Sends only the ids, comma-joined: "5~Crew A^7~Crew B" becomes "5,7".
        /// </summary>
        private async Task SaveInspectionRPs(string jobId)
		{
            var rpList = SelectedSubContractorList.Split(Convert.ToChar("^"));
            string rpss = "";
			foreach(string rp in rpList){
				if (rpss == "")
				{
					rpss = rpss + rp.Split(Convert.ToChar("~"))[0];
				}
				else {
					rpss = rpss + "," + rp.Split(Convert.ToChar("~"))[0];
				}
			}
			await TryToUpdateRespParty(jobId, rpss);
		}

        
        /// <summary>
        /// Each TryTo helper below catches every exception, shows its own alert and returns null
        /// (or nothing), so callers only need a null check to stop.
        /// </summary>
        private async Task<List<userSettings>> TryToGetUserSettings()
        {
            try{
				var dict = new Dictionary<string, string>();
				dict["uuid"] = _Variables.UUID;
				dict["userid"] = _Variables.Userid;
            
                // Deserialization runs inside the try, so a malformed reply also ends in the alert
                // and null.
                return JsonConvert.DeserializeObject<List<userSettings>>(await _Service.PostWebServiceAsync(_Variables.GetServerDomain() + "/loginserv.asmx/getusersettings", dict));
            }
            catch
            {
                await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.UserSettingsErrorMsg, AppResources.BtnOkay);
                return null;
            }
        }

		private async Task TryToUpdateRespParty(string jobId, string rps)
		{
            try{
				var dict = new Dictionary<string, string>();
				dict["uuid"] = _Variables.UUID;
				dict["jobid"] = jobId;
				dict["userid"] = _Variables.Userid;
				dict["rpList"] = rps;

                // The reply is not read; only a thrown exception is reported.
                await _Service.PostAsync(_Variables.GetServerDomain() + "/loginserv.asmx/updaterespparty", new FormUrlEncodedContent(dict));
            }
            catch
            {
				await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.UpdateRespPartyErrorMsg, AppResources.BtnOkay);
			}
		}

        private async Task TryToUpdateJobComments(string jobId, UpdateJobComments updateJobComments)
		{
            try {
                var dict = new Dictionary<string, string>();
                dict["uuid"] = _Variables.UUID;
                dict["jobid"] = jobId;
				dict["userid"] = _Variables.Userid;
				dict["syskey"] = "SYSKEY_PLACEHOLDER";

				List<UpdateJobComments> list = new List<UpdateJobComments>();
				list.Add(updateJobComments);
				
				dict["jsonObj"] = JsonConvert.SerializeObject(list);
				
                await _Service.PostAsync(_Variables.GetServerDomain() + "/loginserv.asmx/updatejobcomments", new FormUrlEncodedContent(dict));
            }
            catch
            {
				await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.UpdateJobCommentsErrorMsg, AppResources.BtnOkay);
			}
		}

        private async Task<string> TryToUpdateJobOrAddJobPerpetual(Dictionary<string, string> parameters, string url)
		{
            try
            {
                HttpResponseMessage response = await _Service.PostAsync(_Variables.GetServerDomain() + url, new FormUrlEncodedContent(parameters));

                // Strips the reply the same way FormatResponseContent does, so "\"1234\"" becomes
                // "1234", leaving a bare job id for SaveInspection to test.
                return (await _Service.GetJsonString(response)).Replace("\r\n", "").Replace("\"", "").Replace("/g", "");
            }
            catch
            {
				await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.AddJobPerpetualErrorMsg, AppResources.BtnOkay);
                return null;
			}
		}

        /// <summary>
        /// Requires SelectedAdmin to be set; LoadPlanGridProjects checks that before calling.
        /// </summary>
        private async Task<string> TryToGetPlanGridProjects()
        {
            try {
                var dict = new Dictionary<string, string>();
                dict["uuid"] = _Variables.UUID;
                dict["userid"] = _Variables.Userid;
                dict["accountid"] = _Variables.AccountID.ToString();
                dict["adminId"] = SelectedAdmin.Value;
                string data = await _Service.PostWebServiceAsync(_Variables.GetServerDomain() + "/loginserv.asmx/getPlanGridProjects", dict);
                return data;
            }
            catch
            {
				await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.PlanGridProjectsErrorMsg, AppResources.BtnOkay);
                return null;
			}
		}

        /// <summary>
        /// Requires both SelectedAdmin and SelectedProcoreCompany, which LoadProcoreProjects checks
        /// before calling.
        /// </summary>
        private async Task<string> TryToGetProcoreProjects()
        {
            try {
                var dict = new Dictionary<string, string>();
                dict["uuid"] = _Variables.UUID;
                dict["userid"] = _Variables.Userid;
                dict["accountid"] = _Variables.AccountID.ToString();
                dict["adminId"] = SelectedAdmin.Value;
                dict["companyId"] = SelectedProcoreCompany.Value;
                string data = await _Service.PostWebServiceAsync(_Variables.GetServerDomain() + "/loginserv.asmx/getProcoreProjects", dict);
                return data;
            }
            catch
            {
				await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.ProcoreProjectsErrorMsg, AppResources.BtnOkay);
                return null;
			}
		}

        private async Task<string> TryToGetProcoreCompanies()
        {
            try {
                var dict = new Dictionary<string, string>();
                dict["uuid"] = _Variables.UUID;
                dict["userid"] = _Variables.Userid;
                dict["accountid"] = _Variables.AccountID.ToString();
                dict["adminId"] = SelectedAdmin.Value;
                string data = await _Service.PostWebServiceAsync(_Variables.GetServerDomain() + "/loginserv.asmx/getProcoreCompanies", dict);
                return data;
            }
            catch
            {
				await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.ProcoreCompaniesErrorMsg, AppResources.BtnOkay);
                return null;
			}
		}

        private async Task<string> TryToGetPlangridAdmins()
        {
			try
			{
				var dict = new Dictionary<string, string>();
				dict["uuid"] = _Variables.UUID;
				dict["userid"] = _Variables.Userid;
				dict["accountid"] = _Variables.AccountID.ToString();

                string data = await _Service.PostWebServiceAsync(_Variables.GetServerDomain() + "/loginserv.asmx/getPlanGridAdmins", dict);
                return data;
            }
            catch
            {
				await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.PlanGridAdminsErrorMsg, AppResources.BtnOkay);
                return null;
			}
		}

        /// <summary>
        /// values[0] is the job id. "0" with a group id lists that group's jobs, while a real id
        /// with group "0" returns that one template.
        /// </summary>
        private async Task<string> TryToGetJobBankJobs(string[] values, string jobBankGroupId)
        {
            try {
                var dict = new Dictionary<string, string>();
                dict["uuid"] = _Variables.UUID;
                dict["userid"] = _Variables.Userid;
                dict["accountid"] = _Variables.AccountID.ToString();
                dict["jobid"] = values[0];
                dict["jobbankgroupid"] = jobBankGroupId;
                string data = await _Service.PostWebServiceAsync(_Variables.GetServerDomain() + "/loginserv.asmx/getjobbankjobs", dict);
                return data;
            }
            catch
            {
				await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.JobBankJobsErrorMsg, AppResources.BtnOkay);
                return null;
			}
		}

        private async Task<List<wsJobs>> TryToGetJobsForRepeat()
        {
            try {
                var dict = new Dictionary<string, string>();
                dict["uuid"] = _Variables.UUID;
                dict["userid"] = _Variables.Userid;
                dict["jobtype"] = "1";
                return JsonConvert.DeserializeObject<List<wsJobs>>(await _Service.PostWebServiceAsync(_Variables.GetServerDomain() + "/loginserv.asmx/getjobsforrepeat", dict));
            }
            catch
            {
				await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.JobsForRepeatErrorMsg, AppResources.BtnOkay);
                return null;
			}
		}

        /// <summary>
        /// Only the id part of SelectedJob's value is sent.
        /// </summary>
        private async Task<List<wsJobs>> TryToGetJob(string[] values)
        {
            try {

                var dict = new Dictionary<string, string>();
                dict["uuid"] = _Variables.UUID;
                dict["userid"] = _Variables.Userid;
                dict["jobid"] = values[0];
                return JsonConvert.DeserializeObject<List<wsJobs>>(await _Service.PostWebServiceAsync(_Variables.GetServerDomain() + "/loginserv.asmx/getjob", dict));
            }
            catch
            {
				await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.JobErrorMsg, AppResources.BtnOkay);
                return null;
			}
		}

        private async Task<List<wsJobBankGroups>> TryToGetJobBankGroups()
        {
            try {

				var dict = new Dictionary<string, string>();
				dict["uuid"] = _Variables.UUID;
				dict["userid"] = _Variables.Userid;
				dict["accountid"] = _Variables.AccountID.ToString();

                string data = await _Service.PostWebServiceAsync(_Variables.GetServerDomain() + "/loginserv.asmx/getjobbankgroups", dict);

                List<wsJobBankGroups> wsJobBankGroups = null;
                // Parsed inside the try, so a bad reply is reported like a failed call.
                wsJobBankGroups = Newtonsoft.Json.JsonConvert.DeserializeObject<List<wsJobBankGroups>>(data);
                data = data.Replace("/g", "");
                return wsJobBankGroups;
            }
            catch
            {
				await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.JobBankGroupsErrorMsg, AppResources.BtnOkay);
                return null;
			}
		}
    }
}
