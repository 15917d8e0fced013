using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace SafetyInspection.Host.Tests;

/// <summary>The home list, job bank, new and edited inspections.</summary>
public class InspectionTests : IClassFixture<BackEnd>
{
    const string Full = "inspector@harbor.example", FullPassword = "Harbor#2024", FullId = "101";
    readonly BackEnd _BackEnd;
    public InspectionTests(BackEnd backEnd) => _BackEnd = backEnd;

    // The full account's login ends under the notice popup (GetSRFlags is true for its account); OK acknowledges it.
    Screens LogInFull(Phone phone, params string[] then) => phone.LogIn(Full, FullPassword, new[] { "tap OK" }.Concat(then).ToArray());

    JsonArray Jobs(string userId) =>
        (JsonArray)JsonNode.Parse(Regex.Replace(_BackEnd.Post("/loginserv.asmx/getjobs", ("userid", userId), ("jobtype", "1"), ("uuid", "")), "<.*?>", ""));

    JsonNode Job(string userId, string name) => Jobs(userId).SingleOrDefault(j => (string)j["n"] == name);

    string AddJob(string userId, string name) => Regex.Replace(_BackEnd.Post("/loginserv.asmx/updatejob", ("userid", userId), ("jobid", "0"),
        ("jsonObj", $"[{{\"n\":\"{name}\",\"j\":\"0\",\"jt\":\"1\",\"cu\":\"1\",\"r\":\"GEN\",\"i\":\"0\",\"l\":\"Yard\",\"dd\":\"{DateTime.Today:MM-dd-yyyy}\"}}]")), "<.*?>", "");

    [Fact]
    public void HomeListsTheUsersJobsAndShowsTheNoticeUntilItIsAcknowledged()
    {
        var phone = new Phone(_BackEnd);

        var login = phone.LogIn(Full, FullPassword);
        var next = phone.Run("tap OK");
        var again = phone.Run();

        Assert.Contains("Notification", login.Last);
        Assert.Contains("- 06-02-2025 - Bayview Tower - Weekly Walk Bayview Medical Center", next.Last);
        Assert.Contains("- Start New - Monthly Scaffold Check", next.Last);
        Assert.DoesNotContain("Notification", again.First);
        Assert.Contains("Bayview Tower - Weekly Walk", again.First);
    }

    [Fact]
    public void TappingAJobOpensItOnTheInspectTab()
    {
        var screens = LogInFull(new Phone(_BackEnd), "tap Bayview Tower");

        Assert.Contains("*Inspect*", screens.Last);
        Assert.Contains("Inspection name: Bayview Tower - Weekly Walk", screens.Last);
    }

    [Fact]
    public void AJobBankRowCreatesAJobThatStandsInTheList()
    {
        var before = Jobs(FullId).Count(j => (string)j["n"] == "Monthly Scaffold Check" && (string)j["t"] != "5");

        var screens = LogInFull(new Phone(_BackEnd), "tap Start New - Monthly Scaffold Check", "tap Yes", "tap Home");

        Assert.Equal(before + 1, Jobs(FullId).Count(j => (string)j["n"] == "Monthly Scaffold Check" && (string)j["t"] != "5"));
        Assert.Contains($"- {DateTime.Today:MM-dd-yyyy} - Monthly Scaffold Check Harbor Construction Co.", screens.Last);
    }

    // The account requires a location: its field is starred and an inspection without one is refused.
    [Fact]
    public void ANewInspectionNeedsTheAccountsRequiredLocationAndIsSavedOnTheServerAndStandsInTheList()
    {
        var screens = LogInFull(new Phone(_BackEnd), "tap Start new", "tap Company downbutton", "tap Northgate Mall & Plaza",
            "type Inspection name = Dock 4 Walk", "tap Start new", "tap OK",
            "type Location description = Pier 4", "type Site contact = Lee Park", "type Position = Foreman",
            "type Permit Number = P-77", "type Description and scope of work = Loading dock walk",
            "tap Add responsible parties", "tap Apex Electric", "tap OK", "tap OK", "tap Start new", "tap OK", "tap Home");

        Assert.Contains("[entry *Location description: ]", screens.All[12]);
        Assert.Contains(Programs.AppText("LocationRequiredMsg"), screens.All[12]);
        var job = Assert.Single(Jobs(FullId), j => (string)j["n"] == "Dock 4 Walk");
        Assert.Equal("Pier 4", (string)job["l"]);
        Assert.Equal("3", (string)job["cu"]);
        Assert.Equal("P-77", (string)job["pm"]);
        Assert.Equal("1~Apex Electric", (string)job["scl"]);
        Assert.Contains($"- {DateTime.Today:MM-dd-yyyy} - Dock 4 Walk Northgate Mall & Plaza", screens.Last);
    }

    // The free account has no inspection types, so the type field is hidden and none is chosen.
    [Fact]
    public void AnAccountWithoutInspectionTypesCreatesAnInspection()
    {
        using var backEnd = new BackEnd();

        var screens = new Phone(backEnd).LogIn("owner@sparrow.example", "Sparrow#2024", "tap Start new", "type Inspection name = Porch Walk",
            "tap Checklist downbutton", "tap General Construction", "tap Company downbutton", "tap Sparrow Renovations", "tap Start new", "tap OK", "tap Home");

        Assert.DoesNotContain("Inspection type", screens.All.First(s => s.StartsWith("> tap Start new")));
        Assert.Contains($"- {DateTime.Today:MM-dd-yyyy} - Porch Walk Sparrow Renovations", screens.Last);
    }

    [Fact]
    public void AnInspectionWithoutANameShowsTheAppsMessage()
    {
        var screens = LogInFull(new Phone(_BackEnd), "tap Start new", "tap Start new");

        Assert.Contains("Please enter an inspection name.", screens.Last);
    }

    [Fact]
    public void AFreeAccountPastItsMonthsLimitGetsTheUpgradePage()
    {
        for (var i = 0; i < 5; i++)
            AddJob("102", $"Sparrow job {i}");

        var screens = new Phone(_BackEnd).LogIn("owner@sparrow.example", "Sparrow#2024", "tap Start new");

        Assert.Contains("Inspections: 5 of 5 used this month", screens.All[^2]);
        Assert.Contains("Upgrade to the full version", screens.Last);
    }

    [Fact]
    public void AnEditedInspectionIsSavedOnTheServer()
    {
        var id = AddJob(FullId, "Edit me");

        var screens = LogInFull(new Phone(_BackEnd), "tap Edit me", "tap Edit", "type Inspection name = Edited walk",
            "type Location description = Gate 2", "type Employees on site = 7", "tap Update", "tap OK");

        var job = Job(FullId, "Edited walk");
        Assert.Equal(id, (string)job["j"]);
        Assert.Equal("Gate 2", (string)job["l"]);
        Assert.Equal("7", (string)job["ne"]);
        Assert.Contains("Inspection name: Edited walk", screens.Last);
    }

    [Fact]
    public void ADeletedInspectionIsGoneFromTheListAndTheServer()
    {
        AddJob(FullId, "Delete me");

        var screens = LogInFull(new Phone(_BackEnd), "tap Delete me", "tap Edit", "tap Delete", "tap Delete");

        Assert.Null(Job(FullId, "Delete me"));
        Assert.Contains("Bayview Tower - Weekly Walk", screens.Last);
        Assert.DoesNotContain("Delete me", screens.Last);
    }
}
