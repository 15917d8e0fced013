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

    [Fact]
    public void SwitchingTheMasterAccountMakesItActiveOnTheServerAndLoadsItsLists()
    {
        using var backEnd = new BackEnd();
        var phone = new Phone(backEnd);

        var run = phone.LogIn(Email, Password, "tap OK", "tap Config", "tap downbutton", "tap Harbor Marine Services");

        Assert.Contains("Download complete", run.Last);
        Assert.Contains("{\"a\":\"2\",\"n\":\"Harbor Marine Services\",\"act\":\"Y\"}", backEnd.Post("/loginserv.asmx/GetMasterUserAccounts", ("userid", "101")));
        Assert.Equal(new[] { "Pier 9 Terminal" }, Device(phone, "SELECT n FROM company"));
    }

    [Fact]
    public void AutoCropIsKeptInThePhonesPreferences()
    {
        var phone = new Phone(_BackEnd);

        phone.LogIn(Email, Password, "tap OK", "tap Config", "tap Auto crop photos");

        Assert.Contains("\"AutoCropPhotos\": \"Y\"", File.ReadAllText(Path.Combine(phone.DataFolder, "preferences.json")));
    }

    [Fact]
    public void TheDefaultDatabasesComeDownInFullThenAServerChangeComesDownIncrementally()
    {
        using var backEnd = new BackEnd();
        var phone = new Phone(backEnd);

        phone.LogIn(Email, Password, "tap OK", "tap Config", "tap Download", "tap Download#2", "tap OK");
        Assert.Equal(new[] { "Harbor Construction Co.", "Bayview Medical Center", "Northgate Mall & Plaza" }, Device(phone, "SELECT n FROM company ORDER BY i"));
        Assert.Equal(10, Device(phone, "SELECT n FROM subcat").Count);

        // The back office adds a customer, archives one and renames a checklist item.
        backEnd.Post("/admin/customers", ("i", "6"), ("acct", "1"), ("n", "Dockside Storage"), ("u", "0"));
        backEnd.Post("/admin/customers", ("i", "2"), ("del", "true"));
        backEnd.Post("/admin/subcats", ("s", "12"), ("sn", "Materials blocked and stored safely"));
        var run = phone.Run("tap Config", "tap Download", "pick Full incremental = Incremental", "tap Download#2", "tap OK");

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
            "tap Home", "tap Bayview Tower", "tap Housekeeping", "type : = Aisles blocked near stair 2", "tap Update",
            "tap Config", "tap Offline", "tap Sync table", "tap downbutton", "tap Bayview Tower - Weekly Walk", "tap Sync table#2", "tap OK",
            "tap Sync inspections offline.");

        Assert.Contains("- Bayview Medical Center Bayview Tower - Weekly Walk", run.All.Single(s => s.StartsWith("> tap downbutton")));
        Assert.Contains("Synced success.", run.All.Single(s => s.StartsWith("> tap Sync table#2")));
        Assert.Contains("Synclog success", run.Last);
        Assert.Contains("\"m\":\"Aisles blocked near stair 2\"", backEnd.Post("/loginserv.asmx/getjobcategory", ("userid", "101"), ("jobid", "1001")));
        Assert.Equal("N", Device(phone, "SELECT u FROM jobs WHERE j = 1001").Single());
    }

    [Fact]
    public void AFreeAccountIsOfferedTheUpgradeInsteadOfGoingOffline()
    {
        var phone = new Phone(_BackEnd);

        var run = phone.LogIn("owner@sparrow.example", "Sparrow#2024", "tap Config", "tap Online");

        Assert.Contains("Upgrade full version\nUpgrade full version.\n[Upgrade] [Cancel]", run.Last);
        Assert.Contains("[button Online]", run.Last);
    }

    [Fact]
    public void SendingTheSyncLogBeforeAnySyncShowsItsError()
    {
        var phone = new Phone(_BackEnd);

        var run = phone.LogIn(Email, Password, "tap OK", "tap Config", "tap Sync table", "tap Sync inspections offline.");

        Assert.Contains("Error\nSynclog error.", run.Last);
    }
}
