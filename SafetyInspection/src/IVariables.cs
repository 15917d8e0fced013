/*
 * Holds shared session, user, account and current-job state as settable properties, and adds
 * helpers for paths, server domains, network checks, device and language queries, header layout,
 * logout and loading state after login. Consumers read and write the same properties through this
 * one contract, so any value set in one place is what the next caller sees, provided one
 * implementation is shared. Two properties are get-only and cannot be assigned through it.
 */
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using SafetyInspection.Models;

namespace SafetyInspection
{
    public interface IVariables
    {
        string JobStat { get; set; }
        string UUID { get; set; }
        string Userid { get; set; }
        string UserType { get; set; }
        string UsersEmail { get; set; }
        string UsersLogin { get; set; }
        string UsersName { get; set; }
        string UsersHistoryUrl { get; set; }
        string PassCode { get; set; }
        /// <summary>
        /// Auth, AccountID, FirstTimeInspectionItem and Downloading are ints rather than bools, so
        /// callers compare numbers instead of testing a flag.
        /// </summary>
        int Auth { get; set; }
        int AccountID { get; set; }
        bool IsFree { get; set; }
        int FirstTimeInspectionItem { get; set; }
        int Downloading { get; set; }
        string AccessToken { get; set; }
        string RefreshToken { get; set; }
        string CurrentJobId { get; set; }
        string CurrentJobName { get; set; }
        string CurrentCompany { get; set; }
        string CurrentPlanName { get; set; }
        string CurrentCustomerId { get; set; }
        string JobOrigId { get; set; }
        string CurrentLocation { get; set; }
        string CurrentJobMode { get; set; }
        int CurrentJobType { get; set; }
        string PerpetualJob { get; set; }
        string DueDate { get; set; }
        string CurrentJobScore { get; set; }
        string CurrentGeoSet { get; set; }
        string CurrentWxSet { get; set; }
        string CurrentSignatureSet { get; set; }
        string CurrentSubContractors { get; set; }
        string DBDownload { get; set; }
        string DBSyncDate { get; set; }
        string AppMode { get; set; }
        string ApplePay { get; set; }
        /// <summary>
        /// UseSSL, UseSSLSync, AutoCropPhotos, ApplePay and AppMode are typed as strings, so any
        /// on/off meaning must come from comparing text, not from a bool.
        /// </summary>
        string UseSSL { get; set; }
        string UseSSLSync { get; set; }
        string SelectedCatId { get; set; }
        string AutoCropPhotos { get; set; }
        bool PhotoGalleryEnabled { get; set; }
        string BackGroundColor { get; set; }
        string SessionToken { get; set; }

        /// <summary>
        /// These two are get-only, so their values come from the implementation and callers cannot
        /// set them through this interface.
        /// </summary>
        bool IsValvoToEHS { get; }
        int SelectedApp { get; }

        string GetFolderPath();
        /// <summary>
        /// Returns a MAUI StackLayout, which ties this contract to the MAUI UI layer.
        /// </summary>
        Task<StackLayout> GetHeaderAsync();
        string GetServerDomain();
        string GetSyncDomain();
        /// <summary>
        /// HasNetwork is awaited and takes a displayMsg flag, while HasNetworkNoTime returns a bool
        /// directly without awaiting.
        /// </summary>
        Task<bool> HasNetwork(bool displayMsg);
        bool HasNetworkNoTime();
        bool IsTablet();
        bool IsEnglish();
        bool IsAndroid();
        string ScreenWidth();
        string GetDatabasePath();
        string GetDatabaseFileName();
        string CheckFile(string url);
        void Logout();
        /// <summary>
        /// Takes the user record, credentials, gallery flag and session token in one call, so
        /// login-related state can be filled in a single step.
        /// </summary>
        void LoadVariablesAfterSuccessfulLogin(InspUser user, string email, string password, bool isPhotoGalleryEnabled, string sessionToken);
    }
}
