/*
 * Edits an existing inspection job. When the page appears, it reads account settings and the
 * company list from the local database. It then loads the job, from the web service when the job
 * status is "online" and otherwise from the local jobs and jobcomments tables, and copies the
 * values into the bound properties. Choosing an admin or a company in the pickers starts web calls
 * that refill the dependent project pickers. Responsible parties are held in one delimited string
 * of "value~label" pairs joined by '^', which two checkbox panels read and rebuild. Saving checks
 * the head counts, posts to the server when online, and then rewrites the local rows in one
 * transaction.
 */
using System;
using SafetyInspection.Models;
using SafetyInspection.Services;
using System.Collections;
using System.Collections.Generic;
using SafetyInspection.Services.Dialogs;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Net;
using System.Linq;
using SafetyInspection.Services.Routing;
using Newtonsoft.Json;
using Quararel.Maui.Models;
using Quararel.Maui.Models.Enums;
using ObdaRix.Models;
using ObdaRix.Resources;
using Splat;

namespace SafetyInspection.ViewModels;

/// <summary>
/// State is split between bindable properties, which raise change notifications through
/// SetProperty, and plain private fields that carry values from loading to saving and are never
/// shown directly.
/// </summary>
public class EditInspectionViewModel : BaseViewModel
{
    
    private readonly IRestService _Service;
    private readonly IRoutingService _Routing;
    private readonly IVariables _Variables;
    private readonly IDialogService _DialogService;

    /// <summary>
    /// Either argument may be null, and a null is then resolved from the Splat locator. _Variables
    /// and _DialogService are resolved from the locator in every case.
    /// </summary>
    public EditInspectionViewModel(IRestService service, IRoutingService routing) : base(routing)
    {
        _Service = service ?? Locator.Current.GetService<IRestService>();
        _Routing = routing ?? Locator.Current.GetService<IRoutingService>();
        _Variables = Locator.Current.GetService<IVariables>();
        _DialogService = Locator.Current.GetService<IDialogService>();

        // Date is today at midnight and Time is the part of today that has passed, so Date + Time
        // is the moment of construction. At 14:30, Date is today 00:00 and Time is 14:30:00.
        // LoadJob later replaces only Date, so the save keeps this time of day.
        Date = DateTime.Now.Date;
        Time = DateTime.Now - Date;

        // The collections are created once and kept for the life of the view model. Loaders clear
        // and refill them rather than replace them, so bound views keep a valid reference.
        CompanyList = new ObservableCollection<DropDownListItem>();
        UDDDOneList = new ObservableCollection<DropDownListItem>();
        UDDDTwoList = new ObservableCollection<DropDownListItem>();

        FilterCustomerCommand = new Command(async () => await LoadCustomerList());
        AdminList = new ObservableCollection<DropDownListItem>();
        ProcoreCompanyList = new ObservableCollection<DropDownListItem>();
        ProcoreProjectList = new ObservableCollection<DropDownListItem>();
        PlanGridProjectList = new ObservableCollection<DropDownListItem>();

        // With showAvailable true, opening the RP panel goes straight to the available list when
        // nothing is selected yet.
        AddRPCommand      = new Command(async () => await ShowSelectedRPs(true));
        CreateInspectionCommand = new Command(async () => await CreateInspection());
        DeleteInspectionCommand = new Command(async () => await DeleteInspection());
        CancelInspectionCommand = new Command(async () => await CancelInspection());
        CurrentRPList = new ObservableCollection<CheckboxListItem>();
        CurrentSelectedRPList = new List<object>();
        AddMoreRPsCommand = new Command(async () => await AddMoreRPs());
        RemoveRPsCommand = new Command(async () => await RemoveRPs());
        AcceptCurrentRPsCommand = new Command(async () => await AcceptRPs());

        AvailableRPList = new ObservableCollection<CheckboxListItem>();
        AvailableSelectedRPList = new List<object>();

        RPSearchCommand = new Command(async () => await SearchRPs());
        RPSelectAllCommand = new Command(async () => await SelectAllRPs());
        AcceptNewRPsCommand = new Command(async () => await AcceptNewRPs());
    }
    
    /// <summary>
    /// Passes nulls so that every dependency comes from the locator.
    /// </summary>
    public EditInspectionViewModel() : this(null, null)
    {

    }

    /// <summary>
    /// True while OnPageAppearing runs. OnPropertyChanged checks it so that assigning SelectedAdmin
    /// during loading does not also start the admin-change reload. LoadAdmins and LoadJob load the
    /// projects directly instead.
    /// </summary>
    bool initialLoad;

    string _HeaderImg;
    public string HeaderImg
    {
        get => _HeaderImg;
        set => SetProperty(ref _HeaderImg, value);
    }
    bool _OnlineIsVisible = true;
    public bool OnlineIsVisible
    {
        get => _OnlineIsVisible;
        set => SetProperty(ref _OnlineIsVisible, value);
    }
    bool _MainStackIsVisible = true;
    public bool MainStackIsVisible
    {
        get => _MainStackIsVisible;
        set => SetProperty(ref _MainStackIsVisible, value);
    }
    bool _IsFullUser = true;
    public bool IsFullUser
    {
        get => _IsFullUser;
        set => SetProperty(ref _IsFullUser, value);
    }
    string _Company;
    public string Company
    {
        get => _Company;
        set => SetProperty(ref _Company, value);
    }
    string _Inspection;
    public string Inspection
    {
        get => _Inspection;
        set => SetProperty(ref _Inspection, value);
    }
    string _PlanName;
    public string PlanName
    {
        get => _PlanName;
        set => SetProperty(ref _PlanName, value);
    }
    bool _IsSitePlan = true;
    public bool IsSitePlan
    {
        get => _IsSitePlan;
        set => SetProperty(ref _IsSitePlan, value);
    }
    string _InspectionDate;
    public string InspectionDate
    {
        get => _InspectionDate;
        set => SetProperty(ref _InspectionDate, value);
    }
    string _InspectionName;
    public string InspectionName
    {
        get => _InspectionName;
        set => SetProperty(ref _InspectionName, value);
    }
    DateTime _Date;
    public DateTime Date
    {
        get => _Date;
        set => SetProperty(ref _Date, value);
    }
    TimeSpan _Time;
    public TimeSpan Time
    {
        get => _Time;
        set => SetProperty(ref _Time, value);
    }
    bool _CanFilterCustomers;
    public bool CanFilterCustomers
    {
        get => _CanFilterCustomers;
        set => SetProperty(ref _CanFilterCustomers, value);
    }
    /// <summary>
    /// An empty string here means "no filter" to LoadCustomerList.
    /// </summary>
    string _CustomerFilterText = "";
    public string CustomerFilterText
    {
        get => _CustomerFilterText;
        set => SetProperty(ref _CustomerFilterText, value);
    }
    public Command FilterCustomerCommand { get; }
    /// <summary>
    /// The job's customer id as text. UpdateInspection falls back to it when no company is
    /// selected, and "0" means there is nothing to fall back to.
    /// </summary>
    string CustomerId = "0";
    DropDownListItem _SelectedCompany;
    public DropDownListItem SelectedCompany
    {
        get => _SelectedCompany;
        set => SetProperty(ref _SelectedCompany, value);
    }
    public ObservableCollection<DropDownListItem> CompanyList { get; }
    /// <summary>
    /// Set only at save time, from SelectedCompany, with single quotes already doubled for the SQL
    /// literal. It is also stored into the session in that doubled form.
    /// </summary>
    string CustomerName = "";
    bool _UDDDOneIsVisible;
    public bool UDDDOneIsVisible
    {
        get => _UDDDOneIsVisible;
        set => SetProperty(ref _UDDDOneIsVisible, value);
    }
    bool _AccountSettings;
    public bool AccountSettings
    {
        get => _AccountSettings;
        set => SetProperty(ref _AccountSettings, value);
    }
    string _UDDDOneHeader;
    public string UDDDOneHeader
    {
        get => _UDDDOneHeader;
        set => SetProperty(ref _UDDDOneHeader, value);
    }
    DropDownListItem _SelectedUDDDOne;
    public DropDownListItem SelectedUDDDOne
    {
        get => _SelectedUDDDOne;
        set => SetProperty(ref _SelectedUDDDOne, value);
    }
    public ObservableCollection<DropDownListItem> UDDDOneList { get; }
    bool _UDDDTwoIsVisible;
    public bool UDDDTwoIsVisible
    {
        get => _UDDDTwoIsVisible;
        set => SetProperty(ref _UDDDTwoIsVisible, value);
    }
    string _UDDDTwoHeader;
    public string UDDDTwoHeader
    {
        get => _UDDDTwoHeader;
        set => SetProperty(ref _UDDDTwoHeader, value);
    }
    DropDownListItem _SelectedUDDDTwo;
    public DropDownListItem SelectedUDDDTwo
    {
        get => _SelectedUDDDTwo;
        set => SetProperty(ref _SelectedUDDDTwo, value);
    }
    public ObservableCollection<DropDownListItem> UDDDTwoList { get; }
    string _DivisionHeader = "";
    public string DivisionHeader
    {
        get => _DivisionHeader;
        set => SetProperty(ref _DivisionHeader, value);
    }
    string _Division = "";
    public string Division
    {
        get => _Division;
        set => SetProperty(ref _Division, value);
    }
    string _LocationHeader = "";
    public string LocationHeader
    {
        get => _LocationHeader;
        set => SetProperty(ref _LocationHeader, value);
    }
    string _Location = "";
    public string Location
    {
        get => _Location;
        set => SetProperty(ref _Location, value);
    }
    string _ContactHeader = "";
    public string ContactHeader
    {
        get => _ContactHeader;
        set => SetProperty(ref _ContactHeader, value);
    }
    string _Contact = "";
    public string Contact
    {
        get => _Contact;
        set => SetProperty(ref _Contact, value);
    }
    string _PositionTitleHeader = "";
    public string PositionTitleHeader
    {
        get => _PositionTitleHeader;
        set => SetProperty(ref _PositionTitleHeader, value);
    }
    string _PositionTitle = "";
    public string PositionTitle
    {
        get => _PositionTitle;
        set => SetProperty(ref _PositionTitle, value);
    }
    string _ContractorHeader = "";
    public string ContractorHeader
    {
        get => _ContractorHeader;
        set => SetProperty(ref _ContractorHeader, value);
    }
    string _Contractor = "";
    public string Contractor
    {
        get => _Contractor;
        set => SetProperty(ref _Contractor, value);
    }
    bool _UDFOneIsVisible;
    public bool UDFOneIsVisible
    {
        get => _UDFOneIsVisible;
        set => SetProperty(ref _UDFOneIsVisible, value);
    }
    string _UDFOne = "";
    public string UDFOne
    {
        get => _UDFOne;
        set => SetProperty(ref _UDFOne, value);
    }
    string _UDFOneHeader;
    public string UDFOneHeader
    {
        get => _UDFOneHeader;
        set => SetProperty(ref _UDFOneHeader, value);
    }
    bool _UDFTwoIsVisible;
    public bool UDFTwoIsVisible
    {
        get => _UDFTwoIsVisible;
        set => SetProperty(ref _UDFTwoIsVisible, value);
    }
    string _UDFTwo = "";
    public string UDFTwo
    {
        get => _UDFTwo;
        set => SetProperty(ref _UDFTwo, value);
    }
    string _UDFTwoHeader;
    public string UDFTwoHeader
    {
        get => _UDFTwoHeader;
        set => SetProperty(ref _UDFTwoHeader, value);
    }
    bool _UDFThreeIsVisible;
    public bool UDFThreeIsVisible
    {
        get => _UDFThreeIsVisible;
        set => SetProperty(ref _UDFThreeIsVisible, value);
    }
    string _UDFThree = "";
    public string UDFThree
    {
        get => _UDFThree;
        set => SetProperty(ref _UDFThree, value);
    }
    string _UDFThreeHeader;
    public string UDFThreeHeader
    {
        get => _UDFThreeHeader;
        set => SetProperty(ref _UDFThreeHeader, value);
    }
    string _DescOfWork = "";
    public string DescOfWork
    {
        get => _DescOfWork;
        set => SetProperty(ref _DescOfWork, value);
    }
    string _DescOfWorkHeader;
    public string DescOfWorkHeader
    {
        get => _DescOfWorkHeader;
        set => SetProperty(ref _DescOfWorkHeader, value);
    }
    string _EmployeesOnSite = "";
    public string EmployeesOnSite
    {
        get => _EmployeesOnSite;
        set => SetProperty(ref _EmployeesOnSite, value);
    }
    string _ContractorsOnSite = "";
    public string ContractorsOnSite
    {
        get => _ContractorsOnSite;
        set => SetProperty(ref _ContractorsOnSite, value);
    }
    string _ClosingComments = "";
    public string ClosingComments
    {
        get => _ClosingComments;
        set => SetProperty(ref _ClosingComments, value);
    }
    bool _ShowRPs;
    public bool ShowRPs
    {
        get => _ShowRPs;
        set => SetProperty(ref _ShowRPs, value);
    }
    public Command AddRPCommand { get; }
    /// <summary>
    /// LoadJob and AcceptRPs replace this with a count followed by the selected-parties resource
    /// text. Three checked parties give "3 " + BtnRPsSelected.
    /// </summary>
    string _AddRPText = AppResources.BtnAddResponsibleParties;
    public string AddRPText
    {
        get => _AddRPText;
        set => SetProperty(ref _AddRPText, value);
    }
    /// <summary>
    /// Copied from the account settings. LoadRPs tests it only against "N": "N" excludes parties
    /// listed for the customer in the excludes table, and any other value restricts the list to the
    /// includes table.
    /// </summary>
    string subContractorInclude = "N";
    bool _AdminIsVisible;
    public bool AdminIsVisible
    {
        get => _AdminIsVisible;
        set => SetProperty(ref _AdminIsVisible, value);
    }
    bool _ProcoreIsVisible;
    public bool ProcoreIsVisible
    {
        get => _ProcoreIsVisible;
        set => SetProperty(ref _ProcoreIsVisible, value);
    }
    bool _PlanGridIsVisible;
    public bool PlanGridIsVisible
    {
        get => _PlanGridIsVisible;
        set => SetProperty(ref _PlanGridIsVisible, value);
    }
    string _AdminHeader;
    public string AdminHeader
    {
        get => _AdminHeader;
        set => SetProperty(ref _AdminHeader, value);
    }
    DropDownListItem _SelectedAdmin;
    public DropDownListItem SelectedAdmin
    {
        get => _SelectedAdmin;
        set => SetProperty(ref _SelectedAdmin, value);
    }
    public ObservableCollection<DropDownListItem> AdminList { get; }
    string _ProcoreCompanyHeader;
    public string ProcoreCompanyHeader
    {
        get => _ProcoreCompanyHeader;
        set => SetProperty(ref _ProcoreCompanyHeader, value);
    }
    /// <summary>
    /// The company id taken from the fourth '~' part of the job's stored project string.
    /// LoadProcoreCompanies preselects it when it is non-empty and otherwise takes the first
    /// company.
    /// </summary>
    string _SelProcoreCompany = "";
    public string SelProcoreCompany
    {
        get => _SelProcoreCompany;
        set => SetProperty(ref _SelProcoreCompany, value);
    }
    DropDownListItem _SelectedProcoreCompany;
    public DropDownListItem SelectedProcoreCompany
    {
        get => _SelectedProcoreCompany;
        set => SetProperty(ref _SelectedProcoreCompany, value);
    }
    public ObservableCollection<DropDownListItem> ProcoreCompanyList { get; }
    string _ProcoreProjectHeader;
    public string ProcoreProjectHeader
    {
        get => _ProcoreProjectHeader;
        set => SetProperty(ref _ProcoreProjectHeader, value);
    }
    /// <summary>
    /// The project id taken from the second '~' part of the stored project string. Both project
    /// loaders use it to reselect a matching entry after they refill.
    /// </summary>
    string _SelectedProject = "";
    public string SelectedProject
    {
        get => _SelectedProject;
        set => SetProperty(ref _SelectedProject, value);
    }
    DropDownListItem _SelectedProcoreProject;
    public DropDownListItem SelectedProcoreProject
    {
        get => _SelectedProcoreProject;
        set => SetProperty(ref _SelectedProcoreProject, value);
    }
    public ObservableCollection<DropDownListItem> ProcoreProjectList { get; }
    string _PlanGridProjectHeader;
    public string PlanGridProjectHeader
    {
        get => _PlanGridProjectHeader;
        set => SetProperty(ref _PlanGridProjectHeader, value);
    }
    DropDownListItem _SelectedPlanGridProject;
    public DropDownListItem SelectedPlanGridProject
    {
        get => _SelectedPlanGridProject;
        set => SetProperty(ref _SelectedPlanGridProject, value);
    }
    public ObservableCollection<DropDownListItem> PlanGridProjectList { get; }
    public Command CreateInspectionCommand { get; }
    public Command DeleteInspectionCommand { get; }
    public Command CancelInspectionCommand { get; }
    bool _DeleteIsVisible = true;
    public bool DeleteIsVisible
    {
        get => _DeleteIsVisible;
        set => SetProperty(ref _DeleteIsVisible, value);
    }
    /// <summary>
    /// The stored project string. It is "adminId~projectId~projectText" in the usePlanGrid case and
    /// adds "~companyId~companyText" in the useProcore case. LoadJob reads it, and UpdateInspection
    /// rebuilds it or sends the loaded value unchanged.
    /// </summary>
    string PlanGridProject = "";
    /// <summary>
    /// Head counts as SQL text: "null" when the field is empty, otherwise the digits. They are
    /// spliced unquoted into the jobcomments update so that an empty field writes NULL.
    /// </summary>
    string EEs = "null";
    string cons = "null";
    string defaultInputMode = "";
    string defaultReportType = "";
    /// <summary>
    /// Copied from the loaded job. It is written back unchanged both to the server and to the local
    /// row.
    /// </summary>
    string reportType = "";
    /// <summary>
    /// Both flags are set by LoadAdmins from the admin records. "Y" selects which pickers, loaders
    /// and project-string layout are used.
    /// </summary>
    string usePlanGrid = "N";
    string useProcore = "N";
    string AdHocInspectionTypeValue = "";
    string AdHocChecklistValue = "";
    bool _RPStackOneIsVisible;
    public bool RPStackOneIsVisible
    {
        get => _RPStackOneIsVisible;
        set => SetProperty(ref _RPStackOneIsVisible, value);
    }
    public Command AddMoreRPsCommand { get; }
    public Command RemoveRPsCommand { get; }
    public ObservableCollection<CheckboxListItem> CurrentRPList { get; }
    public IList<object> CurrentSelectedRPList { get; }
    public Command AcceptCurrentRPsCommand { get; }
    /// <summary>
    /// The working RP selection, in the form "id~label^id~label", for example "12~A^40~B". LoadJob
    /// seeds it from the session, the panels edit it, and saving posts and stores it.
    /// </summary>
    string SelectedSubContractorList = "";
    bool _RPStackTwoIsVisible;
    public bool RPStackTwoIsVisible
    {
        get => _RPStackTwoIsVisible;
        set => SetProperty(ref _RPStackTwoIsVisible, value);
    }
    string _RPSearch;
    public string RPSearch
    {
        get => _RPSearch;
        set => SetProperty(ref _RPSearch, value);
    }
    /// <summary>
    /// Also serves as toggle state: SelectAllRPs compares it with BtnSelectAll to decide whether
    /// the next press selects or clears.
    /// </summary>
    string _RPSelectAllRemoveAllText = AppResources.BtnSelectAll;
    public string RPSelectAllRemoveAllText
    {
        get => _RPSelectAllRemoveAllText;
        set => SetProperty(ref _RPSelectAllRemoveAllText, value);
    }
    public ObservableCollection<CheckboxListItem> AvailableRPList { get; }
    public IList<object> AvailableSelectedRPList { get; }
    public Command RPSearchCommand { get; }
    public Command RPSelectAllCommand { get; }
    public Command AcceptNewRPsCommand { get; }
    
    /// <summary>
    /// The order matters. Account settings fill the drop-down lists and subContractorInclude. The
    /// company list comes next. LoadAdmins, when online, sets the integration flags and AdminList.
    /// LoadJob then matches the job's stored values against lists that are already filled. Any
    /// exception only clears IsBusy and leaves whatever was loaded so far.
    /// </summary>
    protected override async Task OnPageAppearing()
    {
        try
        {
            IsBusy = true;
            initialLoad = true;
            // Each header line is the localized label, ": ", and the value held in the shared
            // session.
            Company = AppResources.LblCompany + ": " + _Variables.CurrentCompany;
            Inspection = AppResources.LblInspectionName + ": " + _Variables.CurrentJobName;
            InspectionDate = AppResources.LblInspDate + ": " + _Variables.DueDate;
            PlanName = AppResources.LblSitePlan + ": " + _Variables.CurrentPlanName;
            InspectionName = _Variables.CurrentJobName;
            await LoadAccountSettings();
            await LoadCustomerList();

            // The site plan line shows only when the session has a plan name and the selected app
            // is Apps.EHS.
            if (_Variables.CurrentPlanName != "" && _Variables.SelectedApp == (int)Apps.EHS)
            {
                IsSitePlan = true;
            }
            else
            {
                IsSitePlan = false;
            }

            if (_Variables.UserType == "f")
            {
                IsFullUser = true;
            }
            else
            {
                IsFullUser = false;
            }

            // For any app other than Apps.EHS, JobStat picks the header image and visibility, and
            // admins are fetched only when the job is online. For Apps.EHS these keep their
            // defaults and no admin call is made.
            if (_Variables.SelectedApp != (int)Apps.EHS)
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

            // Delete is offered only to user type "f" on an online job, because DeleteInspection
            // always goes through the server.
            if (_Variables.UserType == "f" && _Variables.JobStat == "online")
            {
                DeleteIsVisible = true;
            }
            else
            {
                DeleteIsVisible = false;
            }
            // LoadJob runs after the lists it matches against are filled. ShouldShowRPs then
            // decides from the local table whether the RP button appears.
            await LoadJob();
            await ShouldShowRPs();
            initialLoad = false;
            IsBusy = false;
        }
        catch (Exception ex)
        {

            IsBusy = false;
        }


    }

    /// <summary>
    /// Runs after every property change, after the base notification. It is async void so it can
    /// await the loaders. A change to SelectedAdmin outside the initial load reloads whichever
    /// project source is active. A change to SelectedProcoreCompany loads that company's projects,
    /// and this branch is not held back by initialLoad, so company preselection during loading also
    /// chains into a project load.
    /// </summary>
    protected override async void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
    {
        base.OnPropertyChanged(propertyName);

        if (propertyName == "SelectedAdmin" && initialLoad == false)
        {

            IsBusy = true;
            // If both flags were "Y", only the usePlanGrid branch runs here because of the
            // else-if.
            if (usePlanGrid == "Y")
            {
                await LoadPlanGridProjects();
            }
            else if (useProcore == "Y")
            {
                await LoadProcoreCompanies();
            }
            IsBusy = false;

        }
        else if (propertyName == "SelectedProcoreCompany")
        {
            IsBusy = true;
            // A null company, such as when FirstOrDefault finds no match, starts no web call and
            // leaves the project list as it was.
            if (SelectedProcoreCompany != null)
            {
                await LoadProcoreProjects();
            }
            IsBusy = false;
        }
    }

    /// <summary>
    /// Reads every row of accountSettings. With no rows, only AccountSettings becomes false and
    /// every header and visibility flag keeps its default. With several rows, each row overwrites
    /// the headers and flags, so the last row decides them. The two drop-down lists, however,
    /// collect entries from every row.
    /// </summary>
    private async Task LoadAccountSettings()
    {
        var accountSettings = await App.Database.QueryAccountSettingsTable("SELECT * FROM accountSettings");
        DropDownListItem item = new DropDownListItem();
        if (accountSettings.Count == 0)
        {
            AccountSettings = false;
        }
        else
        {
            AccountSettings = true;
            foreach (var setting in accountSettings)
            {
                // For the two drop-down headers, "Undefined" counts as unset. The three text-field
                // headers below treat only null or empty as unset.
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

                if (setting.fOne != "" && setting.fOne != null)
                {
                    // If the setting contains this English label, the localized resource is shown
                    // instead. Any other text is shown as given.
                    UDFOneHeader = setting.fOne.Contains("Project Manager") ? AppResources.DdlProjectManager : setting.fOne;
                    UDFOneIsVisible = true;
                }
                else
                {
                    UDFOneIsVisible = false;
                }

                if (setting.fTwo != "" && setting.fTwo != null)
                {
                    UDFTwoHeader = setting.fTwo.Contains("Dept. Manager") ? AppResources.DdlDeptManager : setting.fTwo;
                    UDFTwoIsVisible = true;
                }
                else
                {
                    UDFTwoIsVisible = false;
                }

                if (setting.fThree != "" && setting.fThree != null)
                {
                    UDFThreeHeader = setting.fThree.Contains("Constr. Manager") ? AppResources.DdlConstrManager : setting.fThree;
                    UDFThreeIsVisible = true;
                }
                else
                {
                    UDFThreeIsVisible = false;
                }

                // Entries are split on '~', and each entry is either "value" or "value^flag". A
                // flag of exactly "N" drops the entry, and any other flag or no flag keeps it. For
                // example, "A^Y~B^N~C" yields A and C.
                if (setting.mov != "")
                {
                    foreach (var element in setting.mov.Split('~'))
                    {
                        item = new DropDownListItem();
                        int isActive = 1;
                        if (element.IndexOf("^") > -1)
                        {
                            item.Value = element.Split('^')[0];
                            if (element.Split('^')[1] == "N")
                            {
                                isActive = 0;
                            }
                        }
                        else
                        {
                            item.Value = element;
                        }
                        if (isActive == 1)
                        {
                            // Text is the value, except that "*None*" shows the localized none
                            // label in non-English languages. Value stays "*None*", so stored
                            // selections still match by Value.
                            item.Text = item.Value;
                            if(item.Text == "*None*" && !_Variables.IsEnglish())
                            {
                                item.Text = AppResources.DdlItemNone;
                            }
                            UDDDOneList.Add(item);
                        }
                    }
                }

                // Parsed the same way, filling the second drop-down list.
                if (setting.mtv != "")
                {
                    foreach (var element in setting.mtv.Split('~'))
                    {
                        item = new DropDownListItem();
                        int isActive = 1;
                        if (element.IndexOf("^") > -1)
                        {
                            item.Value = element.Split('^')[0];
                            if (element.Split('^')[1] == "N")
                            {
                                isActive = 0;
                            }
                        }
                        else
                        {
                            item.Value = element;
                        }
                        if (isActive == 1)
                        {
                            item.Text = item.Value;
                            if (item.Text == "*None*" && !_Variables.IsEnglish())
                            {
                                item.Text = AppResources.DdlItemNone;
                            }
                            UDDDTwoList.Add(item);
                        }
                    }
                }

                // A flag of exactly "True" prefixes its label with an asterisk, for example "*" +
                // the division label. Any other value leaves the plain label.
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
                    PositionTitleHeader = "*" +  AppResources.LblPositionTitle;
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
                if(setting.rdesc == "True")
                {
                    DescOfWorkHeader = "*" + AppResources.LblDescriptionScopeWork;
                }
                else
                {
                    DescOfWorkHeader = AppResources.LblDescriptionScopeWork;
                }
                // Customer filtering is enabled only by exactly "Y".
                if(setting.cgf == "Y")
                {
                    CanFilterCustomers = true;
                }
                else
                {
                    CanFilterCustomers = false;
                }
                // Copied as-is, and LoadRPs compares it only with "N".
                subContractorInclude = setting.sci;
            }
        }
    }

    /// <summary>
    /// First rebuilds CurrentRPList from the session RP string. Each non-empty '^' entry is split
    /// on '~' into a value and a label and added as checked. The method then sets the count label
    /// and fills the form from the server or from the local rows.
    /// </summary>
    private async Task LoadJob()
    {
        SelectedSubContractorList = _Variables.CurrentSubContractors;
        string[] subElements;
        if (SelectedSubContractorList != "")
        {
            foreach (var element in SelectedSubContractorList.Split('^'))
            {
                if (element != "")
                {
                    subElements = element.Split('~');
                    CurrentRPList.Add(new CheckboxListItem()
                    {
                        Color = CheckboxColor.Default,
                        Value = subElements[0],
                        Label = subElements[1],
                        IsChecked = true
                    });
                }
            }
        }
        // For "5~X^9~Y", two checked items are added and the label reads "2 " + BtnRPsSelected.
        int rpSelectedCount = CurrentRPList.Count;
        AddRPText = rpSelectedCount.ToString() + " " + AppResources.BtnRPsSelected;

        // A null result means the fetch failed and its error dialog has already shown. The method
        // then returns with only the RP section filled.
        if(_Variables.JobStat == "online")
        {
			var job = await TryToGetJob();

			if(job == null)
            {
                return;
            }

			// Each returned record overwrites the fields, so with several records the last one
			// wins. Pickers are matched by Value against lists loaded earlier, and FirstOrDefault
			// leaves a picker empty when there is no match.
			foreach (var item in job)
			{
                reportType = item.rt;
                CustomerId = item.cu;
				SelectedCompany = CompanyList.FirstOrDefault(x => x.Value == item.cu);
                InspectionName = item.n;
                // .Date drops any time of day, so the time used at save still comes from the
                // constructor.
                Date = ParseDueDate(item.dd).Date;
                Location = item.l;
                Division = item.dv;
                Contact = item.c;
                PositionTitle = item.p;
                Contractor = item.g;
                UDFOne = item.pm;
                UDFTwo =item.dm;
                UDFThree = item.cm;
                DescOfWork = item.d;
                SelectedUDDDOne = UDDDOneList.FirstOrDefault(x => x.Value == item.m1);
                SelectedUDDDTwo = UDDDTwoList.FirstOrDefault(x => x.Value == item.m2);
                ClosingComments = item.cc;
                // An empty count from the server becomes the SQL text "null" in EEs, while the
                // field itself shows empty.
                if(item.ne == "")
                {
                    EEs = "null";
                    EmployeesOnSite = "";
                }
                else
                {
                    EEs = item.ne;
                    EmployeesOnSite = item.ne;
				}
                if(item.nc == "")
                {
                    cons = "null";
                    ContractorsOnSite = "";
                }
                else
                {
                    cons = item.nc;
                    ContractorsOnSite = item.nc;
                }
                PlanGridProject = item.pgp;
                // The stored string is split on '~'. Part 0 is the admin id and part 1 the project
                // id, and in the useProcore case part 3 is the company id. For "7~p1~Name~c3~Co",
                // these are admin 7, project p1 and company c3. SelectedAdmin is set while
                // initialLoad is true, so no reload starts from it, and the companies are reloaded
                // explicitly below.
                if(PlanGridProject !="")
                {
                    string[] planGridProjectParts = PlanGridProject.Split('~');
                    if(usePlanGrid == "Y")
                    {
						SelectedProject = planGridProjectParts[1];
                        SelectedAdmin = AdminList.FirstOrDefault(x => x.Value == planGridProjectParts[0]);
					}
                    if(useProcore == "Y")
                    {
                        SelProcoreCompany = planGridProjectParts[3];
                        SelectedProject = planGridProjectParts[1];
                        // A project is preselected here only if the earlier admin load already
                        // filled ProcoreProjectList. LoadProcoreProjects repeats the same match
                        // whenever it refills.
                        if(SelectedProject != "" && ProcoreProjectList.Count > 0)
                        {
                            SelectedProcoreProject = ProcoreProjectList.FirstOrDefault(x => x.Value == SelectedProject);
                        }
                        SelectedAdmin = AdminList.FirstOrDefault(x => x.Value == planGridProjectParts[0]);
                        // With SelProcoreCompany now set, this reload preselects the job's
                        // company, and that assignment triggers the project load through
                        // OnPropertyChanged.
                        await LoadProcoreCompanies();
					}
                }
			}
        }
        else
        {
			// The job id is passed as a query parameter, not concatenated. Offline, the stored
			// project string is kept but not split, so no admin or project is preselected.
			var job = await App.Database.QueryJobsTable("SELECT * FROM jobs WHERE j = ?", _Variables.CurrentJobId.ToString());
            foreach (var item in job)
            {
                reportType = item.r;
                CustomerId = item.ci.ToString();
                SelectedCompany = CompanyList.FirstOrDefault(x => x.Value == item.ci.ToString());
                InspectionName = item.n;
                Date = ParseDueDate(item.dd).Date;
                Location = item.l;
                Division = item.dv;
                Contact = item.c;
                PositionTitle = item.p;
                Contractor = item.g;
                DescOfWork = item.d;
                PlanGridProject = item.pgp;
            }

            // The comments row supplies the free-text fields, both head counts and the two
            // drop-down values, matched against the drop-down lists by Value.
            var jobComments = await App.Database.QueryJobsCommentsTable("SELECT * FROM jobcomments WHERE j = ?", _Variables.CurrentJobId.ToString());
            foreach (var item in jobComments)
            {
                UDFOne= item.pm;
                UDFTwo = item.dm;
                UDFThree = item.cm;
                ClosingComments = item.cc;
                EEs = item.ne.ToString();
                cons = item.nc.ToString();
                EmployeesOnSite = item.ne.ToString();
                ContractorsOnSite = item.nc.ToString();
                SelectedUDDDOne = UDDDOneList.FirstOrDefault(x => x.Value == item.mo);
                SelectedUDDDTwo = UDDDTwoList.FirstOrDefault(x => x.Value == item.mt);
            }
        }

    }
    /// <summary>
    /// Clears and refills CompanyList from the local company table. An empty filter loads every
    /// row. Otherwise the name must contain the filter, which is wrapped in '%' for LIKE, so "ab"
    /// becomes "%ab%". Names are HTML-decoded for display, and values are the ids as text.
    /// Refilling does not reset SelectedCompany.
    /// </summary>
    private async Task LoadCustomerList()
    {
        CompanyList.Clear();

        List<company> companyData;

        if(CustomerFilterText == "")
        {
            companyData = await App.Database.QueryCompanyTable("SELECT * FROM company");
        }
        else
        {
            companyData = await App.Database.QueryCompanyTable("SELECT * FROM company WHERE n LIKE ?", "%" + CustomerFilterText + "%");
        }

        DropDownListItem item = new DropDownListItem();

        foreach (var element in companyData)
        {
            item = new DropDownListItem();
            item.Value = element.i.ToString();
            item.Text = WebUtility.HtmlDecode(element.n);
            CompanyList.Add(item);
        }
    }

    /// <summary>
    /// Hides all three integration sections and clears the admins, then fetches admins only when
    /// the job is online. A null result, from a failed fetch whose dialog has already shown, leaves
    /// the sections hidden and both flags unchanged.
    /// </summary>
    private async Task LoadAdmins()
    {
        AdminIsVisible = false;
        ProcoreIsVisible = false;
        PlanGridIsVisible = false;

        if(AdminList.Count > 0)
        {
            AdminList.Clear();
        }

        if (_Variables.JobStat == "online")
        {
			List<SafetyInspection.Models.admin> adminData = await TryToGetPlangridAdmins();

            if(adminData == null)
            {
                return;
            }

            // Both flags are reset to "N" and then taken from each admin in turn, so the last
            // admin decides. An empty list leaves both as "N".
            usePlanGrid = "N";
            useProcore = "N";

            if (adminData != null)
            {
                foreach (var element in adminData)
                {
                    DropDownListItem item = new DropDownListItem();
                    item.Value = element.i;
                    item.Text = element.n;
                    AdminList.Add(item);
                    usePlanGrid = element.usePlanGrid;
                    useProcore = element.useProcore;
                }
                // && binds tighter than ||. The admin picker therefore shows when there is more
                // than one admin and usePlanGrid is "Y", or whenever useProcore is "Y", even with
                // a single admin. If both flags are "Y", the second assignment decides the header.
                if (adminData.Count > 1 && usePlanGrid == "Y" || useProcore == "Y")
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
                // A project section needs at least one admin.
                if (adminData.Count >= 1 && usePlanGrid == "Y")
                {
                    PlanGridIsVisible = true;
                }
                if (adminData.Count >= 1 && useProcore == "Y")
                {
                    ProcoreIsVisible = true;
                }

                // The first admin is selected. Because this runs during page load,
                // OnPropertyChanged skips its reload, and the matching project loader is called
                // directly below.
                SelectedAdmin = AdminList.FirstOrDefault();
                if (usePlanGrid == "Y")
                {
                    await LoadPlanGridProjects();
                }
                if (useProcore == "Y")
                {
                    await LoadProcoreCompanies();
                }
            }
		}
        
	}

    /// <summary>
    /// Clears the company list and, when an admin is selected, fetches that admin's companies. It
    /// then preselects the job's company when SelProcoreCompany is set, or the first company
    /// otherwise. A non-null selection loads its projects through OnPropertyChanged. A null fetch
    /// result leaves the list empty and the previous selection untouched.
    /// </summary>
    private async Task LoadProcoreCompanies()
    {
        if (ProcoreCompanyList.Count > 0)
        {
            ProcoreCompanyList.Clear();
        }
        if(SelectedAdmin != null)
        {
			List<SafetyInspection.Models.planGridProject> procoreCompanies = await TryToGetProcoreCompanies();
			if (procoreCompanies != null)
			{
				foreach (var element in procoreCompanies)
				{
					DropDownListItem item = new DropDownListItem();
					item.Value = element.i;
					item.Text = element.n;
					ProcoreCompanyList.Add(item);
				}
                if(SelProcoreCompany != "")
                {
                    SelectedProcoreCompany = ProcoreCompanyList.FirstOrDefault(x => x.Value == SelProcoreCompany);
                }
                else
                {
                    SelectedProcoreCompany = ProcoreCompanyList.FirstOrDefault();
                }
				
			}
		}
    }

    /// <summary>
    /// Needs both an admin and a company. After refilling, it reselects the job's project by id
    /// when SelectedProject is set. Otherwise it leaves SelectedProcoreProject as it was.
    /// </summary>
    private async Task LoadProcoreProjects()
    {
        if(ProcoreProjectList.Count > 0)
        {
            ProcoreProjectList.Clear();
        }
        if(SelectedAdmin != null && SelectedProcoreCompany != null)
        {
			List<SafetyInspection.Models.planGridProject> procoreProjects = await TryToGetProcoreProjects();
			if (procoreProjects != null)
			{
				foreach (var element in procoreProjects)
				{
					DropDownListItem item = new DropDownListItem();
					item.Value = element.i;
					item.Text = element.n;
					ProcoreProjectList.Add(item);
				}
                if(SelectedProject != "")
                {
                    SelectedProcoreProject = ProcoreProjectList.FirstOrDefault(x => x.Value == SelectedProject);
                }
				
			}
		}
        
    }

    /// <summary>
    /// Refills the project list for the selected admin and reselects the job's project by id when
    /// SelectedProject is set.
    /// </summary>
    private async Task LoadPlanGridProjects()
    {
        if(PlanGridProjectList.Count > 0)
        {
            PlanGridProjectList.Clear();
        }

        if(SelectedAdmin != null)
        {
			List<SafetyInspection.Models.planGridProject> planGridProjects = await TryToGetPlanGridProjects();
			if (planGridProjects != null)
			{
				foreach (var element in planGridProjects)
				{
					DropDownListItem item = new DropDownListItem();
					item.Value = element.i;
					item.Text = element.n;
					PlanGridProjectList.Add(item);
				}
                if(SelectedProject != "")
                {
                    SelectedPlanGridProject = PlanGridProjectList.FirstOrDefault(x => x.Value == SelectedProject);
                }
				
			}
		}
        
    }
    /// <summary>
    /// Saves the edits to the current job through UpdateInspection, with the busy flag held for the
    /// whole save.
    /// </summary>
    private async Task CreateInspection()
    {
        IsBusy = true;
        await UpdateInspection();
        IsBusy = false;
    }

    /// <summary>
    /// Asks for confirmation and then calls the server. A null reply means the failure has already
    /// been reported. Any reply containing "ok", in any case, counts as success: the session's
    /// current-job values are reset, with job id "-999", and a home page is pushed. Any other reply
    /// leaves everything as it was, with no message.
    /// </summary>
    private async Task DeleteInspection()
    {
        var result = await Application.Current.MainPage.DisplayAlert(AppResources.DeleteInpsConfirmationTitle, AppResources.DeleteInpsConfirmationMsg
                                                                 , AppResources.BtnDelete, AppResources.BtnCancel);
        if (result)
        {
            string deleteResponse = await TryToDeleteJob();

            if(deleteResponse == null)
            {
                return;
            }

            if(deleteResponse.ToLower().IndexOf("ok") >= 0)
            {
                _Variables.CurrentJobId = "-999";
                _Variables.CurrentJobName = "";
                _Variables.CurrentCompany = "";
                _Variables.CurrentLocation = "";
                _Variables.CurrentJobMode = "";
                _Variables.CurrentJobType = 0;
                _Variables.PerpetualJob = "";
                _Variables.DueDate = "";
                await GoToHomePage();
            }
        }

    }

    /// <summary>
    /// Pushes a new HomePage onto the main page's navigation stack, unlike CancelInspection, which
    /// routes through Shell.
    /// </summary>
    private async Task GoToHomePage()
    {
        await Application.Current.MainPage.Navigation.PushAsync(new Views.HomePage());
    }

    /// <summary>
    /// After confirmation, routes to the home route without saving any edits.
    /// </summary>
    private async Task CancelInspection()
    {
        var result = await Application.Current.MainPage.DisplayAlert(AppResources.InspectionAlertTitle, AppResources.CancelInspectionMsg,
                                                                 AppResources.BtnOkay, AppResources.BtnCancel);
        if (result)
        {
            await Shell.Current.GoToAsync("//home");
            
        }
    }

    /// <summary>
    /// Hides the back button and the main form and shows the first RP panel. It rebuilds
    /// CurrentRPList, all checked, from the selection string and skips empty entries. When the
    /// selection is empty and showAvailable is true, it opens the available list directly.
    /// AcceptNewRPs passes false, so an empty result still shows the first panel.
    /// </summary>
    private async Task ShowSelectedRPs(bool showAvailable)
    {
        NavigationPage.SetHasBackButton(Application.Current.MainPage, false);
        MainStackIsVisible = false;
        RPStackOneIsVisible = true;
        RPStackTwoIsVisible = false;
        CurrentRPList.Clear();
        if (SelectedSubContractorList != "")
        {
            foreach (var line in SelectedSubContractorList.Split('^'))
            {
                if(line!="")
                {
                    string[] elements = line.Split('~');
                    CurrentRPList.Add(new CheckboxListItem()
                    {
                        Color = CheckboxColor.Default,
                        Value = elements[0],
                        Label = elements[1],
                        IsChecked = true
                    });
                }
            }
        }
        else
        {
            if(showAvailable)
            {
                await AddMoreRPs();
            }
        }
    }

    /// <summary>
    /// Shows the second panel and loads available parties with an empty search, which caps the list
    /// at 50 rows, all unchecked.
    /// </summary>
    private async Task AddMoreRPs()
    {
        NavigationPage.SetHasBackButton(Application.Current.MainPage, false);
        MainStackIsVisible = false;
        RPStackOneIsVisible = false;
        RPStackTwoIsVisible = true;
        await LoadRPs("", false);
    }

    /// <summary>
    /// After confirmation, clears the entire selection and the list. The count label changes only
    /// when AcceptRPs runs.
    /// </summary>
    private async Task RemoveRPs()
    {
        bool result = await Application.Current.MainPage.DisplayAlert(AppResources.InspectionAlertTitle, AppResources.RemoveRPsMsg
                                                                 , AppResources.BtnRemove, AppResources.BtnCancel);
        if(result)
        {
            SelectedSubContractorList = "";
            CurrentRPList.Clear();
        }
    }

    /// <summary>
    /// Returns to the main form and merges checkbox states into the selection string. A checked
    /// item is appended if absent, and an unchecked one is removed. Presence is tested both with a
    /// leading '^' and bare, so the first entry, which has no separator, is found as well. Only the
    /// count label is updated here, not the session.
    /// </summary>
    private async Task AcceptRPs()
    {
        MainStackIsVisible = true;
        RPStackOneIsVisible = false;
        RPStackTwoIsVisible = false;

        foreach (CheckboxListItem listItem in CurrentRPList)
        {
            if(listItem.IsChecked == true)
            {
                if(SelectedSubContractorList.IndexOf("^" + listItem.Value + "~" + listItem.Label) < 0 && SelectedSubContractorList.IndexOf(listItem.Value + "~" + listItem.Label) < 0)
                {
                    if(SelectedSubContractorList == "")
                    {
                        SelectedSubContractorList = listItem.Value + "~" + listItem.Label;
                    }
                    else
                    {
                        // For the selection "5~X", checking "9~Y" gives "5~X^9~Y".
                        SelectedSubContractorList = SelectedSubContractorList + "^" + listItem.Value + "~" + listItem.Label;
                    }
                }
            }
            else
            {
                if(SelectedSubContractorList.IndexOf("^" + listItem.Value + "~" + listItem.Label) >= 0 || SelectedSubContractorList.IndexOf(listItem.Value + "~" + listItem.Label) >= 0)
                {
                    // Both Replace calls run. The first removes a later entry together with its
                    // separator, and the second catches the first entry. Removing "5~X" from
                    // "5~X^9~Y" leaves "^9~Y", and the loaders skip the empty piece that Split
                    // then produces.
                    SelectedSubContractorList = SelectedSubContractorList.Replace("^" + listItem.Value + "~" + listItem.Label, "");
                    SelectedSubContractorList = SelectedSubContractorList.Replace(listItem.Value + "~" + listItem.Label, "");
                }
            }
        }

        // Counts checked items in CurrentRPList, not entries in the string.
        int checkedCount = 0;
        foreach(CheckboxListItem listItem in CurrentRPList)
        {
            if(listItem.IsChecked == true)
            {
                checkedCount++;
            }
        }
        AddRPText = checkedCount.ToString() + " " + AppResources.BtnRPsSelected;
    }

    /// <summary>
    /// A non-empty search raises the limit to 1000. A null RPSearch also takes the 1000-row path,
    /// and because "%" + null + "%" is "%%" it matches every name.
    /// </summary>
    private async Task SearchRPs()
    {
        await LoadRPs(RPSearch, false);
    }

    /// <summary>
    /// The first press reloads with every row checked and switches the button to remove-all. The
    /// next press reloads with every row unchecked. Each reload discards any checkbox changes made
    /// by hand.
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

    /// <summary>
    /// The RP button shows when the local responsibleParties table has at least one row.
    /// </summary>
    private async Task ShouldShowRPs()
    {
        var rpList = await App.Database.QueryRPTable("SELECT * FROM responsibleParties");
        if(rpList.Count > 0)
        {
            ShowRPs = true;
        }
        else
        {
            ShowRPs = false;
        }
    }

    /// <summary>
    /// The limit is 50 for an empty search and 1000 otherwise. With a company selected, a subquery
    /// restricts parties by that customer, through the excludes or the includes table as
    /// subContractorInclude decides. Parameters bind in order: name pattern, customer id, limit.
    /// Without a company, only the name and limit apply.
    /// </summary>
    private async Task LoadRPs(string search, bool selectAll)
    {
        int limit = 1000;

        if (search == "")
        {
            limit = 50;
        }
        AvailableRPList.Clear();

        List<responsibleParties> rpList;

        if(SelectedCompany != null)
        {
            if (subContractorInclude == "N")
            {
                string exclusionList = "SELECT i FROM responsiblePartiesCustomerExcludes WHERE c = ?";
                rpList = await App.Database.QueryRPTable("SELECT * FROM responsibleParties WHERE n LIKE ? AND i NOT IN (" + exclusionList + ") LIMIT ?", "%" + search + "%", SelectedCompany.Value, limit.ToString());
            }
            else
            {
                string inclusionList = "SELECT i FROM responsiblePartiesCustomerIncludes WHERE c = ?";
                rpList = await App.Database.QueryRPTable("SELECT * FROM responsibleParties WHERE n LIKE ? AND i IN (" + inclusionList + ") LIMIT ?", "%" + search + "%", SelectedCompany.Value, limit.ToString());
            }
        }
        else
        {
            rpList = await App.Database.QueryRPTable("SELECT * FROM responsibleParties WHERE n LIKE ? LIMIT ?", "%" + search + "%", limit.ToString());
        }
        

        foreach (var element in rpList)
        {
            // Parties already in the selection are skipped, matched by their "id~name" text, so
            // the available list shows only new candidates, checked or not as selectAll says.
            if (SelectedSubContractorList.IndexOf("^" + element.i + "~" + element.n) < 0 && SelectedSubContractorList.IndexOf(element.i + "~" + element.n) < 0)
            {
                AvailableRPList.Add(new CheckboxListItem()
                {
                    Color = CheckboxColor.Default,
                    Value = element.i,
                    Label = element.n,
                    IsChecked = selectAll
                });
            }
        }
    }

    /// <summary>
    /// Checked parties are appended when absent. Unchecked ones are removed by Replace, which
    /// normally finds nothing because LoadRPs already left out selected parties. Control then
    /// returns to the first panel with showAvailable false, so an empty selection does not loop
    /// back here.
    /// </summary>
    private async Task AcceptNewRPs()
    {
        foreach (CheckboxListItem listItem in AvailableRPList)
        {
            if(listItem.IsChecked == true)
            {
                if(SelectedSubContractorList.IndexOf("^" + listItem.Value + "~" + listItem.Label) < 0 && SelectedSubContractorList.IndexOf(listItem.Value + "~" + listItem.Label) < 0)
                {
                    if(SelectedSubContractorList == "")
                    {
                        SelectedSubContractorList = listItem.Value + "~" + listItem.Label;
                    }
                    else
                    {
                        SelectedSubContractorList = SelectedSubContractorList + "^" + listItem.Value + "~" + listItem.Label;
                    }
                }
            }
            else
            {
                SelectedSubContractorList = SelectedSubContractorList.Replace("^" + listItem.Value + "~" + listItem.Label, "");
                SelectedSubContractorList = SelectedSubContractorList.Replace(listItem.Value + "~" + listItem.Label, "");
            }
        }
        await ShowSelectedRPs(false);
        
    }

    /// <summary>
    /// Removes ";amp" from Location, then checks the head counts. Each count must be empty or made
    /// up only of numeric characters. Otherwise an alert shows and nothing is saved.
    /// </summary>
    private async Task UpdateInspection()
    {
       
        Location = Location.Replace(";amp", "");
        if (EmployeesOnSite != "")
        {
            if (!EmployeesOnSite.All(char.IsNumber))
            {
                await _DialogService.DisplayAlert(AppResources.InspectionAlertTitle, AppResources.EmployeesOnSiteErrorMsg, AppResources.BtnOkay);
                return;
            }
        }
        if (ContractorsOnSite != "") 
        {
            if (!ContractorsOnSite.All(char.IsNumber))
            {
                await _DialogService.DisplayAlert(AppResources.InspectionAlertTitle, AppResources.ContractorsOnSiteErrorMsg, AppResources.BtnOkay);
                return;
            }
        }
        // The customer id is the selected company's value, then the job's original CustomerId
        // unless it is "0", and otherwise empty. SqlNumber writes an empty id as ''.
        string cId = "";
        if(SelectedCompany != null)
        {
            cId = SelectedCompany.Value;
            CustomerName = SelectedCompany.Text.Replace("'", "''");
        }
        else if(CustomerId != "0")
        {
            cId = CustomerId;
        }

        // Online, the server update comes first, and the local rows are rewritten only after a
        // numeric reply, with u = 'N'. Offline, only the local rows are written, with u = 'Y'.
        if (_Variables.JobStat == "online")
        {
			// The project string is rebuilt only when an admin and the selections the active flag
			// needs are present. Otherwise the value loaded with the job is sent unchanged.
			if (SelectedAdmin != null)
			{
                if (usePlanGrid == "Y" && SelectedPlanGridProject != null)
                {
					PlanGridProject = SelectedAdmin.Value + "~" + SelectedPlanGridProject.Value + "~" + SelectedPlanGridProject.Text;

				}
                else if (useProcore == "Y" && SelectedProcoreProject != null  && SelectedProcoreCompany != null)
                {
					PlanGridProject = SelectedAdmin.Value + "~" + SelectedProcoreProject.Value + "~" + SelectedProcoreProject.Text + "~" + SelectedProcoreCompany.Value 
                        + "~" + SelectedProcoreCompany.Text;
				}
			}

			// The server receives Date + Time formatted by the current culture. The local row
			// below stores only Date, as "MM-dd-yyyy".
			UpdateJob updateJob = new UpdateJob()
			{
				n = InspectionName,
				d = DescOfWork,
				l = Location,
				jt = _Variables.CurrentJobType.ToString(),
				c = Contact,
				cu = cId,
				s = "A",
				p = PositionTitle,
				g = Contractor,
				dv = Division,
				m = "0",
				j = _Variables.CurrentJobId.ToString(), 
				u = _Variables.Userid,
				r = reportType,
				i = _Variables.CurrentJobMode.ToString(),
				dd = (Date + Time).ToString(),
                pgp = PlanGridProject
			};

			var response = await TryToUpdateJob(updateJob);

            // A null reply means the error dialog has already shown, so the save stops with
            // nothing written locally.
            if(response == null)
            {
                return;
            }

			// Success is a reply made up only of digit characters, after quotes and line breaks
			// are stripped. An empty reply also satisfies All.
			if (response.All(Char.IsNumber))
			{
                // Comments and responsible parties are posted before the local write. Their
                // failures show their own dialogs but do not stop the local update.
                await SaveInspectionComments();
				ArrayList commands = new ArrayList();
				// Text columns are embedded with single quotes doubled. Numeric columns go through
				// SqlNumber, which quotes any value that is not an integer.
				commands.Add("UPDATE jobs SET n = '" + InspectionName.Replace("'", "''") + "', cn = '" + CustomerName + "', ci = " + SqlNumber(cId)
					+ ", d = '" + DescOfWork.Replace("'", "''") + "', dv = '" + Division.Replace("'", "''") + "', l = '" + Location.Replace("'", "''")
					+ "', t = '" + _Variables.CurrentJobType.ToString() + "', c = '" + Contact.Replace("'", "''") + "', s = 'A', p = '" + PositionTitle.Replace("'", "''")
					+ "', g = '" + Contractor.Replace("'", "''") + "', m = " + SqlNumber(_Variables.CurrentJobId.ToString()) + ", r = '" + (reportType ?? "").Replace("'", "''") + "', i = " + SqlNumber(_Variables.CurrentJobMode.ToString())
					+ ", u = 'N',dd = '" + Date.ToString("MM-dd-yyyy") + "', scl = '" + SelectedSubContractorList.Replace("'", "''") + "' WHERE j = " + SqlNumber(_Variables.CurrentJobId.ToString()));
				if (EmployeesOnSite == "")
				{
					EEs = "null";
				}
				else
				{
					EEs = EmployeesOnSite;
				}
				if (ContractorsOnSite == "")
				{
					cons = "null";
				}
				else
				{
					cons = ContractorsOnSite;
				}
                string selOne = SelectedUDDDOne != null ? SelectedUDDDOne.Value.Replace("'", "''") : "";
                string selTwo = SelectedUDDDTwo != null ? SelectedUDDDTwo.Value.Replace("'", "''") : "";
				// EEs and cons go in unquoted, so "null" writes SQL NULL and digits write numbers.
				// This depends on the numeric checks at the top of the method.
				commands.Add("UPDATE jobcomments SET cc = '" + ClosingComments.Replace("'", "''") + "', pm = '" + UDFOne.Replace("'", "''") + "',dm = '" + UDFTwo.Replace("'", "''")
					+ "',cm = '" + UDFThree.Replace("'", "''") + "',ne = " + EEs + ",nc = " + cons + ",mo = '" + selOne + "',mt = '" + selTwo + "' WHERE j = " + SqlNumber(_Variables.CurrentJobId.ToString()));
				// Both updates go to ExecuteTrans in a single call.
				if (commands.Count > 0)
				{
					await App.Database.ExecuteTrans(commands);
					commands = new ArrayList();
				}

				// The session receives the quote-doubled forms, so "A'B" is stored as "A''B". On
				// this path the RP selection reaches the session only through
				// TryToSaveInspectionRPs, and only when the selection is non-empty.
				_Variables.CurrentCompany = CustomerName;
				_Variables.CurrentJobName = InspectionName.Replace("'", "''");
				_Variables.DueDate = Date.ToString("MM-dd-yyyy");
				_Variables.CurrentLocation = Location.Replace("'", "''");
				await _DialogService.DisplayAlert(AppResources.InspectionAlertTitle, AppResources.InspectionUpdatedSuccessMsg, AppResources.BtnOkay);
                ((AppShell)Application.Current.MainPage).SwitchtoTab(1);
			}
			else
			{
				await _DialogService.DisplayAlert(AppResources.InspectionAlertTitle, AppResources.ErrorOccurredMsg, AppResources.BtnOkay);
			}
		}
		else
		{
			// The offline update matches the online one, except that t is written unquoted and u
			// is 'Y'.
			ArrayList commands = new ArrayList();
			commands.Add("UPDATE jobs SET n = '" + InspectionName.Replace("'", "''") + "', cn = '" + CustomerName + "', ci = " + SqlNumber(cId)
				+ ", d = '" + DescOfWork.Replace("'", "''") + "', dv = '" + Division.Replace("'", "''") + "', l = '" + Location.Replace("'", "''") + "', t = "
				+ _Variables.CurrentJobType.ToString() + ", c = '" + Contact.Replace("'", "''") + "', s = 'A', p = '" + PositionTitle.Replace("'", "''") + "', g = '" + Contractor.Replace("'", "''") +
				"', m = " + SqlNumber(_Variables.CurrentJobId.ToString()) + ", r = '" + (reportType ?? "").Replace("'", "''") + "', i = " + SqlNumber(_Variables.CurrentJobMode.ToString()) + ", u = 'Y',dd = '" + Date.ToString("MM-dd-yyyy") + 
				"', scl = '" + SelectedSubContractorList.Replace("'", "''") + "' WHERE j = " + SqlNumber(_Variables.CurrentJobId.ToString()));
			if (EmployeesOnSite == "")
			{
				EEs = "null";
			}
			else
			{
				EEs = EmployeesOnSite;
			}
			if (ContractorsOnSite == "")
			{
				cons = "null";
			}
			else
			{
				cons = ContractorsOnSite;
			}
            string selOne = SelectedUDDDOne != null ? SelectedUDDDOne.Value.Replace("'", "''") : "";
            string selTwo = SelectedUDDDTwo != null ? SelectedUDDDTwo.Value.Replace("'", "''") : "";
			commands.Add("UPDATE jobcomments SET cc = '" + ClosingComments.Replace("'", "''") + "', pm = '" + UDFOne.Replace("'", "''") + "',dm = '" + UDFTwo.Replace("'", "''")
				+ "',cm = '" + UDFThree.Replace("'", "''") + "',ne = " + EEs + ",nc = " + cons + ",mo = '" + selOne + "',mt = '" + selTwo + "' WHERE j = " + SqlNumber(_Variables.CurrentJobId.ToString()));
			if (commands.Count > 0)
			{
				await App.Database.ExecuteTrans(commands);
				commands = new ArrayList();
			}
			_Variables.CurrentCompany = CustomerName;
			_Variables.CurrentJobName = InspectionName.Replace("'", "''");
			_Variables.DueDate = Date.ToString("MM-dd-yyyy");
			_Variables.CurrentLocation = Location.Replace("'", "''");
			// With no server call on this path, the selection is stored into the session here.
			_Variables.CurrentSubContractors = SelectedSubContractorList;
			await _DialogService.DisplayAlert(AppResources.InspectionAlertTitle, AppResources.InspectionUpdatedSuccessMsg, AppResources.BtnOkay);
            ((AppShell)Application.Current.MainPage).SwitchtoTab(1);
        }
    }

    /// <summary>
    /// Returns the text unquoted when it parses as a long, and otherwise as a quoted SQL string
    /// with quotes doubled. Null is treated as empty. For example, "42" gives 42, "-999" gives
    /// -999, "12a" gives '12a', and "" gives ''.
    /// </summary>
    private static string SqlNumber(string value)
    {
        value = value ?? "";
        return long.TryParse(value, out _) ? value : "'" + value.Replace("'", "''") + "'";
    }

    /// <summary>
    /// Posts the closing comments, with quotes doubled only here, along with the three text fields,
    /// both counts and both drop-down values. Responsible parties are posted only when the
    /// selection is non-empty, so clearing every party sends no RP update.
    /// </summary>
    private async Task SaveInspectionComments()
    {
        UpdateJobComments updateJobComments = new UpdateJobComments()
        {
            c = ClosingComments.Replace("'", "''"),
            pm = UDFOne,
            dm = UDFTwo,
            cm = UDFThree,
            ne = EmployeesOnSite,
            nc = ContractorsOnSite,
            m = SelectedUDDDOne != null ? SelectedUDDDOne.Value : "",
            mm = SelectedUDDDTwo != null ? SelectedUDDDTwo.Value : ""

        };

        await UpdateJobComments(updateJobComments);
        if(SelectedSubContractorList != "")
        {
            await TryToSaveInspectionRPs(_Variables.CurrentJobId.ToString());
        }
    }

    /// <summary>
    /// Turns the selection string into a comma list of ids, so "5~X^9~Y" becomes "5,9", and posts
    /// it form-encoded. Any exception sets the error flag, and the dialog shows after the try. The
    /// session receives the selection only when the post returns without throwing. The reply's
    /// content is not inspected.
    /// </summary>
    private async Task TryToSaveInspectionRPs(string jobId)
    {
        int error = 0;

        try
        {
            string[] selRpList = SelectedSubContractorList.Split('^');
            string rps = "";
            foreach (string str in selRpList)
            {
                if (rps == "")
                {
                    rps += str.Split('~')[0];
                }
                else
                {
                    rps += "," + str.Split('~')[0];
                }
            }
            var values = new Dictionary<string, string>();
            values["uuid"] = _Variables.UUID;
            values["jobid"] = jobId.ToString();
            values["userid"] = _Variables.Userid;
            values["rpList"] = rps;
            var response = await _Service.PostAsync(_Variables.GetServerDomain() + "/loginserv.asmx/updaterespparty", new FormUrlEncodedContent(values));
            _Variables.CurrentSubContractors = SelectedSubContractorList;
        }
        catch
        {
            error = 1;
        }
        if(error == 1)
        {
            await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.SaveInspectionRPsErrorMsg, AppResources.BtnOkay);
        }
    }

    /// <summary>
    /// Posts the session ids and strips "/g" and "amp;" from the reply before parsing it as a JSON
    /// list of jobs. Any failure shows the jobs error and returns null, which LoadJob treats as a
    /// signal to stop.
    /// </summary>
    async Task<List<wsJobs>> TryToGetJob()
    {
        try
        {
            var values = new Dictionary<string, string>();
            values["uuid"] = _Variables.UUID;
            values["userid"] = _Variables.Userid;
            values["jobid"] = _Variables.CurrentJobId;
            string response = await _Service.PostWebServiceAsync(_Variables.GetServerDomain() + "/loginserv.asmx/getjob", values);
            var job = JsonConvert.DeserializeObject<List<wsJobs>>(response.Replace("/g", "").Replace("amp;", ""));
            return job;
        }
        catch
        {
            await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.JobsErrorMsg, AppResources.BtnOkay);
            return null;
        }
    }

    /// <summary>
    /// The reply is parsed as a JSON list of admins. Any exception shows the error dialog and
    /// returns null. A JSON "null" reply also yields null, but without a dialog.
    /// </summary>
    async Task<List<SafetyInspection.Models.admin>> TryToGetPlangridAdmins()
    {
        try
        {
			var values = new Dictionary<string, string>();
			values["uuid"] = _Variables.UUID;
			values["userid"] = _Variables.Userid;
            values["accountid"] = _Variables.AccountID.ToString();
			var response = await _Service.PostWebServiceAsync(_Variables.GetServerDomain() + "/loginserv.asmx/getPlanGridAdmins", values);
            List<SafetyInspection.Models.admin> adminData = null;
            adminData = JsonConvert.DeserializeObject<List<SafetyInspection.Models.admin>>(response);
				response.Replace("/g", "");
            return adminData;
		}
        catch
        {
            await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.PlangridInfoErrorMsg, AppResources.BtnOkay);
            return null;
		}
    }

    /// <summary>
    /// Needs a non-null SelectedAdmin, which LoadProcoreCompanies checks before calling. Failures
    /// show the companies error and return null.
    /// </summary>
    async Task<List<SafetyInspection.Models.planGridProject>> TryToGetProcoreCompanies()
    {
        try
        {
			var values = new Dictionary<string, string>();
			values["uuid"] = _Variables.UUID;
			values["userid"] = _Variables.Userid;
			values["accountid"] = _Variables.AccountID.ToString();
			values["adminId"] = SelectedAdmin.Value;
			var response = await _Service.PostWebServiceAsync(_Variables.GetServerDomain() + "/loginserv.asmx/getProcoreCompanies", values);
            List<SafetyInspection.Models.planGridProject> procoreCompanyData = null;
            procoreCompanyData = JsonConvert.DeserializeObject<List<SafetyInspection.Models.planGridProject>>(response);
            response.Replace("/g", "");
            return procoreCompanyData;
		}
        catch
        {
            await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.ProcoreInfoErrorMsg, AppResources.BtnOkay);
            return null;
		}
    }

    /// <summary>
    /// Needs both SelectedAdmin and SelectedProcoreCompany, which LoadProcoreProjects checks before
    /// calling. Failures return null after the error dialog.
    /// </summary>
    async Task<List<SafetyInspection.Models.planGridProject>> TryToGetProcoreProjects()
    {
        try
        {
			var values = new Dictionary<string, string>();
			values["uuid"] = _Variables.UUID;
			values["userid"] = _Variables.Userid;
			values["accountid"] = _Variables.AccountID.ToString();
			values["adminId"] = SelectedAdmin.Value;
			values["companyId"] = SelectedProcoreCompany.Value;
			var response = await _Service.PostWebServiceAsync(_Variables.GetServerDomain() + "/loginserv.asmx/getProcoreProjects", values);
			List<SafetyInspection.Models.planGridProject> procoreProjectData = null;
			procoreProjectData = JsonConvert.DeserializeObject<List<SafetyInspection.Models.planGridProject>>(response);
			response.Replace("/g", "");
            return procoreProjectData;
		}
        catch
        {
            await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.ProcoreProjectsErrorMsg, AppResources.BtnOkay);
            return null;
		}
    }

    /// <summary>
    /// Fetches projects for the selected admin, which LoadPlanGridProjects checks is non-null.
    /// Failures return null after the error dialog.
    /// </summary>
    async Task<List<SafetyInspection.Models.planGridProject>> TryToGetPlanGridProjects()
    {
        try
        {
			var values = new Dictionary<string, string>();
			values["uuid"] = _Variables.UUID;
			values["userid"] = _Variables.Userid;
			values["accountid"] = _Variables.AccountID.ToString();
			values["adminId"] = SelectedAdmin.Value;
			var response = await _Service.PostWebServiceAsync(_Variables.GetServerDomain() + "/loginserv.asmx/getPlanGridProjects", values);
			List<SafetyInspection.Models.planGridProject> plangridPorjectData = null;
			plangridPorjectData = JsonConvert.DeserializeObject<List<SafetyInspection.Models.planGridProject>>(response);
			response.Replace("/g", "");
            return plangridPorjectData;
		}
        catch
        {
            await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.PlanGridProjectsErrorMsg, AppResources.BtnOkay);
            return null;
		}
    }

    /// <summary>
    /// Posts the job id for deletion and strips line breaks and "/g" from the reply.
    /// DeleteInspection then looks for "ok" in it.
    /// </summary>
    async Task<string> TryToDeleteJob()
    {
        try
        {
			var values = new Dictionary<string, string>();
			values["uuid"] = _Variables.UUID;
			values["userid"] = _Variables.Userid;
			values["syskey"] = "YOUR_SYSKEY";
			values["jobid"] = _Variables.CurrentJobId;
			string deleteResponse = await _Service.PostWebServiceAsync(_Variables.GetServerDomain() + "/loginserv.asmx/deletejob", values);
			deleteResponse = deleteResponse.Replace("\r\n", "").Replace("/g", "");
            return deleteResponse;
		}
        catch
        {
            await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.DeleteJobErrorMsg, AppResources.BtnOkay);
            return null;
		}
    }

    /// <summary>
    /// Wraps the single update in a one-element JSON array and posts it form-encoded. Line breaks,
    /// double quotes and "/g" are stripped from the reply text, so a JSON string reply "123"
    /// arrives as 123 for the numeric check.
    /// </summary>
    async Task<string> TryToUpdateJob(UpdateJob updateJob)
    {
        try
        {
			var values = new Dictionary<string, string>();
			values["uuid"] = _Variables.UUID;
			values["jobid"] = _Variables.CurrentJobId.ToString();
			values["userid"] = _Variables.Userid;
			values["syskey"] = "YOUR_SYSKEY";
			values["jsonObj"] = JsonConvert.SerializeObject(new List<UpdateJob>() { updateJob });

			var response = await _Service.PostAsync(_Variables.GetServerDomain() + "/loginserv.asmx/updatejob", new FormUrlEncodedContent(values));
			string responseString = await _Service.GetJsonString(response);
			responseString = responseString.Replace("\r\n", "").Replace("\"", "").Replace("/g", "");
            return responseString;
		}
        catch
        {
            await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.UpdateJobErrorMsg, AppResources.BtnOkay);
            return null;
		}
    }

    /// <summary>
    /// Uses the same request envelope as TryToUpdateJob. The reply is not read, so only an
    /// exception produces the error dialog, and the caller is never told of a failure.
    /// </summary>
    async Task UpdateJobComments(UpdateJobComments updateJobComments)
    {
        try
        {
			var values = new Dictionary<string, string>();
			values["uuid"] = _Variables.UUID;
			values["jobid"] = _Variables.CurrentJobId.ToString();
			values["userid"] = _Variables.Userid;
			values["syskey"] = "YOUR_SYSKEY";
			values["jsonObj"] = JsonConvert.SerializeObject(new List<UpdateJobComments>() { updateJobComments });

			var response = await _Service.PostAsync(_Variables.GetServerDomain() + "/loginserv.asmx/updatejobcomments", new FormUrlEncodedContent(values));
		}
        catch
        {
            await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.UpdateJobErrorMsg, AppResources.BtnOkay);

        }
    }
}
