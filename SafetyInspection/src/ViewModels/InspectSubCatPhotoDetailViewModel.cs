/*
 * Backs the page for one inspection photo, where the user can change its description, mark it up
 * in an image editor, delete it or back out. The selected Photo comes through the static
 * PassedSelectedItem, which must be set before the page first appears. OnPageAppearing loads the
 * photo's bytes once: from the REST service when JobStat is "online", and from the local file
 * otherwise. Edited bytes arrive through CurrentImage2, which the editor page's save event sets.
 * After the first load, OnPropertyChanged copies CurrentImage2 into CurrentImage and sets
 * ImageEdited. Update and delete branch on JobStat: they either call the server or run SQL through
 * App.Database. On success, update, delete and a confirmed cancel set both reloadPhotos flags and
 * navigate back.
 */
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Platform;
using SafetyInspection.Models;
using SafetyInspection.Services;
using SafetyInspection.Services.Dialogs;
using SafetyInspection.Services.Routing;
using SafetyInspection.Views;
using ObdaRix.Resources;
using Splat;
using System.Collections;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace SafetyInspection.ViewModels
{
    public class InspectSubCatPhotoDetailViewModel : BaseViewModel
    {
        private bool _MainStackIsVisible = true;
        private bool _IsTablet = true;
        private readonly IRestService _Service;
        private readonly IRoutingService _Routing;
        private readonly IVariables _Variables;
        private readonly IDialogService _DialogService;

        /// <summary>
        /// This is static, so every instance shares it and it outlives the page. OnPageAppearing
        /// reads it without a null check. It also caches the loaded bytes in its PhotoBytes, so a
        /// later visit to the same photo skips the download or file read.
        /// </summary>
        public static Photo PassedSelectedItem { get; set; }

        /// <summary>
        /// Created once in the constructor with its save handler attached, then reused for every
        /// edit session. StartEditingPhoto only swaps its ImageSource before pushing it.
        /// </summary>
        private Quararel.Maui.Pages.ImageEditorPage _EditorPage;

        /// <summary>
        /// Guards OnPageAppearing so the photo loads only on the first appearance. It also gates
        /// OnPropertyChanged, so the first CurrentImage assignment does not count as an edit.
        /// CancelInspection clears it again.
        /// </summary>
        private bool _initialLoad = false;

        /// <summary>
        /// Set by OnPropertyChanged when an image change happens after the first load. It decides
        /// whether an update also uploads the image (online) or writes a new local file (offline).
        /// </summary>
        private bool ImageEdited;

        public IAsyncRelayCommand StartEditingPhotoCommand { get; }

        public InspectSubCatPhotoDetailViewModel(
            IRestService service,
            IRoutingService routing
        ) : base(routing)
        {
            // The parameterless XAML constructor passes nulls, so each of these dependencies falls
            // back to the Splat locator. The variables and dialog services always come from the
            // locator.
            _Service = service ?? Locator.Current.GetService<IRestService>();
            _Routing = routing ?? Locator.Current.GetService<IRoutingService>();
            _Variables = Locator.Current.GetService<IVariables>();
            _DialogService = Locator.Current.GetService<IDialogService>();

            EditPhotoCommand = new Command(async () => await EditPhoto());
            UpdateCommand = new Command(async () => await UpdatePhotoDesc());
            DeleteCommand = new Command(async () => await DeleteInspectionPhoto());
            CancelInspectionCommand = new Command(async () => await CancelInspection());

            StartEditingPhotoCommand = new AsyncRelayCommand(StartEditingPhoto);

            // Building the editor page here attaches its save handler once for the life of this
            // view model.
            _EditorPage = CreateEditorPage();

        }

        public InspectSubCatPhotoDetailViewModel() : this(null, null)
        {
            // this is just for the Xaml constructor
        }

        public bool MainStackIsVisible
        {
            get => _MainStackIsVisible;
            set => SetProperty(ref _MainStackIsVisible, value);
        }

        public bool IsTablet
        {
            get => _IsTablet;
            set => SetProperty(ref _IsTablet, value);
        }

        byte[] _CurrentImage;
        public byte[] CurrentImage
        {
            get => _CurrentImage;
            set => SetProperty(ref _CurrentImage, value);
        }

        byte[] _CurrentImage2;
        public byte[] CurrentImage2
        {
            get => _CurrentImage2;
            set => SetProperty(ref _CurrentImage2, value);
        }

        ImageSource _InspPhotoFile = "";
        public ImageSource InspPhotoFile
        {
            get => _InspPhotoFile;
            set => SetProperty(ref _InspPhotoFile, value);
        }

        string _PhotoDesc = "";
        public string PhotoDesc
        {
            get => _PhotoDesc;
            set => SetProperty(ref _PhotoDesc, value);
        }

        public Command EditPhotoCommand { get; }
        public Command UpdateCommand { get; }
        public Command DeleteCommand { get; }
        public Command CancelInspectionCommand { get; }

        bool _EditPhotoIsVisible = false;
        public bool EditPhotoIsVisible
        {
            get => _EditPhotoIsVisible;
            set => SetProperty(ref _EditPhotoIsVisible, value);
        }

        bool _IsUpdateEnabled = true;
        public bool IsUpdateEnabled
        {
            get => _IsUpdateEnabled;
            set => SetProperty(ref _IsUpdateEnabled, value);
        }

        protected override async Task OnPageAppearing()
        {
            if (!_initialLoad)
            {
                IsBusy = true;

                PhotoDesc = PassedSelectedItem.desc;

                // Online, the service fetches the bytes using the photo's file value. Offline, the
                // same value is read as a local path. Either way, the result is cached on
                // PassedSelectedItem.
                if (_Variables.JobStat == "online")
                {
                    if (PassedSelectedItem.PhotoBytes == null)
                        PassedSelectedItem.PhotoBytes = await TryToGetByteArray();
                    CurrentImage = PassedSelectedItem.PhotoBytes;
                }
                else
                {
                    if (PassedSelectedItem.PhotoBytes == null)
                        PassedSelectedItem.PhotoBytes = File.ReadAllBytes(PassedSelectedItem.file);
                    CurrentImage = PassedSelectedItem.PhotoBytes;
                }

                if (_Variables.IsTablet())
                {
                    IsTablet = true;
                }
                else
                {
                    IsTablet = false;
                }

                // The factory opens a fresh MemoryStream each time the source is read, so the
                // image can be loaded again without reusing a consumed stream.
                InspPhotoFile = ImageSource.FromStream(() => new MemoryStream(CurrentImage));

                _initialLoad = true;
                IsBusy = false;
            }
        }

        /// <summary>
        /// Runs on each property change notification. Until _initialLoad is set, nothing else
        /// happens, so loading the first image does not mark it edited. After that, a new
        /// CurrentImage only flags an edit. A new CurrentImage2 is applied: it is copied into
        /// CurrentImage, the displayed source is rebuilt, and the main stack replaces the edit
        /// panel.
        /// </summary>
        protected override async void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            base.OnPropertyChanged(propertyName);

            if (_initialLoad)
            {
                if (propertyName == "CurrentImage")
                {
                    ImageEdited = true;
                }
                else if (propertyName == "CurrentImage2")
                {
                    ImageEdited = true;
                    CurrentImage = CurrentImage2;
                    InspPhotoFile = ImageSource.FromStream(() => new MemoryStream(CurrentImage2));
                    MainStackIsVisible = true;
                    EditPhotoIsVisible = false;
                }
            }
        }

        /// <summary>
        /// While the edit panel is showing, back closes it without a prompt. Otherwise back goes
        /// through the cancel confirmation.
        /// </summary>
        protected override Task OnBackButton(object source)
        {
            if (EditPhotoIsVisible)
                return CancelEditPhoto();
            else
                return CancelInspection();
        }

        private async Task EditPhoto()
        {
            CurrentImage2 = CurrentImage;

            EditPhotoIsVisible = true;
            MainStackIsVisible = false;
        }

        private async Task CancelEditPhoto()
        {
            EditPhotoIsVisible = false;
            MainStackIsVisible = true;
        }

        /// <summary>
        /// Disables the update button and sets busy first. Online, the description post and the
        /// image step run in sequence, and UpdatePhotoFile decides whether to leave the page. A
        /// failed description post only shows an alert and does not stop the image step. Offline,
        /// all statements go to ExecuteTrans as one batch.
        /// </summary>
        private async Task UpdatePhotoDesc()
        {
            IsUpdateEnabled = false;
            IsBusy = true;

            if (_Variables.JobStat == "online")
            {
                await TryToUpdatePicture();
                await UpdatePhotoFile();
            }
            else
            {
                ArrayList lSQL = [];

                // Each offline change updates the current job row together with the photo row in
                // the same transaction.
                lSQL.Add("UPDATE jobs SET u = 'Y' WHERE j = " + _Variables.CurrentJobId);
                lSQL.Add("UPDATE jobpics SET d = " + SqlLiteral(PhotoDesc) + " WHERE r =" + SqlLiteral(PassedSelectedItem.jobRecId));
                if (ImageEdited)
                {
                    // Picks the first free new_N.jpg in the folder. Example with new_0.jpg and
                    // new_1.jpg present: new_0 exists, so i=0 gives new_0 again and i becomes 1.
                    // That exists, so new_1 is tried and i becomes 2. That exists, so new_2 is
                    // tried; it is free, so the edited bytes go to new_2.jpg and the n column is
                    // set to that path.
                    var LocalFilePath = _Variables.GetFolderPath() + "new_0.jpg";
                    var i = 0;
                    while (File.Exists(LocalFilePath))
                    {
                        LocalFilePath = _Variables.GetFolderPath() + "new_" + i + ".jpg";
                        i = i + 1;
                    }
                    File.WriteAllBytes(LocalFilePath, CurrentImage);
                    lSQL.Add("UPDATE jobpics SET n = " + SqlLiteral(LocalFilePath) + " WHERE r =" + SqlLiteral(PassedSelectedItem.jobRecId));
                }

                if (lSQL.Count > 0)
                {
                    await App.Database.ExecuteTrans(lSQL);
                    lSQL = [];
                }

                InspectSubCatDetailViewModel.reloadPhotos = true;
                InspectObservationViewModel.reloadPhotos = true;

                IsBusy = false;
                await Routing.GoBack();
            }
        }

        /// <summary>
        /// Wraps a value in single quotes and doubles any quote inside it, so it's becomes 'it''s'.
        /// Null becomes the empty literal ''.
        /// </summary>
        private static string SqlLiteral(string value)
        {
            return "'" + (value ?? string.Empty).Replace("'", "''") + "'";
        }

        /// <summary>
        /// Uploads only when ImageEdited is set. Otherwise the description post already sent is all
        /// the update does, and the page goes back directly.
        /// </summary>
        private async Task UpdatePhotoFile()
        {
            if (ImageEdited)
            {
                string response = "";
                response = await TryToUpdatePhoto(response);

                // Only the exact reply "ok", in any letter case, counts as success. An empty
                // string from a failed call leaves the user on this page and enables the update again.
                if (response.ToLower() == "ok")
                {
                    InspectSubCatDetailViewModel.reloadPhotos = true;
                    InspectObservationViewModel.reloadPhotos = true;

                    IsBusy = false;
                    await Routing.GoBack();
                }
                else
                {
                    IsBusy = false;
                    IsUpdateEnabled = true;

                    // if so we popup a box
                    // remember ios to android the exclamation EVERWHERE has to match!
                    int startPos = response.IndexOf("!");
                    // A failure reply may carry a message between '!' and '*'. For "x!Upgrade
                    // needed*", startPos is 1 and endPos is 16, so Substring(2, 14) yields
                    // "Upgrade needed". That text is shown in an upgrade prompt, which pushes
                    // InAppUpgradePage if accepted. A reply without both markers in that order
                    // shows nothing more.
                    int endPos = response.IndexOf("*");
                    if (startPos > -1 && endPos > startPos)
                    {
                        if (await Application.Current.MainPage.DisplayAlert(AppResources.UpgradeFullVersionTitle + "?",
                               response.Substring(startPos + 1, endPos - startPos - 1),
                               AppResources.BtnUpgrade,
                               AppResources.BtnCancel)) await Application.Current.MainPage.Navigation.PushAsync(new InAppUpgradePage());
                    }
                }
            }
            else
            {
                InspectSubCatDetailViewModel.reloadPhotos = true;
                InspectObservationViewModel.reloadPhotos = true;

                IsBusy = false;
                await Routing.GoBack();
            }
        }

        private async Task DeleteInspectionPhoto()
        {
            // Nothing happens unless the user confirms.
            if (await Application.Current.MainPage.DisplayAlert(AppResources.DeletePhotoConfirmTitle,
                                                                 AppResources.DeletePhotoConfirmMsg,
                                                                 AppResources.BtnDeletePhoto,
                                                                 AppResources.BtnCancel))
            {
                IsBusy = true;

                // Online, the delete counts as done when the cleaned-up reply body is not empty.
                // An empty body only clears busy and keeps the page open.
                if (_Variables.JobStat == "online")
                {
                    var parameters = new Dictionary<string, string>
                    {
                        ["userid"] = _Variables.Userid,
                        ["uuid"] = _Variables.UUID,
                        ["picRecId"] = PassedSelectedItem.jobRecId
                    };

                    // A null response means the error was already shown. The method clears
                    // IsBusy and returns.
                    HttpResponseMessage response = await TryToDeletePicture(parameters);
                    if (response == null)
                    {
                        IsBusy = false;
                        return;
                    }

                    var incidentJsonString = await TryToGetJsonString(response);
                    if (incidentJsonString != "")
                    {
                        InspectSubCatDetailViewModel.reloadPhotos = true;
                        InspectObservationViewModel.reloadPhotos = true;

                        IsBusy = false;
                        await Routing.GoBack();
                    }
                    else
                    {
                        IsBusy = false;
                    }
                }
                else
                {
                    ArrayList lSQL = [];

                    lSQL.Add("UPDATE jobs SET u = 'Y' WHERE j = " + _Variables.CurrentJobId);
                    // Offline, the photo row gets del = 1 instead of being removed, alongside the
                    // same job-row update that offline edits use.
                    lSQL.Add("UPDATE jobpics SET del = 1 WHERE r = " + SqlLiteral(PassedSelectedItem.jobRecId));

                    if (lSQL.Count > 0)
                    {
                        await App.Database.ExecuteTrans(lSQL);
                        lSQL = [];
                    }

                    InspectSubCatDetailViewModel.reloadPhotos = true;
                    InspectObservationViewModel.reloadPhotos = true;

                    IsBusy = false;
                    await Routing.GoBack();
                }
            }
        }

        private async Task CancelInspection()
        {
            if (await Application.Current.MainPage.DisplayAlert(AppResources.InspectionAlertTitle,
                                                                  AppResources.BtnCancelQuest,
                                                                  AppResources.BtnOkay,
                                                                  AppResources.BtnNo))
            {
                // Nothing is saved. Clearing _initialLoad makes the next appearance reload from
                // PassedSelectedItem.
                _initialLoad = false;
                InspectSubCatDetailViewModel.reloadPhotos = true;
                InspectObservationViewModel.reloadPhotos = true;

                IsBusy = false;
                await Routing.GoBack();
            }
        }


        /// <summary>
        /// Sends only the description as a form post and does not read the reply. Any exception
        /// becomes an alert, so the caller carries on.
        /// </summary>
        private async Task TryToUpdatePicture()
        {
            try
            {
                var parameters = new Dictionary<string, string>();
                parameters["userid"] = _Variables.Userid;
                parameters["uuid"] = _Variables.UUID;
                parameters["picRecId"] = PassedSelectedItem.jobRecId;
                parameters["desc"] = PhotoDesc;

                using (HttpClient client = new HttpClient())
                {
                    await client.PostAsync(_Variables.GetServerDomain() + "/loginserv.asmx/updatePicture",
                        new FormUrlEncodedContent(parameters));
                }
            }
            catch
            {
                await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.UpdatePictureErrorMsg, AppResources.BtnOkay);
            }
        }

        /// <summary>
        /// Returns the service's reply text. If the call throws, it shows an alert and returns an
        /// empty string.
        /// </summary>
        private async Task<string> TryToUpdatePhoto(string response)
        {
            try
            {
                return await _Service.UpdatePhotoAsync(_Variables.CurrentJobId, PassedSelectedItem.s, PassedSelectedItem.jobRecId, PhotoDesc, CurrentImage, PassedSelectedItem.ii);

            }
            catch
            {
                await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.UpdatePhotoSubCatViewErrorMsg, AppResources.BtnOkay);
                return string.Empty;
            }
        }

        /// <summary>
        /// Wraps the delete post so that a thrown exception becomes an alert and a null result.
        /// </summary>
        private async Task<HttpResponseMessage> TryToDeletePicture(Dictionary<string, string> parameters)
        {
            try
            {
                return await _Service.PostAsync(_Variables.GetServerDomain() + "/loginserv.asmx/deletePicture",
                new FormUrlEncodedContent(parameters));
            }
            catch
            {
                await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.DeletePictureErrorMsg, AppResources.BtnOkay);
                return null;
            }
        }

        /// <summary>
        /// Strips CRLF pairs, double quotes and every "/g" sequence from the body, so "\"ok\"\r\n"
        /// becomes ok. Any exception yields null without an alert.
        /// </summary>
        private async Task<string> TryToGetJsonString(HttpResponseMessage response)
        {
            try
            {
                var jsonString = await _Service.GetJsonString(response);
                return jsonString.Replace("\r\n", "").Replace("\"", "").Replace("/g", "");
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Fetches the photo through the service using PassedSelectedItem.file. On failure it shows
        /// an alert and returns null, which OnPageAppearing stores as the photo's bytes.
        /// </summary>
        private async Task<byte[]> TryToGetByteArray()
        {
            try
            {
                return await _Service.GetByteArrayAsync(PassedSelectedItem.file);
            }
            catch
            {
                await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.ByteArrayPhotoErrorMsg, AppResources.BtnOkay);
                return null;

            }
        }

        #region Editing stuff

        private Quararel.Maui.Pages.ImageEditorPage CreateEditorPage()
        {
            var editorPage = new Quararel.Maui.Pages.ImageEditorPage();
            editorPage.ImageEditorSave += EditorPage_ImageEditorSave;
            return editorPage;
        }


        /// <summary>
        /// Raised by the editor page when the user saves. Assigning CurrentImage2 goes through
        /// OnPropertyChanged, which applies the edit and switches back to the main stack. The
        /// temporary file is removed once read. The editor page is popped whether or not the file
        /// existed.
        /// </summary>
        private void EditorPage_ImageEditorSave(object sender, Quararel.Maui.Pages.ImageEditorSaveEventArgs e)
        {
            // The edited image is stored at the path provided in e.Location
            // Load the image bytes
            if (File.Exists(e.Location))
            {
                CurrentImage2 = File.ReadAllBytes(e.Location);

                // Delete the temporary file
                DeleteTemporaryFile(e.Location);
            }

            // Close the photo editor and reload the main page
            ClosePhotoEditor();
        }

        /// <summary>
        /// Runs the pop on the main thread. Any exception from PopAsync is swallowed, so navigation
        /// never makes the save handler throw.
        /// </summary>
        private void ClosePhotoEditor()
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await Shell.Current.Navigation.PopAsync();
                }
                catch
                {
                    // Handle any exceptions if the popup fails
                }
            });
        }

        /// <summary>
        /// Best-effort delete: a missing file or a failed delete is silently ignored.
        /// </summary>
        private void DeleteTemporaryFile(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return;
            }

            try
            {
                File.Delete(filePath);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns a task that finishes only after the main-thread work does. The
        /// TaskCompletionSource bridges BeginInvokeOnMainThread, which returns no task. So the
        /// AsyncRelayCommand sees a refused permission or a failed navigation as a faulted task.
        /// </summary>
        private Task StartEditingPhoto()
        {
            var tcs = new TaskCompletionSource<object>();

            // this forsome reason crashed on iphone and seemed to be related to lauching the page
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                // On iOS, write permission is requested first. If it is not granted, the task
                // faults with a message and the editor never opens.
                if (DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    var writeStatus = await Permissions.RequestAsync<Permissions.StorageWrite>();
                    if (writeStatus != PermissionStatus.Granted)
                    {
                        tcs.SetException(new Exception("Write permission is required so we can save your edited images to your library."));
                        return;
                    }
                }

                try
                {
                    // The editor starts from CurrentImage, which already holds any earlier edit
                    // because each CurrentImage2 change is copied into it.
                    _EditorPage.ImageSource = Microsoft.Maui.Controls.ImageSource.FromStream(() => new MemoryStream(CurrentImage));
                    await Shell.Current.Navigation.PushAsync(_EditorPage);
                    tcs.SetResult(null);
                }
                catch (Exception ex)
                { 
                    tcs.SetException(ex);
                }
            });

            return tcs.Task;
        }

        #endregion
    }
}
