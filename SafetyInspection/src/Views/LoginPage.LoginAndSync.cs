/*
 * Handles what the login page does once credentials are submitted, and the upload of one locally
 * stored job during sync. SendLoginStepOne posts the credentials and then branches on status text
 * in the returned UUID, as ProcessUserAfterLogin does for a user obtained elsewhere: failures show
 * an alert and clear fields in the shared _Variables object, success fills that object and reveals
 * the logged-in controls. LoadMasterAccounts fills the account picker once and can switch the
 * active account, which starts the default database download. A sync runs SyncInspectionCommand,
 * then CheckAppModeSetting, then LoadJobToSync, which posts one UpdateJob built from the selected
 * local job and passes the returned id to LoadJobRPsToSync. _Syncing guards against overlapping
 * syncs, and _SyncLog collects "<br/>"-separated progress text that SendSynclogHttp can submit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Newtonsoft.Json;
using SafetyInspection.Models;
using ObdaRix.Models;
using ObdaRix.Resources;
using Quararel.Maui.Events;
using Quararel.Maui.Models;

namespace SafetyInspection.Views
{
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// The UUID field carries the outcome: a null user means an unknown account, the texts
        /// "Invalid UUID", "Account On Hold" and "Expired" select the failure branches, and any
        /// other value counts as a successful login. IsShowBusy is set here and cleared after
        /// whichever branch runs.
        /// </summary>
        private async Task ProcessUserAfterLogin(InspUser user)
        {
            IsShowBusy = true;

            // Check that correct username and password where enetered
            if (user == null)
            {
                await _DialogService.DisplayAlert(AppResources.InvalidAccountAlertTitle, AppResources.InvalidAccountAlertMsg, AppResources.BtnOkay);
            }
            else if (user.UUID == "Invalid UUID")
            {
                await _DialogService.DisplayAlert(AppResources.LoginFailedAlertTitle, AppResources.LoginFailedAlertMsg, AppResources.BtnOkay);

                // Reset variables
                _Variables.UUID = "xxxxxx";
                // Invalid and expired logins clear only the identity fields and Auth; the job,
                // company and account fields keep their values.
                _Variables.Userid = "0";
                _Variables.UserType = "f";
                _Variables.Auth = 0;
            }
            else if (user.UUID == "Account On Hold")
            {
                await _DialogService.DisplayAlert(AppResources.AccountHoldAlertTitle, AppResources.AccountHoldAlertMsg, AppResources.BtnOkay);

                // Reset variables
                _Variables.UUID = "";
                // An account on hold clears the whole session, sets AppMode to "F" and turns the
                // photo gallery off.
                _Variables.Userid = "0";
                _Variables.UserType = "";
                _Variables.UsersEmail = "";
                _Variables.UsersLogin = "";
                _Variables.PassCode = "";
                _Variables.AccountID = 0;
                _Variables.IsFree = true;
                _Variables.CurrentJobId = "0";
                _Variables.CurrentJobName = "";
                _Variables.CurrentCompany = "";
                _Variables.CurrentLocation = "";
                _Variables.CurrentJobMode = "";
                _Variables.CurrentJobType = 1;
                _Variables.PerpetualJob = "";
                _Variables.DueDate = "";
                _Variables.AppMode = "F";
                _Variables.PhotoGalleryEnabled = false;
            }
            else if (user.UUID == "Expired")
            {
                await _DialogService.DisplayAlert(AppResources.ExpiredAccountAlertTitle, AppResources.ExpiredAlertMsg, AppResources.BtnOkay);

                // Reset variables
                _Variables.UUID = "xxxxxx";
                _Variables.Userid = "0";
                _Variables.UserType = "f";
                _Variables.Auth = 0;
            }
            else
            {
                // The photo-control flag is fetched first because
                // LoadVariablesAfterSuccessfulLogin takes it as an argument; if the request
                // throws, the flag is false and the login still goes on.
                bool isPhotoControlled = await TryGetPhotoControlFlagAsync();
                // This stores the user, the entered email and password, the flag and the session
                // token. Later steps read Userid, UsersEmail and UsersName back from _Variables,
                // so this call must come before the crash-reporting call.
                _Variables.LoadVariablesAfterSuccessfulLogin(user, EmailEntry.Text, PasswordEntry.Text, isPhotoControlled, user.SessionToken);

                // Preselects the download type whose Value is "1"; if no entry matches, the
                // selection is null.
                SelectedDownloadType = DownloadType.FirstOrDefault(x => x.Value == "1");

                // Check to see if an account user, since they DO NOT have a database account id
                if (int.Parse(user.AccountId) == 0)
                {
                    // AccountId must parse as an integer, or int.Parse throws and the rest of this
                    // branch does not run. "0" hides the download type choice and any other
                    // number, such as "42", shows it.
                    DownloadTypeStack.IsVisible = false;
                }
                else
                {
                    DownloadTypeStack.IsVisible = true;
                }

                // This method labels the user by the returned Name, whereas SendLoginStepOne uses
                // the entered email.
                LoggedInAsLbl.Text = AppResources.LblLoggedInAs + ": " + user.Name;

                // Disable logout button for IsValvoToEHS
                LogoutLbl.IsVisible = !_Variables.IsValvoToEHS;

                // The delete-account button is hidden only when SelectedApp equals the integer
                // value of Apps.Unified.
                deleteAccountBtn.IsVisible = _Variables.SelectedApp != Apps.Unified.GetInt();

                LoginAssistanceLabel.IsVisible = false;
                CreateAccountLabel.IsVisible = false;
                OnlineOfflineStack.IsVisible = true;

                _CrashReporting.AddUserInfo(_Variables.Userid, _Variables.UsersEmail, _Variables.UsersName);

                await _DialogService.DisplayAlert(AppResources.LoginSuccessAlertTitle, AppResources.LoginSuccessAlertMsg, AppResources.BtnOkay);

                // Add default download
                if (await DisplayAlert(AppResources.DownloadDefaultAlertTitle, AppResources.DownloadDefaultAlertMsg, AppResources.BtnDownload, AppResources.BtnCancel))
                {
                    // If the user accepts, the page switches to its download view before the
                    // download starts: the Account and Sync buttons turn white and their layouts
                    // are hidden, and the Download button is greyed and its layout shown.
                    AccountBtn.Background = Colors.White;
                    LoginStackLayout.IsVisible = false;

                    DownloadBtn.Background = Color.FromArgb("#C9C9C9");
                    DownloadLayout.IsVisible = true;

                    SyncBtn.Background = Colors.White;
                    SyncLayout.IsVisible = false;

                    await DownloadDefaultDatabases();
                }

                
                await ((AppShell)Shell.Current).GetMenuHttp();
            }

            IsShowBusy = false;

            // The menu is reloaded on every path, including the failure branches.
            await ((AppShell)Shell.Current).GetMenuHttp();
        }

        /// <summary>
        /// Posts the username, password and a device-tagged key to getuseruuid and reads the reply
        /// as a list of users, using only the first entry. Its branches match
        /// ProcessUserAfterLogin, with an extra "Expired Account" status and more steps after a
        /// success. Every path that does not throw returns "0".
        /// </summary>
        private async Task<string> SendLoginStepOne()
        {
            IsShowBusy = true;

            Dictionary<string, string> svParams = new Dictionary<string, string>();
            svParams["username"] = EmailEntry.Text;
            svParams["password"] = PasswordEntry.Text;
            // The key joins a fixed prefix, the platform name, the app version and the device
            // model with "~", for example prefix~Android~version~model.
            svParams["syskey"] = "YOUR_SYSKEY~" + DeviceInfo.Platform.ToString() + "~" + Variables.AppVer + "~" + DeviceInfo.Model;

            string uri = _Variables.GetServerDomain() + "/loginserv.asmx/getuseruuid";
            string jsonObj = await _RestService.PostWebServiceAsync(uri, svParams);
            // A null or empty reply is not deserialized and is handled like an invalid account.
            List<InspUser> userObj = string.IsNullOrWhiteSpace(jsonObj) ? null : JsonConvert.DeserializeObject<List<InspUser>>(jsonObj);

            jsonObj = jsonObj?.Replace("/g", "");

            // Check that correct username and password where enetered
            if (userObj == null || userObj.Count == 0)
            {
                // An empty list is handled the same way as a null reply.
                await _DialogService.DisplayAlert(AppResources.InvalidAccountAlertTitle, AppResources.InvalidAccountAlertMsg, AppResources.BtnOkay);
            }
            else if (userObj[0].UUID == "Invalid UUID")
            {
                await _DialogService.DisplayAlert(AppResources.LoginFailedAlertTitle, AppResources.LoginFailedAlertMsg, AppResources.BtnOkay);

                // Reset variables
                _Variables.UUID = "xxxxxx";
                _Variables.Userid = "0";
                _Variables.UserType = "f";
            }
            else if (userObj[0].UUID == "Account On Hold")
            {
                await _DialogService.DisplayAlert(AppResources.AccountHoldAlertTitle, AppResources.AccountHoldAlertMsg, AppResources.BtnOkay);

                // Reset variables
                _Variables.UUID = "";
                _Variables.Userid = "0";
                _Variables.UserType = "";
                _Variables.UsersEmail = "";
                _Variables.UsersLogin = "";
                _Variables.UsersHistoryUrl = "";
                _Variables.PassCode = "";
                _Variables.AccountID = 0;
                _Variables.IsFree = true;
                _Variables.CurrentJobId = "0";
                _Variables.CurrentJobName = "";
                _Variables.CurrentCompany = "";
                _Variables.CurrentLocation = "";
                _Variables.CurrentJobMode = "";
                _Variables.CurrentJobType = 1;
                _Variables.PerpetualJob = "";
                _Variables.DueDate = "";
                _Variables.AppMode = "F";
                _Variables.PhotoGalleryEnabled = false;
            }
            else if (userObj[0].UUID == "Expired")
            {
                await _DialogService.DisplayAlert(AppResources.ExpiredAccountAlertTitle, AppResources.ExpiredAlertMsg, AppResources.BtnOkay);

                // Reset variables
                _Variables.UUID = "xxxxxx";
                _Variables.Userid = "0";
                _Variables.UserType = "f";
            }
            else if (userObj[0].UUID == "Expired Account")
            {
                // "Expired Account" has its own message but resets the same identity fields as
                // "Expired".
                await _DialogService.DisplayAlert(AppResources.ExpiredAccountAlertTitle, AppResources.ExpiredAccountAlertMsg, AppResources.BtnOkay);

                // Reset variables
                _Variables.UUID = "xxxxxx";
                _Variables.Userid = "0";
                _Variables.UserType = "f";
            }
            else
            {
                bool isPhotoControlled = await TryGetPhotoControlFlagAsync();
                // The first list entry supplies both the user and its session token.
                _Variables.LoadVariablesAfterSuccessfulLogin(userObj[0], EmailEntry.Text, PasswordEntry.Text, isPhotoControlled, userObj[0].SessionToken);
                SelectedDownloadType = DownloadType.FirstOrDefault(x => x.Value == "1");

                // Check to see if an account user, since they DO NOT have a database account id
                if (int.Parse(userObj[0].AccountId) == 0)
                {
                    DownloadTypeStack.IsVisible = false;
                }
                else
                {
                    DownloadTypeStack.IsVisible = true;
                }

                // The label shows the email as typed in the entry field.
                LoggedInAsLbl.Text = AppResources.LblLoggedInAs + ": " + EmailEntry.Text;

                // Disable logout button for IsValvoToEHS
                LogoutLbl.IsVisible = !_Variables.IsValvoToEHS;

                deleteAccountBtn.IsVisible = _Variables.SelectedApp != Apps.Unified.GetInt();

                LoginAssistanceLabel.IsVisible = false;
                CreateAccountLabel.IsVisible = false;
                OnlineOfflineStack.IsVisible = true;

                _CrashReporting.AddUserInfo(_Variables.Userid, _Variables.UsersEmail, _Variables.UsersName);

                await _DialogService.DisplayAlert(AppResources.LoginSuccessAlertTitle, AppResources.LoginSuccessAlertMsg, AppResources.BtnOkay);

                // Add default download
                if (await DisplayAlert(AppResources.DownloadDefaultAlertTitle, AppResources.DownloadDefaultAlertMsg, AppResources.BtnDownload, AppResources.BtnCancel))
                {
                    AccountBtn.Background = Colors.White;
                    LoginStackLayout.IsVisible = false;

                    DownloadBtn.Background = Color.FromArgb("#C9C9C9");
                    DownloadLayout.IsVisible = true;

                    SyncBtn.Background = Colors.White;
                    SyncLayout.IsVisible = false;

                    await DownloadDefaultDatabases();
                }

                // After the optional download, the app's main page is cast to AppShell and
                // switched to its first tab.
                AppShell appShell = (AppShell)Application.Current.MainPage;
                appShell.SwitchtoTab(0);

                // The SSO button is shown only outside the combined app.
                SsoLoginButton.IsVisible = !AppShell.CurrentInstance.IsCombinedApp;

                // If mode B account and not the combined app
                if (userObj[0].Mode == "B" && !AppShell.CurrentInstance.IsCombinedApp)
                {
                    MasterAccountStack.IsVisible = false;
                    FreeAccountStack.IsVisible = true;
                    this.AppModeLbl.Text = AppResources.LblAppModeFree;
                }
                else
                {
                    this.AppModeLbl.Text = AppResources.LblAppModeFull;
                    FreeAccountStack.IsVisible = false;
                    await LoadMasterAccounts();
                }

                await ((AppShell)Shell.Current).GetMenuHttp();
            }

            IsShowBusy = false;
            return "0";
        }

        /// <summary>
        /// MasterAccounts acts as a cache. If it already holds entries, the stack is shown and no
        /// request is made, so new data is fetched only after the collection has been emptied.
        /// </summary>
        private async Task LoadMasterAccounts()
        {
            if (MasterAccounts.Count > 0)
            {
                MasterAccountStack.IsVisible = true;
                return;
            }

            Dictionary<string, string> svParams = new Dictionary<string, string>();
            svParams["uuid"] = _Variables.UUID;
            svParams["userid"] = _Variables.Userid;
            svParams["syskey"] = "YOUR_SYSKEY";

            // The picker title is set before the request, so it is in place even when the reply is
            // empty.
            MasterAccountsTitle = "Selected Account";
            using (HttpClient http = new HttpClient())
            {
                string uri = _Variables.GetServerDomain() + "/loginserv.asmx/GetMasterUserAccounts";
                string jsonObj = await _RestService.PostWebServiceAsync(uri, svParams);

                // Ampersands come back HTML-escaped and are unescaped before parsing. A null or
                // empty reply skips this step and is treated as an empty list.
                if (!string.IsNullOrWhiteSpace(jsonObj))
                {
                    if (jsonObj.Contains("&amp;"))
                    {
                        jsonObj = jsonObj.Replace("&amp;", "&");
                    }
                }

                // A null or empty reply becomes an empty list, so the loop is skipped and the
                // stack is hidden below.
                List<MasterAccount> masterAccountsObj = (string.IsNullOrWhiteSpace(jsonObj) ? null : JsonConvert.DeserializeObject<List<MasterAccount>>(jsonObj)) ?? new List<MasterAccount>();

                foreach (MasterAccount item in masterAccountsObj)
                {
                    DropDownListItem ddlItem = new DropDownListItem();
                    ddlItem.Value = item.accountId;

                    // Both branches show the account name. Only an active ("Y") entry can change
                    // the current account. Its accountId must parse as an integer, otherwise
                    // int.Parse throws.
                    if (item.active == "Y")
                    {
                        ddlItem.Text = item.name;

                        // Check to see if the current account is different to the previous account.
                        if (int.Parse(item.accountId) != _Variables.AccountID)
                        {
                            _Variables.AccountID = int.Parse(item.accountId);

                            _Variables.CurrentJobId = "";

                            AccountBtn.Background = Colors.White;
                            LoginStackLayout.IsVisible = false;

                            DownloadBtn.Background = Color.FromArgb("#C9C9C9");
                            DownloadLayout.IsVisible = true;

                            SyncBtn.Background = Colors.White;
                            SyncLayout.IsVisible = false;

                            SelectedDownloadType = DownloadType.FirstOrDefault(x => x.Value == "1");

                            await DownloadDefaultDatabases();
                        }
                    }
                    else
                    {
                        ddlItem.Text = item.name;
                    }

                    ddlItem.Color = Color.FromArgb("#fff");
                    MasterAccounts.Add(ddlItem);
                }

                // The selection is matched by comparing AccountID as a string; for example
                // AccountID 12 selects the entry whose Value is "12", and if none matches the
                // selection is null.
                SelectedMasterAccount = MasterAccounts.FirstOrDefault(x => x.Value == _Variables.AccountID.ToString());

                if (masterAccountsObj.Count > 0)
                {
                    MasterAccountStack.IsVisible = true;
                }
                else
                {
                    MasterAccountStack.IsVisible = false;
                }
            }
        }

        /// <summary>
        /// Sends the selected master account's Value to UpdateMasterUserAccount and does not read
        /// the reply. SelectedMasterAccount must be non-null when this runs.
        /// </summary>
        private async Task UpdateMasterAccount()
        {
            Dictionary<string, string> svParams = new Dictionary<string, string>();
            svParams["uuid"] = _Variables.UUID;
            svParams["userid"] = _Variables.Userid;
            svParams["syskey"] = "YOUR_SYSKEY";
            svParams["accountid"] = SelectedMasterAccount.Value;

            using (HttpClient http = new HttpClient())
            {
                string uri = _Variables.GetServerDomain() + "/loginserv.asmx/UpdateMasterUserAccount";
                string jsonObj = await _RestService.PostWebServiceAsync(uri, svParams);
            }
        }

        /// <summary>
        /// Any exception from the photo-control request is caught and turned into false, so a
        /// failed lookup never stops a login.
        /// </summary>
        private async Task<bool> TryGetPhotoControlFlagAsync()
        {
            try
            {
                return await _RestService.GetPhotoControlFlagAsync();
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Both in-progress checks run before IsShowBusy is set, so a refused start leaves the busy
        /// indicator as it was. A value of 1 in either the default-download flag or the
        /// inspections-download flag blocks a new start.
        /// </summary>
        private async void DownloadDefaultCommand(object sender, EventArgs e)
        {
            try
            {
                // Check to see if currently downloading
                if (_DownloadDefaultStarted == 1)
                {
                    await _DialogService.DisplayAlert(AppResources.NotificationAlertTitle,
                                               AppResources.DownloadDefaultStartedMsg,
                                               AppResources.BtnOkay);
                    return;
                }

                // Check to see if currently downloading
                if (_DownloadInspectionsStarted == 1)
                {
                    await _DialogService.DisplayAlert(AppResources.NotificationAlertTitle,
                                               AppResources.DownloadInspectionsStartedMsg,
                                               AppResources.BtnOkay);
                    return;
                }

                IsShowBusy = true;

                await _DialogService.DisplayAlert(AppResources.NotificationAlertTitle, AppResources.DownloadDefaultInitiatedMsg, AppResources.BtnOkay);

                // The progress label starts at 0% before the download reports any progress.
                DefaultDownloadStatusOneLbl = AppResources.LblDefaultDownloadStatusOne + ": 0%";
                DefaultDownloadStatusTwoLbl = AppResources.LblDefaultDownloadStatusTwo;
                // This blocks the calling thread for 100 ms before the download begins.
                Thread.Sleep(100);

                await DownloadDefaultDatabases();

                IsShowBusy = false;
            }
            catch
            {
                // Any exception from the download shows a generic error and clears the busy
                // indicator.
                await _DialogService.DisplayAlert(AppResources.NotificationAlertTitle, AppResources.DownloadDefaultErrorMsg, AppResources.BtnOkay);

                IsShowBusy = false;
            }
        }

        /// <summary>
        /// The sync controls are revealed even if the selection is null; JobToSync changes only
        /// when an item is selected.
        /// </summary>
        private async void JobsToSync_ItemSelected(object sender, ItemSelectedEventArgs e)
        {
            SyncStack.IsVisible = true;
            if (SelectedJobToSync != null)
            {
                JobToSync = SelectedJobToSync.Value;
            }
        }

        /// <summary>
        /// Runs only when HasNetwork returns true. A non-empty _SyncLog is posted together with the
        /// user id and JobToSync, and an empty log shows an error instead. The method always
        /// returns an empty string.
        /// </summary>
        private async Task<string> SendSynclogHttp()
        {
            if (await _Variables.HasNetwork(true))
            {
                if (_SyncLog != "")
                {
                    Dictionary<string, string> svParams = new Dictionary<string, string>();
                    svParams["userid"] = _Variables.Userid;
                    svParams["jobid"] = JobToSync;
                    // The log holds "<br/>" separators added during sync, so it is HTML-encoded
                    // before it is sent as a form value.
                    svParams["errorMessage"] = System.Web.HttpUtility.HtmlEncode(_SyncLog);

                    string uri = _Variables.GetSyncDomain() + "/loginserv.asmx/SubmitSyncError";
                    string jsonObj = await _RestService.PostWebServiceAsync(uri, svParams);

                    await DisplayAlert(AppResources.SynclogSuccessAlertTitle, AppResources.SynclogSuccessAlertMsg, AppResources.BtnOkay, AppResources.BtnCancel);
                }
                else
                {
                    await DisplayAlert(AppResources.ErrorAlertTitle, AppResources.SynclogErrorMsg, AppResources.BtnOkay, AppResources.BtnCancel);
                }
            }

            return "";
        }

        /// <summary>
        /// Rebuilds JobsToSync from local job rows whose u column equals "Y". Each item takes its
        /// Value from j, its DescriptionText from n and its Text from cn.
        /// </summary>
        private async Task LoadJobsToSync()
        {
            JobsToSync.Clear();

            SafetyInspection.Models.Database db = App.Database;
            string query = "SELECT * FROM jobs WHERE u = ?";
            List<jobs> a;
            // The string array is passed as object[] to fill the single "?" placeholder in the
            // query.
            object[] parameters = new string[] { "Y" };
            a = await db.QueryJobsTable(query, parameters);

            if (a.Count > 0)
            {
                foreach (var item in a)
                {
                    DropDownListItem ddlItem = new DropDownListItem();
                    ddlItem.Value = item.j.ToString();
                    ddlItem.DescriptionText = item.n;
                    ddlItem.Text = item.cn;
                    ddlItem.Color = Color.FromArgb("#fff");
                    JobsToSync.Add(ddlItem);
                }
            }

            // Preselects the entry whose Value is "0", if one exists, and hides the sync stack
            // until the user picks a job.
            SelectedJobToSync = JobsToSync.FirstOrDefault(x => x.Value == "0");

            SyncStack.IsVisible = false;
        }
        /// <summary>
        /// _Syncing set to 0 means no sync is running; any other value shows a wait message instead
        /// of starting a new sync. The setting name "OfflineMode" is what the server checks.
        /// </summary>
        private async void SyncInspectionCommand(object sender, EventArgs e)
        {
            try
            {
                if (await _Variables.HasNetwork(true))
                {
                    if (_Syncing == 0)
                    {
                        await CheckAppModeSetting("OfflineMode");
                    }
                    else
                    {
                        await _DialogService.DisplayAlert(AppResources.NotificationAlertTitle, AppResources.SyncInspectionWaitingMsg, AppResources.BtnOkay);
                    }
                }
            }
            catch
            {
                // On any exception, _Syncing and the busy indicator are reset so a new sync can be
                // started.
                _DialogService.DisplayAlert(AppResources.NotificationAlertTitle, AppResources.SyncInspectionErrorMsg, AppResources.BtnOkay);
                _Syncing = 0;
                IsShowBusy = false;
            }
        }
        /// <summary>
        /// The server reply must equal "Valid" once CRLFs are removed; any other reply opens
        /// InAppUpgradePage. Only TaskCanceledException is caught here. Other exceptions reach the
        /// catch in SyncInspectionCommand.
        /// </summary>
        private async Task CheckAppModeSetting(string setting)
        {
            IsShowBusy = true;

            try
            {
                Dictionary<string, string> svParams = new Dictionary<string, string>();
                svParams["uuid"] = _Variables.UUID;
                svParams["userid"] = _Variables.Userid;
                svParams["syskey"] = "YOUR_SYSKEY";
                svParams["setting"] = setting;

                string uri = _Variables.GetServerDomain() + "/loginserv.asmx/CheckAppModeSetting";
                string jsonObj = await _RestService.PostWebServiceAsync(uri, svParams);
                // A null reply throws a NullReferenceException here, which is passed on to the
                // caller.
                jsonObj = jsonObj.Replace("\r\n", "");

                if (jsonObj == "Valid")
                {
                    // The selected job's Value must parse as an integer. 0 shows a warning, and
                    // any other value, positive or negative, starts the sync.
                    if (int.Parse(SelectedJobToSync.Value) != 0)
                    {
                        SyncInspectionStatusOneLbl = AppResources.LblStartingSync;

                        _SyncLog = "";
                        // The log starts with the status text, followed by the user id, job id and
                        // job name, each after a "<br/>".
                        _SyncLog = SyncInspectionStatusOneLbl;
                        _SyncLog += "<br/>UserId: " + _Variables.Userid;
                        _SyncLog += "<br/>JobId: " + SelectedJobToSync.Value;
                        _SyncLog += "<br/>Job: " + SelectedJobToSync.Text;
                        // _Syncing is set before the upload begins. The failure paths in this file
                        // set it back to 0.
                        _Syncing = 1;

                        await LoadJobToSync();
                    }
                    else
                    {
                        await _DialogService.DisplayAlert(AppResources.NotificationAlertTitle, AppResources.AppModeSettingWarningMsg, AppResources.BtnOkay);
                    }
                }
                else
                {
                    await Application.Current.MainPage.Navigation.PushAsync(new InAppUpgradePage());
                }

                IsShowBusy = false;
            }
            catch (TaskCanceledException)
            {
                _Syncing = 0;
                IsShowBusy = false;
            }
        }

        /// <summary>
        /// Reads the local rows whose j matches the selected job and copies them into a single
        /// UpdateJob. With several rows, each overwrites jobObj and the last one wins. With none,
        /// jobObj keeps its defaults and perpetual stays "N".
        /// </summary>
        private async Task LoadJobToSync()
        {
            string perpetual = "N";

            SyncInspectionStatusOneLbl = AppResources.LblGettingDetailData;

            SafetyInspection.Models.Database db = App.Database;
            string query = "SELECT * FROM jobs WHERE j = ?";
            List<jobs> a = await db.QueryJobsTable(query, new string[] { SelectedJobToSync.Value } );

            _SyncLog += "<br/>Job Detail: ";
            UpdateJob jobObj = new UpdateJob();
            foreach (var item in a)
            {
                _SyncLog += item.n + ", " + item.dd;

                string name = "";

                // A name whose first "-" is at index 2 and which has at least 8 characters loses
                // its first 8 characters. For example, "AB-12345Pump" becomes "Pump", and a name
                // of exactly 8 characters becomes empty.
                if (item.n.IndexOf("-") == 2 && item.n.Length >= 8)
                {
                    name = item.n.Substring(8, item.n.Length - 8);
                }
                else
                {
                    name = item.n;
                }

                string dateDue = "";

                try
                {
                    dateDue = item.dd;
                }
                catch
                {
                    // Ignore error
                }

                // A positive id is treated as an existing server job: it sends that id, with o and
                // jbjid set to "0" and ic set to "1". A zero or negative id is a local-only job:
                // it sends j "0", takes o from oj and ic from includeCCs, and sends jbjid only
                // when it is positive.
                if (int.Parse(SelectedJobToSync.Value) > 0)
                {
                    jobObj.n = name;
                    jobObj.d = item.d;
                    jobObj.l = item.l;
                    jobObj.jt = item.t;
                    jobObj.c = item.c;
                    jobObj.cu = item.ci.ToString();
                    jobObj.s = item.s;
                    jobObj.p = item.p;
                    jobObj.g = item.g;
                    jobObj.dv = item.dv;
                    jobObj.m = item.m.ToString();
                    jobObj.j = SelectedJobToSync.Value;
                    jobObj.u = _Variables.Userid;
                    jobObj.r = item.r;
                    jobObj.i = item.i.ToString();
                    jobObj.o = "0";
                    jobObj.jbjid = "0";
                    jobObj.dd = dateDue;
                    jobObj.ic = "1";
                    jobObj.pgp = item.pgp;
                }
                else
                {
                    // perpetual is read only for non-positive ids. A value of "Y" forces the mode
                    // to "0".
                    perpetual = item.pe;
                    string mode = item.m.ToString();

                    if (perpetual == "Y")
                    {
                        mode = "0";
                    }

                    jobObj.n = name;
                    jobObj.d = item.d;
                    jobObj.l = item.l;
                    jobObj.jt = item.t;
                    jobObj.c = item.c;
                    jobObj.cu = item.ci.ToString();
                    jobObj.s = item.s;
                    jobObj.p = item.p;
                    jobObj.g = item.g;
                    jobObj.dv = item.dv;
                    jobObj.m = mode;
                    jobObj.j = "0";
                    jobObj.u = _Variables.Userid;
                    jobObj.r = item.r;
                    jobObj.i = item.i.ToString();
                    jobObj.o = item.oj.ToString();
                    jobObj.dd = dateDue;
                    jobObj.ic = item.includeCCs.ToString();
                    jobObj.pgp = item.pgp;

                    if (item.jbjid > 0)
                    {
                        jobObj.jbjid = item.jbjid.ToString();
                    }
                    else
                    {
                        jobObj.jbjid = "0";
                    }
                }
            }

            SyncInspectionStatusOneLbl = AppResources.LblGotJobDetail;

            Dictionary<string, string> svParams = new Dictionary<string, string>();
            svParams["uuid"] = _Variables.UUID;
            svParams["jobid"] = SelectedJobToSync.Value;
            svParams["userid"] = _Variables.Userid;
            svParams["syskey"] = "YOUR_SYSKEY";
            // The job is sent as a one-element JSON list.
            svParams["jsonObj"] = JsonConvert.SerializeObject(new List<UpdateJob>() { jobObj });

            // For new perpetual jobs that do not have a job id.
            string uriSection = "";
            // Non-positive ids whose perpetual flag is "Y" or "R" go to addjobPerpetual. All other
            // jobs, including non-perpetual local ones, go to updatejob.
            if ((perpetual == "Y" || perpetual == "R") && int.Parse(SelectedJobToSync.Value) <= 0)
            {
                uriSection = "/loginserv.asmx/addjobPerpetual";
            }
            else
            {
                uriSection = "/loginserv.asmx/updatejob";
            }

            using (HttpClient http = new HttpClient())
            {
                // This request is posted as form-encoded content on its own HttpClient, and the
                // body is then read through GetJsonString.
                var formContent = new FormUrlEncodedContent(svParams);
                string uri = _Variables.GetSyncDomain() + uriSection;
                HttpResponseMessage res = await http.PostAsync(uri, formContent);
                string jsonObj = await _RestService.GetJsonString(res);

                // CRLFs, double quotes and "/g" are stripped, so a reply such as "1234" in quotes
                // followed by CRLF becomes 1234.
                jsonObj = jsonObj.Replace("\r\n", "").Replace("\"", "");
                jsonObj = jsonObj.Replace("/g", "");

                // All returns true for an empty string, so the extra check is needed to reject an
                // empty reply.
                if (jsonObj.All(char.IsNumber) && jsonObj != "")
                {
                    SyncInspectionStatusOneLbl = AppResources.LblUpdatedJobDetail;

                    string jsonData = jsonObj.ToString();
                    _SyncLog += "<br/>New Job Id: " + jsonData;

                    SyncInspectionStatusOneLbl = AppResources.LblGettingJobRPs;

                    // The numeric reply is the job's server id and is passed to LoadJobRPsToSync
                    // for the next stage of the sync.
                    await LoadJobRPsToSync(jsonData);
                }
                else
                {
                    // A non-numeric reply ends the sync and resets _Syncing so a new sync can be
                    // started.
                    _Syncing = 0;
                    await _DialogService.DisplayAlert(AppResources.NotificationAlertTitle, AppResources.SyncInspectionErrorMsg, AppResources.BtnOkay);
                }
            }
        }
    }
}
