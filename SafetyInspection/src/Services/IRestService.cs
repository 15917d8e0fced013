/*
 * Declares the web service contract: building parameter dictionaries and posting them,
 * registration, login, user and UUID checks, menus, account settings, and fetching or updating
 * jobs, categories, observations, signatures and photos. Nearly every call returns a Task, so
 * callers await typed lists, response objects, strings or bools. Uploads pass raw byte arrays
 * alongside record IDs.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using SafetyInspection.Models;
using ObdaRix.Models;

namespace SafetyInspection.Services
{
    public interface IRestService
    {
        /// <summary>
        /// obsUserId defaults to null, so it can be omitted. The returned dictionary matches the
        /// parameter type taken by PostWebServiceAsync and the registration, update and settings
        /// calls.
        /// </summary>
        Dictionary<string, string> CreateServiceParameters(string obsUserId = null);
        Task<string> PostWebServiceAsync(string uri, Dictionary<string, string> parameters);
        /// <summary>
        /// Registration is split over two calls: the first yields HttpResponse&lt;string&gt;, the
        /// second HttpResponse&lt;Registration&gt;.
        /// </summary>
        Task<HttpResponse<string>> RegisterStepOneAsync(Dictionary<string, string> parameters);
        Task<HttpResponse<Registration>> RegisterStepTwoAsync(Dictionary<string, string> parameters);
        Task<WebServiceResponse> RegisterInspectionUserProfile(Dictionary<string, string> parameters);
        Task<WebServiceResponse> UpdateSafetyCheckList(Dictionary<string, string> parameters);
        Task<bool> VerifyUUIDAsync();
        Task<bool> IsNewInspectionsAccountCreationFlow();
        Task<List<InspUser>> VerifyUserUUIDAsync();
        Task<string> VerifyUserSSOUUIDAsync();
        Task<List<menu>> GetMenuAsync();
        Task<InspUser> ProcessLoginTokenAsync(string token);
        /// <summary>
        /// Login is split too: step one takes only the username and returns a string, and step two
        /// adds password and access code and returns an ObsUser.
        /// </summary>
        Task<string> UserLoginStepOneAsync(string username);
        Task<ObsUser> UserLoginStepTwoAsync(string username, string password, string accessCode);
        Task ResetPassword(string username);
        Task<string> GetJsonString(System.Net.Http.HttpResponseMessage response);
        Task<WebServiceResponse> CreateUserAccount(Dictionary<string, string> parameters);
        Task<List<job>> GetJobsAsync();
        Task<List<job>> GetJobAsync();
        Task<List<jobsummary>> GetJobSummaryAsync();
        Task<List<jobwx>> GetJobWxAsync(string lat, string lon);
        Task<List<jobsig>> GetJobSigAsync();
        Task<string> UpdateSigAsync(string jobId, string sigNumber, byte[] photo);
        Task<List<jobcat>> GetCategoriesAsync();
        Task<List<jobobs>> GetObservationsAsync();
        Task<List<subCatDisplay>> GetSubCategoriesAsync(string catId);
        Task<List<subCatSearchDisplay>> GetSubCategoriesSearchAsync(string searchText);
        Task<List<Photo>> GetPhotosAsync();
        /// <summary>
        /// itemInstance appears here and in UpdatePhotoAsync, so photos are keyed by subcategory
        /// and instance, not subcategory alone.
        /// </summary>
        Task<List<Photo>> GetSubCatPhotosAsync(string subCatId, string itemInstance);
        Task<string> UpdatePhotoAsync(string jobId, string subCatId, string picRecId, string description, byte[] photo, string itemInstance);
        Task<bool> DeletePhotoAsync(string picRecId);
        Task<bool> GetPhotoControlFlagAsync();
        /// <summary>
        /// One variant takes a string URI and the other a System.Uri.
        /// </summary>
        Task<byte[]> GetByteArrayAsync(string uri);
        Task<byte[]> GetByteArrayAsyncWithExtraHeaders(System.Uri uri);
        Task<System.Net.Http.HttpResponseMessage> PostAsync(string uri, System.Net.Http.HttpContent httpContent);
        Task<string> GetAccountSettings(Dictionary<string, string> parameters);
        Task<bool> GetSRFlags();
    }
}
