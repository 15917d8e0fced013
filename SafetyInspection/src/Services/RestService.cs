/*
 * Wraps the server's web-service endpoints in typed async calls. Each method builds a dictionary
 * of form fields, mostly from the shared IVariables session (user id, UUID, current job id,
 * account id). It posts them form-encoded or as multipart, then turns the reply into a model, a
 * string or a flag. Replies are read through GetJsonString, which applies RemoveXmlElements before
 * Newtonsoft deserialization, and every request uses a fresh HttpClient from
 * GetClientWithAuthorization. Most methods turn a non-success status into null, false or default,
 * and pass a 401 to the optional unauthorized command, so session values must be set in IVariables
 * before calling them.
 */
using Quararel.Maui.Extensions;
using Quararel.Maui.Helpers;
using Splat;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Application = Microsoft.Maui.Controls.Application;
using HttpResponse = ObdaRix.Models.HttpResponse<string>;

namespace SafetyInspection.Services
{
    public class RestService : IRestService
    {
        /// <summary>
        /// Source of the server domain, user id, UUID, current job id, account id and session
        /// token; every method reads these at call time rather than caching them here.
        /// </summary>
        private readonly IVariables _Variables;
        /// <summary>
        /// Command run with the response's reason phrase when a request returns 401; it stays null
        /// when the constructor gets none, and then a 401 is only turned into the method's null or
        /// false result.
        /// </summary>
        private readonly ICommand _unauthorizedCommand;
        /// <summary>
        /// Each URL property joins the current server domain with a fixed service path on every
        /// read, so a changed domain applies to the next request without rebuilding this service.
        /// </summary>
        public string UserUUIDUrl => _Variables.GetServerDomain() + "/loginserv.asmx/getuseruuid";
        public string UserSSOUUIDUrl => _Variables.GetServerDomain() + "/loginserv.asmx/checkuseruuid";
        public string CreateAccountUrl => _Variables.GetServerDomain() + "/loginserv.asmx/CreateAccount";
        public string VerifyUUIDUrl => _Variables.GetServerDomain() + "/loginserv.asmx/VerifyUUID";
        public string GetMenuUrl => _Variables.GetServerDomain() + "/loginserv.asmx/GetMenu";
        public string ProcessLoginTokenUrl => _Variables.GetServerDomain() + "/loginserv.asmx/processloginToken";
        public string UserLoginStepOneUrl => _Variables.GetServerDomain() + "/loginserv.asmx/UserLoginStepOne";
        public string UserLoginStepTwoUrl => _Variables.GetServerDomain() + "/loginserv.asmx/UserLoginStepTwo";
        public string ResetPasswordUrl => _Variables.GetServerDomain() + "/loginserv.asmx/ResetPassword";
        public string GetAdsUrl => _Variables.GetServerDomain() + "/loginserv.asmx/GetAds";
        public string GetPhotoContolFlagUrl => _Variables.GetServerDomain() + "/loginserv.asmx/GetPhotoControlFlag";
        public string SafetyDocsUrl => _Variables.GetServerDomain() + "/SafetyDocs.asmx/GetSafetyDocs";
        public string LoadInspectionsUrl => _Variables.GetServerDomain() + "/loginserv.asmx/getjobs";
        public string LoadInspectionUrl => _Variables.GetServerDomain() + "/loginserv.asmx/getjob";
        public string LoadInspectionSummaryUrl => _Variables.GetServerDomain() + "/loginserv.asmx/getJobSummary";
        public string LoadInspectionCategoriesUrl => _Variables.GetServerDomain() + "/loginserv.asmx/getjobcategory";
        public string LoadInspectionSubCategoriesUrl => _Variables.GetServerDomain() + "/loginserv.asmx/getjobsubcategory";
        public string LoadInspectionSubCategoriesSearchUrl => _Variables.GetServerDomain() + "/loginserv.asmx/getjobsubcategorysearch";
        public string LoadInspectionObservationsUrl => _Variables.GetServerDomain() + "/loginserv.asmx/getjobobs";
        public string LoadWxUrl => _Variables.GetServerDomain() + "/loginserv.asmx/GetWxByLatAndLon";
        public string LoadSigUrl => _Variables.GetServerDomain() + "/loginserv.asmx/selectSignature";
        public string PhotoUrl => _Variables.GetServerDomain() + "/loginserv.asmx/getpictures";
        public string SubCatPhotoUrl => _Variables.GetServerDomain() + "/loginserv.asmx/getpicturesSubCatIdV2";
        public string FileUploadUrl => _Variables.GetServerDomain() + "/loginserv.asmx/fileupload";
        public string DeletePhotoUrl => _Variables.GetServerDomain() + "/loginserv.asmx/deletePicture";

        public string LoadAccountSettings => _Variables.GetServerDomain() + "/loginserv.asmx/getAccountSettings";

        public string GetSRFlagsUrl => _Variables.GetServerDomain() + "/loginserv.asmx/GetSRFlags";

        /// <summary>
        /// Both arguments are optional: a missing IVariables is resolved from the Splat service
        /// locator, while a missing unauthorized command is left null.
        /// </summary>
        public RestService(IVariables? variables = null, ICommand? unauthorizedCommand = null)
        {
            _Variables = variables ?? Locator.Current.GetService<IVariables>();

            if (unauthorizedCommand != null)
            {
                _unauthorizedCommand = unauthorizedCommand;
            }
        }

        /// <summary>
        /// Lists jobs for the signed-in user with jobtype fixed at "1"; returns null on a
        /// non-success status.
        /// </summary>
        public async Task<List<Models.job>> GetJobsAsync()
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>()
            {
                ["userid"] = _Variables.Userid,
                ["jobtype"] = "1",
                ["uuid"] = _Variables.UUID
            };

            return await PostAndReturnList<Models.job>(LoadInspectionsUrl, parameters);
        }

        /// <summary>
        /// Fetches the job named by CurrentJobId, still typed as a list because PostAndReturnList
        /// always deserializes a JSON array.
        /// </summary>
        public async Task<List<Models.job>> GetJobAsync()
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>()
            {
                ["userid"] = _Variables.Userid,
                ["jobid"] = _Variables.CurrentJobId,
                ["uuid"] = _Variables.UUID
            };

            return await PostAndReturnList<Models.job>(LoadInspectionUrl, parameters);
        }

        /// <summary>
        /// Same user, job and UUID fields as GetJobAsync, aimed at the job-summary endpoint.
        /// </summary>
        public async Task<List<Models.jobsummary>> GetJobSummaryAsync()
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>()
            {
                ["userid"] = _Variables.Userid,
                ["jobid"] = _Variables.CurrentJobId,
                ["uuid"] = _Variables.UUID
            };

            return await PostAndReturnList<Models.jobsummary>(LoadInspectionSummaryUrl, parameters);
        }

        /// <summary>
        /// Weather lookup for the current job; lat and lon are sent as given, unparsed, and this
        /// call sends the syskey in place of the UUID.
        /// </summary>
        public async Task<List<Models.jobwx>> GetJobWxAsync(string lat, string lon)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>()
            {
                ["userid"] = _Variables.Userid,
                ["jobid"] = _Variables.CurrentJobId,
                ["lat"] = lat,
                ["lon"] = lon,
                ["syskey"] = "YOUR_SYSKEY"
            };

            return await PostAndReturnList<Models.jobwx>(LoadWxUrl, parameters);
        }

        /// <summary>
        /// Reads signature records for the current job; returns null on a non-success status.
        /// </summary>
        public async Task<List<Models.jobsig>> GetJobSigAsync()
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>()
            {
                ["userid"] = _Variables.Userid,
                ["jobid"] = _Variables.CurrentJobId,
                ["uuid"] = _Variables.UUID
            };

            return await PostAndReturnList<Models.jobsig>(LoadSigUrl, parameters);
        }

        /// <summary>
        /// Uploads a signature image through the same fileupload endpoint as photos. Here subcatid,
        /// picRecId and itemInstance are "0" and sig carries sigNumber, whereas UpdatePhotoAsync
        /// sets sig to "0".
        /// </summary>
        public async Task<string> UpdateSigAsync(string jobId, string sigNumber, byte[] photo)
        {
            // Starts from the accountId, syskey and userId fields; the keys set below are added to
            // that fresh dictionary.
            Dictionary<string, string> parameters = CreateServiceParameters();

            parameters["jobid"] = jobId;
            parameters["subcatid"] = "0";
            parameters["picRecId"] = "0";
            parameters["desc"] = "";
            parameters["sig"] = sigNumber;
            parameters["itemInstance"] = "0";

            var content = new MultipartFormDataContent();

            // Each form field becomes its own string part named by its key.
            foreach (var item in parameters)
            {
                content.Add(new StringContent(item.Value), item.Key);
            }

            // The whole byte array is wrapped in a memory stream and sent as the part named img
            // with a fixed file name.
            content.Add(new StreamContent(new MemoryStream(photo)), "img", "filename.jpg");

            using (HttpClient http = GetClientWithAuthorization())
            {
                var response = await http.PostAsync(FileUploadUrl, content);

                // Returns the reason phrase whatever the status code; unlike UpdatePhotoAsync,
                // this method does not pass a 401 to the unauthorized command.
                return response.ReasonPhrase;
            }
        }

        /// <summary>
        /// Top-level categories of the current job, requested with catid "0".
        /// </summary>
        public async Task<List<Models.jobcat>> GetCategoriesAsync()
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>()
            {
                ["userid"] = _Variables.Userid,
                ["jobid"] = _Variables.CurrentJobId.ToString(),
                ["catid"] = "0",
                ["uuid"] = _Variables.UUID
            };

            return await PostAndReturnList<Models.jobcat>(LoadInspectionCategoriesUrl, parameters);
        }

        /// <summary>
        /// Sub-categories under the given category id of the current job.
        /// </summary>
        public async Task<List<Models.subCatDisplay>> GetSubCategoriesAsync(string catId)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>()
            {
                ["userid"] = _Variables.Userid,
                ["jobid"] = _Variables.CurrentJobId.ToString(),
                ["uuid"] = _Variables.UUID,
                ["catid"] = catId
            };

            return await PostAndReturnList<Models.subCatDisplay>(LoadInspectionSubCategoriesUrl, parameters);
        }

        /// <summary>
        /// The search text is sent as entered; FormUrlEncodedContent takes care of escaping it for
        /// the form body.
        /// </summary>
        public async Task<List<Models.subCatSearchDisplay>> GetSubCategoriesSearchAsync(string searchText)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>()
            {
                ["userid"] = _Variables.Userid,
                ["jobid"] = _Variables.CurrentJobId.ToString(),
                ["uuid"] = _Variables.UUID,
                ["catid"] = "0",
                ["searchText"] = searchText
            };

            return await PostAndReturnList<Models.subCatSearchDisplay>(LoadInspectionSubCategoriesSearchUrl, parameters);
        }

        /// <summary>
        /// Observations of the current job, with iteminstance fixed at "-1" for every call.
        /// </summary>
        public async Task<List<Models.jobobs>> GetObservationsAsync()
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>()
            {
                ["userid"] = _Variables.Userid,
                ["jobid"] = _Variables.CurrentJobId.ToString(),
                ["uuid"] = _Variables.UUID,
                ["iteminstance"] = "-1",

            };

            return await PostAndReturnList<Models.jobobs>(LoadInspectionObservationsUrl, parameters);
        }

        /// <summary>
        /// All photo records of the current job.
        /// </summary>
        public async Task<List<Models.Photo>> GetPhotosAsync()
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>()
            {
                ["userid"] = _Variables.Userid,
                ["uuid"] = _Variables.UUID,
                ["jobid"] = _Variables.CurrentJobId.ToString()
            };

            return await PostAndReturnList<Models.Photo>(PhotoUrl, parameters);
        }

        /// <summary>
        /// Photo records narrowed to one sub-category and item instance of the current job.
        /// </summary>
        public async Task<List<Models.Photo>> GetSubCatPhotosAsync(string subCatId, string itemInstance)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>()
            {
                ["userid"] = _Variables.Userid,
                ["uuid"] = _Variables.UUID,
                ["jobid"] = _Variables.CurrentJobId.ToString(),
                ["subCatId"] = subCatId,
                ["itemInstance"] = itemInstance

            };

            return await PostAndReturnList<Models.Photo>(SubCatPhotoUrl, parameters);
        }

        /// <summary>
        /// Multipart upload of a photo with its sub-category, record id, description and item
        /// instance.
        /// </summary>
        public async Task<string> UpdatePhotoAsync(string jobId, string subCatId, string picRecId, string description, byte[] photo, string itemInstance)
        {
            Dictionary<string, string> parameters = CreateServiceParameters();

            parameters["jobid"] = jobId;
            parameters["subcatid"] = subCatId;
            parameters["picRecId"] = picRecId;
            parameters["desc"] = description;
            parameters["sig"] = "0";
            parameters["itemInstance"] = itemInstance;

            var content = new MultipartFormDataContent();

            foreach (var item in parameters)
            {
                content.Add(new StringContent(item.Value), item.Key);
            }

            content.Add(new StreamContent(new MemoryStream(photo)), "img", "filename.jpg");

            using (HttpClient http = GetClientWithAuthorization())
            {
                var response = await http.PostAsync(FileUploadUrl, content);

                // Both branches return the reason phrase, so a caller can tell success from
                // failure only by that text; the failure branch first hands a 401 to the
                // unauthorized command.
                if (!response.IsSuccessStatusCode)
                {
                    TryHandleUnauthorizedResponse(response);
                    return response.ReasonPhrase;
                }

                return response.ReasonPhrase;
            }
        }

        /// <summary>
        /// True means only that the server answered with a 2xx status; the response body is never
        /// read.
        /// </summary>
        public async Task<bool> DeletePhotoAsync(string picRecId)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>()
            {
                ["userid"] = _Variables.Userid,
                ["uuid"] = _Variables.UUID,
                ["picRecId"] = picRecId
            };

            return await PostAndReturnSuccess(DeletePhotoUrl, parameters);
        }

        /// <summary>
        /// The caller supplies every form field, and no session values are added. Returns null on a
        /// non-success status or a blank body, otherwise the body deserialized as
        /// HttpResponse&lt;string&gt; through the alias at the top.
        /// </summary>
        public async Task<HttpResponse> RegisterStepOneAsync(Dictionary<string, string> parameters)
        {
            using (HttpClient http = GetClientWithAuthorization())
            {
                var response = await http.PostAsync(_Variables.GetServerDomain() + "/loginserv.asmx/CreateInspectionUserStepOne", new FormUrlEncodedContent(parameters));

                if (!response.IsSuccessStatusCode)
                {
                    TryHandleUnauthorizedResponse(response);
                    return null;
                }

                string json = await GetJsonString(response);

                if (string.IsNullOrWhiteSpace(json))
                {
                    return null;
                }

                return Newtonsoft.Json.JsonConvert.DeserializeObject<HttpResponse>(json);
            }
        }
        /// <summary>
        /// Same flow as RegisterStepOneAsync, but the payload is deserialized as a Registration.
        /// </summary>
        public async Task<ObdaRix.Models.HttpResponse<SafetyInspection.Models.Registration>> RegisterStepTwoAsync(Dictionary<string, string> parameters)
        {
            using (HttpClient http = GetClientWithAuthorization())
            {
                var response = await http.PostAsync(_Variables.GetServerDomain() + "/loginserv.asmx/CreateInspectionUserStepTwo", new FormUrlEncodedContent(parameters));

                if (!response.IsSuccessStatusCode)
                {
                    TryHandleUnauthorizedResponse(response);
                    return null;
                }

                string json = await GetJsonString(response);

                if (string.IsNullOrWhiteSpace(json))
                {
                    return null;
                }

                return Newtonsoft.Json.JsonConvert.DeserializeObject<ObdaRix.Models.HttpResponse<SafetyInspection.Models.Registration>>(json);
            }
        }

        /// <summary>
        /// Same post, null-on-failure and null-on-blank flow as the registration steps, yielding a
        /// WebServiceResponse.
        /// </summary>
        public async Task<ObdaRix.Models.WebServiceResponse> RegisterInspectionUserProfile(Dictionary<string, string> parameters)
        {
            using (HttpClient http = GetClientWithAuthorization())
            {
                var response = await http.PostAsync(_Variables.GetServerDomain() + "/loginserv.asmx/CompleteInspectionUserProfile", new FormUrlEncodedContent(parameters));

                if (!response.IsSuccessStatusCode)
                {
                    TryHandleUnauthorizedResponse(response);
                    return null;
                }

                string json = await GetJsonString(response);

                if (string.IsNullOrWhiteSpace(json))
                {
                    return null;
                }

                return Newtonsoft.Json.JsonConvert.DeserializeObject<ObdaRix.Models.WebServiceResponse>(json);
            }
        }
        /// <summary>
        /// Posts caller-built checklist fields and follows the same null rules as
        /// RegisterInspectionUserProfile.
        /// </summary>
        public async Task<ObdaRix.Models.WebServiceResponse> UpdateSafetyCheckList(Dictionary<string, string> parameters)
        {
            using (HttpClient http = GetClientWithAuthorization())
            {
                var response = await http.PostAsync(_Variables.GetServerDomain() + "/loginserv.asmx/UpdateSafetyCheckList", new FormUrlEncodedContent(parameters));

                if (!response.IsSuccessStatusCode)
                {
                    TryHandleUnauthorizedResponse(response);
                    return null;
                }

                string json = await GetJsonString(response);

                if (string.IsNullOrWhiteSpace(json))
                {
                    return null;
                }

                return Newtonsoft.Json.JsonConvert.DeserializeObject<ObdaRix.Models.WebServiceResponse>(json);
            }
        }

        /// <summary>
        /// The result is true unless the body is blank or contains "Invalid", compared
        /// case-sensitively. For example "Invalid UUID" gives false, "{}" gives true, and a
        /// non-success status gives false.
        /// </summary>
        public async Task<bool> VerifyUUIDAsync()
        {
            var values = new Dictionary<string, string>();

            values["username"] = _Variables.UsersLogin;
            values["uuid"] = _Variables.UUID;
            // The tablet field is "1" when IsTablet reports a tablet, otherwise "0";
            // UserLoginStepOneAsync and UserLoginStepTwoAsync send the same field.
            values["tablet"] = _Variables.IsTablet() ? "1" : "0";
            values["syskey"] = "YOUR_SYSKEY";

            using (HttpClient http = GetClientWithAuthorization())
            {
                var response = await http.PostAsync(VerifyUUIDUrl, new FormUrlEncodedContent(values));

                if (!response.IsSuccessStatusCode)
                {
                    TryHandleUnauthorizedResponse(response);
                    return false;
                }

                string json = await GetJsonString(response);

                return !(string.IsNullOrWhiteSpace(json) || json.Contains("Invalid"));
            }
        }

        /// <summary>
        /// Sends the stored login and passcode. The syskey field joins the syskey, platform name,
        /// static app version and device model with "~" separators. Returns the deserialized user
        /// array, or null on a non-success status.
        /// </summary>
        public async Task<List<Models.InspUser>> VerifyUserUUIDAsync()
        {
            var values = new Dictionary<string, string>();

            values["username"] = _Variables.UsersLogin;
            values["password"] = _Variables.PassCode;
            values["syskey"] = "YOUR_SYSKEY" + "~" + DeviceInfo.Platform.ToString() + "~" + Variables.AppVer + "~" + DeviceInfo.Model;

            using (HttpClient http = GetClientWithAuthorization())
            {
                var response = await http.PostAsync(UserUUIDUrl, new FormUrlEncodedContent(values));

                if (!response.IsSuccessStatusCode)
                {
                    TryHandleUnauthorizedResponse(response);
                    return null;
                }

                string json = await GetJsonString(response);
                return Newtonsoft.Json.JsonConvert.DeserializeObject<List<Models.InspUser>>(json);
            }
        }

        /// <summary>
        /// Returns the raw body with CRLF pairs and double quotes removed, so a reply of
        /// "\"abc\"\r\n" becomes abc. Returns null on a non-success status.
        /// </summary>
        public async Task<string> VerifyUserSSOUUIDAsync()
        {
            var values = new Dictionary<string, string>();

            values["userid"] = _Variables.Userid;
            values["uuid"] = _Variables.UUID;
            values["syskey"] = "YOUR_SYSKEY" + "~" + DeviceInfo.Platform.ToString() + "~" + Variables.AppVer + "~" + DeviceInfo.Model;

            using (HttpClient http = GetClientWithAuthorization())
            {
                var response = await http.PostAsync(UserSSOUUIDUrl, new FormUrlEncodedContent(values));

                if (!response.IsSuccessStatusCode)
                {
                    TryHandleUnauthorizedResponse(response);
                    return null;
                }

                string json = await GetJsonString(response);
                return json.Replace("\r\n", "").Replace("\"", "");
            }
        }

        /// <summary>
        /// Menu entries requested with only the three fields from CreateServiceParameters.
        /// </summary>
        public async Task<List<Models.menu>> GetMenuAsync()
        {
            var parameters = CreateServiceParameters();

            using (HttpClient http = GetClientWithAuthorization())
            {
                var response = await http.PostAsync(GetMenuUrl, new FormUrlEncodedContent(parameters));

                if (!response.IsSuccessStatusCode)
                {
                    TryHandleUnauthorizedResponse(response);
                    return null;
                }

                string json = await GetJsonString(response);
                return Newtonsoft.Json.JsonConvert.DeserializeObject<List<Models.menu>>(json);
            }
        }

        /// <summary>
        /// Exchanges a token for a user. The result is the first element of the returned array, or
        /// null when the status fails, the array is empty, or the body deserializes to null.
        /// </summary>
        public async Task<Models.InspUser> ProcessLoginTokenAsync(string token)
        {
            var values = new Dictionary<string, string>();
            values["syskey"] = "YOUR_SYSKEY";
            values["token"] = token;

            using (HttpClient http = GetClientWithAuthorization())
            {
                var response = await http.PostAsync(ProcessLoginTokenUrl, new FormUrlEncodedContent(values));

                if (!response.IsSuccessStatusCode)
                {
                    TryHandleUnauthorizedResponse(response);
                    return null;
                }

                string json = await GetJsonString(response);
                return Newtonsoft.Json.JsonConvert.DeserializeObject<List<Models.InspUser>>(json)?.FirstOrDefault();
            }
        }

        /// <summary>
        /// The body is deserialized as a JSON string literal, so a reply of "\"ok\"" yields ok; a
        /// bare unquoted word would not parse.
        /// </summary>
        public async Task<string> UserLoginStepOneAsync(string username)
        {
            var values = new Dictionary<string, string>();

            values["username"] = username;
            values["uuid"] = _Variables.UUID;
            values["tablet"] = _Variables.IsTablet() ? "1" : "0";
            values["syskey"] = "YOUR_SYSKEY";

            using (HttpClient http = GetClientWithAuthorization())
            {
                var response = await http.PostAsync(UserLoginStepOneUrl, new FormUrlEncodedContent(values));

                if (!response.IsSuccessStatusCode)
                {
                    TryHandleUnauthorizedResponse(response);
                    return null;
                }

                string json = await GetJsonString(response);
                return Newtonsoft.Json.JsonConvert.DeserializeObject<string>(json);
            }
        }

        /// <summary>
        /// Second login step. Returns the first ObsUser of the reply array, or null on a
        /// non-success status, a blank body or an empty array.
        /// </summary>
        public async Task<Models.ObsUser> UserLoginStepTwoAsync(string username, string password, string accessCode)
        {
            var values = new Dictionary<string, string>();

            values["username"] = username;
            values["password"] = password;
            values["uuid"] = _Variables.UUID;
            values["accessCode"] = accessCode;
            values["tablet"] = _Variables.IsTablet() ? "1" : "0";
            values["syskey"] = "YOUR_SYSKEY";

            using (HttpClient http = GetClientWithAuthorization())
            {
                var response = await http.PostAsync(UserLoginStepTwoUrl, new FormUrlEncodedContent(values));

                if (!response.IsSuccessStatusCode)
                {
                    TryHandleUnauthorizedResponse(response);
                    return null;
                }

                string json = await GetJsonString(response);

                if (string.IsNullOrWhiteSpace(json))
                {
                    return null;
                }

                return Newtonsoft.Json.JsonConvert.DeserializeObject<List<Models.ObsUser>>(json)?.FirstOrDefault();
            }
        }

        /// <summary>
        /// The response is not inspected, so the caller learns nothing of the outcome beyond an
        /// exception thrown by PostAsync itself.
        /// </summary>
        public async Task ResetPassword(string username)
        {
            var values = new Dictionary<string, string>();

            values["username"] = username;
            values["syskey"] = "YOUR_SYSKEY";

            using (HttpClient http = GetClientWithAuthorization())
            {
                await http.PostAsync(ResetPasswordUrl, new FormUrlEncodedContent(values));
            }
        }

        /// <summary>
        /// Used by every typed call: reads the whole body as text and passes it through
        /// RemoveXmlElements before callers parse or compare it.
        /// </summary>
        public async Task<string> GetJsonString(HttpResponseMessage response)
        {
            var respContent = await response.Content.ReadAsStringAsync();
            var cleanedupContent = respContent.RemoveXmlElements();

            return cleanedupContent;
        }

        #region private functions                
        /// <summary>
        /// List form of PostAndReturnItem, giving List&lt;T&gt; on success or null on a non-success
        /// status.
        /// </summary>
        private async Task<List<T>> PostAndReturnList<T>(string url, Dictionary<string, string> parameters)
        {
            return await PostAndReturnItem<List<T>>(url, parameters);
        }

        /// <summary>
        /// Shared post-and-parse path. A non-success status gives default(T), which is null for
        /// reference types such as List&lt;T&gt;, while a JSON error thrown by DeserializeObject
        /// reaches the caller.
        /// </summary>
        private async Task<T> PostAndReturnItem<T>(string url, Dictionary<string, string> parameters)
        {
            using (HttpClient http = GetClientWithAuthorization())
            {
                var response = await http.PostAsync(url, new FormUrlEncodedContent(parameters));

                if (!response.IsSuccessStatusCode)
                {
                    TryHandleUnauthorizedResponse(response);
                    return default(T);
                }

                string json = await GetJsonString(response);
                return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json);
            }
        }

        /// <summary>
        /// Status-only variant: true for 2xx, false otherwise, without reading the body.
        /// </summary>
        private async Task<bool> PostAndReturnSuccess(string url, Dictionary<string, string> parameters)
        {
            using (HttpClient http = GetClientWithAuthorization())
            {
                var response = await http.PostAsync(url, new FormUrlEncodedContent(parameters));

                if (!response.IsSuccessStatusCode)
                {
                    TryHandleUnauthorizedResponse(response);
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Unlike the typed calls, this path strips tags with the StripXml regex instead of
        /// RemoveXmlElements. Any exception during the post or read is caught and leaves the result
        /// null.
        /// </summary>
        public async Task<string> PostWebServiceAsync(string uri, Dictionary<string, string> parameters)
        {
            string contentdata = null;

            using (HttpClient http = GetClientWithAuthorization())
            {
                try
                {
                    var response = await http.PostAsync(uri, new FormUrlEncodedContent(parameters));

                    if (!response.IsSuccessStatusCode)
                    {
                        TryHandleUnauthorizedResponse(response);
                        return null;
                    }

                    contentdata = await response.Content.ReadAsStringAsync();

                    contentdata = StripXml(contentdata);
                }
                catch (Exception)
                {
                }
            }

            return contentdata;
        }


        /// <summary>
        /// Builds a new dictionary on each call, so callers such as UpdateSigAsync and
        /// UpdatePhotoAsync can add keys without affecting one another.
        /// </summary>
        public Dictionary<string, string> CreateServiceParameters(string obsUserId = null)
        {
            return new Dictionary<string, string>
            {
                ["accountId"] = _Variables.AccountID.ToString(),
                ["syskey"] = "YOUR_SYSKEY",
                ["userId"] = _Variables.Userid
            };

        }

        /// <summary>
        /// Sends only the account id, with no syskey or UUID, and applies the same
        /// blank-or-"Invalid" rule as VerifyUUIDAsync to decide the flag.
        /// </summary>
        public async Task<bool> GetPhotoControlFlagAsync()
        {
            var values = new Dictionary<string, string>();

            values["accountid"] = _Variables.AccountID.ToString();

            using (HttpClient http = GetClientWithAuthorization())
            {
                var response = await http.PostAsync(GetPhotoContolFlagUrl, new FormUrlEncodedContent(values));

                if (!response.IsSuccessStatusCode)
                {
                    TryHandleUnauthorizedResponse(response);
                    return false;
                }

                string json = await GetJsonString(response);

                return !(string.IsNullOrWhiteSpace(json) || json.Contains("Invalid"));
            }
        }


        /// <summary>
        /// The lazy pattern removes each tag on its own, so "&lt;string&gt;42&lt;/string&gt;"
        /// becomes "42". Because "." does not match a newline here, a tag broken across lines is
        /// left in place.
        /// </summary>
        private static string StripXml(string input)
        {
            return Regex.Replace(input, @"<.*?>", string.Empty);
        }

        /// <summary>
        /// Creates a new client per call, which each caller disposes with using. The bearer header
        /// is set only when SessionToken is non-empty; otherwise the request goes without an
        /// Authorization header.
        /// </summary>
        private HttpClient GetClientWithAuthorization()
        {
            HttpClient client = new HttpClient();

            if (!string.IsNullOrEmpty(_Variables.SessionToken))
            {
                client.DefaultRequestHeaders.Authorization =
                    new AuthenticationHeaderValue("Bearer", _Variables.SessionToken);
            }

            return client;
        }

        /// <summary>
        /// HttpClient.GetByteArrayAsync throws on a non-success status instead of returning null,
        /// and no 401 is passed to the unauthorized command here.
        /// </summary>
        public async Task<byte[]> GetByteArrayAsync(string uri)
        {
            using (HttpClient http = GetClientWithAuthorization())
            {
                return await http.GetByteArrayAsync(uri);
            }
        }

        /// <summary>
        /// The Accept and User-Agent headers are added to this call's own client only, since every
        /// client is created per call.
        /// </summary>
        public async Task<byte[]> GetByteArrayAsyncWithExtraHeaders(Uri uri)
        {
            using (HttpClient http = GetClientWithAuthorization())
            {
                http.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("image/png"));
                http.DefaultRequestHeaders.Add("User-Agent", "ObdaRix-Android");
                return await http.GetByteArrayAsync(uri);
            }
        }

        /// <summary>
        /// Returns the raw response for the caller to inspect; no status check or 401 handling is
        /// done here.
        /// </summary>
        public async Task<HttpResponseMessage> PostAsync(string uri, HttpContent httpContent)
        {
            using (HttpClient http = GetClientWithAuthorization())
            {
                return await http.PostAsync(uri, httpContent);
            }
        }

        /// <summary>
        /// Acts only on status 401 when a command was supplied, passing the reason phrase as the
        /// command parameter; every other status is left to the calling method.
        /// </summary>
        private void TryHandleUnauthorizedResponse(HttpResponseMessage httpResponse)
        {
            if (httpResponse.StatusCode == System.Net.HttpStatusCode.Unauthorized && _unauthorizedCommand != null)
            {
                _unauthorizedCommand.Execute(httpResponse.ReasonPhrase);
            }
        }

        #endregion private functions                
        /// <summary>
        /// The only GET in the class. It sends no form fields, so the server sees just the bearer
        /// header, and it returns null on a non-success status or a blank body.
        /// </summary>
        private async Task<Models.InspectionDefaultFlags> GetInspectionDefaultFlags()
        {
            using (HttpClient http = GetClientWithAuthorization())
            {
                var response = await http.GetAsync(_Variables.GetServerDomain() + "/loginserv.asmx/GetDefaultFlags");

                if (!response.IsSuccessStatusCode)
                {
                    TryHandleUnauthorizedResponse(response);
                    return null;
                }

                string json = await GetJsonString(response);

                if (string.IsNullOrWhiteSpace(json))
                {
                    return null;
                }

                return Newtonsoft.Json.JsonConvert.DeserializeObject<Models.InspectionDefaultFlags>(json);
            }
        }

        /// <summary>
        /// False whenever the flags cannot be fetched or parsed to a non-null object; otherwise it
        /// returns the server's UseNewInspectionsAccountCreationFlow value.
        /// </summary>
        public async Task<bool> IsNewInspectionsAccountCreationFlow()
        {
            var inspectionDefaultFlags = await GetInspectionDefaultFlags();
            return inspectionDefaultFlags != null && inspectionDefaultFlags.UseNewInspectionsAccountCreationFlow;
        }

        /// <summary>
        /// Posts caller-built account fields, returning null on a non-success status or a blank
        /// body, otherwise a WebServiceResponse.
        /// </summary>
        public async Task<ObdaRix.Models.WebServiceResponse> CreateUserAccount(Dictionary<string, string> parameters)
        {
            using (HttpClient http = GetClientWithAuthorization())
            {
                var response = await http.PostAsync(_Variables.GetServerDomain() + "/loginserv.asmx/CreateUserAccount", new FormUrlEncodedContent(parameters));

                if (!response.IsSuccessStatusCode)
                {
                    TryHandleUnauthorizedResponse(response);
                    return null;
                }

                string json = await GetJsonString(response);

                if (string.IsNullOrWhiteSpace(json))
                {
                    return null;
                }

                return Newtonsoft.Json.JsonConvert.DeserializeObject<ObdaRix.Models.WebServiceResponse>(json);
            }
        }

        /// <summary>
        /// Asks for the single flag named SRMobileSplashScreen for the current account.
        /// </summary>
        public async Task<bool> GetSRFlags()
        {
            var parameters = new Dictionary<string, string>()
            {
                ["accountId"] = _Variables.AccountID.ToString(),
                ["flagName"] = "SRMobileSplashScreen"
            };
            using (HttpClient http = GetClientWithAuthorization())
            {
                var response = await http.PostAsync(_Variables.GetServerDomain() + "/loginserv.asmx/GetSRFlags", new FormUrlEncodedContent(parameters));

                if (!response.IsSuccessStatusCode)
                {
                    TryHandleUnauthorizedResponse(response);
                    return false;
                }

                string json = await GetJsonString(response);

                if (string.IsNullOrWhiteSpace(json))
                {
                    return false;
                }

                // After trimming and removing quotes the text must equal "true" exactly:
                // "\"true\"" gives true, while "True" or "1" give false.
                return (json.Trim().Replace("\"", "") == "true" ? true : false);
            }
        }

        /// <summary>
        /// Goes through PostWebServiceAsync, which strips tags with StripXml, then applies
        /// RemoveXmlElements to the result as well.
        /// </summary>
        public async Task<string> GetAccountSettings(Dictionary<string, string> parameters)
        {
            var jobjson = await PostWebServiceAsync(LoadAccountSettings, parameters);
            var replacedJson = jobjson.RemoveXmlElements();

            return replacedJson;
        }
    }

}
