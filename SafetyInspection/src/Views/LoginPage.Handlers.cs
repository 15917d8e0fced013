/*
 * Event handlers and view-state logic for a login page split into three tabs: account, download
 * and sync. Switching tabs highlights one tab button and shows its layout while hiding the other
 * two. OnAppearing rebuilds the page from the shared _Variables state, filling the download-type
 * list, login fields and status labels, and its logged-in branch can jump to the sync tab through
 * the one-shot ShowSync flag. The download, sync and online/offline handlers refuse to act while
 * _Variables.Userid is "0". Login runs either through the email form or a browser SSO flow, which
 * exchanges an authorization code for tokens before passing the user from ProcessLoginTokenAsync
 * to ProcessUserAfterLogin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using SafetyInspection.Models;
using SafetyInspection.Services;
using ObdaRix.Models;
using ObdaRix.Resources;
using Quararel.Maui.Models;

namespace SafetyInspection.Views
{
    public partial class LoginPage : ContentPage
    {
        #region View States


        /// <summary>
        /// Runs each time the page is shown. All tab and field state is refreshed only when
        /// HasNetwork(true) succeeds; without it, the page keeps whatever it showed before, and
        /// only the PreQuest language list at the end is still loaded.
        /// </summary>
        protected async override void OnAppearing()
        {
            if (await _Variables.HasNetwork(true))
            {
                Shell.SetTitleView(this, await _Variables.GetHeaderAsync());
                
                // The master account picker starts hidden on every appearance; only the logged-in
                // path below can reveal it, through LoadMasterAccounts.
                MasterAccountStack.IsVisible = false;

                // An active download takes priority: the download tab is forced open and none of
                // the login or status fields are touched.
                if (_Variables.Downloading == 1)
                {
                    AccountBtn.Background = Color.FromArgb("#fff");
                    LoginStackLayout.IsVisible = false;
                    DownloadBtn.Background = Color.FromArgb("#C9C9C9");
                    DownloadLayout.IsVisible = true;
                    SyncBtn.Background = Color.FromArgb("#fff");
                    SyncLayout.IsVisible = false;
                }
                else
                {
                    // An empty JobStat is treated as online, so the online/offline checks further
                    // down always see one of the two values on a first run.
                    if (_Variables.JobStat == "")
                        _Variables.JobStat = "online";

                    // Must run before the DownloadType[0] lookups below, which throw on an empty
                    // list.
                    LoadDownloadTypes();

                    // Auth == 1 is the logged-in state; any other value falls to the logged-out
                    // reset in the else branch.
                    if (_Variables.Auth == 1)
                    {
                        // A non-empty UsersLogin shows that login and the form login stack;
                        // otherwise the label falls back to UsersName and the form stack is
                        // hidden.
                        if (_Variables.UsersLogin != "")
                        {
                            LoggedInAsLbl.Text = AppResources.LblLoggedInAs + ": " + _Variables.UsersLogin;
                            FormsLoginStack.IsVisible = true;
                        }
                        else
                        {
                            LoggedInAsLbl.Text = AppResources.LblLoggedInAs + ": " + _Variables.UsersName;
                            FormsLoginStack.IsVisible = false;
                        }
                        // Opens on the account tab; the ShowSync check at the end can still move
                        // to the sync tab after everything is filled in.
                        AccountBtn.Background = Color.FromArgb("#C9C9C9");
                        LoginStackLayout.IsVisible = true;
                        DownloadBtn.Background = Color.FromArgb("#fff");
                        DownloadLayout.IsVisible = false;
                        SyncBtn.Background = Color.FromArgb("#fff");
                        SyncLayout.IsVisible = false;

                        // Master accounts are fetched only for AppMode "F" while online, so
                        // offline mode keeps the picker hidden.
                        if(_Variables.AppMode == "F" && _Variables.JobStat == "online")
                        {
                            await LoadMasterAccounts();
                        }

                        //Show Logout link except for ValvoTo EHS
                        LogoutLbl.IsVisible = !_Variables.IsValvoToEHS;

                        //Migrated users will not see the feature to delete their account
                        deleteAccountBtn.IsVisible = (_Variables.SelectedApp == ObdaRix.Models.EnumExtensions.GetInt(Apps.Unified)) ? false : true;

                        //Populate the email and password text inputs with the necessary keys, while seamlessly updating the UI
                        EmailEntry.Text = _Variables.UsersLogin;
                        PasswordEntry.Text = _Variables.PassCode;

                        //Show the reset password link if log in is Pro or Unified
                        ResetPasswordLabel.IsVisible = true;

                        //Hide the reset password link for Pre user
                        LoginAssistanceLabel.IsVisible = false;

                        //Hide the create account link once the user is logged in
                        CreateAccountLabel.IsVisible = false;

                        //Show or hide SSO log in button
                        SsoLoginButton.IsVisible = !AppShell.CurrentInstance.IsCombinedApp;

                        // AppMode "B" outside the combined app shows the free-account stack in
                        // place of the download-type choice; every other mode, and the combined
                        // app, gets the download-type choice.
                        if (_Variables.AppMode == "B" && !AppShell.CurrentInstance.IsCombinedApp)
                        {
                            //Trial or Demo account
                            OnlineOfflineStack.IsVisible = true;
                            FreeAccountStack.IsVisible = true;
                            DownloadTypeStack.IsVisible = false;
                        }
                        else
                        {
                            //Pro or Unified account
                            OnlineOfflineStack.IsVisible = true;
                            FreeAccountStack.IsVisible = false;
                            DownloadTypeStack.IsVisible = true;
                        }

                        // Any JobStat other than "offline" is styled as online, which matches the
                        // default applied above.
                        if (_Variables.JobStat == "offline")
                        {
                            OnlineOfflineBtn.Background = Color.FromArgb("#000000");
                            OnlineOfflineBtn.TextColor = Color.FromArgb("#fff");
                            OnlineOfflineBtn.Text = AppResources.BtnOffline;
                        }
                        else
                        {
                            OnlineOfflineBtn.Background = Color.FromArgb("#0A9C4A");
                            OnlineOfflineBtn.TextColor = Color.FromArgb("#fff");
                            OnlineOfflineBtn.Text = AppResources.BtnOnline;
                        }

                        // The stored flag is "Y" or "N", as written by AutoCropPhotosCheckChanged;
                        // any value other than "Y" unchecks the box.
                        if(_Variables.AutoCropPhotos == "Y")
                        {
                            AutoCropIsChecked = true;
                        }
                        else
                        {
                            AutoCropIsChecked = false;
                        }
                        AutoCropPhotosStack.IsVisible = true;

                        // Both branches reset the selection to the first download type (Full);
                        // they differ only in whether the last download date is shown.
                        if (_Variables.DBDownload == "")
                        {
                            DefaultDownloadStatusOneLbl = "";
                            DefaultDownloadStatusTwoLbl = "";
                            SelectedDownloadType = DownloadType[0];
                        }
                        else
                        {
                            DefaultDownloadStatusOneLbl = AppResources.LblDownloaded + ": " + _Variables.DBDownload;
                            DefaultDownloadStatusTwoLbl = "";
                            SelectedDownloadType = DownloadType[0];
                        }

                        // Same pattern for the existing-inspections status: an empty DBSyncDate
                        // clears all three labels, and otherwise only the first shows the date.
                        if (_Variables.DBSyncDate == "")
                        {
                            ExistingInspectionsDownloadStatusOneLbl = "";
                            ExistingInspectionsDownloadStatusTwoLbl = "";
                            ExistingInspectionsDownloadStatusThreeLbl = "";
                        }
                        else
                        {
                            ExistingInspectionsDownloadStatusOneLbl = AppResources.LblDownloaded + ": " + _Variables.DBSyncDate;
                            ExistingInspectionsDownloadStatusTwoLbl = "";
                            ExistingInspectionsDownloadStatusThreeLbl = "";
                        }

                        // Must finish before ShowSync is read, because the sync tab should show
                        // the freshly loaded job list.
                        await LoadJobsToSync();

                        // ShowSync is a one-shot request: it opens the sync tab once and is
                        // cleared straight away, so the next appearance returns to the account
                        // tab.
                        if (ShowSync)
                        {
                            AccountBtn.Background = Color.FromArgb("#fff");
                            LoginStackLayout.IsVisible = false;
                            DownloadBtn.Background = Color.FromArgb("#fff");
                            DownloadLayout.IsVisible = false;
                            SyncBtn.Background = Color.FromArgb("#C9C9C9");
                            SyncLayout.IsVisible = true;
                            ShowSync = false;
                        }
                    }
                    else
                    {
                        // The logged-out reset clears both entries and hides every account-only
                        // control, so nothing from a previous session stays on screen.
                        LoggedInAsLbl.Text = "";
                        AccountBtn.Background = Color.FromArgb("#C9C9C9");
                        LoginStackLayout.IsVisible = true;
                        DownloadBtn.Background = Color.FromArgb("#fff");
                        DownloadLayout.IsVisible = false;
                        SyncBtn.Background = Color.FromArgb("#fff");
                        SyncLayout.IsVisible = false;
                        MasterAccountStack.IsVisible = false;
                        LogoutLbl.IsVisible = false;
                        deleteAccountBtn.IsVisible = false;
                        EmailEntry.Text = "";
                        PasswordEntry.Text = "";
                        AutoCropPhotosStack.IsVisible = false;

                        //Show the reset password link if log in is Pro or Unified
                        ResetPasswordLabel.IsVisible = (_Variables.SelectedApp == (int)Apps.Unified) ? true : false;

                        //Show the reset password link for Pre user
                        LoginAssistanceLabel.IsVisible = true;

                        //Show the create account link for Pre user
                        CreateAccountLabel.IsVisible = (_Variables.SelectedApp == (int)Apps.Unified) ? false : true;
                    }
                    IsShowBusy = false;
                }

                IsShowBusy = false;
            }

            // Runs whether or not the network check passed, so the PreQuest language picker is
            // always filled.
            if (_Variables.SelectedApp == (int)Apps.PreQuest)
            {
                LoadLanguage();
            }
        }
        #endregion

        #region Download Type

        /// <summary>
        /// Fills the two-item Full/Incremental list used by the download tab. The values "1" and
        /// "2" are the same for both brands; only the colour and the label source differ.
        /// </summary>
        private void LoadDownloadTypes()
        {
            //Exit early if this has already been done
            if (DownloadType.Count > 0)
            {
                // Repeated appearances keep the existing items instead of adding duplicates.
                return;
            }

            //Add ValvoTo options
            if (_Variables.IsValvoToEHS)
            {
                // The ValvoTo labels are fixed English text, while the other branch takes its
                // labels from the localized resources.
                DownloadType.Add(new RadioButtonListItem { Value = "1", Color = Quararel.Maui.Models.Enums.RadioButtonColor.Yellow, Label = "Full", IsChecked = true });
                DownloadType.Add(new RadioButtonListItem { Value = "2", Color = Quararel.Maui.Models.Enums.RadioButtonColor.Yellow, Label = "Incremental" });
            }
            else
            {
                //Bralavik usaes default options
                DownloadType.Add(new RadioButtonListItem { Value = "1", Color = Quararel.Maui.Models.Enums.RadioButtonColor.DarkBlue, Label = AppResources.RbtFull, IsChecked = true });
                DownloadType.Add(new RadioButtonListItem { Value = "2", Color = Quararel.Maui.Models.Enums.RadioButtonColor.DarkBlue, Label = AppResources.RbtIncremental });
            }

            //Default to the first of the list if one is not selected
            if (SelectedDownloadType == null)
            {
                // Keeps the picker bound to a real item on the first load; OnAppearing sets it to
                // index 0 again afterwards anyway.
                SelectedDownloadType = DownloadType[0];
            }
        }
        #endregion

        #region Languages

        /// <summary>
        /// Rebuilds the language picker. Each entry's Text comes from the list key and its Value
        /// from the list value, and it is that Value that is compared with stored preferences and
        /// two-letter culture codes.
        /// </summary>
        private void LoadLanguage()
        {
            // Clearing first keeps repeated appearances from duplicating entries.
            Languages.Clear();

            foreach (var languages in ObdaRix.Models.EnumExtensions.GetLanguageList())
            {
                DropDownListItem languageList = new DropDownListItem();
                languageList.Value = languages.Value.ToString();
                languageList.Text = languages.Key.ToString();

                Languages.Add(languageList);
            }

            if (Preferences.Get("UserPreferedLanguage", null) != null)
            {
                PreferedLanguage = Preferences.Get("UserPreferedLanguage", null);
                // Single throws if the saved value matches no entry in the list, or matches more
                // than one; a device language that matches no entry leaves nothing selected.
                SelectedLanguage = Languages.Single(pro => pro.Value == PreferedLanguage);
            }
            else
            {
                // With no saved preference, the device culture's two-letter code picks the entry.
                // For example, a device in French selects the entry whose Value is "fr", if there
                // is one.
                SelectedLanguage = Languages.SingleOrDefault(pro => pro.Value == System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName);
            }
        }
        /// <summary>
        /// Saves the picked language and re-selects the matching list entry. prefLang captures the
        /// preference before it is overwritten, so the comparison at the end detects a real change.
        /// </summary>
        private void SelectedLanguage_ItemSelected(object sender, Quararel.Maui.Events.ItemSelectedEventArgs e)
        {
            string prefLang = Preferences.Get("UserPreferedLanguage", null);

            if (Preferences.Get("UserPreferedLanguage", null) != null)
            {
                // With an earlier preference, the culture is switched straight away. For example,
                // a saved "en" and a pick of "fr" stores "fr", selects the "fr" entry and sets the
                // fr culture.
                Preferences.Set("UserPreferedLanguage", SelectedLanguage.Value);
                PreferedLanguage = Preferences.Get("UserPreferedLanguage", null);
                SelectedLanguage = Languages.Single(pro => pro.Value == PreferedLanguage);
                Helpers.LocalizationResourceManager.Instance.SetCulture(System.Globalization.CultureInfo.GetCultureInfo(PreferedLanguage));
            }
            else
            {
                // With no earlier preference, only the value is stored. prefLang is then null and
                // always differs from the pick, so a PreQuest app rebuilds below.
                Preferences.Set("UserPreferedLanguage", SelectedLanguage.Value);
                SelectedLanguage = Languages.Single(pro => pro.Value == SelectedLanguage.Value);
            }

            // A changed language in PreQuest replaces the whole shell, so every page is recreated
            // under the new culture instead of only this one.
            if (prefLang != SelectedLanguage.Value && _Variables.SelectedApp == (int)Apps.PreQuest)
            {
                Helpers.LocalizationResourceManager.Instance.SetCulture(System.Globalization.CultureInfo.GetCultureInfo(SelectedLanguage.Value));
                Application.Current.MainPage = new AppShell();
            }
        }

        #endregion
        
        #region Toolbar Actions

        /// <summary>
        /// Returning true marks the back press as handled, so the hardware back button cannot leave
        /// this page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        /// <summary>
        /// Shows the account tab; unlike the other tabs, it is available without a logged-in user.
        /// </summary>
        async void AccountCommand(object sender, EventArgs e)
        {
            AccountBtn.Background = Color.FromArgb("#C9C9C9");
            LoginStackLayout.IsVisible = true;
            DownloadBtn.Background = Color.FromArgb("#fff");
            DownloadLayout.IsVisible = false;
            SyncBtn.Background = Color.FromArgb("#fff");
            SyncLayout.IsVisible = false;
        }

        /// <summary>
        /// A Userid of "0" means no signed-in user, so the tab stays closed and an explanatory
        /// alert is shown.
        /// </summary>
        async void DownloadCommand(object sender, EventArgs e)
        {
            if (_Variables.Userid != "0")
            {
                AccountBtn.Background = Color.FromArgb("#fff");
                LoginStackLayout.IsVisible = false;
                DownloadBtn.Background = Color.FromArgb("#C9C9C9");
                DownloadLayout.IsVisible = true;
                SyncBtn.Background = Color.FromArgb("#fff");
                SyncLayout.IsVisible = false;
            }
            else
            {
                await _DialogService.DisplayAlert(AppResources.NotificationAlertTitle, 
                                                  AppResources.DownloadTabValidateMsg, 
                                                  AppResources.BtnOkay);
            }
        }

        /// <summary>
        /// Sync needs a signed-in user. Trial accounts (AppMode "B") are offered the upgrade page
        /// in place of the sync tab, and only other modes open it.
        /// </summary>
        async void SyncCommand(object sender, EventArgs e)
        {
            if (_Variables.Userid != "0")
            {
                // Sync On DemoApp
                if(_Variables.AppMode == "B")
                {
                    if (await DisplayAlert(AppResources.UpgradeFullVersionTitle,
                                               AppResources.UpgradeFullVersionMsg, AppResources.BtnUpgrade,
                                               AppResources.BtnCancel))
                    {
                        //Https Calls, show inprogress modal
                        InAppUpgradePage popupPage = new InAppUpgradePage();
                        // The upgrade flow runs as a modal over this page, so closing it returns
                        // here.
                        await Navigation.PushModalAsync(popupPage);
                    }
                }
                else // Full Account
                {
                    AccountBtn.Background = Color.FromArgb("#fff");
                    LoginStackLayout.IsVisible = false;
                    DownloadBtn.Background = Color.FromArgb("#fff");
                    DownloadLayout.IsVisible = false;
                    SyncBtn.Background = Color.FromArgb("#C9C9C9");
                    SyncLayout.IsVisible = true;
                }
            }
            else
            {
                await _DialogService.DisplayAlert(AppResources.NotificationAlertTitle,
                                                  AppResources.SyncTabClickValidateMsg,
                                                  AppResources.BtnOkay);
            }
        }

        /// <summary>
        /// Switching master account. Picking the account that is already active does nothing.
        /// int.Parse throws if the selected Value is not numeric.
        /// </summary>
        async void MasterAccount_ItemSelected(object sender, Quararel.Maui.Events.ItemSelectedEventArgs e)
        {
            if (int.Parse(SelectedMasterAccount.Value) != _Variables.AccountID)
            {
                IsShowBusy = true;

                // Runs while AccountID still holds the old account; the new ID is stored only
                // after it completes.
                await UpdateMasterAccount();

                _Variables.AccountID = int.Parse(SelectedMasterAccount.Value);
                // The current job is cleared because it belonged to the previous account.
                _Variables.CurrentJobId = "";

                AccountBtn.Background = Color.FromArgb("#fff");
                LoginStackLayout.IsVisible = false;
                DownloadBtn.Background = Color.FromArgb("#C9C9C9");
                DownloadLayout.IsVisible = true;
                SyncBtn.Background = Color.FromArgb("#fff");
                SyncLayout.IsVisible = false;

                // A new account always starts with a Full download of its default databases on the
                // download tab.
                SelectedDownloadType = DownloadType[0];
                await DownloadDefaultDatabases();
                IsShowBusy = false;
            }
        }

        #endregion

        #region Settings

        /// <summary>
        /// Stores the checkbox as "Y" or "N", the same encoding OnAppearing reads back when it
        /// restores the box.
        /// </summary>
        async void AutoCropPhotosCheckChanged(object sender, EventArgs e)
        {
            IsShowBusy = true;
            
            if (AutoCropIsChecked)
                _Variables.AutoCropPhotos = "Y";
            else
                _Variables.AutoCropPhotos = "N";
            
            IsShowBusy = false;
        }
        #endregion

        #region Login

        /// <summary>
        /// Ends the session in _Variables first, then detaches the user from crash reporting, so
        /// reports after a new login are not credited to the old user.
        /// </summary>
        private void PerformUserLogout()
        {
            //Clear Encompass access
            _Variables.Logout();

            //Ensure that the next log in event does not track the wrong user
            _CrashReporting.RemoveUserInfo();
        }

        /// <summary>
        /// Toggles password visibility. The icon shows the action the next tap will take: "conceal"
        /// while the text is visible, "reveal" while it is masked. The returned string is always
        /// empty.
        /// </summary>
        private string RevealPassword()
        {
            if (PasswordEntry.IsPassword)
            {
                RevealPasswordImg.Source = "conceal.png";
                PasswordEntry.IsPassword = false;
            }
            else
            {
                RevealPasswordImg.Source = "reveal.png";
                PasswordEntry.IsPassword = true;
            }
            return string.Empty;
        }


        /// <summary>
        /// Returns "0" when the email is blank and no request is sent, and "1" once ResetPassword
        /// completes. An exception from the request skips the success alert and reaches the caller.
        /// </summary>
        private async Task<string> ResetPasswordHttp()
        {
            //Validate email is not empty
            if (string.IsNullOrWhiteSpace(EmailEntry.Text))
            {
                //Open a modal with a error message
                await _DialogService.DisplayAlert(AppResources.NotificationAlertTitle,
                                                   AppResources.ResetValidateEmailMsg,
                                                   AppResources.BtnOkay);
                return "0";
            }

            //Send a password reset request
            await _RestService.ResetPassword(EmailEntry.Text);

            //Open a modal letting the user know they have been emailed
            await _DialogService.DisplayAlert(AppResources.NotificationAlertTitle,
                                               AppResources.ResetSuccessMsg,
                                               AppResources.BtnOkay);
            return "1";
        }
        
        /// <summary>
        /// Acts only while the email entry is visible. Blank email or password stops at an alert;
        /// otherwise any exception from SendLoginStepOne clears the busy flag and shows an error
        /// alert.
        /// </summary>
        async void LoginCommand(object sender, EventArgs e)
        {
            if (EmailEntry.IsVisible)
            {
                if (string.IsNullOrWhiteSpace(EmailEntry.Text) || string.IsNullOrWhiteSpace(PasswordEntry.Text))
                {
                    await _DialogService.DisplayAlert(AppResources.NotificationAlertTitle,
                                                       AppResources.LoginSuccessAlertTitle,
                                                       AppResources.BtnOkay);
                }
                else
                {
                    try
                    {
                        await SendLoginStepOne();
                    }
                    catch
                    {
                        IsShowBusy = false;
                        await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.ProcessSSOInvalidAlertMsg, AppResources.BtnOkay);
                    }
                }
            }
        }
        #endregion

        #region Account

        /// <summary>
        /// Deletes the signed-in account after the user confirms. The request carries the userid
        /// and an account-type label, and the busy flag is cleared in finally, whether the user
        /// cancels, the call fails or it succeeds.
        /// </summary>
        async void DeleteAccount(object sender, EventArgs e)
        {
            // This call uses its own RestService instance built with two null arguments, not the
            // page's shared _RestService.
            RestService _restService = new RestService(null, null);

            Dictionary<string, string> parameters = new Dictionary<string, string>();
            string loginParamAutoLogin = "";

            try
            {
                // ApplePay is checked before AppMode. For example, ApplePay "1" with AppMode "B"
                // still sends "Apple Pay"; "Free Trial" is sent only when ApplePay is not "1".
                if (_Variables.ApplePay == "1")
                    loginParamAutoLogin = "Apple Pay";
                else if (_Variables.AppMode == "B")
                    loginParamAutoLogin = "Free Trial";
                else
                    loginParamAutoLogin = "Full";

                parameters["userid"] = _Variables.Userid;
                parameters["accounttype"] = loginParamAutoLogin;

                bool AccountDeletionAlert = await this.DisplayAlert(AppResources.AccountDeletionTitle, AppResources.AccountDeletionMsg, AppResources.BtnDelete, AppResources.BtnCancel);

                if (AccountDeletionAlert)
                {
                    IsShowBusy = true;
                    var response = await _restService.PostWebServiceAsync(_Variables.GetServerDomain() + "/loginserv.asmx/DeleteAccount", parameters);

                    // Leading carriage returns and line feeds are trimmed, and the body must then
                    // be exactly "Success" including its double quotes. Any other body counts as a
                    // failed deletion.
                    if (response.TrimStart(new char[] { '\r', '\n' }) == "\"Success\"") 
                    { 
                        await _DialogService.DisplayAlert(AppResources.NotificationAlertTitle, 
                                                           AppResources.AccountDeletionSuccessMsg, 
                                                           AppResources.BtnOkay); 
                    }
                    else 
                    { 
                        await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle, 
                                                           AppResources.AccountDeletionErrorMsg, 
                                                           AppResources.BtnOkay); 
                    }

                    IsShowBusy = false;
                }
            }
            catch 
            {
                await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle, 
                                                   AppResources.AccountDeletionErrorMsg, 
                                                   AppResources.BtnOkay);
            }
            finally
            {
                IsShowBusy = false;

            }
        }
        #endregion

        #region Online / Offline

        /// <summary>
        /// Switches between online and offline mode for a signed-in user; trial accounts (AppMode
        /// "B") are offered the upgrade page instead. The header is rebuilt after every press,
        /// including cancelled ones.
        /// </summary>
        async void OnlineOfflineCommand(object sender, EventArgs e)
        {
            if (_Variables.Userid != "0")
            {
                // Offline For Demo App
                if (_Variables.AppMode == "B")
                {
                    if (await DisplayAlert(AppResources.UpgradeFullVersionTitle,
                                               AppResources.UpgradeFullVersionMsg, AppResources.BtnUpgrade,
                                               AppResources.BtnCancel))
                    {
                        //Https Calls, show inprogress modal
                        InAppUpgradePage popupPage = new InAppUpgradePage();
                        await Navigation.PushModalAsync(popupPage);
                    }
                }
                else if (_Variables.JobStat == "offline")
                {
                    // Going online needs no confirmation. If any job row has u set to 'Y', the
                    // user is alerted and moved to the sync tab.
                    _Variables.JobStat = "online";
                    OnlineOfflineBtn.Background = Color.FromArgb("#0A9C4A");
                    OnlineOfflineBtn.TextColor = Color.FromArgb("#fff");
                    OnlineOfflineBtn.Text = AppResources.BtnOnline;
                    if ((await App.Database.QueryJobsTable("SELECT * FROM jobs WHERE u = 'Y'")).Count > 0)
                    {
                        await _DialogService.DisplayAlert(AppResources.NotificationAlertTitle,
                                                           AppResources.SyncInspectionsOfflineMsg,
                                                           AppResources.BtnOkay);
                        AccountBtn.Background = Color.FromArgb("#fff");
                        LoginStackLayout.IsVisible = false;
                        DownloadBtn.Background = Color.FromArgb("#fff");
                        DownloadLayout.IsVisible = false;
                        SyncBtn.Background = Color.FromArgb("#C9C9C9");
                        SyncLayout.IsVisible = true;
                    }
                }
                else
                {
                    // Going offline needs confirmation; if the user cancels, JobStat and the
                    // button keep their online state.
                    if (await DisplayAlert(AppResources.OfflineClickAlertTitle,
                                               AppResources.OfflineClickAlertMsg, AppResources.BtnGoOffline,
                                               AppResources.BtnCancel))
                    {
                        _Variables.JobStat = "offline";
                        OnlineOfflineBtn.Background = Color.FromArgb("#000000");
                        OnlineOfflineBtn.TextColor = Color.FromArgb("#fff");
                        OnlineOfflineBtn.Text = AppResources.BtnOffline;
                    }
                }
            }
            else
            {
                await _DialogService.DisplayAlert(AppResources.NotificationAlertTitle,
                                                  AppResources.OnlineClickAlertMsg,
                                                  AppResources.BtnOkay);
            }
            SetHeaderTitle();
        }

        /// <summary>
        /// An async void method, so callers cannot await it; the title view is replaced whenever
        /// GetHeaderAsync completes.
        /// </summary>
        public async void SetHeaderTitle()
        {
            Shell.SetTitleView(this, await _Variables.GetHeaderAsync());
        }

        #endregion

        #region SSO
        
        /// <summary>
        /// Browser sign-in. A random 32-byte state, sent as 64 hex characters, goes out with the
        /// request, and the callback is accepted only if it returns the same state, compared
        /// ordinally. This ties the response to this attempt.
        /// </summary>
        private async void SSOLoginCommand(object sender, EventArgs e)
        {
            try
            {
                var state = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
                var authUrl = new Uri("https://login.microsoftonline.com/common/oauth2/authorize?client_id=YOUR_CLIENT_ID&response_type=code&redirect_uri=obdarix://auth&scope=openid&state=" + Uri.EscapeDataString(state) + "&response_mode=query");
                var callbackUrl = new Uri("obdarix://auth");

                // Start the authentication process
                var authResult = await Microsoft.Maui.Authentication.WebAuthenticator.AuthenticateAsync(
                    authUrl,
                    callbackUrl);

                // The callback must belong to the request started above
                string returnedState = null;
                // A missing property set, a missing state or a different state all stop here with
                // the same alert, before any code is used.
                if (authResult?.Properties == null
                    || !authResult.Properties.TryGetValue("state", out returnedState)
                    || !string.Equals(returnedState, state, StringComparison.Ordinal))
                {
                    await _DialogService.DisplayAlert(AppResources.ProcessSSOAlertTitle,
                                                      AppResources.ProcessSSOInvalidAlertMsg,
                                                      AppResources.BtnOkay);
                    return;
                }

                // The authorization code is required; without it there is nothing to exchange for
                // tokens.
                if (!authResult.Properties.TryGetValue("code", out var accessToken))
                {
                    await _DialogService.DisplayAlert(AppResources.ProcessSSOAlertTitle,
                                                      AppResources.ProcessSSOInvalidAlertMsg,
                                                      AppResources.BtnOkay);
                    return;
                }
                // Only cancellation is caught below; the user closing the browser ends the flow
                // silently.
                await ProcessSSOCode(accessToken);
            }
            catch (TaskCanceledException)
            {
                // The user canceled the authentication process
            }
        }

        /// <summary>
        /// Exchanges the authorization code for tokens at Constants.OAuthTokenURL. The redirect_uri
        /// must match the one sent with the authorization request, or the token endpoint refuses
        /// the exchange.
        /// </summary>
        private async Task ProcessSSOCode(string code)
        {
            var parameters = new Dictionary<string, string>();
            parameters["grant_type"] = "authorization_code";
            parameters["client_id"] = "YOUR_CLIENT_ID";
            parameters["code"] = code;
            parameters["redirect_uri"] = "obdarix://auth";

            var microsoftResponse = await _RestService.PostWebServiceAsync(Constants.OAuthTokenURL, parameters);

            // An empty or whitespace response shows the SSO error alert and stops before
            // deserializing.
            if (string.IsNullOrWhiteSpace(microsoftResponse))
            {
                await _DialogService.DisplayAlert(AppResources.ProcessSSOAlertTitle,
                                                  AppResources.ProcessSSOInvalidAlertMsg,
                                                  AppResources.BtnOkay);
                return;
            }

            var tokenResult = Newtonsoft.Json.JsonConvert.DeserializeObject<MicrosoftAuthResponse>(microsoftResponse);

            // An ID token is a JWT of the form header.payload.signature, so index 1 holds the
            // base64url-encoded claims payload.
            var splitJwt = tokenResult.IdToken.Split('.');

            // The tokens are stored before the user is processed, so they are already set when
            // ProcessLoginTokenAsync and ProcessUserAfterLogin run.
            _Variables.AccessToken = tokenResult.AccessToken;
            _Variables.RefreshToken = tokenResult.RefreshToken;

            var user = await _RestService.ProcessLoginTokenAsync(splitJwt[1]);

            await ProcessUserAfterLogin(user);
        }
        #endregion

        #region Upgrade
        /// <summary>
        /// Opens the upgrade flow as a modal over this page.
        /// </summary>
        private async void UpgradeCommand(object sender, EventArgs e)
        {
            //Https Calls, show inprogress modal
            InAppUpgradePage popupPage = new InAppUpgradePage();
            await Navigation.PushModalAsync(popupPage);
        }
        #endregion

    }
}
