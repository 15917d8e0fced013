/*
 * Drives a two-signature capture screen for the current job: it loads any signatures already
 * stored when the page appears, then saves or clears each one as the user changes it.
 * OnPageAppearing reads either the remote job signature list (online job with network) or the
 * local jobs table row (offline job), fills SigOne and SigTwo, and sets Green or Red status
 * colours. Assigning SigOne or SigTwo raises OnPropertyChanged, so the _IsLoading flag keeps
 * loaded values from being written back, and the PostBack flags decide whether the close control
 * hides. Outside loading, a new signature is uploaded when online, or written to a new jpg file
 * and recorded by SQL updates when offline. The clear commands undo this for one slot, and the
 * shared CurrentSignatureSet becomes "1" after a save and "0" once both colours are Red.
 */
using SafetyInspection.Models;
using SafetyInspection.Services;
using SafetyInspection.Services.Dialogs;
using SafetyInspection.Services.Routing;
using ObdaRix.Resources;
using Microsoft.Maui.Controls;
using Splat;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;

namespace SafetyInspection.ViewModels
{
    /// <summary>
    /// Slot one and slot two follow the same flow with separate fields, database columns
    /// (sinp/siURL/sid versus sinpt/siURLt/sidt) and request codes, so a change to one slot's
    /// handling usually has a twin in the other.
    /// </summary>
    public class SignatureViewModel : BaseViewModel
    {
        /// <summary>
        /// _Service and _Routing come from the constructor or, when null, from the Splat locator;
        /// _Variables and _DialogService are always resolved from the locator.
        /// </summary>
        private readonly IRestService _Service;
        private readonly IRoutingService _Routing;
        private readonly IVariables _Variables;
        private readonly IDialogService _DialogService;
        
        private string _InitialValue;
        /// <summary>
        /// True only while OnPageAppearing runs, so the SigOne and SigTwo assignments it makes are
        /// not treated in OnPropertyChanged as new signatures to save.
        /// </summary>
        private bool _IsLoading;

        private string _HeaderImg;
        public string HeaderImg
        {
            get
            {
                return _HeaderImg;
            }
            set
            {
                SetProperty(ref _HeaderImg, value);
            }
        }

        /// <summary>
        /// MainStackIsVisible, SigOneIsVisible and SigTwoIsVisible form a three-way panel switch:
        /// OnPageAppearing and every select, cancel and save handler leave exactly one of them
        /// true.
        /// </summary>
        private bool _MainStackIsVisible = true;
        public bool MainStackIsVisible
        {
            get
            {
                return _MainStackIsVisible;
            }
            set
            {
                SetProperty(ref _MainStackIsVisible, value);
            }
        }

        private bool _SigOneIsVisible;
        public bool SigOneIsVisible
        {
            get
            {
                return _SigOneIsVisible;
            }
            set
            {
                SetProperty(ref _SigOneIsVisible, value);
            }
        }

        private bool _SigTwoIsVisible;
        public bool SigTwoIsVisible
        {
            get
            {
                return _SigTwoIsVisible;
            }
            set
            {
                SetProperty(ref _SigTwoIsVisible, value);
            }
        }

        /// <summary>
        /// The colour strings are also read back as state: the clear methods compare them with
        /// "Red" to decide whether both slots are now empty.
        /// </summary>
        private string _SigOneBackgroundColor = "White";
        public string SigOneBackgroundColor
        {
            get
            {
                return _SigOneBackgroundColor;
            }
            set
            {
                SetProperty(ref _SigOneBackgroundColor, value);
            }
        }
        /// <summary>
        /// Opens pad one; SigTwoCommand does the same for pad two.
        /// </summary>
        public Command SigOneCommand { get; }

        private string _SigTwoBackgroundColor = "White";
        public string SigTwoBackgroundColor
        {
            get
            {
                return _SigTwoBackgroundColor;
            }
            set
            {
                SetProperty(ref _SigTwoBackgroundColor, value);
            }
        }
        public Command SigTwoCommand { get; }

        /// <summary>
        /// True after loading when slot one has a stored signature, either a local file or a server
        /// URL; false when nothing is stored.
        /// </summary>
        private bool _IsShowSignaturePadOne;
        public bool IsShowSignaturePadOne
        {
            get
            {
                return _IsShowSignaturePadOne;
            }
            set
            {
                SetProperty(ref _IsShowSignaturePadOne, value);
            }
        }

        private bool _IsShowSignaturePadTwo;
        public bool IsShowSignaturePadTwo
        {
            get
            {
                return _IsShowSignaturePadTwo;
            }
            set
            {
                SetProperty(ref _IsShowSignaturePadTwo, value);
            }
        }

        /// <summary>
        /// Leaves the whole signature screen by popping the modal page.
        /// </summary>
        public Command CancelCommand { get; }

        /// <summary>
        /// Server-relative paths of the two signatures from the last job signature fetch; they are
        /// kept between page appearances and prefixed with the server domain before download.
        /// </summary>
        private string sigOneUrl = "";
        private string sigTwoUrl = "";

        /// <summary>
        /// Image bytes for signature one. Setting it raises OnPropertyChanged, which treats the
        /// value as loaded data during loading and saves it afterwards.
        /// </summary>
        private byte[] _SigOne;
        public byte[] SigOne
        {
            get
            {
                return _SigOne;
            }
            set
            {
                SetProperty(ref _SigOne, value);
            }
        }

        
        public Command SignatureOneClearedCommand { get; }
        public Command CancelSigOneCommand { get; }

        private byte[] _SigTwo;
        public byte[] SigTwo
        {
            get
            {
                return _SigTwo;
            }
            set
            {
                SetProperty(ref _SigTwo, value);
            }
        }

        public Command SignatureTwoClearedCommand { get; }
        public Command CancelSigTwoCommand { get; }

        public IAsyncRelayCommand SaveSignatureOneCommand { get; }
        private bool _IsSignatureSavedOne;
        public bool IsSignatureSavedOne
        {
            get
            {
                return _IsSignatureSavedOne;
            }
            set
            {
                SetProperty(ref _IsSignatureSavedOne, value);
            }
        }

        /// <summary>
        /// Whether the close control for pad one is shown; OnPropertyChanged hides it when the user
        /// supplies a new signature, and the clear command shows it again.
        /// </summary>
        private bool _IsShowSigOneClose;
        public bool IsShowSigOneClose
        {
            get
            {
                return _IsShowSigOneClose;
            }
            set
            {
                SetProperty(ref _IsShowSigOneClose, value);
            }
        }

        /// <summary>
        /// True while the next SigOne change should count as loaded data rather than user input.
        /// OnPageAppearing sets it true and keeps it true only when a signature exists; the first
        /// SigOne change consumes it by resetting it to false.
        /// </summary>
        private bool _IsSignOnePostBack;
        public bool IsSignOnePostBack
        {
            get
            {
                return _IsSignOnePostBack;
            }
            set
            {
                SetProperty(ref _IsSignOnePostBack, value);
            }
        }

        public IAsyncRelayCommand SaveSignatureTwoCommand { get; }
        private bool _IsSignatureSavedTwo;
        public bool IsSignatureSavedTwo
        {
            get
            {
                return _IsSignatureSavedTwo;
            }
            set
            {
                SetProperty(ref _IsSignatureSavedTwo, value);
            }
        }

        private bool _IsShowSigTwoClose;
        public bool IsShowSigTwoClose
        {
            get
            {
                return _IsShowSigTwoClose;
            }
            set
            {
                SetProperty(ref _IsShowSigTwoClose, value);
            }
        }

        private bool _IsSignTwoPostBack;
        public bool IsSignTwoPostBack
        {
            get
            {
                return _IsSignTwoPostBack;
            }
            set
            {
                SetProperty(ref _IsSignTwoPostBack, value);
            }
        }

        /// <summary>
        /// Commands are created once here; both pads start hidden until OnPageAppearing finds a
        /// stored signature.
        /// </summary>
        public SignatureViewModel(IRestService service, IRoutingService routing) : base(routing)
        {
            _Service = service ?? Splat.Locator.Current.GetService<IRestService>();
            _Routing = routing ?? Splat.Locator.Current.GetService<IRoutingService>();
            _Variables = Splat.Locator.Current.GetService<IVariables>();
            _DialogService = Splat.Locator.Current.GetService<IDialogService>();


            SigOneCommand = new Command(SigOneSelected);
            SigTwoCommand = new Command(SigTwoSelected);

            CancelCommand = new Command(async () => await CancelSig());

            SignatureOneClearedCommand = new Command(async () => await SignatureOneCleared());
            CancelSigOneCommand = new Command(CancelSigOne);

            SignatureTwoClearedCommand = new Command(async () => await SignatureTwoCleared());
            CancelSigTwoCommand = new Command(CancelSigTwo);

            SaveSignatureOneCommand = new AsyncRelayCommand(SaveSignatureOne);
            IsShowSignaturePadOne = false;
            // Both save commands run SaveSignatureOne, which only returns to the main panel; the
            // actual saving happens in OnPropertyChanged when SigOne or SigTwo changes.
            SaveSignatureTwoCommand = new AsyncRelayCommand(SaveSignatureOne);
            IsShowSignaturePadTwo = false;
        }

        /// <summary>
        /// Passes null for both services, so each one is resolved from the Splat locator.
        /// </summary>
        public SignatureViewModel()
            : this(null, null)
        {
        }

        /// <summary>
        /// Resets the per-slot UI state and loads existing signatures. Any exception during the
        /// load is swallowed, so loading stops wherever it failed, yet _IsLoading is still cleared
        /// at the end.
        /// </summary>
        protected override async Task OnPageAppearing()
        {
            _IsLoading = true;
            // Both close controls start shown and both PostBack flags start true, so a signature
            // loaded below keeps its close control.
            IsShowSigOneClose = true;
            IsSignOnePostBack = true;
            IsShowSigTwoClose = true;
            IsSignTwoPostBack = true;

            // The header image is only set when SelectedApp is not Apps.EHS; otherwise it keeps
            // whatever value it already had. The red logo marks a job that is not online.
            if (_Variables.SelectedApp != (int)ObdaRix.Models.Apps.EHS)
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
            MainStackIsVisible = true;
            SigOneIsVisible = false;
            SigTwoIsVisible = false;
            IsSignatureSavedOne = true;
            IsSignatureSavedTwo = true;

            // Colours start Red and turn Green only for a slot found with data, so a skipped or
            // failed load leaves the slot Red.
            SigOneBackgroundColor = "Red";
            SigTwoBackgroundColor = "Red";

            List<jobsig> _jobsigs = new List<jobsig>();

            try
            {
                // An online job without network skips loading entirely, leaving both colours Red.
                if (_Variables.JobStat == "online")
                {
                    if (await _Variables.HasNetwork(true))
                    {
                        //HAS NETWORK
                        _jobsigs = await TryToGetJobSig();
                        // A null result means the fetch failed and an error alert was already
                        // shown. The method ends the loading state and stops here.
                        if (_jobsigs == null) { _IsLoading = false; return; }

                        // Only the last item's URLs survive the loop; with an empty list the
                        // fields keep their previous values, which are empty on a first
                        // appearance.
                        foreach (var item in _jobsigs)
                        {
                            sigOneUrl = item.siURL;
                            sigTwoUrl = item.siURLt;
                        }

                        if (sigOneUrl != "")
                        {
                            IsShowSignaturePadOne = true;
                            SigOneBackgroundColor = "Green";
                            // A failed download yields null from TryToGetByteArray, so the slot
                            // shows Green and visible but has no image.
                            SigOne = await TryToGetByteArray(_Variables.GetServerDomain() + sigOneUrl);
                        }
                        else
                        {
                            // Clearing the PostBack flag here means the next SigOne assignment, a
                            // user's signature, will hide the close control.
                            IsShowSignaturePadOne = false;
                            IsSignOnePostBack = false;
                            SigOneBackgroundColor = "Red";
                        }

                        if (sigTwoUrl != "")
                        {
                            IsShowSignaturePadTwo = true;
                            SigTwoBackgroundColor = "Green";
                            SigTwo = await TryToGetByteArray(_Variables.GetServerDomain() + sigTwoUrl);
                        }
                        else
                        {
                            IsShowSignaturePadTwo = false;
                            IsSignTwoPostBack = false;
                            SigTwoBackgroundColor = "Red";
                        }
                    }
                }
                else
                {
                    //OFFLINE
                    var items = await App.Database.QueryJobsTable(
                        "SELECT sinp, siURL, sid, sinpt, siURLt, sidt FROM jobs WHERE j = ?",
                        _Variables.CurrentJobId);

                    // Each row is the local copy of the job: sinp/sinpt hold local image paths,
                    // siURL/siURLt server paths, and sid/sidt the dates written by the save code.
                    foreach (var item in items)
                    {
                        // A server URL with no local path means the signature exists only on the
                        // server; the slot is marked Green and shown, but no bytes are loaded
                        // offline, and the alert after both checks reports it.
                        if (item.sinp == "" && item.siURL != "")
                        {
                            SigOneBackgroundColor = "Green";
                            IsShowSignaturePadOne = true;
                        }
                        else
                        {
                            if (item.sinp != "")
                            {
                                string fileName = item.sinp;
                                if (!File.Exists(fileName))
                                {
                                    // When the stored path is missing, the part from its last '/'
                                    // onward (slash included) is appended to the current folder
                                    // path, e.g. /a/b/new_3.jpg becomes folder + "/new_3.jpg". A
                                    // path with no '/' makes Substring throw, and the outer catch
                                    // absorbs it.
                                    fileName = _Variables.GetFolderPath() + fileName.Substring(fileName.LastIndexOf("/"), fileName.Length - fileName.LastIndexOf("/"));
                                }
                                // ReadAllBytes throws if the file is still missing; the outer
                                // catch then ends loading for this row and any later ones.
                                SigOne = File.ReadAllBytes(fileName);
                                IsShowSignaturePadOne = true;
                                SigOneBackgroundColor = "Green";
                            }
                            else
                            {
                                IsShowSignaturePadOne = false;
                                IsSignOnePostBack = false;
                            }
                        }

                        if (item.sinpt == "" && item.siURLt != "")
                        {
                            SigTwoBackgroundColor = "Green";
                            IsShowSignaturePadTwo = true;
                        }
                        else
                        {
                            if (item.sinpt != "")
                            {
                                string fileName = item.sinpt;
                                if (!File.Exists(fileName))
                                {
                                    fileName = _Variables.GetFolderPath() + fileName.Substring(fileName.LastIndexOf("/"), fileName.Length - fileName.LastIndexOf("/"));
                                }
                                SigTwo = File.ReadAllBytes(fileName);
                                IsShowSignaturePadTwo = true;
                                SigTwoBackgroundColor = "Green";
                            }
                            else
                            {
                                IsShowSignaturePadTwo = false;
                                IsSignTwoPostBack = false;
                            }
                        }

                        // One alert per row covers either slot being server-only.
                        if (((item.sinp == "" && item.siURL != "") || (item.sinpt == "" && item.siURLt != "")))
                        {
                            await _DialogService.DisplayAlert(AppResources.AlertTitle,
                                AppResources.SignatureViewOffineValidateMsg, AppResources.BtnOkay);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            // Cleared only here, after all loading assignments, so later SigOne and SigTwo changes
            // are saved.
            _IsLoading = false;
        }

        /// <summary>
        /// Runs for every property change, including the ones raised by its own setters. Because it
        /// is async void, the setter that triggered it returns before the upload or the file and
        /// database work below finishes.
        /// </summary>
        protected async override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            base.OnPropertyChanged(propertyName);

            // A SigOne change while the flag is false and the value is non-null counts as user
            // input and hides the close control; either way the flag is consumed, so every later
            // change counts as user input.
            if (propertyName == nameof(SigOne))
            {
                if (!IsSignOnePostBack && SigOne != null)
                {
                    IsShowSigOneClose = false;
                }
                IsSignOnePostBack = false;
            }
            
            if (propertyName == nameof(SigTwo))
            {
                if (!IsSignTwoPostBack && SigTwo != null)
                {
                    IsShowSigTwoClose = false;
                }
                IsSignTwoPostBack = false;
            }

            // Saving happens only after loading; otherwise the assignments in OnPageAppearing
            // would re-upload or re-store what was just loaded.
            if (!_IsLoading)
            {
                if (propertyName == nameof(SigOne))
                {
                    if (SigOne != null)
                    {
                        if (_Variables.JobStat == "online")
                        {
                            if (await _Variables.HasNetwork(true))
                            {
                                // Uploads with the code "11" for slot one. TryToUpdateSig reports
                                // failure only through its alert, so the colour and
                                // CurrentSignatureSet below update either way; with no network
                                // nothing happens.
                                await TryToUpdateSig(_Variables.CurrentJobId, "11", SigOne);
                                SigOneBackgroundColor = "Green";
                                _Variables.CurrentSignatureSet = "1";
                            }
                        }
                        else
                        {
                            // Finds a free file name. new_0.jpg is tried, and while the current
                            // name exists the counter builds new_0, new_1 and so on. With new_0
                            // and new_1 present, the checks go new_0, new_0, new_1, new_2, and
                            // new_2.jpg is written.
                            string newFile = _Variables.GetFolderPath() + "new_" + "0" + ".jpg";
                            int newFileSWidth = 0;

                            while (File.Exists(newFile))
                            {
                                newFile = _Variables.GetFolderPath() + "new_" + newFileSWidth + ".jpg";
                                newFileSWidth = newFileSWidth + 1;
                            }

                            File.WriteAllBytes(newFile, SigOne);

                            ArrayList commands = new ArrayList();

                            // Marks the job row with u = 'Y', then stores the new path, empties
                            // the server URL and records today's date as MM-dd-yyyy; both
                            // statements go to ExecuteTrans together, with values quoted by
                            // SqlText.
                            commands.Add("UPDATE jobs SET u = 'Y' WHERE j = " + SqlText(_Variables.CurrentJobId));

                            commands.Add("UPDATE jobs SET sinp = " + SqlText(newFile) + ", siURL = '', sid = '" + DateTime.Now.ToString("MM-dd-yyyy") + "' WHERE j = " + SqlText(_Variables.CurrentJobId));

                            if (commands.Count > 0)
                            {
                                await App.Database.ExecuteTrans(commands);

                                commands = new ArrayList();
                            }
                            SigOneBackgroundColor = "Green";
                            _Variables.CurrentSignatureSet = "1";
                        }
                    }
                }
                else if (propertyName == nameof(SigTwo))
                {
                    // Same flow as slot one, using code "22" and the sinpt/siURLt/sidt columns.
                    if (SigTwo != null)
                    {
                        if (_Variables.JobStat == "online")
                        {
                            if (await _Variables.HasNetwork(true))
                            {
                                await TryToUpdateSig(_Variables.CurrentJobId, "22", SigTwo);
                                SigTwoBackgroundColor = "Green";
                                _Variables.CurrentSignatureSet = "1";
                            }
                        }
                        else
                        {
                            // The existence check keeps this from overwriting any earlier file,
                            // including one written for slot one.
                            string newFile = _Variables.GetFolderPath() + "new_" + "0" + ".jpg";
                            int newFileSWidth = 0;

                            while (File.Exists(newFile))
                            {
                                newFile = _Variables.GetFolderPath() + "new_" + newFileSWidth + ".jpg";
                                newFileSWidth = newFileSWidth + 1;
                            }

                            File.WriteAllBytes(newFile, SigTwo);

                            ArrayList commands = new ArrayList();

                            commands.Add("UPDATE jobs SET u = 'Y' WHERE j = " + SqlText(_Variables.CurrentJobId));

                            commands.Add("UPDATE jobs SET sinpt = " + SqlText(newFile) + ", siURLt = '', sidt = '" + DateTime.Now.ToString("MM-dd-yyyy") + "' WHERE j = " + SqlText(_Variables.CurrentJobId));

                            if (commands.Count > 0)
                            {
                                await App.Database.ExecuteTrans(commands);

                                commands = new ArrayList();
                            }
                            SigTwoBackgroundColor = "Green";
                            _Variables.CurrentSignatureSet = "1";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a single-quoted SQL literal by doubling any embedded quote, so a'b becomes
        /// 'a''b'; null becomes ''.
        /// </summary>
        private static string SqlText(string value)
        {
            return "'" + (value ?? "").Replace("'", "''") + "'";
        }

        /// <summary>
        /// Switches to pad one while keeping the one-visible-panel rule that the cancel and save
        /// handlers also follow.
        /// </summary>
        private void SigOneSelected()
        {
            MainStackIsVisible = false;
            SigOneIsVisible = true;
            SigTwoIsVisible = false;
        }
        private void SigTwoSelected()
        {
            MainStackIsVisible = false;
            SigOneIsVisible = false;
            SigTwoIsVisible = true;
        }

        /// <summary>
        /// Closes the signature screen by popping the top modal page from the app's main page
        /// navigation.
        /// </summary>
        private async Task CancelSig()
        {
            await App.Current.MainPage.Navigation.PopModalAsync();
        }

        /// <summary>
        /// Shows the close control again, then removes signature one from the server (online with
        /// network) or from the local job row (offline). Online, the colour turns Red only when the
        /// delete reply text is non-empty; a null from a failed request, or an empty reply, leaves
        /// it Green. CurrentSignatureSet drops to "0" only when slot two is also Red.
        /// </summary>
        private async Task SignatureOneCleared()
        {
            IsShowSigOneClose = true;
            if (_Variables.JobStat == "online")
            {
                if (await _Variables.HasNetwork(true))
                {
                    if (!string.IsNullOrEmpty(await TryToDeleteSignature("1")))
                    {
                        SigOneBackgroundColor = "Red";
                        if (SigTwoBackgroundColor == "Red")
                        {
                            _Variables.CurrentSignatureSet = "0";
                        }
                    }
                }
            }
            else
            {
                // Offline, the row is marked changed and its path, URL and date columns are
                // emptied; the image file itself stays on disk.
                ArrayList commands = new ArrayList();

                commands.Add("UPDATE jobs SET u = 'Y' WHERE j = " + SqlText(_Variables.CurrentJobId));

                commands.Add("UPDATE jobs SET sinp = '', siURL = '', sid = '' WHERE j = " + SqlText(_Variables.CurrentJobId));

                if (commands.Count > 0)
                {
                    await App.Database.ExecuteTrans(commands);

                    commands = new ArrayList();
                }

                SigOneBackgroundColor = "Red";
                if (SigTwoBackgroundColor == "Red")
                {
                    _Variables.CurrentSignatureSet = "0";
                }
            }
        }
        /// <summary>
        /// Returns to the main panel without touching the signature or the stored data.
        /// </summary>
        private void CancelSigOne()
        {
            MainStackIsVisible = true;
            SigOneIsVisible = false;
            SigTwoIsVisible = false;
        }

        /// <summary>
        /// Mirrors SignatureOneCleared for slot two, sending "2" to the delete service and emptying
        /// the sinpt/siURLt/sidt columns.
        /// </summary>
        private async Task SignatureTwoCleared()
        {
            IsShowSigTwoClose = true;
            if (_Variables.JobStat == "online")
            {
                if (await _Variables.HasNetwork(true))
                {
                    if (!string.IsNullOrEmpty(await TryToDeleteSignature("2")))
                    {
                        SigTwoBackgroundColor = "Red";
                        if (SigOneBackgroundColor == "Red")
                        {
                            _Variables.CurrentSignatureSet = "0";
                        }
                    }
                }
            }
            else
            {
                ArrayList commands = new ArrayList();

                commands.Add("UPDATE jobs SET u = 'Y' WHERE j = " + SqlText(_Variables.CurrentJobId));

                commands.Add("UPDATE jobs SET sinpt = '', siURLt = '', sidt = '' WHERE j = " + SqlText(_Variables.CurrentJobId));

                if (commands.Count > 0)
                {
                    await App.Database.ExecuteTrans(commands);

                    commands = new ArrayList();
                }

                SigTwoBackgroundColor = "Red";
                if (SigOneBackgroundColor == "Red")
                {
                    _Variables.CurrentSignatureSet = "0";
                }
            }
        }
        private void CancelSigTwo()
        {
            MainStackIsVisible = true;
            SigOneIsVisible = false;
            SigTwoIsVisible = false;
        }

        /// <summary>
        /// Returns null after showing an error alert when the fetch throws; OnPageAppearing treats
        /// null as the signal to stop loading.
        /// </summary>
        private async Task<List<jobsig>> TryToGetJobSig()
        {
            try
            {
                return await _Service.GetJobSigAsync();
            }
            catch
            {
                await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.JobSignatureErrorMsg, AppResources.BtnOkay);
                return null;
            }
        }

        /// <summary>
        /// Returns null on any failure without an alert, so a failed download just leaves the
        /// slot's image empty.
        /// </summary>
        private async Task<byte[]> TryToGetByteArray(string url)
        {
            try
            {
                return await _Service.GetByteArrayAsync(url);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Failures only show an alert and are not rethrown, so callers cannot tell whether the
        /// upload succeeded.
        /// </summary>
        private async Task TryToUpdateSig(string jobId, string sigNumber, byte[] sigBytes)
        {
            try
            {
                await _Service.UpdateSigAsync(jobId, sigNumber, sigBytes);
            }
            catch
            {
                await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.UpdateSignatureErrorMsg, AppResources.BtnOkay);
            }
        }

        /// <summary>
        /// Posts userid, uuid (the slot number) and jobid as form data to the deleteSignature
        /// endpoint. On exception it shows an alert and returns null; callers treat any non-empty
        /// result as success.
        /// </summary>
        private async Task<string> TryToDeleteSignature(string uuid)
        {
            try
            {
                Dictionary<string, string> postData = new Dictionary<string, string>();
                postData["userid"] = _Variables.Userid;
                postData["uuid"] = uuid;
                postData["jobid"] = _Variables.CurrentJobId;

                System.Net.Http.HttpResponseMessage results =
                    await _Service.PostAsync(_Variables.GetServerDomain() + "/loginserv.asmx/deleteSignature", new System.Net.Http.FormUrlEncodedContent(postData));
                
                // Strips CR/LF pairs, double quotes and "/g" from the reply text before returning
                // it.
                return (await _Service.GetJsonString(results)).Replace("\r\n", "").Replace("\"", "").Replace("/g", "");
            }
            catch
            {
                await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.DeleteSignatureErrorMsg, AppResources.BtnOkay);
                return null;
            }
        }

        /// <summary>
        /// Only returns to the main panel; signatures are saved in OnPropertyChanged when SigOne or
        /// SigTwo changes, not here.
        /// </summary>
        private async Task SaveSignatureOne()
        {
            MainStackIsVisible = true;
            SigOneIsVisible = false;
            SigTwoIsVisible = false;
        }
    }
}
