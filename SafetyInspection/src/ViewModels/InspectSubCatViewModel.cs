/*
 * Drives a page that lists the sub-category items of one category within the current job, lets the
 * user mark each item with a Yes or No toggle or adjust its two counters, and saves the result.
 * LoadSubCategories fills the SubCategories collection either from the server (when
 * _Variables.JobStat is "online") or from a local SQL query, and normalises each row. The command
 * handlers then change the items in memory only. SaveSubCategories turns those items into SQL
 * UPDATE statements run together in one ExecuteTrans call, works out a category result letter from
 * the tallies and, when online, posts the items to the server. The static
 * UpdatedItemFromSubCatDetailPage and addedNewInstance fields carry state back into
 * OnPageAppearing, which either patches one item in place or reloads everything.
 */
using System.Runtime.CompilerServices;
using System.Text;
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;

using Microsoft.Maui.Networking;
using Microsoft.Maui.Devices;

using SafetyInspection.Models;
using SafetyInspection.Services;
using SafetyInspection.Views;
using SafetyInspection.Services.Dialogs;
using SafetyInspection.Services.Routing;

using Newtonsoft.Json;

namespace SafetyInspection.ViewModels;

using Resources = ObdaRix.Resources;

/// <summary>
/// Shell navigation query parameters are copied onto these properties. CatId selects the rows to
/// load and post, JobCatId is the fallback for each item's jc, Comment is the default item comment
/// and the category comment, and SearchText drives row highlighting.
/// </summary>
[QueryProperty(nameof(CatId), "catId")]
[QueryProperty(nameof(JobCatId), "jobCatId")]
[QueryProperty(nameof(Name), "name")]
[QueryProperty(nameof(Comment), "comment")]
[QueryProperty(nameof(SearchText), "searchText")]
public class InspectSubCatViewModel : BaseViewModel
{
    /// <summary>
    /// _Service and _Routing come from the constructor when given, otherwise from the Splat
    /// locator; the other two are always resolved from the locator.
    /// </summary>
    private readonly IRestService _Service;
    private readonly IRoutingService _Routing;
    private readonly IVariables _Variables;
    private readonly IDialogService _DialogService;

    string _catId;
    public string CatId
    {
        get { return _catId; }
        set { SetProperty(ref _catId, value); }
    }

    string _jobCatId;
    public string JobCatId
    {
        get { return _jobCatId; }
        set { SetProperty(ref _jobCatId, value); }
    }

    string _name;
    public string Name
    {
        get { return _name; }
        set { SetProperty(ref _name, value); }
    }

    string _comment;
    public string Comment
    {
        get { return _comment; }
        set { SetProperty(ref _comment, value); }
    }

    /// <summary>
    /// Starts as an empty string so the highlight test in LoadSubCategories can compare against ""
    /// and call ToLower without a null check.
    /// </summary>
    private string _searchText = "";
    public string SearchText
    {
        get { return _searchText; }
        set
        {
            SetProperty(ref _searchText, value);
        }
    }
    /// <summary>
    /// Static, so it outlives this page instance. It is only read and cleared in this class: when
    /// OnPageAppearing finds it non-null, six fields are copied onto the item with the same s and
    /// ii, and the field is then reset to null.
    /// </summary>
    public static subCatDisplay UpdatedItemFromSubCatDetailPage { get; set; }

    /// <summary>
    /// Static flag that is only read and reset in this class. When it is true on a return from the
    /// detail item path, OnPageAppearing saves the current state and reloads the list, then puts
    /// the flag back to false.
    /// </summary>
    public static bool addedNewInstance = false;

    /// <summary>
    /// Created once in the constructor and never replaced, so bindings keep the same instance;
    /// LoadSubCategories clears and refills it, while SaveSubCategories and CleanupSubCategories
    /// iterate over it.
    /// </summary>
    public ObservableCollection<subCatDisplay> SubCategories { get; }

    private subCatDisplay _SelectedSubCategory;
    /// <summary>
    /// Any non-null assignment raises PropertyChanged, which OnPropertyChanged answers with an
    /// alert.
    /// </summary>
    public subCatDisplay SelectedSubCategory
    {
        get { return _SelectedSubCategory; }
        set
        {
            SetProperty(ref _SelectedSubCategory, value);
        }
    }

    private string _DescOfWorkHeader = "";
    public string DescOfWorkHeader
    {
        get { return _DescOfWorkHeader; }
        set { SetProperty(ref _DescOfWorkHeader, value); }
    }

    private bool _HasExistingObservations = false;
    /// <summary>
    /// Set to true by LoadSubCategories when any loaded item already has a Yes/No toggle on or a
    /// counter above zero. Nothing in this class sets it back to false. While it is true, both
    /// mass-select commands only show a message.
    /// </summary>
    public bool HasExistingObservations
    {
        get { return _HasExistingObservations; }
        set { SetProperty(ref _HasExistingObservations, value); }
    }

    private bool _SelectingYes = true;
    /// <summary>
    /// True means the next YesAll tap marks every item "P", and false means it clears them all.
    /// YesAllSelectedAsync flips it after each use, and OnPageAppearing resets it to true on a full
    /// reload.
    /// </summary>
    public bool SelectingYes
    {
        get { return _SelectingYes; }
        set { SetProperty(ref _SelectingYes, value); }
    }

    private bool _SelectingNo = true;
    /// <summary>
    /// Mirror of SelectingYes for the NoAll command: true marks every item "F", false clears them.
    /// </summary>
    public bool SelectingNo
    {
        get { return _SelectingNo; }
        set { SetProperty(ref _SelectingNo, value); }
    }

    /// <summary>
    /// The two mass-select commands take no parameter. The per-item commands below receive the
    /// tapped item as their command parameter.
    /// </summary>
    public Command YesAllCommand { get; }
    public Command NoAllCommand { get; }

    public Command YesCommand { get; set; }
    public Command NoCommand { get; set; }
    public Command UnSafeMinusCommand { get; set; }
    public Command UnSafePlusCommand { get; set; }
    public Command SafeMinusCommand { get; set; }
    public Command SafePlusCommand { get; set; }

    /// <summary>
    /// Bound to UpdateInspection, which saves and then closes the page when the server answers OK.
    /// </summary>
    public Command UpdatCommand { get; }
    public Command DetailsCommand { get; }
    public Command CancelInspectionCommand { get; }

    /// <summary>
    /// The network, dialog and variables services must be resolvable through Splat, because
    /// _Variables and _DialogService are always taken from the locator.
    /// </summary>
    public InspectSubCatViewModel(IRestService service, IRoutingService routing) : base (routing)
    {
        _Service = service ?? Splat.Locator.Current.GetService<IRestService>();
        _Routing = routing ?? Splat.Locator.Current.GetService<IRoutingService>();
        _Variables = Splat.Locator.Current.GetService<IVariables>();
        _DialogService = Splat.Locator.Current.GetService<IDialogService>();

        SubCategories = new ObservableCollection<subCatDisplay>();

        YesAllCommand = new Command(
            async () => await YesAllSelectedAsync());

        NoAllCommand = new Command(
            async () => await NoAllSelectedAsync());

        // Each per-item command passes its raw parameter on unchanged. The handlers cast it with
        // "as" and ignore anything that is not a subCatDisplay.
        YesCommand = new Command((selected) =>
        {
            YesSelected(selected);
        });

        // Only this per-item command is asynchronous, because it may navigate.
        DetailsCommand = new Command(async (selected) =>
        {
            await DetailSelected(selected);
        });

        NoCommand = new Command((selected) =>
        {
            NoSelected(selected);
        });

        UnSafeMinusCommand = new Command((selected) =>
        {
            UnSafeMinusSelected(selected);
        });

        UnSafePlusCommand = new Command((selected) =>
        {
            UnSafePlusSelected(selected);
        });

        SafeMinusCommand = new Command((selected) =>
        {
            SafeMinusSelected(selected);
        });

        SafePlusCommand = new Command((selected) =>
        {
            SafePlusSelected(selected);
        });

        // Both save-style commands go through handlers that await the network check and dialogs.
        UpdatCommand = new Command(
            async () => await UpdateInspection());

        CancelInspectionCommand = new Command(
            async () => await CancelInspection());
    }

    /// <summary>
    /// Passing nulls makes every service come from the Splat locator.
    /// </summary>
    public InspectSubCatViewModel() : this (null, null)
    {
    }

    /// <summary>
    /// Nothing runs without a network, because HasNetwork(true) is checked first. When the page is
    /// returning with an updated item, that item is patched into the existing collection so unsaved
    /// toggles on other rows survive. Otherwise the mass-select flags are reset and the whole list
    /// is reloaded.
    /// </summary>
    protected override async Task OnPageAppearing()
    {
        if (await _Variables.HasNetwork(true))
        {
            if (UpdatedItemFromSubCatDetailPage != null)
            {
                // Rows are matched on both s and ii, the same pair the UPDATE statements in
                // SaveSubCategories use in their WHERE clause. A row with the same s but a
                // different ii is left untouched.
                foreach (subCatDisplay item in SubCategories)
                {
                    if ((item.s == UpdatedItemFromSubCatDetailPage.s) && (item.ii == UpdatedItemFromSubCatDetailPage.ii))
                    {
                        item.im = UpdatedItemFromSubCatDetailPage.im;
                        item.c = UpdatedItemFromSubCatDetailPage.c;
                        item.iv = UpdatedItemFromSubCatDetailPage.iv;
                        item.ip = UpdatedItemFromSubCatDetailPage.ip;
                        item.udfOne = UpdatedItemFromSubCatDetailPage.udfOne;
                        item.scl = UpdatedItemFromSubCatDetailPage.scl;
                    }
                }
                
                // Clear out temporary last selected item so it does not constantly update only when un-needed
                UpdatedItemFromSubCatDetailPage = null;

                // Saving with closeScreen false comes before the reload because LoadSubCategories
                // clears the collection and rebuilds it from its source. Without the save,
                // in-memory toggles would be lost, and the reload picks up any new instance row.
                if (addedNewInstance == true)
                {
                    IsBusy = true;
                    if (await _Variables.HasNetwork(true))
                    {
                        await SaveSubCategories(false);
                        await LoadSubCategories();
                    }

                    IsBusy = false;
                    addedNewInstance = false;
                }
            }
            else
            {
                // Re-arms both mass-select commands so the first tap after a full reload marks
                // every item.
                SelectingYes = true;
                SelectingNo = true;
                await LoadSubCategories();
            }
        }
    }

    /// <summary>
    /// The hardware or navigation back button goes through the same confirmation and cleanup as the
    /// cancel command.
    /// </summary>
    protected override Task OnBackButton(object source)
    {
        return CancelInspection();
    }

    /// <summary>
    /// The base call comes first so bindings are notified before the awaited alert. Because the
    /// method is async void, the alert does not delay whoever set the property.
    /// </summary>
    protected override async void OnPropertyChanged([CallerMemberName] string propertyName = "")
    {
        base.OnPropertyChanged(propertyName);

        if ((propertyName == nameof(SelectedSubCategory)) && (SelectedSubCategory != null))
        {
            await _DialogService.DisplayAlert(Resources.AppResources.NotificationAlertTitle, Resources.AppResources.GotHereMsg, Resources.AppResources.BtnOkay);
        }
    }

    /// <summary>
    /// When no existing observations were loaded, each item is set to i "P" with yb "on" and nb
    /// "off", or fully cleared if SelectingYes is already false. Two taps in a row therefore mark
    /// all and then clear all.
    /// </summary>
    private async Task YesAllSelectedAsync()
    {
        if (HasExistingObservations)
        {
            await _DialogService.DisplayAlert(Resources.AppResources.NotificationAlertTitle, Resources.AppResources.YesAllSelectedMsg, Resources.AppResources.BtnOkay);
        }
        else
        { 
            foreach (subCatDisplay item in SubCategories)
            {
                if (SelectingYes == true)
                {
                    item.i = "P";
                    item.yb = "on";
                    item.nb = "off";
                }
                else
                {
                    item.i = "";
                    item.yb = "off";
                    item.nb = "off";
                }
            }

            if (SelectingYes == true)
            {
                SelectingYes = false; //Can only en-masse select once per page entry
            }
            else
            {
                SelectingYes = true; //Can only en-masse select once per page entry
            }
            // Re-arming SelectingNo means a NoAll tap after YesAll overwrites every item with "F"
            // instead of clearing them.
            SelectingNo = true;
        }
    }

    /// <summary>
    /// Same guard and message as YesAllSelectedAsync. Otherwise it sets every item to i "F", yb
    /// "off", nb "on", or clears all when SelectingNo is already false.
    /// </summary>
    private async Task NoAllSelectedAsync()
    {
        if (HasExistingObservations)
        {
            await _DialogService.DisplayAlert(Resources.AppResources.NotificationAlertTitle, Resources.AppResources.YesAllSelectedMsg, Resources.AppResources.BtnOkay);
        }
        else
        {
            foreach (subCatDisplay item in SubCategories)
            {
                if (SelectingNo == true)
                {
                    item.i = "F";
                    item.yb = "off";
                    item.nb = "on";
                }
                else
                {
                    item.i = "";
                    item.yb = "off";
                    item.nb = "off";
                }
            }
            if (SelectingNo == true)
            {
                SelectingNo = false; //Can only en-masse select once per page entry
            }
            else
            {
                SelectingNo = true; //Can only en-masse select once per page entry
            }
            // Re-arms SelectingYes so a following YesAll marks all rather than clears.
            SelectingYes = true;
        }
    }

    /// <summary>
    /// The one-time tip is checked before the parameter cast, so any tap uses it up. Setting
    /// FirstTimeInspectionItem to 1 stops later taps from showing it again while the value stays 1.
    /// The alert call is not awaited, so the toggle below runs straight away.
    /// </summary>
    private void YesSelected(object selected)
    {
        if (_Variables.FirstTimeInspectionItem == 0)
        {
            _DialogService.DisplayAlert(Resources.AppResources.NotificationAlertTitle, Resources.AppResources.TapPlusAddNotesPhotoMsg, Resources.AppResources.BtnOkay);
            _Variables.FirstTimeInspectionItem = 1;
        }
        subCatDisplay newItem = selected as subCatDisplay;
        if (newItem == null)
            return;

        // Tapping Yes on an item already at "P" returns it to unanswered. Any other state becomes
        // "P" with nb forced off, so Yes and No are never both on for an item.
        if (newItem.i == "P")
        {
            newItem.i = "";
            newItem.yb = "off";
            newItem.nb = "off";
        }
        else
        {
            newItem.i = "P";
            newItem.yb = "on";
            newItem.nb = "off";
        }
    }

    /// <summary>
    /// Opens the detail page only for items that have an answer or counts. For example, i "", p
    /// "0", f "2" navigates, while i "N", p "0", f "0" does not. The item is handed over through
    /// the static PassedSelectedItem before navigating.
    /// </summary>
    private async Task DetailSelected(object selected)
    {
        IsBusy = true;
        subCatDisplay newItem = selected as subCatDisplay;
        if (newItem == null)
            return;

        if ((newItem.i != "" && newItem.i != "N") || (newItem.p != "0" || newItem.f != "0"))
        {
            InspectSubCatDetailViewModel.PassedSelectedItem = (subCatDisplay)selected;
            await _Routing.NavigateTo("InspectSubCatDetail");
        }
        IsBusy = false;
    }

    /// <summary>
    /// Same one-time tip and toggle pattern as YesSelected, but with "F": a second tap clears the
    /// item, and otherwise yb is forced off.
    /// </summary>
    private void NoSelected(object selected)
    {
        if (_Variables.FirstTimeInspectionItem == 0)
        {
            _DialogService.DisplayAlert(Resources.AppResources.NotificationAlertTitle, Resources.AppResources.TapPlusAddNotesPhotoMsg, Resources.AppResources.BtnOkay);
            _Variables.FirstTimeInspectionItem = 1;
        }
        subCatDisplay newItem = selected as subCatDisplay;
        if (newItem == null)
            return;

        if (newItem.i == "F")
        {
            newItem.i = "";
            newItem.yb = "off";
            newItem.nb = "off";
        }
        else
        {
            newItem.i = "F";
            newItem.yb = "off";
            newItem.nb = "on";
        }
    }

    /// <summary>
    /// Decrements f but never below zero, then copies it into fc so the two stay equal. For
    /// example, f "3" becomes "2" and f "0" is left alone. Int32.Parse throws if f is not a whole
    /// number.
    /// </summary>
    private void UnSafeMinusSelected(object selected)
    {
        if (_Variables.FirstTimeInspectionItem == 0)
        {
            _DialogService.DisplayAlert(Resources.AppResources.NotificationAlertTitle, Resources.AppResources.TapPlusAddNotesPhotoMsg, Resources.AppResources.BtnOkay);
            _Variables.FirstTimeInspectionItem = 1;
        }
        subCatDisplay newItem = selected as subCatDisplay;
        if (newItem == null)
            return;

        if (Int32.Parse(newItem.f) > 0)
        {
            newItem.f = (Int32.Parse(newItem.f) - 1).ToString();
            newItem.fc = newItem.f;
        }
    }

    /// <summary>
    /// No upper bound other than the int range. For example, f "4" becomes "5" and fc follows.
    /// </summary>
    private void UnSafePlusSelected(object selected)
    {
        if (_Variables.FirstTimeInspectionItem == 0)
        {
            _DialogService.DisplayAlert(Resources.AppResources.NotificationAlertTitle, Resources.AppResources.TapPlusAddNotesPhotoMsg, Resources.AppResources.BtnOkay);
            _Variables.FirstTimeInspectionItem = 1;
        }
        subCatDisplay newItem = selected as subCatDisplay;
        if (newItem == null)
            return;

        newItem.f = (Int32.Parse(newItem.f) + 1).ToString();
        newItem.fc = newItem.f;
    }

    /// <summary>
    /// Same floor-at-zero decrement as UnSafeMinusSelected, but for p and pc.
    /// </summary>
    private void SafeMinusSelected(object selected)
    {
        if (_Variables.FirstTimeInspectionItem == 0)
        {
            _DialogService.DisplayAlert(Resources.AppResources.NotificationAlertTitle, Resources.AppResources.TapPlusAddNotesPhotoMsg, Resources.AppResources.BtnOkay);
            _Variables.FirstTimeInspectionItem = 1;
        }
        subCatDisplay newItem = selected as subCatDisplay;
        if (newItem == null)
            return;

        if (Int32.Parse(newItem.p) > 0)
        {
            newItem.p = (Int32.Parse(newItem.p) - 1).ToString();
            newItem.pc = newItem.p;
        }
    }

    /// <summary>
    /// Increments p and mirrors it into pc, the counterpart of UnSafePlusSelected.
    /// </summary>
    private void SafePlusSelected(object selected)
    {
        if (_Variables.FirstTimeInspectionItem == 0)
        {
            _DialogService.DisplayAlert(Resources.AppResources.NotificationAlertTitle, Resources.AppResources.TapPlusAddNotesPhotoMsg, Resources.AppResources.BtnOkay);
            _Variables.FirstTimeInspectionItem = 1;
        }
        subCatDisplay newItem = selected as subCatDisplay;
        if (newItem == null)
            return;

        newItem.p = (Int32.Parse(newItem.p) + 1).ToString();
        newItem.pc = newItem.p;
    }

    /// <summary>
    /// Saves with closeScreen true, so the page closes only after a successful online post, or
    /// right after the local write when offline. With no network nothing is saved and only the busy
    /// flag changes.
    /// </summary>
    private async Task UpdateInspection()
    {
        IsBusy = true;
        if (await _Variables.HasNetwork(true))
        {
            await SaveSubCategories(true);
        }
        IsBusy = false;
    }

    /// <summary>
    /// The yes/no confirmation goes through MainPage directly because a two-button answer is
    /// needed. CleanupSubCategories returning early, for example after a failed photo delete, does
    /// not stop the GoBack that follows.
    /// </summary>
    private async Task CancelInspection()
    {
        if (await Application.Current.MainPage.DisplayAlert(Resources.AppResources.ConfirmCancelTitle, Resources.AppResources.ConfirmCancelMsg, Resources.AppResources.BtnYes, Resources.AppResources.BtnNo))
        {
            await CleanupSubCategories();
            await Routing.GoBack();
        }
    }

    /// <summary>
    /// Both branches clear the collection before fetching, so an empty or failed fetch leaves the
    /// page with no rows and HasExistingObservations unchanged.
    /// </summary>
    private async Task LoadSubCategories()
    {
        try
        {
            IsBusy = true;
            List<subCatDisplay> subCategories;
            if (_Variables.JobStat == "online")
            {
                SubCategories.Clear();
                subCategories = await TryToGetSubCategories();
                if (subCategories == null || !subCategories.Any()) //Don't have any sub categories 
                {
                    IsBusy = false;
                    return;
                }
            }
            else
            {
                SubCategories.Clear();
                // The ? placeholders are bound positionally to the current job id and CatId. The
                // LEFT OUTER JOIN brings in n from subcat, and the rows are ordered by t and then
                // ii.
                string sql = "SELECT jobsubcat.mj, jobsubcat.s, jobsubcat.c, subcat.n, jobsubcat.i, jobsubcat.pi, jobsubcat.yb, jobsubcat.nb, jobsubcat.p, jobsubcat.f, jobsubcat.op, jobsubcat.of, jobsubcat.m, jobsubcat.t, jobsubcat.u, jobsubcat.jc, jobsubcat.ic, jobsubcat.iv, jobsubcat.ip, jobsubcat.scl, jobsubcat.udfOne, jobsubcat.udfTwo, jobsubcat.ii, jobsubcat.im FROM jobsubcat LEFT OUTER JOIN subcat ON jobsubcat.s = subcat.s WHERE jobsubcat.mj = ? and jobsubcat.c = ? ORDER BY jobsubcat.t, jobsubcat.ii";
                var parms = new String[] { _Variables.CurrentJobId.ToString(), CatId };
                subCategories = await App.Database.QueryJobSubCatDisplayTable(sql, parms);
                if (subCategories == null || !subCategories.Any()) //Don't have any sub categories
                {
                    IsBusy = false;
                    return;
                }
            }
            
            // Every row is normalised the same way whatever its source, before it is added to the
            // collection.
            foreach (subCatDisplay item in subCategories)
            {
                item.j = _Variables.CurrentJobId;
                // A non-empty jcid on the row wins. Otherwise the page's JobCatId query parameter
                // is used.
                if (item.jcid != "")
                {
                    item.jc = item.jcid;
                }
                else
                {
                    item.jc = JobCatId;
                }
                // pi keeps the answer as loaded. SaveSubCategories compares it with the current
                // yb/nb to tell when a stored "P" or "F" has been removed.
                item.pi = item.i;
                // Empty ip becomes "0", and empty or single-space iv becomes "N", so later saves
                // never write blanks for these.
                if (item.ip == "") item.ip = "0";
                if (item.iv == "" || item.iv == " ") item.iv = "N";
                // Fill in backgroundcolor if part of a search
                if ((SearchText != "") && item.n.ToLower().Contains(SearchText.ToLower()))
                    item.backgroundColor = "#FFFF00";
                else
                    item.backgroundColor = "";

                // The label decorations stack in a fixed order. For example, n "Ladders" with hp
                // "Y", a non-empty ic and ii "2" becomes "New Instance (2)Ladders (Photo)
                // (Notes)". n is never written back by the save paths, so the decorations stay in
                // memory only.
                if (item.hp == "Y") //Are there photos for this subcategory
                {
                    item.n = item.n + " (Photo)";
                }

                if (item.ic != "") //Are there notes for this subcategory
                {
                    item.n = item.n + " (Notes)";
                }

                if (Int32.Parse(item.ii) > 0)
                {
                    item.n = "New Instance (" + item.ii + ")" + item.n;
                }


                // Only rows with m "0" show their stored answer. i "P" or "F" turns on the
                // matching toggle, and any other i keeps yb/nb as loaded. All other m values have
                // both toggles off.
                if (item.m == "0")
                {
                    if (item.i == "P")
                    {
                        item.yb = "on";
                        item.nb = "off";
                    }   
                    else if (item.i == "F")
                    {
                        item.yb = "off";
                        item.nb = "on";
                    }
                }
                else
                {
                    item.yb = "off";
                    item.nb = "off";
                }

                // pc and fc start equal to p and f, and the counter commands keep them in step.
                // op/of and opc/ofc keep the loaded values for the later delta.
                item.pc = item.p;
                item.fc = item.f;
                item.opc = item.p; //Keep track of what the original values were from the server to grab the delta at the end when deciding to update totals at the higher level
                item.op = item.p;
                item.ofc = item.f; //Keep track of what the original values were from the server to grab the delta at the end when deciding to update totals at the higher level
                item.of = item.f;
                // A row's own cc comment is kept. Otherwise the page Comment is used.
                if (item.cc != "")
                {
                    item.cm = item.cc;
                }
                else
                {
                    item.cm = Comment.Replace("'", ""); //Clean out any apostrophes from comments so they do not break our sql statement
                }

                // Any answer or non-zero counter on any row locks the mass-select commands for
                // this page.
                if ((item.yb == "on") || (item.nb == "on") || (Int32.Parse(item.pc) > 0) || (Int32.Parse(item.fc) > 0))
                {
                    HasExistingObservations = true;
                }

                SubCategories.Add(item);
            }
            IsBusy = false;
        }
        catch (Exception ex)
        {
            IsBusy = false;
            return;
        }
    }

    /// <summary>
    /// Builds one list of UPDATE statements and, when online, one subCatSync per item while
    /// tallying pcnt and fcnt. All statements are then run in a single ExecuteTrans call, followed
    /// by the server post. closeScreen only controls whether the page goes back afterwards.
    /// </summary>
    private async Task SaveSubCategories(bool closeScreen)
    {
        double pcnt = 0, fcnt = 0;
        ArrayList queries = new ArrayList();
        List <subCatSync> subCatList = new List<subCatSync>();
        int counter = 0;

        foreach (subCatDisplay item in SubCategories)
        {
            //Check for any previously submitted results on this page
            //Remove the previous submitted results from totals so you can re-compute with the chance of updated results
            if (item.m == "1")
            {
                // For m "1" rows the stored p and f are added to the tallies and written back with
                // i cleared. Including opc and ofc means a counter lowered to zero is still
                // written. For example, opc "2" with p "0" writes p '0'.
                if ((Int32.Parse(item.p) > 0) || (Int32.Parse(item.f) > 0) || (Int32.Parse(item.opc) > 0) || (Int32.Parse(item.ofc) > 0))
                {
                    pcnt += Int32.Parse(item.p);
                    fcnt += Int32.Parse(item.f);
                    queries.Add("UPDATE jobsubcat SET i = '', yb = 'off', nb = 'off', p = '" + SqlText(item.p) + "', f = '" + SqlText(item.f)
                        + "', ic = '" + SqlText(item.ic) + "', iv = '" + SqlText(item.iv) + "', ip = '" + SqlText(item.ip) + "', scl = '" + SqlText(item.scl) + "', udfOne = '" + SqlText(item.udfOne) + "', udfTwo = '" + SqlText(item.udfTwo)
                        + "', im = '" + SqlText(item.im) + "' WHERE mj = '" + SqlText(_Variables.CurrentJobId)
                        + "' and s = '" + SqlText(item.s) + "' and ii = '" + SqlText(item.ii) + "'");
                    // Offline, the job row is flagged with u 'Y'. Online, op and of are set to the
                    // new p and f instead.
                    if (_Variables.JobStat == "offline")
                    {
                        queries.Add("UPDATE jobs SET u = 'Y' WHERE j = '" + SqlText(_Variables.CurrentJobId) + "'");
                    }
                    else
                    {
                        queries.Add("UPDATE jobsubcat SET op = '" + SqlText(item.p) + "', of = '" + SqlText(item.f) + "' WHERE mj = '" + SqlText(_Variables.CurrentJobId) + "' and s = '" + SqlText(item.s) + "' and ii = '" + SqlText(item.ii) + "'");
                    }
                }
            }
            
            // Submit all server side and local database updates
            if (item.yb == "on") //Yes selected
            {
                // A Yes answer writes p 1 and f 0 and adds one to pcnt.
                queries.Add("UPDATE jobsubcat SET i = 'P', yb = '" + SqlText(item.yb) + "', nb = '" + SqlText(item.nb) + "', p = 1, f = 0, ic = '" + SqlText(item.ic) 
                    + "', iv = '" + SqlText(item.iv) + "', ip = '" + SqlText(item.ip) + "', scl = '" + SqlText(item.scl) + "', udfOne = '" + SqlText(item.udfOne) + "', udfTwo = '" + SqlText(item.udfTwo) 
                    + "', im = '" + SqlText(item.im) + "' WHERE mj = '" + SqlText(_Variables.CurrentJobId) + "' and s = '" + SqlText(item.s) + "' and ii = '" + SqlText(item.ii) + "'");
                if (_Variables.JobStat == "offline")
                {
                    queries.Add("UPDATE jobs SET u = 'Y' WHERE j = '" + SqlText(_Variables.CurrentJobId) + "'");
                }
                pcnt++;
            }
            else if ((item.nb == "off")  && (item.pi == "F"))
            {
                // Reached when the row was loaded as "F" and is now neither Yes nor No. The row is
                // cleared, with p and f written as -1.
                queries.Add("UPDATE jobsubcat SET i = '', yb = 'off', nb = 'off', p = -1, f = -1, ic = '" + SqlText(item.ic) + "', iv = '" + SqlText(item.iv) + "', ip = '" + SqlText(item.ip) + "', scl = '" + SqlText(item.scl) + "', udfOne = '" + SqlText(item.udfOne) + "', udfTwo = '" + SqlText(item.udfTwo) + "', im = '" + SqlText(item.im) + "' WHERE mj = '" + SqlText(_Variables.CurrentJobId) + "' and s = '" + SqlText(item.s) + "' and ii = '" + SqlText(item.ii) + "'");
                if (_Variables.JobStat == "offline")
                {
                    queries.Add("UPDATE jobs SET u = 'Y' WHERE j = '" + SqlText(_Variables.CurrentJobId) + "'");
                }
            }

            if (item.nb == "on") //No selected
            {
                // A No answer writes p 0 and f 1 and adds one to fcnt. It is a separate if rather
                // than an else, so Yes and No are each checked once per row.
                queries.Add("UPDATE jobsubcat SET i = 'F', yb = '" + SqlText(item.yb) + "', nb = '" + SqlText(item.nb) + "', p = 0, f = 1, ic = '" + SqlText(item.ic) + "', iv = '" + SqlText(item.iv) + "', ip = '" + SqlText(item.ip) + "', scl = '" + SqlText(item.scl) + "', udfOne = '" + SqlText(item.udfOne) + "', udfTwo = '" + SqlText(item.udfTwo) + "', im = '" + SqlText(item.im) + "' WHERE mj = '" + SqlText(_Variables.CurrentJobId) + "' and s = '" + SqlText(item.s) + "' and ii = '" + SqlText(item.ii) + "'");
                if (_Variables.JobStat == "offline")
                {
                    queries.Add("UPDATE jobs SET u = 'Y' WHERE j = '" + SqlText(_Variables.CurrentJobId) + "'");
                }
                fcnt++;
            }
            else if ((item.yb == "off") && (item.pi == "P"))
            {
                // Mirror of the cleared-"F" case for a row loaded as "P" that is now neither Yes
                // nor No.
                queries.Add("UPDATE jobsubcat SET i = '', yb = 'off', nb = 'off', p = -1, f = -1, ic = '" + SqlText(item.ic) + "', iv = '" + SqlText(item.iv) + "', ip = '" + SqlText(item.ip) + "', scl = '" + SqlText(item.scl) + "', udfOne = '" + SqlText(item.udfOne) + "', udfTwo = '" + SqlText(item.udfTwo) + "', im = '" + SqlText(item.im) + "' WHERE mj = '" + SqlText(_Variables.CurrentJobId) + "' and s = '" + SqlText(item.s) + "' and ii = '" + SqlText(item.ii) + "'");
                if (_Variables.JobStat == "offline")
                {
                    queries.Add("UPDATE jobs SET u = 'Y' WHERE j = '" + SqlText(_Variables.CurrentJobId) + "'");
                }
            }

            //Check for deleting photos only on a per observation and per instance basis
            foreach (Photo photo in item.Photos)
            {
                //Remove a photo asset when on this page
                if (photo.ShouldDelete == true)
                {
                    //Remove photo record (files and database rows)
                    await TryToDeletePhoto(photo);
                }
            }

            // Online only. Null yb/nb are sent as empty strings. pc/fc carry the current p/f, and
            // opc/ofc carry the loaded op/of.
            if (_Variables.JobStat == "online")
            {
                string yb_temp = "", nb_temp = "";
                if (item.yb != null)
                    yb_temp = item.yb;
                if (item.nb != null)
                    nb_temp = item.nb;

                var subCatsync = new subCatSync
                {
                    pi = item.pi,
                    yb = yb_temp,
                    nb = nb_temp,
                    s = item.s.ToString(),
                    pc = item.p.ToString(),
                    fc = item.f.ToString(),
                    opc = item.op.ToString(),
                    ofc = item.of.ToString(),
                    c = item.c.ToString(),
                    jc = item.jc.ToString(),
                    cm = "",
                    ic = item.ic,
                    iv = item.iv,
                    ip = item.ip.ToString(),
                    scl = item.scl,
                    udfOne = item.udfOne,
                    udfTwo = item.udfTwo,
                    ii = item.ii.ToString(),
                    pf = "", //Only want to send this on the first sub category item since all we want to do is update the last used account timestamp
                    im = item.im.ToString(),
                    j = item.j.ToString(),
                };

                // counter goes up for every item, and online every item is added, so only the
                // first list entry gets pf, in the form "<platform>*<AppVer>".
                if (counter == 0)
                {
                    subCatsync.pf = DeviceInfo.Platform.ToString() + "*" + Variables.AppVer;
                }
                else
                {
                    subCatsync.pf = "";
                }

                subCatList.Add(subCatsync);
            }

            counter++;
        }

        // The result letter comes from the pass ratio. With no tallies it stays "N". For example,
        // 7 and 3 give 0.7, so "G"; 6 and 4 give 0.6, so "P"; 10 and 0 give 1.0, so "E".
        string res = "N";
        double total = pcnt + fcnt;
        if (total > 0)
        {
            double pper = pcnt / total;
            if (pper < 0.7) res = "P";
            if (pper >= 0.7) res = "G";
            if (pper >= 1.0) res = "E";
        }

        // This statement is added unconditionally, so the list always holds at least one query.
        // Apostrophes in Comment are removed here rather than doubled.
        queries.Add("UPDATE jobcat SET i = '" + res + "', m = '" + Comment.Replace("'", "") + "' WHERE mj = '" + SqlText(_Variables.CurrentJobId) + "' and c = '" + SqlText(CatId) + "'");
        if (queries.Count > 0)
        {
            // All statements go through one ExecuteTrans call, and this completes before any
            // server post, so the local write stands whatever the server answers.
            await App.Database.ExecuteTrans(queries);
            queries = new ArrayList();
        }

        // A null response means the post threw and its alert was already shown, so the method just
        // returns. An OK reason phrase closes the page if requested. Any other reply with a
        // non-empty body is shown as an upgrade prompt that can open InAppUpgradePage modally.
        if (_Variables.JobStat == "online")
        {
            var response = await TryToUpdateSubCatsJobType(subCatList);
            if (response == null)
                return;

            string respString = await TryToGetJsonFromResponse(response);
            if (response.ReasonPhrase == "OK")
            {
                if (closeScreen == true)
                    await Routing.GoBack();
            }
            else
            {
                if(respString != "")
                {
                    bool answer1 = await Application.Current.MainPage.DisplayAlert(Resources.AppResources.UpgradeFullVersionTitle, respString, Resources.AppResources.BtnUpgrade, Resources.AppResources.BtnCancel);
                    if (answer1)
                    {
                        var iap = new InAppUpgradePage();
                        await Application.Current.MainPage.Navigation.PushModalAsync(iap);
                    }
                }
            }
        }
        else
        {
            // Offline there is no server round trip, so a save that should close the page goes
            // back right away.
            if(closeScreen == true)
                await Routing.GoBack();
        }
    }

    async Task GoToHomePage()
    {
        await Application.Current.MainPage.Navigation.PushAsync(new HomePage());
    }

    /// <summary>
    /// Builds the same per-item payload as SaveSubCategories but writes nothing locally, and posts
    /// it to the cleanup endpoint when online. A failed photo delete returns at once, before any
    /// post.
    /// </summary>
    private async Task CleanupSubCategories()
    {
        double pcnt = 0, fcnt = 0;
        int counter = 0;
        List<subCatSync> subCatList = new List<subCatSync>();

        foreach (subCatDisplay item in SubCategories)
        {
            //Check for any previously submitted results on this page
            //Remove the previous submitted results from totals so you can re-compute with the chance of updated results
            if (item.m == "1")
            {
                if ((Int32.Parse(item.p) > 0) || (Int32.Parse(item.f) > 0) || (Int32.Parse(item.opc) > 0) || (Int32.Parse(item.ofc) > 0))
                {
                    pcnt += Int32.Parse(item.p);
                    fcnt += Int32.Parse(item.f);
                }
            }

            if (item.yb == "on") //Yes selected
            {
                pcnt++;
            }

            if (item.nb == "on") //No selected
            {
                fcnt++;
            }

            //Check for deleting photos only on a per observation and per instance basis
            foreach (Photo photo in item.Photos)
            {
                //Remove a photo asset when on this page
                if (photo.ShouldDelete == true)
                {
                    //Remove photo record (files and database rows)
                    if (await TryToDeletePhoto(photo) == false)
                        return;
                }
            }

            // The payload is built the same way as in SaveSubCategories, including pf only on the
            // first item.
            if (_Variables.JobStat == "online")
            {
                string yb_temp = "", nb_temp = "";
                if (item.yb != null)
                    yb_temp = item.yb;
                if (item.nb != null)
                    nb_temp = item.nb;

                var subCatsync = new subCatSync
                {
                    pi = item.pi,
                    yb = yb_temp,
                    nb = nb_temp,
                    s = item.s.ToString(),
                    pc = item.p.ToString(),
                    fc = item.f.ToString(),
                    opc = item.op.ToString(),
                    ofc = item.of.ToString(),
                    c = item.c.ToString(),
                    jc = item.jc.ToString(),
                    cm = "",
                    ic = item.ic,
                    iv = item.iv,
                    ip = item.ip.ToString(),
                    scl = item.scl,
                    udfOne = item.udfOne,
                    udfTwo = item.udfTwo,
                    ii = item.ii.ToString(),
                    pf = "", //Only want to send this on the first sub category item since all we want to do is update the last used account timestamp
                    im = item.im.ToString(),
                    j = item.j.ToString(),
                };

                if (counter == 0)
                {
                    subCatsync.pf = DeviceInfo.Platform.ToString() + "*" + Variables.AppVer;
                }
                else
                {
                    subCatsync.pf = "";
                }

                subCatList.Add(subCatsync);
            }

            counter++;
        }

        // Only a non-OK reply is acted on, with the same upgrade prompt as SaveSubCategories. An
        // OK reply needs nothing further because the caller navigates back.
        if (_Variables.JobStat == "online")
        {
            var response = await TryToCleanupSubCatJobType(subCatList);
            if (response == null)
                return;

            string respString = await TryToGetJsonFromResponse(response);
            if (response.ReasonPhrase != "OK")
            {
                if (respString != "")
                {
                    bool answer1 = await Application.Current.MainPage.DisplayAlert(Resources.AppResources.UpgradeFullVersionTitle, respString, Resources.AppResources.BtnUpgrade, Resources.AppResources.BtnCancel);
                    if (answer1)
                    {
                        var iap = new InAppUpgradePage();
                        await Application.Current.MainPage.Navigation.PushModalAsync(iap);
                    }
                }
            }
        }
    }

    //Take the raw http response and transform it into something usable
    private async Task<string> TryToGetJsonFromResponse(HttpResponseMessage response)
    {
        // Carriage-return/line-feed pairs, double quotes and "/g" are stripped, so a body such as
        // "\"Limit reached\"\r\n" becomes Limit reached. On any exception it alerts and returns an
        // empty string, which the callers treat as no message.
        string jsonRet;
        try
        {
            jsonRet = await _Service.GetJsonString(response);
            return jsonRet.Replace("\r\n", "").Replace("\"", "").Replace("/g", "");
        }
        catch
        {
            await _DialogService.DisplayAlert(Resources.AppResources.ErrorAlertTitle, Resources.AppResources.JsonFromResponseErrorMsg, Resources.AppResources.BtnOkay);
            return string.Empty;
        }  
    }

    /// <summary>
    /// The body is a JSON object of string fields. jsonObj is itself serialised JSON, so the item
    /// list is encoded twice. Any exception shows an alert and yields null.
    /// </summary>
    private async Task<HttpResponseMessage> TryToCleanupSubCatJobType(List<subCatSync> subCatList)
    {
        try
        {
            StringContent theContent = new StringContent(JsonConvert.SerializeObject(new Dictionary<string, string>
                {
                    { "userid", _Variables.Userid},
                    { "jobid", _Variables.CurrentJobId},
                    { "catid", CatId},
                    { "jsonObj", JsonConvert.SerializeObject(subCatList)},
                    { "comments", Comment.Replace("'","")},
                    { "uuid", _Variables.UUID},
                    { "jobType", _Variables.CurrentJobType.ToString()},
                    { "accountID", _Variables.AccountID.ToString()},
                }), Encoding.UTF8, "application/json");

            return await _Service.PostAsync(_Variables.GetServerDomain() + "/loginserv.asmx/cleanupsubcatsJobType", theContent);
        }
        catch
        {
            await _DialogService.DisplayAlert(Resources.AppResources.ErrorAlertTitle, Resources.AppResources.AppModeStatsErrorMsg, Resources.AppResources.BtnOkay);
            return null;
        }
    }

    /// <summary>
    /// Same request body as the cleanup call, sent to the update endpoint. A thrown exception
    /// becomes an alert plus a null response, which SaveSubCategories returns on.
    /// </summary>
    private async Task<HttpResponseMessage> TryToUpdateSubCatsJobType(List<subCatSync> subCatList)
    {
        try
        {
            StringContent theContent = new StringContent(JsonConvert.SerializeObject(new Dictionary<string, string>
            {
                { "userid", _Variables.Userid},
                { "jobid", _Variables.CurrentJobId},
                { "catid", CatId},
                { "jsonObj", JsonConvert.SerializeObject(subCatList)},
                { "comments", Comment.Replace("'","")},
                { "uuid", _Variables.UUID},
                { "jobType", _Variables.CurrentJobType.ToString()},
                { "accountID", _Variables.AccountID.ToString()},
            }), Encoding.UTF8, "application/json");

            return await _Service.PostAsync(_Variables.GetServerDomain() + "/loginserv.asmx/updatesubcatsJobType", theContent);
        }
        catch
        {
            await _DialogService.DisplayAlert(Resources.AppResources.ErrorAlertTitle, Resources.AppResources.SubCatsJobTypeErrorMsg, Resources.AppResources.BtnOkay);
            return null;
        }
    }

    /// <summary>
    /// Passes the service result through. An exception shows an alert and becomes false, which
    /// stops CleanupSubCategories but is ignored by SaveSubCategories.
    /// </summary>
    private async Task<bool> TryToDeletePhoto(Photo photo)
    {
        try
        {
            return await _Service.DeletePhotoAsync(photo.jobRecId);
        }
        catch
        {
            await _DialogService.DisplayAlert(Resources.AppResources.ErrorAlertTitle, Resources.AppResources.DeletePhotoErrorMsg, Resources.AppResources.BtnOkay);
            return false;
        }
    }

    /// <summary>
    /// A failed fetch becomes an alert plus null, which LoadSubCategories treats like an empty
    /// list.
    /// </summary>
    private async Task<List<subCatDisplay>> TryToGetSubCategories()
    {
        try
        {
            return await _Service.GetSubCategoriesAsync(CatId);
        }
        catch
        {
            await _DialogService.DisplayAlert(Resources.AppResources.ErrorAlertTitle, Resources.AppResources.SubCategoriesErrorMsg, Resources.AppResources.BtnOkay);
            return null;
        } 
    }

    //Double up apostrophes so text values cannot break out of the sql string literal
    private static string SqlText(object value)
    {
        // Non-string values go through ToString first. A null input gives null through ?., and
        // concatenating null then writes an empty literal ''. For example, can't becomes can''t.
        return value?.ToString().Replace("'", "''");
    }
}
