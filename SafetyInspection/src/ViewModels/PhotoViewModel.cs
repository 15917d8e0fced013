namespace SafetyInspection.ViewModels;

using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using SafetyInspection.Models;
using SafetyInspection.Services;
using SafetyInspection.Services.Dialogs;
using SafetyInspection.Services.Routing;
using SafetyInspection.Views;
using ObdaRix.Resources;
using Splat;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

/// <summary>
/// View Model for the job photo view.
/// </summary>
public class PhotoViewModel : BaseViewModel
{
    /// <summary>
    /// The service.
    /// </summary>
    private readonly IRestService _Service;

    /// <summary>
    /// The routing.
    /// </summary>
    private readonly IRoutingService _Routing;

    /// <summary>
    /// The variables.
    /// </summary>
    private readonly IVariables _Variables;

    /// <summary>
    /// The dialog service.
    /// </summary>
    private readonly IDialogService _DialogService;

    /// <summary>
    /// The navigation.
    /// </summary>
    private readonly INavigation _Navigation;

    private bool _MainStackIsVisible = true;
    private int _fontSizeToUse = 10;
    private string _PhotosUsed = "";
    private bool _PhotoIsVisible = true;
    private bool _AutoCropPhotos = true;
    private int _MaxNumberOfImages = 6;
    private string _PhotoPickerErrorMessage = "";
    private string _CurrentPhotoDescription;
    private ObservableCollection<byte[]> _Photos;
    private Photo _SelectedPhoto;
    private bool _DetailStackIsVisible;

    /// <summary>
    /// Completed after the initial loads have been finished.
    /// </summary>
    private bool _initialLoadCompleted = false;
    /// <summary>
    /// Whether the photos should be reloaded.
    /// </summary>
    public static bool reloadPhotos = false;

    /// <summary>
    /// To see if the main stack should be made visible or not.
    /// </summary>
    public bool MainStackIsVisible
    {
        get { return _MainStackIsVisible; }
        set { SetProperty(ref _MainStackIsVisible, value); }
    }

    /// <summary>
    /// The control for the size of the font.
    /// </summary>
    public int FontSizeToUse
    {
        get { return _fontSizeToUse; }
        set { SetProperty(ref _fontSizeToUse, value); }
    }

    /// <summary>
    /// The text of the company.
    /// </summary>
    private string _Company;

    /// <summary>
    /// The company.
    /// </summary>
    public string Company
    {
        get { return _Company; }
        set { SetProperty(ref _Company, value); }
    }

    /// <summary>
    /// The text of the name of the inspection.
    /// </summary>
    private string _Inspection;

    /// <summary>
    /// The name of the inspection.
    /// </summary>
    public string Inspection
    {
        get { return _Inspection; }
        set
        {
            SetProperty(ref _Inspection, value);
        }
    }

    /// <summary>
    /// The text of the inspection date.
    /// </summary>
    private string _InspectionDate;

    /// <summary>
    /// The inspection date.
    /// </summary>
    public string InspectionDate
    {
        get { return _InspectionDate; }
        set { SetProperty(ref _InspectionDate, value); }
    }

    /// <summary>
    /// The text of the location.
    /// </summary>
    private string _Location;

    /// <summary>
    /// The location.
    /// </summary>
    public string Location
    {
        get { return _Location; }
        set { SetProperty(ref _Location, value); }
    }

    /// <summary>
    /// The text of the safety score.
    /// </summary>
    private string _SafetyScore;

    /// <summary>
    /// The safety score.
    /// </summary>
    public string SafetyScore
    {
        get { return _SafetyScore; }
        set { SetProperty(ref _SafetyScore, value); }
    }

    public string PhotosUsed
    {
        get { return _PhotosUsed; }
        set
        {
            SetProperty(ref _PhotosUsed, value);
        }
    }

    public bool PhotoIsVisible
    {
        get { return _PhotoIsVisible; }
        set { SetProperty(ref _PhotoIsVisible, value); }
    }

    public bool AutoCropPhotos
    {
        get { return _AutoCropPhotos; }
        set { SetProperty(ref _AutoCropPhotos, value); }
    }

    public List<Photo> CurrentJobPhotos { get; set; } = new List<Photo>();

    public string PhotoPickerErrorMessage
    {
        get { return _PhotoPickerErrorMessage; }
        set
        {
            SetProperty(ref _PhotoPickerErrorMessage, value);
        }
    }

    public string CurrentPhotoDescription
    {
        get { return _CurrentPhotoDescription; }
        set { SetProperty(ref _CurrentPhotoDescription, value); }
    }

    public int MaxNumberOfImages
    {
        get { return _MaxNumberOfImages; }
        set { SetProperty(ref _MaxNumberOfImages, value); }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this is loading photos.
    /// </summary>
    private bool _IsLoadingPhotos { get; set; } = false;

    /// <summary>
    /// Gets or sets a value indicating whether the photos are being saved.
    /// </summary>
    private bool _IsSavingPhotos { get; set; } = false;

    public ObservableCollection<byte[]> Photos
    {
        get { return _Photos; }
        set
        {
            SetProperty(ref _Photos, value);
        }
    }
    /// <summary>
    /// The observer to see if the Item Added event has happened and whether to do the UpdateFromDatabase.
    /// </summary>
    private IObservable<EventPattern<NotifyCollectionChangedEventArgs>> _ItemAddedObservable;
    /// <summary>
    /// The currently selected jobs id.
    /// </summary>
    private string currentJobId = "0";
    /// <summary>
    /// The current photo id to be used to set the order of the photos.
    /// </summary>
    private int picId;
    /// <summary>
    /// Collection of photos to use for display.
    /// </summary>
    public ObservableCollection<Photo> PhotosForDisplay { get; }

    /// <summary>
    /// Gets or sets the selected photo.
    /// </summary>
    public Photo SelectedPhoto
    {
        get { return _SelectedPhoto; }
        set
        {
            SetProperty(ref _SelectedPhoto, value);
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the detail Stack is visible.
    /// </summary>
    public bool DetailStackIsVisible
    {
        get { return _DetailStackIsVisible; }
        set { SetProperty(ref _DetailStackIsVisible, value); }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="PhotoViewModel"/> class.
    /// </summary>
    /// <param name="service"> The Rest service. </param>
    /// <param name="routing"> The routing service. </param>
    public PhotoViewModel(IRestService service, IRoutingService routing) : base(routing)
    {
        _Service = service ?? Locator.Current.GetService<IRestService>();
        _Routing = routing ?? Locator.Current.GetService<IRoutingService>();
        _Variables = Locator.Current.GetService<IVariables>();
        _DialogService = Locator.Current.GetService<IDialogService>();
        _Navigation = Locator.Current.GetService<INavigation>();
        Photos = new ObservableCollection<byte[]>();
        Photos.CollectionChanged += Collection_ItemAdded;
        // A second subscription to the same event waits until no change has come for 3 seconds and
        // then reloads once. This lets the per-item saves in Collection_ItemAdded finish before
        // the list is rebuilt.
        _ItemAddedObservable = Observable.FromEventPattern<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(
            handler => Photos.CollectionChanged += handler, // Attach(add) the handler to the event.
            handler => Photos.CollectionChanged -= handler // Detach(remove) the handler to the event.
        ).Throttle(TimeSpan.FromMilliseconds(3000));
        // Throttle emits on a background scheduler, so UpdateFromDatabase is dispatched to the UI
        // thread before it changes bound properties.
        _ItemAddedObservable.Subscribe(query =>
            {
                MainThread.BeginInvokeOnMainThread(() => UpdateFromDatabase());
            });
        PhotosForDisplay = new ObservableCollection<Photo>();
    }

    /// <summary>
    /// Test constructor.
    /// </summary>
    public PhotoViewModel() : this(null, null)
    {
    }

    /// <summary>
    /// Start of the page.
    /// </summary>
    /// <returns> The ok to run the page.</returns>
    protected override async Task OnPageAppearing()
    {
        try
        {
            // No session means nothing is loaded and the page keeps whatever it showed before.
            if (_Variables.Auth == 0)
            {
                return;
            }

            // While an inspection download is running, the user is sent back to login rather than
            // shown partial data.
            if (_Variables.Downloading == 1)
            {
                await _DialogService.DisplayAlert(AppResources.NotificationAlertTitle, AppResources.InspectionDownloadingAlertMsg, AppResources.BtnOkay);
                await Shell.Current.GoToAsync("//login");
                return;
            }
            var shell = (AppShell)Application.Current.MainPage;
            var shellItem = shell.CurrentItem.CurrentItem;
            // int.Parse throws on a non-numeric CurrentJobId. The outer catch then only clears
            // IsBusy, and the page shows no alert.
            if ((shellItem.Title == AppResources.BottomMenuPhoto && int.Parse(_Variables.CurrentJobId) == 0)
                || (int.Parse(_Variables.CurrentJobId) < 0 && _Variables.JobStat == "online"))
            {
                await _DialogService.DisplayAlert(AppResources.InspectionAlertTitle, AppResources.InspSelectValidateMsg, AppResources.BtnOkay);
                shell.SwitchtoTab(0);
                return;
            }

            // When HasNetwork returns false, nothing on the page is refreshed, even for offline
            // jobs.
            if (await _Variables.HasNetwork(true))
            {
                // A load or save already in flight skips the whole refresh, so header fields may
                // keep values from the previous appearance.
                if (!_IsLoadingPhotos && !_IsSavingPhotos)
                {
                    currentJobId = _Variables.CurrentJobId;
                    IsBusy = true;
                    Company = AppResources.LblCompany + ": " + _Variables.CurrentCompany;
                    Inspection = AppResources.LblInspectionName + ": " + _Variables.CurrentJobName;
                    InspectionDate = AppResources.LblInspDate + ": " + _Variables.DueDate;
                    Location = AppResources.LblLocationDescr + ".: " + _Variables.CurrentLocation;
                    if (_Variables.IsTablet() == true)
                    {
                        FontSizeToUse = 19;
                    }
                    else
                    {
                        FontSizeToUse = 12;
                    }
                    await LoadJobSummary();

                    if (_Variables.AppMode == "B")
                    {
                        await CheckAppModeStats();
                    }
                    else
                    {
                        PhotosUsed = "";
                        PhotoIsVisible = _Variables.PhotoGalleryEnabled;
                        MaxNumberOfImages = 6; // max num of images to be selected
                    }

                    if (_Variables.JobStat == "offline")
                    {
                        // Offline photos get negative r values, so a new local row needs an id
                        // below every existing one. MIN(r) minus 2 leaves room for the decrement
                        // in Collection_ItemAdded. Example: MIN(r) = -4 gives picId = -6, and the
                        // first add uses -7.
                        List<jobpics> photoList = await App.Database.QueryJobPicsTable("Select MIN(r) as r from jobpics");
                        picId = photoList[0].r - 2;
                        // When the table holds only non-negative ids, or MIN(r) is small, the
                        // result is forced to -1 so local ids never collide with server ids. A
                        // null MIN on an empty table depends on how QueryJobPicsTable maps it.
                        if (picId >= 0)
                        {
                            picId = -1;
                        }
                    }

                    if(_Variables.AutoCropPhotos == "Y")
                    {
                        AutoCropPhotos = true;
                    }
                    else
                    {
                        AutoCropPhotos = false;
                    }

                    CurrentPhotoDescription = "";

                    await LoadPhotos();
                    _initialLoadCompleted = true;
                    IsBusy = false;
                }

                // Runs even when loading was skipped, so gallery visibility follows the current
                // setting. In mode "B" this can override the false that CheckAppModeStats sets
                // when the quota is used up.
                PhotoIsVisible = _Variables.PhotoGalleryEnabled;
            }

        }
        catch (Exception)
        {
            IsBusy = false;
        }

    }

    /// <summary>
    /// The collection has been changed.
    /// </summary>
    /// <param name="sender"> The sender. </param>
    /// <param name="e"> The arguments. </param>
    private async void Collection_ItemAdded(object sender, NotifyCollectionChangedEventArgs e)
    {
        // Adds made while _initialLoadCompleted is false are ignored. LoadPhotos calls Clear,
        // which raises Reset with null NewItems, so a reload never triggers an upload.
        if (_initialLoadCompleted && e.NewItems != null)
        {
            IsBusy = true;
            // Decremented before the insert in AddPhotosAsync so each added batch gets a fresh,
            // more negative r. This handler runs once per CollectionChanged event, so several
            // images added in one event share one picId.
            picId--;
            _IsSavingPhotos = true;
            await TrackPhotoSave(AddPhotosAsync(e.NewItems.Cast<byte[]>()));
        }

    }

    /// <summary>
    /// Update From Database.
    /// </summary>
    private async void UpdateFromDatabase()
    {
        // Runs only after a save has flagged _IsSavingPhotos and no load is in progress. Clearing
        // the flag before LoadPhotos stops the Clear inside LoadPhotos from re-arming another
        // reload.
        if (_initialLoadCompleted && !_IsLoadingPhotos && _IsSavingPhotos)
        {
            IsBusy = true;
            // Pending saves finish before what was just written is read back.
            await PhotoSavesFinished();
            _IsSavingPhotos = false;

            await LoadPhotos();
            if (_Variables.AppMode == "B")
            {
                await CheckAppModeStats();
            }
            else
            {
                PhotoIsVisible = _Variables.PhotoGalleryEnabled;
                MaxNumberOfImages = 6; // max num of images to be selected
            }
        }
    }

    /// <summary>
    /// Catches when a property is changed.
    /// </summary>
    /// <param name="propertyName"> The property. </param>
    protected override async void OnPropertyChanged([CallerMemberName] string propertyName = "")
    {
        base.OnPropertyChanged(propertyName);

        if (propertyName == "SelectedPhoto" && SelectedPhoto != null)
        {
            // An empty file path marks a photo that was saved with no local file. It is reported
            // and not opened.
            if (SelectedPhoto.file == "")
            {
                await _DialogService.DisplayAlert(AppResources.NotificationAlertTitle, AppResources.PicUploadedOfflineValidateMsg, AppResources.BtnOkay);
            }
            else if (_Variables.CheckFile(SelectedPhoto.file) != "")
            {
                await _DialogService.DisplayAlert(AppResources.NotificationAlertTitle, AppResources.SelectedPhotoValidateMsg, AppResources.BtnOkay);
            }
            else
            {
                IsBusy = true;
                // The selection is handed to the detail page through a static field, so it has to
                // be set before navigating.
                PhotoDetailViewModel.PassedSelectedItem = SelectedPhoto;
                await _Routing.NavigateTo("PhotoDetail");
                IsBusy = false;
            }
        }
        // The picker's message text has "images" replaced with the localized word for photos
        // before it is shown.
        if (propertyName == "PhotoPickerErrorMessage" && PhotoPickerErrorMessage != "")
        {
            await _DialogService.DisplayAlert(AppResources.PhotoUploadErrorTitle, PhotoPickerErrorMessage.Replace("images", AppResources.SmlPhotosMsg), AppResources.BtnOkay);
        }
    }

    /// <summary>
    /// Loads the job summary to calculate the safety score.
    /// </summary>
    private async Task LoadJobSummary()
    {
        try
        {
            if (_Variables.JobStat == "online")
            {
                List<jobsummary> jobSummaryList = await TryToGetJobSummary();
                if (jobSummaryList != null && jobSummaryList.Any())
                {
                    // Only the last summary row sets the score, because each pass overwrites
                    // SafetyScore. The decimal.Parse rounding uses the invariant culture and banker's
                    // rounding, so 72.5 becomes 72.
                    foreach (jobsummary js in jobSummaryList)
                    {
                        decimal roundedSS = Math.Round(decimal.Parse(js.s, System.Globalization.CultureInfo.InvariantCulture));
                        SafetyScore = roundedSS.ToString();
                    }
                    // The bare number is stored before the label and percent sign are added, so
                    // CurrentJobScore holds a value like "85" and not display text.
                    _Variables.CurrentJobScore = SafetyScore;
                    SafetyScore = AppResources.LblSafetyScore + ": " + SafetyScore + "%";
                }
            }
            else
            {
                List<subCatDisplay> jobSubCatList = await App.Database.QueryJobSubCatDisplayTable("SELECT i, p, f, ip FROM jobsubcat WHERE mj = ?"
                    , _Variables.CurrentJobId.ToString());
                double passed = 0, failed = 0, na = 0, incomplete = 0, score = 0;
                foreach (subCatDisplay js in jobSubCatList)
                {
                    // In mode "0" each subcategory counts once by its i flag, where "P" passes,
                    // "F" fails and any other value is ignored. In mode "1" the p and f columns
                    // are summed as counts.
                    if (_Variables.CurrentJobMode == "0")
                    {
                        if (js.i != "")
                        {
                            if(js.i == "P")
                            {
                                passed = passed + 1;
                            }
                            else if(js.i == "F")
                            {
                                failed = failed + 1;
                            }
                        }
                    }
                    else if (_Variables.CurrentJobMode == "1")
                    {
                        passed = passed + Int32.Parse(js.p);
                        failed = failed + Int32.Parse(js.f);
                    }
                    // Int32.Parse throws on an empty or non-numeric ip, and the catch below
                    // swallows it, leaving SafetyScore unchanged from the previous load.
                    if(Int32.Parse(js.ip) == 4)
                    {
                        na = na + 1;
                    }else if(Int32.Parse(js.ip) == 5)
                    {
                        incomplete = incomplete + 1;
                    }
                }
                // With no passed or failed items the score stays 0, which also keeps the division
                // from running on a zero total.
                if(passed + failed > 0)
                {
                    score = (passed) / (passed + failed);
                    score = score * 100;
                    score = score - (na * 5) - (incomplete * 10);
                }

                // The deductions can push the score below zero, so it is floored at 0.
                if (score < 0)
                {
                    score = 0;
                }
                score = Math.Round(score, 2);
                _Variables.CurrentJobScore = score.ToString();
                SafetyScore = AppResources.LblSafetyScore + ": " + score.ToString() + "%";
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Loads the photos for the currently selected job.
    /// </summary>
    private async Task LoadPhotos()
    {
        if (_Variables.JobStat == "online")
        {
            _IsLoadingPhotos = true;
            Photos.Clear();
            PhotosForDisplay.Clear();
            CurrentJobPhotos = await TryToGetPhotos();

            if (CurrentJobPhotos == null || !CurrentJobPhotos.Any())
            {
                _IsLoadingPhotos = false;
                return;
            }

            int counter = 1;
            foreach (Photo p in CurrentJobPhotos)
            {
                p.displyName = "Photo #" + counter + " " + p.desc;
                // Server paths are relative, so the domain is prefixed here. Reloading fetches
                // fresh objects, so the prefix is not applied twice.
                p.file = _Variables.GetServerDomain() + p.file;
                PhotosForDisplay.Add(p);
                counter++;
            }

            _IsLoadingPhotos = false;
            // IsBusy is cleared only on success. When no photos come back, the early return leaves
            // it as the caller set it.
            IsBusy = false;
        }
        else
        {
            _IsLoadingPhotos = true;
            Photos.Clear();
            PhotosForDisplay.Clear();
            List<jobpics> photoList = await App.Database.QueryJobPicsTable("SELECT jobpics.r, jobpics.j, jobpics.u, jobpics.d, jobpics.p, jobpics.n, jobpics.f, jobpics.s, jobpics.del, jobpics.ii FROM jobpics WHERE jobpics.u = ? and jobpics.j = ? and jobpics.del = ?"
                , _Variables.Userid, _Variables.CurrentJobId.ToString(), "0");
            int counter = 1;
            foreach (jobpics pic in photoList)
            {
                Photo photo = new Photo();
                string category = "0";
                if (pic.s != 0)
                {
                    // Indexing [0] assumes a matching subcategory exists. An empty result throws
                    // out of LoadPhotos and leaves _IsLoadingPhotos set to true.
                    List<jobsubcat> jobsubcat = await App.Database.QueryJobSubCatTable("SELECT c FROM jobsubcat WHERE mj = ? and s = ?"
                        , _Variables.CurrentJobId.ToString(), pic.s.ToString());
                    category = jobsubcat[0].c.ToString();
                }

                photo.jobRecId = pic.r.ToString();
                if(File.Exists(pic.n))
                {
                    photo.file = pic.n;
                }else if(pic.n == "")
                {
                    photo.file = "";
                }
                else
                {
                    // The stored path no longer exists, so its file name, including the leading
                    // "/", is reattached to the current folder path.
                    int index = pic.n.LastIndexOf("/");
                    string fileName = pic.n.Substring(index, pic.n.Length - index);
                    photo.file = _Variables.GetFolderPath() + fileName;
                }
                photo.desc = pic.d;
                photo.displyName = "Photo #" + counter + " " + photo.desc;
                photo.modified = pic.f;
                photo.c = category;
                photo.s = pic.s.ToString();
                photo.ii = pic.ii.ToString();
                PhotosForDisplay.Add(photo);
                counter += 1;
            }
            _IsLoadingPhotos = false;
            IsBusy = false;

        }
    }

    /// <summary>
    /// Adds photos to the photo field.
    /// </summary>
    /// <param name="enumerable"> The list of photos. </param>
    private async Task AddPhotosAsync(IEnumerable<byte[]> enumerable)
    {
        foreach (byte[] image in enumerable)
        {
            // Every image is re-encoded as JPEG at quality 50 before upload. Decode returns null
            // for data it cannot read, and the following line then throws.
            var originalBitmap = SkiaSharp.SKBitmap.Decode(new MemoryStream(image));
            var stream = new MemoryStream();
            var resizedimage = SkiaSharp.SKImage.FromBitmap(originalBitmap).Encode(SkiaSharp.SKEncodedImageFormat.Jpeg, 50);
            resizedimage.SaveTo(stream);
            stream.Seek(0, SeekOrigin.Begin);

            if (_Variables.JobStat == "online")
            {
                string? resultText = await TryToUpdatePhoto(stream.ToArray());
                if (resultText == null)
                {
                    // A failed upload stops the rest of the batch and skips clearing
                    // CurrentPhotoDescription.
                    return;
                }

                // The quota reply wraps its message between "!" and "*". The shown text starts at
                // "!" and ends before "*".
                int counter = resultText.IndexOf("!");
                int endResult = resultText.IndexOf("*");
                if (counter > -1 && endResult > counter)
                {
                    if (await Application.Current!.MainPage!.DisplayAlert(AppResources.UpgradeFullVersionTitle, resultText.Substring(counter, endResult - counter), AppResources.BtnUpgrade, AppResources.BtnCancel))
                    {
                        InAppUpgradePage? inAppUpgradePage = new InAppUpgradePage();
                        await Application.Current.MainPage.Navigation.PushModalAsync(inAppUpgradePage);
                    }
                }
            }
            else
            {
                #region go through and save the file
                string tempFile = _Variables.GetFolderPath() + "new_0.jpg";
                int i = 0;
                // Probes new_0, then new_0 again, then new_1 and so on until a free name is found.
                // The first free name is used for this image.
                while (File.Exists(tempFile))
                {
                    tempFile = _Variables.GetFolderPath() + "new_" + i + ".jpg";
                    i++;
                }

                try
                {
                    // The local file keeps the original bytes, not the re-encoded JPEG. On a write
                    // failure the database row is still inserted with this path.
                    File.WriteAllBytes(tempFile, image);
                }
                catch (Exception ex)
                {
                    await _DialogService.DisplayAlert(AppResources.AlertTitle, ex.Message, AppResources.BtnOkay);
                }
                #endregion
                ArrayList arrList_DAT = new ArrayList();
                arrList_DAT.Add("UPDATE jobs SET u = 'Y' WHERE j = " + _Variables.CurrentJobId);
                // The description's single quotes are doubled for the SQL literal. The remaining
                // values are concatenated as they stand. The u = 'Y' update marks the job as
                // having local changes.
                arrList_DAT.Add("INSERT INTO jobpics(r, j, u, d, p, n, f, s, del, ii) VALUES(" + picId + ", " + _Variables.CurrentJobId + "," + _Variables.Userid + ",'" + CurrentPhotoDescription.Replace("'","''") + "', 'na', '" + tempFile + "','Y', 0, 0, 0)");
                if (arrList_DAT.Count > 0)
                {
                    await App.Database.ExecuteTrans(arrList_DAT);
                    arrList_DAT = new ArrayList();
                }
            }

        }
        // The description is cleared once per batch, so all images in a batch share the same
        // description.
        CurrentPhotoDescription = "";
    }

    /// <summary>
    /// Loads the photo for the current app mode.
    /// </summary>
    private async Task CheckAppModeStats()
    {
        // Offline jobs in mode "B" keep their previous PhotosUsed and MaxNumberOfImages values.
        if (_Variables.JobStat == "online")
        {
            string checkStat = await TryToCheckAppModeStats();
            // Any reply other than these exact strings, including null from a failed call, is
            // treated as quota exhausted and disables picking.
            if (checkStat == "Photos: 0 of 5 used" || checkStat == "Photos: 1 of 5 used" || checkStat == "Photos: 2 of 5 used" || checkStat == "Photos: 3 of 5 used" || checkStat == "Photos: 4 of 5 used")
            {
                // Remaining picks are 5 minus the used count shown in the text. Example: "Photos:
                // 3 of 5 used" allows 2 more.
                PhotosUsed = checkStat;
                PhotoIsVisible = _Variables.PhotoGalleryEnabled;
                if (checkStat == "Photos: 0 of 5 used")
                {
                    MaxNumberOfImages = 5; // max num of images to be selected
                }
                else if (checkStat == "Photos: 1 of 5 used")
                {
                    MaxNumberOfImages = 4; // max num of images to be selected
                }
                else if (checkStat == "Photos: 2 of 5 used")
                {
                    MaxNumberOfImages = 3; // max num of images to be selected
                }
                else if (checkStat == "Photos: 3 of 5 used")
                {
                    MaxNumberOfImages = 2; // max num of images to be selected
                }
                else if (checkStat == "Photos: 4 of 5 used")
                {
                    MaxNumberOfImages = 1; // max num of images to be selected
                }
            }
            else
            {
                PhotosUsed = AppResources.MaxPhotoValidateMsg;
                PhotoIsVisible = false;
                MaxNumberOfImages = 0;
            }
        }
    }

    /// <summary>
    /// Try to get the job summary.
    /// </summary>
    /// <returns> The task. </returns>
    private async Task<List<jobsummary>> TryToGetJobSummary()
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
    /// Get the Photos.
    /// </summary>
    /// <returns> A task of getting the photos. </returns>
    private async Task<List<Photo>?> TryToGetPhotos()
    {
        try
        {
            return await _Service.GetPhotosAsync();
        }
        catch
        {
            await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.LoadPhotoPhotoViewErrorMsg, AppResources.BtnOkay);
            return null;
        }
    }

    /// <summary>
    /// Try to update the photo.
    /// </summary>
    /// <param name="b"> The photo to update .</param>
    /// <returns> The task of updating the photo.</returns>
    private async Task<string?> TryToUpdatePhoto(byte[] b)
    {
        try
        {
            return await _Service.UpdatePhotoAsync(_Variables.CurrentJobId, "0", "0", CurrentPhotoDescription, b, "0");
        }
        catch
        {
            await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.UpdatePhotoErrorMsg, AppResources.BtnOkay);
            return null;
        }
    }

    /// <summary>
    /// Try to check the app mode photo stats.
    /// </summary>
    /// <returns> The task of checking the stats.</returns>
    private async Task<String?> TryToCheckAppModeStats()
    {
        try
        {
            Dictionary<string, string> paramDict = new Dictionary<string, string>();
            // The same PhotoStats query is scoped by user, device UUID and job, with catid fixed
            // to 0.
            paramDict["syskey"] = "YOUR_SYSKEY";
            paramDict["uuid"] = _Variables.UUID;
            paramDict["userid"] = _Variables.Userid;
            paramDict["setting"] = "PhotoStats";
            paramDict["jobid"] = _Variables.CurrentJobId;
            paramDict["catid"] = "0";

            string check_loc = await _Service.PostWebServiceAsync(_Variables.GetServerDomain() + "/loginserv.asmx/CheckAppModeStats", paramDict);
            // Line breaks are stripped so the reply can be compared exactly with the "Photos: n of
            // 5 used" strings.
            check_loc = check_loc.Replace("\r\n", "");
            return check_loc;
        }
        catch
        {
            await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.AppModeStatsPhotoViewErrorMsg, AppResources.BtnOkay);
            return null;
        }
    }
}
