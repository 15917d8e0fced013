/*
 * Keeps the app's settings and session state in MAUI Preferences, and keeps the passcode and
 * tokens in SecureStorage; each property reads or writes storage directly, so the values survive
 * restarts. LoadVariablesAfterSuccessfulLogin fills these values after sign-in and sets Auth to 1,
 * and Logout resets them. GetHeaderAsync reads Auth to decide whether to query the local database
 * for jobs waiting to upload. The JobStat value ("online" or "offline") is shared by HasNetwork,
 * GetHeaderAsync and CheckFile. HasNetwork is the one place shown that switches it to offline. The
 * class also answers device questions (tablet, Android, screen width) and builds the
 * platform-specific folder and database paths.
 */
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls.Shapes;
using Path = System.IO.Path;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using ObdaRix.Resources;
using System.IO;
using CommunityToolkit.Maui.Alerts;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;
using System.Net;
using Microsoft.Maui.Controls;
using ObdaRix.Models;
using SafetyInspection.Models;
using SafetyInspection.Views;

namespace SafetyInspection
{
    /// <summary>
    /// Implements IVariables with no instance state of its own apart from the two server address
    /// fields. Because Preferences and SecureStorage are shared by the whole app, any number of
    /// instances see and change the same values.
    /// </summary>
    public class Variables : IVariables
    {
        public Variables()
        { }

        /// <summary>
        /// Storage keys. Each property below pairs one key with its own default, so changing a
        /// key's string leaves any value already saved under the old key unread.
        /// </summary>
        private const string _AccountId = "AccountID";
        private const string _IsFree = "IsFree";
        /// <summary>
        /// This string is used twice: as the Preferences key for JobStat and as its default value.
        /// An unset JobStat therefore reads as "online", and a comparison with this constant means
        /// "working online".
        /// </summary>
        private const string _JobStat = "online";
        private const string _UserId = "Userid";
        private const string _UuId = "uuid";
        private const string _UsersLogin = "UsersLogin";
        private const string _PassCode = "PassCode";
        private const string _UsersEmail = "UsersEmail";
        private const string _UsersName = "UsersName";
        private const string _UsersHistoryUrl = "UsersHistoryUrl";
        private const string _Auth = "Auth";
        private const string _AccessToken = "AccessToken";
        private const string _RefreshToken = "RefreshToken";
        private const string _UserType = "f";

        private const string _FirstTimeInspectionItem = "FirstTimeInspectionItem";
        private const string _Downloading = "Downloading";

        private const string _CurrentJobId = "CurrentJobID";
        private const string _CurrentJobName = "CurrentJobName";
        private const string _CurrentCompany = "CurrentCompany";
        private const string _CurrentPlanName = "CurrentPlanName";
        private const string _CurrentCustomerId = "CurrentCustomerId";
        private const string _JobOrigId = "JobOrigId";
        private const string _CurrentLocation = "CurrentLocation";
        private const string _CurrentJobMode = "CurrentJobMode";
        private const string _CurrentJobType = "CurrentJobType"; 
        private const string _PerpetualJob = "perpetualJob";
        private const string _DueDate = "dueDate";
        private const string _CurrentJobScore = "CurrentJobScore";
        private const string _CurrentGeoSet = "CurrentGeoSet";
        private const string _CurrentWxSet = "CurrentWxSet";
        private const string _CurrentSignatureSet = "CurrentSignatureSet";
        private const string _CurrentSubContractors = "CurrentSubContractors";
        private const string _DBDownload = "dbDownload";
        private const string _DBSyncDate = "dbSyncDate";
        private const string _AppMode = "appMode";
        private const string _ApplePay = "applePay";
        private const string _UseSSL = "useSSL";
        private const string _UseSSLSync = "useSSLSync";

        private const string _AutoCropPhotos = "AutoCropPhotos";
        private const string _PhotoGalleryEnabled = "PhotoGallery";
        /// <summary>
        /// These are computed once, when the type is first used. With current version "2.1",
        /// AppVersion becomes "V 2.1". BuildVersion wraps the build number in parentheses, and
        /// AppVer falls back to an empty string when no version is reported.
        /// </summary>
        static public string AppVersion = "V " + VersionTracking.CurrentVersion;
        static public string BuildVersion = "(" + VersionTracking.CurrentBuild + ")";
        static public string AppVer = VersionTracking.CurrentVersion ?? "";
        /// <summary>
        /// Used both as the Preferences key and as the default for BackGroundColor, so the property
        /// returns this same hex string until something else is saved.
        /// </summary>
        const string _BackGroundColor = "#10a04c";
        const string _SessionToken = "SessionToken";

        /// <summary>The app's own data folder on the device; a host off a device points it at its data folder.</summary>
        public static string DataFolder = "/data/data/" + AppInfo.PackageName;

        public String ServerDomain = "http://login.fieldaudit.example";
        public String ServerSSLDomain = "https://login.fieldaudit.example";

        /// <summary>
        /// Both this method and GetSyncDomain return ServerSSLDomain unconditionally, whatever
        /// UseSSL or UseSSLSync hold.
        /// </summary>
        public string GetServerDomain()
        {
            return ServerSSLDomain;
        }

        public string GetSyncDomain()
        {
            return ServerSSLDomain;
        }
        /// <summary>
        /// Decides by platform name. Android trusts the reported idiom. Any platform name other
        /// than "ipad" or "android" falls to a size test on the shorter screen side in
        /// device-independent units.
        /// </summary>
        public bool IsTablet()
        {
            bool isTablet = false;
            var deviceType = DeviceInfo.Idiom.ToString();
            var platform = DeviceInfo.Platform.ToString();
            var display = DeviceDisplay.MainDisplayInfo;
            switch(platform.ToLower())
            {
                case "ipad":
                    return true;
                case "android":
                    if (deviceType.ToLower() == "tablet")
                    {
                        isTablet = true;
                    }
                    break;
                default:
                    // The pixel size is divided by density, and the shorter side must reach 460.
                    // Example: 1620×2160 pixels at density 2 gives 810 and 1080; the minimum of
                    // 810 passes, so the result is true.
                    return Math.Min(display.Height / display.Density, display.Width / display.Density) >= 460;
                    
            }
            return isTablet;
        }

        public bool IsEnglish()
        {
            // Because && binds tighter than ||, this reads as: no saved language, OR (platform
            // known AND saved language equals the name of AppsLanguages.en). So English is assumed
            // until another language has been chosen.
            if ((Preferences.Get("UserPreferedLanguage", null) == null) || (DeviceInfo.Platform != DevicePlatform.Unknown ) && (Preferences.Get("UserPreferedLanguage", null) != null) &&
                    (Preferences.Get("UserPreferedLanguage", null) == AppsLanguages.en.ToString()) )
            {
                return true;
            }
            return false;
        }
        

        /// <summary>
        /// Compares the lower-cased platform name, so the result does not depend on how
        /// DevicePlatform capitalises "Android".
        /// </summary>
        public bool IsAndroid()
        { 
            var platform = DeviceInfo.Platform.ToString();
            if (!string.IsNullOrEmpty(platform) && (platform.ToLower() == "android"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the screen width in device-independent units as text, and GetHeaderAsync parses
        /// it back with double.Parse. Example: 1080 pixels at density 2.625 gives about 411.43.
        /// </summary>
        public string ScreenWidth()
        {
            var display = DeviceDisplay.MainDisplayInfo;
            return (display.Width / display.Density).ToString();
        }

        /// <summary>
        /// Returns false only when JobStat is "online" and the device reports no Internet access.
        /// In offline mode it returns true without looking at connectivity. When displayMsg is
        /// true, the user is asked whether to go offline.
        /// </summary>
        public async Task<bool> HasNetwork(bool displayMsg)
        {
            try
            {
                if (JobStat == _JobStat && Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    if (displayMsg == true)
                    {
                        bool result = await Application.Current.MainPage.DisplayAlert(AppResources.LimitedNetworkTitle,
                            AppResources.LimitedNetworkMsg, AppResources.BtnGoOffline, AppResources.BtnCancel);
                        if (result == true)
                        {
                            // Switching to offline makes later checks in this class return true.
                            // It also makes GetHeaderAsync show the red logo and makes CheckFile
                            // look on local storage. Navigation then returns to the login route.
                            JobStat = "offline";
                            await Shell.Current.GoToAsync("//login");
                        }
                    }
                    // False is returned whether or not the user chose to go offline, so the caller
                    // still skips its network work this time.
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception)
            {
                // Any exception thrown while checking, alerting or navigating is reported as
                // "network available", so callers carry on as if online.
                return true;
            }
        }

        public bool HasNetworkNoTime()
        {
            return true;
        }


        public string JobStat
        {
            get
            {
                // Falls back to "online" (see _JobStat) when nothing has been saved yet.
                return Preferences.Get(_JobStat, _JobStat);
            }
            set
            {
                Preferences.Set(_JobStat, value);
            }
        }

        public string UUID
        {
            get
            {
                return Preferences.Get(_UuId, "");
            }
            set
            {
                Preferences.Set(_UuId, value);
            }
        }


        public string Userid
        {
            get
            {
               // "0" is the signed-out user id. Logout writes it back, so "0" also means "no
               // user".
               return Preferences.Get(_UserId, "0");
            }
            set
            {
                Preferences.Set(_UserId, value);
            }
        }

        public string UserType
        {
            get
            {
                return Preferences.Get(_UserType, "");
            }
            set
            {
                Preferences.Set(_UserType, value);
            }
        }

        public string UsersEmail
        {
            get
            {
                return Preferences.Get(_UsersEmail, "");
            }
            set
            {
                Preferences.Set(_UsersEmail, value);
            }
        }

        public string UsersLogin
        {
            get
            {
                return Preferences.Get(_UsersLogin, "");
            }
            set
            {
                Preferences.Set(_UsersLogin, value);
            }
        }

        public string UsersName
        {
            get
            {
                return Preferences.Get(_UsersName, "");
            }
            set
            {
                Preferences.Set(_UsersName, value);
            }
        }

        public string UsersHistoryUrl
        {
            get
            {
                return Preferences.Get(_UsersHistoryUrl, "");
            }
            set
            {
                Preferences.Set(_UsersHistoryUrl, value);
            }
        }

        public string PassCode
        {
            get
            {
                // The passcode is kept in SecureStorage through the two helpers below, not in
                // plain Preferences.
                return GetSecureValue(_PassCode, "");
            }
            set
            {
                SetSecureValue(_PassCode, value);
            }
        }

        /// <summary>
        /// Reads a secret. If an older plain Preferences entry still exists under the same key, the
        /// value is moved into SecureStorage (SetSecureValue also deletes the Preferences copy) and
        /// returned, so this happens once per key. Otherwise it reads SecureStorage and substitutes
        /// defaultValue when nothing is stored.
        /// </summary>
        private static string GetSecureValue(string key, string defaultValue)
        {
            if (Preferences.ContainsKey(key))
            {
                var stored = Preferences.Get(key, defaultValue);
                SetSecureValue(key, stored);
                return stored;
            }
            // Waits synchronously on the async SecureStorage call, so the calling thread,
            // including the UI thread, is held until the read completes.
            var value = SecureStorage.Default.GetAsync(key).GetAwaiter().GetResult();
            return value ?? defaultValue;
        }

        /// <summary>
        /// A null value deletes the secret entirely. Any other value, including "", is stored.
        /// Either way, the plain Preferences entry with the same key is removed so no unprotected
        /// copy remains.
        /// </summary>
        private static void SetSecureValue(string key, string value)
        {
            if (value == null)
            {
                SecureStorage.Default.Remove(key);
            }
            else
            {
                SecureStorage.Default.SetAsync(key, value).GetAwaiter().GetResult();
            }
            Preferences.Remove(key);
        }


        public int Auth
        {
            get
            {
                // 1 means signed in: LoadVariablesAfterSuccessfulLogin sets it and Logout resets
                // it to 0. GetHeaderAsync only queries pending uploads when it equals 1.
                return Preferences.Get(_Auth, 0);
            }
            set
            {
                Preferences.Set(_Auth, value);
            }
        }

        public int AccountID
        { 
            get
            {
                return Preferences.Get(_AccountId, 0);
            }
            set
            {
                Preferences.Set(_AccountId, value);
            }
        }

        public bool IsFree
        {
            get
            {
                // Defaults to true when no account data has been saved.
                return Preferences.Get(_IsFree, true);
            }
            set
            {
                Preferences.Set(_IsFree, value);
            }
        }

        public int FirstTimeInspectionItem
        {
            get
            {
                return Preferences.Get(_FirstTimeInspectionItem, 0);
            }
            set
            {
                Preferences.Set(_FirstTimeInspectionItem, value);
            }
        }

        public int Downloading
        {
            get
            {
                return Preferences.Get(_Downloading, 0);
            }
            set
            {
                Preferences.Set(_Downloading, value);
            }
        }

        public string AccessToken
        {
            get
            {
                return GetSecureValue(_AccessToken, "");
            }
            set
            {
                SetSecureValue(_AccessToken, value);
            }
        }

        public string RefreshToken
        {
            get
            {
                return GetSecureValue(_RefreshToken, "");
            }
            set
            {
                SetSecureValue(_RefreshToken, value);
            }
        }

        public string CurrentJobId
        {
            get
            {
                // "0" is the default, and LoadVariablesAfterSuccessfulLogin resets it to "0" at
                // each sign-in.
                return Preferences.Get(_CurrentJobId, "0");
            }
            set
            {
                Preferences.Set(_CurrentJobId, value);
            }
        }
        public string CurrentJobName
        {
            get
            {
                return Preferences.Get(_CurrentJobName, "none");
            }
            set
            {
                Preferences.Set(_CurrentJobName, value);
            }
        }
        public string CurrentCompany
        {
            get
            {
                return Preferences.Get(_CurrentCompany, "none");
            }
            set
            {
                Preferences.Set(_CurrentCompany, value);
            }
        }

        public string CurrentPlanName
        {
            get
            {
                return Preferences.Get(_CurrentPlanName, "none");
            }
            set
            {
                Preferences.Set(_CurrentPlanName, value);
            }
        }
        public string CurrentCustomerId
        {
            get
            {
                return Preferences.Get(_CurrentCustomerId, "0");
            }
            set
            {
                Preferences.Set(_CurrentCustomerId, value);
            }
        }
        public string JobOrigId
        {
            get
            {
                return Preferences.Get(_JobOrigId, "0");
            }
            set
            {
                Preferences.Set(_JobOrigId, value);
            }
        }

        public string CurrentLocation
        {
            get
            {
                return Preferences.Get(_CurrentLocation, "none");
            }
            set
            {
                Preferences.Set(_CurrentLocation, value);
            }
        }
        public string CurrentJobMode
        {
            get
            {
                return Preferences.Get(_CurrentJobMode, "0");
            }
            set
            {
                Preferences.Set(_CurrentJobMode, value);
            }
        }

        public int CurrentJobType
        {
            get
            {
                // Unlike most job fields this is stored as an int, with default 1.
                return Preferences.Get(_CurrentJobType, 1);
            }
            set
            {
                Preferences.Set(_CurrentJobType, value);
            }
        }
        public string PerpetualJob
        {
            get
            {
                // Stored as a one-letter flag with default "N". UseSSL, UseSSLSync and
                // AutoCropPhotos use the same "N" default.
                return Preferences.Get(_PerpetualJob, "N");
            }
            set
            {
                Preferences.Set(_PerpetualJob, value);
            }
        }

        public string DueDate
        {
            get
            {
                return Preferences.Get(_DueDate, "");
            }
            set
            {
                Preferences.Set(_DueDate, value);
            }
        }

        public string CurrentJobScore
        {
            get
            {
                return Preferences.Get(_CurrentJobScore, "0");
            }
            set
            {
                Preferences.Set(_CurrentJobScore, value);
            }
        }

        public string CurrentGeoSet
        {
            get
            {
                return Preferences.Get(_CurrentGeoSet, "0");
            }
            set
            {
                Preferences.Set(_CurrentGeoSet, value);
            }
        }

        public string CurrentWxSet
        {
            get
            {
                return Preferences.Get(_CurrentWxSet, "0");
            }
            set
            {
                Preferences.Set(_CurrentWxSet, value);
            }
        }

        public string CurrentSignatureSet
        {
            get
            {
                return Preferences.Get(_CurrentSignatureSet, "0");
            }
            set
            {
                Preferences.Set(_CurrentSignatureSet, value);
            }
        }


        public string CurrentSubContractors
        {
            get
            {
                return Preferences.Get(_CurrentSubContractors, "0");
            }
            set
            {
                Preferences.Set(_CurrentSubContractors, value);
            }
        }

        public string DBDownload
        {
            get
            {
                return Preferences.Get(_DBDownload, "");
            }
            set
            {
                Preferences.Set(_DBDownload, value);
            }
        }
        public string DBSyncDate
        {
            get
            {
                return Preferences.Get(_DBSyncDate, "");
            }
            set
            {
                Preferences.Set(_DBSyncDate, value);
            }
        }
        public string AppMode
        {
            get
            {
                return Preferences.Get(_AppMode, "F");
            }
            set
            {
                Preferences.Set(_AppMode, value);
            }
        }

        public string ApplePay
        {
            get
            {
                return Preferences.Get(_ApplePay, "0");
            }
            set
            {
                Preferences.Set(_ApplePay, value);
            }
        }
        public string UseSSL
        {
            get
            {
                return Preferences.Get(_UseSSL, "N");
            }
            set
            {
                Preferences.Set(_UseSSL, value);
            }
        }
        public string UseSSLSync
        {
            get
            {
                return Preferences.Get(_UseSSLSync, "N");
            }
            set
            {
                Preferences.Set(_UseSSLSync, value);
            }
        }

        public string SelectedCatId
        {
            get
            {
                // The key is a literal rather than a constant. The default holds two parts joined
                // by '~'.
                return Preferences.Get("SelectedCatId", "0~0");
            }
            set
            {
                Preferences.Set("SelectedCatId", value);
            }
        }

        public string AutoCropPhotos
        {
            get
            {
                return Preferences.Get(_AutoCropPhotos, "N");
            }
            set
            {
                Preferences.Set(_AutoCropPhotos, value);
            }
        }
        public bool PhotoGalleryEnabled
        {
            get
            {
                return Preferences.Get(_PhotoGalleryEnabled, false);
            }
            set
            {
                Preferences.Set(_PhotoGalleryEnabled, value);
            }
        }

        public string BackGroundColor
        {
            get
            {
                // Until a colour is saved, the stored key string itself is returned as the colour.
                return Preferences.Get(_BackGroundColor, _BackGroundColor);
            }
            set
            {
                Preferences.Set(_BackGroundColor, value);
            }
        }

        public string SessionToken
        {
            get
            {
                // The default is null rather than "", so an unset or cleared session token reads
                // as null. Logout relies on this by assigning null, which deletes the entry.
                return GetSecureValue(_SessionToken, null);
            }
            set
            {
                SetSecureValue(_SessionToken, value);
            }
        }

        public bool IsValvoToEHS
        {
            get
            {
                return false;
            }
        }

        public int SelectedApp
        {
            get
            {
                return Apps.Single.GetInt();
            }
        }


        /// <summary>
        /// Builds a vertical stack: the app name label, then a grid holding the upload badge when
        /// there is one, then a logo image. The database is only touched when Auth is 1, so
        /// signed-out callers get the header without a query.
        /// </summary>
        public async Task<StackLayout> GetHeaderAsync()
        { 
            var sl = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                BackgroundColor = Color.FromArgb("#4a4a4a"),
                Spacing = 0
            };

            var g = new Grid();
            
            if (DeviceInfo.Platform.ToString() == "iOS")
            {
                g.Padding = new Thickness(0, 0, 60, 0);
            }
            else
            {
                g.Padding = new Thickness(0, 0, 65, 0);
            }

            g.RowDefinitions.Add(new RowDefinition());
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            Label lbl = new Label();

            // This is the physical pixel width, not device-independent units, so the 1200
            // threshold depends on screen density.
            double width = DeviceDisplay.MainDisplayInfo.Width; 

            int labelPadding;
             
            // Example: a 1080-pixel-wide screen gets 65 units of left padding, and a
            // 1284-pixel-wide screen gets 80.
            if (width < 1200)
            {
                labelPadding = 65;  
            }
            else
            {
                labelPadding = 80;
            }

            lbl.Text = AppResources.AppName;
           
            if (DeviceInfo.Platform.ToString() == "iOS")
            {
                g.HorizontalOptions = LayoutOptions.Center;
                g.Margin = new Thickness(10, 0, 0, 0);
                lbl.HorizontalOptions = LayoutOptions.Start;
                lbl.Padding = new Thickness(labelPadding, 0, 0, 0);
            }
            else
            {
                g.Margin = new Thickness(0, 0, 10, 0);
                lbl.Padding = new Thickness(65, 0, 0, 0);
            }

            lbl.TextColor = Colors.White;
            lbl.FontAttributes = FontAttributes.Bold;
            lbl.FontSize = 18;
            lbl.HorizontalOptions = LayoutOptions.Start;

            // Assigned after the platform branch, so it replaces the padding set there. On tablets
            // the block below replaces it again with right padding only.
            lbl.Padding = new Thickness(labelPadding, 0, 0, 0);
            if (IsTablet() == true)
            {
                lbl.FontSize = 20;
                g.HorizontalOptions = LayoutOptions.Center;
                lbl.HorizontalTextAlignment = TextAlignment.Start;
                lbl.HorizontalOptions = LayoutOptions.Center;
                lbl.Padding = new Thickness(0, 0, 60, 0);
            }

            sl.Children.Add(lbl);

            if (Auth == 1 )
            {
                List<SafetyInspection.Models.jobs> jl;
                // Jobs whose u column is 'Y' are counted as waiting for upload; their count
                // becomes the badge number.
                string sqlStr = "SELECT * FROM jobs WHERE u = 'Y'";
                jl = await App.Database.QueryJobsTable(sqlStr);
                    
                // The badge is shown only when at least one job is pending and the app is online.
                // Offline, the red logo signals the state instead.
                if (jl.Count > 0 && JobStat == _JobStat)
                {
                    //get upload circle created
                    var circleImage = new Image();
                    circleImage.Source = "jobscircle.png";
                    g.Children.Add(circleImage);

                    //Put upload count label in circle
                    var uploadCountLbl = new Label();
                    // Surrounding spaces widen the label so a single digit is not cramped inside
                    // the circle image.
                    uploadCountLbl.Text = " " + jl.Count.ToString() + " ";
                    uploadCountLbl.BackgroundColor = Colors.Transparent;
                    uploadCountLbl.TextColor = Colors.Red;
                    lbl.FontAttributes = FontAttributes.Bold;
                    uploadCountLbl.HorizontalOptions = LayoutOptions.End;
                    if (IsTablet() == true)
                    {
                        circleImage.HorizontalOptions = LayoutOptions.End;
                        uploadCountLbl.FontSize = 18;
                        uploadCountLbl.Margin = new Thickness(0, 2, 5, 0);
                    }
                    else
                    {
                        uploadCountLbl.FontSize = 13;

                        // On phones the right margin is chosen by width in device-independent
                        // units: above 380 the badge sits 30 units from the edge, otherwise 21.
                        if (double.Parse(ScreenWidth()) > 380)
                        {
                            uploadCountLbl.Margin = new Thickness(0, 5, 30, 0);
                        }
                        else
                        {
                            uploadCountLbl.Margin = new Thickness(0, 5, 21, 0);
                        }
                    }

                    // Tapping the count sets LoginPage.ShowSync before navigating to the login
                    // route, so that page receives the request to show sync.
                    uploadCountLbl.GestureRecognizers.Add(new TapGestureRecognizer
                    {
                        Command = new Command(() =>
                        {
                            LoginPage.ShowSync = true;
                            Shell.Current.GoToAsync("//login");
                        })
                    });

                    g.Children.Add(uploadCountLbl);
                }
            }
               
            sl.Children.Add(g);
                
            var img = new Image
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 18,
            };
            if (IsTablet() == true)
            {
                img.HeightRequest = 25;
            }
            // The normal logo marks online mode and the red logo marks offline mode.
            if (JobStat == _JobStat)
            {
                img.Source = "obdarix_logo.png";
            }
            else
            {
                img.Source = "obdarix_logo_red.png";
            }
            // Right margins differ by platform (60 on iOS, 75 elsewhere), matching the different
            // grid padding set above.
            if (DeviceInfo.Platform.ToString() == "iOS")
            {
                img.Margin = new Thickness(0, 0, 60, 0);
            }
            else
            {
                img.Margin = new Thickness(0, 0, 75, 0);
            }
            sl.Children.Add(img);
            return sl;
        }
        
        /// <summary>
        /// Returns the app's working folder with a trailing '/' and creates it if missing. On iOS
        /// it is Documents under the user profile. On other platforms it is app_appdata under
        /// DataFolder.
        /// </summary>
        public string GetFolderPath() {
            string dbPath = "";

            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                dbPath = Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), "Documents");

                if (!Directory.Exists(dbPath))
                {
                    Directory.CreateDirectory(dbPath);
                }

                dbPath = dbPath + "/";
            }
            else
            {
                dbPath = DataFolder + "/app_appdata/";

                if (!Directory.Exists(dbPath))
                {
                    Directory.CreateDirectory(dbPath);
                }
            }

            return dbPath;

        }

        /// <summary>
        /// Only builds the path and does not create the folder. The iOS path has no trailing
        /// separator, while the other path ends in '/'.
        /// </summary>
        public string GetDatabasePath()
        {
            String databasePath = "";

            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                databasePath = Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), "Library", "Private Documents");
            }
            else
            {
                databasePath = DataFolder + "/databases/";
            }
            return databasePath;
        }

        /// <summary>
        /// Only iOS adds a ".sql" extension, so the name here must match the file each platform
        /// already stores.
        /// </summary>
        public string GetDatabaseFileName()
        {
            String databaseFilename = "";

            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                    databaseFilename = "jsdb2.sql";
            }
            else
            {
                databaseFilename = "jsdb2";
            }
            return databaseFilename;
        }

        /// <summary>
        /// Returns an empty string when the file is found. Otherwise it returns an error message.
        /// Online, the URL is probed with a HEAD request so no body is downloaded. Offline, the
        /// same string is treated as a local file path.
        /// </summary>
        public string CheckFile(string url)
        {
            string errorMessage = "";
            if (JobStat == _JobStat)
            {
                // Create the web request 
                HttpWebResponse response = null;
                // Request creation sits outside the try, and only WebException is caught. Other
                // failures, such as a malformed URL, reach the caller as exceptions.
                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;

                // Set type to HEAD
                request.Method = "HEAD";

                try
                {
                    response = request.GetResponse() as HttpWebResponse;
                }
                catch (WebException wex)
                {
                    errorMessage = wex.Message;
                }
                finally
                {
                    // The response is closed in finally so its connection is released whether or
                    // not the request succeeded.
                    if (response != null)
                        response.Close();
                }
            }
            else
            {// local storage
                // Offline, only the file's existence is checked; its contents are not read.
                if (!File.Exists(url))
                {
                    errorMessage = "Photo not found";
                }
            }
            return errorMessage;
        }

        /// <summary>
        /// Copies the signed-in user's details into storage. The email becomes UsersLogin, while
        /// UsersEmail is left as it was. The password and session token go through SecureStorage.
        /// </summary>
        public void LoadVariablesAfterSuccessfulLogin(InspUser user, string email, string password, bool isPhotoGalleryEnabled, string sessionToken)
        {
            UsersLogin  = email;
            PassCode = password;
            Auth = 1;

            //Save variables to preferences
            UUID = user.UUID;
            Userid = user.UserId;
            UserType = user.Type;
            // int.Parse throws on a non-numeric AccountId. Values assigned above this line are
            // already saved at that point, and the ones below it are not.
            AccountID = int.Parse(user.AccountId);
            IsFree = user.IsFree;
            UsersName = user.Name;
            AppMode = user.Mode;
            UseSSL = user.SSL;
            UseSSLSync = user.SSLS;
            ApplePay = user.ApplePay;
            // Each sign-in starts with no job selected.
            CurrentJobId = "0";
            PhotoGalleryEnabled = isPhotoGalleryEnabled;
            SessionToken = sessionToken;
        }

        /// <summary>
        /// Auth = 0 stops GetHeaderAsync from querying pending uploads. Job and device settings are
        /// not cleared here.
        /// </summary>
        public void Logout()
        {
            //Clear variables to preferences
            Auth = 0;
            // -1 differs from the default of 0 returned before any login, so a signed-out state
            // can be told apart from a fresh install.
            AccountID = -1;
            Userid = "0";

            Userid = "0";
            UUID = "xxxxxx";
            UsersLogin = "";
            // PassCode and RefreshToken are stored as empty strings in SecureStorage. SessionToken
            // is set to null, which deletes its entry so the next read returns null.
            PassCode = "";
            UsersEmail = "";
            UsersName = "";
            RefreshToken = "";
            SessionToken = null;

        }
    }
}
