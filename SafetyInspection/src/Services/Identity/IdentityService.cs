/*
 * Checks a stored login against the web service and, depending on the status string that comes
 * back, either loads account settings into the shared variables object or clears the session and
 * shows an alert. VerifyLogin runs the UUID check. VerifyAccessToken first refreshes the OAuth
 * tokens and then runs the SSO UUID check. When an account is accepted, both paths fetch the
 * photo-gallery flag, and a failure of that fetch gives false instead of an exception.
 * Dependencies come from the constructor or, when left null, from the Splat locator.
 */
using Sentry;
using SQLite;
using Microsoft.Maui.Dispatching;
using SafetyInspection.Models;
using SafetyInspection.Services;
using SafetyInspection.Services.Dialogs;
using Splat;

namespace SafetyInspection.Services.Identity {
    public class IdentityService : IIdentityService {
        private readonly IVariables _Variables;
        private readonly IRestService _RestService;
        private readonly IDialogService _DialogService;

        /// <summary>
        /// Each argument left null is resolved from Locator.Current, so tests can pass their own
        /// implementations while app code calls this with no arguments.
        /// </summary>
        public IdentityService(IVariables variables = null, IRestService restService = null, IDialogService dialogService = null) {
            _Variables = variables ?? Locator.Current.GetService<IVariables>();
            _RestService = restService ?? Locator.Current.GetService<IRestService>();
            _DialogService = dialogService ?? Locator.Current.GetService<IDialogService>();
        }
        /// <summary>
        /// Checks if the login details are valid.
        /// Sets some core vlues in the Variables class.
        /// </summary>
        public async Task<bool> VerifyLogin() {

            // Result depends entirely on VerifyUUID; an empty reply from the service gives false.
            if (await VerifyUUID()) {

                return true;
            }
            return false;
        }
        /// <summary>
        /// Check if UUID is Valid.
        /// </summary>
        /// <returns>bool</returns>
        private async Task<bool> VerifyUUID() {
            // Stays false when the service returns no rows, because the loop below never runs.
            bool returnValue = false;

            List<InspUser> websvcRows = await _RestService.VerifyUserUUIDAsync();

            // Every row overwrites returnValue, so the last row decides the result. Example: rows
            // [valid, "Expired"] first set AccountID from the valid row, then the Expired branch
            // resets it to 0 and the method returns false.
            foreach (InspUser row in websvcRows) {

                // A plain rejection: variables are left untouched and no alert is shown.
                if (row.UUID == "Invalid UUID") {
                    returnValue = false;
                }
                else if (row.UUID == "Account On Hold") {
                    // Clears identity and current-job fields to empty values, sets AccountID to 0,
                    // IsFree to true and AppMode to "F", and turns the photo gallery off.
                    _Variables.UUID = "";
                    _Variables.Userid = "0";
                    _Variables.UserType = "";
                    _Variables.UsersEmail = "";
                    _Variables.UsersLogin = "";
                    _Variables.PassCode = "";
                    _Variables.AccountID = 0;
                    _Variables.IsFree = true;

                    _Variables.CurrentJobId = "";
                    _Variables.CurrentJobName = "";
                    _Variables.CurrentPlanName = "";
                    _Variables.CurrentCompany = "";
                    _Variables.CurrentLocation = "";
                    _Variables.CurrentJobMode = "";
                    _Variables.CurrentJobType = 0;
                    _Variables.PerpetualJob = "";
                    _Variables.DueDate = "";
                    _Variables.AppMode = "F";
                    _Variables.PhotoGalleryEnabled = false;

                    // Awaited, so this method does not return until the user dismisses the alert.
                    await _DialogService.DisplayAlert("Account On Hold", "Your account is on hold.", "Ok");

                    returnValue = false;
                }
                else if (row.UUID == "Expired") {
                    // Same reset as the on-hold branch, followed by an expiry message instead.
                    _Variables.UUID = "";
                    _Variables.Userid = "0";
                    _Variables.UserType = "";
                    _Variables.UsersEmail = "";
                    _Variables.UsersLogin = "";
                    _Variables.PassCode = "";
                    _Variables.AccountID = 0;
                    _Variables.IsFree = true;

                    _Variables.CurrentJobId = "";
                    _Variables.CurrentJobName = "";
                    _Variables.CurrentPlanName = "";
                    _Variables.CurrentCompany = "";
                    _Variables.CurrentLocation = "";
                    _Variables.CurrentJobMode = "";
                    _Variables.CurrentJobType = 0;
                    _Variables.PerpetualJob = "";
                    _Variables.DueDate = "";
                    _Variables.AppMode = "F";
                    _Variables.PhotoGalleryEnabled = false;

                    await _DialogService.DisplayAlert("Expired Account", "Your account has expired. Please contact ObdaRix to subscribe: \n\n(555) 010-0100 ext. 1 \n\n sales@obdarix.example.", "Ok");

                    returnValue = false;
                }
                else {
                    // int.Parse throws FormatException when AccountId is not numeric, and that
                    // exception propagates out of VerifyLogin.
                    _Variables.AccountID = int.Parse(row.AccountId);
                    _Variables.AppMode = row.Mode;
                    _Variables.UseSSL = row.SSL;
                    _Variables.UseSSLSync = row.SSLS;
                    // A failed flag request leaves the gallery disabled but still counts the login
                    // as valid.
                    _Variables.PhotoGalleryEnabled = await TryGetPhotoControlFlagAsync();

                    returnValue = true;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Builds a refresh-token grant from the stored refresh token, posts it to the token
        /// endpoint, and deserializes the JSON reply.
        /// </summary>
        public async Task<bool> VerifyAccessToken() {
            var values = new Dictionary<string, string> {
                {"grant_type", "refresh_token" },
                {"client_id", "YOUR_CLIENT_ID" },
                { "refresh_token", _Variables.RefreshToken }
            };

            MicrosoftAuthResponse refreshTokenForm =
                Newtonsoft.Json.JsonConvert.
                DeserializeObject<MicrosoftAuthResponse>(
                    await _RestService.PostWebServiceAsync(Constants.OAuthTokenURL, values)
                );

            // Both tokens are stored before the UUID check runs, so the refreshed pair is kept
            // even when VerifySSOUUID returns false.
            _Variables.AccessToken = refreshTokenForm.AccessToken;
            _Variables.RefreshToken = refreshTokenForm.RefreshToken;

            return await VerifySSOUUID();
        }

        /// <summary>
        /// The service returns one status string here, not a list of rows.
        /// </summary>
        private async Task<bool> VerifySSOUUID() {
            bool returnValue = false;

            string uuidResult = await _RestService.VerifyUserSSOUUIDAsync();

            // Only "Invalid UUID" and "Expired" are treated as failures; any other string,
            // including an empty one, reaches the success branch.
            if (uuidResult == "Invalid UUID") {
                returnValue = false;
            }
            else if (uuidResult == "Expired") {
                // Clears the session and switches to AppMode "F", matching the expiry reset in
                // VerifyUUID.
                _Variables.UUID = "";
                _Variables.Userid = "0";
                _Variables.UserType = "";
                _Variables.UsersEmail = "";
                _Variables.UsersLogin = "";
                _Variables.PassCode = "";
                _Variables.AccountID = 0;
                _Variables.IsFree = true;

                _Variables.CurrentJobId = "";
                _Variables.CurrentJobName = "";
                _Variables.CurrentPlanName = "";
                _Variables.CurrentCompany = "";
                _Variables.CurrentLocation = "";
                _Variables.CurrentJobMode = "";
                _Variables.CurrentJobType = 0;
                _Variables.PerpetualJob = "";
                _Variables.DueDate = "";
                _Variables.AppMode = "F";
                _Variables.PhotoGalleryEnabled = false;

                await _DialogService.DisplayAlert("Expired Account", "Your account has expired. Please contact ObdaRix to subscribe: \n\n(555) 010-0100 ext. 1 \n\n sales@obdarix.example.", "Ok");

                returnValue = false;
            }
            else {
                _Variables.PhotoGalleryEnabled = await TryGetPhotoControlFlagAsync();
                returnValue = true;
            }

            return returnValue;
        }

        /// <summary>
        /// Any exception from the flag request is swallowed, and the flag defaults to false.
        /// </summary>
        private async Task<bool> TryGetPhotoControlFlagAsync() {
            try {
                return await _RestService.GetPhotoControlFlagAsync();
            }
            catch {
                return false;
            }
        }
    }
}
