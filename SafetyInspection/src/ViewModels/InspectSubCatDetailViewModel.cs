/*
 * Drives the detail page for one inspection subcategory item: it loads that item's ratings,
 * comments, responsible parties and photos, lets the user edit them, and writes the edits back
 * into the shared static PassedSelectedItem before navigating back. Most operations branch on
 * _Variables.JobStat: "online" goes through IRestService or HTTP posts, and anything else reads
 * and writes the local App.Database tables with SQL strings. Photos arrive through the Photos
 * collection. Each change starts a save at once, and a throttled observable reloads the displayed
 * list from the server or database three seconds after the last change. Responsible-party editing
 * swaps between three panels (main, selected list, add-new list) by toggling the visibility flags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Networking;

using SafetyInspection.Models;
using SafetyInspection.Services;
using SafetyInspection.Services.Dialogs;
using SafetyInspection.Services.Routing;
using SafetyInspection.Views;
using ObdaRix.Resources;

using SkiaSharp;

using Splat;

using Quararel.Maui.Models;
using Quararel.Maui.Models.Enums;

using Color = Microsoft.Maui.Graphics.Color;

namespace SafetyInspection.ViewModels;

public class InspectSubCatDetailViewModel : BaseViewModel
{
    private readonly IRestService _Service;
    private readonly IRoutingService _Routing;
    private readonly IVariables _Variables;
    private readonly IDialogService _DialogService;

    /// <summary>
    /// Set to true from outside to request a reload. OnPageAppearing clears it, together with
    /// InspectObservationViewModel.reloadPhotos, and reloads the photos.
    /// </summary>
    public static bool reloadPhotos = false;

    /// <summary>
    /// Must be assigned before the page appears, because OnPageAppearing reads it without a null
    /// check. UpdateInspection and AcceptRPs change this same object in place, and it is handed
    /// back to InspectSubCatViewModel.
    /// </summary>
    public static subCatDisplay PassedSelectedItem { get; set; }

    /// <summary>
    /// False until the first full load on appearing finishes. UpdateInspection and CancelInspection
    /// reset it, so the next visit reloads everything. While it is false, photo collection changes
    /// are not saved.
    /// </summary>
    private bool _initialLoad = false;
    public CheckboxColor CheckboxColor { get; set; }
    private byte[] _ImageSource;
    public byte[] ImageSource
    {
        get { return _ImageSource; }
        set { SetProperty(ref _ImageSource, value); }
    }

    /// <summary>
    /// Holds '^'-separated "id~label" entries copied from _Variables.CurrentSubContractors. The
    /// selected list holds comma-separated ids taken from PassedSelectedItem.scl.
    /// </summary>
    private string AvailableSubContractorList = "";
    private string SelectedSubContractorList = "";

    private bool _MainStackIsVisible = true;
    public bool MainStackIsVisible
    {
        get { return _MainStackIsVisible; }
        set { SetProperty(ref _MainStackIsVisible, value); }
    }

    private string _SubCatName = "";
    public string SubCatName
    {
        get { return _SubCatName; }
        set { SetProperty(ref _SubCatName, value); }
    }

    private string _refText = "";
    public string refText
    {
        get { return _refText; }
        set { SetProperty(ref _refText, value); }
    }

    private bool _ShowRec = true;
    public bool ShowRec
    {
        get { return _ShowRec; }
        set { SetProperty(ref _ShowRec, value); }
    }

    /// <summary>
    /// _IsLoadingPhotos is raised while LoadPhotos clears the collections, so those changes are not
    /// treated as new photos. _IsSavingPhotos marks that a save has started and that
    /// UpdateFromDatabase should reload once it completes.
    /// </summary>
    private bool _IsLoadingPhotos;
    private bool _IsSavingPhotos;

    private ObservableCollection<byte[]> _Photos;
    public ObservableCollection<byte[]> Photos
    {
        get { return _Photos; }
        set { SetProperty(ref _Photos, value); }
    }

    /// <summary>
    /// Fires only after Photos has been quiet for 3000 ms. A burst of additions therefore produces
    /// one reload, not one reload per item.
    /// </summary>
    private IObservable<EventPattern<NotifyCollectionChangedEventArgs>> _ItemAddedObservable;

    public ObservableCollection<Photo> PhotosForDisplay { get; }

    private Photo _SelectedPhoto;
    public Photo SelectedPhoto
    {
        get { return _SelectedPhoto; }
        set { SetProperty(ref _SelectedPhoto, value); }
    }

    private string _PhotoPickerErrorMessage = "";
    public string PhotoPickerErrorMessage
    {
        get { return _PhotoPickerErrorMessage; }
        set { SetProperty(ref _PhotoPickerErrorMessage, value); }
    }

    /// <summary>
    /// Offline record id for new jobpics rows. OnPageAppearing sets it below every existing r, and
    /// each photo change event decrements it before inserting, so local ids stay negative and
    /// unused.
    /// </summary>
    private int picId = 0;

    private bool _ImportantCb;
    public bool ImportantCb
    {
        get { return _ImportantCb; }
        set { SetProperty(ref _ImportantCb, value); }
    }

    private string _Comments = "";
    public string Comments
    {
        get { return _Comments; }
        set { SetProperty(ref _Comments, value); }
    }

    private bool _ImmediatelyCorrectedCb;
    public bool ImmediatelyCorrectedCb
    {
        get { return _ImmediatelyCorrectedCb; }
        set { SetProperty(ref _ImmediatelyCorrectedCb, value); }
    }

    public Command OshaStandardCommand { get; }
    public Command RecommendationCommand { get; }
    public IAsyncRelayCommand AddInstanceCommand { get; }

    private string _SevertyRatingHeader = "";
    public string SevertyRatingHeader
    {
        get { return _SevertyRatingHeader; }
        set { SetProperty(ref _SevertyRatingHeader, value); }
    }

    private DropDownListItem _SelectedSeverityRating;
    public DropDownListItem SelectedSeverityRating
    {
        get { return _SelectedSeverityRating; }
        set { SetProperty(ref _SelectedSeverityRating, value); }
    }

    public ObservableCollection<DropDownListItem> SeverityRatingList { get; }

    private string _ContributingFactorHeader = "";
    public string ContributingFactorHeader
    {
        get { return _ContributingFactorHeader; }
        set { SetProperty(ref _ContributingFactorHeader, value); }
    }

    private DropDownListItem _SelectedContributingFactor;
    public DropDownListItem SelectedContributingFactor
    {
        get { return _SelectedContributingFactor; }
        set { SetProperty(ref _SelectedContributingFactor, value); }
    }

    public ObservableCollection<DropDownListItem> ContributingFactorList { get; }

    private bool _IsNegative;
    public bool IsNegative
    {
        get { return _IsNegative; }
        set { SetProperty(ref _IsNegative, value); }
    }

    private bool _RPsIsVisible = true;
    public bool RPsIsVisible
    {
        get { return _RPsIsVisible; }
        set { SetProperty(ref _RPsIsVisible, value); }
    }

    public Command AddRPCommand { get; }

    private string _AddRPText = AppResources.LblResponsibleParty;
    public string AddRPText
    {
        get { return _AddRPText; }
        set { SetProperty(ref _AddRPText, value); }
    }

    private bool _AutoCropPhotos;
    public bool AutoCropPhotos
    {
        get { return _AutoCropPhotos; }
        set { SetProperty(ref _AutoCropPhotos, value); }
    }

    private string _CurrentPhotoDescription;
    public string CurrentPhotoDescription
    {
        get { return _CurrentPhotoDescription; }
        set { SetProperty(ref _CurrentPhotoDescription, value); }
    }

    private string _PhotoListHeight = "0";
    public string PhotoListHeight
    {
        get { return _PhotoListHeight; }
        set { SetProperty(ref _PhotoListHeight, value); }
    }

    private string _PhotosUsed = "";
    public string PhotosUsed
    {
        get { return _PhotosUsed; }
        set { SetProperty(ref _PhotosUsed, value); }
    }

    private bool _PhotoIsVisible = true;
    public bool PhotoIsVisible
    {
        get { return _PhotoIsVisible; }
        set { SetProperty(ref _PhotoIsVisible, value); }
    }

    /// <summary>
    /// Sent to the photo picker. In app mode "B" it becomes five minus the photos already used, and
    /// otherwise it is 6.
    /// </summary>
    private int _MaxNumberOfImages = 6;
    public int MaxNumberOfImages
    {
        get { return _MaxNumberOfImages; }
        set { SetProperty(ref _MaxNumberOfImages, value); }
    }

    public Command UpdatCommand { get; }
    public Command CancelInspectionCommand { get; }

    private bool _RPStackOneIsVisible;

    public bool RPStackOneIsVisible
    {
        get { return _RPStackOneIsVisible; }
        set { SetProperty(ref _RPStackOneIsVisible, value); }
    }

    public Command AddMoreRPsCommand { get; }

    private string _RPSearch = "";

    public string RPSearch
    {
        get { return _RPSearch; }
        set { SetProperty(ref _RPSearch, value); }
    }

    public Command SearchRPsCommand { get; }

    public ObservableCollection<CheckboxListItem> RPList { get; }

    public Command AcceptRPsCommand { get; }
    public Command CancelRPsCommand { get; }

    private bool _RPStackTwoIsVisible;

    public bool RPStackTwoIsVisible
    {
        get { return _RPStackTwoIsVisible; }
        set { SetProperty(ref _RPStackTwoIsVisible, value); }
    }

    private string _AddNewRPSearch = "";

    public string AddNewRPSearch
    {
        get { return _AddNewRPSearch; }
        set { SetProperty(ref _AddNewRPSearch, value); }
    }

    public Command AddNewRPSearchCommand { get; }

    public ObservableCollection<CheckboxListItem> AddNewRPList { get; }

    public Command AddNewRPsCommand { get; }

    public InspectSubCatDetailViewModel(IRestService service, IRoutingService routing)
        : base(routing)
    {
        // Null arguments, such as those from the parameterless constructor, fall back to the Splat
        // locator. The variables and dialog services come from the locator in every case.
        _Service = service ?? Locator.Current.GetService<IRestService>();
        _Routing = routing ?? Locator.Current.GetService<IRoutingService>();
        _Variables = Locator.Current.GetService<IVariables>();
        _DialogService = Locator.Current.GetService<IDialogService>();

        OshaStandardCommand = new Command(
                        execute: async () => await ViewOshaStandard());
        RecommendationCommand = new Command(
                        execute: async () => await ViewRecommendation());

        Photos = new ObservableCollection<byte[]>();
        // This handler starts saving the new photos at once. The throttled subscription below only
        // triggers the reload afterwards.
        Photos.CollectionChanged += Collection_ItemAdded;

        //Throttle 3 seconds to allow all photo actions to finish
        _ItemAddedObservable = Observable
                .FromEventPattern<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(
                    handler => Photos.CollectionChanged += handler,
                    handler => Photos.CollectionChanged -= handler)
                .Throttle(TimeSpan.FromMilliseconds(3000));
        // The subscription attaches its own CollectionChanged handler. UpdateFromDatabase runs on
        // the main thread because it updates bound properties and collections.
        _ItemAddedObservable.Subscribe(query =>
        {
            MainThread.BeginInvokeOnMainThread(UpdateFromDatabase);
        });

        PhotosForDisplay = new ObservableCollection<Photo>();

        AddInstanceCommand = new AsyncRelayCommand(async () =>
        {
            await AddInstance();
        });

        SeverityRatingList = new ObservableCollection<DropDownListItem>();
        ContributingFactorList = new ObservableCollection<DropDownListItem>();

        AddRPCommand = new Command(
                        execute: async () => await ShowSelectedRPs(false));

        UpdatCommand = new Command(
                        execute: async () => await UpdateInspection());
        CancelInspectionCommand = new Command(
                        execute: async () => await CancelInspection());

        AddMoreRPsCommand = new Command(
                        execute: async () => await AddMoreRPs());
        SearchRPsCommand = new Command(
                        execute: async () => await SearchRPs());

        RPList = new ObservableCollection<CheckboxListItem>();

        AcceptRPsCommand = new Command(
                        execute: async () => await AcceptRPs());
        CancelRPsCommand = new Command(
                        execute: async () => await CancelRPs());

        AddNewRPList = new ObservableCollection<CheckboxListItem>();

        AddNewRPSearchCommand = new Command(
                        execute: async () => await SearchNewRPs());

        AddNewRPsCommand = new Command(
                        execute: async () => await AddNewRPs());

        // The checkbox colour depends on the IsValvoToEHS setting.
        CheckboxColor = _Variables.IsValvoToEHS ? CheckboxColor.Orange : CheckboxColor.Red;
    }

    /// <summary>
    /// Lets the page create the view model without arguments. Every service is then resolved
    /// through the locator.
    /// </summary>
    public InspectSubCatDetailViewModel()
        : this(null, null)
    { }

    protected override async Task OnPageAppearing()
    {
        // Refreshes the gallery flag only when both the app's own check and MAUI Connectivity
        // report internet access. Otherwise the last stored value is kept.
        if (await _Variables.HasNetwork(true) && Connectivity.NetworkAccess == NetworkAccess.Internet)
        {
            _Variables.PhotoGalleryEnabled = await _Service.GetPhotoControlFlagAsync();
        }
        if (!_initialLoad)
        {
            IsBusy = true;

            // Clearing here happens while _initialLoad is false, so Collection_ItemAdded ignores
            // it. UpdateFromDatabase also does nothing, because _IsSavingPhotos is false.
            Photos.Clear();

            SubCatName = PassedSelectedItem.n;

            if (PassedSelectedItem.r != null)
            {
                // Keeps only the part before the first '~'. ViewOshaStandard uses both parts of r.
                refText = PassedSelectedItem.r.Split('~')[0];
            }
            if (PassedSelectedItem.rec == null)
            {
                ShowRec = false;
            }
            else
            {
                ShowRec = true;
            }

            // The dropdown lists must be filled before SelectedSeverityRating and
            // SelectedContributingFactor are picked from them below. If no stored value matches,
            // the selection becomes null.
            await LoadSeverityRating();

            await LoadContributingFactors();

            // Loads the responsible-party list with defaultLoad true, which only updates the count
            // text and keeps the main panel shown.
            await ShowSelectedRPs(true);

            if (PassedSelectedItem.im == "1")
            {
                ImportantCb = true;
            }
            else
            {
                ImportantCb = false;
            }

            Comments = PassedSelectedItem.ic;

            if (PassedSelectedItem.iv == "Y")
            {
                ImmediatelyCorrectedCb = true;
            }
            else
            {
                ImmediatelyCorrectedCb = false;
            }

            SelectedSeverityRating = SeverityRatingList.FirstOrDefault(x => x.Value == PassedSelectedItem.ip);
            SelectedContributingFactor = ContributingFactorList.FirstOrDefault(x => x.Value == PassedSelectedItem.udfOne);

            // Set before LoadPhotos. LoadPhotos guards its own clearing with _IsLoadingPhotos, so
            // it is not mistaken for added photos.
            _initialLoad = true;

            await LoadPhotos();

            if (_Variables.AppMode != "B")
            {
                PhotosUsed = "";
                PhotoIsVisible = _Variables.PhotoGalleryEnabled;
                MaxNumberOfImages = 6;
            }

            if (_Variables.JobStat == "offline")
            {
                List<jobpics> pics = await App.Database.QueryJobPicsTable("Select MIN(r) as r from jobpics");

                // Puts the counter two below the smallest stored r and forces it negative. MIN(r)
                // = 5 gives 3, which becomes -1. MIN(r) = -4 gives -6. The first added photo then
                // uses -2 or -7 after Collection_ItemAdded decrements.
                picId = pics[0].r - 2;

                if (picId >= 0)
                {
                    picId = -1;
                }
            }

            // fc must hold an integer string, because int.Parse runs whenever i is not "F".
            if (PassedSelectedItem.i == "F" || int.Parse(PassedSelectedItem.fc) > 0)
            {
                IsNegative = true;
            }
            else
            {
                IsNegative = false;
            }

            if (_Variables.AutoCropPhotos == "Y")
            {
                AutoCropPhotos = true;
            }
            else
            {
                AutoCropPhotos = false;
            }

            CurrentPhotoDescription = "";

            IsBusy = false;
        }

        // Runs on every appearance, not only the first, so returning from another page can request
        // a fresh photo list.
        if (reloadPhotos == true)
        {
            reloadPhotos = false;
            InspectObservationViewModel.reloadPhotos = false;
            IsBusy = true;
            await LoadPhotos();
            IsBusy = false;
        }

        // Mode "B" limits photos per job. The remaining count comes from the server, and only when
        // online.
        if (_Variables.AppMode == "B")
        {
            await CheckAppModeStats();
        }

        PhotoIsVisible = _Variables.PhotoGalleryEnabled;
        return;
    }

    /// <summary>
    /// Reacts to two properties after the base raises the change notification. This is async void,
    /// so the dialogs and navigation are not awaited by the property setter.
    /// </summary>
    protected override async void OnPropertyChanged([CallerMemberName] string propertyName = "")
    {
        base.OnPropertyChanged(propertyName);
        if (propertyName == nameof(SelectedPhoto) && SelectedPhoto != null)
        {
            // An empty file path comes from offline jobpics rows with an empty n in LoadPhotos.
            // Such photos cannot be opened in detail.
            if (SelectedPhoto.file == "")
            {
                await _DialogService.DisplayAlert(AppResources.NotificationAlertTitle, AppResources.PicUploadedOfflineValidateMsg, AppResources.BtnOkay);
            }
            else if (_Variables.CheckFile(SelectedPhoto.file) != "")
            {
                // A non-empty result from _Variables.CheckFile blocks opening the photo and shows
                // the validation message instead.
                await _DialogService.DisplayAlert(AppResources.NotificationAlertTitle, AppResources.SelectedPhotoValidateMsg, AppResources.BtnOkay);
            }
            else
            {
                // The photo detail page reads the selection from this static before navigation.
                InspectSubCatPhotoDetailViewModel.PassedSelectedItem = SelectedPhoto;
                await _Routing.NavigateTo("InspectSubCatPhotoDetail");
            }
        }
        if (propertyName == nameof(PhotoPickerErrorMessage) && PhotoPickerErrorMessage != "")
        {
            // Shows the picker's message with the word "images" replaced by the localized photos
            // text.
            await _DialogService.DisplayAlert(AppResources.PhotoUploadErrorTitle, PhotoPickerErrorMessage.Replace("images", AppResources.SmlPhotosMsg), AppResources.BtnOkay);
        }
    }

    protected override async Task OnBackButton(object source)
    {
        await CancelInspection();
    }

    private async Task ViewOshaStandard()
    {
        // r is expected to hold "header~url". Index 1 is read unguarded.
        string[] oshaParts = PassedSelectedItem.r.Split('~');

        // On Android the URL opens in the system handler. Other platforms pass header, URL and
        // standard through static fields of ViewOSHAStandard and navigate to it.
        if (DeviceInfo.Platform.ToString().ToLower() == "android")
        {
            await Launcher.OpenAsync(oshaParts[1]);
        }
        else
        {
            ViewOSHAStandard.Header = oshaParts[0];
            ViewOSHAStandard.OSHAURL = oshaParts[1];

            if (PassedSelectedItem.n.IndexOf("?") > -1)
            {
                // Takes the text between the first and second '?' of n, minus the "(Photo)" and
                // "(Notes)" markers. "Item?ABC(Notes)" gives "ABC".
                ViewOSHAStandard.Standard = PassedSelectedItem.n.Split('?')[1].Replace("(Photo)", "").Replace("(Notes)", "");
            }
            else
            {
                ViewOSHAStandard.Standard = "";
            }

            await _Routing.NavigateTo("ViewOshaStandard");
        }
    }

    private async Task ViewRecommendation()
    {
        // Encoding lets rec carry characters such as '&', '?' or spaces inside a single query
        // parameter.
        string passedValue = WebUtility.UrlEncode(PassedSelectedItem.rec);
        await _Routing.NavigateTo("ViewRecommendation?rec=" + passedValue);
    }

    private async void Collection_ItemAdded(object sender, NotifyCollectionChangedEventArgs e)
    {
        // Saves only after the first load, outside LoadPhotos' own clearing, and only for changes
        // that carry new items. A Clear or Reset has no NewItems and is ignored.
        if (_initialLoad && _IsLoadingPhotos == false && e.NewItems != null)
        {
            IsBusy = true;

            // One id is taken per change event. Every photo in that event is inserted with it by
            // AddPhotosAsync.
            picId--;
            _IsSavingPhotos = true;
            // The save task is passed to TrackPhotoSave. UpdateFromDatabase awaits
            // PhotoSavesFinished before reloading.
            await TrackPhotoSave(AddPhotosAsync(e.NewItems.Cast<byte[]>()));
        }
    }

    private async void UpdateFromDatabase()
    {
        // Reloads only after a save started by Collection_ItemAdded, once pending saves have
        // finished.
        if (_initialLoad && _IsLoadingPhotos == false && _IsSavingPhotos == true)
        {
            // Clears _IsSavingPhotos only after the saves complete, so later throttle ticks
            // without a save in progress do nothing.
            IsBusy = true;
            await PhotoSavesFinished();
            _IsSavingPhotos = false;
            // After reloading, the mode "B" limit is fetched again, because the used count has
            // changed. Otherwise the fixed limit of 6 is restored.
            await LoadPhotos();

            if (_Variables.AppMode == "B")
            {
                await CheckAppModeStats();
            }
            else
            {
                PhotoIsVisible = _Variables.PhotoGalleryEnabled;
                MaxNumberOfImages = 6;
            }

            IsBusy = false;
        }
    }

    private async Task LoadPhotos()
    {
        if (_Variables.JobStat == "online")
        {
            try
            {
                // Blocks the calling thread for one second before the service request.
                Thread.Sleep(1000);
                subCatDisplay subcat = PassedSelectedItem;
                List<Photo> photos = await _Service.GetSubCatPhotosAsync(PassedSelectedItem.s, PassedSelectedItem.ii);
                subcat.Photos = photos;
            }
            catch (Exception)
            {
                // On a failed fetch, the existing photo lists stay as they were and only a retry
                // alert is shown.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await _DialogService.DisplayAlert(AppResources.NotificationAlertTitle, AppResources.PleaseRetryAgainMsg, AppResources.BtnOkay);
                });
                return;
            }

            // Guards the clears below against Collection_ItemAdded. Photos holds only newly picked
            // bytes, while PhotosForDisplay holds what the page lists.
            _IsLoadingPhotos = true;
            Photos.Clear();
            PhotosForDisplay.Clear();
            foreach (Photo pic in PassedSelectedItem.Photos)
            {
                // Server paths are relative, so the domain is prefixed. Each call fetches a new
                // list, so the prefix is applied once per fetched Photo.
                pic.file = _Variables.GetServerDomain() + pic.file;
                pic.ii = PassedSelectedItem.ii;
                // Photos flagged ShouldDelete are skipped from display but stay in
                // PassedSelectedItem.Photos.
                if (pic.ShouldDelete == false)
                {
                    PhotosForDisplay.Add(pic);
                }
            }

            _IsLoadingPhotos = false;
        }
        else
        {
            _IsLoadingPhotos = true;
            Photos.Clear();
            PhotosForDisplay.Clear();
            int counter = 1;
            // Offline photos are limited to the current user, current job, rows with del "0", and
            // this item's s and ii.
            List<jobpics> allPics = await App.Database.QueryJobPicsTable("SELECT jobpics.r, jobpics.j, jobpics.u, jobpics.d, jobpics.p, jobpics.n, jobpics.f, jobpics.s, jobpics.del, jobpics.ii FROM jobpics WHERE jobpics.u = ? and jobpics.j = ? and jobpics.del = ? and jobpics.s = ? and jobpics.ii = ?", _Variables.Userid, _Variables.CurrentJobId.ToString(), "0", PassedSelectedItem.s, PassedSelectedItem.ii);
            foreach (jobpics pic in allPics)
            {
                Photo apic = new Photo();
                string c = "0";
                // Rows with s = 0 keep c as "0". Others take c from the first matching jobsubcat
                // row.
                if (pic.s != 0)
                {
                    List<jobsubcat> subs = await App.Database.QueryJobSubCatTable("SELECT c FROM jobsubcat WHERE mj = ? and s = ?", _Variables.CurrentJobId.ToString(), pic.s.ToString());

                    c = subs[0].c.ToString();
                }

                apic.jobRecId = pic.r.ToString();

                // A path that still exists is used as is. An empty name stays empty. Any other
                // path is re-rooted into the current folder, so files survive a folder path
                // change.
                if (File.Exists(pic.n))
                {
                    apic.file = pic.n;
                }
                else if (pic.n == "")
                {
                    apic.file = "";
                }
                else
                {
                    // The kept part starts at the last '/'. "/old/dir/new_3.jpg" yields
                    // "/new_3.jpg", which is appended to GetFolderPath().
                    int idx = pic.n.LastIndexOf("/");
                    string justName = pic.n.Substring(idx, pic.n.Length - idx);

                    apic.file = _Variables.GetFolderPath() + justName;
                }

                apic.desc = pic.d;
                // Numbers the photos from 1 in query order, for example "Photo #2 " followed by
                // the description.
                apic.displyName = "Photo #" + counter.ToString() + " " + apic.desc;
                apic.modified = pic.f;
                apic.c = c;
                apic.s = pic.s.ToString();
                apic.ii = pic.ii.ToString();
                PhotosForDisplay.Add(apic);
                counter++;
            }

            _IsLoadingPhotos = false;
        }

        if (PhotosForDisplay.Count > 0)
        {
            // Allots 50 units per photo plus one extra row. Three photos give "200". An empty list
            // falls back to "50".
            PhotoListHeight = ((PhotosForDisplay.Count + 1) * 50).ToString();
        }
        else
        {
            PhotoListHeight = "50";
        }
    }

    private async Task AddPhotosAsync(IEnumerable<byte[]> enumerable)
    {
        foreach (byte[] newPhotoSource in enumerable)
        {
            if (_Variables.JobStat == "online")
            {
                await TryToUpdatePhoto(newPhotoSource);
            }
            else
            {
                // Finds the first free file name. With new_0 and new_1 taken, the loop tries
                // new_0, new_1 and then new_2, and writes new_2.jpg.
                string inpath = _Variables.GetFolderPath() + "new_0.jpg";
                int k = 0;

                while (File.Exists(inpath))
                {
                    inpath = _Variables.GetFolderPath() + "new_" + k.ToString() + ".jpg";
                    k++;
                }

                File.WriteAllBytes(inpath, newPhotoSource);

                ArrayList shList = new ArrayList();

                // Marks the job with u = 'Y' in the same transaction that inserts the photo row.
                shList.Add("UPDATE jobs SET u = 'Y' WHERE j = " + _Variables.CurrentJobId);

                // The description's single quotes are doubled to survive the SQL literal. The row
                // stores picId, the file path, del 0, and this item's s and ii.
                shList.Add("INSERT INTO jobpics(r, j, u, d, p, n, f, s, del, ii) " +
                    "VALUES(" + picId + ", " + _Variables.CurrentJobId + "," + _Variables.Userid + ",'" + CurrentPhotoDescription.Replace("'", "''") + "', 'na', '" + inpath + "','Y', " + PassedSelectedItem.s + ", 0, " + PassedSelectedItem.ii + ")");

                if (shList.Count > 0)
                {
                    // Each photo is committed in its own transaction.
                    await App.Database.ExecuteTrans(shList);
                    shList = new ArrayList();
                }
            }
        }

        // The description applies to the whole batch and is cleared only after every photo is
        // handled.
        CurrentPhotoDescription = "";
    }

    private async Task AddInstance()
    {
        int instance = 0;
        if (_Variables.JobStat == "online")
        {
            // Online, the server creates the instance first. The local copy below is made in both
            // modes.
            await TryToCreateSubCatInstance();

            instance = 0;
            // Reads the ii of the most recently inserted row for this job, s and c. The new
            // instance is that value plus one, or 0 when no row exists. A last ii of 2 gives 3.
            List<jobsubcat> allSubCats = await App.Database.QueryJobSubCatTable("SELECT ii FROM jobsubcat WHERE mj = ? and s = ? and c = ? ORDER BY rowid DESC LIMIT 1", _Variables.CurrentJobId, PassedSelectedItem.s, PassedSelectedItem.c);

            foreach (jobsubcat av in allSubCats)
            {
                instance = av.ii + 1;
            }

            ArrayList shList = new ArrayList();
            // Copies one existing row for the same job, s and c. Most fields are reset to empty or
            // zero, and the new instance number is placed as ii.
            shList.Add("INSERT INTO jobsubcat SELECT mj, s, c, '', '', '', j, jc, '', '', 0, 0, 0, 0, m, t, '', '', '', '', 0, '', '', '', " + instance.ToString() + ", 0 FROM jobsubcat WHERE mj = " + _Variables.CurrentJobId + " and s = " + PassedSelectedItem.s + " and c = " + PassedSelectedItem.c + " LIMIT 1");
            if (shList.Count > 0)
            {
                await App.Database.ExecuteTrans(shList);

                shList = new ArrayList();
            }
        }
        else
        {
            instance = 0;
            List<jobsubcat> allSubCats = await App.Database.QueryJobSubCatTable("SELECT ii FROM jobsubcat WHERE mj = ? and s = ? and c = ? ORDER BY rowid DESC LIMIT 1", _Variables.CurrentJobId, PassedSelectedItem.s, PassedSelectedItem.c);

            foreach (jobsubcat av in allSubCats)
            {
                instance = av.ii + 1;
            }
            ArrayList shList = new ArrayList();
            shList.Add("INSERT INTO jobsubcat SELECT mj, s, c, '', '', '', j, jc, '', '', 0, 0, 0, 0, m, t, '', '', '', '', 0, '', '', '', " + instance.ToString() + ", 0 FROM jobsubcat WHERE mj = " + _Variables.CurrentJobId + " and s = " + PassedSelectedItem.s + " and c = " + PassedSelectedItem.c + " LIMIT 1");
            if (shList.Count > 0)
            {
                await App.Database.ExecuteTrans(shList);

                shList = new ArrayList();
            }
        }

        // Signals InspectSubCatViewModel that a new instance row exists.
        InspectSubCatViewModel.addedNewInstance = true;

        // Also saves the current edits and navigates back.
        await UpdateInspection();
    }

    private async Task UpdateInspection()
    {
        if (ImportantCb)
        {
            PassedSelectedItem.im = "1";
        }
        else
        {
            PassedSelectedItem.im = "0";
        }

        // Single quotes are removed, not escaped, so "don't" is stored as "dont".
        PassedSelectedItem.ic = Comments.Replace("'", "");

        if (ImmediatelyCorrectedCb)
        {
            PassedSelectedItem.iv = "Y";
        }
        else
        {
            PassedSelectedItem.iv = "N";
        }

        // A null selection leaves the previously stored ip or udfOne unchanged. The "None" items
        // do write "-1" or "".
        if (SelectedSeverityRating != null)
        {
            PassedSelectedItem.ip = SelectedSeverityRating.Value;
        }
        if (SelectedContributingFactor != null)
        {
            PassedSelectedItem.udfOne = SelectedContributingFactor.Value;
        }

        InspectSubCatViewModel.UpdatedItemFromSubCatDetailPage = PassedSelectedItem;
        // Resetting this makes the next appearance reload from whatever PassedSelectedItem then
        // holds.
        _initialLoad = false;
        await Routing.GoBack();
    }

    private async Task CancelInspection()
    {
        // Returns only after the user answers. Choosing No keeps the page open with its edits.
        bool result = await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert(AppResources.ConfirmCancelTitle, AppResources.ConfirmCancelMsg, AppResources.BtnOkay, AppResources.BtnNo);
        if (result)
        {
            // The checkbox, comment and dropdown edits are not written back here. Changes already
            // applied by AcceptRPs are in the object.
            InspectSubCatViewModel.UpdatedItemFromSubCatDetailPage = PassedSelectedItem;

            _initialLoad = false;
            await Routing.GoBack();
        }
    }

    private async Task LoadSeverityRating()
    {
        SevertyRatingHeader = AppResources.DdlSeverityRatingOptional;
        SeverityRatingList.Clear();
        List<severityRatings> allRatings = await App.Database.QuerySeverityRatingsTable("SELECT i, dn, n FROM severityRatings");

        DropDownListItem blank = new DropDownListItem();
        // A leading "None" entry with value "-1" lets the user clear the rating.
        blank.Value = "-1";
        blank.Text = "None";
        if (blank.Text == "None" && !_Variables.IsEnglish())
        {
            blank.Text = AppResources.DdlItemNone;
        }
        SeverityRatingList.Add(blank);

        int idx = 0;
        foreach (severityRatings sr in allRatings)
        {
            if (idx == 0)
            {
                // The first row's dn sets the header. A value containing "Severity Rating" uses
                // the localized default, and any other is shown followed by the optional label in
                // parentheses.
                SevertyRatingHeader = sr.dn.Contains("Severity Rating") ? AppResources.DdlSeverityRatingOptional : (sr.dn + " (" + AppResources.LblOptional + ")");
            }

            DropDownListItem ddli = new DropDownListItem();
            ddli.Value = sr.i;
            ddli.Text = sr.n;
            SeverityRatingList.Add(ddli);
            idx++;
        }
    }

    private async Task LoadContributingFactors()
    {
        ContributingFactorHeader = AppResources.DdlContributingFactorOptional;
        ContributingFactorList.Clear();
        List<contributingFactors> allFactors = await App.Database.QueryContributingFactorsTable("SELECT i, dn, n FROM contributingFactors");

        DropDownListItem blank = new DropDownListItem();
        // The contributing-factor "None" entry uses an empty value, unlike the "-1" of the
        // severity list.
        blank.Value = "";
        blank.Text = "None";
        if (blank.Text == "None" && !_Variables.IsEnglish())
        {
            blank.Text = AppResources.DdlItemNone;
        }
        ContributingFactorList.Add(blank);

        int idx = 0;
        foreach (contributingFactors cf in allFactors)
        {
            if (idx == 0)
            {
                // Uses the same header rule as the severity list, keyed on "Contributing Factor".
                ContributingFactorHeader = cf.dn.Contains("Contributing Factor") ? AppResources.DdlContributingFactorOptional : (cf.dn + " (" + AppResources.LblOptional + ")");
            }

            DropDownListItem ddli = new DropDownListItem();
            ddli.Value = cf.i;
            ddli.Text = cf.n;
            ContributingFactorList.Add(ddli);
            idx++;
        }
    }

    private async Task CheckAppModeStats()
    {
        // Offline, the previous values of PhotosUsed, PhotoIsVisible and MaxNumberOfImages are
        // left unchanged.
        if (_Variables.JobStat == "online")
        {
            string stats = await TryToCheckAppModeStats();
            // Matches the server text exactly after line breaks are stripped. "Photos: 2 of 5
            // used" allows 3 more.
            if (stats == "Photos: 0 of 5 used" || stats == "Photos: 1 of 5 used" || stats == "Photos: 2 of 5 used" || stats == "Photos: 3 of 5 used" || stats == "Photos: 4 of 5 used")
            {
                PhotosUsed = stats;
                PhotoIsVisible = _Variables.PhotoGalleryEnabled;

                if (stats == "Photos: 0 of 5 used")
                {
                    MaxNumberOfImages = 5;
                }
                else if (stats == "Photos: 1 of 5 used")
                {
                    MaxNumberOfImages = 4;
                }
                else if (stats == "Photos: 2 of 5 used")
                {
                    MaxNumberOfImages = 3;
                }
                else if (stats == "Photos: 3 of 5 used")
                {
                    MaxNumberOfImages = 2;
                }
                else if (stats == "Photos: 4 of 5 used")
                {
                    MaxNumberOfImages = 1;
                }
            }
            else
            {
                // Any other response, including null after a failed request or five used, hides
                // the photo picker and allows zero images.
                PhotosUsed = AppResources.MaxPhotoValidateMsg;
                PhotoIsVisible = false;
                MaxNumberOfImages = 0;
            }
        }
    }

    private async Task ShowSelectedRPs(bool defaultLoad)
    {
        // Hides the navigation back button while the party panels can be shown.
        Microsoft.Maui.Controls.NavigationPage.SetHasBackButton(Microsoft.Maui.Controls.Application.Current.MainPage, false);

        RPList.Clear();

        AvailableSubContractorList = _Variables.CurrentSubContractors;
        SelectedSubContractorList = PassedSelectedItem.scl;

        // An empty available list hides the whole responsible-party section.
        if (AvailableSubContractorList != "")
        {
            string[] allScls = AvailableSubContractorList.Split('^');
            string[] selScls = SelectedSubContractorList.Split(',');

            int q = 0;

            foreach (string RP in allScls)
            {
                if (RP != "")
                {
                    string[] sParts = RP.Split('~');
                    // The search is a case-insensitive substring test on the label part. An empty
                    // search shows every entry.
                    if (RPSearch == "" || (RPSearch != "" && sParts[1].ToLower().Contains(RPSearch.ToLower())))
                    {

                        // An entry is checked when its id equals one of the comma-separated ids in
                        // scl. Blank ids are skipped.
                        if (SelectedSubContractorList != "")
                        {
                            bool isChecked = false;
                            foreach (string s in selScls)
                            {
                                if (s != "")
                                {
                                    isChecked = false;
                                    if (sParts[0] == s)
                                    {
                                        isChecked = true;
                                        // q counts only the checked entries that pass the search.
                                        // With "7~North^9~South", scl "9" and no search, both rows
                                        // show, South is checked, and the text starts with "1 ".
                                        q++;
                                        break;
                                    }
                                }
                            }

                            RPList.Add(new CheckboxListItem { Color = CheckboxColor.None, Value = sParts[0], Label = sParts[1], IsChecked = isChecked });
                        }
                        else
                        {
                            RPList.Add(new CheckboxListItem { Color = CheckboxColor.None, Value = sParts[0], Label = sParts[1], IsChecked = false });
                        }
                    }
                }
            }
            AddRPText = q.ToString() + " " + AppResources.BtnRPsSelected;

            // The initial load only updates the count. Other calls switch from the main panel to
            // the selected-parties panel.
            if (defaultLoad)
            {
                RPStackOneIsVisible = false;
            }
            else
            {
                MainStackIsVisible = false;
                RPStackOneIsVisible = true;
                RPStackTwoIsVisible = false;
            }
        }
        else
        {
            RPsIsVisible = false;
        }
    }

    private async Task AddMoreRPs()
    {
        // Hides the back button and switches to the add-new panel before filling it.
        Microsoft.Maui.Controls.NavigationPage.SetHasBackButton(Microsoft.Maui.Controls.Application.Current.MainPage, false);

        MainStackIsVisible = false;
        RPStackOneIsVisible = false;
        RPStackTwoIsVisible = true;

        await LoadNewRPs();
    }

    private async Task SearchRPs()
    {
        await ShowSelectedRPs(false);
    }

    private async Task AcceptRPs()
    {
        MainStackIsVisible = true;
        RPStackOneIsVisible = false;

        // Starts from the ids that HiddenSelectedParties returns for the current scl and RPList,
        // and counts them before adding the checked rows.
        var hidden = HiddenSelectedParties(PassedSelectedItem.scl, RPList);
        string scls = string.Join(",", hidden);
        int q = hidden.Count;
        foreach (CheckboxListItem RP in RPList)
        {
            // Checked ids are appended only when not already in the list, so scl holds no repeated
            // id.
            if (RP.IsChecked)
            {
                if (scls == "")
                {
                    scls = RP.Value;
                }
                else
                {
                    if (!scls.Split(',').Contains(RP.Value))
                    {
                        scls = scls + "," + RP.Value;
                    }
                }
                q++;
            }
        }
        AddRPText = q.ToString() + " " + AppResources.BtnRPsSelected;
        // Writes straight into the shared item, so the change persists even if the page is later
        // cancelled.
        PassedSelectedItem.scl = scls;
    }

    private async Task CancelRPs()
    {
        // Leaves scl untouched. Unsaved checkbox changes stay in RPList until it is rebuilt.
        MainStackIsVisible = true;
        RPStackOneIsVisible = false;
    }

    private async Task SearchNewRPs()
    {
        await LoadNewRPs();
    }

    private async Task LoadNewRPs()
    {
        List<accountSettings> settings = await App.Database.QueryAccountSettingsTable("SELECT * FROM accountSettings");
        DropDownListItem ddli = new DropDownListItem();
        string useSCInclude = "";
        // Only the last row's sci value is kept.
        foreach (accountSettings t in settings)
        {
            useSCInclude = t.sci;
        }
        // Without a search term, at most 50 parties are listed. With a term, up to 1000 are
        // listed.
        int maxRows = 1000;
        if (AddNewRPSearch == "")
        {
            maxRows = 50;
        }
        AddNewRPList.Clear();
        List<responsibleParties> rps;
        // sci "N" lists parties not excluded for the current customer. Any other value lists only
        // parties included for the customer.
        if (useSCInclude == "N")
        {
            string QueryString = "SELECT i FROM responsiblePartiesCustomerExcludes WHERE c = ?";
            rps = await App.Database.QueryRPTable("SELECT * FROM responsibleParties WHERE n LIKE ? AND i NOT IN (" + QueryString + ") LIMIT ?", "%" + AddNewRPSearch + "%", _Variables.CurrentCustomerId, maxRows.ToString());
        }
        else
        {
            string QueryString = "SELECT i FROM responsiblePartiesCustomerIncludes WHERE c = ?";
            rps = await App.Database.QueryRPTable("SELECT * FROM responsibleParties WHERE n LIKE ? AND i IN (" + QueryString + ") LIMIT ?", "%" + AddNewRPSearch + "%", _Variables.CurrentCustomerId, maxRows.ToString());
        }

        foreach (responsibleParties c in rps)
        {
            // Skips parties already present in the available list, matched on the "id~name" text.
            if (AvailableSubContractorList.IndexOf("^" + c.i + "~" + c.n) < 0 && AvailableSubContractorList.IndexOf(c.i + "~" + c.n) < 0)
            {
                AddNewRPList.Add(new CheckboxListItem { Color = CheckboxColor.None, Value = c.i, Label = c.n, IsChecked = false });
            }
        }
    }

    private async Task AddNewRPs()
    {
        string scl = "";
        string ids = "";
        // Rebuilds the available list from its current entries. scl becomes "id~label" entries
        // joined by '^', and ids becomes the same ids joined by commas.
        foreach (CheckboxListItem RP in AvailableSubContractorList.Split('^').Where(x => x != "").Select(x => new CheckboxListItem { Value = x.Split('~')[0], Label = x.Split('~')[1] }))
        {
            if (scl == "")
            {
                scl = RP.Value + "~" + RP.Label;
            }
            else
            {
                scl = scl + "^" + RP.Value + "~" + RP.Label;
            }
            if (ids == "")
            {
                ids = RP.Value;
            }
            else
            {
                ids = ids + "," + RP.Value;
            }
        }
        // Appends each checked new party to both strings. They become available but are not marked
        // as selected.
        foreach (CheckboxListItem RP in AddNewRPList)
        {
            if (RP.IsChecked)
            {
                if (scl == "")
                {
                    scl = RP.Value + "~" + RP.Label;
                }
                else
                {
                    scl = scl + "^" + RP.Value + "~" + RP.Label;
                }
                if (ids == "")
                {
                    ids = RP.Value;
                }
                else
                {
                    ids = ids + "," + RP.Value;
                }
            }
        }

        // Online sends the ids to the server, and offline stores the '^' list on the jobs row. In
        // both cases the shared CurrentSubContractors is replaced.
        if (_Variables.JobStat == "online")
        {
            await TryToUpdateRespParty(ids);

            _Variables.CurrentSubContractors = scl;
        }
        else
        {
            ArrayList shList = new ArrayList();

            shList.Add("UPDATE jobs SET scl = '" + scl.Replace("'", "''") + "' WHERE j = " + _Variables.CurrentJobId);

            if (shList.Count > 0)
            {
                await App.Database.ExecuteTrans(shList);
                shList = new ArrayList();
            }

            _Variables.CurrentSubContractors = scl;
        }

        // Reopens the selected-parties panel so the newly added parties appear.
        await ShowSelectedRPs(false);
    }

    private async Task TryToUpdatePhoto(byte[] b)
    {
        try
        {
            // Uploads one image with the current description. Failures show an alert and are not
            // rethrown, so AddPhotosAsync continues with the next photo.
            await _Service.UpdatePhotoAsync(_Variables.CurrentJobId, PassedSelectedItem.s, "0", CurrentPhotoDescription, b, PassedSelectedItem.ii);
        }
        catch
        {
            await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.UpdatePhotoSubCatErrorMsg, AppResources.BtnOkay);
        }
    }

    private async Task TryToUpdateRespParty(string sclIds)
    {
        try
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            param["uuid"] = _Variables.UUID;
            param["userid"] = _Variables.Userid;
            param["jobid"] = _Variables.CurrentJobId.ToString();
            param["rpList"] = sclIds;
            using (var httpClient = new HttpClient())
            {
                // The response is not read. HttpClient does not throw on an error status, so only
                // request failures reach the alert.
                var response = await httpClient.PostAsync(_Variables.GetServerDomain() + "/loginserv.asmx/updaterespparty", new FormUrlEncodedContent(param));
            }
        }
        catch
        {
            await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.UpdateRespPartySubCatErrorMsg, AppResources.BtnOkay);
        }
    }

    private async Task<string> TryToCheckAppModeStats()
    {
        try
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            param["syskey"] = "YOUR_SYSTEM_KEY";
            param["uuid"] = _Variables.UUID;
            param["userid"] = _Variables.Userid;
            param["setting"] = "PhotoStats";
            param["jobid"] = _Variables.CurrentJobId;
            param["catid"] = "0";

            var response = await _Service.PostWebServiceAsync(_Variables.GetServerDomain() + "/loginserv.asmx/CheckAppModeStats", param);
            // Strips CRLF so CheckAppModeStats can compare the text exactly.
            return response.Replace("\r\n", "");
        }
        catch
        {
            // Returns null after alerting, which CheckAppModeStats treats like a used-up
            // allowance.
            await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.AppModeStatsErrorMsg, AppResources.BtnOkay);
            return null;
        }
    }

    private async Task TryToCreateSubCatInstance()
    {
        try
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            param["userid"] = _Variables.Userid;
            param["jobid"] = _Variables.CurrentJobId.ToString();
            param["catid"] = "0";
            param["subcatid"] = PassedSelectedItem.s;

            using (var httpClient = new HttpClient())
            {
                // Only an exception from the request shows the alert. The local instance row is
                // still created by AddInstance afterwards.
                var response = await httpClient.PostAsync(_Variables.GetServerDomain() + "/loginserv.asmx/createsubcatinstance", new FormUrlEncodedContent(param));
            }
        }
        catch
        {
            await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.SubCatInstanceErrorMsg, AppResources.BtnOkay);
        }
    }
}
