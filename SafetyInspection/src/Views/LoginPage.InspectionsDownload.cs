/*
 * Downloads a user's companies, inspection jobs, job categories and subcategories, and job
 * pictures from the sync web service and writes them into the local database, alongside the page's
 * button handlers and layout sizing. Every download follows the same pattern: post the device UUID
 * and user id, pass the response through RemoveXmlElements, deserialize the JSON, build SQL text
 * through SqlNumber and quote doubling, then run it as one ExecuteTrans batch. LoadJobs drives the
 * inspections download: it rebuilds the job tables, then fetches categories and pictures job by
 * job. The _DownloadInspectionsStarted and _Variables.Downloading flags are shared with the
 * handlers to block overlapping downloads.
 */
namespace SafetyInspection.Views;

using Microsoft.Maui.Devices;
using System.Collections;
using System.Globalization;
using Newtonsoft.Json;
using ObdaRix.Resources;
using SafetyInspection.Models;
using Quararel.Maui.Extensions;
using SafetyInspection.Services;
using SafetyInspection.Services.Dialogs;
using Application = Microsoft.Maui.Controls.Application;

public partial class LoginPage : ContentPage
	{
	/// <summary>
	/// One step of the incremental sync chain. It upserts the returned companies, then continues
	/// the chain with the next table index.
	/// </summary>
	private async Task LoadCompanyIncremental(int syncTableIndex, int syncId)
		{ 
		DefaultDownloadStatusOneLbl = AppResources.LblDeftDownloadStep3StatusOne + ": 20%";
		DefaultDownloadStatusTwoLbl = AppResources.LblProcessingCompanies + ": 0%";

		Dictionary<string,string> postData = new Dictionary<string,string>();
		postData["uuid"] = _Variables.UUID;
		postData["userid"] = _Variables.Userid;
		postData["syskey"] = "YOUR_SYSKEY";
		postData["syncId"] = syncId.ToString();

		string response = await _RestService.PostWebServiceAsync(_Variables.GetSyncDomain() + "/loginserv.asmx/getcustomersInc", postData);
		List<company> companyObj = null;
		// The incoming ids are matched against existing rows one company at a time, so each
		// response item costs one local query.
		companyObj = JsonConvert.DeserializeObject<List<company>>(response.RemoveXmlElements());

			ArrayList queries = new ArrayList();
			foreach (company co in companyObj)
				{
				// An existing row with the same i decides between UPDATE and INSERT, so re-running
				// the step updates rows instead of duplicating them.
				List<company> coArray = await App.Database.QueryCompany("SELECT * FROM company WHERE i = ?", new string[] { co.i.ToString() });
				if (coArray.Count == 0)
					{
					queries.Add("INSERT INTO company(i, n, u) VALUES(" + SqlNumber(co.i) + ",'" + co.n.Replace("'", "''") + "'," + SqlNumber(co.u) + ")");
					}
				else
					{
					queries.Add("UPDATE company SET n = '" + co.n.Replace("'", "''") + "', u = " + SqlNumber(co.u) + " WHERE i = " + SqlNumber(co.i));
					}
				}

			// All upserts commit in one transaction.
			if (queries.Count > 0)
				{
				await App.Database.ExecuteTrans(queries);
				queries = new ArrayList();
				}

		// Runs even when the server returned no companies, so the chain always advances.
		await LoadIncrementalDBDownload(syncTableIndex + 1);
		}

	/// <summary>
	/// Click handler for the existing-inspections download. Only AppMode "F" may download and "B"
	/// is offered an upgrade; any other mode only toggles the busy indicator.
	/// </summary>
	private async void DownloadInspectionCommand(Object sender, EventArgs e)
		{
		IsShowBusy = true;

		if (_Variables.AppMode == "F")
			{
			// A default-database download or an inspections download already in progress blocks a
			// new one, and the user only gets a message.
			if (_DownloadDefaultStarted == 1)
				{
				await _DialogService.DisplayAlert(AppResources.NotificationAlertTitle, AppResources.DownloadDefaultDBMsg, AppResources.BtnOkay);
				}
			else if (_DownloadInspectionsStarted == 1)
				{
				await _DialogService.DisplayAlert(AppResources.NotificationAlertTitle, AppResources.DownloadExistingDBMsg, AppResources.BtnOkay);
				}
			else
				{
				// Jobs with u = 'Y' are local inspections still pending sync. Downloading would
				// overwrite them, so the user is sent to the sync panel instead. (Without arguments: the
				// overload with an empty argument array skips the query.)
				List<jobs> job = await App.Database.QueryJobsTable("SELECT * FROM jobs WHERE u = 'Y'");
				// At least one pending job switches the page from the login and download panels to
				// the sync panel and reveals the clear-inspections option.
				if (job.Count > 0)
					{
					await _DialogService.DisplayAlert(AppResources.WarningAlertTitle, AppResources.LoadJobWarningMsg, AppResources.BtnOkay);

					// hide downloads
					AccountBtn.Background = Color.FromArgb("#fff");
					LoginStackLayout.IsVisible = false;

					DownloadBtn.Background = Color.FromArgb("#fff");
					DownloadLayout.IsVisible = false;

					SyncBtn.Background = Color.FromArgb("#C9C9C9");
					SyncLayout.IsVisible = true;

					ClearInspectionsStack.IsVisible = true;
					ClearInspectionsIsVisible = true;
					}
				else
					{
					// The warning has only an OK button, so the download always follows it.
					await _DialogService.DisplayAlert(AppResources.WarningAlertTitle, AppResources.ExistingInspDownloadWarningMsg, AppResources.BtnOkay);

					// Sets this flag before LoadJobs so a second tap shows DownloadExistingDBMsg
					// instead of starting another download. It is reset at the end of LoadJobs,
					// or here if LoadJobs throws.
					_DownloadInspectionsStarted = 1;
					_Variables.Downloading = _DownloadInspectionsStarted;

					// Any exception from LoadJobs is caught here, so the handler still clears the
					// busy indicator.
					try
						{
						await LoadJobs();
						}
					catch (Exception)
						{
						_DownloadInspectionsStarted = 0;
						_Variables.Downloading = _DownloadInspectionsStarted;
						}
					}
				}
			}
		else if (_Variables.AppMode == "B")
			{
			// Upgrade page opens only when the user picks the upgrade button.
			bool res = await DisplayAlert(AppResources.UpgradeFullVersionTitle, AppResources.UpgradeFullVersionMsg, AppResources.BtnUpgrade, AppResources.BtnCancel);
			if (res == true)
				{
				var page = new InAppUpgradePage();
				await Navigation.PushModalAsync(page);
				}
			}

		IsShowBusy = false;
		}

	/// <summary>
	/// Runs only after the user confirms the warning dialog.
	/// </summary>
	private async void ClearInspectionCommand(Object sender, EventArgs e)
		{
		bool res = await DisplayAlert(AppResources.WarningAlertTitle, AppResources.ClearInspectionWarningMsg, AppResources.BtnClear, AppResources.BtnCancel);
		if (res == true)
			{
			ArrayList queries = new ArrayList();
			// Resets every pending job to 'N', so the pending-jobs check in
			// DownloadInspectionCommand no longer blocks a download.
			queries.Add("UPDATE jobs SET u = 'N' WHERE u = 'Y'");

			if (queries.Count > 0)
				{
				await App.Database.ExecuteTrans(queries);
				queries = new ArrayList();
				}

			ClearInspectionsStack.IsVisible = false;
			ClearInspectionsIsVisible = false;

			await _DialogService.DisplayAlert("", AppResources.ClearInspectionSuccessMsg, AppResources.BtnOkay);

			// Refreshes the sync list after the flags change.
			await LoadJobsToSync();
			}
		}

	/// <summary>
	/// Replaces all local job data with the server's copy; the drops below discard any local job
	/// data not yet sent.
	/// </summary>
	private async Task LoadJobs()
		{
		ExistingInspectionsDownloadStatusOneLbl = AppResources.LblLoadingJobs;
		ExistingInspectionsDownloadStatusTwoLbl = "";
		ExistingInspectionsDownloadStatusThreeLbl = "";

		Dictionary<string,string> postData = new Dictionary<string,string>();
		postData["uuid"] = _Variables.UUID;
		postData["userid"] = _Variables.Userid;
		postData["jobtype"] = "1";
		string response = await _RestService.PostWebServiceAsync(_Variables.GetSyncDomain() + "/loginserv.asmx/getjobs", postData);
		response = response.RemoveXmlElements();

		List<wsJobs> jobsObj = JsonConvert.DeserializeObject<List<wsJobs>>(response);
		
		// Cleared before the tables are dropped and set again only on completion, so a download
		// that fails midway leaves no sync date.
		_Variables.DBSyncDate = "";

		// drop tables
		await App.Database.DropJobsTablesAsync();
		await App.Database.DropJobsCommentsTablesAsync();
		await App.Database.DropJobCatTablesAsync();
		await App.Database.DropJobSubCatTablesAsync();
		await App.Database.DropJobPicsTablesAsync();

		ArrayList queries = new ArrayList();

		// Collects the downloaded job ids in server order.
		jobsArrayList = new ArrayList();
		int jobOrder = 0;
		foreach (wsJobs wsJob in jobsObj)
			{
			jobs job = new jobs();

			// Only users of type "f" get the job's own id stored in oj, and only for jobs whose pe
			// flag is "Y"; everyone else gets 0.
			int ownJob = 0;
			if (_Variables.UserType == "f" && wsJob.pe == "Y")
				{
				ownJob = int.Parse(wsJob.j);
				}
				
				string tmpStartDate = wsJob.d.Replace("'", "''");
				// Reorders the MM/dd/yyyy text in d to yyyy-MM-dd by fixed positions. A value
				// shorter than ten characters makes Substring throw, which ends the whole
				// download.
				tmpStartDate = tmpStartDate.Substring(6, 4) + "-" + tmpStartDate.Substring(0, 2) + "-" + tmpStartDate.Substring(3, 2);
				// The column list and values line up one to one: cn gets c, ci gets cu, d gets
				// desc, c gets jc, m gets mj, r gets rt, i gets m, dd gets the raw d, dueDate the
				// reordered date. u starts at 'N' and o at the server order.
				queries.Add("INSERT INTO jobs(j, n, cn, ci, d, dv, l, t, c, s, p, g, m, r, i, u, o, pe, oj, dd, scl" +
					", sinp, siURL, sid, dueDate, sinpt, siURLt, sidt" +
					", jbjid, pgp" +
					") VALUES(" +
					SqlNumber(wsJob.j) + ",'" +
					wsJob.n.Replace("'", "''") + "', '" +
					wsJob.c.Replace("'", "''") + "', " +
					SqlNumber(wsJob.cu) + ",'" +
					wsJob.desc.Replace("'", "''") + "', '" +
					wsJob.dv.Replace("'", "''") + "', '" +
					wsJob.l.Replace("'", "''") + "', '" +
					wsJob.t.Replace("'", "''") + "', '" +
					wsJob.jc.Replace("'", "''") + "', '" +
					wsJob.s.Replace("'", "''") + "', '" +
					wsJob.p.Replace("'", "''") + "', '" +
					wsJob.g.Replace("'", "''") + "', " +
					SqlNumber(wsJob.mj) + ",'" +
					wsJob.rt.Replace("'", "''") + "', " +
					SqlNumber(wsJob.m) + ",'N'," + 
					jobOrder.ToString() + ",'" +
					wsJob.pe.Replace("'", "''") + "', " +
					ownJob.ToString() + ",'" +
					wsJob.d.Replace("'", "''") + "', '" +
					wsJob.scl.Replace("'", "''") + "', '" +
					wsJob.sinp.Replace("'", "''") + "', '" +
					wsJob.siURL.Replace("'", "''") + "', '" +
					wsJob.sid.Replace("'", "''") + "', '" +
					tmpStartDate + "', '','', '', 0,'" +
					wsJob.pgp.Replace("'", "''") + "'" +
					")");

				jobOrder += 1;
				jobsArrayList.Add(wsJob.j);

				// An empty string becomes SQL null rather than a quoted empty value.
				string ne = wsJob.ne != "" ? SqlNumber(wsJob.ne) : "null";
				ne = ne == "" ? "null" : ne;
				string nc = wsJob.nc != "" ? SqlNumber(wsJob.nc) : "null";
				nc = nc == "" ? "null" : nc;

				// One comment row per job, keyed by the same job id.
				queries.Add("INSERT INTO jobcomments(j, cc, dm, pm, cm, ne, nc, mo, mt) VALUES(" +
					SqlNumber(wsJob.j) + ",'" +
					wsJob.cc.Replace("'", "''") + "', '" +
					wsJob.dm.Replace("'", "''") + "', '" +
					wsJob.pm.Replace("'", "''") + "', '" +
					wsJob.cm.Replace("'", "''") + "', " +
					ne + "," +
					nc + "," +
					"'" + wsJob.m1.Replace("'", "''") + "', '" +
					wsJob.m2.Replace("'", "''") + "'" +
					")");
			
				}

			// Jobs and their comments commit in a single transaction before any per-job request
			// starts.
			if (queries.Count > 0)
				{
				await App.Database.ExecuteTrans(queries);
				queries = new ArrayList();
				}

				int jobCounter = 0;
				// Categories and pictures load one job at a time, each with its own requests and
				// transaction.
				foreach (wsJobs wsJob in jobsObj)
					{
					jobCounter += 1;

					ExistingInspectionsDownloadStatusOneLbl = AppResources.LblLoadingJob
						+ " " + wsJob.n;
					ExistingInspectionsDownloadStatusTwoLbl = AppResources.LblLoadingJobCategories;
					ExistingInspectionsDownloadStatusThreeLbl = "";

					await LoadJobCatsAndSubCats(wsJob.j);

					ExistingInspectionsDownloadStatusTwoLbl = AppResources.LblLoadingJobPictures;
					ExistingInspectionsDownloadStatusThreeLbl = "";

					

					await LoadJobPictures(wsJob.j);
					}
		

		// Reached only on success; on failure DownloadInspectionCommand resets the flag instead.
		_DownloadInspectionsStarted = 0;
		_Variables.Downloading = _DownloadInspectionsStarted;

		ExistingInspectionsDownloadStatusOneLbl = AppResources.LblDownloadComplete + "!";
		ExistingInspectionsDownloadStatusTwoLbl = "";
		ExistingInspectionsDownloadStatusThreeLbl = "";

		// get sync date
		_Variables.DBSyncDate = DateTime.Now.ToString("MM/dd/yyyy");
		}


	/// <summary>
	/// Fetches one job's categories with their nested subcategories and writes both levels in a
	/// single transaction.
	/// </summary>
	private async Task LoadJobCatsAndSubCats(String jobId)
		{
		Dictionary<string, string> postData = new Dictionary<string, string>();
		postData["uuid"] = _Variables.UUID;
		postData["userid"] = _Variables.Userid;
		postData["jobid"] = jobId;
		string response = await _RestService.PostWebServiceAsync(_Variables.GetSyncDomain() + "/loginserv.asmx/getjobcategoryAndSubCategories", postData);

		List<jobcatDownload> jobCatObj = null;
		jobCatObj = JsonConvert.DeserializeObject<List<jobcatDownload>>(response.RemoveXmlElements());

		ArrayList queries = new ArrayList();
		// Starts at 1 and is shown after the item, so with 4 categories the label reads 25, 50,
		// 75, then 100%, unrounded.
		int jobcatCounter = 1;

		foreach (jobcatDownload jobcatItm in jobCatObj)
			{
			queries.Add("INSERT INTO jobcat(mj, c, n, r, j, jc, m, i, t) " +
				"VALUES(" +
				SqlNumber(jobId) + "," +
				SqlNumber(jobcatItm.c) + ",'" +
				jobcatItm.n.Replace("'", "''") + "', " +
				"'', " +
				SqlNumber(jobcatItm.j) + "," +
				SqlNumber(jobcatItm.jc) + "," +
				"'" + jobcatItm.m.Replace("'", "''") + "', " +
				"'" + jobcatItm.i.Replace("'", "''") + "', " +
				SqlNumber(jobcatItm.t) +
				")");

			ExistingInspectionsDownloadStatusTwoLbl = AppResources.LblCategory + " : "
				+ jobcatItm.n + " "
				+ (((double)jobcatCounter / (double)jobCatObj.Count) * 100).ToString() + "%";

			// Starts at 0 and is shown before the item, so with 4 subcategories the label reads 0,
			// 25, 50, 75%.
			int jobsubCatCounter = 0;
			foreach (wsJobsubcat jobsubCatItm in jobcatItm.subCats)
				{
				ExistingInspectionsDownloadStatusThreeLbl = AppResources.LblSubCategory + ": "
					+ jobsubCatItm.n + " "
					+ (((double)jobsubCatCounter / (double)jobcatItm.subCats.Count) * 100).ToString() + "%";

				// -1 marks an empty j; a non-numeric value makes int.Parse throw.
				int pi;
				pi = -1;
				if (jobsubCatItm.j != "")
					{
					pi = int.Parse(jobsubCatItm.j);
					}

				int ic;
				ic = -1;
				if (jobsubCatItm.c != "")
					{
					ic = int.Parse(jobsubCatItm.c);
					}

				// i of "P" gives pf "on" and bf "off", "F" the reverse; any other value leaves
				// both empty.
				string pf = "";
				string bf = "";

				if (jobsubCatItm.i == "P")
					{
					pf = "on";
					bf = "off";
					}

				if (jobsubCatItm.i == "F")
					{
					pf = "off";
					bf = "on";
					}

				// An empty ip is stored as 0.
				int ip;
				ip = 0;
				if (jobsubCatItm.ip != "")
					{
					ip = int.Parse(jobsubCatItm.ip);
					}

				// c gets the parsed ic, j the parsed pi and jc the parent category's c. yb and nb
				// get pf and bf, op and of repeat p and f, and u starts at 'N'.
				queries.Add("INSERT INTO jobsubcat(mj, s, c, n, i, pi, j, jc, yb, nb, p, f, op, of, m, t, ic, iv, ip, scl, udfOne, udfTwo, u, ii, im) " +
					"VALUES(" +
					SqlNumber(jobId) + "," +
					SqlNumber(jobsubCatItm.s) + "," +
					ic.ToString() + ",'" +
					jobsubCatItm.n.Replace("'", "''") + "', '" +
					jobsubCatItm.i.Replace("'", "''") + "', '" +
					jobsubCatItm.i.Replace("'", "''") + "', " +
					pi.ToString() + "," +
					SqlNumber(jobcatItm.c) + ",'" +
					pf + "','" +
					bf + "'," +
					SqlNumber(jobsubCatItm.p) + "," +
					SqlNumber(jobsubCatItm.f) + "," +
					SqlNumber(jobsubCatItm.p) + "," +
					SqlNumber(jobsubCatItm.f) + "," +
					SqlNumber(jobsubCatItm.m) + "," +
					SqlNumber(jobsubCatItm.t) + ",'" +
					jobsubCatItm.ic.Replace("'", "''") + "', '" +
					Convert.ToString(jobsubCatItm.iv, CultureInfo.InvariantCulture)?.Replace("'", "''") + "', " +
					ip.ToString() + ",'" +
					Convert.ToString(jobsubCatItm.scl, CultureInfo.InvariantCulture)?.Replace("'", "''") + "','" +
					Convert.ToString(jobsubCatItm.udfOne, CultureInfo.InvariantCulture)?.Replace("'", "''") + "','" +
					Convert.ToString(jobsubCatItm.udfTwo, CultureInfo.InvariantCulture)?.Replace("'", "''") + "','N'" +
					"," +
					SqlNumber(jobsubCatItm.ii) + "," +
					SqlNumber(jobsubCatItm.im) +
					")");

				jobsubCatCounter += 1;
				}

			jobcatCounter += 1;
			}

		// All categories and subcategories of this job commit together.
		if (queries.Count > 0)
			{
			await App.Database.ExecuteTrans(queries);
			queries = new ArrayList();
			}
		}

	/// <summary>
	/// Stores one job's picture records; the images themselves are not fetched here.
	/// </summary>
	private async Task LoadJobPictures(String jobId)
		{
		Dictionary<string, string> postData = new Dictionary<string, string>();
		postData["uuid"] = _Variables.UUID;
		postData["userid"] = _Variables.Userid;
		postData["jobid"] = jobId;

		// get all pictures
		string response3 = await _RestService.PostWebServiceAsync(_Variables.GetSyncDomain() + "/loginserv.asmx/getpictures", postData);

		List<jobpics> jobpicsObj = JsonConvert.DeserializeObject<List<jobpics>>(response3.RemoveXmlElements());

		ArrayList queries = new ArrayList();

		foreach (jobpics jobpicsItm in jobpicsObj)
			{
			// The server-relative p is made absolute by prefixing the server domain.
			string tmpPath = _Variables.GetServerDomain() + jobpicsItm.p;

			// consolidated desc
			string tmpDesc = "";
			tmpDesc = jobpicsItm.d;

			// n is empty, f starts at 'N' and del at 0 for every downloaded picture.
			queries.Add("INSERT INTO jobpics(r, j, u, d, p, n, f, s, ii, del)" +
				" VALUES(" +
					SqlNumber(jobpicsItm.r) +
					"," + SqlNumber(jobId) +
					"," + SqlNumber(jobpicsItm.u) +
					",'" + tmpDesc.Replace("'", "''") + "'" +
					", '" + tmpPath.Replace("'", "''") + "'" +
					", ''" + "," +
					"'N'" + "," +
					SqlNumber(jobpicsItm.s) +
					"," + SqlNumber(jobpicsItm.ii) +
					"," + 0.ToString() +
					")");
			}

		// One transaction per job's pictures.
		if (queries.Count > 0)
			{
			await App.Database.ExecuteTrans(queries);
			queries = new ArrayList();
			}
		}

	/// <summary>
	/// Widens the three main buttons for non-English text: 530 on tablets, 320 on phones, and on
	/// Android phones also 60 high for the two download buttons.
	/// </summary>
	private void SetElementSize()
		{
		if (!_Variables.IsEnglish())
			{
			if (_Variables.IsTablet())
				{
				BtnDownloadDefaultDatabases.WidthRequest = 530;
				BtnDownloadExistingInspections.WidthRequest = 530;
				BtnSyncInspection.WidthRequest = 530;
				}
			else
				{
				BtnDownloadDefaultDatabases.WidthRequest = 320;
				BtnDownloadExistingInspections.WidthRequest = 320;
				BtnSyncInspection.WidthRequest = 320;

				if (_Variables.IsAndroid())
					{
					BtnDownloadDefaultDatabases.HeightRequest = 60;
					BtnDownloadExistingInspections.HeightRequest = 60;
					}
				}
			}
		}

	/// <summary>
	/// Only tablets change the download-type margin; phones keep the layout's own value.
	/// </summary>
	private void SetDownloadType()
		{
		if (_Variables.IsTablet())
			{
			// MainDisplayInfo.Width is in physical pixels, so the 1200 threshold is compared
			// against pixels.
			var width = DeviceDisplay.MainDisplayInfo.Width;

			if (width >= 1200)
				{
				rdlDownloadType.Margin = new Thickness(0, 10, 180, 0);
				}
			else
				{
				rdlDownloadType.Margin = new Thickness(65, 10, 0, 0);
				}
			}
		}

	/// <summary>
	/// Formats a value as a SQL literal: finite numbers stay bare, everything else becomes a quoted
	/// string.
	/// </summary>
	private static string SqlNumber(object value)
		{
		string text = Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
		// NumberStyles.Float accepts a sign, decimal point and exponent, so "42" and "1e3" return
		// unchanged. "NaN" and "Infinity" parse but fail IsFinite and get quoted.
		if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double number) && double.IsFinite(number))
			{
			return text;
			}
		// Doubling single quotes escapes them, so "O'Brien" becomes 'O''Brien'. A null value
		// becomes ''.
		return "'" + text.Replace("'", "''") + "'";
		}
	}
