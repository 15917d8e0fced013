/*
 * Uploads one locally edited inspection job to the sync server, and separately rebuilds the local
 * reference data from that server. The upload is a chain in which each step awaits the next:
 * responsible parties, then sub-categories, comments, pictures and signatures, and finally a local
 * transaction that clears upload flags and adopts the server job id. Each upload step reads the
 * selected job through App.Database, sends it to a loginserv.asmx endpoint or through
 * _RestService, and appends to _SyncLog. The default download drops local lookup tables, then
 * fetches checklists, customers, categories with sub-categories, job types and account settings in
 * that order, moving the progress labels along; download type "2" branches to LoadSyncTable after
 * the checklists. Both chains read SelectedJobToSync or SelectedDownloadType at every step, so
 * those values must stay fixed while a chain runs.
 */
using Quararel.Maui;
using Quararel.Maui.Extensions;
using Quararel.Maui.Models;
using ObdaRix.Resources;
using SafetyInspection.Services;
using SafetyInspection.Services.Dialogs;
using SafetyInspection.Models;
using System.Xml.Serialization;
using System.Collections;
using Newtonsoft.Json;
namespace SafetyInspection.Views;

public partial class LoginPage : ContentPage
{
    /// <summary>
    /// Uploads the job's responsible-party id list, then continues with LoadJobSubCatsToSync
    /// whether or not anything was posted. newJobId is the server-issued id, used when the selected
    /// job is still local (id zero or below).
    /// </summary>
    private async Task LoadJobRPsToSync(string newJobId)
    {
        // Only the scl column is read; if several rows matched, the loop keeps the last row's
        // value.
        List<jobs> jobList = await App.Database.QueryJobsTable("SELECT scl FROM jobs WHERE j = ?", SelectedJobToSync.Value);
        string subContractorList = "", subContractorListEncoded = "";
        foreach (jobs job in jobList) { subContractorList = job.scl; }

        if (subContractorList != "")
        {
            // scl holds '^'-separated entries of the form id~text, and only the part before the
            // '~' is kept. Example: "12~Roofing^34~Scaffold^" gives "12,34"; the trailing empty
            // entry and any entry without '~' are skipped.
            string[] entries = subContractorList.Split('^');
            foreach (string entry in entries)
            {
                if (entry != "" && entry.IndexOf("~") > -1)
                {
                    if (subContractorListEncoded == "")
                    {
                        subContractorListEncoded = entry.Split('~')[0];
                    }
                    else
                    {
                        subContractorListEncoded = subContractorListEncoded + "," + entry.Split('~')[0];
                    }
                }
            }
        }

        // An empty id list skips the server call and goes straight to the sub-category step.
        if (subContractorListEncoded != "")
        {
            _SyncLog = _SyncLog + "<br/>Sub Contractor List: " + subContractorListEncoded;
            var postData = new Dictionary<string, string>
            {
                { "uuid", _Variables.UUID },
                { "userid", _Variables.Userid },
                { "rpList",  subContractorListEncoded}
            };
            // int.Parse throws on a non-numeric selection, so SelectedJobToSync.Value must hold an
            // integer. A positive value is already a server job id; otherwise newJobId is posted.
            if (int.Parse(SelectedJobToSync.Value) > 0)
            {
                postData.Add("jobid", SelectedJobToSync.Value);
            }
            else
            {
                postData.Add("jobid", newJobId);
            }

            using (var http = new HttpClient())
            {
                var response = await http.PostAsync(_Variables.GetSyncDomain() + "/loginserv.asmx/updaterespparty", new FormUrlEncodedContent(postData));
                var result = await _RestService.GetJsonString(response);
                result = result.Replace("\r\n", "").Replace("\"", "").Replace("/g", "");
                SyncInspectionStatusOneLbl = AppResources.LblGettingJobSubCats;
                // The next step is awaited inside the using block, so this HttpClient lives until
                // the rest of the chain has finished.
                await LoadJobSubCatsToSync(newJobId);
            }
        }
        else
        {
            SyncInspectionStatusOneLbl = AppResources.LblGettingJobSubCats;
            await LoadJobSubCatsToSync(newJobId);
        }
    }
    /// <summary>
    /// Sends one request per local category of the job, each carrying that category's sub-category
    /// rows as a JSON array. It then continues with LoadJobCommentsToSync, even when the job has no
    /// categories.
    /// </summary>
    private async Task LoadJobSubCatsToSync(string newJobId)
    {
        // Ordering by t fixes the order in which categories are posted.
        List<jobcat> jobCatList = await App.Database.QueryJobCatTable("SELECT mj, c, n, r, i, jc, m, j, t FROM jobcat WHERE mj = ? ORDER BY t", SelectedJobToSync.Value);
        if (jobCatList.Count > 0)
        {
            foreach (jobcat jobCat in jobCatList)
            {
                string catId = jobCat.c.ToString();
                string catComments = jobCat.m;
                // The LEFT OUTER JOIN takes the sub-category name from subcat but still keeps job
                // rows that have no matching subcat record.
                List<jobsubcat> jobSubCatList = await App.Database.QueryJobSubCatTable("SELECT jobsubcat.mj, jobsubcat.s, jobsubcat.c, subcat.n, jobsubcat.i, jobsubcat.pi, jobsubcat.yb, jobsubcat.nb, jobsubcat.p, jobsubcat.f, jobsubcat.op, jobsubcat.of, jobsubcat.m, jobsubcat.t, jobsubcat.u, jobsubcat.jc, jobsubcat.ic, jobsubcat.iv, jobsubcat.ip, jobsubcat.scl, jobsubcat.udfOne, jobsubcat.udfTwo, jobsubcat.ii, jobsubcat.im FROM jobsubcat LEFT OUTER JOIN subcat ON jobsubcat.s = subcat.s WHERE jobsubcat.mj = ? and jobsubcat.c = ? ORDER BY jobsubcat.t, jobsubcat.ii", SelectedJobToSync.Value, catId);

                List<subCatSync> subCatList = new List<subCatSync>();
                foreach (jobsubcat jobSubCat in jobSubCatList)
                {
                    // Null yb or nb values become empty strings, so the serialized JSON carries ""
                    // rather than null for them.
                    string y = "", n = "";
                    if (jobSubCat.yb != null)
                    {
                        y = jobSubCat.yb;
                    }

                    if (jobSubCat.nb != null)
                    {
                        n = jobSubCat.nb;
                    }
                    subCatSync subCat = new subCatSync();
                    subCat.pi = jobSubCat.pi;
                    subCat.yb = y;
                    subCat.nb = n;
                    subCat.s = jobSubCat.s.ToString();
                    subCat.pc = jobSubCat.p.ToString();
                    subCat.fc = jobSubCat.f.ToString();
                    subCat.opc = jobSubCat.op.ToString();
                    subCat.ofc = jobSubCat.of.ToString();
                    subCat.c = jobSubCat.c.ToString();
                    subCat.jc = jobSubCat.jc.ToString();
                    // Every sub-category row carries its category's m text as cm.
                    subCat.cm = catComments;
                    subCat.ic = jobSubCat.ic;
                    subCat.iv = jobSubCat.iv;
                    subCat.ip = jobSubCat.ip.ToString();
                    subCat.scl = jobSubCat.scl;
                    subCat.udfOne = jobSubCat.udfOne;
                    subCat.udfTwo = jobSubCat.udfTwo;
                    subCat.ii = jobSubCat.ii.ToString();
                    // Platform name, then '*', then Variables.AppVer; on Android this starts with
                    // "Android*".
                    subCat.pf = DeviceInfo.Current.Platform.ToString() + "*" + Variables.AppVer;
                    subCat.im = jobSubCat.im.ToString();
                    // A local id (zero or negative) takes newJobId here when the server issued a
                    // positive id. Otherwise the row's own mj is kept.
                    if (int.Parse(SelectedJobToSync.Value) <= 0 && int.Parse(newJobId) > 0)
                    {
                        subCat.j = newJobId;
                    }
                    else
                    {
                        subCat.j = jobSubCat.mj.ToString();
                    }
                    subCatList.Add(subCat);
                }
                // Only t, the job type, is read. jobList[0] below needs the selected job's row to
                // exist, otherwise indexing throws.
                List<jobs> jobList = await App.Database.QueryJobsTable("SELECT t FROM jobs WHERE j = ?", SelectedJobToSync.Value);
                _SyncLog = _SyncLog + "<br/>Update Sub Cats: ";
                _SyncLog = _SyncLog + "<br/>CatId: " + catId;

                SyncInspectionStatusOneLbl = AppResources.LblUpdatingSubCats;
                var postData = new Dictionary<string, string>
                        {
                            {"userid", _Variables.Userid },
                        };
                // The server id replaces a local one only when the server has issued one; when
                // neither id is positive, the local id is posted. LoadJobRPsToSync instead posts
                // newJobId whenever the selection is not positive.
                if (int.Parse(SelectedJobToSync.Value) <= 0 && int.Parse(newJobId) > 0)
                {
                    postData.Add("jobid", newJobId);
                }
                else
                {
                    postData.Add("jobid", SelectedJobToSync.Value);
                }
                postData.Add("catid", catId);
                postData.Add("jsonObj", JsonConvert.SerializeObject(subCatList));
                // Posted empty; the category comments travel with each row as cm instead.
                postData.Add("comments", "");
                postData.Add("uuid", _Variables.UUID);
                postData.Add("jobType", jobList[0].t);
                postData.Add("accountID", _Variables.AccountID.ToString());
                using (var http = new HttpClient())
                {
                    var response = await http.PostAsync(_Variables.GetSyncDomain() + "/loginserv.asmx/updatesubcatsJobType", new FormUrlEncodedContent(postData));
                    var result = await _RestService.GetJsonString(response);
                    result = result.Replace("\r\n", "").Replace("\"", "").Replace("/g", "");
                }
            }
            // Set once after the loop, after every category has been sent.
            SyncInspectionStatusOneLbl = AppResources.LblUpdatedSubCats;
            await LoadJobCommentsToSync(newJobId);
        }
        else
        {
            await LoadJobCommentsToSync(newJobId);
        }
    }
    /// <summary>
    /// Posts the job's comment fields as a single-element JSON array, then awaits LoadJobPicsToSync
    /// inside the HttpClient's using block.
    /// </summary>
    private async Task LoadJobCommentsToSync(string newJobId)
    {
        SyncInspectionStatusOneLbl = AppResources.LblGettingJobComments;
        List<jobcomments> jobCommentList = await App.Database.QueryJobsCommentsTable("SELECT j, cc, dm, pm, cm, ne, nc, mo, mt FROM jobcomments WHERE j = ?", SelectedJobToSync.Value);
        UpdateJobComments jobComments = new UpdateJobComments();
        // Each pass overwrites the same object, so with several rows only the last row's values
        // are sent; with no rows, the fresh object is sent with none of these fields filled from
        // the table.
        foreach (jobcomments comment in jobCommentList)
        {
            // Table and payload names differ: cc goes out as c, mo as m and mt as mm, while ne and
            // nc are sent as strings.
            jobComments.c = comment.cc;
            jobComments.dm = comment.dm;
            jobComments.pm = comment.pm;
            jobComments.cm = comment.cm;
            jobComments.ne = comment.ne.ToString();
            jobComments.nc = comment.nc.ToString();
            jobComments.m = comment.mo;
            jobComments.mm = comment.mt;
        }

        SyncInspectionStatusOneLbl = AppResources.LblSavingJobComments;
        var postJsonData = new List<UpdateJobComments>()
        {
            jobComments
        };

        var postData = new Dictionary<string, string>
                {
                    { "uuid", _Variables.UUID },
                };
        if (int.Parse(SelectedJobToSync.Value) > 0)
        {
            postData.Add("jobid", SelectedJobToSync.Value);
        }
        else
        {
            postData.Add("jobid", newJobId);
        }

        postData.Add("userid", _Variables.Userid);
        postData.Add("syskey", "YOUR_SYSKEY");
        postData.Add("jsonObj", JsonConvert.SerializeObject(postJsonData));
        _SyncLog = _SyncLog + "<br/>Update Job Comments";
        using (var http = new HttpClient())
        {
            var response = await http.PostAsync(_Variables.GetSyncDomain() + "/loginserv.asmx/updatejobcomments", new FormUrlEncodedContent(postData));
            var result = await _RestService.GetJsonString(response);
            result = result.Replace("\r\n", "").Replace("\"", "").Replace("/g", "");
            SyncInspectionStatusOneLbl = AppResources.LblLoadingJobPics;
            await LoadJobPicsToSync(newJobId);
        }
    }
    /// <summary>
    /// Uploads each picture of the job flagged f = 'Y', one awaited call at a time, then moves on
    /// to signatures.
    /// </summary>
    private async Task LoadJobPicsToSync(string newJobId)
    {
        SyncInspectionStatusOneLbl = AppResources.LblGettingJobPictures;
        // LoadJobSignaturesToSync resets f to 'N' only at the end of the chain, so a run that
        // stops earlier leaves these pictures flagged.
        List<jobpics> jobPics = await App.Database.QueryJobPicsTable("SELECT r, j, u, d, p, n, f, s, del, ii, f FROM jobpics WHERE j = ? AND f = 'Y'", SelectedJobToSync.Value);
        _SyncLog = _SyncLog + "<br/>Job Pics: " + JsonConvert.SerializeObject(jobPics);
        foreach (jobpics jobPic in jobPics)
        {
            SyncInspectionStatusOneLbl = AppResources.LblSavingJobPictures;
            // n holds the stored file path. If that file no longer exists, the part from the last
            // '/' onward is joined to the current folder, e.g. "/old/folder/p7.jpg" becomes
            // GetFolderPath() + "/p7.jpg".
            string pictureUri = jobPic.n;
            if (!File.Exists(pictureUri))
            {
                pictureUri = _Variables.GetFolderPath() + pictureUri.Substring(pictureUri.LastIndexOf("/"), pictureUri.Length - pictureUri.LastIndexOf("/"));
            }

            // A picture whose file is missing in both places is skipped without a message and
            // keeps its flag until the final update.
            if (File.Exists(pictureUri))
            {
                byte[] fileAsByte = File.ReadAllBytes(pictureUri);
                string jobId = "0";
                if (int.Parse(SelectedJobToSync.Value) > 0)
                {
                    jobId = SelectedJobToSync.Value;
                }
                else
                {
                    jobId = newJobId;
                }

                _SyncLog = _SyncLog + "<br/>Update Job Pic: " + jobPic.r.ToString();
                string picId = "0";
                // Picture record ids of zero or below are sent as "0"; only a positive r is passed
                // through.
                if (jobPic.r > 0)
                {
                    picId = jobPic.r.ToString();
                }

                // s, d and ii go along with the bytes, and the jobId chosen above decides which
                // server job the picture lands on.
                await _RestService.UpdatePhotoAsync(jobId, jobPic.s.ToString(), picId, jobPic.d, fileAsByte, jobPic.ii.ToString());
            }
        }
        await LoadJobSignaturesToSync(newJobId);
    }
    /// <summary>
    /// Uploads up to two signature images per job row, then finishes the sync locally: rewrites
    /// ids, clears upload flags, resets _Syncing, alerts the user and reloads the job list.
    /// </summary>
    private async Task LoadJobSignaturesToSync(string newJobId)
    {
        SyncInspectionStatusOneLbl = AppResources.LblGettingJobSignatures;
        List<jobs> jobSigList = await App.Database.QueryJobsTable("SELECT sinp, siURL, sid, sinpt, siURLt, sidt FROM jobs WHERE j = ?", SelectedJobToSync.Value);
        _SyncLog = _SyncLog + "<br/>Job Signatures: " + JsonConvert.SerializeObject(jobSigList);
        foreach (jobs job in jobSigList)
        {
            SyncInspectionStatusOneLbl = AppResources.LblSavingJobSignature;
            string jobId = "0";
            if (int.Parse(SelectedJobToSync.Value) > 0)
            {
                jobId = SelectedJobToSync.Value;
            }
            else
            {
                jobId = newJobId;
            }

            // An empty sinp or sinpt skips that signature. Each path falls back to the app folder
            // the same way pictures do.
            if (job.sinp != "")
            {
                string supUri = job.sinp;
                if (!File.Exists(supUri))
                {
                    supUri = _Variables.GetFolderPath() + supUri.Substring(supUri.LastIndexOf("/"), supUri.Length - supUri.LastIndexOf("/"));
                }

                if (File.Exists(supUri))
                {
                    byte[] fileAsByte = File.ReadAllBytes(supUri);
                    _SyncLog = _SyncLog + "<br/>Update Job Signature";
                    // The two signatures are told apart only by the second argument: "11" for sinp
                    // and "22" for sinpt.
                    await _RestService.UpdateSigAsync(jobId, "11", fileAsByte);
                }
            }

            if (job.sinpt != "")
            {
                string sctUri = job.sinpt;
                if (!File.Exists(sctUri))
                {
                    sctUri = _Variables.GetFolderPath() + sctUri.Substring(sctUri.LastIndexOf("/"), sctUri.Length - sctUri.LastIndexOf("/"));
                }

                if (File.Exists(sctUri))
                {
                    byte[] fileAsByte = File.ReadAllBytes(sctUri);
                    _SyncLog = _SyncLog + "<br/>Update Job Signature";
                    await _RestService.UpdateSigAsync(jobId, "22", fileAsByte);
                }
            }

        }
        ArrayList arrayList = new ArrayList();
        // A job created locally (id below 1) that now has a server id is renumbered in jobs,
        // jobsubcat and jobcat (both mj and j), jobpics and jobcomments. Example: local -3 with
        // server 812 turns every -3 into 812, so the next sync sees a positive id and posts it
        // directly.
        if (int.Parse(SelectedJobToSync.Value) < 1 && int.Parse(newJobId) > 0)
        {
            // u = 'N' here and f = 'N' on pictures clear the upload flags in the same transaction
            // as the renumbering.
            arrayList.Add("UPDATE jobs SET u = 'N', j = " + newJobId + " WHERE j = " + SelectedJobToSync.Value);
            arrayList.Add("UPDATE jobsubcat SET mj = " + newJobId + ", j = " + newJobId + " WHERE mj = " + SelectedJobToSync.Value);
            arrayList.Add("UPDATE jobcat SET mj = " + newJobId + ", j = " + newJobId + " WHERE mj = " + SelectedJobToSync.Value);
            arrayList.Add("UPDATE jobpics SET f = 'N', j = " + newJobId + " WHERE j = " + SelectedJobToSync.Value);
            arrayList.Add("UPDATE jobcomments SET j = " + newJobId + " WHERE j = " + SelectedJobToSync.Value);
        }
        else
        {
            // A job the server already knows keeps its ids; only the flags on the job and its
            // pictures are cleared.
            arrayList.Add("UPDATE jobs SET u = 'N' WHERE j = " + SelectedJobToSync.Value);
            arrayList.Add("UPDATE jobpics SET f = 'N' WHERE j = " + SelectedJobToSync.Value);
        }

        if (arrayList.Count > 0)
        {
            await App.Database.ExecuteTrans(arrayList);
            arrayList = new ArrayList();
        }
        SyncInspectionStatusOneLbl = AppResources.LblSyncInspectionStatusOne;
        // _Syncing is reset to 0 before the success alert is awaited.
        _Syncing = 0;

        _SyncLog += "<br/><br/>SYNC COMPLETE!";
        await _DialogService.DisplayAlert(AppResources.NotificationAlertTitle, AppResources.SyncedSuccessMsg, AppResources.BtnOkay);
        // Reloads the sync list after the local ids and flags have changed.
        await LoadJobsToSync();
    }

    /// <summary>
    /// Without a network nothing is dropped or downloaded. With one, the lookup tables are dropped
    /// through App.Database before LoadChecklists starts the fetch chain.
    /// </summary>
    private async Task DownloadDefaultDatabases()
    {
        if (await _Variables.HasNetwork(true))
        {
            // The started flag is copied to _Variables.Downloading, and DBDownload is reset to an
            // empty string.
            _DownloadDefaultStarted = 1;
            _Variables.Downloading = _DownloadDefaultStarted;
            _Variables.DBDownload = "";
            // Type "2" drops only the lookup tables that its path reloads, keeping company, cat,
            // subcat and job bank data. Any other type drops those as well and resets both
            // progress labels to 0%.
            if (SelectedDownloadType.Value == "2")
            {
                await App.Database.DropCatTypeAsync();
                await App.Database.DropJobTypesAsync();
                await App.Database.DropAccountSettingsAsync();
                await App.Database.DropSeverityRatingsAsync();
                await App.Database.DropContributingFactorsAsync();
                await App.Database.DropResponsiblePartiesAsync();
                await App.Database.DropResponsiblePartiesCustomerExcludesAsync();
                await App.Database.DropResponsiblePartiesCustomerIncludesAsync();
                await LoadChecklists();
            }
            else
            {
                await App.Database.DropCatTypeAsync();
                await App.Database.DropCompanyAsync();
                await App.Database.DropCatAsync();
                await App.Database.DropSubCatAsync();
                await App.Database.DropJobTypesAsync();
                await App.Database.DropAccountSettingsAsync();

                await App.Database.DropSeverityRatingsAsync();
                await App.Database.DropContributingFactorsAsync();
                await App.Database.DropResponsiblePartiesAsync();
                await App.Database.DropResponsiblePartiesCustomerExcludesAsync();
                await App.Database.DropResponsiblePartiesCustomerIncludesAsync();

                await App.Database.DropJobBankGroupsAsync();
                await App.Database.DropJobBankJobsAsync();
                await App.Database.DropJobBankCommentsAsync();
                await App.Database.DropJobBankJobsGroupsXrefAsync();

                DefaultDownloadStatusOneLbl = AppResources.LblDeftDownloadStep1StatusOne + ": 0%";
                DefaultDownloadStatusTwoLbl = AppResources.LblInspectionLists + ": 0%";

                await LoadChecklists();
            }
        }
    }

    /// <summary>
    /// Fetches the checklist types, saves each one and keeps them in checklistArrayList for
    /// LoadCustomers, then branches on the download type.
    /// </summary>
    private async Task LoadChecklists()
    {
        var postData = new Dictionary <string, string> 
            { 
                { "uuid", _Variables.UUID }, 
                { "userid", _Variables.Userid } 
          };

        try
        {
            var result = await _RestService.PostWebServiceAsync(_Variables.GetSyncDomain() + "/loginserv.asmx/getcategorytypes", postData);
            
            
            List<SafetyInspection.Models.cattype> ctList= null;
            string content = FormatResponseContent(result);
            // A reply of "\"Invalid UUID\"" becomes Invalid UUID after FormatResponseContent, so
            // it matches here and yields an empty list instead of a JSON parse.
            if(!string.IsNullOrWhiteSpace(content) && content.Equals("Invalid UUID"))
            {
                ctList = new List<SafetyInspection.Models.cattype>();
            }
            else
            {
                // The raw result, not the stripped content, is what gets parsed as JSON.
                ctList = JsonConvert.DeserializeObject<List<SafetyInspection.Models.cattype>>(result);
            }

            // Replaced only after a successful fetch and parse; if an earlier line throws, the
            // list from any previous run remains.
            checklistArrayList = new ArrayList();
            foreach (SafetyInspection.Models.cattype ct in ctList)
            {
                await App.Database.SaveCatTypeAsync(ct);
                checklistArrayList.Add(ct);
            }
        }
        catch
        {
            // The failure is reported but not rethrown, so the chain still moves on below.
            await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.LoadChecklistErrorMsg, AppResources.BtnOkay);
        }


        // Type "2" continues with LoadSyncTable(true) and skips customers, categories, job types
        // and account settings; any other type continues with LoadCustomers.
        if (SelectedDownloadType.Value == "2")
        {
            DefaultDownloadStatusOneLbl = AppResources.LblDeftDownloadStep1StatusOne + ": 0%";
            DefaultDownloadStatusTwoLbl = AppResources.LblSyncTable + ": 0%";
            await LoadSyncTable(true);
        }
        else
        {
            DefaultDownloadStatusOneLbl = AppResources.LblDeftDownloadStep1StatusOne + ": 10%";
            DefaultDownloadStatusTwoLbl = AppResources.LblInspectionLists + ": 100%";

            await LoadCustomers();
        }
    }

    /// <summary>
    /// Convert.ToString turns the value into text, with null becoming "". Single quotes are doubled
    /// and the result is wrapped in quotes, so O'Neil becomes 'O''Neil'.
    /// </summary>
    private static string SqlLiteral(object value)
    {
        return "'" + Convert.ToString(value).Replace("'", "''") + "'";
    }

    /// <summary>
    /// Removes line breaks, double quotes and every "/g", so "\"Invalid UUID\"\r\n" becomes Invalid
    /// UUID.
    /// </summary>
    private string FormatResponseContent(string content)
    {
        return content.Replace("\r\n", "").Replace("\"", "").Replace("/g", "");
    }

    /// <summary>
    /// Saves the customer list, runs the category download for each checklist kept by
    /// LoadChecklists one after another, and then continues to LoadJobTypes.
    /// </summary>
    private async Task LoadCustomers()
    {
        DefaultDownloadStatusOneLbl = AppResources.LblDeftDownloadStep2StatusOne + ": 10%";
        DefaultDownloadStatusTwoLbl = AppResources.LblCompanyLists + ": 0%";

        var postData = new Dictionary <string, string> 
            { 
                { "uuid", _Variables.UUID }, 
                { "userid", _Variables.Userid }, 
                { "syskey", "YOUR_SYSKEY" } 
            };

        try
        {
            var result = await _RestService.PostWebServiceAsync(_Variables.GetSyncDomain() + "/loginserv.asmx/getcustomers", postData);
            // RemoveXmlElements is applied before both the Invalid UUID check and the JSON parse.
            result = result.RemoveXmlElements();

            List<SafetyInspection.Models.company> companies = null;
            string content = FormatResponseContent(result);
            if(!string.IsNullOrWhiteSpace(content) && content.Equals("Invalid UUID"))
            {
                companies = new List<SafetyInspection.Models.company>();
            }
            else
            {
                companies = JsonConvert.DeserializeObject<List<SafetyInspection.Models.company>>(result);
            }

            foreach (SafetyInspection.Models.company company in companies)
            {
                await App.Database.SaveCompanyAsync(company);
            }
        }
        catch
        {
            await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.LoadCustomerErrorMsg, AppResources.BtnOkay);
        }

        DefaultDownloadStatusOneLbl = AppResources.LblDeftDownloadStep2StatusOne + ": 20%";
        DefaultDownloadStatusTwoLbl = AppResources.LblCompanyLists + ": 100%";

        // Each checklist's category call has its own try block, so one failing type shows an alert
        // and the loop goes on.
        foreach (SafetyInspection.Models.cattype ct in checklistArrayList)
        {
            DefaultDownloadStatusOneLbl = AppResources.LblDeftDownloadStep3StatusOne + ": 30%";
            DefaultDownloadStatusTwoLbl = ct.n + AppResources.LblCatsSubs + " : 0%";
            await LoadChecklistCategoriesAndSubCategories(ct);
        }
        await LoadJobTypes();
    }

    /// <summary>
    /// Fetches every category with its sub-categories for one checklist report type (catid "0").
    /// The rows are inserted as literal SQL statements through a single ExecuteTrans call.
    /// </summary>
    private async Task LoadChecklistCategoriesAndSubCategories(cattype ct)
    {
        var postData = new Dictionary <string, string> 
            { 
                { "userid", _Variables.Userid }, 
                { "uuid", _Variables.UUID }, 
                { "reporttype", ct.r }, 
                { "catid", "0" } 
            };

        try{
            var result = await _RestService.PostWebServiceAsync(_Variables.GetSyncDomain() + "/loginserv.asmx/getCatsAndSubs", postData);
            result = result.RemoveXmlElements();

            List<SafetyInspection.Models.catDownload> catDownloads = null;
            string content = FormatResponseContent(result);
            if(!string.IsNullOrWhiteSpace(content) && content.Equals("Invalid UUID"))
            {
                catDownloads = new List<SafetyInspection.Models.catDownload>();
            }
            else
            {
                catDownloads = JsonConvert.DeserializeObject<List<SafetyInspection.Models.catDownload>>(result);
            }

            ArrayList sqlcmd = new ArrayList();
            foreach (SafetyInspection.Models.catDownload catDownload in catDownloads)
            {
                // Category rows get j and jc -1, m empty, i 'N' and s from cs. c and cs go through
                // SqlLiteral, while cn and r have their quotes doubled inline.
                sqlcmd.Add("INSERT INTO cat(c, n, r, j, jc, m, i, s) VALUES(" + SqlLiteral(catDownload.c) + ", '" + catDownload.cn.Replace("'", "''") + "', '" + catDownload.r.Replace("'", "''") + "', " + (-1).ToString() + ", " + (-1).ToString() + ", '', 'N'," + SqlLiteral(catDownload.cs) + ")");

                foreach(SafetyInspection.Models.wsSubCat subCat in catDownload.subCats) {
                    // Sub-category rows get i, yb and nb 'N', j and jc -1, and p, f and m 0; st
                    // comes from ss and nr from the reply.
                    sqlcmd.Add("INSERT INTO subcat(s, c, n, i, j, jc, yb, nb, p, f, m, st, nr) VALUES(" + SqlLiteral(subCat.s) + ", " + SqlLiteral(subCat.c) + ", '" + subCat.sn.Replace("'", "''") + "', 'N', " + (-1).ToString() + ", " +
                        (-1).ToString() + ", 'N', 'N', " + 0.ToString() + ", " + 0.ToString() + ", " + 0.ToString() + ", " + SqlLiteral(subCat.ss) + ", '" + subCat.nr.Replace("'", "''") + "')");
                }
            }
            // Statements are collected first and run together, so all inserts for this report type
            // go in as one batch.
            await App.Database.ExecuteTrans(sqlcmd);

            DefaultDownloadStatusOneLbl = AppResources.LblDeftDownloadStep3StatusOne + ": 30%";
            DefaultDownloadStatusTwoLbl = ct.n + " -  " + AppResources.LblCatsSubs + ": 100%";
        }catch
        {
            await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.LoadChecklitCatgSubCatgMsg, AppResources.BtnOkay);
        }
    }

    /// <summary>
    /// Saves the job types for the user's account, then continues to LoadAccountSettings whatever
    /// the outcome.
    /// </summary>
    private async Task LoadJobTypes()
    {
        DefaultDownloadStatusOneLbl = AppResources.LblDeftDownloadStep4StatusOne + ": 30%";
        DefaultDownloadStatusTwoLbl = AppResources.LblJobTypeLists + ": 0%";

        var postData = new Dictionary <string, string> 
            { 
                { "uuid", _Variables.UUID }, 
                { "userid", _Variables.Userid }, 
                { "accountID", _Variables.AccountID.ToString() } 
            };

        try
        {
            // Unlike the customer and category replies, this one is parsed without
            // RemoveXmlElements.
            var result = await _RestService.PostWebServiceAsync(_Variables.GetSyncDomain() + "/loginserv.asmx/getJobTypesByUser", postData);
            

        List<SafetyInspection.Models.jobTypes> jobTypes = null;
            string content = FormatResponseContent(result);
            if(!string.IsNullOrWhiteSpace(content) && content.Equals("Invalid UUID"))
            {
                jobTypes = new List<SafetyInspection.Models.jobTypes>();
            }
            else
            {
                jobTypes = JsonConvert.DeserializeObject<List<SafetyInspection.Models.jobTypes>>(result);
            }

            
            foreach (SafetyInspection.Models.jobTypes job in jobTypes)
            {
                await App.Database.SaveJobTypesAsync(job);
            }
        }
        catch
        {
            await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.LoadJobTypeErrorMsg, AppResources.BtnOkay);
        }

        DefaultDownloadStatusOneLbl = AppResources.LblDeftDownloadStep4StatusOne + ": 40%";
        DefaultDownloadStatusTwoLbl = AppResources.LblJobTypeLists + ": 100%";

        await LoadAccountSettings();
    }

    /// <summary>
    /// Copies each account settings record from the reply into a local accountSettings row and
    /// saves it, then continues to LoadSeverityRatings.
    /// </summary>
    private async Task LoadAccountSettings()
    {
        DefaultDownloadStatusOneLbl = AppResources.LblDeftDownloadStep5StatusOne + ": 40%";
        DefaultDownloadStatusTwoLbl = AppResources.LblAccountSettings + ": 0%";

        var postData = new Dictionary <string, string> 
            { 
                { "uuid", _Variables.UUID }, 
                { "userid", _Variables.Userid }, 
                { "accountID", _Variables.AccountID.ToString() } 
            };

        try
        {
            var result = await _RestService.PostWebServiceAsync(_Variables.GetSyncDomain() + "/loginserv.asmx/getAccountSettings", postData);
            result = result.RemoveXmlElements();

            List<SafetyInspection.Models.wsAccountSettings> accSettings = null;
            string content = FormatResponseContent(result);
            if(!string.IsNullOrWhiteSpace(content) && content.Equals("Invalid UUID"))
            {
                accSettings = new List<SafetyInspection.Models.wsAccountSettings>();
            }
            else
            {
                accSettings = JsonConvert.DeserializeObject<List<SafetyInspection.Models.wsAccountSettings>>(result);
            }

            foreach (SafetyInspection.Models.wsAccountSettings setting in accSettings)
            {
                // Reply fields map onto short local names, e.g. useJobBank to ujb and
                // RequireClosingComments to rcc. A reply field left out of this mapping is not
                // stored.
                var acc = new SafetyInspection.Models.accountSettings();
                acc.fOne = setting.f1;
                acc.fTwo = setting.f2;
                acc.fThree = setting.f3;
                acc.mon = setting.miscOneName;
                acc.mov = setting.miscOneValue;
                acc.mtn = setting.miscTwoName;
                acc.mtv = setting.miscTwoValue;
                acc.ujb = setting.useJobBank;
                acc.cgf = setting.cgf;
                acc.rdiv = setting.RequireDivision;
                acc.rl = setting.RequireLocation;
                acc.rsc = setting.RequireSiteContact;
                acc.rpt = setting.RequirePositionTitle;
                acc.rgc = setting.RequireGenContractor;
                acc.rdesc = setting.RequireDescription;
                acc.re = setting.RequireEmployees;
                acc.rc = setting.RequireContractors;
                acc.rcc = setting.RequireClosingComments;
                acc.sci = setting.SubContractorInclude;
                acc.dtsip = setting.DefaultToScheduledInProgress;
                
                await App.Database.SaveAccountSettingsAsync(acc);
            }
        }
        catch
        {
            await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.LoadAccountSettingMsg, AppResources.BtnOkay);
        }

        DefaultDownloadStatusOneLbl = AppResources.LblDeftDownloadStep5StatusOne + ": 50%";
        DefaultDownloadStatusTwoLbl = AppResources.LblAccountSettings + ": 100%";
        await LoadSeverityRatings();
    }


}
