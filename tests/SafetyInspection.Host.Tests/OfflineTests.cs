using System.Text.RegularExpressions;
using SQLite;

namespace SafetyInspection.Host.Tests;

/// <summary>The Config tab: master account, auto-crop, the default databases, online/offline and the inspections kept on the phone.</summary>
public class OfflineTests : IClassFixture<BackEnd>
{
    const string Email = "inspector@harbor.example", Password = "Harbor#2024";
    readonly BackEnd _BackEnd;
    public OfflineTests(BackEnd backEnd) => _BackEnd = backEnd;

    /// <summary>One column of the app's SQLite database on the phone.</summary>
    static List<string> Device(Phone phone, string query)
    {
        using var db = new SQLiteConnection(Path.Combine(phone.DataFolder, "databases", "jsdb2"), SQLiteOpenFlags.ReadOnly);
        return db.QueryScalars<string>(query);
    }

    // Home lists the active account's jobs: after a switch, those of the other account are gone until it is switched back,
    // and a job made under the other account is gone after the switch back.
    [Fact]
    public void SwitchingTheMasterAccountMakesItActiveOnTheServerAndLoadsItsListsAndJobs()
    {
        using var backEnd = new BackEnd();
        var phone = new Phone(backEnd);

        var run = phone.LogIn(Email, Password, "tap OK", "tap Config", "tap downbutton", "tap Harbor Marine Services",
            "tap Home", "tap Start new", "type Inspection name = Pier Walk", "tap Company downbutton", "tap Pier 9 Terminal", "tap Start new", "tap OK",
            "tap Home", "tap Config", "tap downbutton", "tap Harbor Construction Co.", "tap Home");

        Assert.Contains("Download complete", run.All.Single(s => s.StartsWith("> tap Harbor Marine Services")));
        Assert.DoesNotContain("Bayview Tower", run.All.First(s => s.StartsWith("> tap Home")));
        var companies = run.All.Single(s => s.StartsWith("> tap Company downbutton"));
        Assert.Contains("- Pier 9 Terminal", companies);
        Assert.DoesNotContain("- Northgate", companies);
        Assert.Contains("- Pier Walk Pier 9 Terminal", run.All[^5]);
        Assert.Contains("{\"a\":\"1\",\"n\":\"Harbor Construction Co.\",\"act\":\"Y\"}", backEnd.Post("/loginserv.asmx/GetMasterUserAccounts", ("userid", "101")));
        Assert.Contains("- 06-02-2025 - Bayview Tower - Weekly Walk Bayview Medical Center", run.Last);
        Assert.DoesNotContain("Pier Walk", run.Last);
    }

    [Fact]
    public void AutoCropIsKeptInThePhonesPreferencesAndASingleGalleryPhotoIsSavedCroppedWithoutTheEditor()
    {
        var phone = new Phone(_BackEnd) { MediaFile = PhotoTests.Png(40, 40) };

        var run = phone.LogIn(Email, Password, "tap OK", "tap Config", "tap Auto crop photos", "tap Home", "tap Bayview Tower", "tap Photo", "tap Gallery", "wait 5");

        Assert.Contains("\"AutoCropPhotos\": \"Y\"", File.ReadAllText(Path.Combine(phone.DataFolder, "preferences.json")));
        Assert.Contains("- Photo #1", run.Last);
        var photo = _BackEnd.Http.GetByteArrayAsync(Regex.Match(_BackEnd.Post("/loginserv.asmx/getpictures", ("userid", "101"), ("uuid", ""), ("jobid", "1001")), "\"p\":\"(.*?)\"").Groups[1].Value).Result;
        var frame = photo.AsSpan().IndexOf(new byte[] { 0xFF, 0xC0 }); // the JPEG's frame header: precision, height, width
        Assert.Equal((900, 1200), (photo[frame + 5] << 8 | photo[frame + 6], photo[frame + 7] << 8 | photo[frame + 8]));
    }

    [Fact]
    public void TheDefaultDatabasesComeDownInFullThenAServerChangeComesDownIncrementally()
    {
        using var backEnd = new BackEnd();
        var phone = new Phone(backEnd);

        phone.LogIn(Email, Password, "tap OK", "tap Config", "tap Download", "tap Download#2", "tap OK");
        Assert.Equal(new[] { "Harbor Construction Co.", "Bayview Medical Center", "Northgate Mall & Plaza" }, Device(phone, "SELECT n FROM company ORDER BY i"));
        Assert.Equal(10, Device(phone, "SELECT n FROM subcat").Count);
        Assert.Equal(new[] { "1~3" }, Device(phone, "SELECT i || '~' || c FROM responsiblePartiesCustomerIncludes"));

        // The back office adds a customer, archives one and renames a checklist item.
        backEnd.Post("/admin/customers", ("i", "6"), ("acct", "1"), ("n", "Dockside Storage"), ("u", "0"));
        backEnd.Post("/admin/customers", ("i", "2"), ("del", "true"));
        backEnd.Post("/admin/subcats", ("s", "12"), ("sn", "Materials blocked and stored safely"));
        var run = phone.Run("tap Config", "tap Download", "pick Full download = Incremental", "tap Download#2", "tap OK");

        Assert.Contains("Download complete", run.Last);
        Assert.Equal(new[] { "Harbor Construction Co.", "Northgate Mall & Plaza", "Dockside Storage" }, Device(phone, "SELECT n FROM company ORDER BY i"));
        Assert.Equal(new[] { "Materials blocked and stored safely" }, Device(phone, "SELECT n FROM subcat WHERE s = 12"));
    }

    [Fact]
    public void ExistingInspectionsDownloadToThePhoneAndItGoesOffline()
    {
        var phone = new Phone(_BackEnd);

        var run = phone.LogIn(Email, Password, "tap OK", "tap Config", "tap Download", "tap Download#3", "tap OK",
            "tap Account settings", "tap Online", "tap Go offline");

        Assert.Contains("[button Offline]", run.Last);
        Assert.Equal(new[] { "1001", "900" }, Device(phone, "SELECT j FROM jobs ORDER BY o"));
        Assert.Equal(new[] { "Housekeeping", "Fall Protection", "Electrical" }, Device(phone, "SELECT n FROM jobcat WHERE mj = 1001 ORDER BY t"));
        Assert.Equal("P", Device(phone, "SELECT i FROM jobsubcat WHERE mj = 1001 AND s = 11").Single());
    }

    [Fact]
    public void AChecklistAnsweredOfflineIsMarkedAndSyncedWhenBackOnline()
    {
        using var backEnd = new BackEnd();
        var phone = new Phone(backEnd);

        // One session: started anew while offline, the app asks to log in again.
        var run = phone.LogIn(Email, Password, "tap OK", "tap Config", "tap Download", "tap Download#3", "tap OK", "tap Account settings", "tap Online", "tap Go offline",
            "tap Home", "tap Bayview Tower", "tap Housekeeping", "type Category comments = Aisles blocked near stair 2", "tap Update",
            "tap Config", "tap Offline", "tap OK", "tap downbutton", "tap Bayview Tower - Weekly Walk", "tap Sync#2", "tap OK",
            "tap Inspections changed offline");

        Assert.Contains("--- dialog ---\nNotification\nInspections changed offline must be synced: select one and tap Sync to upload it.", run.All.Single(s => s.StartsWith("> tap Offline")));
        Assert.Contains("- Bayview Medical Center Bayview Tower - Weekly Walk", run.All.Single(s => s.StartsWith("> tap downbutton")));
        Assert.Contains("The inspection has been synced.", run.All.Single(s => s.StartsWith("> tap Sync#2")));
        Assert.Contains("Sync log sent", run.Last);
        Assert.Contains("\"m\":\"Aisles blocked near stair 2\"", backEnd.Post("/loginserv.asmx/getjobcategory", ("userid", "101"), ("jobid", "1001")));
        Assert.Equal("N", Device(phone, "SELECT u FROM jobs WHERE j = 1001").Single());
    }

    // Offline the app scores the inspection itself: an immediate danger rating takes 10 off, as the server's score does.
    [Fact]
    public void OfflineAnImmediateDangerRatingLowersTheScoreAndAClearedAnswerIsSaved()
    {
        var phone = new Phone(_BackEnd);

        var run = phone.LogIn(Email, Password, "tap OK", "tap Config", "tap Download", "tap Download#3", "tap OK", "tap Account settings", "tap Online", "tap Go offline",
            "tap Home", "tap Bayview Tower", "tap Fall Protection", "tap Guardrails", "tap downbutton", "tap Immediate danger", "tap Update", "tap Update",
            "tap Housekeeping", "tap greencheckbox", "tap OK", "tap Update");

        Assert.Contains("Safety score: 40%", run.All[^5]);
        Assert.Equal("", Device(phone, "SELECT i FROM jobsubcat WHERE mj = 1001 AND s = 11").Single());
    }

    [Fact]
    public void AFreeAccountIsOfferedTheUpgradeInsteadOfGoingOffline()
    {
        var phone = new Phone(_BackEnd);

        var run = phone.LogIn("owner@sparrow.example", "Sparrow#2024", "tap Config", "tap Online");

        Assert.Contains("Upgrade to the full version\nThe free version has limits. Upgrade to the full version for unlimited inspections and reports, and to work offline.\n[Upgrade] [Cancel]", run.Last);
        Assert.Contains("[button Online]", run.Last);
    }

    [Fact]
    public void SendingTheSyncLogBeforeAnySyncShowsItsError()
    {
        var phone = new Phone(_BackEnd);

        var run = phone.LogIn(Email, Password, "tap OK", "tap Config", "tap Sync", "tap Inspections changed offline");

        Assert.Contains("Error\nThere is no sync log to send yet.", run.Last);
    }

    // Going offline and making a new inspection there (the default databases came down at login; the account requires a location).
    static readonly string[] OfflineNewInspection =
    {
        "tap OK", "tap Config", "tap Account settings", "tap Online", "tap Go offline",
        "tap Home", "tap Start new", "tap Company downbutton", "tap Northgate Mall & Plaza", "tap Checklist downbutton", "tap General Construction",
        "type Inspection name = Dock 4 Walk", "type Location description = Pier 4", "tap Add responsible parties", "tap Apex Electric", "tap OK", "tap OK", "tap Start new",
    };

    [Fact]
    public void AnInspectionMadeOfflineWithAnswersPhotoAndSignatureIsSyncedWhenBackOnline()
    {
        using var backEnd = new BackEnd();
        var phone = new Phone(backEnd) { MediaFile = PhotoTests.Png() };

        var run = phone.LogIn(Email, Password, OfflineNewInspection.Concat(new[] {
            "tap Home", "tap Dock 4 Walk", "tap Fall Protection", "tap emptycheckbox#2 (Guardrails", "tap OK", "tap Guardrails",
            "type Comments = Rail down on level 3", "tap 0 RPs selected", "tap Apex Electric", "tap OK", "tap Update",
            "type Category comments = Edges open on level 3", "tap Update",
            "tap Photo", "tap Gallery", "tap Ok", "tap Save", "wait 3",
            "tap Inspect", "tap redsignature", "tap Inspector signature", "draw X = 10,10 60,40 120,20", "tap Accept", "tap Save signature", "back",
            "tap Config", "tap Offline", "tap OK", "tap downbutton", "tap Dock 4 Walk", "tap Sync#2", "tap OK" }).ToArray());

        Assert.Contains("- Northgate Mall & Plaza Dock 4 Walk", run.All.Single(s => s.StartsWith("> tap downbutton")));
        Assert.Contains("The inspection has been synced.", run.All[^2]);
        var id = Device(phone, "SELECT j FROM jobs WHERE n = 'Dock 4 Walk' AND u = 'N'").Single();
        (string, string)[] Job(params (string, string)[] more) => new[] { ("userid", "101"), ("uuid", ""), ("jobid", id) }.Concat(more).ToArray();
        var job = backEnd.Post("/loginserv.asmx/getjob", Job());
        Assert.Contains("\"n\":\"Dock 4 Walk\"", job);
        Assert.Contains("\"cu\":\"3\"", job);
        Assert.Contains("\"scl\":\"1~Apex Electric\"", job);
        Assert.Contains("\"n\":\"Fall Protection\",\"r\":\"GEN\",\"j\":\"" + id + "\",\"c\":\"2\",\"m\":\"Edges open on level 3\"", backEnd.Post("/loginserv.asmx/getjobcategory", Job(("catid", "0"))));
        var items = backEnd.Post("/loginserv.asmx/getjobsubcategory", Job(("catid", "2")));
        Assert.Contains("\"s\":\"21\",\"c\":\"2\",\"n\":\"Guardrails on open sides and edges?1926.502(b)\",\"i\":\"F\"", items);
        Assert.Contains("\"ic\":\"Rail down on level 3\",\"iv\":\"N\",\"ip\":\"0\",\"scl\":\"1\"", items);
        Assert.Contains("\"j\":\"" + id + "\",\"u\":\"101\",\"f\":\"Y\",\"del\":\"0\",\"p\":\"/files/", backEnd.Post("/loginserv.asmx/getpictures", Job()));
        Assert.Contains("\"siURL\":\"/files/", backEnd.Post("/loginserv.asmx/selectSignature", Job()));
    }

    [Fact]
    public void AnInspectionWaitingForUploadStopsTheDownloadAndCanBeCleared()
    {
        var phone = new Phone(_BackEnd);

        var run = phone.LogIn(Email, Password, OfflineNewInspection.Concat(new[] {
            "tap Config", "tap Download", "tap Download#3", "tap OK", "tap Download", "tap Clear", "tap Clear", "tap OK" }).ToArray());

        Assert.Contains("Some inspections on this phone have not been synced yet.", run.All[^6]);
        Assert.Contains("The inspections waiting to sync have been cleared.", run.All[^2]);
        Assert.Equal("N", Device(phone, "SELECT u FROM jobs WHERE n = 'Dock 4 Walk'").Single());
    }
}
