/*
 * Drives a page that edits one observation held in the static PassedSelectedItem: its negative or
 * positive type, description, recommendation, optional severity rating and contributing factor,
 * responsible parties and photos. OnPageAppearing fills the pick lists and copies the item's
 * fields into bindable properties, and UpdateInspection copies them back and saves. Every save
 * branches on _Variables.JobStat. When it is "online", the server is called and the result is
 * mirrored into local SQLite tables through App.Database; otherwise only SQLite is written. Photos
 * added to the Photos collection are saved as they arrive and reloaded once additions have been
 * quiet for three seconds. The responsible-party panels share AvailableSubContractorList, which
 * ShowSelectedRPs must fill before LoadNewRPs or AddNewRPs read it.
 */
using CommunityToolkit.Mvvm.Input;
using Newtonsoft.Json;
using SafetyInspection.Models;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO.Compression;
using System.Net.Http.Json;
using System.Reactive;
using System.Reactive.Linq;
using System.Web;
using Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel;
using Splat;
using Application = Microsoft.Maui.Controls.Application;
using CheckboxColor = Quararel.Maui.Models.Enums.CheckboxColor;
using RadioButtonColor = Quararel.Maui.Models.Enums.RadioButtonColor;
using SafetyInspection.Services;
using SafetyInspection.Services.Routing;
using Command = Microsoft.Maui.Controls.Command;
using SafetyInspection.Services.Dialogs;
using CommunityToolkit.Mvvm.ComponentModel;
using ObdaRix.Resources;

namespace SafetyInspection.ViewModels
{ 
    /// <summary>
    /// The form lives in bindable properties, while the observation itself is shared with other
    /// pages through static members, so PassedSelectedItem must be set before the page first
    /// appears.
    /// </summary>
    public class InspectObservationViewModel : BaseViewModel
    {
        private readonly IRestService _Service;
        private readonly IRoutingService _Routing;
        private readonly IVariables _Variables;
        private readonly IDialogService _DialogService;
        /// <summary>
        /// Becomes true at the end of the first OnPageAppearing. Until then, additions to Photos
        /// are not saved; afterwards, the pick lists and form fields are not reloaded on later
        /// appearances.
        /// </summary>
        bool _initialLoad = false;
        /// <summary>
        /// Copy of _Variables.CurrentSubContractors taken by ShowSelectedRPs, as '^'-separated
        /// entries of the form "value~label". LoadNewRPs and AddNewRPs read it, so they depend on
        /// ShowSelectedRPs having run first.
        /// </summary>
        private string AvailableSubContractorList = "";
        /// <summary>
        /// Copy of PassedSelectedItem.scl, a comma-separated list of the values that count as
        /// checked.
        /// </summary>
        private string SelectedSubContractorList = "";
        public Quararel.Maui.Models.Enums.CheckboxColor CheckboxColor { get; set; }
        /// <summary>
        /// When true at the next OnPageAppearing, photos are reloaded, and this flag and
        /// InspectSubCatDetailViewModel.reloadPhotos are both reset to false.
        /// </summary>
        public static bool reloadPhotos = false;

        #region Properties
        /// <summary>
        /// Item being edited, shared across pages. OnPageAppearing reads it without a null check,
        /// and UpdateInspection writes the form and any server-assigned cid, scid and ii back into
        /// it.
        /// </summary>
        public static jobobs PassedSelectedItem { get; set; }
        /// <summary>
        /// Holds only the item being saved. TryToUpdateObs serializes the whole collection, so
        /// UpdateInspection clears it and adds PassedSelectedItem just before the call.
        /// </summary>
        public ObservableCollection<jobobs> Observations { get; }

        private bool _MainStackIsVisible = true;
        public bool MainStackIsVisible
        {
            get => _MainStackIsVisible;
            set => SetProperty(ref _MainStackIsVisible, value);
        }

        /// <summary>
        /// False only while the selected type is "P"; it starts true to match the default "F"
        /// selection.
        /// </summary>
        private bool _IsNegativeObservation = true;
        public bool IsNegativeObservation
        {
            get => _IsNegativeObservation;
            set => SetProperty(ref _IsNegativeObservation, value);
        }

        Quararel.Maui.Models.RadioButtonListItem _SelectedObservationType;
        public Quararel.Maui.Models.RadioButtonListItem SelectedObservationType
        {
            get => _SelectedObservationType;
            set => SetProperty(ref _SelectedObservationType, value);
        }

        public ObservableCollection<Quararel.Maui.Models.RadioButtonListItem> ObservationType { get; }

        string _DescribeObservation = "";
        public string DescribeObservation
        {
            get => _DescribeObservation;
            set => SetProperty(ref _DescribeObservation, value);
        }

        string _EnterRecommendation = "";
        public string EnterRecommendation
        {
            get => _EnterRecommendation;
            set => SetProperty(ref _EnterRecommendation, value);
        }

        bool _ImmediatelyCorrectedCb = false;
        public bool ImmediatelyCorrectedCb
        {
            get => _ImmediatelyCorrectedCb;
            set => SetProperty(ref _ImmediatelyCorrectedCb, value);
        }

        string _SevertyRatingHeader = "";
        public string SevertyRatingHeader
        {
            get => _SevertyRatingHeader;
            set => SetProperty(ref _SevertyRatingHeader, value);
        }

        Quararel.Maui.Models.DropDownListItem _SelectedSeverityRating;
        public Quararel.Maui.Models.DropDownListItem SelectedSeverityRating
        {
            get => _SelectedSeverityRating;
            set => SetProperty(ref _SelectedSeverityRating, value);
        }

        public ObservableCollection<Quararel.Maui.Models.DropDownListItem> SeverityRatingList { get; }

        string _ContributingFactorHeader = "";
        public string ContributingFactorHeader
        {
            get => _ContributingFactorHeader;
            set => SetProperty(ref _ContributingFactorHeader, value);
        }
        Quararel.Maui.Models.DropDownListItem _SelectedContributingFactor;
        public Quararel.Maui.Models.DropDownListItem SelectedContributingFactor
        {
            get => _SelectedContributingFactor;
            set => SetProperty(ref _SelectedContributingFactor, value);
        }

        public ObservableCollection<Quararel.Maui.Models.DropDownListItem> ContributingFactorList { get; }

        private bool _RPsIsVisible = true;
        public bool RPsIsVisible
        {
            get => _RPsIsVisible;
            set => SetProperty(ref _RPsIsVisible, value);
        }

        public Command AddRPCommand { get; }

        string _AddRPText = ObdaRix.Resources.AppResources.LblResponsibleParty;
        public string AddRPText
        {
            get => _AddRPText;
            set => SetProperty(ref _AddRPText, value);
        }

        bool _AutoCropPhotos = false;
        public bool AutoCropPhotos
        {
            get => _AutoCropPhotos;
            set => SetProperty(ref _AutoCropPhotos, value);
        }

        string _CurrentPhotoDescription = "";
        public string CurrentPhotoDescription
        {
            get => _CurrentPhotoDescription;
            set => SetProperty(ref _CurrentPhotoDescription, value);
        }

        /// <summary>
        /// Height as text: LoadPhotos sets it to 50 per photo plus one extra row of 50, or to "50"
        /// when there are none.
        /// </summary>
        string _PhotoListHeight = "0";
        public string PhotoListHeight
        {
            get => _PhotoListHeight;
            set => SetProperty(ref _PhotoListHeight, value);
        }

        /// <summary>
        /// Photo limit for the picker. It is 1 while the item has scid "0" and ii "-1", and 6 once
        /// it has other ids, as set by OnPageAppearing and the save methods.
        /// </summary>
        int _MaxNumberOfImages = 6;
        public int MaxNumberOfImages
        {
            get => _MaxNumberOfImages;
            set => SetProperty(ref _MaxNumberOfImages, value);
        }
        /// <summary>
        /// Replaced by TryToGetSubCatPhotos on each online LoadPhotos, and emptied after a failed
        /// fetch.
        /// </summary>
        public List<Photo> CurrentJobPhotos { get; set; } = new List<Photo>();
        /// <summary>
        /// True while LoadPhotos clears and refills the lists, so the CollectionChanged events this
        /// causes are not taken as new photos.
        /// </summary>
        bool _IsLoadingPhotos = false;
        /// <summary>
        /// Set by Collection_ItemAdded and cleared by UpdateFromDatabase. The throttled reload only
        /// runs while it is true, so changes caused by loading alone never schedule a reload.
        /// </summary>
        bool _IsSavingPhotos = false;
        bool _IsCreatingObs = false;

        /// <summary>
        /// Incoming photo bytes. Adding to this collection is what saves a photo, through the two
        /// CollectionChanged subscriptions made in the constructor.
        /// </summary>
        ObservableCollection<byte[]> _Photos;
        public ObservableCollection<byte[]> Photos
        {
            get => _Photos;
            set => SetProperty(ref _Photos, value);
        }

        /// <summary>
        /// Stream of Photos changes that only emits once 3000 ms have passed without a further
        /// change.
        /// </summary>
        IObservable<EventPattern<NotifyCollectionChangedEventArgs>> _ItemAddedObservable;
        /// <summary>
        /// Photos shown in the list, built by LoadPhotos from the server when online or from
        /// jobpics rows when offline.
        /// </summary>
        public ObservableCollection<Photo> PhotosForDisplay { get; }

        Photo _SelectedPhoto;
        public Photo SelectedPhoto
        {
            get => _SelectedPhoto;
            set => SetProperty(ref _SelectedPhoto, value);
        }

        string _PhotoPickerErrorMessage = "";
        public string PhotoPickerErrorMessage
        {
            get => _PhotoPickerErrorMessage;
            set => SetProperty(ref _PhotoPickerErrorMessage, value);
        }

        bool _PhotoPickerEnabled = true;
        public bool PhotoPickerEnabled
        {
            get => _PhotoPickerEnabled;
            set => SetProperty(ref _PhotoPickerEnabled, value);
        }

        bool _PhotoPickerLabel = false;
        public bool PhotoPickerLabel
        {
            get => _PhotoPickerLabel;
            set => SetProperty(ref _PhotoPickerLabel, value);
        }

        public Command UpdatCommand { get; }
        public Command DeleteCommand { get; }
        public Command CancelInspectionCommand { get; }

        bool _RPStackOneIsVisible = false;
        public bool RPStackOneIsVisible
        {
            get => _RPStackOneIsVisible;
            set => SetProperty(ref _RPStackOneIsVisible, value);
        }

        public Command AddMoreRPsCommand { get; }

        string _RPSearch = "";
        public string RPSearch
        {
            get => _RPSearch;
            set => SetProperty(ref _RPSearch, value);
        }
        public Command SearchRPsCommand { get; }

        /// <summary>
        /// Panel one: the job's responsible parties, with those listed in PassedSelectedItem.scl
        /// checked and the rest filtered by RPSearch.
        /// </summary>
        public ObservableCollection<Quararel.Maui.Models.CheckboxListItem> RPList { get; }

        public Command AcceptRPsCommand { get; }
        public Command CancelRPsCommand { get; }

        bool _RPStackTwoIsVisible = false;
        public bool RPStackTwoIsVisible
        {
            get => _RPStackTwoIsVisible;
            set => SetProperty(ref _RPStackTwoIsVisible, value);
        }

        string _AddNewRPSearch = "";
        public string AddNewRPSearch
        {
            get => _AddNewRPSearch;
            set => SetProperty(ref _AddNewRPSearch, value);
        }
        public Command AddNewRPSearchCommand { get; }
        /// <summary>
        /// Panel two: rows of responsibleParties not yet in the job's list, offered for adding to
        /// it.
        /// </summary>
        public ObservableCollection<Quararel.Maui.Models.CheckboxListItem> AddNewRPList { get; }

        public Command AddNewRPsCommand { get; }
        #endregion

        #region Constructors
        /// <summary>
        /// A null REST or routing service falls back to the Splat locator, while _Variables and
        /// _DialogService always come from it. The commands only wrap the async methods below, so
        /// nothing is loaded until the page appears.
        /// </summary>
        public InspectObservationViewModel(IRestService service, IRoutingService routing) : base(routing)
        {
            _Service = service ?? Locator.Current.GetService<IRestService>();
            _Routing = routing ?? Locator.Current.GetService<IRoutingService>();
            _Variables = Locator.Current.GetService<IVariables>();
            _DialogService = Locator.Current.GetService<IDialogService>();
            Observations = new ObservableCollection<jobobs>();
            ObservationType = new ObservableCollection<Quararel.Maui.Models.RadioButtonListItem>();
            SeverityRatingList = new ObservableCollection<Quararel.Maui.Models.DropDownListItem>();
            ContributingFactorList = new ObservableCollection<Quararel.Maui.Models.DropDownListItem>();
            // Opens panel one with the current selection.
            AddRPCommand = new Command(async () => await ShowSelectedRPs(false));
            Photos = new ObservableCollection<byte[]>();
            // Direct handler that starts saving new photo bytes as soon as they are added.
            Photos.CollectionChanged += Collection_ItemAdded;
            // Second subscription to the same event. Example: three photos added one second apart
            // produce a single emission about three seconds after the third.
            _ItemAddedObservable = Observable.FromEventPattern<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(
                handler => Photos.CollectionChanged += handler,
                handler => Photos.CollectionChanged -= handler).Throttle(TimeSpan.FromMilliseconds(3000));
            // Throttle delivers on a timer thread, so the reload is marshalled to the main thread,
            // where it changes bound collections.
            _ItemAddedObservable.Subscribe(query => MainThread.BeginInvokeOnMainThread(UpdateFromDatabase));
            PhotosForDisplay = new ObservableCollection<Photo>();
            // Saves the form and then closes the page.
            UpdatCommand = new Command(async () => await UpdateInspection(true));
            DeleteCommand = new Command(async () => await DeleteInspection());
            CancelInspectionCommand = new Command(async () => await CancelInspection());
            AddMoreRPsCommand = new Command(async () => await AddMoreRPs());
            SearchRPsCommand = new Command(async () => await SearchRPs());
            RPList = new ObservableCollection<Quararel.Maui.Models.CheckboxListItem>();
            AcceptRPsCommand = new Command(async () => await AcceptRPs());
            CancelRPsCommand = new Command(async () => await CancelRPs());
            AddNewRPList = new ObservableCollection<Quararel.Maui.Models.CheckboxListItem>();
            AddNewRPSearchCommand = new Command(async () => await SearchNewRPs());
            AddNewRPsCommand = new Command(async () => await AddNewRPs());
            // Checkbox color switches on the IsValvoToEHS setting.
            CheckboxColor = (_Variables.IsValvoToEHS) ? Quararel.Maui.Models.Enums.CheckboxColor.AccentColor : Quararel.Maui.Models.Enums.CheckboxColor.PrimaryColor;
        }
        /// <summary>
        /// Parameterless form: every service is resolved from the locator.
        /// </summary>
        public InspectObservationViewModel() : this(null, null) { }
        #endregion

        #region Events
        /// <summary>
        /// Runs on each appearance. The loading block runs once, the photo reload whenever
        /// reloadPhotos is set, and the gallery check every time.
        /// </summary>
        protected async override Task OnPageAppearing()
        {
            if (!_initialLoad)
            {
                // The code treats scid "0" together with ii "-1" as an observation not yet saved;
                // AddPhotosAsync creates such an item before attaching its first photo.
                if (PassedSelectedItem.scid == "0" && PassedSelectedItem.ii == "-1")
                {
                    MaxNumberOfImages = 1;
                }
                else
                {
                    MaxNumberOfImages = 6;
                }
                // Lists are filled before the selections below, because FirstOrDefault on an empty
                // list gives null. LoadObservationTypes also selects "F" if nothing is selected,
                // which runs ShowSelectedRPs(true) through OnPropertyChanged before the item's own
                // type is applied.
                LoadObservationTypes();
                await LoadSeverityRating();
                await LoadContributingFactors();

                DescribeObservation = PassedSelectedItem.obs;
                EnterRecommendation = PassedSelectedItem.rec;
                if (PassedSelectedItem.ic == "Y")
                {
                    ImmediatelyCorrectedCb = true;
                }
                else
                {
                    ImmediatelyCorrectedCb = false;
                }
                // A pf, sr or cf with no matching Value leaves that selection null. A null type
                // makes UpdateInspection refuse to save.
                SelectedObservationType = ObservationType.FirstOrDefault(x => x.Value == PassedSelectedItem.pf);
                SelectedSeverityRating = SeverityRatingList.FirstOrDefault(x => x.Value == PassedSelectedItem.sr);
                SelectedContributingFactor = ContributingFactorList.FirstOrDefault(x => x.Value == PassedSelectedItem.cf);
                // _initialLoad is still false here, so the Photos.Clear inside LoadPhotos cannot
                // start a save.
                await LoadPhotos();
                if (_Variables.AutoCropPhotos == "Y")
                {
                    AutoCropPhotos = true;
                }
                else
                {
                    AutoCropPhotos = false;
                }
                CurrentPhotoDescription = "";
                _initialLoad = true;
            }
            // IsBusy is shown only for the duration of this reload.
            if (reloadPhotos)
            {
                reloadPhotos = false;
                InspectSubCatDetailViewModel.reloadPhotos = false;
                IsBusy = true;
                await LoadPhotos();
                IsBusy = false;
            }
            // Once the gallery is disabled, the picker stays disabled on later appearances, since
            // nothing here turns it back on.
            if (!_Variables.PhotoGalleryEnabled)
            {
                PhotoPickerEnabled = false;
                PhotoPickerLabel = true;
            }
        }

        /// <summary>
        /// The base call comes first, so bindings see the new value before the dialogs, navigation
        /// or responsible-party loading below run.
        /// </summary>
        protected async override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            base.OnPropertyChanged(propertyName);

            // "P" shows the responsible-party section. Any other value rebuilds the list without
            // opening its panel, and that rebuild hides the section when the job has no parties.
            if (propertyName == "SelectedObservationType" && SelectedObservationType != null)
            {
                if (SelectedObservationType.Value == "P")
                {
                    IsNegativeObservation = false;
                    RPsIsVisible = true;
                }
                else
                {
                    IsNegativeObservation = true;
                    await ShowSelectedRPs(true);
                }
            }

            if (propertyName == "SelectedPhoto" && SelectedPhoto != null)
            {
                // An empty path comes from an offline jobpics row whose n was empty; such a photo
                // cannot be opened, so an alert is shown instead.
                if (SelectedPhoto.file == "")
                {
                    await _DialogService.DisplayAlert(ObdaRix.Resources.AppResources.NotificationAlertTitle, ObdaRix.Resources.AppResources.PicUploadedOfflineValidateMsg, ObdaRix.Resources.AppResources.BtnOkay);
                }
                else if (_Variables.CheckFile(SelectedPhoto.file) != "")
                {
                    // A non-empty result from CheckFile also blocks opening the photo.
                    await _DialogService.DisplayAlert(ObdaRix.Resources.AppResources.NotificationAlertTitle, ObdaRix.Resources.AppResources.SelectedPhotoValidateMsg, ObdaRix.Resources.AppResources.BtnOkay);
                }
                else
                {
                    // The detail page reads the photo from its static PassedSelectedItem, so that
                    // is set before navigating.
                    InspectSubCatPhotoDetailViewModel.PassedSelectedItem = SelectedPhoto;
                    _Routing.NavigateTo("InspectSubCatPhotoDetail");
                }
            }
            if (propertyName == "PhotoPickerErrorMessage" && PhotoPickerErrorMessage != "")
            {
                // Shows any non-empty picker error, with the word "images" replaced by the
                // localized SmlPhotosMsg text.
                await _DialogService.DisplayAlert(ObdaRix.Resources.AppResources.PhotoUploadErrorTitle, PhotoPickerErrorMessage.Replace("images", ObdaRix.Resources.AppResources.SmlPhotosMsg), ObdaRix.Resources.AppResources.BtnOkay);
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Adds "F" (Negative, checked) and "P" (Positive). The Count guard keeps repeated calls
        /// from adding duplicates.
        /// </summary>
        private void LoadObservationTypes()
        {
            if (ObservationType.Count > 0)
                return;

            ObservationType.Add(new Quararel.Maui.Models.RadioButtonListItem()
            {
                Value = "F",
                Color = Quararel.Maui.Models.Enums.RadioButtonColor.AccentColor,
                Label = "Negative",
                IsChecked = true
            });
            ObservationType.Add(new Quararel.Maui.Models.RadioButtonListItem()
            {
                Value = "P",
                Color = Quararel.Maui.Models.Enums.RadioButtonColor.PrimaryColor,
                Label = "Positive"
            });

            // Defaulting to the first item, "F", raises OnPropertyChanged, which calls
            // ShowSelectedRPs(true).
            if (SelectedObservationType == null)
            {
                SelectedObservationType = ObservationType[0];
            }
        }

        /// <summary>
        /// All three conditions must hold. Bytes added before the first load finishes or during a
        /// reload are ignored, and so is a Clear, whose Reset event carries no NewItems.
        /// </summary>
        private async void Collection_ItemAdded(object sender,
                                        NotifyCollectionChangedEventArgs e)
        {
            // Only save new photos after the initial load and while photos are not being loaded
            if (_initialLoad && !_IsLoadingPhotos && e.NewItems != null)
            {
                // IsBusy stays set until UpdateFromDatabase reloads, about three seconds after the
                // last addition.
                IsBusy = true;
                _IsSavingPhotos = true;
                // The running save task is handed to TrackPhotoSave, not left unobserved, so
                // UpdateFromDatabase can later await it through PhotoSavesFinished.
                await TrackPhotoSave(AddPhotosAsync(e.NewItems.Cast<byte[]>()));
            }
        }

        /// <summary>
        /// Called from the throttled stream on the UI thread. It only acts when a save is pending,
        /// and waits for pending saves to finish before photos are read back.
        /// </summary>
        private async void UpdateFromDatabase()
        {
            // Reload photos once a pending save has finished
            if (_initialLoad && !_IsLoadingPhotos && _IsSavingPhotos)
            {
                IsBusy = true;
                await PhotoSavesFinished();
                // The flag is cleared after the saves complete but before the reload. The Clear
                // that LoadPhotos performs then sets off a throttled event that finds no pending
                // save and does nothing.
                _IsSavingPhotos = false;
                await LoadPhotos();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Clears Photos and rebuilds PhotosForDisplay, so Photos only ever holds bytes added since
        /// the last load. Online photos come from the server; offline ones come from jobpics rows
        /// matching the user, job, del "0", scid and ii.
        /// </summary>
        private async Task LoadPhotos()
        {
            if (_Variables.JobStat == "online")
            {
                await TryToGetSubCatPhotos();
                // The flag is set only after the fetch, and covers the two Clear calls and the
                // loop.
                _IsLoadingPhotos = true;
                Photos.Clear();
                PhotosForDisplay.Clear();
                foreach (var jp in CurrentJobPhotos)
                {
                    // The server domain is prefixed to each file path and the item's ii is copied
                    // onto each photo. Photos with ShouldDelete set are kept out of the display
                    // list.
                    jp.file = _Variables.GetServerDomain() + jp.file;
                    jp.ii = PassedSelectedItem.ii;
                    if (!jp.ShouldDelete)
                    {
                        PhotosForDisplay.Add(jp);
                    }
                }
                _IsLoadingPhotos = false;
            }
            else
            {
                _IsLoadingPhotos = true;
                Photos.Clear();
                PhotosForDisplay.Clear();
                // The ? placeholders are filled in order from the following arguments: user id,
                // job id, "0", scid and ii.
                string subcatquery = "SELECT jobpics.r, jobpics.j, jobpics.u, jobpics.d, jobpics.p, jobpics.n, jobpics.f, jobpics.s, jobpics.del, jobpics.ii FROM jobpics WHERE jobpics.u = ? and jobpics.j = ? and jobpics.del = ? and jobpics.s = ? and jobpics.ii = ?";
                List<jobpics> jobpics = await App.Database.QueryJobPicsTable(subcatquery, _Variables.Userid, _Variables.CurrentJobId.ToString(), "0", PassedSelectedItem.scid, PassedSelectedItem.ii);
                int counter = 1;
                foreach (jobpics pic in jobpics)
                {
                    var photo = new Photo();
                    var catId = "0";
                    // An s of 0 keeps catId "0". Otherwise the first jobsubcat row for the job and
                    // that s supplies c, so the query must return at least one row.
                    if (pic.s != 0)
                    {
                        subcatquery = "SELECT c FROM jobsubcat WHERE mj = ? and s = ?";
                        var subcatlist = await App.Database.QueryJobSubCatTable(subcatquery, _Variables.CurrentJobId.ToString(), pic.s.ToString());
                        catId = subcatlist[0].c.ToString();
                    }
                    photo.jobRecId = pic.r.ToString();
                    // An existing local path is used as is. An empty n stays empty, which
                    // OnPropertyChanged reports as uploaded offline. Any other path keeps only its
                    // last segment, placed under the local folder.
                    if (File.Exists(pic.n))
                    {
                        photo.file = pic.n;
                    }
                    else if (pic.n == "")
                    {
                        photo.file = "";
                    }
                    else
                    {
                        // Example: n "pics/job/a.jpg" gives index 8 and the tail "/a.jpg", so the
                        // file becomes GetFolderPath() + "/a.jpg". A path with no '/' gives -1,
                        // which Substring rejects.
                        var index = pic.n.LastIndexOf("/");
                        var filename = pic.n.Substring(index, (pic.n.Length - index));
                        photo.file = _Variables.GetFolderPath() + filename;
                    }
                    photo.desc = pic.d;
                    // Example: the second row, with description "Crack", is shown as "Photo #2
                    // Crack".
                    photo.displyName = "Photo #" + counter + " " + photo.desc;
                    photo.modified = pic.f;
                    photo.c = catId;
                    photo.s = pic.s.ToString();
                    photo.ii = pic.ii.ToString();
                    PhotosForDisplay.Add(photo);
                    counter++;
                }
                _IsLoadingPhotos = false;
            }
            if (PhotosForDisplay.Count > 0)
            {
                // Example: three photos give (3 + 1) * 50 = 200.
                PhotoListHeight = ((PhotosForDisplay.Count + 1) * 50).ToString();
            }
            else
            {
                PhotoListHeight = "50";
            }
        }

        /// <summary>
        /// Saves each byte array in order and clears the shared description only at the end, so
        /// every photo in one batch gets the same description.
        /// </summary>
        private async Task AddPhotosAsync(IEnumerable<byte[]> enumerable)
        {
            foreach (var photobytes in enumerable)
            {
                // An unsaved item is saved first without leaving the page, so the photo has ids to
                // attach to. After a successful save the ids change, and later photos skip this
                // step.
                if (PassedSelectedItem.scid == "0" && PassedSelectedItem.ii == "-1")
                {
                    //Create Observation First
                    await UpdateInspection(false);
                }
                // Online photos go straight to the server through TryToUpdatePhoto. Offline ones
                // are written to disk and recorded as jobpics rows.
                if (_Variables.JobStat == "online")
                {
                    await TryToUpdatePhoto(photobytes);
                }
                else
                {
                    // Probes new_N.jpg names under the local folder with a rising counter until
                    // one does not exist, so earlier unsent photos are not overwritten.
                    var tempFile = _Variables.GetFolderPath() + "new_0.jpg";
                    int counter = 0;
                    while (File.Exists(tempFile))
                    {
                        tempFile = _Variables.GetFolderPath() + "new_" + counter + ".jpg";
                        counter++;
                    }
                    File.WriteAllBytes(tempFile, photobytes);
                    ArrayList queries = new ArrayList();

                    // Marks the job row with u = 'Y' in the same batch as the photo row.
                    queries.Add("UPDATE jobs SET u = 'Y' WHERE j = " + _Variables.CurrentJobId.ToString());

                    // Offline photo rows get ids below every existing one. Example: a lowest r of
                    // -5 gives -7. A lowest r of 4 gives 2, which is not negative, so -1 is used
                    // instead.
                    var query = "Select MIN(r) - 2 as r from jobpics";
                    List<jobpics> results = await App.Database.QueryJobPicsTable(query);
                    int maxId = 0;
                    maxId = results[0].r;
                    if (maxId >= 0)
                    {
                        //this should set it to -1
                        maxId = -1;
                    }
                    // The aggregate query returns one row, so this loop adds a single INSERT.
                    foreach (jobpics camrec in results)
                    {
                        // Quotes in the description and path are doubled, and scid and ii pass
                        // through SqlNumber, which throws on non-numeric text.
                        queries.Add("INSERT INTO jobpics(r, j, u, d, p, n, f, s, del, ii) VALUES(" + maxId + ", " + _Variables.CurrentJobId.ToString() + "," + _Variables.Userid + ",'" + CurrentPhotoDescription?.Replace("'", "''") + "', 'na', '" + SqlText(tempFile) + "','Y', " + SqlNumber(PassedSelectedItem.scid) + ", 0, " + SqlNumber(PassedSelectedItem.ii) + ")");
                    }
                    if (queries.Count > 0)
                    {
                        await App.Database.ExecuteTrans(queries);
                        queries = new ArrayList();
                    }
                }
            }
            CurrentPhotoDescription = "";
        }

        /// <summary>
        /// Copies the form into PassedSelectedItem, then saves it to the server when online or to
        /// SQLite when offline. With closeScreen false, it stays on the page; this is
        /// used when a photo forces the observation to be created first.
        /// </summary>
        private async Task UpdateInspection(bool closeScreen)
        {
            // Without a type, nothing is copied or saved and the page stays open.
            if (SelectedObservationType == null)
            {
                await _DialogService.DisplayAlert("Notification", "Please select the Observation Type.", "OK");
            }
            else
            {
                // The form is copied into the shared item before any save is tried, so the item
                // holds the edits even if the save then fails.
                PassedSelectedItem.pf = SelectedObservationType.Value;
                PassedSelectedItem.obs = DescribeObservation;
                PassedSelectedItem.rec = EnterRecommendation;
                if (ImmediatelyCorrectedCb)
                {
                    PassedSelectedItem.ic = "Y";
                }
                else
                {
                    PassedSelectedItem.ic = "N";
                }
                // Severity and contributing factor are kept only for "F"; any other type stores
                // both as "".
                if (SelectedObservationType.Value == "F")
                {
                    if (SelectedSeverityRating != null)
                    {
                        PassedSelectedItem.sr = SelectedSeverityRating.Value;
                    }
                    else
                    {
                        PassedSelectedItem.sr = "";
                    }
                    if (SelectedContributingFactor != null)
                    {
                        PassedSelectedItem.cf = SelectedContributingFactor.Value;
                    }
                    else
                    {
                        PassedSelectedItem.cf = "";
                    }
                }
                else
                {
                    PassedSelectedItem.sr = "";
                    PassedSelectedItem.cf = "";
                }
                if (_Variables.JobStat == "online")
                {
                    // Observations is sent as a JSON array holding just this item.
                    Observations.Clear();
                    Observations.Add(PassedSelectedItem);
                    string updatedObs = await TryToUpdateObs();
                    // Null means TryToUpdateObs has already shown an error. The method then
                    // returns with no local write and no navigation.
                    if (updatedObs == null)
                        return;
                    // The reply is read as a list of observations whose first element supplies
                    // cid, scid and ii, so an empty list fails at index 0.
                    List<jobobs> jobobsObj = JsonConvert.DeserializeObject<List<jobobs>>(updatedObs);

                    // With cid "0" the server ids are copied in before the local row is inserted,
                    // so the INSERT uses the server's keys. On an update, the ids are
                    // copied first so the WHERE clause matches the server's keys.
                    if (PassedSelectedItem.cid == "0")
                    {
                        //Create Offline Obs.
                        PassedSelectedItem.cid = jobobsObj[0].cid;
                        PassedSelectedItem.scid = jobobsObj[0].scid;
                        PassedSelectedItem.ii = jobobsObj[0].ii;
                        await InsertUpdateObsOfflineAfterSave(true);
                    }
                    else
                    {
                        //Update Offline Obs
                        PassedSelectedItem.cid = jobobsObj[0].cid;
                        PassedSelectedItem.scid = jobobsObj[0].scid;
                        PassedSelectedItem.ii = jobobsObj[0].ii;
                        await InsertUpdateObsOfflineAfterSave(false);
                    }
                    // Once the server has returned ids other than "0" and "-1", the photo limit
                    // rises to 6.
                    if (PassedSelectedItem.scid != "0" && PassedSelectedItem.ii != "-1")
                    {
                        MaxNumberOfImages = 6;
                    }
                    // closeScreen false is the photo path, which stays on the page.
                    if (closeScreen)
                    {
                        await Routing.GoBack();
                    }
                }
                else
                {
                    // Offline, the same copied item is written to SQLite only, and closing the
                    // page happens inside that method.
                    await InsertUpdateObsOffline(closeScreen);
                }
            }
        }

        /// <summary>
        /// Mirrors a successful online save into jobsubcat. Any
        /// exception is swallowed, so a failed local write is silent.
        /// </summary>
        private async Task InsertUpdateObsOfflineAfterSave(bool insertObs)
        {
            try
            {
                ArrayList queries = new ArrayList();
                string yb = "off";
                string nb = "off";
                string pc = "0";
                string fc = "0";

                // Example: "P" gives yb "on", nb "off", pc "1" and fc "0"; any other value gives
                // the reverse. The same pc and fc fill both p/f and op/of on insert.
                if (SelectedObservationType.Value == "P")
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
                // insertObs chooses between a new jobsubcat row and an update keyed by job, scid
                // and ii.
                if (insertObs)
                {
                    // Description and recommendation are joined with '~' into column ic. The type
                    // value fills both i and pi, the job id both mj and j, and cid both c and jc.
                    queries.Add("INSERT INTO jobsubcat(mj, s, c, n, i, pi, j, jc, yb, nb, p, f, op, of, m, t, u, ic, iv, ip, scl, udfOne, udfTwo, ii, im) VALUES(" + _Variables.CurrentJobId.ToString() + "," + SqlNumber(PassedSelectedItem.scid) + ", " + SqlNumber(PassedSelectedItem.cid) + ", '', '" + SqlText(SelectedObservationType.Value) + "', '" + SqlText(SelectedObservationType.Value) + "', " + _Variables.CurrentJobId.ToString() + ", " + SqlNumber(PassedSelectedItem.cid) + ", '" + yb + "', '" + nb + "', " + pc + ", " + fc + ", " + pc + ", " + fc + ", 1, 0, 'N', '" + DescribeObservation?.Replace("'", "''") + "~" + EnterRecommendation?.Replace("'", "''") + "', '" + SqlText(PassedSelectedItem.ic) + "', '" + SqlText(PassedSelectedItem.sr) + "', '" + SqlText(PassedSelectedItem.scl) + "', '" + SqlText(PassedSelectedItem.cf) + "', '', " + SqlNumber(PassedSelectedItem.ii) + ", 0)");
                }
                else
                {
                    // The update touches only i, yb, nb, p, f, ic, iv, ip, scl, udfOne, udfTwo and
                    // im. The keys, n, pi, j, jc, op, of, m, t and u keep the values from the
                    // first insert.
                    queries.Add("UPDATE jobsubcat SET i = '" + SqlText(PassedSelectedItem.pf) + "', yb = '" + yb + "', nb = '" + nb + "', p = " + pc + ", f = " + fc + ", ic = '" + PassedSelectedItem.obs?.Replace("'", "''") + "~" + PassedSelectedItem.rec?.Replace("'", "''") + "', iv = '" + SqlText(PassedSelectedItem.ic) + "', ip = '" + SqlText(PassedSelectedItem.sr) + "', scl = '" + SqlText(PassedSelectedItem.scl) + "', udfOne = '" + SqlText(PassedSelectedItem.cf) + "', udfTwo = '', im = '0' WHERE mj = " + _Variables.CurrentJobId.ToString() + " and s = " + SqlNumber(PassedSelectedItem.scid) + " and ii = " + SqlNumber(PassedSelectedItem.ii));
                }
                if (queries.Count > 0)
                {
                    await App.Database.ExecuteTrans(queries);
                    queries = new ArrayList();
                }
                if (PassedSelectedItem.scid != "0" && PassedSelectedItem.ii != "-1")
                {
                    MaxNumberOfImages = 6;
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// A new item (cid "0", scid "0", ii "-1") takes its category, subcategory and instance
        /// from local tables and is inserted; any other item is updated by job, scid and ii. obs
        /// and rec are read without null checks here, so both must be non-null.
        /// </summary>
        private async Task InsertUpdateObsOffline(bool closeScreen)
        {
            ArrayList queries = new ArrayList();

            int catId = 0;
            int subCatId = 0;
            // Instance stays 1 when the job has no earlier row in the category.
            int instance = 1;

            string yb = "off";
            string nb = "off";
            string pc = "0";
            string fc = "0";

            if (PassedSelectedItem.pf == "P")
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
            if (PassedSelectedItem.cid == "0" && PassedSelectedItem.scid == "0" && PassedSelectedItem.ii == "-1")
            {
                // Among the 'Adhoc' categories, "P" takes one with s 1 and "F" one with s 2. With
                // several matches the last in name order wins; with none, catId stays 0.
                List<cat> catList = await App.Database.QueryCatTable("SELECT c, n, r, i, s FROM cat WHERE r = 'Adhoc' ORDER BY n");
                foreach (cat item in catList)
                {
                    if (PassedSelectedItem.pf == "P" && item.s == 1)
                    {
                        catId = item.c;
                    }
                    else if (PassedSelectedItem.pf == "F" && item.s == 2)
                    {
                        catId = item.c;
                    }
                }
                // The last subcat row returned for the category is used; if there are none,
                // subCatId stays 0.
                List<subcat> subCatList = await App.Database.QuerySubCatTable("SELECT s FROM subcat WHERE c = " + catId.ToString());
                foreach (subcat item in subCatList)
                {
                    subCatId = item.s;
                }
                // Reads the most recently inserted row for this job and category. Example: an ii
                // of 3 there gives instance 4.
                List<jobsubcat> jobSubCatList = await App.Database.QueryJobSubCatTable("SELECT ii FROM jobsubcat WHERE mj = " + _Variables.CurrentJobId.ToString() + " and c = " + catId.ToString() + " ORDER BY rowid DESC LIMIT 1");
                foreach (jobsubcat item in jobSubCatList)
                {
                    instance = item.ii + 1;
                }
                // The new ids are written back before the INSERT runs, so a photo saved right
                // afterwards in AddPhotosAsync uses them.
                PassedSelectedItem.cid = catId.ToString();
                PassedSelectedItem.scid = subCatId.ToString();
                PassedSelectedItem.ii = instance.ToString();
                // Same column layout as the insert in InsertUpdateObsOfflineAfterSave, built from
                // the computed ids and the item's pf.
                queries.Add("INSERT INTO jobsubcat(mj, s, c, n, i, pi, j, jc, yb, nb, p, f, op, of, m, t, u, ic, iv, ip, scl, udfOne, udfTwo, ii, im) VALUES(" + _Variables.CurrentJobId.ToString() + "," + subCatId.ToString() + ", " + catId.ToString() + ", '', '" + SqlText(PassedSelectedItem.pf) + "', '" + SqlText(PassedSelectedItem.pf) + "', " + _Variables.CurrentJobId.ToString() + ", " + catId.ToString() + ", '" + yb + "', '" + nb + "', " + pc + ", " + fc + ", " + pc + ", " + fc + ", 1, 0, 'N', '" + PassedSelectedItem.obs.Replace("'", "''") + "~" + PassedSelectedItem.rec.Replace("'", "''") + "', '" + SqlText(PassedSelectedItem.ic) + "', '" + SqlText(PassedSelectedItem.sr) + "', '" + SqlText(PassedSelectedItem.scl) + "', '" + SqlText(PassedSelectedItem.cf) + "', '', " + instance.ToString() + ", 0)");
            }
            else
            {
                queries.Add("UPDATE jobsubcat SET i = '" + SqlText(PassedSelectedItem.pf) + "', yb = '" + yb + "', nb = '" + nb + "', p = " + pc + ", f = " + fc + ", ic = '" + PassedSelectedItem.obs.Replace("'", "''") + "~" + PassedSelectedItem.rec.Replace("'", "''") + "', iv = '" + SqlText(PassedSelectedItem.ic) + "', ip = '" + SqlText(PassedSelectedItem.sr) + "', scl = '" + SqlText(PassedSelectedItem.scl) + "', udfOne = '" + SqlText(PassedSelectedItem.cf) + "', udfTwo = '', im = '0' WHERE mj = " + _Variables.CurrentJobId.ToString() + " and s = " + SqlNumber(PassedSelectedItem.scid) + " and ii = " + SqlNumber(PassedSelectedItem.ii));
            }
            if (queries.Count > 0)
            {
                await App.Database.ExecuteTrans(queries);
                queries = new ArrayList();
            }
            // When no subcategory was found, scid is "0" and the photo limit is left as it was.
            if (PassedSelectedItem.scid != "0" && PassedSelectedItem.ii != "-1")
            {
                MaxNumberOfImages = 6;
            }
            if (closeScreen)
            {
                await Routing.GoBack();
            }
        }

        /// <summary>
        /// Asks for confirmation, then deletes and goes back. Online, the local row is deleted and
        /// the page closed even if the server call failed, since TryToDeleteObs only shows an
        /// error.
        /// </summary>
        async Task DeleteInspection()
        {
            var result = await Application.Current.MainPage.DisplayAlert(ObdaRix.Resources.AppResources.DeleteInpsConfirmationTitle,
                ObdaRix.Resources.AppResources.DeleteObservationConfirmMsg, ObdaRix.Resources.AppResources.BtnDelete, ObdaRix.Resources.AppResources.BtnCancel);
            if (result)
            {
                if (_Variables.JobStat == "online")
                {
                    await TryToDeleteObs();
                    await DeleteObsOffline();
                }
                else
                {
                    await DeleteObsOffline();
                }
                await Routing.GoBack();
            }
        }

        /// <summary>
        /// Deletes the jobsubcat row keyed by job, scid and ii; jobpics rows are not touched here.
        /// </summary>
        private async Task DeleteObsOffline()
        {
            ArrayList queries = new ArrayList();
            queries.Add("DELETE FROM jobsubcat WHERE mj = " + _Variables.CurrentJobId.ToString() + " and s = " + SqlNumber(PassedSelectedItem.scid) + " and ii = " + SqlNumber(PassedSelectedItem.ii));
            if (queries.Count > 0)
            {
                await App.Database.ExecuteTrans(queries);
                queries = new ArrayList();
            }
        }

        /// <summary>
        /// Leaves after confirmation without copying the form back. Any selection AcceptRPs already
        /// wrote into PassedSelectedItem.scl stays there.
        /// </summary>
        async Task CancelInspection()
        {
            var result = await Application.Current.MainPage.DisplayAlert(ObdaRix.Resources.AppResources.InspectionAlertTitle, ObdaRix.Resources.AppResources.BtnCancelQuest, ObdaRix.Resources.AppResources.BtnOkay, ObdaRix.Resources.AppResources.BtnNo);
            if (result)
            {
                await Routing.GoBack();
            }
        }

        /// <summary>
        /// Appends each severityRatings row as Value i and Text n. The list is never cleared, so
        /// this relies on OnPageAppearing calling it only once.
        /// </summary>
        private async Task LoadSeverityRating()
        {
            string severityRatings = "SELECT i, dn, n FROM severityRatings";
            List<severityRatings> dbTables = await App.Database.QuerySeverityRatingsTable(severityRatings);
            Quararel.Maui.Models.DropDownListItem dropdownItem = new Quararel.Maui.Models.DropDownListItem();
            int counter = 0;
            foreach (severityRatings Items in dbTables)
            {
                if (counter == 0)
                {
                    // The header comes from the first row's dn. If dn contains "Severity Rating",
                    // the localized optional label is used; otherwise dn is followed by the
                    // LblOptional text in parentheses. An empty table leaves the header "".
                    SevertyRatingHeader = (Items.dn.Contains("Severity Rating")) ? ObdaRix.Resources.AppResources.DdlSeverityRatingOptional : Items.dn + " (" + ObdaRix.Resources.AppResources.LblOptional + ")";
                }
                dropdownItem = new Quararel.Maui.Models.DropDownListItem();
                dropdownItem.Value = Items.i;
                dropdownItem.Text = Items.n;
                SeverityRatingList.Add(dropdownItem);
                counter++;
            }
        }

        /// <summary>
        /// Same pattern as LoadSeverityRating, reading contributingFactors and testing dn for
        /// "Contributing Factor".
        /// </summary>
        private async Task LoadContributingFactors()
        {
            string CtgFactors = "SELECT i, dn, n FROM contributingFactors";
            List<contributingFactors> dbTables = await App.Database.QueryContributingFactorsTable(CtgFactors);
            Quararel.Maui.Models.DropDownListItem dropdownItem = new Quararel.Maui.Models.DropDownListItem();
            int counter = 0;
            foreach (contributingFactors Items in dbTables)
            {
                if (counter == 0)
                {
                    ContributingFactorHeader = (Items.dn.Contains("Contributing Factor")) ? ObdaRix.Resources.AppResources.DdlContributingFactorOptional : Items.dn + " (" + ObdaRix.Resources.AppResources.LblOptional + ")";
                }
                dropdownItem = new Quararel.Maui.Models.DropDownListItem();
                dropdownItem.Value = Items.i;
                dropdownItem.Text = Items.n;
                ContributingFactorList.Add(dropdownItem);
                counter++;
            }
        }

        /// <summary>
        /// Rebuilds RPList by splitting entries on '^' and each entry on '~' into Value and Label.
        /// An entry is kept when its label contains RPSearch, ignoring case, and checked when its
        /// value appears in the item's comma-separated scl. With defaultLoad true, the list and
        /// count are refreshed without opening panel one.
        /// </summary>
        async Task ShowSelectedRPs(bool defaultLoad)
        {
            // Hide the back button
            NavigationPage.SetHasBackButton(Application.Current.MainPage, false);

            RPList.Clear();
            AvailableSubContractorList = _Variables.CurrentSubContractors;
            SelectedSubContractorList = PassedSelectedItem.scl;
            if (AvailableSubContractorList != "")
            {
                // Example: "12~Alpha^15~Beta" with scl "15" and no search gives Alpha unchecked
                // and Beta checked, and the button reads "1" followed by the BtnRPsSelected text.
                // Each non-empty entry needs a '~', since index 1 is read.
                string[] subContractorListArr = AvailableSubContractorList.Split('^');
                string[] selectedsubContractorListArr = SelectedSubContractorList.Split(',');
                int counter = 0;
                foreach (string subCont in subContractorListArr)
                {
                    if (subCont != "")
                    {
                        string[] sContractorItem = subCont.Split('~');
                        // The search is matched against the label only.
                        if (RPSearch == "" || (RPSearch != "" && sContractorItem[1].ToLower().Contains(RPSearch.ToLower())))
                        {
                            if (SelectedSubContractorList != "")
                            {
                                bool IsChecked = false;
                                foreach (string selectedSubCont in selectedsubContractorListArr)
                                {
                                    if (selectedSubCont != "")
                                    {
                                        IsChecked = false;
                                        // counter counts only visible checked entries, so a search
                                        // that hides a selected party lowers the shown count.
                                        if (sContractorItem[0] == selectedSubCont)
                                        {
                                            IsChecked = true;
                                            counter++;
                                            break;
                                        }
                                    }
                                }
                                RPList.Add(new Quararel.Maui.Models.CheckboxListItem()
                                {
                                    Color = Quararel.Maui.Models.Enums.CheckboxColor.PrimaryColor,
                                    Value = sContractorItem[0],
                                    Label = sContractorItem[1],
                                    IsChecked = IsChecked
                                });
                            }
                            else
                            {
                                RPList.Add(new Quararel.Maui.Models.CheckboxListItem()
                                {
                                    Color = Quararel.Maui.Models.Enums.CheckboxColor.PrimaryColor,
                                    Value = sContractorItem[0],
                                    Label = sContractorItem[1],
                                    IsChecked = false
                                });
                            }
                        }
                    }
                }
                AddRPText = counter.ToString() + " " + ObdaRix.Resources.AppResources.BtnRPsSelected;
                // Only the non-default call swaps the main form for panel one.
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
                // When the job has no parties, the whole responsible-party section is hidden.
                RPsIsVisible = false;
            }
        }

        /// <summary>
        /// Swaps the main form for panel two and loads candidates.
        /// </summary>
        async Task AddMoreRPs()
        {
            // Hide the back button
            NavigationPage.SetHasBackButton(Application.Current.MainPage, false);
            MainStackIsVisible = false;
            RPStackOneIsVisible = false;
            RPStackTwoIsVisible = true;
            await LoadNewRPs();
        }

        async Task SearchRPs()
        {
            // Searching rebuilds the list with the new RPSearch and keeps panel one open.
            await ShowSelectedRPs(false);
        }

        /// <summary>
        /// Writes the checked ids back as a comma-separated list and drops duplicates. Selected
        /// ids that the search hides are kept. The counter still counts each checked item,
        /// duplicates included.
        /// </summary>
        async Task AcceptRPs()
        {
            MainStackIsVisible = true;
            RPStackOneIsVisible = false;
            var hidden = HiddenSelectedParties(PassedSelectedItem.scl, RPList);
            string rpList = string.Join(",", hidden);
            int counter = hidden.Count;
            foreach (var item in RPList)
            {
                if (item.IsChecked)
                {
                    if (rpList == "")
                    {
                        rpList = item.Value;
                    }
                    else
                    {
                        // Wrapping both sides in commas matches whole values only. Example: with
                        // rpList "17,3", the value "7" is searched as ",7," in ",17,3,", is not
                        // found, and is added.
                        if (("," + rpList + ",").IndexOf("," + item.Value + ",") < 0)
                        {
                            rpList += "," + item.Value;
                        }
                    }
                    counter++;
                }
            }
            AddRPText = counter.ToString() + " " + ObdaRix.Resources.AppResources.BtnRPsSelected;
            // Only the in-memory item changes here; the list reaches storage when UpdateInspection
            // saves.
            PassedSelectedItem.scl = rpList;
        }

        /// <summary>
        /// Returns to the form without touching scl, so checks made in the panel are dropped at the
        /// next rebuild of RPList.
        /// </summary>
        async Task CancelRPs()
        {
            MainStackIsVisible = true;
            RPStackOneIsVisible = false;
        }

        async Task SearchNewRPs()
        {
            await LoadNewRPs();
        }

        /// <summary>
        /// Candidates for panel two, matched on name by AddNewRPSearch and capped at peakSearch
        /// rows.
        /// </summary>
        private async Task LoadNewRPs()
        {
            List<accountSettings> dbTables = await App.Database.QueryAccountSettingsTable("SELECT * FROM accountSettings");
            Quararel.Maui.Models.DropDownListItem dropdownItem = new Quararel.Maui.Models.DropDownListItem();
            string searchIncludeResponsibleParties = "";
            //Load 50 when not searching, otherwise a lot more
            int peakSearch = 1000;
            if (AddNewRPSearch == "")
            {
                peakSearch = 50;
            }
            AddNewRPList.Clear();
            // With several settings rows, the sci of the last one is used.
            foreach (accountSettings Items in dbTables)
            {
                searchIncludeResponsibleParties = Items.sci;
            }
            List<responsibleParties> dbRPTables;
            // sci "N" drops parties listed as excluded for the current customer. Any other value,
            // including no settings row at all, keeps only parties listed as included. The search
            // text is wrapped in % for a substring match.
            if (searchIncludeResponsibleParties == "N")
            {
                string custResponsiblePartiesExclude = "SELECT i FROM responsiblePartiesCustomerExcludes WHERE c = ?";
                dbRPTables = await App.Database.QueryRPTable("SELECT * FROM responsibleParties WHERE n LIKE ? AND i NOT IN (" + custResponsiblePartiesExclude + ") LIMIT ?", "%" + AddNewRPSearch + "%", _Variables.CurrentCustomerId, peakSearch);
            }
            else
            {
                string custResponsiblePartiesInclude = "SELECT i FROM responsiblePartiesCustomerIncludes WHERE c = ?";
                dbRPTables = await App.Database.QueryRPTable("SELECT * FROM responsibleParties WHERE n LIKE ? AND i IN (" + custResponsiblePartiesInclude + ") LIMIT ?", "%" + AddNewRPSearch + "%", _Variables.CurrentCustomerId, peakSearch);
            }
            foreach (responsibleParties Items in dbRPTables)
            {
                // Skips a party whose Items.i + "~" + Items.n already appears in the job's list.
                if (AvailableSubContractorList.IndexOf("^" + Items.i + "~" + Items.n) < 0 && AvailableSubContractorList.IndexOf(Items.i + "~" + Items.n) < 0)
                {
                    AddNewRPList.Add(new Quararel.Maui.Models.CheckboxListItem()
                    {
                        Color = Quararel.Maui.Models.Enums.CheckboxColor.PrimaryColor,
                        Value = Items.i,
                        Label = Items.n,
                        IsChecked = false
                    });
                }
            }
        }

        /// <summary>
        /// Rebuilds the job's list as scl (value~label entries joined by '^') and scls (values
        /// joined by ','), existing parties first and then those checked in panel two. It then
        /// saves the list and reopens panel one.
        /// </summary>
        async Task AddNewRPs()
        {
            string scl = "";
            string scls = "";
            //Loop Selected First
            foreach (var item in AvailableSubContractorList.Split('^').Where(x => x != "").Select(x => x.Split('~')).Select(x => new Quararel.Maui.Models.CheckboxListItem() { Value = x[0], Label = x[1] }))
            {
                if (scl == "")
                {
                    scl = item.Value + "~" + item.Label;
                }
                else
                {
                    scl = scl + "^" + item.Value + "~" + item.Label;
                }
                if (scls == "")
                {
                    scls = item.Value;
                }
                else
                {
                    scls = scls + "," + item.Value;
                }
            }
            //Loop new Items to add to list
            foreach (var item in AddNewRPList)
            {
                if (item.IsChecked)
                {
                    if (scl == "")
                    {
                        scl = item.Value + "~" + item.Label;
                    }
                    else
                    {
                        scl = scl + "^" + item.Value + "~" + item.Label;
                    }
                    if (scls == "")
                    {
                        scls = item.Value;
                    }
                    else
                    {
                        scls = scls + "," + item.Value;
                    }
                }
            }
            // Online, the values are posted and the local copy is replaced whatever the post
            // returned. Offline, the scl column of the jobs row is updated.
            if (_Variables.JobStat == "online")
            {
                await TryToUpdateRespParty(scls);
                _Variables.CurrentSubContractors = scl;
            }
            else
            {
                ArrayList queries = new ArrayList();
                queries.Add("UPDATE jobs SET scl = '" + scl.Replace("'", "''") + "' WHERE j = " + _Variables.CurrentJobId);
                if (queries.Count > 0)
                {
                    await App.Database.ExecuteTrans(queries);
                    queries = new ArrayList();
                }
                _Variables.CurrentSubContractors = scl;
            }
            // Reopening reparses the new list, so the added parties appear unchecked until they
            // are ticked in panel one.
            await ShowSelectedRPs(false);
        }

        /// <summary>
        /// Posts the job and value list as form fields. The response is discarded, so only a thrown
        /// exception, such as a failed connection, raises the alert; an error status does not.
        /// </summary>
        private async Task TryToUpdateRespParty(string sclIds)
        {
            try
            {
                //Define the Parameters to be passed into the Rest API that will update the responsible parties
                var jobRecord = new Dictionary<string, string>
                {
                    { "uuid", _Variables.UUID },
                    { "userid", _Variables.Userid },
                    { "jobid", _Variables.CurrentJobId.ToString() },
                    { "rpList", sclIds }
                };
                using (var client = new HttpClient())
                {
                    _ = await client.PostAsync(_Variables.GetServerDomain() + "/loginserv.asmx/updaterespparty", new FormUrlEncodedContent(jobRecord));
                }
            }
            catch
            {
                await _DialogService.DisplayAlert(ObdaRix.Resources.AppResources.ErrorAlertTitle,
                    ObdaRix.Resources.AppResources.UpdateRespPartyProblemMsg, ObdaRix.Resources.AppResources.BtnOkay);
            }
        }

        /// <summary>
        /// Any failure shows an alert and empties the list, so LoadPhotos then shows no online
        /// photos.
        /// </summary>
        private async Task TryToGetSubCatPhotos()
        {
            try
            {
                CurrentJobPhotos = await _Service.GetSubCatPhotosAsync(PassedSelectedItem.scid, PassedSelectedItem.ii);
            }
            catch (Exception ex)
            {
                await _DialogService.DisplayAlert(ObdaRix.Resources.AppResources.ErrorAlertTitle, 
                    ObdaRix.Resources.AppResources.SubCatPhotosErrorMsg, ObdaRix.Resources.AppResources.BtnOkay);
                CurrentJobPhotos = new List<Photo>();
            }
        }
        
        /// <summary>
        /// A failure shows an alert and returns normally, so DeleteInspection still removes the
        /// local row.
        /// </summary>
        private async Task TryToDeleteObs()
        {
            try
            {
                var content = new Dictionary<string, string>
                {
                    { "userid", _Variables.Userid },
                    { "jobid", _Variables.CurrentJobId },
                    { "uuid", _Variables.UUID },
                    { "cid", PassedSelectedItem.cid },
                    { "scid", PassedSelectedItem.scid },
                    { "ii", PassedSelectedItem.ii }
                };
                await _Service.PostAsync(_Variables.GetServerDomain() + "/loginserv.asmx/deleteobs", new FormUrlEncodedContent(content));
            }
            catch (Exception ex)
            {
                await _DialogService.DisplayAlert(ObdaRix.Resources.AppResources.ErrorAlertTitle, ObdaRix.Resources.AppResources.DeleteObsErrorMsg, ObdaRix.Resources.AppResources.BtnOkay);
            }
        }

        /// <summary>
        /// Returns the response body as JSON text, or null after an alert when anything throws.
        /// </summary>
        private async Task<string> TryToUpdateObs()
        {
            try
            {
                var content = new Dictionary<string, string>
                {
                    { "userid", _Variables.Userid },
                    { "jobid", _Variables.CurrentJobId },
                    { "uuid", _Variables.UUID },
                    { "obj", JsonConvert.SerializeObject(Observations) }
                };
                var response = await _Service.PostAsync(_Variables.GetServerDomain() + "/loginserv.asmx/updateobs", new FormUrlEncodedContent(content));
                var jobObjJson = await _Service.GetJsonString(response);
                return jobObjJson;
            }
            catch (Exception ex)
            {
                await _DialogService.DisplayAlert(ObdaRix.Resources.AppResources.ErrorAlertTitle, ObdaRix.Resources.AppResources.UpdateObsErrorMsg, ObdaRix.Resources.AppResources.BtnOkay);
                return null;
            }
        }

        /// <summary>
        /// Uploads one photo with the current description, the job, and the item's scid and ii. An
        /// error shows an alert, and the next photo in the batch is still tried.
        /// </summary>
        private async Task TryToUpdatePhoto(byte[] b)
        {
            try
            {
                await _Service.UpdatePhotoAsync(_Variables.CurrentJobId, PassedSelectedItem.scid, "0", CurrentPhotoDescription, b, PassedSelectedItem.ii);
            }
            catch (Exception ex)
            {
                await _DialogService.DisplayAlert(ObdaRix.Resources.AppResources.ErrorAlertTitle, ObdaRix.Resources.AppResources.UpdatePhotoErrorMsg, ObdaRix.Resources.AppResources.BtnOkay);
            }
        }

        /// <summary>
        /// Doubles single quotes for SQL text literals. Example: "it's" becomes "it''s". Null stays
        /// null, which string concatenation renders as empty.
        /// </summary>
        private static string SqlText(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Round-trips through long, so only integer text is spliced into SQL. Example: "0042"
        /// becomes "42" and "-1" stays "-1". Null, empty or non-numeric input throws to the caller.
        /// </summary>
        private static string SqlNumber(string value)
        {
            return long.Parse(value, System.Globalization.CultureInfo.InvariantCulture).ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
        #endregion
    }
}
