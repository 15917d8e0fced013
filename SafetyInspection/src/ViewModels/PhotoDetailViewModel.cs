/*
 * Drives the detail screen for one inspection photo. It loads the photo and the category,
 * subcategory or observation it is linked to, and lets the user answer, count, comment on and
 * assign responsible parties. It saves the result either through server calls or through SQL
 * against the local database, chosen by _Variables.JobStat being "online". The photo arrives
 * through the static PassedSelectedItem, which must be set before the page appears.
 * OnPageAppearing fills the lists once, guarded by _initialLoad, and only after that flag is set
 * does OnPropertyChanged react to selection changes by reloading dependent data. Saving starts at
 * Update and runs through UpdateInspection or UpdateObservation, UpdatePhoto, UpdatePhotoDesc and,
 * depending on mode, UpdatePhotoFile, UpdatePhotoSubCat and UpdateSubCat, passing SelectedSubCatId
 * and ItemInstance along as shared fields and mostly ending with Routing.GoBack.
 */
using CommunityToolkit.Mvvm.Input;
using SafetyInspection.Models;
using System.Collections.ObjectModel;
using SafetyInspection.Services;
using SafetyInspection.Services.Routing;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Splat;
using Quararel.Maui.Models;
using Quararel.Maui.Pages;
using Quararel.Maui.Models.Enums;
using Microsoft.Maui.Controls;
using System.IO;
using ObdaRix.Resources;
using SafetyInspection.Services.Dialogs;
using SafetyInspection.Views;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;

namespace SafetyInspection.ViewModels;

#nullable disable
public class PhotoDetailViewModel : BaseViewModel
{
    /// <summary>
    /// _Service and _Routing use the constructor arguments when given and otherwise resolve from
    /// the Splat locator, so the parameterless constructor gets both from the locator. _Variables
    /// and _DialogService always come from the locator.
    /// </summary>
    private readonly IRestService _Service;
    private readonly IRoutingService _Routing;
    private readonly IVariables _Variables;
    private readonly IDialogService _DialogService;
    /// <summary>
    /// These visibility flags decide which panel the page shows. The main stack starts visible and
    /// the editor and both responsible-party stacks start hidden. Methods such as EditPhoto,
    /// ShowSelectedRPs and AcceptRPs switch several of them together.
    /// </summary>
    private bool _MainStackIsVisible = true;
    private bool _DetailOneIsVisible;
    private bool _DetailTwoIsVisible;
    /// <summary>
    /// IsNormalInspection and IsAdHocInspection are set as an opposite pair by OnPageAppearing,
    /// depending on whether the job type is 6.
    /// </summary>
    private bool _IsNormalInspection = true;
    private bool _IsAdHocInspection;
    private bool _AddInstanceIsVisible;
    private ImageSource _InspPhotoFile = "";
    private string _PhotoDesc = "";
    /// <summary>
    /// CurrentImage holds the bytes that are displayed, uploaded and written to disk. CurrentImage2
    /// receives bytes meant to replace them, and its change notification copies them into
    /// CurrentImage and sets ImageEdited.
    /// </summary>
    private byte[] _CurrentImage;
    private byte[] _CurrentImage2;
    private DropDownListItem _SelectedCategory;
    private DropDownListItem _SelectedSubCategory;
    /// <summary>
    /// These three ids are filled by UpdateInspection, UpdateObservation and the instance-creation
    /// code, then read by the later save steps and their SQL. "0" and "-1" are what those steps see
    /// when nothing was chosen; for example, UpdatePhotoFile skips the subcategory update while
    /// SelectedSubCatId is "0".
    /// </summary>
    private string SelectedCatId = "0";
    private string SelectedSubCatId = "0";
    private string ItemInstance = "-1";
    /// <summary>
    /// Decides whether the save writes or uploads the image bytes. It stays false until
    /// CurrentImage2 changes after the first load.
    /// </summary>
    private bool ImageEdited = false;
    private bool _ImportantCb;
    private bool _AddInstanceCb;
    private string _Comments = "";
    private string _CatComments = "";
    private bool _IsObservationSelected;
    private bool _IsNegativeObservation = true; // negative observation by default unless positive observation type is selected
    private DropDownListItem _SelectedObservation;
    private RadioButtonListItem _SelectedObservationType;
    private string _DescribeObservation = "";
    private string _EnterRecommendation = "";
    private bool _ImmediatelyCorrectedCb;
    private string _SevertyRatingHeader = "";
    private DropDownListItem _SelectedSeverityRating;
    private string _ContributingFactorHeader = "";
    private DropDownListItem _SelectedContributingFactor;
    private bool _EditPhotoIsVisible;
    private bool _RPsIsVisible = true;
    /// <summary>
    /// Starts as the plain label and is replaced by the count followed by BtnRPsSelected once
    /// ShowSelectedRPs or AcceptRPs counts the chosen parties.
    /// </summary>
    private string _AddRPText = AppResources.LblResponsibleParty;
    /// <summary>
    /// AvailableSubContractorList is copied from _Variables.CurrentSubContractors and holds entries
    /// separated by '^', each "id~name". SelectedSubContractorList holds the chosen ids separated
    /// by commas and is what the saves store as scl.
    /// </summary>
    private string AvailableSubContractorList = "";
    private string SelectedSubContractorList = "";
    private bool _RPStackOneIsVisible;
    private string _RPSearch = "";
    private bool _RPStackTwoIsVisible;
    private string _AddNewRPSearch = "";
    /// <summary>
    /// Built once in the constructor and reused for every edit, so its ImageEditorSave handler is
    /// attached a single time.
    /// </summary>
    private Quararel.Maui.Pages.ImageEditorPage _EditorPage;
    /// <summary>
    /// Set at the end of a successful first load and cleared by CancelInspection. While it is
    /// false, OnPageAppearing loads data and OnPropertyChanged ignores selection changes.
    /// </summary>
    private bool _initialLoad;

    /// <summary>
    /// Initializes a new instance of the Inspection Photo details view model
    /// </summary>
    /// <param name="service">Rest service to be used</param>
    /// <param name="routing">Routing service to be used</param>
    public PhotoDetailViewModel(
        IRestService service,
        IRoutingService routing)
        : base(routing)
    {
        _Service = service ?? Locator.Current.GetService<IRestService>();
        _Routing = routing ?? Locator.Current.GetService<IRoutingService>();
        _Variables = Locator.Current.GetService<IVariables>();
        _DialogService = Locator.Current.GetService<IDialogService>();
        CategoryList = new ObservableCollection<DropDownListItem>();
        SubCategoryList = new ObservableCollection<DropDownListItem>();
        SubCategories = new ObservableCollection<subCatDisplay>();
        YesCommand = new Command(this.YesSelected);
        NoCommand = new Command(this.NoSelected);
        UnSafeMinusCommand = new Command(this.UnSafeMinusSelected);
        UnSafePlusCommand = new Command(this.UnSafePlusSelected);
        SafeMinusCommand = new Command(this.SafeMinusSelected);
        SafePlusCommand = new Command(this.SafePlusSelected);
        ObservationList = new ObservableCollection<DropDownListItem>();
        ObservationType = new ObservableCollection<RadioButtonListItem>();
        SeverityRatingList = new ObservableCollection<DropDownListItem>();
        ContributingFactorList = new ObservableCollection<DropDownListItem>();
        // AddRPCommand opens the responsible-party picker by passing defaultLoad false. The
        // internal refreshes elsewhere pass true and keep the main stack shown.
        AddRPCommand = new Command(async () => await this.ShowSelectedRPs(false));
        EditPhotoCommand = new Command(async () => await this.EditPhoto());
        UpdateCommand = new Command(async () => await this.Update());
        DeleteCommand = new Command(async () => await this.DeleteInspectionPhoto());
        CancelInspectionCommand = new Command(async () => await this.CancelInspection());
        AddMoreRPsCommand = new Command(async () => await this.AddMoreRPs());
        SearchRPsCommand = new Command(async () => await this.SearchRPs());
        RPList = new ObservableCollection<CheckboxListItem>();
        AcceptRPsCommand = new Command(async () => await this.AcceptRPs());
        CancelRPsCommand = new Command(async () => await this.CancelRPs());
        AddNewRPList = new ObservableCollection<CheckboxListItem>();
        AddNewRPSearchCommand = new Command(async () => await this.SearchNewRPs());
        AddNewRPsCommand = new Command(async () => await this.AddNewRPs());
        // The color is chosen once from _Variables.IsValvoToEHS. The list items built in
        // ShowSelectedRPs and LoadNewRPs set Green on each item instead.
        CheckboxColor = _Variables.IsValvoToEHS ? CheckboxColor.Blue : CheckboxColor.Red;
        // Two edit routes exist. EditPhotoCommand swaps visibility flags on this page, while
        // StartEditingPhotoCommand pushes the separate editor page built on the next line.
        StartEditingPhotoCommand = new AsyncRelayCommand(StartEditingPhoto);
        _EditorPage = CreateEditorPage();
    }

    /// <summary>
    /// Initializes a new instance of the Photo details view model
    /// </summary>
    public PhotoDetailViewModel()
        : this(null, null)
    {
    }

    /// <summary>
    /// Called when the current page is loaded.
    /// </summary>
    /// <returns>The on page appearing.</returns>
    protected override async Task OnPageAppearing()
    {
        // IsBusy is cleared at the end, also when the network check fails and nothing loads.
        IsBusy = true;
        // The load runs only once per visit. Because _initialLoad is still false during it, the
        // selections made by the load methods do not trigger the OnPropertyChanged reloads, so
        // each dependent load is called explicitly here.
        if (!_initialLoad)
        {
            // When HasNetwork returns false nothing loads and _initialLoad stays false, so the
            // next appearance tries again. The check applies to offline jobs as well.
            if (await _Variables.HasNetwork(true))
            {
                // Severity ratings and contributing factors load first because LoadSubCategory and
                // LoadObservation select items from SeverityRatingList and ContributingFactorList.
                // Loading them later would leave those selections null.
                await LoadSeverityRating();
                await LoadContributingFactors();
                // Job type 6 takes the observation path, with a fixed Negative/Positive type list
                // and the observation dropdown. Every other type takes the category and
                // subcategory path.
                if (_Variables.CurrentJobType == 6)
                {
                    DetailOneIsVisible = true;
                    DetailTwoIsVisible = false;
                    IsNormalInspection = false;
                    IsAdHocInspection = true;
                    LoadObservationTypes();
                    await LoadObservations();
                }
                else
                {
                    IsNormalInspection = true;
                    IsAdHocInspection = false;
                    await LoadCategories();
                    // A category id of "0" means the photo is not assigned yet. Both detail
                    // sections stay hidden until the user picks a category.
                    if (PassedSelectedItem.c != "0")
                    {
                        await LoadCategory(PassedSelectedItem.c);
                        await LoadSubCategories(PassedSelectedItem.c);
                        if (PassedSelectedItem.s != "0")
                        {
                            // The key is rebuilt in the same "s~ii" form that LoadSubCategories
                            // uses for item values; for example, s "42" and ii "2" give "42~2".
                            await LoadSubCategory(PassedSelectedItem.c, PassedSelectedItem.s + "~" + PassedSelectedItem.ii);
                            DetailOneIsVisible = true;
                        }
                        // The add-instance option stays hidden on first load and turns on only
                        // when the user selects a subcategory afterwards.
                        AddInstanceIsVisible = false;
                    }
                    else
                    {
                        DetailOneIsVisible = false;
                        DetailTwoIsVisible = false;
                    }
                }
                PhotoDesc = PassedSelectedItem.desc;
                // Online, the bytes come from the service the first time and are cached on the
                // static PassedSelectedItem, so later loads of the same item reuse them. Offline,
                // PassedSelectedItem.file is read as a local path.
                if (_Variables.JobStat == "online")
                {
                    if (PassedSelectedItem.PhotoBytes == null)
                        PassedSelectedItem.PhotoBytes = await TryToGetByteArrayAsync();
                    CurrentImage = PassedSelectedItem.PhotoBytes;
                }
                else
                {
                    if (PassedSelectedItem.PhotoBytes == null)
                        PassedSelectedItem.PhotoBytes = File.ReadAllBytes(PassedSelectedItem.file);
                    CurrentImage = PassedSelectedItem.PhotoBytes;
                }
                // The stream factory reads this.CurrentImage each time the image source opens a
                // stream, so it reflects the field at that moment rather than at this line.
                InspPhotoFile = ImageSource.FromStream(() => new MemoryStream(this.CurrentImage));
                _initialLoad = true;
            }
        }
        IsBusy = false;
    }

    /// <summary>
    /// Called when current page property is changed
    /// </summary>
    protected override async void OnPropertyChanged([CallerMemberName] string propertyName = "")
    {
        // The base notification runs before the reactions below. The method is async void, so the
        // awaited loads complete after the setter that raised the change has already returned.
        base.OnPropertyChanged(propertyName);
        // Before the first load completes nothing below runs, which keeps the selections made
        // inside OnPageAppearing from starting a second round of loads.
        if (_initialLoad)
        {
            // A type of "P" marks the observation positive and any other value marks it negative.
            // Setting IsNegativeObservation here can re-enter this method through its own branch
            // when the value changes.
            if (propertyName == "SelectedObservationType" && SelectedObservationType != null)
            {
                if (SelectedObservationType.Value == "P")
                    IsNegativeObservation = false;
                else
                    IsNegativeObservation = true;
                DetailTwoIsVisible = true;
                RPsIsVisible = true;
                await ShowSelectedRPs(true);
                IsObservationSelected = true;
            }
            else if (propertyName == "IsNegativeObservation")
            {
                // A negative observation always rebuilds and shows the responsible parties. A
                // positive one refreshes them only while the section is already visible.
                if (IsNegativeObservation)
                {
                    RPsIsVisible = true;
                    await ShowSelectedRPs(true);
                }
                else if (RPsIsVisible)
                {
                    DetailTwoIsVisible = true;
                    RPsIsVisible = true;
                    this.IsNegativeObservation = false;
                    await ShowSelectedRPs(true);
                }
            }
            else if (propertyName == "SelectedCategory" && SelectedCategory != null)
            {
                // Choosing a category reloads its comments and the subcategory dropdown.
                // LoadSubCategories then selects the subcategory matching PassedSelectedItem,
                // which can raise the next branch.
                await LoadCategory(SelectedCategory.Value);
                await LoadSubCategories(SelectedCategory.Value);
            }
            else if (propertyName == "SelectedSubCategory" && SelectedSubCategory != null)
            {
                // SelectedCategory.Value is read without a null check, so a subcategory selection
                // assumes a category is already selected. Resetting AddInstanceCb to false can
                // raise the AddInstanceCb branch, which reloads the same subcategory.
                await LoadSubCategory(SelectedCategory.Value, SelectedSubCategory.Value);
                DetailOneIsVisible = true;
                DetailTwoIsVisible = true;
                AddInstanceIsVisible = true;
                AddInstanceCb = false;
            }
            else if (propertyName == "SelectedObservation" && SelectedObservation != null)
            {
                await LoadObservation();
                DetailOneIsVisible = true;
                DetailTwoIsVisible = true;
            }
            else if (propertyName == "AddInstanceCb")
            {
                // Checking the box clears the yes/no state, counters and text fields of the shown
                // rows so the new instance starts blank. The rows keep their s and ii until
                // UpdateSubCat applies the new ItemInstance.
                if (AddInstanceCb)
                {
                    foreach (subCatDisplay subCategory in SubCategories)
                    {
                        subCategory.i = "";
                        subCategory.yb = "off";
                        subCategory.nb = "off";
                        subCategory.f = "0";
                        subCategory.fc = "0";
                        subCategory.p = "0";
                        subCategory.pc = "0";
                    }
                    this.SelectedSubContractorList = "";
                    await this.ShowSelectedRPs(true);
                    this.ImportantCb = false;
                    this.Comments = "";
                    this.ImmediatelyCorrectedCb = false;
                    // The severity list's "None" item has Value "-1", so this selects it.
                    this.SelectedSeverityRating = this.SeverityRatingList.FirstOrDefault<DropDownListItem>(x => x.Value == "-1");
                    this.SelectedContributingFactor = this.ContributingFactorList.FirstOrDefault<DropDownListItem>(x => x.Value == "-1");
                    this.DetailOneIsVisible = true;
                    this.DetailTwoIsVisible = false;
                }
                else
                {
                    // Unchecking reloads the comments and stored answers of the selected
                    // subcategory, which discards the blanked values.
                    await this.LoadCategory(this.SelectedCategory.Value);
                    await this.LoadSubCategory(this.SelectedCategory.Value, this.SelectedSubCategory.Value);
                    this.DetailOneIsVisible = true;
                    this.DetailTwoIsVisible = true;
                }
            }
            else if (propertyName == "CurrentImage2")
            {
                // Raised when new bytes are handed back. The edited image replaces CurrentImage,
                // the preview is rebuilt from CurrentImage2, and the page returns to the main
                // stack with both RP panels hidden.
                this.ImageEdited = true;
                this.CurrentImage = this.CurrentImage2;
                this.InspPhotoFile = ImageSource.FromStream(() => new MemoryStream(this.CurrentImage2));
                this.MainStackIsVisible = true;
                this.EditPhotoIsVisible = false;
                this.RPStackOneIsVisible = false;
                this.RPStackTwoIsVisible = false;
            }
        }
    }

    /// <summary>
    /// Back navigation closes the inline editor without a prompt when it is open. Otherwise it asks
    /// for the same confirmation as the cancel button.
    /// </summary>
    protected override Task OnBackButton(object source)
    {
        if (this.EditPhotoIsVisible)
            return this.CancelEditPhoto();
        return this.CancelInspection();
    }

    /// <summary>
    /// Start editing the photo.
    /// </summary>
    private async Task EditPhoto()
    {
        // Copying CurrentImage into CurrentImage2 can run the CurrentImage2 branch of
        // OnPropertyChanged. The flag assignments after it run later and leave the editor panel
        // shown and the main stack hidden.
        CurrentImage2 = CurrentImage;
        EditPhotoIsVisible = true;
        MainStackIsVisible = false;
        RPStackOneIsVisible = false;
        RPStackTwoIsVisible = false;
    }

    /// <summary>
    /// Cancel editing the photo.
    /// </summary>
    private async Task CancelEditPhoto()
    {
        // Only visibility changes here. CurrentImage and ImageEdited keep whatever the last
        // CurrentImage2 change set.
        EditPhotoIsVisible = false;
        MainStackIsVisible = true;
        RPStackOneIsVisible = false;
        RPStackTwoIsVisible = false;
    }

    /// <summary>
    /// Static, so it is shared by every instance and must be assigned before the page appears.
    /// OnPageAppearing, the load methods and the save steps all read it, and OnPageAppearing caches
    /// the downloaded or file bytes in its PhotoBytes.
    /// </summary>
    public static Photo PassedSelectedItem { get; set; }

    public CheckboxColor CheckboxColor { get; set; }

    public IAsyncRelayCommand StartEditingPhotoCommand { get; }

    public bool MainStackIsVisible
    {
        get => this._MainStackIsVisible;
        set => this.SetProperty<bool>(ref this._MainStackIsVisible, value, nameof(MainStackIsVisible));
    }

    /// <summary>Visable or not of the first minor Observation detail stack</summary>
    public bool DetailOneIsVisible
    {
        get => this._DetailOneIsVisible;
        set => this.SetProperty<bool>(ref this._DetailOneIsVisible, value, nameof(DetailOneIsVisible));
    }

    /// <summary>
    /// Visable or not of the second minor Observation detail stack
    /// </summary>
    public bool DetailTwoIsVisible
    {
        get => this._DetailTwoIsVisible;
        set => this.SetProperty<bool>(ref this._DetailTwoIsVisible, value, nameof(DetailTwoIsVisible));
    }

    /// <summary>Visable or not of the normal inspection type</summary>
    public bool IsNormalInspection
    {
        get => this._IsNormalInspection;
        set
        {
            this.SetProperty<bool>(ref this._IsNormalInspection, value, nameof(IsNormalInspection));
        }
    }

    /// <summary>Visable or not of the ad hoc inspection type</summary>
    public bool IsAdHocInspection
    {
        get => this._IsAdHocInspection;
        set => this.SetProperty<bool>(ref this._IsAdHocInspection, value, nameof(IsAdHocInspection));
    }

    /// <summary>Visable or not of the Add Instance module</summary>
    public bool AddInstanceIsVisible
    {
        get => this._AddInstanceIsVisible;
        set => this.SetProperty<bool>(ref this._AddInstanceIsVisible, value, nameof(AddInstanceIsVisible));
    }

    /// <summary>Current photo image to be used</summary>
    public byte[] CurrentImage
    {
        get => this._CurrentImage;
        set => this.SetProperty<byte[]>(ref this._CurrentImage, value, nameof(CurrentImage));
    }

    /// <summary>Edited photo image to be used</summary>
    public byte[] CurrentImage2
    {
        get => this._CurrentImage2;
        set => this.SetProperty<byte[]>(ref this._CurrentImage2, value, nameof(CurrentImage2));
    }

    /// <summary>Inspection photo image to be used</summary>
    public ImageSource InspPhotoFile
    {
        get => this._InspPhotoFile;
        set => this.SetProperty<ImageSource>(ref this._InspPhotoFile, value, nameof(InspPhotoFile));
    }

    /// <summary>Photo description</summary>
    public string PhotoDesc
    {
        get => this._PhotoDesc;
        set => this.SetProperty<string>(ref this._PhotoDesc, value, nameof(PhotoDesc));
    }

    /// <summary>List of the categories in the drop down</summary>
    public ObservableCollection<DropDownListItem> CategoryList { get; }

    /// <summary>The type of Observation selected from the dropdown</summary>
    public DropDownListItem SelectedCategory
    {
        get => this._SelectedCategory;
        set
        {
            // Assigning this after the first load starts LoadCategory and LoadSubCategories
            // through OnPropertyChanged.
            this.SetProperty<DropDownListItem>(ref this._SelectedCategory, value, nameof(SelectedCategory));
        }
    }

    /// <summary>List of the subcategories in the drop down</summary>
    public ObservableCollection<DropDownListItem> SubCategoryList { get; }

    /// <summary>Selected subcategory from the dropdown</summary>
    public DropDownListItem SelectedSubCategory
    {
        get => this._SelectedSubCategory;
        set
        {
            // Values have the form "s~ii". After the first load, assigning one loads that
            // subcategory row through OnPropertyChanged.
            this.SetProperty<DropDownListItem>(ref this._SelectedSubCategory, value, nameof(SelectedSubCategory));
        }
    }

    /// <summary>
    /// List of the subcategories to show and the radio buttons to answer question (minor Observation sections)
    /// </summary>
    public ObservableCollection<subCatDisplay> SubCategories { get; }

    /// <summary>
    /// Yes command to change the sub category (minor Observation) from yes to no and vice versa
    /// </summary>
    public Command YesCommand { get; set; }

    /// <summary>
    /// No command to update the sub category (minor Observation) from no to yes and vice versa
    /// </summary>
    public Command NoCommand { get; set; }

    /// <summary>
    /// Command to reduce the number of unsafe observations for each sub category (minor Observation) the user has selected
    /// </summary>
    public Command UnSafeMinusCommand { get; set; }

    /// <summary>
    /// Command to increase the number of unsafe observations for each sub category (minor Observation) the user has selected
    /// </summary>
    public Command UnSafePlusCommand { get; set; }

    /// <summary>
    /// Command to reduce the number of safe observations for each sub category (minor Observation) the user has selected
    /// </summary>
    public Command SafeMinusCommand { get; set; }

    /// <summary>
    /// Command to increase the number of safe observations for each sub category (minor Observation) the user has selected
    /// </summary>
    public Command SafePlusCommand { get; set; }

    /// <summary>
    /// Whether the user has flagged the observations as important
    /// </summary>
    public bool ImportantCb
    {
        get => this._ImportantCb;
        set => this.SetProperty<bool>(ref this._ImportantCb, value, nameof(ImportantCb));
    }

    /// <summary>
    /// Whether the user has adding an instance of the selected observation
    /// </summary>
    public bool AddInstanceCb
    {
        get => this._AddInstanceCb;
        // Changes after the first load either blank the shown rows or reload them. UpdatePhoto
        // creates a new instance only while this is true.
        set => this.SetProperty<bool>(ref this._AddInstanceCb, value, nameof(AddInstanceCb));
    }

    /// <summary>
    /// Observation detail comments
    /// </summary>
    public string Comments
    {
        get => this._Comments;
        // UpdateSubCat stores this text into each row's ic with apostrophes removed.
        set => this.SetProperty<string>(ref this._Comments, value, nameof(Comments));
    }

    /// <summary>
    /// Observation category comments keyed in by the inspector after the completion of the category
    /// </summary>
    public string CatComments
    {
        get => this._CatComments;
        // Filled only online, by LoadCategory, and sent with the subcategories in
        // TryToUpdateSubCatJobType.
        set => this.SetProperty<string>(ref this._CatComments, value, nameof(CatComments));
    }

    /// <summary>Whether a dropdown Observation item has been selected</summary>
    public bool IsObservationSelected
    {
        get => this._IsObservationSelected;
        set
        {
            // Set true by LoadObservation and by the observation-type branch of OnPropertyChanged.
            // Nothing in this class sets it back to false.
            this.SetProperty<bool>(ref this._IsObservationSelected, value, nameof(IsObservationSelected));
        }
    }

    /// <summary>
    /// Whether the observation selected from the dropdown observation list is negative or positive for the purpose of the severity rating, and contributing factor sections
    /// It is negative by default unless positive observation type is selected from the observation types dropdown
    /// </summary>
    public bool IsNegativeObservation
    {
        get => this._IsNegativeObservation;
        // Changes after the first load refresh the responsible parties through OnPropertyChanged.
        // UpdateObservation decides on severity and factor by SelectedObservationType, not by this
        // flag.
        set => this.SetProperty<bool>(ref this._IsNegativeObservation, value, nameof(IsNegativeObservation));
    }

    /// <summary>List of the pre-made observations</summary>
    public ObservableCollection<DropDownListItem> ObservationList { get; }

    /// <summary>Selected pre-made observation item</summary>
    public DropDownListItem SelectedObservation
    {
        get => this._SelectedObservation;
        set
        {
            // Values have the form "cid~scid~ii", with "0~0~-1" for a new observation. After the
            // first load, a change runs LoadObservation.
            this.SetProperty<DropDownListItem>(ref this._SelectedObservation, value, nameof(SelectedObservation));
        }
    }

    /// <summary>Selected observation type from the dropdown</summary>
    public RadioButtonListItem SelectedObservationType
    {
        get => this._SelectedObservationType;
        set
        {
            // Holds one of the two items from LoadObservationTypes. UpdateObservation and the
            // local inserts read its Value without a null check, so it must be set before an
            // observation is saved.
            this.SetProperty<RadioButtonListItem>(ref this._SelectedObservationType, value, nameof(SelectedObservationType));
        }
    }

    /// <summary>List of the Observation types for this Observation</summary>
    public ObservableCollection<RadioButtonListItem> ObservationType { get; }

    /// <summary>Observation description as keyed in by the inspector</summary>
    public string DescribeObservation
    {
        get => this._DescribeObservation;
        set => this.SetProperty<string>(ref this._DescribeObservation, value, nameof(DescribeObservation));
    }

    /// <summary>Observation recommendation as keyed in by the inspector</summary>
    public string EnterRecommendation
    {
        get => this._EnterRecommendation;
        set => this.SetProperty<string>(ref this._EnterRecommendation, value, nameof(EnterRecommendation));
    }

    /// <summary>
    /// Whether or not the observation was immediately or previously corrected
    /// </summary>
    public bool ImmediatelyCorrectedCb
    {
        get => this._ImmediatelyCorrectedCb;
        set => this.SetProperty<bool>(ref this._ImmediatelyCorrectedCb, value, nameof(ImmediatelyCorrectedCb));
    }

    /// <summary>Opens the page for the OSHA standard</summary>
    public Command OshaStandardCommand { get; }

    /// <summary>
    /// Opens the page for the suitable guidelines and assists with filling in the recommendation and contributing fields
    /// </summary>
    public Command RecommendationCommand { get; }

    /// <summary>Observation severity rating header label</summary>
    public string SevertyRatingHeader
    {
        get => this._SevertyRatingHeader;
        // Set from the first severity row in LoadSeverityRating and left empty when the table has
        // no rows.
        set => this.SetProperty<string>(ref this._SevertyRatingHeader, value, nameof(SevertyRatingHeader));
    }

    /// <summary>Selected severity rating from the dropdown</summary>
    public DropDownListItem SelectedSeverityRating
    {
        get => this._SelectedSeverityRating;
        set
        {
            // UpdateSubCat stores its Value as ip, so the "None" item stores "-1". A null
            // selection stores an empty string.
            this.SetProperty<DropDownListItem>(ref this._SelectedSeverityRating, value, nameof(SelectedSeverityRating));
        }
    }

    /// <summary>List of the observation severity ratings</summary>
    public ObservableCollection<DropDownListItem> SeverityRatingList { get; }

    /// <summary>Observation contributing factor header label</summary>
    public string ContributingFactorHeader
    {
        get => this._ContributingFactorHeader;
        set => this.SetProperty<string>(ref this._ContributingFactorHeader, value, nameof(ContributingFactorHeader));
    }

    /// <summary>Selected contibuting factor from the dropdown</summary>
    public DropDownListItem SelectedContributingFactor
    {
        get => this._SelectedContributingFactor;
        set
        {
            // UpdateSubCat copies its Value into udfOne only when it is not null, so a null
            // selection keeps the row's previous value.
            this.SetProperty<DropDownListItem>(ref this._SelectedContributingFactor, value, nameof(SelectedContributingFactor));
        }
    }

    /// <summary>List of the observation contributing factors</summary>
    public ObservableCollection<DropDownListItem> ContributingFactorList { get; }

    /// <summary>Visable or not of the Responsible Parties module</summary>
    public bool RPsIsVisible
    {
        get => this._RPsIsVisible;
        // ShowSelectedRPs hides the section when the job has no available parties, whatever
        // callers set before it.
        set => this.SetProperty<bool>(ref this._RPsIsVisible, value, nameof(RPsIsVisible));
    }

    /// <summary>Command to open the Responsible Parties module</summary>
    public Command AddRPCommand { get; }

    /// <summary>Text to display for the button to open the Responsible Parties module</summary>
    public string AddRPText
    {
        get => this._AddRPText;
        set => this.SetProperty<string>(ref this._AddRPText, value, nameof(AddRPText));
    }

    /// <summary>Command to edit the photo</summary>
    public Command EditPhotoCommand { get; }

    /// <summary>Command to update the photo, observation or inspection details</summary>
    public Command UpdateCommand { get; }

    /// <summary>Command to delete the photo</summary>
    public Command DeleteCommand { get; }

    /// <summary>Command to cancel the observation/inspection</summary>
    public Command CancelInspectionCommand { get; }

    /// <summary>Visable or not of the edit photo module</summary>
    public bool EditPhotoIsVisible
    {
        get => this._EditPhotoIsVisible;
        // OnBackButton checks this flag to decide between closing the editor and cancelling the
        // page.
        set => this.SetProperty<bool>(ref this._EditPhotoIsVisible, value, nameof(EditPhotoIsVisible));
    }

    /// <summary>
    /// Visable or not of the main responsible partries/contractors list
    /// </summary>
    public bool RPStackOneIsVisible
    {
        get => this._RPStackOneIsVisible;
        set
        {
            this.SetProperty<bool>(ref this._RPStackOneIsVisible, value, nameof(RPStackOneIsVisible));
        }
    }

    /// <summary>Command to display the available next set of RP list</summary>
    public Command AddMoreRPsCommand { get; }

    /// <summary>Responsible party list search input</summary>
    public string RPSearch
    {
        get => this._RPSearch;
        // ShowSelectedRPs filters party names by this text, ignoring case. AddNewRPs clears it
        // before rebuilding the list.
        set => this.SetProperty<string>(ref this._RPSearch, value, nameof(RPSearch));
    }

    /// <summary>Command to search the available responsible parties</summary>
    public Command SearchRPsCommand { get; }

    /// <summary>List of the responsible parties/contractors</summary>
    public ObservableCollection<CheckboxListItem> RPList { get; }

    /// <summary>Command to submit the selected RPs</summary>
    public Command AcceptRPsCommand { get; }

    /// <summary>Command to cancel the selection of RPs</summary>
    public Command CancelRPsCommand { get; }

    /// <summary>
    /// Visable or not of the secondary responsible partries/contractors list
    /// </summary>
    public bool RPStackTwoIsVisible
    {
        get => this._RPStackTwoIsVisible;
        set
        {
            this.SetProperty<bool>(ref this._RPStackTwoIsVisible, value, nameof(RPStackTwoIsVisible));
        }
    }

    /// <summary>
    /// Responsible party list search input to be used for searching other RPs not yet for the customer
    /// </summary>
    public string AddNewRPSearch
    {
        get => this._AddNewRPSearch;
        // An empty search limits LoadNewRPs to 50 rows, and any text raises the limit to 1000.
        set => this.SetProperty<string>(ref this._AddNewRPSearch, value, nameof(AddNewRPSearch));
    }

    /// <summary>Command to search other responsible parties not yet for the customer</summary>
    public Command AddNewRPSearchCommand { get; }

    /// <summary>List of other responsible parties</summary>
    public ObservableCollection<CheckboxListItem> AddNewRPList { get; }

    /// <summary>Command to add the selected RPs to the customer list</summary>
    public Command AddNewRPsCommand { get; }

    /// <summary>Get the list of categories for the drop down</summary>
    private async Task LoadCategories()
    {
        // Fills CategoryList from the service when online, or from the local jobcat table
        // otherwise. On a null or empty result the list stays empty because it is cleared before
        // the fetch. Exceptions are swallowed by the empty catch.
        List<jobcat> jobcatsList = new List<jobcat>();
        try
        {
            if (this._Variables.JobStat == "online")
            {
                this.CategoryList.Clear();
                List<jobcat> categories = await this.TryToGetCategories();
                if (categories == null || !categories.Any<jobcat>())
                    return;
                jobcatsList = categories;
            }
            else
            {
                this.CategoryList.Clear();
                // The job id is bound as a query parameter, and rows come back ordered by t.
                List<jobcat> categories = await App.Database.QueryJobCatTable("SELECT mj, c, n, r, j, jc, m, i, t FROM jobcat WHERE mj = ? ORDER BY t", this._Variables.CurrentJobId.ToString());
                if (categories == null || !categories.Any<jobcat>())
                    return;
                jobcatsList = categories;
            }
            foreach (jobcat category in jobcatsList)
            {
                DropDownListItem selectedItem = new DropDownListItem();
                selectedItem.Value = category.c.ToString();
                selectedItem.Text = category.n;
                this.CategoryList.Add(selectedItem);
            }
            // Selects the entry matching PassedSelectedItem.c, or null when none matches. During
            // the first load this does not trigger the reload in OnPropertyChanged.
            this.SelectedCategory = this.CategoryList.FirstOrDefault<DropDownListItem>(x => x.Value == PassedSelectedItem.c);
        }
        catch
        {
        }
    }

    /// <summary>Get the list of subcategories for the drop down</summary>
    /// <param name="catId">Category id</param>
    private async Task LoadSubCategories(string catId)
    {
        try
        {
            List<subCatDisplay> subCatList = new List<subCatDisplay>();
            if (this._Variables.JobStat == "online")
            {
                this.SubCategories.Clear();
                this.SubCategoryList.Clear();
                // Online fetches the subcategories of the category from the service. Offline joins
                // jobsubcat with subcat for the names, ordered by t and then ii.
                List<subCatDisplay> subCats = await this._Service.GetSubCategoriesAsync(catId);
                if (subCats == null || !subCats.Any<subCatDisplay>())
                    return;
                subCatList = subCats;
            }
            else
            {
                this.SubCategories.Clear();
                this.SubCategoryList.Clear();
                List<subCatDisplay> subCats = await App.Database.QueryJobSubCatDisplayTable("SELECT jobsubcat.mj, jobsubcat.s, jobsubcat.c, subcat.n, jobsubcat.i, jobsubcat.pi, jobsubcat.yb, jobsubcat.nb, jobsubcat.p, jobsubcat.f, jobsubcat.op, jobsubcat.of, jobsubcat.m, jobsubcat.t, jobsubcat.u, jobsubcat.jc, jobsubcat.ic, jobsubcat.iv, jobsubcat.ip, jobsubcat.scl, jobsubcat.udfOne, jobsubcat.udfTwo, jobsubcat.ii, jobsubcat.im FROM jobsubcat LEFT OUTER JOIN subcat ON jobsubcat.s = subcat.s WHERE jobsubcat.mj = ? and jobsubcat.c = ? ORDER BY jobsubcat.t, jobsubcat.ii", this._Variables.CurrentJobId.ToString(), catId);
                if (subCats == null || !subCats.Any<subCatDisplay>())
                    return;
                subCatList = subCats;
            }
            foreach (subCatDisplay subCat in subCatList)
            {
                DropDownListItem selectedItem = new DropDownListItem();
                // Each entry's value joins s and ii with '~'. An ii of "0" shows the plain name;
                // any other instance shows "New Instance (n)" with the name as description, so ii
                // "2" gives "New Instance (2)".
                selectedItem.Value = subCat.s + "~" + subCat.ii;
                if (subCat.ii == "0")
                {
                    selectedItem.Text = subCat.n;
                    selectedItem.DescriptionText = "";
                }
                else
                {
                    selectedItem.Text = "New Instance (" + subCat.ii + ")";
                    selectedItem.DescriptionText = subCat.n;
                }
                this.SubCategoryList.Add(selectedItem);
            }
            // Selects the row matching PassedSelectedItem, or null when the photo's subcategory is
            // not in this category.
            this.SelectedSubCategory = this.SubCategoryList.FirstOrDefault<DropDownListItem>(x => x.Value == PassedSelectedItem.s + "~" + PassedSelectedItem.ii);
        }
        catch
        {
        }
    }

    /// <summary>Get the comments for the selected category</summary>
    /// <param name="catId">Category id</param>
    private async Task LoadCategory(string catId)
    {
        // Only online sets CatComments, taking the m of the category whose c matches catId.
        // Offline and unmatched ids leave the previous text. The whole category list is fetched
        // again on each call.
        if (this._Variables.JobStat == "online")
        {
            List<jobcat> categories = await this.TryToGetCategories();
            if (categories == null || !categories.Any<jobcat>())
                return;
            foreach (jobcat category in categories)
            {
                if (catId == category.c.ToString())
                    this.CatComments = category.m;
            }
        }
    }

    /// <summary>Get the selected subcategory</summary>
    /// <param name="catId">Category id</param>
    /// <param name="subCatId">Sub category id</param>
    private async Task LoadSubCategory(string catId, string subCatId)
    {
        // subCatId must be in "s~ii" form. The split runs before the try, so a value without '~'
        // throws to the caller. For "42~2", subCatId becomes "42" and itemInstance "2".
        string itemInstance = "0";
        string[] parts = subCatId.Split('~');
        subCatId = parts[0];
        itemInstance = parts[1];
        try
        {
            // SubCategories is cleared first and ends up holding only the rows whose s and ii both
            // match, which are the rows the save steps write.
            this.SubCategories.Clear();
            List<subCatDisplay> subCatList = new List<subCatDisplay>();
            if (this._Variables.JobStat == "online")
            {
                List<subCatDisplay> subCats = await this._Service.GetSubCategoriesAsync(catId);
                if (subCats == null || !subCats.Any<subCatDisplay>())
                    return;
                subCatList = subCats;
            }
            else
            {
                List<subCatDisplay> subCats = await App.Database.QueryJobSubCatDisplayTable("SELECT jobsubcat.mj, jobsubcat.s, jobsubcat.c, subcat.n, jobsubcat.i, jobsubcat.pi, jobsubcat.yb, jobsubcat.nb, jobsubcat.p, jobsubcat.f, jobsubcat.op, jobsubcat.of, jobsubcat.m, jobsubcat.t, jobsubcat.u, jobsubcat.jc, jobsubcat.ic, jobsubcat.iv, jobsubcat.ip, jobsubcat.scl, jobsubcat.udfOne, jobsubcat.udfTwo, jobsubcat.ii, jobsubcat.im FROM jobsubcat LEFT OUTER JOIN subcat ON jobsubcat.s = subcat.s WHERE jobsubcat.mj = ? and jobsubcat.c = ? ORDER BY jobsubcat.t, jobsubcat.ii", this._Variables.CurrentJobId.ToString(), catId);
                if (subCats == null || !subCats.Any<subCatDisplay>())
                    return;
                subCatList = subCats;
            }
            foreach (subCatDisplay sc in subCatList)
            {
                if (sc.s == subCatId && sc.ii == itemInstance)
                {
                    // The matching row is prepared for saving. pi keeps the answer as loaded, so
                    // UpdateSubCat can tell a cleared yes or no from one that never existed. Empty
                    // ip and iv get the defaults "0" and "N".
                    sc.j = this._Variables.CurrentJobId;
                    if (sc.jcid != "")
                        sc.jc = sc.jcid;
                    sc.pi = sc.i;
                    if (sc.ip == "")
                        sc.ip = "0";
                    if (sc.iv == "" || sc.iv == " ")
                        sc.iv = "N";
                    // int.Parse throws on a non-numeric ii, p or f. The catch swallows it and
                    // leaves SubCategories with the rows added so far.
                    if (int.Parse(sc.ii) > 0)
                        sc.n = "New Instance (" + sc.ii + ")" + sc.n;
                    // When m is "0" the row uses yes/no buttons, rebuilt from i: "P" turns yes on
                    // and "F" turns no on. Any other m turns both off, and the row is saved
                    // through its counters p and f.
                    if (sc.m == "0")
                    {
                        if (sc.i == "P")
                        {
                            sc.yb = "on";
                            sc.nb = "off";
                        }
                        else if (sc.i == "F")
                        {
                            sc.yb = "off";
                            sc.nb = "on";
                        }
                    }
                    else
                    {
                        sc.yb = "off";
                        sc.nb = "off";
                    }
                    // The copies pc and fc and the baselines op, of, opc and ofc all start equal
                    // to the stored p and f. UpdateSubCat checks opc and ofc, so a row whose
                    // counts were lowered to zero is still written.
                    sc.pc = sc.p;
                    sc.fc = sc.f;
                    sc.opc = sc.p;
                    sc.op = sc.p;
                    sc.ofc = sc.f;
                    sc.of = sc.f;
                    if (sc.cc != "")
                        sc.cm = sc.cc;
                    this.SubCategories.Add(sc);
                    // SelectedSubContractorList is set before ShowSelectedRPs so the checkboxes
                    // reflect this row's saved parties.
                    this.SelectedSubContractorList = sc.scl;
                    await this.ShowSelectedRPs(true);
                    if (sc.im == "1")
                        this.ImportantCb = true;
                    else
                        this.ImportantCb = false;
                    this.Comments = sc.ic;
                    if (sc.iv == "Y")
                        this.ImmediatelyCorrectedCb = true;
                    else
                        this.ImmediatelyCorrectedCb = false;
                    // Each selection falls back to null when no list item matches ip or udfOne.
                    this.SelectedSeverityRating = this.SeverityRatingList.FirstOrDefault<DropDownListItem>(x => x.Value == sc.ip);
                    this.SelectedContributingFactor = this.ContributingFactorList.FirstOrDefault<DropDownListItem>(x => x.Value == sc.udfOne);
                    // Visibility follows the loaded state. A fail answer or any f above zero shows
                    // the negative details; otherwise a pass answer or any p above zero shows the
                    // positive ones; otherwise the details and parties are hidden. For i "", p "1"
                    // and f "0", the second branch applies.
                    if (sc.i == "F" || int.Parse(sc.f) > 0)
                    {
                        this.DetailTwoIsVisible = true;
                        this.IsNegativeObservation = true;
                        this.RPsIsVisible = true;
                    }
                    else if (sc.i == "P" || int.Parse(sc.p) > 0)
                    {
                        this.DetailTwoIsVisible = true;
                        this.IsNegativeObservation = false;
                        this.RPsIsVisible = true;
                    }
                    else
                    {
                        this.DetailTwoIsVisible = false;
                        this.IsNegativeObservation = false;
                        this.RPsIsVisible = false;
                    }
                }
            }
        }
        catch
        {
        }
    }

    /// <summary>Toggle the yes (pass) answer of a safeguard</summary>
    /// <param name="selected">Selected sub category object</param>
    private void YesSelected(object selected)
    {
        // The commands pass the row as their parameter, and anything that is not a subCatDisplay
        // is ignored.
        if (!(selected is subCatDisplay subCat))
            return;
        this.DetailOneIsVisible = true;
        this.IsNegativeObservation = false;
        // Pressing yes on a row already answered "P" clears it and hides the second detail section
        // and the parties. Otherwise it sets "P" and turns no off. IsNegativeObservation is set
        // false in both cases.
        if (subCat.i == "P")
        {
            this.DetailTwoIsVisible = false;
            this.RPsIsVisible = false;
            subCat.i = "";
            subCat.yb = "off";
            subCat.nb = "off";
        }
        else
        {
            this.DetailTwoIsVisible = true;
            this.RPsIsVisible = true;
            subCat.i = "P";
            subCat.yb = "on";
            subCat.nb = "off";
        }
    }

    /// <summary>Toggle the no (fail) answer of a safeguard</summary>
    /// <param name="selected">Selected sub category object</param>
    private void NoSelected(object selected)
    {
        if (!(selected is subCatDisplay subCat))
            return;
        // Pressing no toggles "F" the same way. Only setting it marks the observation negative,
        // and both detail sections are shown either way.
        if (subCat.i == "F")
        {
            subCat.i = "";
            subCat.yb = "off";
            subCat.nb = "off";
        }
        else
        {
            subCat.i = "F";
            subCat.yb = "off";
            subCat.nb = "on";
            this.IsNegativeObservation = true;
        }
        this.DetailOneIsVisible = true;
        this.DetailTwoIsVisible = true;
    }

    /// <summary>Decrease the number of unsafe observations for an inspection</summary>
    /// <param name="selected">Selected sub category object</param>
    private void UnSafeMinusSelected(object selected)
    {
        // The guard stops the count at zero: f "1" becomes "0", and a further press does nothing.
        // fc is kept equal to f.
        if (!(selected is subCatDisplay subCat) || int.Parse(subCat.f) <= 0)
            return;
        subCat.f = (int.Parse(subCat.f) - 1).ToString();
        subCat.fc = subCat.f;
        this.IsNegativeObservation = true;
    }

    /// <summary>Increase the number of unsafe observations for an inspection</summary>
    /// <param name="selected">Selected sub category object</param>
    private void UnSafePlusSelected(object selected)
    {
        if (!(selected is subCatDisplay subCat))
            return;
        // No upper bound is applied. fc mirrors the new f, and the negative details are shown.
        subCat.f = (int.Parse(subCat.f) + 1).ToString();
        subCat.fc = subCat.f;
        this.IsNegativeObservation = true;
        this.DetailOneIsVisible = true;
        this.DetailTwoIsVisible = true;
    }

    /// <summary>Decrease the number of safe observations for an inspection</summary>
    /// <param name="selected">Selected sub category object</param>
    private void SafeMinusSelected(object selected)
    {
        // The same floor at zero applies to p, with pc kept equal. Unlike the f decrement, this
        // leaves IsNegativeObservation and visibility unchanged.
        if (!(selected is subCatDisplay subCat) || int.Parse(subCat.p) <= 0)
            return;
        subCat.p = (int.Parse(subCat.p) - 1).ToString();
        subCat.pc = subCat.p;
    }

    /// <summary>Increase the number of safe observations for an inspection</summary>
    /// <param name="selected">Selected sub category object</param>
    private void SafePlusSelected(object selected)
    {
        if (!(selected is subCatDisplay subCat))
            return;
        // Raising p marks the observation positive and shows the details and the parties.
        subCat.p = (int.Parse(subCat.p) + 1).ToString();
        subCat.pc = subCat.p;
        this.DetailOneIsVisible = true;
        this.DetailTwoIsVisible = true;
        this.IsNegativeObservation = false;
        this.RPsIsVisible = true;
    }

    /// <summary>Update the observation or inspection details</summary>
    private async Task Update()
    {
      // Job type 6 saves an observation and every other type saves an inspection. The save chain
      // clears IsBusy itself before navigating back, and the final line clears it on paths that
      // stop early.
      this.IsBusy = true;
      if (this._Variables.CurrentJobType == 6)
        await this.UpdateObservation();
      else
        await this.UpdateInspection();
      this.IsBusy = false;
    }

    /// <summary>Update an inspection details</summary>
    private async Task UpdateInspection()
    {
        // Nothing is saved when HasNetwork returns false, also for offline jobs.
        if (await this._Variables.HasNetwork(true))
        {
            // With no subcategory selected, validation is skipped and only UpdatePhoto runs, so
            // SelectedSubCatId keeps its earlier value.
            if (SelectedSubCategory != null)
            {
                // The "s~ii" value is split into the shared SelectedSubCatId and ItemInstance
                // fields that the later save steps and their SQL read.
                string[] parts = SelectedSubCategory.Value.Split('~');
                SelectedSubCatId = parts[0];
                ItemInstance = parts[1];
                bool allAnswered = true;
                foreach (subCatDisplay subCategory in SubCategories)
                {
                    // In job mode "0", each shown row needs yes or no turned on. In other modes, a
                    // row fails the check when p and fc are both "0". One alert is shown per
                    // failing row, and any failure stops the save.
                    if (_Variables.CurrentJobMode == "0")
                    {
                        if (subCategory.yb == "off" && subCategory.nb == "off" || subCategory.yb == null && subCategory.nb == null)
                        {
                            await _DialogService.DisplayAlert(AppResources.NotificationAlertTitle, AppResources.YesNoAssignPhotoMsg, AppResources.BtnOkay);
                            allAnswered = false;
                        }
                    }
                    else if (subCategory.p == "0" && subCategory.fc == "0")
                    {
                        await _DialogService.DisplayAlert(AppResources.NotificationAlertTitle, AppResources.PassFailAssignPhotoMsg, AppResources.BtnOkay);
                        allAnswered = false;
                    }
                }
                // Moving a photo that already had a subcategory to a different one asks for
                // confirmation first. Cancelling stops the save.
                if (allAnswered && PassedSelectedItem.s != "0" && PassedSelectedItem.s != SelectedSubCatId)
                {
                    if (await Application.Current.MainPage.DisplayAlert(AppResources.InspectionAlertTitle, ObdaRix.Resources.AppResources.InspChangeRemovePhotoMsg, AppResources.BtnOkay, AppResources.BtnCancel))
                        await UpdatePhoto();
                }
                else if (allAnswered)
                    await UpdatePhoto();
            }
            else
                await UpdatePhoto();
        }
    }

    /// <summary>Update an observation details</summary>
    private async Task UpdateObservation()
    {
      // Without a selected observation, only the photo description is saved.
      if (this.SelectedObservation != null)
      {
        // The value splits into category, subcategory and instance, such as "0~0~-1" for a new
        // observation or "12~40~3" for an existing one.
        string[] parts = this.SelectedObservation.Value.Split('~');
        this.SelectedCatId = parts[0];
        this.SelectedSubCatId = parts[1];
        this.ItemInstance = parts[2];
        ObservableCollection<jobobs> observations = new ObservableCollection<jobobs>();
        jobobs job = new jobobs();
        job.cid = this.SelectedCatId;
        job.scid = this.SelectedSubCatId;
        job.ii = this.ItemInstance;
        job.obs = this.DescribeObservation;
        job.rec = this.EnterRecommendation;
        // SelectedObservationType must be set at this point, since its Value is read without a
        // null check.
        job.pf = this.SelectedObservationType.Value;
        if (this.ImmediatelyCorrectedCb)
          job.ic = "Y";
        else
          job.ic = "N";
        // Severity and contributing factor are sent only for a negative ("F") observation. Other
        // types send empty strings.
        if (this.SelectedObservationType.Value == "F")
        {
          if (this.SelectedSeverityRating != null)
            job.sr = this.SelectedSeverityRating.Value;
          else
            job.sr = "";
          if (this.SelectedContributingFactor != null)
            job.cf = this.SelectedContributingFactor.Value;
          else
            job.cf = "";
        }
        else
        {
          job.sr = "";
          job.cf = "";
        }
        job.scl = this.SelectedSubContractorList;
        observations.Add(job);
        // Online, the server's reply replaces the three shared ids, so a new observation carries
        // the ids the server assigned. job keeps the ids that were sent, which is why the local
        // mirror takes its insert branch for a new observation. A null reply stops the save after
        // the error dialog.
        if (this._Variables.JobStat == "online")
        {
          List<jobobs> result = await this.TryToUpdateObs(observations);
          if (result == null)
            return;
          this.SelectedCatId = result[0].cid;
          this.SelectedSubCatId = result[0].scid;
          this.ItemInstance = result[0].ii;
          // The local jobsubcat table is brought in line with the server before the photo
          // description is saved.
          await this.InsertUpdateObsOfflineAfterSave(job);
          await this.UpdatePhotoDesc();
        }
        else
          await this.InsertUpdateObsOffline(job);
      }
      else
        await this.UpdatePhotoDesc();
    }

    /// <summary>
    /// Writes the saved observation into the local jobsubcat table. A new observation (sent with
    /// ids "0", "0" and "-1") is inserted using the server-assigned ids held in the shared fields;
    /// an existing one is updated by job, s and ii. Exceptions are swallowed, so a local failure
    /// leaves only the server copy, with no message.
    /// </summary>
    private async Task InsertUpdateObsOfflineAfterSave(jobobs jo)
    {
      try
      {
        ArrayList queries = new ArrayList();
        string yb = "off";
        string nb = "off";
        string pc = "0";
        string fc = "0";
        // A positive type stores yes on with p 1 and f 0. Any other type stores no on with p 0 and
        // f 1.
        if (this.SelectedObservationType.Value == "P")
        {
          yb = "on";
          nb = "off";
          pc = "1";
          fc = "0";
        }
        else
        {
          yb = "off";
          nb = "on";
          pc = "0";
          fc = "1";
        }
        // The ic column stores the description and recommendation joined by '~', with apostrophes
        // doubled. LoadObservation and LoadObservations split it back on '~'.
        if (jo.cid == "0" && jo.scid == "0" && jo.ii == "-1")
          queries.Add("INSERT INTO jobsubcat(mj, s, c, n, i, pi, j, jc, yb, nb, p, f, op, of, m, t, u, ic, iv, ip, scl, udfOne, udfTwo, ii, im) VALUES(" + this._Variables.CurrentJobId.ToString() + "," + SqlNumber(this.SelectedSubCatId) + ", " + SqlNumber(this.SelectedCatId) + ", '', '" + SqlText(this.SelectedObservationType.Value) + "', '" + SqlText(this.SelectedObservationType.Value) + "', " + this._Variables.CurrentJobId.ToString() + ", " + SqlNumber(this.SelectedCatId) + ", '" + yb + "', '" + nb + "', " + pc + ", " + fc + ", " + pc + ", " + fc + ", 1, 0, 'N', '" + this.DescribeObservation?.Replace("'", "''") + "~" + this.EnterRecommendation?.Replace("'", "''") + "', '" + SqlText(jo.ic) + "', '" + SqlText(jo.sr) + "', '" + SqlText(jo.scl) + "', '" + SqlText(jo.cf) + "', '', " + SqlNumber(this.ItemInstance) + ", 0)");
        else
          queries.Add("UPDATE jobsubcat SET i = '" + SqlText(jo.pf) + "', yb = '" + yb + "', nb = '" + nb + "', p = " + pc + ", f = " + fc + ", ic = '" + jo.obs?.Replace("'", "''") + "~" + jo.rec?.Replace("'", "''") + "', iv = '" + SqlText(jo.ic) + "', ip = '" + SqlText(jo.sr) + "', scl = '" + SqlText(jo.scl) + "', udfOne = '" + SqlText(jo.cf) + "', udfTwo = '', im = '0' WHERE mj = " + this._Variables.CurrentJobId.ToString() + " and s = " + SqlNumber(jo.scid) + " and ii = " + SqlNumber(jo.ii));

        if (queries.Count <= 0)
          return;
        await App.Database.ExecuteTrans(queries);
        queries = new ArrayList();
      }
      catch
      {
      }
    }

    /// <summary>
    /// The offline counterpart of the save. A new observation gets its category, subcategory and
    /// instance chosen from the local tables, and an existing one is updated in place. There is no
    /// catch here, so a database or parse error propagates out of the save.
    /// </summary>
    private async Task InsertUpdateObsOffline(jobobs jo)
    {
      ArrayList queries = new ArrayList();
      int catId = 0;
      int subCatId = 0;
      // instance starts at 1, so the first new observation of a category gets 1 when no earlier
      // row exists.
      int instance = 1;
      string yb = "off";
      string nb = "off";
      int pc = 0;
      int fc = 0;
      if (this.SelectedObservationType.Value == "P")
      {
        yb = "on";
        nb = "off";
        pc = 1;
        fc = 0;
      }
      else
      {
        yb = "off";
        nb = "on";
        pc = 0;
        fc = 1;
      }
      if (jo.cid == "0" && jo.scid == "0" && jo.ii == "-1")
      {
        // Among the Adhoc categories, one with s 1 is taken for a positive type and one with s 2
        // for a negative type. If several match, the last in name order wins; if none does, catId
        // stays 0.
        foreach (cat category in await App.Database.QueryCatTable("SELECT c, n, r, i, s FROM cat WHERE r = 'Adhoc' ORDER BY n"))
        {
          if (this.SelectedObservationType.Value == "P" && category.s == 1)
            catId = category.c;
          else if (this.SelectedObservationType.Value == "F" && category.s == 2)
            catId = category.c;
        }
        // The last subcat row of that category supplies subCatId.
        foreach (subcat subCategory in await App.Database.QuerySubCatTable("SELECT s FROM subcat WHERE c = " + catId.ToString()))
          subCatId = subCategory.s;
        // The newest row by rowid for this job and category gives the next instance: an ii of 3
        // there makes this one 4.
        foreach (jobsubcat row in await App.Database.QueryJobSubCatTable("SELECT ii FROM jobsubcat WHERE mj = " + this._Variables.CurrentJobId.ToString() + " and c = " + catId.ToString() + " ORDER BY rowid DESC LIMIT 1"))
          instance = row.ii + 1;
        queries.Add("INSERT INTO jobsubcat(mj, s, c, n, i, pi, j, jc, yb, nb, p, f, op, of, m, t, u, ic, iv, ip, scl, udfOne, udfTwo, ii, im) VALUES(" + this._Variables.CurrentJobId.ToString() + "," + subCatId.ToString() + ", " + catId.ToString() + ", '', '" + SqlText(this.SelectedObservationType.Value) + "', '" + SqlText(this.SelectedObservationType.Value) + "', " + this._Variables.CurrentJobId.ToString() + ", " + catId.ToString() + ", '" + yb + "', '" + nb + "', " + pc.ToString() + ", " + fc.ToString() + ", " + pc.ToString() + ", " + fc.ToString() + ", 1, 0, 'N', '" + this.DescribeObservation?.Replace("'", "''") + "~" + this.EnterRecommendation?.Replace("'", "''") + "', '" + SqlText(jo.ic) + "', '" + SqlText(jo.sr) + "', '" + SqlText(jo.scl) + "', '" + SqlText(jo.cf) + "', '', " + instance.ToString() + ", 0)");
        // The chosen ids are written back to the shared fields so UpdatePhotoDesc links the photo
        // to the new row.
        this.SelectedSubCatId = subCatId.ToString();
        this.ItemInstance = instance.ToString();
      }
      else
        queries.Add("UPDATE jobsubcat SET i = '" + SqlText(jo.pf) + "', yb = '" + yb + "', nb = '" + nb + "', p = " + pc.ToString() + ", f = " + fc.ToString() + ", ic = '" + jo.obs?.Replace("'", "''") + "~" + jo.rec?.Replace("'", "''") + "', iv = '" + SqlText(jo.ic) + "', ip = '" + SqlText(jo.sr) + "', scl = '" + SqlText(jo.scl) + "', udfOne = '" + SqlText(jo.cf) + "', udfTwo = '', im = '0' WHERE mj = " + this._Variables.CurrentJobId.ToString() + " and s = " + SqlNumber(jo.scid) + " and ii = " + SqlNumber(jo.ii));

        if (queries.Count > 0)
        {
            await App.Database.ExecuteTrans(queries);
            queries = new ArrayList();
        }
        await UpdatePhotoDesc();
    }

    /// <summary>
    /// Update the photo details like adding description, etc.
    /// </summary>
    private async Task UpdatePhoto()
    {
        // A new instance is created only when a category and subcategory are selected and
        // AddInstanceCb is checked. Otherwise only the description and photo are saved.
        if (this.SelectedCategory != null && this.SelectedSubCategory != null && this.AddInstanceCb)
        {
            if (this._Variables.JobStat == "online")
            {
                // Online, the server creates the instance and its returned id becomes
                // ItemInstance. A null return stops the save after the error dialog.
                string newInstance = await this.TryToCreateSubCatInstance();
                if (newInstance == null)
                    return;
                this.ItemInstance = newInstance;
                // The local copy gets its own next number: the ii of the newest row for this job,
                // subcategory and category is incremented, so 1 gives 2. With no such row,
                // instance stays 0 and the INSERT ... SELECT copies nothing.
                int instance = 0;
                foreach (jobsubcat row in await App.Database.QueryJobSubCatTable("SELECT ii FROM jobsubcat WHERE mj = " + this._Variables.CurrentJobId + " and s = " + SqlNumber(this.SelectedSubCatId) + " and c = " + SqlNumber(this.SelectedCategory.Value) + " ORDER BY rowid DESC LIMIT 1"))
                    instance = row.ii + 1;
                ArrayList queries = new ArrayList();
                // The new row copies the identifying columns of one existing row, blanks the
                // answer, count and text columns, and uses the new ii.
                queries.Add("INSERT INTO jobsubcat SELECT mj, s, c, '', '', '', j, jc, '', '', 0, 0, 0, 0, m, t, '', '', '', '', 0, '', '', '', " + instance.ToString() + ", 0 FROM jobsubcat WHERE mj = " + this._Variables.CurrentJobId + " and s = " + SqlNumber(this.SelectedSubCatId) + " and c = " + SqlNumber(this.SelectedCategory.Value) + " LIMIT 1");
                if (queries.Count > 0)
                {
                    await App.Database.ExecuteTrans(queries);
                    queries = new ArrayList();
                }
                await this.UpdatePhotoDesc();
            }
            else
            {
                int instance = 0;
                foreach (jobsubcat row in await App.Database.QueryJobSubCatTable("SELECT ii FROM jobsubcat WHERE mj = " + this._Variables.CurrentJobId + " and s = " + SqlNumber(this.SelectedSubCatId) + " and c = " + SqlNumber(this.SelectedCategory.Value) + " ORDER BY rowid DESC LIMIT 1"))
                    instance = row.ii + 1;
                ArrayList queries = new ArrayList();
                queries.Add("INSERT INTO jobsubcat SELECT mj, s, c, '', '', '', j, jc, '', '', 0, 0, 0, 0, m, t, '', '', '', '', 0, '', '', '', " + instance.ToString() + ", 0 FROM jobsubcat WHERE mj = " + this._Variables.CurrentJobId + " and s = " + SqlNumber(this.SelectedSubCatId) + " and c = " + SqlNumber(this.SelectedCategory.Value) + " LIMIT 1");
                if (queries.Count > 0)
                {
                    await App.Database.ExecuteTrans(queries);
                    queries = new ArrayList();
                }
                // Offline, the locally computed number becomes the new ItemInstance.
                this.ItemInstance = instance.ToString();
                await UpdatePhotoDesc();
            }
        }
        else
            await this.UpdatePhotoDesc();
    }

    /// <summary>Update the photo description</summary>
    private async Task UpdatePhotoDesc()
    {
        // Online posts the description and then handles the image and subcategory through
        // UpdatePhotoFile. Offline writes the job, photo and optional new file in one transaction
        // and then goes straight to UpdateSubCat.
        if (this._Variables.JobStat == "online")
        {
            await TryToUpdatePicture();
            await UpdatePhotoFile();
        }
        else
        {
            ArrayList queries = new ArrayList();
            queries.Add("UPDATE jobs SET u = 'Y' WHERE j = " + this._Variables.CurrentJobId.ToString());
            // Apostrophes in PhotoDesc are doubled. The row is linked to SelectedSubCatId and
            // ItemInstance, which SqlNumber requires to be integer strings.
            queries.Add("UPDATE jobpics SET d = '" + this.PhotoDesc.Replace("'", "''") + "', p = 'na', f = 'Y', s = " + SqlNumber(this.SelectedSubCatId) + ", ii = " + SqlNumber(this.ItemInstance) + " WHERE r =" + SqlNumber(PassedSelectedItem.jobRecId));
            if (this.ImageEdited)
            {
                // The loop picks the first free name: with new_0.jpg and new_1.jpg present, it
                // writes new_2.jpg. The first pass checks new_0.jpg again before the index moves
                // on.
                string path = this._Variables.GetFolderPath() + "new_0.jpg";
                for (int index = 0; File.Exists(path); ++index)
                    path = this._Variables.GetFolderPath() + "new_" + index.ToString() + ".jpg";
                File.WriteAllBytes(path, this.CurrentImage);
                // The photo row then points at the new file. The file it pointed at before is not
                // touched here.
                queries.Add("UPDATE jobpics SET n = '" + SqlText(path) + "' WHERE r =" + SqlNumber(PassedSelectedItem.jobRecId));
            }
            if (queries.Count > 0)
            {
                await App.Database.ExecuteTrans(queries);
                queries = new ArrayList();
            }
            await this.UpdateSubCat();
        }
    }

    /// <summary>Update the photo image and/or file</summary>
    private async Task UpdatePhotoFile()
    {
        // An edited image is uploaded with the description and ids. A reply of "ok" in any letter
        // case continues to the subcategory update, or goes back to the photo list when there is
        // no subcategory.
        if (this.ImageEdited)
        {
            string updateMsg = await this.TryToUpdatePhoto();
            if (updateMsg.ToLower() == "ok")
            {
                if (this.SelectedSubCatId != "0")
                    await this.UpdatePhotoSubCat();
                else
                {
                    PhotoViewModel.reloadPhotos = true;
                    this.IsBusy = false;
                    await this.Routing.GoBack();
                }
            }
            else
            {
                // Any other reply is searched for text between '!' and '*', which becomes the
                // upgrade prompt; "x!Limit reached*" shows "Limit reached". Without both markers
                // in that order, including the "" returned after an error, nothing more happens
                // and the page stays open.
                int startPos = updateMsg.IndexOf("!");
                int endPos = updateMsg.IndexOf("*");
                if (startPos > -1 && endPos > startPos && await Application.Current.MainPage.DisplayAlert(AppResources.UpgradeFullVersionTitle + "?", updateMsg.Substring(startPos + 1, endPos - startPos - 1), AppResources.BtnUpgrade, AppResources.BtnCancel))
                    await Application.Current.MainPage.Navigation.PushAsync(new InAppUpgradePage());
            }
        }
        else if (this.SelectedSubCatId != "0")
            await this.UpdatePhotoSubCat();
        else
        {
            // Without an edit or a subcategory nothing more is sent, since the description was
            // already posted. The reload flag is raised and IsBusy is cleared before going back.
            PhotoViewModel.reloadPhotos = true;
            this.IsBusy = false;
            await this.Routing.GoBack();
        }
    }

    /// <summary>Update the photo image for the sub category</summary>
    private async Task UpdatePhotoSubCat()
    {
        // The photo is linked to the subcategory and instance on the server first. Observation
        // jobs stop there, while inspection jobs go on to save the answers in UpdateSubCat. A
        // failed link shows its error, and the steps still continue.
        await this.TryToUpdatePictureSubCatIdv();
        if (this._Variables.CurrentJobType == 6)
        {
            PhotoViewModel.reloadPhotos = true;
            this.IsBusy = false;
            await this.Routing.GoBack();
        }
        else
            await this.UpdateSubCat();
    }

    /// <summary>Update the sub category for an observation</summary>
    private async Task UpdateSubCat()
    {
        // Writes every row in SubCategories to the local jobsubcat table in one transaction,
        // online as well as offline. Online then posts the rows to the server, and the method ends
        // by raising the reload flag and going back.
        double safeCnt = 0.0;
        double unSafeCnt = 0.0;
        ArrayList queries = new ArrayList();
        foreach (subCatDisplay subCategory in this.SubCategories)
        {
            // Rows take ItemInstance unless it is still "-1", so an instance created by
            // UpdatePhoto relabels the shown row before it is written.
            if (this.ItemInstance != subCategory.ii && this.ItemInstance != "-1")
                subCategory.ii = this.ItemInstance;
            if (this.ImportantCb)
                subCategory.im = "1";
            else
                subCategory.im = "0";
            // Apostrophes are removed from the comments rather than doubled, so "it's" is stored
            // as "its".
            subCategory.ic = this.Comments.Replace("'", "");
            if (this.ImmediatelyCorrectedCb)
                subCategory.iv = "Y";
            else
                subCategory.iv = "N";
            // The "None" severity has Value "-1", which is not empty, so it is stored as "-1".
            // Only a null or empty selection stores an empty ip.
            if (this.SelectedSeverityRating != null && !string.IsNullOrEmpty(this.SelectedSeverityRating.Value))
                subCategory.ip = this.SelectedSeverityRating.Value;
            else
                subCategory.ip = string.Empty;
            if (this.SelectedContributingFactor != null)
                subCategory.udfOne = this.SelectedContributingFactor.Value;
            subCategory.scl = this.SelectedSubContractorList;
            // Counter rows (m "1") are written when any current or baseline count is above zero,
            // so lowering 2 to 0 still saves the 0. Offline the job row is marked changed; online
            // the baselines op and of move to the new counts.
            if (subCategory.m == "1" && (int.Parse(subCategory.p) > 0 || int.Parse(subCategory.f) > 0 || int.Parse(subCategory.opc) > 0 || int.Parse(subCategory.ofc) > 0))
            {
                safeCnt += double.Parse(subCategory.p);
                unSafeCnt += double.Parse(subCategory.f);
                queries.Add("UPDATE jobsubcat SET i = '', yb = 'off', nb = 'off', p = " + SqlNumber(subCategory.p) + ", f = " + SqlNumber(subCategory.f) + ", ic = '" + SqlText(subCategory.ic) + "', iv = '" + SqlText(subCategory.iv) + "', ip = '" + SqlText(subCategory.ip) + "', scl = '" + SqlText(subCategory.scl) + "', udfOne = '" + SqlText(subCategory.udfOne) + "', udfTwo = '" + SqlText(subCategory.udfTwo) + "', im = '" + SqlText(subCategory.im) + "' WHERE mj = " + this._Variables.CurrentJobId.ToString() + " and s = " + SqlNumber(subCategory.s) + " and ii = " + SqlNumber(subCategory.ii));
                if (this._Variables.JobStat == "offline")
                    queries.Add("UPDATE jobs SET u = 'Y' WHERE j = " + this._Variables.CurrentJobId.ToString());
                else
                    queries.Add("UPDATE jobsubcat SET op = " + SqlNumber(subCategory.p) + ", of = " + SqlNumber(subCategory.f) + " WHERE mj = " + this._Variables.CurrentJobId.ToString() + " and s = " + SqlNumber(subCategory.s) + " and ii = " + SqlNumber(subCategory.ii));
            }
            // Yes/no rows: yes on writes a pass with p 1 and f 0. Otherwise, no off on a row
            // loaded as "F" (pi) writes a cleared row with p and f set to -1.
            if (subCategory.yb == "on")
            {
                queries.Add("UPDATE jobsubcat SET i = 'P', yb = '" + SqlText(subCategory.yb) + "', nb = '" + SqlText(subCategory.nb) + "', p = 1, f = 0, ic = '" + SqlText(subCategory.ic) + "', iv = '" + SqlText(subCategory.iv) + "', ip = '" + SqlText(subCategory.ip) + "', scl = '" + SqlText(subCategory.scl) + "', udfOne = '" + SqlText(subCategory.udfOne) + "', udfTwo = '" + SqlText(subCategory.udfTwo) + "', im = '" + SqlText(subCategory.im) + "' WHERE mj = " + this._Variables.CurrentJobId.ToString() + " and s = " + SqlNumber(subCategory.s) + " and ii = " + SqlNumber(subCategory.ii));
                if (this._Variables.JobStat == "offline")
                    queries.Add("UPDATE jobs SET u = 'Y' WHERE j = " + this._Variables.CurrentJobId.ToString());
                ++safeCnt;
            }
            else if (subCategory.nb == "off" && subCategory.pi == "F")
            {
                queries.Add("UPDATE jobsubcat SET i = '', yb = 'off', nb = 'off', p = -1, f = -1, ic = '" + SqlText(subCategory.ic) + "', iv = '" + SqlText(subCategory.iv) + "', ip = '" + SqlText(subCategory.ip) + "', scl = '" + SqlText(subCategory.scl) + "', udfOne = '" + SqlText(subCategory.udfOne) + "', udfTwo = '" + SqlText(subCategory.udfTwo) + "', im = '" + SqlText(subCategory.im) + "' WHERE mj = " + this._Variables.CurrentJobId.ToString() + " and s = " + SqlNumber(subCategory.s) + " and ii = " + SqlNumber(subCategory.ii));
                if (this._Variables.JobStat == "offline")
                    queries.Add("UPDATE jobs SET u = 'Y' WHERE j = " + this._Variables.CurrentJobId.ToString());
            }
            // The same test runs for the no button: no on writes a fail with p 0 and f 1, and yes
            // off on a row loaded as "P" writes the cleared form. Loading "P" and pressing yes
            // again leaves both off, so only this second cleared branch fires.
            if (subCategory.nb == "on")
            {
                queries.Add("UPDATE jobsubcat SET i = 'F', yb = '" + SqlText(subCategory.yb) + "', nb = '" + SqlText(subCategory.nb) + "', p = 0, f = 1, ic = '" + SqlText(subCategory.ic) + "', iv = '" + SqlText(subCategory.iv) + "', ip = '" + SqlText(subCategory.ip) + "', scl = '" + SqlText(subCategory.scl) + "', udfOne = '" + SqlText(subCategory.udfOne) + "', udfTwo = '" + SqlText(subCategory.udfTwo) + "', im = '" + SqlText(subCategory.im) + "' WHERE mj = " + this._Variables.CurrentJobId.ToString() + " and s = " + SqlNumber(subCategory.s) + " and ii = " + SqlNumber(subCategory.ii));
                if (this._Variables.JobStat == "offline")
                    queries.Add("UPDATE jobs SET u = 'Y' WHERE j = " + this._Variables.CurrentJobId.ToString());
                ++unSafeCnt;
            }
            else if (subCategory.yb == "off" && subCategory.pi == "P")
            {
                queries.Add("UPDATE jobsubcat SET i = '', yb = 'off', nb = 'off', p = -1, f = -1, ic = '" + SqlText(subCategory.ic) + "', iv = '" + SqlText(subCategory.iv) + "', ip = '" + SqlText(subCategory.ip) + "', scl = '" + SqlText(subCategory.scl) + "', udfOne = '" + SqlText(subCategory.udfOne) + "', udfTwo = '" + SqlText(subCategory.udfTwo) + "', im = '" + SqlText(subCategory.im) + "' WHERE mj = " + this._Variables.CurrentJobId.ToString() + " and s = " + SqlNumber(subCategory.s) + " and ii = " + SqlNumber(subCategory.ii));
                if (this._Variables.JobStat == "offline")
                    queries.Add("UPDATE jobs SET u = 'Y' WHERE j = " + this._Variables.CurrentJobId.ToString());
            }
        }
        if (queries.Count > 0)
        {
            await App.Database.ExecuteTrans(queries);
            queries = new ArrayList();
        }
        // Online, the rows and category comments go to the server after the local write. A failure
        // there only shows an error, and both branches go back.
        if (this._Variables.JobStat == "online")
        {
            await this.TryToUpdateSubCatJobType();
            PhotoViewModel.reloadPhotos = true;
            this.IsBusy = false;
            await this.Routing.GoBack();
        }
        else
        {
            PhotoViewModel.reloadPhotos = true;
            this.IsBusy = false;
            await this.Routing.GoBack();
        }
    }

    /// <summary>Delete the selected Photo</summary>
    private async Task DeleteInspectionPhoto()
    {
        // Nothing happens unless the user confirms in the dialog.
        if (await Application.Current.MainPage.DisplayAlert(AppResources.DeletePhotoConfirmTitle, AppResources.DeletePhotoConfirmMsg, AppResources.BtnDeletePhoto, AppResources.BtnCancel))
        {
            this.IsBusy = true;
            if (this._Variables.JobStat == "online")
            {
                // When the delete call returns an empty string, which is also what
                // TryToDeletePicture returns after an error, the page stays open and leaves its
                // busy state.
                if (!(await this.TryToDeletePicture() != ""))
                {
                    this.IsBusy = false;
                    return;
                }
                PhotoViewModel.reloadPhotos = true;
                this.IsBusy = false;
                await this.Routing.GoBack();
            }
            else
            {
                // Offline, the photo row is marked with del = 1 rather than removed, and the job
                // row is marked with u = 'Y'.
                ArrayList queries = new ArrayList();
                queries.Add("UPDATE jobs SET u = 'Y' WHERE j = " + this._Variables.CurrentJobId.ToString());
                queries.Add("UPDATE jobpics SET del = 1 WHERE r = " + SqlNumber(PassedSelectedItem.jobRecId));
                if (queries.Count > 0)
                {
                    await App.Database.ExecuteTrans(queries);
                    queries = new ArrayList();
                }
                PhotoViewModel.reloadPhotos = true;
                this.IsBusy = false;
                await this.Routing.GoBack();
            }
        }
    }

    /// <summary>Cancel observation/inspection</summary>
    private async Task CancelInspection()
    {
        // Declining keeps the page and its unsaved edits. Confirming discards them, and clearing
        // _initialLoad makes the next appearance reload everything.
        if (!await Application.Current.MainPage.DisplayAlert(AppResources.ConfirmCancelTitle, AppResources.ConfirmCancelMsg, AppResources.BtnOkay, AppResources.BtnNo))
            return;
        this._initialLoad = false;
        PhotoViewModel.reloadPhotos = true;
        this.IsBusy = false;
        await this.Routing.GoBack();
    }

    /// <summary>Get the list of Observation types for the drop down</summary>
    private void LoadObservationTypes()
    {
        // The list is built once per view model: Negative ("F") starts checked and Positive ("P")
        // follows. The labels are fixed English text.
        if (this.ObservationType.Count > 0)
            return;
        this.ObservationType.Add(new RadioButtonListItem()
        {
            Value = "F",
            Color = RadioButtonColor.Red,
            Label = "Negative",
            IsChecked = true
        });
        this.ObservationType.Add(new RadioButtonListItem()
        {
            Value = "P",
            Color = RadioButtonColor.Green,
            Label = "Positive"
        });
    }

    /// <summary>Get the list of observations for the drop down</summary>
    private async Task LoadObservations()
    {
        // The offline query aliases jobsubcat columns to the observation fields and lists the
        // highest instance first.
        try
        {
            List<jobobs> Observations;
            if (this._Variables.JobStat == "online")
            {
                this.ObservationList.Clear();
                Observations = await this.TryToGetObservations();
            }
            else
            {
                this.ObservationList.Clear();
                Observations = await App.Database.QueryJobObsTable("SELECT '0' AS jcid, jobsubcat.c AS cid, jobsubcat.s AS scid, jobsubcat.ii, jobsubcat.ic AS obs, jobsubcat.i AS pf, jobsubcat.iv AS ic, jobsubcat.ip AS sr, jobsubcat.udfOne AS cf, jobsubcat.scl FROM jobsubcat WHERE jobsubcat.mj = ? ORDER BY jobsubcat.ii DESC", this._Variables.CurrentJobId.ToString());
            }
            // The fixed "Create New Observation" entry with "0~0~-1" comes first. A null online
            // result makes the loop below throw, which the catch swallows, leaving only this
            // entry.
            DropDownListItem selectedItem = new DropDownListItem();
            selectedItem.Value = "0~0~-1";
            selectedItem.Text = "Create New Observation";
            this.ObservationList.Add(selectedItem);
            foreach (jobobs job in Observations)
            {
                selectedItem = new DropDownListItem();
                // Each entry's value is cid~scid~ii. The label is obsd, or the part of obs before
                // the first '~' when obs holds description and recommendation.
                selectedItem.Value = job.cid + "~" + job.scid + "~" + job.ii;
                selectedItem.Text = job.obsd;
                if (job.obs.Contains("~"))
                {
                    string[] obsParts = job.obs.Split('~');
                    selectedItem.Text = obsParts[0];
                }
                this.ObservationList.Add(selectedItem);
            }
            // The entry for PassedSelectedItem is selected and then loaded explicitly, since
            // OnPropertyChanged does not react during the first load. An unmatched photo leaves no
            // selection.
            this.SelectedObservation = this.ObservationList.FirstOrDefault<DropDownListItem>(x => x.Value == PassedSelectedItem.c + "~" + PassedSelectedItem.s + "~" + PassedSelectedItem.ii);
            if (this.SelectedObservation == null)
                return;
            await this.LoadObservation();
        }
        catch
        {
        }
    }

    /// <summary>Get the selected obeservation</summary>
    private async Task LoadObservation()
    {
      try
      {
        // For the create entry, the form is reset to blanks, the first severity and factor items
        // (the "None" entries) and no parties. The lookup below still runs, with scid "0" and ii
        // "-1".
        if (this.SelectedObservation.Value == "0~0~-1")
        {
          this.IsObservationSelected = true;
          this.DescribeObservation = "";
          this.EnterRecommendation = "";
          this.ImmediatelyCorrectedCb = false;
          this.SelectedSeverityRating = this.SeverityRatingList.FirstOrDefault<DropDownListItem>();
          this.SelectedContributingFactor = this.ContributingFactorList.FirstOrDefault<DropDownListItem>();
          this.SelectedSubContractorList = "";
        }
        string[] selectedObs = this.SelectedObservation.Value.Split('~');
        List<jobobs> Observations;
        if (this._Variables.JobStat == "online")
        {
          Observations = await this.TryToGetObservations();
          // Online refetches the full observation list on each call. A null or empty result ends
          // here and leaves the form as it was.
          if (Observations == null || !Observations.Any<jobobs>())
            return;
        }
        else
        {
          Observations = await App.Database.QueryJobObsTable("SELECT '0' AS jcid, jobsubcat.c AS cid, jobsubcat.s AS scid, jobsubcat.ii, jobsubcat.ic AS obs, jobsubcat.i AS pf, jobsubcat.iv AS ic, jobsubcat.ip AS sr, jobsubcat.udfOne AS cf, jobsubcat.scl FROM jobsubcat WHERE jobsubcat.mj = ? ORDER BY jobsubcat.ii DESC", this._Variables.CurrentJobId.ToString());
          if (Observations == null || !Observations.Any<jobobs>())
            return;
        }
        foreach (jobobs job in Observations)
        {
          // Rows are matched on scid and ii only; the category part of the value is not compared.
          if (job.scid == selectedObs[1] && job.ii == selectedObs[2])
          {
            this.IsObservationSelected = true;
            // Setting the type can raise the observation-type branch of OnPropertyChanged after
            // the first load. A pf other than "F" or "P" leaves it null, and the Value read below
            // then throws into the catch.
            this.SelectedObservationType = this.ObservationType.FirstOrDefault<RadioButtonListItem>(x => x.Value == job.pf);
            this.DescribeObservation = job.obs;
            this.EnterRecommendation = job.rec;
            // An obs of "Loose rail~Tighten bolts" gives the description "Loose rail" and the
            // recommendation "Tighten bolts". Without '~', the description is obs and the
            // recommendation comes from rec.
            if (job.obs.Contains("~"))
            {
              string[] obsParts = job.obs.Split('~');
              this.DescribeObservation = obsParts[0];
              this.EnterRecommendation = obsParts[1];
            }
            if (job.ic == "Y")
              this.ImmediatelyCorrectedCb = true;
            else
              this.ImmediatelyCorrectedCb = false;
            this.SelectedSeverityRating = this.SeverityRatingList.FirstOrDefault<DropDownListItem>(x => x.Value == job.sr);
            this.SelectedContributingFactor = this.ContributingFactorList.FirstOrDefault<DropDownListItem>(x => x.Value == job.cf);
            this.SelectedSubContractorList = job.scl;
            // A positive observation keeps the parties shown but does not rebuild their list here.
            // A negative one rebuilds it for the loaded scl.
            if (this.SelectedObservationType.Value == "P")
            {
              this.DetailTwoIsVisible = true;
              this.IsNegativeObservation = false;
              this.RPsIsVisible = true;
            }
            else
            {
              this.DetailTwoIsVisible = true;
              this.IsNegativeObservation = true;
              this.RPsIsVisible = true;
              await this.ShowSelectedRPs(true);
            }
          }
        }
      }
      catch
      {
      }
    }

    /// <summary>Get the severity ratings available for a safeguard</summary>
    private async Task LoadSeverityRating()
    {
        // Read from the local table in both online and offline mode.
        List<severityRatings> allRatings = await App.Database.QuerySeverityRatingsTable("SELECT i, dn, n FROM severityRatings");
        this.SeverityRatingList.Clear();
        // A "None" item with Value "-1" leads the list, localised when the app language is not
        // English.
        DropDownListItem selectedItem = new DropDownListItem();
        selectedItem.Value = "-1";
        selectedItem.Text = "None";
        if (selectedItem.Text == "None" && !this._Variables.IsEnglish())
            selectedItem.Text = AppResources.DdlItemNone;
        this.SeverityRatingList.Add(selectedItem);
        int idx = 0;
        foreach (severityRatings sr in allRatings)
        {
            // The header comes from the first row's dn. Text already containing "Severity Rating"
            // uses the localised default; anything else, such as "Risk Level", becomes that text
            // followed by LblOptional in parentheses. With no rows, the header stays empty.
            if (idx == 0)
                this.SevertyRatingHeader = !sr.dn.Contains("Severity Rating") ? sr.dn + " (" + AppResources.LblOptional + ")" : AppResources.DdlSeverityRatingOptional;
            selectedItem = new DropDownListItem();
            selectedItem.Value = sr.i;
            selectedItem.Text = sr.n;
            this.SeverityRatingList.Add(selectedItem);
            ++idx;
        }
    }

    /// <summary>Get the contributing factors available for a safeguard</summary>
    private async Task LoadContributingFactors()
    {
        List<contributingFactors> allFactors = await App.Database.QueryContributingFactorsTable("SELECT i, dn, n FROM contributingFactors");
        this.ContributingFactorList.Clear();
        // Built the same way as the severity list, but the "None" item's Value is the empty
        // string, which the saves store as an empty factor.
        DropDownListItem selectedItem = new DropDownListItem();
        selectedItem.Value = "";
        selectedItem.Text = "None";
        if (selectedItem.Text == "None" && !this._Variables.IsEnglish())
            selectedItem.Text = AppResources.DdlItemNone;
        this.ContributingFactorList.Add(selectedItem);
        int idx = 0;
        foreach (contributingFactors cf in allFactors)
        {
            if (idx == 0)
                this.ContributingFactorHeader = !cf.dn.Contains("Contributing Factor") ? cf.dn + " (" + AppResources.LblOptional + ")" : AppResources.DdlContributingFactorOptional;
            selectedItem = new DropDownListItem();
            selectedItem.Value = cf.i;
            selectedItem.Text = cf.n;
            this.ContributingFactorList.Add(selectedItem);
            ++idx;
        }
    }

    /// <summary>
    /// Show the list of selected responsible parties related to the current customer
    /// </summary>
    private async Task ShowSelectedRPs(bool defaultLoad)
    {
        // Hides the navigation back button of the main page before the list is rebuilt.
        NavigationPage.SetHasBackButton(Application.Current.MainPage, false);
        this.RPList?.Clear();
        // The available list is re-read from _Variables on each call, so changes made by AddNewRPs
        // appear on the next call.
        this.AvailableSubContractorList = this._Variables.CurrentSubContractors;
        // With no available parties the list stays empty, the section is hidden and the label is
        // not updated.
        if (this.AvailableSubContractorList != "")
        {
            // For available "7~Acme^9~Beta", selected "9" and an empty search, two items are
            // built, Beta is checked, and the label reads "1 " plus BtnRPsSelected. Each non-empty
            // entry must contain '~', since parts[1] is read directly.
            string[] allScls = this.AvailableSubContractorList.Split('^');
            string[] selScls = this.SelectedSubContractorList.Split(',');
            int selectedCount = 0;
            foreach (string entry in allScls)
            {
                if (!(entry == ""))
                {
                    string[] parts = entry.Split('~');
                    // The search is a substring match on the name that ignores case, so "ac"
                    // matches "Acme".
                    if (this.RPSearch == "" || this.RPSearch != "" && parts[1].ToLower().Contains(this.RPSearch.ToLower()))
                    {
                        if (this.SelectedSubContractorList != "")
                        {
                            bool isChecked = false;
                            foreach (string selectedId in selScls)
                            {
                                if (selectedId != "")
                                {
                                    isChecked = false;
                                    if (!(parts[0] != selectedId))
                                    {
                                        isChecked = true;
                                        // selectedCount counts only the checked parties that
                                        // are visible after the search filter, so the "selected"
                                        // label can show fewer than are actually saved.
                                        ++selectedCount;
                                        break;
                                    }
                                }
                            }
                            this.RPList.Add(new CheckboxListItem()
                            {
                                Color = CheckboxColor.Green,
                                Value = parts[0],
                                Label = parts[1],
                                IsChecked = isChecked
                            });
                        }
                        else
                        {
                            this.RPList.Add(new CheckboxListItem()
                            {
                                Color = CheckboxColor.Green,
                                Value = parts[0],
                                Label = parts[1],
                                IsChecked = false
                            });
                        }
                    }
                }
            }
            this.AddRPText = selectedCount.ToString() + " " + AppResources.BtnRPsSelected;
            // With defaultLoad true, the list refreshes in the background and the main stack
            // stays. With false, the first RP panel opens in place of the main stack.
            if (defaultLoad)
            {
                this.RPStackOneIsVisible = false;
            }
            else
            {
                this.MainStackIsVisible = false;
                this.RPStackOneIsVisible = true;
                this.RPStackTwoIsVisible = false;
            }
        }
        else
            this.RPsIsVisible = false;
    }

    /// <summary>
    /// Add more RPs from the list to be available for the customer
    /// </summary>
    private async Task AddMoreRPs()
    {
        // Switches to the second RP panel, which lists parties not yet in the available list, and
        // loads them.
        NavigationPage.SetHasBackButton(Application.Current.MainPage, false);
        this.MainStackIsVisible = false;
        this.RPStackOneIsVisible = false;
        this.RPStackTwoIsVisible = true;
        await this.LoadNewRPs();
    }

    /// <summary>Search responsible parties from the list of RPs for the customer</summary>
    private async Task SearchRPs() => await this.ShowSelectedRPs(false);

    /// <summary>Add the selected responsible parties</summary>
    private async Task AcceptRPs()
    {
      // Builds the saved selection. The entries from HiddenSelectedParties come first, then each
      // checked visible item whose id is not yet present. With hidden ["3"] and item 5 checked,
      // the result is "3,5" and the label shows 2. The selection is only persisted when a save
      // writes SelectedSubContractorList as scl.
      this.MainStackIsVisible = true;
      this.RPStackOneIsVisible = false;
      var hidden = HiddenSelectedParties(this.SelectedSubContractorList, this.RPList);
      string scls = string.Join(",", hidden);
      int selectedCount = hidden.Count;
      foreach (CheckboxListItem rp in this.RPList)
      {
        if (rp.IsChecked)
        {
          if (scls == "")
            scls = rp.Value;
          else if (!scls.Split(',').Contains(rp.Value))
            scls = scls + "," + rp.Value;
          ++selectedCount;
        }
      }
      this.AddRPText = selectedCount.ToString() + " " + AppResources.BtnRPsSelected;
      this.SelectedSubContractorList = scls;
    }

    /// <summary>
    /// Close the responsible parties list view without doing any operations to the selection
    /// </summary>
    private async Task CancelRPs()
    {
        // Only the panels change. SelectedSubContractorList keeps its earlier value, and the
        // checkboxes are rebuilt from it on the next ShowSelectedRPs.
        this.MainStackIsVisible = true;
        this.RPStackOneIsVisible = false;
    }

    /// <summary>Search new responsible parties/contractors available</summary>
    private async Task SearchNewRPs() => await this.LoadNewRPs();

    /// <summary>Get new responsible parties/contractors available</summary>
    private async Task LoadNewRPs()
    {
        // The row cap is 1000 for a search and 50 when the search box is empty.
        int maxRows = 1000;
        var settings = await App.Database.QueryAccountSettingsTable("SELECT * FROM accountSettings");
        string useSCInclude = "";
        // The last accountSettings row decides the mode. With no rows, useSCInclude stays empty
        // and the include list is used.
        foreach (accountSettings setting in settings)
            useSCInclude = setting.sci;
        if (this.AddNewRPSearch == "")
            maxRows = 50;
        this.AddNewRPList.Clear();
        List<responsibleParties> respPartyList;
        // "N" lists every party not excluded for the customer; anything else lists only the
        // parties included for the customer. The name filter wraps the search in '%' for LIKE, so
        // "et" matches "Beta".
        if (useSCInclude == "N")
        {
            string queryString = "SELECT i FROM responsiblePartiesCustomerExcludes WHERE c = " + this._Variables.CurrentCustomerId;
            respPartyList = await App.Database.QueryRPTable("SELECT * FROM responsibleParties WHERE n LIKE ? AND i NOT IN (" + queryString + ") LIMIT ?", "%" + this.AddNewRPSearch + "%", maxRows.ToString());
        }
        else
        {
            string queryString = "SELECT i FROM responsiblePartiesCustomerIncludes WHERE c = " + this._Variables.CurrentCustomerId;
            respPartyList = await App.Database.QueryRPTable("SELECT * FROM responsibleParties WHERE n LIKE ? AND i IN (" + queryString + ") LIMIT ?", "%" + this.AddNewRPSearch + "%", maxRows.ToString());
        }
        foreach (responsibleParties rp in respPartyList)
        {
            // Parties already in the available list are skipped by looking for "id~name" in it,
            // such as "9~Beta" inside "7~Acme^9~Beta".
            if (this.AvailableSubContractorList.IndexOf("^" + rp.i + "~" + rp.n) < 0 && this.AvailableSubContractorList.IndexOf(rp.i + "~" + rp.n) < 0)
            {
                this.AddNewRPList.Add(new CheckboxListItem()
                {
                    Color = CheckboxColor.Green,
                    Value = rp.i,
                    Label = rp.n,
                    IsChecked = false
                });
            }
        }
    }

    /// <summary>Update the responsible parties/contractors available</summary>
    private async Task AddNewRPs()
    {
        // Rebuilds the whole available list. Every current party is kept and checked candidates
        // are appended; scl joins "id~name" entries with '^' and ids joins the ids with ','. For
        // current "7~Acme" and checked candidate 9 Beta, scl is "7~Acme^9~Beta" and ids is "7,9".
        string scl = "";
        string ids = "";
        // The search is cleared first so that RPList holds every party of the customer, and all
        // of them are kept in the rebuilt list.
        this.RPSearch = "";
        await this.ShowSelectedRPs(true);
        foreach (CheckboxListItem rp in this.RPList)
        {
            if (scl == "")
                scl = rp.Value + "~" + rp.Label;
            else
                scl = scl + "^" + rp.Value + "~" + rp.Label;
            if (ids == "")
                ids = rp.Value;
            else
                ids = ids + "," + rp.Value;
        }
        foreach (CheckboxListItem rp in this.AddNewRPList)
        {
            if (rp.IsChecked)
            {
                if (scl == "")
                    scl = rp.Value + "~" + rp.Label;
                else
                    scl = scl + "^" + rp.Value + "~" + rp.Label;
                if (ids == "")
                    ids = rp.Value;
                else
                    ids = ids + "," + rp.Value;
            }
        }
        // Online posts the ids and offline stores scl on the job row. In both cases
        // _Variables.CurrentSubContractors is replaced, also when the post fails and only its
        // error dialog shows.
        if (this._Variables.JobStat == "online")
        {
            await this.TryToUpdateRespParty(ids);
            this._Variables.CurrentSubContractors = scl;
        }
        else
        {
            ArrayList queries = new ArrayList();
            queries.Add("UPDATE jobs SET scl = '" + scl.Replace("'", "''") + "' WHERE j = " + this._Variables.CurrentJobId);
            if (queries.Count > 0)
            {
                await App.Database.ExecuteTrans(queries);
                queries = new ArrayList();
            }
            this._Variables.CurrentSubContractors = scl;
        }
        // Reopens the first RP panel with the new parties listed.
        await this.ShowSelectedRPs(false);
    }

    /// <summary>Update responsible parties/contractors to the database</summary>
    /// <param name="sclIds">Selected responsible parties/contractors ids</param>
    private async Task TryToUpdateRespParty(string sclIds)
    {
        // Posts the ids as a form with the device and user identifiers. The reply is not read, so
        // only an exception counts as a failure and shows the error dialog.
        try
        {
            Dictionary<string, string> keyValues = new Dictionary<string, string>();
            keyValues["uuid"] = this._Variables.UUID;
            keyValues["userid"] = this._Variables.Userid;
            keyValues["jobid"] = this._Variables.CurrentJobId.ToString();
            keyValues["rpList"] = sclIds;
            using (HttpClient httpClient = new HttpClient())
                await httpClient.PostAsync(this._Variables.GetServerDomain() + "/loginserv.asmx/updaterespparty", new FormUrlEncodedContent(keyValues));
        }
        catch
        {
            await this._DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.UpdateRespPartyProblemMsg, AppResources.BtnOkay);
        }
    }

    /// <summary>
    /// Posts only the description for the photo record. The reply is not checked, and an exception
    /// becomes the error dialog.
    /// </summary>
    private async Task TryToUpdatePicture()
    {
        try
        {
            Dictionary<string, string> keyValues = new Dictionary<string, string>();
            keyValues["userid"] = this._Variables.Userid;
            keyValues["uuid"] = this._Variables.UUID;
            keyValues["picRecId"] = PassedSelectedItem.jobRecId;
            keyValues["desc"] = this.PhotoDesc;
            using (HttpClient httpClient = new HttpClient())
                await httpClient.PostAsync(this._Variables.GetServerDomain() + "/loginserv.asmx/updatePicture", new FormUrlEncodedContent(keyValues));
        }
        catch
        {
            await this._DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.PhotoUpdatePictureErrorMsg, AppResources.BtnOkay);
        }
    }

    /// <summary>Try to create a new sub category instance</summary>
    /// <returns>String</returns>
    private async Task<string> TryToCreateSubCatInstance()
    {
        // Asks the server for a new instance of SelectedSubCatId, sending catid "0", and returns
        // the reply text as the instance id.
        try
        {
            Dictionary<string, string> keyValues = new Dictionary<string, string>();
            keyValues["userid"] = this._Variables.Userid;
            keyValues["jobid"] = this._Variables.CurrentJobId.ToString();
            keyValues["catid"] = "0";
            keyValues["subcatid"] = this.SelectedSubCatId;
            string jsonString = null;
            using (HttpClient httpClient = new HttpClient())
            {
                HttpResponseMessage response = await httpClient.PostAsync(this._Variables.GetServerDomain() + "/loginserv.asmx/createsubcatinstance", new FormUrlEncodedContent(keyValues));
                jsonString = await this._Service.GetJsonString(response);
                // Line breaks, double quotes and "/g" are stripped, so a reply of 5 wrapped in
                // quotes and followed by CRLF becomes 5.
                jsonString = jsonString.Replace("\r\n", "").Replace("\"", "");
                jsonString = jsonString.Replace("/g", "");
            }
            return jsonString;
        }
        catch
        {
            // Null tells UpdatePhoto to stop the save.
            await this._DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.PhotoSubCatInstanceErrorMsg, AppResources.BtnOkay);
            return null;
        }
    }

    /// <summary>Get image byte array online</summary>
    /// <returns>Byte array</returns>
    private async Task<byte[]> TryToGetByteArrayAsync()
    {
        try
        {
            // Online, PassedSelectedItem.file is passed to the service as the image location. Null
            // is returned after the error dialog.
            return await this._Service.GetByteArrayAsync(PassedSelectedItem.file);
        }
        catch
        {
            await this._DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.ByteArrayErrorMsg, AppResources.BtnOkay);
            return null;
        }
    }

    /// <summary>Get category list online</summary>
    /// <returns>Category list</returns>
    private async Task<List<jobcat>> TryToGetCategories()
    {
        try
        {
            // Returns null after the error dialog, and callers treat that like an empty list.
            return await this._Service.GetCategoriesAsync();
        }
        catch
        {
            await this._DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.CategoriesErrorMsg, AppResources.BtnOkay);
            return null;
        }
    }

    /// <summary>Update observation online</summary>
    /// <param name="Observations">Observation list</param>
    /// <returns>Updated observation list</returns>
    private async Task<List<jobobs>> TryToUpdateObs(
      ObservableCollection<jobobs> Observations)
    {
        try
        {
            Dictionary<string, string> keyValues = new Dictionary<string, string>();
            keyValues["userid"] = this._Variables.Userid;
            keyValues["jobid"] = this._Variables.CurrentJobId;
            keyValues["uuid"] = this._Variables.UUID;
            // The observation list is sent as JSON in the obj field, and the reply is parsed as a
            // list of the same type.
            keyValues["obj"] = JsonConvert.SerializeObject(Observations);
            HttpResponseMessage response = await this._Service.PostAsync(this._Variables.GetServerDomain() + "/loginserv.asmx/updateobs", new FormUrlEncodedContent(keyValues));
            return JsonConvert.DeserializeObject<List<jobobs>>(await this._Service.GetJsonString(response));
        }
        catch
        {
            await this._DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.PhotoUpdateObsErrorMsg, AppResources.BtnOkay);
            return null;
        }
    }

    /// <summary>Update the photo</summary>
    /// <returns>Update message</returns>
    private async Task<string> TryToUpdatePhoto()
    {
        try
        {
            // Uploads the current bytes with the description and ids. "" is returned after an
            // error, which UpdatePhotoFile treats as a reply without an upgrade message.
            return await this._Service.UpdatePhotoAsync(this._Variables.CurrentJobId, this.SelectedSubCatId, PassedSelectedItem.jobRecId, this.PhotoDesc, this.CurrentImage, this.ItemInstance);
        }
        catch
        {
            await this._DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.PhotoUpdatePhotoErrorMsg, AppResources.BtnOkay);
            return "";
        }
    }

    /// <summary>Record the sub category that was updated</summary>
    private async Task TryToUpdatePictureSubCatIdv()
    {
        try
        {
            // Links the photo record to SelectedSubCatId and ItemInstance. The caller continues
            // whether this succeeds or not.
            Dictionary<string, string> keyValues = new Dictionary<string, string>();
            keyValues["userid"] = this._Variables.Userid;
            keyValues["uuid"] = this._Variables.UUID;
            keyValues["picRecId"] = PassedSelectedItem.jobRecId;
            keyValues["subcatid"] = this.SelectedSubCatId;
            keyValues["itemInstance"] = this.ItemInstance;
            await this._Service.PostAsync(this._Variables.GetServerDomain() + "/loginserv.asmx/updatePictureSubCatIDV2", new FormUrlEncodedContent(keyValues));
        }
        catch
        {
            await this._DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.PictureSubCatIdvErrorMsg, AppResources.BtnOkay);
        }
    }

    /// <summary>
    /// Update the recorded observed timestamp of the job type record
    /// </summary>
    private async Task TryToUpdateSubCatJobType()
    {
        try
        {
            Dictionary<string, string> keyValues = new Dictionary<string, string>();
            keyValues["userid"] = this._Variables.Userid;
            keyValues["jobid"] = this._Variables.CurrentJobId;
            // SelectedCategory.Value is read inside the try, so a missing category ends in the
            // error dialog rather than an exception. All shown rows are sent as one JSON array
            // together with the category comments.
            keyValues["catid"] = this.SelectedCategory.Value;
            keyValues["jsonObj"] = JsonConvert.SerializeObject(this.SubCategories);
            keyValues["comments"] = this.CatComments;
            keyValues["uuid"] = this._Variables.UUID;
            keyValues["jobType"] = this._Variables.CurrentJobType.ToString();
            keyValues["accountID"] = this._Variables.AccountID.ToString();
            await this._Service.PostAsync(this._Variables.GetServerDomain() + "/loginserv.asmx/updatesubcatsJobType", new FormUrlEncodedContent(keyValues));
        }
        catch
        {
            await this._DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.SubCatJobTypeErrorMsg, AppResources.BtnOkay);
        }
    }

    /// <summary>Delete the selected Photo</summary>
    /// <returns>Deleted photo</returns>
    private async Task<string> TryToDeletePicture()
    {
        try
        {
            Dictionary<string, string> keyValues = new Dictionary<string, string>();
            keyValues["userid"] = this._Variables.Userid;
            keyValues["uuid"] = this._Variables.UUID;
            keyValues["picRecId"] = PassedSelectedItem.jobRecId;
            HttpResponseMessage response = await this._Service.PostAsync(this._Variables.GetServerDomain() + "/loginserv.asmx/deletePicture", new FormUrlEncodedContent(keyValues));
            string deletedPhoto = await this._Service.GetJsonString(response);
            // The reply is stripped the same way as the instance reply. An empty result, which is
            // also returned after an error, keeps DeleteInspectionPhoto on the page.
            return deletedPhoto.Replace("\r\n", "").Replace("\"", "").Replace("/g", "");
        }
        catch
        {
            await this._DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.PhotoDeletePictureErrorMsg, AppResources.BtnOkay);
            return "";
        }
    }

    /// <summary>Get the observations</summary>
    /// <returns>Observation list</returns>
    private async Task<List<jobobs>> TryToGetObservations()
    {
        try
        {
            // Returns null after the error dialog, and the callers stop or fall into their catch
            // on it.
            return await this._Service.GetObservationsAsync();
        }
        catch
        {
            await this._DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.ObservationsErrorMsg, AppResources.BtnOkay);
            return null;
        }
    }

    /// <summary>
    /// Subscribes the save handler once. The editor reports the saved file location through that
    /// event.
    /// </summary>
    private Quararel.Maui.Pages.ImageEditorPage CreateEditorPage()
    {
        Quararel.Maui.Pages.ImageEditorPage editorPage = new Quararel.Maui.Pages.ImageEditorPage();
        editorPage.ImageEditorSave += this.EditorPage_ImageEditorSave;
        return editorPage;
    }

    private void EditorPage_ImageEditorSave(object sender, Quararel.Maui.Pages.ImageEditorSaveEventArgs e)
    {
        // The saved file is read into CurrentImage2, which after the first load swaps it into
        // CurrentImage, and the file is then deleted. The editor closes even when no file exists,
        // leaving the image unchanged.
        if (File.Exists(e.Location))
        {
            this.CurrentImage2 = File.ReadAllBytes(e.Location);
            this.DeleteTemporaryFile(e.Location);
        }
        this.ClosePhotoEditor();
    }

    private void ClosePhotoEditor()
    {
        // The pop runs through BeginInvokeOnMainThread, so this method returns before the page is
        // removed. Errors from the pop are ignored.
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            try
            {
                await Shell.Current.Navigation.PopAsync();
            }
            catch
            {
            }
        });
    }

    /// <summary>
    /// Null becomes an empty string and each apostrophe is doubled for a quoted SQL literal, so
    /// "O'Neil" becomes "O''Neil".
    /// </summary>
    private static string SqlText(string value) => (value ?? "").Replace("'", "''");

    /// <summary>
    /// Parses the value as a 64-bit integer with the invariant culture and prints it back, so the
    /// SQL gets a plain integer: " 12" becomes "12" and "-1" stays "-1". Empty, null or non-numeric
    /// input throws.
    /// </summary>
    private static string SqlNumber(string value) =>
        long.Parse(value, NumberStyles.Integer, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);

    private void DeleteTemporaryFile(string filePath)
    {
        // Missing files are skipped and deletion errors are ignored, so cleanup does not interrupt
        // the save event.
        if (!File.Exists(filePath))
            return;
        try
        {
            File.Delete(filePath);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Command to start editing an exisitng photo or capture a new photo.
    /// </summary>
    private Task StartEditingPhoto()
    {
        // The TaskCompletionSource lets the command's task finish only after the main-thread work
        // has pushed the editor or failed.
        TaskCompletionSource<object> tcs = new TaskCompletionSource<object>();
        MainThread.BeginInvokeOnMainThread(async () =>
       {
            // On iOS, write permission is requested first. A refusal fails the task with an
            // exception, and the editor is not opened.
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                PermissionStatus permissionStatus = await Permissions.RequestAsync<Permissions.StorageWrite>();
                if (permissionStatus != PermissionStatus.Granted)
                {
                    tcs.SetException(new Exception("Write permission is required so we can save your edited images to your library."));
                    return;
                }
            }
            try
            {
                // The editor's stream factory reads CurrentImage when it opens, so it shows the
                // latest bytes, including earlier edits.
                _EditorPage.ImageSource = ImageSource.FromStream(() => new MemoryStream(this.CurrentImage));
                await Shell.Current.Navigation.PushAsync(_EditorPage);
                // The result is set right after the push, not when editing ends. The edited bytes
                // arrive later through ImageEditorSave.
                tcs.SetResult(null);
            }
            catch (Exception ex)
            {
                tcs.SetException(ex);
            }
        });
        return tcs.Task;
    }
}
#nullable enable
