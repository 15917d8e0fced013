/*
 * Downloads reference data from the loginserv.asmx endpoints of the sync domain into the local
 * database as a chain of async steps. Each loader posts the uuid and user id, and often the
 * account id, turns the reply into a list, saves each item, updates the two progress labels and
 * then awaits the next loader, so every step finishes before the next begins. The full download
 * runs from severity ratings through responsible parties and, unless AppMode is "B", the job bank,
 * and ends in LoadSyncTable(false), which replaces the local sync table. LoadSyncTable(true)
 * instead compares server and local sync rows, queues the ones that differ in the
 * incrementalDBDownload field and walks them by index, applying category, subcategory and customer
 * changes as inserts, updates and deletes.
 */
using System;
using System.Threading.Tasks;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Quararel.Maui.Extensions;
using SafetyInspection.Models;
using SafetyInspection.Services;
using SafetyInspection.Services.Dialogs;
using ObdaRix.Resources;


namespace SafetyInspection.Views
{
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// First loader of the full download chain. It moves the overall label from 50% to 60% and
        /// then always hands off to LoadContributingFactors, even after an error, because the catch
        /// only shows an alert and does not return.
        /// </summary>
        private async Task LoadSeverityRatings()
        {
            // Label one shows the overall step and its percentage, and label two shows the current
            // table with its own 0–100%. Most loaders set both labels at their start and at their
            // end.
            DefaultDownloadStatusOneLbl = AppResources.LblDeftDownloadStep6StatusOne + ": 50%";
            DefaultDownloadStatusTwoLbl = AppResources.LblSeverityRatings + ": 0%";
            Dictionary<string, string> pairs = new Dictionary<string, string>();
            pairs.Add("uuid", _Variables.UUID);
            pairs.Add("userid", _Variables.Userid);
            try
            {
                string contents = await _RestService.PostWebServiceAsync(_Variables.GetSyncDomain() + "/loginserv.asmx/selectSeverityRatings", pairs);
                List<severityRatings> severity_list = null;

                // The raw reply stays in contents for deserializing. content is only the form
                // returned by FormatResponseContent, and it is used solely to spot the "Invalid
                // UUID" answer.
                string content = FormatResponseContent(contents);
                // An "Invalid UUID" reply becomes an empty list, so nothing is saved but the chain
                // still goes on to the next loader. Every loader below follows this same pattern.
                if (!string.IsNullOrWhiteSpace(content) && content.Equals("Invalid UUID"))
                {
                    severity_list = new List<severityRatings>();
                }
                else
                {
                    // A reply that is not a JSON array of these objects throws here and lands in
                    // the catch below. A reply of null deserializes to null and then fails at the
                    // foreach, which is caught as well.
                    severity_list = Newtonsoft.Json.JsonConvert.DeserializeObject<List<severityRatings>>(contents);
                }

                // Each rating is saved with its own awaited call, one at a time, with no
                // surrounding transaction.
                foreach (severityRatings obj in severity_list)
                {
                    await App.Database.SaveSeverityRatingsAsync(obj);
                }
            }
            catch
            {
                // Any failure of the request, the parsing or a save ends up here. The alert is
                // awaited, and then progress still jumps to 60% and the next loader runs.
                await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.LoadSeverityErrorMsg, AppResources.BtnOkay);
            }

            DefaultDownloadStatusOneLbl = AppResources.LblDeftDownloadStep6StatusOne + ": 60%";
            DefaultDownloadStatusTwoLbl = AppResources.LblSeverityRatings + ": 100%";

            await LoadContributingFactors();
        }

        /// <summary>
        /// Unlike severity ratings, this loader has no try/catch. A failed request, a bad reply or
        /// a save error throws out through every awaiting caller, and none of the loaders after it
        /// run.
        /// </summary>
        private async Task LoadContributingFactors()
        {
            DefaultDownloadStatusOneLbl = AppResources.LblDeftDownloadStep7StatusOne + ": 60%";
            DefaultDownloadStatusTwoLbl = AppResources.LblContributingFactors + ": 0%";
            Dictionary<string, string> pairs = new Dictionary<string, string>();
            pairs.Add("uuid", _Variables.UUID);
            pairs.Add("userid", _Variables.Userid);

            string contents = await _RestService.PostWebServiceAsync(_Variables.GetSyncDomain() + "/loginserv.asmx/selectContributingFactors", pairs);
            // Here the reply is passed through RemoveXmlElements before both the "Invalid UUID"
            // check and deserializing. The severity ratings reply is not.
            contents = contents.RemoveXmlElements();

            List<contributingFactors> factors_list = null;

            string content = FormatResponseContent(contents);
            if (!string.IsNullOrWhiteSpace(content) && content.Equals("Invalid UUID"))
            {
                factors_list = new List<contributingFactors>();
            }
            else
            {
                factors_list = Newtonsoft.Json.JsonConvert.DeserializeObject<List<contributingFactors>>(contents);
            }

            foreach (contributingFactors obj in factors_list)
            {
                await App.Database.SaveContributingFactorsAsync(obj);
            }

            DefaultDownloadStatusOneLbl = AppResources.LblDeftDownloadStep7StatusOne + ": 70%";
            DefaultDownloadStatusTwoLbl = AppResources.LblContributingFactors + ": 100%";

            await LoadResponsibleParties();
        }

        private async Task LoadResponsibleParties()
        {
            DefaultDownloadStatusOneLbl = AppResources.LblDeftDownloadStep8StatusOne + ": 70%";
            DefaultDownloadStatusTwoLbl = AppResources.LblResponsibleParties + ": 0%";
            Dictionary<string, string> pairs = new Dictionary<string, string>();
            pairs.Add("uuid", _Variables.UUID);
            pairs.Add("userid", _Variables.Userid);
            // Parameter names are sent exactly as written. The account key is spelled accountID
            // here, accountid for the job bank calls and accountId for the sync and archive calls.
            pairs.Add("accountID", _Variables.AccountID.ToString());

            string contents = await _RestService.PostWebServiceAsync(_Variables.GetSyncDomain() + "/loginserv.asmx/getrespparty", pairs);
            contents = contents.RemoveXmlElements();

            List<responsibleParties> parties_list = null;

            string content = FormatResponseContent(contents);
            if (!string.IsNullOrWhiteSpace(content) && content.Equals("Invalid UUID"))
            {
                parties_list = new List<responsibleParties>();
            }
            else
            {
                parties_list = Newtonsoft.Json.JsonConvert.DeserializeObject<List<responsibleParties>>(contents);
            }

            foreach (responsibleParties obj in parties_list)
            {
                await App.Database.SaveResponsiblePartiesAsync(obj);
            }

            DefaultDownloadStatusOneLbl = AppResources.LblDeftDownloadStep8StatusOne + ": 73%";
            DefaultDownloadStatusTwoLbl = AppResources.LblResponsibleParties + ": 100%";

            await LoadResponsiblePartiesCustomerExcludes();
        }

        private async Task LoadResponsiblePartiesCustomerExcludes()
        {
            DefaultDownloadStatusOneLbl = AppResources.LblDeftDownloadStep8StatusOne + ": 73%";
            DefaultDownloadStatusTwoLbl = AppResources.LblResponsiblePartiesExcludes + ": 0%";
            Dictionary<string, string> pairs = new Dictionary<string, string>();
            pairs.Add("uuid", _Variables.UUID);
            pairs.Add("userid", _Variables.Userid);
            pairs.Add("accountID", _Variables.AccountID.ToString());

            // This reply is not passed through RemoveXmlElements, unlike the two loaders before
            // it, and neither are the reply for customer includes or the reply for the job and
            // group cross-reference.
            string contents = await _RestService.PostWebServiceAsync(_Variables.GetSyncDomain() + "/loginserv.asmx/getresppartycompanyexcludes", pairs);

            List<responsiblePartiesCustomerExcludes> parties_list = null;

            string content = FormatResponseContent(contents);
            if (!string.IsNullOrWhiteSpace(content) && content.Equals("Invalid UUID"))
            {
                parties_list = new List<responsiblePartiesCustomerExcludes>();
            }
            else
            {
                parties_list = Newtonsoft.Json.JsonConvert.DeserializeObject<List<responsiblePartiesCustomerExcludes>>(contents);
            }

            foreach (responsiblePartiesCustomerExcludes obj in parties_list)
            {
                await App.Database.SaveResponsiblePartiesCustomerExcludesAsync(obj);
            }

            DefaultDownloadStatusOneLbl = AppResources.LblDeftDownloadStep8StatusOne + ": 76%";
            DefaultDownloadStatusTwoLbl = AppResources.LblResponsiblePartiesExcludes + ": 100%";

            await LoadResponsiblePartiesCustomerIncludes();
        }

        private async Task LoadResponsiblePartiesCustomerIncludes()
        {
            DefaultDownloadStatusOneLbl = AppResources.LblDeftDownloadStep8StatusOne + ": 76%";
            DefaultDownloadStatusTwoLbl = AppResources.LblResponsiblePartiesIncludes + ": 0%";
            Dictionary<string, string> pairs = new Dictionary<string, string>();
            pairs.Add("uuid", _Variables.UUID);
            pairs.Add("userid", _Variables.Userid);
            pairs.Add("accountID", _Variables.AccountID.ToString());

            string contents = await _RestService.PostWebServiceAsync(_Variables.GetSyncDomain() + "/loginserv.asmx/getresppartycompanyincludes", pairs);

            List<responsiblePartiesCustomerIncludes> parties_list = null;

            string content = FormatResponseContent(contents);
            if (!string.IsNullOrWhiteSpace(content) && content.Equals("Invalid UUID"))
            {
                parties_list = new List<responsiblePartiesCustomerIncludes>();
            }
            else
            {
                parties_list = Newtonsoft.Json.JsonConvert.DeserializeObject<List<responsiblePartiesCustomerIncludes>>(contents);
            }

            foreach (responsiblePartiesCustomerIncludes obj in parties_list)
            {
                await App.Database.SaveResponsiblePartiesCustomerIncludesAsync(obj);
            }

            DefaultDownloadStatusOneLbl = AppResources.LblDeftDownloadStep8StatusOne + ": 80%";
            DefaultDownloadStatusTwoLbl = AppResources.LblResponsiblePartiesIncludes + ": 100%";

            // In AppMode "B" the chain ends here at 100%. The job bank loaders and LoadSyncTable
            // are skipped, so the local sync table is not rewritten on this path.
            if (_Variables.AppMode == "B")
            {
                DefaultDownloadStatusOneLbl = AppResources.LblDeftDownloadStep9StatusOne + ": 100%";
                DefaultDownloadStatusTwoLbl = AppResources.LblDownloadComplete;

                // DBDownload gets today's date formatted as MM/dd/yyyy.
                _Variables.DBDownload = DateTime.Now.ToString("MM/dd/yyyy");
                // Clearing the started flag, copying it into _Variables.Downloading and hiding the
                // busy indicator is the same ending that LoadSyncTable(false) uses.
                _DownloadDefaultStarted = 0;
                _Variables.Downloading = _DownloadDefaultStarted;
                IsShowBusy = false;
            }
            else
            {
                await LoadJobBankGroups();
            }
        }

        private async Task LoadJobBankGroups()
        {
            DefaultDownloadStatusOneLbl = AppResources.LblDeftDownloadStep9StatusOne + ": 80%";
            DefaultDownloadStatusTwoLbl = AppResources.LblJobBanGroups + ": 0%";
            Dictionary<string, string> pairs = new Dictionary<string, string>();
            pairs.Add("uuid", _Variables.UUID);
            pairs.Add("userid", _Variables.Userid);
            pairs.Add("accountid", _Variables.AccountID.ToString());

            string contents = await _RestService.PostWebServiceAsync(_Variables.GetSyncDomain() + "/loginserv.asmx/getjobbankgroups", pairs);
            contents = contents.RemoveXmlElements();

            List<wsJobBankGroups> jobbankgroups_list = null;

            string content = FormatResponseContent(contents);
            if (!string.IsNullOrWhiteSpace(content) && content.Equals("Invalid UUID"))
            {
                jobbankgroups_list = new List<wsJobBankGroups>();
            }
            else
            {
                jobbankgroups_list = Newtonsoft.Json.JsonConvert.DeserializeObject<List<wsJobBankGroups>>(contents);
            }

            // Wire objects are copied into the local type field by field: jbg becomes g and gn
            // becomes n.
            foreach (wsJobBankGroups jbg in jobbankgroups_list)
            {
                jobBankGroups obj = new jobBankGroups();
                obj.g = jbg.jbg;
                obj.n = jbg.gn;
                await App.Database.SaveJobBankGroupsAsync(obj);
            }

            DefaultDownloadStatusOneLbl = AppResources.LblDeftDownloadStep9StatusOne + ": 83%";
            DefaultDownloadStatusTwoLbl = AppResources.LblJobBanGroups + ": 100%";

            await LoadJobBankJobs();
        }

        private async Task LoadJobBankJobs()
        {
            DefaultDownloadStatusOneLbl = AppResources.LblDeftDownloadStep9StatusOne + ": 83%";
            DefaultDownloadStatusTwoLbl = AppResources.LblJobBankJobs + ": 0%";
            Dictionary<string, string> pairs = new Dictionary<string, string>();
            pairs.Add("uuid", _Variables.UUID);
            pairs.Add("userid", _Variables.Userid);
            pairs.Add("accountid", _Variables.AccountID.ToString());
            pairs.Add("jobid", "0");
            pairs.Add("jobbankgroupid", "0");

            string contents = await _RestService.PostWebServiceAsync(_Variables.GetSyncDomain() + "/loginserv.asmx/getjobbankjobs", pairs);
            contents = contents.RemoveXmlElements();

            List<wsJobBankJobs> jobbankjobs_list = null;

            string content = FormatResponseContent(contents);
            if (!string.IsNullOrWhiteSpace(content) && content.Equals("Invalid UUID"))
            {
                jobbankjobs_list = new List<wsJobBankJobs>();
            }
            else
            {
                jobbankjobs_list = Newtonsoft.Json.JsonConvert.DeserializeObject<List<wsJobBankJobs>>(contents);
            }

            // counter numbers the jobs 1, 2, 3 and so on in reply order and is stored in o, so the
            // third job in the reply gets o = 3.
            int counter = 0;
            foreach (wsJobBankJobs j in jobbankjobs_list)
            {
                counter = counter + 1;

                jobBankJobs obj = new jobBankJobs();
                obj.j = j.j;
                obj.n = j.n;
                obj.cn = j.c;
                // int.Parse throws on an empty or non-numeric cu, and the same holds for mj below.
                // That stops the loop and the rest of the chain, but jobs saved before that point
                // stay saved.
                obj.ci = int.Parse(j.cu);
                obj.d = j.desc;
                obj.dv = j.dv;
                obj.l = j.l;
                obj.t = j.t;
                obj.c = j.jc;
                obj.s = j.s;
                obj.p = j.p;
                obj.g = j.g;
                obj.m = int.Parse(j.mj);
                obj.r = j.rt;
                obj.i = j.m;
                // Every downloaded job starts with u set to "N", and oj holds a second copy of the
                // job id j.
                obj.u = "N";
                obj.o = counter;
                obj.pe = j.pe;
                obj.oj = j.j;
                obj.dd = j.d;
                obj.scl = j.scl;
                obj.sinp = j.sinp;
                obj.siURL = j.siURL;
                obj.sid = j.sid;
                // dd keeps the date text as received. dueDate re-parses it with the device's
                // current culture and writes it back as yyyy-MM-dd, and text that does not parse
                // throws.
                obj.dueDate = DateTime.Parse(j.d).ToString("yyyy-MM-dd");
                obj.pgp = j.pgp;

                // Each job also gets a comments row keyed by the same j.
                jobBankJobsComments jbjc = new jobBankJobsComments();
                jbjc.j = j.j;
                jbjc.cc = j.cc;
                jbjc.dm = j.dm;
                jbjc.pm = j.pm;
                jbjc.cm = j.cm;
                // ne and nc are parsed only when they are not the empty string. Otherwise those
                // fields are left as the constructor set them.
                if (j.ne != "") { jbjc.ne = int.Parse(j.ne); }
                if (j.nc != "") { jbjc.nc = int.Parse(j.nc); }
                jbjc.mo = j.m1;
                jbjc.mt = j.m2;

                // The job and its comments row are saved in two separate awaited calls, not in one
                // transaction.
                await App.Database.SaveJobBankJobsAsync(obj);
                await App.Database.SaveJobBankCommentsAsync(jbjc);
            }

            DefaultDownloadStatusOneLbl = AppResources.LblDeftDownloadStep9StatusOne + ": 87%";
            DefaultDownloadStatusTwoLbl = AppResources.LblJobBankJobs + ": 100%";

            await LoadJobBankGroupsXRef();
        }

        private async Task LoadJobBankGroupsXRef()
        {
            DefaultDownloadStatusOneLbl = AppResources.LblDeftDownloadStep9StatusOne + ": 87%";
            DefaultDownloadStatusTwoLbl = AppResources.LblJobBanJobsGroups + ": 0%";
            Dictionary<string, string> pairs = new Dictionary<string, string>();
            pairs.Add("uuid", _Variables.UUID);
            pairs.Add("userid", _Variables.Userid);
            pairs.Add("accountid", _Variables.AccountID.ToString());

            string contents = await _RestService.PostWebServiceAsync(_Variables.GetSyncDomain() + "/loginserv.asmx/getjobsjobbankgroupxref", pairs);

            List<jobBankJobsGroupsXref> jobsxreft_list = null;

            string content = FormatResponseContent(contents);
            if (!string.IsNullOrWhiteSpace(content) && content.Equals("Invalid UUID"))
            {
                jobsxreft_list = new List<jobBankJobsGroupsXref>();
            }
            else
            {
                jobsxreft_list = Newtonsoft.Json.JsonConvert.DeserializeObject<List<jobBankJobsGroupsXref>>(contents);
            }

            foreach (jobBankJobsGroupsXref jx in jobsxreft_list)
            {
                await App.Database.SaveJobBankJobsGroupsXrefAsync(jx);
            }

            // This step's 100% is overwritten at once by the step 10 labels. LoadSyncTable(false)
            // is what finally shows step 10 as complete.
            DefaultDownloadStatusOneLbl = AppResources.LblDeftDownloadStep9StatusOne + ": 100%";
            DefaultDownloadStatusTwoLbl = AppResources.LblJobBanJobsGroups + ": 100%";

            DefaultDownloadStatusOneLbl = AppResources.LblDeftDownloadStep10StatusOne + ": 0%";
            DefaultDownloadStatusTwoLbl = AppResources.LblSyncTable + ": 0%";

            await LoadSyncTable(false);
        }

        /// <summary>
        /// compareLocalDb picks the path. false, as used by the full download, replaces the local
        /// sync table with the server's rows and finishes. true compares the two and starts the
        /// incremental chain. The try covers that whole chain, so an exception from any incremental
        /// step lands in this catch.
        /// </summary>
        private async Task LoadSyncTable(bool compareLocalDb)
        {
            Dictionary<string, string> pairs = new Dictionary<string, string>();
            pairs.Add("uuid", _Variables.UUID);
            pairs.Add("userId", _Variables.Userid);
            pairs.Add("accountId", _Variables.AccountID.ToString());

            try
            {
                string contents = await _RestService.PostWebServiceAsync(_Variables.GetSyncDomain() + "/loginserv.asmx/getSyncTable", pairs);
                List<syncTable> syncTableObj;

                string content = FormatResponseContent(contents);
                if (!string.IsNullOrWhiteSpace(content) && content.Equals("Invalid UUID"))
                {
                    syncTableObj = new List<syncTable>();
                }
                else
                {
                    syncTableObj = Newtonsoft.Json.JsonConvert.DeserializeObject<List<syncTable>>(contents);
                }

                if (compareLocalDb == true)
                {
                    DefaultDownloadStatusOneLbl = AppResources.LblDeftDownloadStep1StatusOne + ": 10%";
                    DefaultDownloadStatusTwoLbl = AppResources.LblTableComparison + ": 100%";

                    // incrementalDBDownload is a field, rebuilt here, that the index-based chain
                    // starting in LoadIncrementalDBDownload reads from.
                    incrementalDBDownload = new ArrayList();
                    foreach (syncTable st in syncTableObj)
                    {
                        // Local rows are matched on table name, account id and key value together.
                        List<syncTable> localSyncTables = await App.Database.QuerySyncTable("SELECT SyncTable, SyncId, AccountId, KeyValue FROM syncTable WHERE SyncTable = ? and AccountId = ? and KeyValue = ?", st.SyncTable, st.AccountId.ToString(), st.KeyValue);
                        // When no local row matches, the entry is queued with SyncId 0.
                        if (localSyncTables.Count == 0)
                        {
                            syncTable obj = new syncTable();
                            obj.AccountId = st.AccountId;
                            obj.SyncTable = st.SyncTable;
                            obj.KeyValue = st.KeyValue;
                            obj.SyncId = 0;
                            incrementalDBDownload.Add(obj);
                        }
                        else
                        {
                            foreach (syncTable st2 in localSyncTables)
                            {
                                // Each local row whose SyncId differs is queued carrying the local
                                // SyncId, not the server's. For example, server 12 and local 9
                                // queue SyncId 9, while equal ids queue nothing.
                                if (st2.SyncId != st.SyncId)
                                {
                                    syncTable obj = new syncTable();
                                    obj.AccountId = st.AccountId;
                                    obj.SyncTable = st.SyncTable;
                                    obj.KeyValue = st.KeyValue;
                                    obj.SyncId = st2.SyncId;
                                    incrementalDBDownload.Add(obj);
                                }
                            }
                        }
                    }

                    await LoadIncrementalDBDownload(0);
                }
                else
                {
                    // Drops the local sync rows and then saves every server row, so afterwards the
                    // local table matches this reply. The comparison branch above reads that
                    // table.
                    await App.Database.DropSyncTablesAsync();
                    foreach (syncTable st in syncTableObj)
                    {
                        await App.Database.SaveSyncTablesAsync(st);
                    }

                    _Variables.DBDownload = DateTime.Now.ToString("MM/dd/yyyy");

                    DefaultDownloadStatusOneLbl = AppResources.LblDeftDownloadStep10StatusOne + ": 100%";
                    DefaultDownloadStatusTwoLbl = AppResources.LblDownloadComplete;

                    _DownloadDefaultStarted = 0;
                    _Variables.Downloading = _DownloadDefaultStarted;
                    IsShowBusy = false;
                }
            }
            catch
            {
                // The flags are reset before the alert is awaited, so they are already cleared
                // while the dialog is open.
                _DownloadDefaultStarted = 0;
                _Variables.Downloading = _DownloadDefaultStarted;
                IsShowBusy = false;
                await _DialogService.DisplayAlert(AppResources.ErrorAlertTitle, AppResources.SyncTableErrorMsg, AppResources.BtnOkay);
            }
        }

        /// <summary>
        /// Processes one entry of incrementalDBDownload, then relies on the handler to call back
        /// with the next index. Past the end, it moves on to job types. Only the Category,
        /// SubCategory and Customer entries are handled. An entry of any other table is skipped
        /// and the chain moves on to the next index.
        /// </summary>
        private async Task LoadIncrementalDBDownload(int syncTableIndex)
        {
            // Every call resets the labels to 10% and 0%, so they return to these values at each
            // index.
            DefaultDownloadStatusOneLbl = AppResources.LblDeftDownloadStep2StatusOne + ": 10%";
            DefaultDownloadStatusTwoLbl = AppResources.LblProcessingChanges + ": 0%";

            // This is the same as syncTableIndex < Count. On an empty queue the first call goes
            // straight to LoadJobTypes.
            if (syncTableIndex <= incrementalDBDownload.Count - 1)
            {
                syncTable st = (syncTable)incrementalDBDownload[syncTableIndex];
                if (st.SyncTable == "Category")
                {
                    // The checklist download's chain ends by calling this method for the next
                    // index. Only after that whole nested chain returns does LoadCategoryArchive
                    // delete this entry's archived categories.
                    await LoadChecklistsIncremental(syncTableIndex, 0, st.KeyValue, 0, st.SyncId);
                    await LoadCategoryArchive(st.KeyValue, st.SyncId);
                }
                else if (st.SyncTable == "SubCategory")
                {
                    // SubCategory entries get only archive deletes here, and
                    // LoadSubCategoryArchive advances the index itself.
                    await LoadSubCategoryArchive(syncTableIndex, st.KeyValue, st.SyncId);
                }
                else if (st.SyncTable == "Customer")
                {
                    // The customer archive deletes run after LoadCompanyIncremental returns.
                    await LoadCompanyIncremental(syncTableIndex, st.SyncId);
                    await LoadCustomerArchive(st.SyncId);
                }
                else
                {
                    await LoadIncrementalDBDownload(syncTableIndex + 1);
                }
            }
            else
            {
                DefaultDownloadStatusOneLbl = AppResources.LblDeftDownloadStep2StatusOne + ": 20%";
                DefaultDownloadStatusTwoLbl = AppResources.LblProcessingChanges + ": 100%";
                await LoadJobTypes();
            }
        }

        /// <summary>
        /// cid 0 asks for the categories of report type rpt. Any other cid asks for the
        /// subcategories of that category. catIndex is only carried along so the subcategory walk
        /// can resume at the next category.
        /// </summary>
        private async Task LoadChecklistsIncremental(int syncTableIndex, int catIndex, string rpt, int cid, int syncId)
        {
            DefaultDownloadStatusOneLbl = AppResources.LblDeftDownloadStep2StatusOne + ": 15%";
            DefaultDownloadStatusTwoLbl = AppResources.LblProcessingChanges + ": 50%";
            Dictionary<string, string> pairs = new Dictionary<string, string>();
            pairs.Add("uuid", _Variables.UUID);
            pairs.Add("userid", _Variables.Userid);
            pairs.Add("reporttype", rpt);
            pairs.Add("catid", cid.ToString());
            pairs.Add("syncId", syncId.ToString());

            string contents = await _RestService.PostWebServiceAsync(_Variables.GetSyncDomain() + "/loginserv.asmx/getinspectionlistsInc", pairs);
            // The category list goes into the catsObj field because getInspectionSubCatsInc
            // indexes into it across several awaited calls.
            if (cid == 0)
            {
                catsObj = null;
                catsObj = Newtonsoft.Json.JsonConvert.DeserializeObject<List<wsCat>>(contents);
                await LoadChecklistsCatIncremental(syncTableIndex, cid);
            }
            else
            {
                List<wsSubCat> subCatsObj = null;
                subCatsObj = Newtonsoft.Json.JsonConvert.DeserializeObject<List<wsSubCat>>(contents);
                await LoadChecklistsSubCatIncremental(syncTableIndex, catIndex, subCatsObj, cid);
            }
        }

        /// <summary>
        /// Fetches the categories archived for this report type and sync id, then deletes each one
        /// together with every subcat row that points to it, all in one ExecuteTrans batch. It does
        /// not call the next index itself.
        /// </summary>
        private async Task LoadCategoryArchive(string rpt, int syncId)
        {
            Dictionary<string, string> pairs = new Dictionary<string, string>();
            pairs.Add("uuid", _Variables.UUID);
            pairs.Add("userId", _Variables.Userid);
            pairs.Add("reportType", rpt);
            pairs.Add("accountId", _Variables.AccountID.ToString());
            pairs.Add("syncId", syncId.ToString());

            string contents = await _RestService.PostWebServiceAsync(_Variables.GetSyncDomain() + "/loginserv.asmx/getCategoryArchive", pairs);

            List<CategoryArchive> catArchObj = Newtonsoft.Json.JsonConvert.DeserializeObject<List<CategoryArchive>>(contents);
            ArrayList queries = new ArrayList();
            foreach (CategoryArchive catArch in catArchObj)
            {
                // Each archived category gives two deletes. For id 5 these are DELETE FROM cat
                // WHERE c = 5 and DELETE FROM subcat WHERE c = 5.
                queries.Add("DELETE FROM cat WHERE c = " + catArch.CatId.ToString());
                queries.Add("DELETE FROM subcat WHERE c = " + catArch.CatId.ToString());
            }

            // An empty archive list sends no transaction at all.
            if (queries.Count > 0)
            {
                await App.Database.ExecuteTrans(queries);
                queries = new ArrayList();
            }
        }
        private async Task LoadSubCategoryArchive(int syncTableIndex, string rpt, int syncId)
        {
            Dictionary<string, string> pairs = new Dictionary<string, string>();
            pairs.Add("uuid", _Variables.UUID);
            pairs.Add("userId", _Variables.Userid);
            pairs.Add("reportType", rpt);
            pairs.Add("accountId", _Variables.AccountID.ToString());
            pairs.Add("syncId", syncId.ToString());

            string contents = await _RestService.PostWebServiceAsync(_Variables.GetSyncDomain() + "/loginserv.asmx/getSubCategoryArchive", pairs);

            List<SubCategoryArchive> subCatArchObj = Newtonsoft.Json.JsonConvert.DeserializeObject<List<SubCategoryArchive>>(contents);
            ArrayList queries = new ArrayList();
            foreach (SubCategoryArchive subCatArch in subCatArchObj)
            {
                // Deletes by the subcategory id s, whereas the category archive deletes subcats by
                // their parent c.
                queries.Add("DELETE FROM subcat WHERE s = " + subCatArch.SubCatId.ToString());
            }

            if (queries.Count > 0)
            {
                await App.Database.ExecuteTrans(queries);
                queries = new ArrayList();
            }

            // Advances the chain whether or not anything was deleted.
            await LoadIncrementalDBDownload(syncTableIndex + 1);
        }

        /// <summary>
        /// Deletes each archived customer's company row by its id i. It takes no report type and
        /// does not call the next index itself.
        /// </summary>
        private async Task LoadCustomerArchive(int syncId)
        {
            Dictionary<string, string> pairs = new Dictionary<string, string>();
            pairs.Add("uuid", _Variables.UUID);
            pairs.Add("userId", _Variables.Userid);
            pairs.Add("accountId", _Variables.AccountID.ToString());
            pairs.Add("syncId", syncId.ToString());

            string contents = await _RestService.PostWebServiceAsync(_Variables.GetSyncDomain() + "/loginserv.asmx/getCustomerArchive", pairs);

            List<companyArchive> coArchObj = Newtonsoft.Json.JsonConvert.DeserializeObject<List<companyArchive>>(contents);
            ArrayList queries = new ArrayList();
            foreach (companyArchive custArch in coArchObj)
            {
                queries.Add("DELETE FROM company WHERE i = " + custArch.CustomerId.ToString());
            }

            if (queries.Count > 0)
            {
                await App.Database.ExecuteTrans(queries);
                queries = new ArrayList();
            }
        }

        /// <summary>
        /// Inserts or updates each category in catsObj after checking for an existing row, and
        /// queues every statement into a single transaction.
        /// </summary>
        private async Task LoadChecklistsCatIncremental(int syncTableIndex, int cid)
        {
            ArrayList queries = new ArrayList();
            foreach (wsCat cat in catsObj)
            {
                List<cat> catLocal = await App.Database.QueryCatTable("SELECT * FROM cat WHERE c = ?", cat.c.ToString());
                if (catLocal.Count == 0)
                {
                    // New rows get fixed values for the columns the reply does not carry. Text is
                    // quoted with apostrophes doubled, so Tool's becomes 'Tool''s', and numbers go
                    // through SqlInteger.
                    queries.Add("INSERT INTO cat(c, n, r, j, jc, m, i, s) VALUES(" + SqlInteger(cat.c) + ", '" + cat.cn.Replace("'", "''") + "', '" + cat.r.Replace("'", "''") + "', " + (-1).ToString() + ", " + (-1).ToString() + ", '', 'N'," + SqlInteger(cat.cs) + ")");
                }
                else
                {
                    // Existing rows only get n and s changed, and every other local column keeps
                    // its value.
                    queries.Add("UPDATE cat SET n = '" + cat.cn.Replace("'", "''") + "', s = " + SqlInteger(cat.cs) + " WHERE c = " + SqlInteger(cat.c));
                }
            }

            if (queries.Count > 0)
            {
                await App.Database.ExecuteTrans(queries);
                queries = new ArrayList();
            }

            // When the reply has no categories, the subcategory walk is skipped and the chain
            // moves to the next entry.
            if (catsObj.Count > 0)
            {
                await getInspectionSubCatsInc(syncTableIndex, 0);
            }
            else
            {
                await LoadIncrementalDBDownload(syncTableIndex + 1);
            }
        }

        /// <summary>
        /// Walks catsObj by catIndex, one category per round trip. Each round calls
        /// LoadChecklistsIncremental with the category's id, and that call ends back here with
        /// catIndex + 1.
        /// </summary>
        private async Task getInspectionSubCatsInc(int syncTableIndex, int catIndex)
        {
            if (catIndex <= catsObj.Count - 1)
            {
                wsCat cat = (wsCat)catsObj[catIndex];

                int syncId = 0;
                // The subcategory sync id is looked up by table "SubCategory" and the category's r
                // value, without the account filter used in LoadSyncTable. The first matching row
                // wins, and no match means 0.
                List<syncTable> localSyncTables = await App.Database.QuerySyncTable("SELECT SyncTable, SyncId, AccountId, KeyValue FROM syncTable " +
                                                                                    "WHERE SyncTable = ? and KeyValue = ?", 
                                                                                    "SubCategory", cat.r);
                if (localSyncTables.Count > 0)
                {
                    syncId = localSyncTables[0].SyncId;
                }

                // cat.c is passed as cid, so it must be nonzero to select the subcategory branch
                // of LoadChecklistsIncremental.
                await LoadChecklistsIncremental(syncTableIndex, catIndex, cat.r, cat.c, syncId);
            }
            else
            {
                await LoadIncrementalDBDownload(syncTableIndex + 1);
            }
        }

        private async Task LoadChecklistsSubCatIncremental(int syncTableIndex, int catIndex, List<wsSubCat> subCatsObj, int cid)
        {
            ArrayList queries = new ArrayList();
            foreach (wsSubCat subCat in subCatsObj)
            {
                List<subcat> subCatLocal = await App.Database.QuerySubCatTable("SELECT * FROM subcat WHERE s = ?", subCat.s.ToString());
                if (subCatLocal.Count == 0)
                {
                    // New subcat rows get fixed defaults for the columns the reply lacks, with the
                    // same apostrophe doubling and SqlInteger use as for categories.
                    queries.Add("INSERT INTO subcat(s, c, n, i, j, jc, yb, nb, p, f, m, st, nr) VALUES(" + SqlInteger(subCat.s) + "," + SqlInteger(subCat.c) + ",'" + subCat.sn.Replace("'", "''") + "', 'N'," + (-1).ToString() + "," + (-1).ToString() + ",'N','N'," + (0).ToString() + "," + (0).ToString() + "," + (0).ToString() + "," + SqlInteger(subCat.ss) + ",'" + subCat.nr.Replace("'", "''") + "')");
                }
                else
                {
                    // Updates touch only n, st and nr, and every other local subcat column keeps
                    // its value.
                    queries.Add("UPDATE subcat SET n = '" + subCat.sn.Replace("'", "''") + "', st = " + SqlInteger(subCat.ss) + ", nr = '" + subCat.nr.Replace("'", "''") + "' WHERE s = " + SqlInteger(subCat.s));
                }
            }

            if (queries.Count > 0)
            {
                await App.Database.ExecuteTrans(queries);
                queries = new ArrayList();
            }

            // Moves on to the next category only after this one's subcategories are written.
            await getInspectionSubCatsInc(syncTableIndex, catIndex + 1);
        }

        /// <summary>
        /// Renders a value as integer SQL text: it formats the value invariantly, parses the result
        /// as a long and formats it again, so only a plain integer reaches the statement. 42 gives
        /// "42" and " -7 " gives "-7". null, "", "1.5" or "12a" throw FormatException, and values
        /// beyond the range of long throw OverflowException.
        /// </summary>
        private static string SqlInteger(object value)
        {
            return long.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }
    }
}
