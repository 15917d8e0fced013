namespace SafetyInspection.Host.Tests;

public class ReportTests : IClassFixture<BackEnd>
{
    readonly BackEnd _BackEnd;
    public ReportTests(BackEnd backEnd) => _BackEnd = backEnd;

    // Home's first job row is the current job: tapped as the host shows it while home's rows show their model,
    // or by the job's name once they show it (the other line then finds nothing to tap); then the Submit tab.
    static string[] OpenReport(string job) => new[] { $"tap {job}", "tap Submit" };

    // The full account's notice popup (GetSRFlags), where home shows it, is acknowledged first.
    static Screens LogInFull(Phone phone, params string[] then) => phone.LogIn("inspector@harbor.example", "Harbor#2024", Steps(new[] { "tap OK" }, then));

    static string[] Steps(string[] first, params string[] then) => first.Concat(then).ToArray();

    string Mail(string to) => _BackEnd.Http.GetStringAsync("/outbox?to=" + to).Result;

    [Fact]
    public void SendingTheReportMailsTheCheckedRecipientsWithTheAttachedDocAndSavesTheCcsAndSettings()
    {
        var phone = new Phone(_BackEnd) { Contacts = "Kim Park <kim@example.com>; Lou Diaz <lou@example.com>" };

        var run = LogInFull(phone, Steps(OpenReport("Bayview Tower - Weekly Walk"),
            "tap Account settings", "tap downbutton", "tap Deficiency Summary", "pick Format = Word",
            "tap Risk Office", "tap 0 of 0 Selected", "tap Kim Park", "type Email = crew@harbor.example", "type Comments = All clear",
            "tap imagedocspickeradd", "tap Safety Programs", "tap Fall Protection Plan",
            "tap Send report", "tap Send report", "tap OK"));

        var report = run.All.First(s => s.StartsWith("> tap Submit"));
        Assert.Contains("Safety score: 50%", report);
        Assert.Contains("inspector@harbor.example", report);
        Assert.Contains("facilities@bayview.example", report);
        Assert.Contains("Pat Lee (Superintendent)", report);
        var settings = run.All.First(s => s.StartsWith("> tap Account settings"));
        Assert.Contains("[entry Report type: Standard Inspection Report]", settings);
        Assert.Contains("[picker Format: PDF]", settings);
        Assert.Contains("The report has been sent.", run.All[^2]);
        Assert.Contains("*Home*", run.Last);
        foreach (var to in new[] { "inspector@harbor.example", "facilities@bayview.example", "risk@harbor.example", "kim@example.com", "crew@harbor.example" })
            Assert.Contains("All clear", Mail(to));
        Assert.Contains($"Attached: {_BackEnd.Url}/docs/2", Mail("kim@example.com"));
        Assert.Equal("", Mail("lou@example.com"));
        Assert.Equal("", Mail("pat.lee@harbor.example"));
        var emails = _BackEnd.Post("/loginserv.asmx/getreportemailsForJob", ("userid", "101"), ("jobid", "1001"));
        Assert.Contains("\"ccn\":\"Risk Office\",\"id\":\"2\",\"j\":\"1001\"", emails);
        Assert.Contains("\"ccn\":\"Pat Lee (Superintendent)\",\"id\":\"1\",\"j\":\"0\"", emails);
        var defaults = _BackEnd.Post("/loginserv.asmx/getJobReportDefaultsForUser", ("userid", "101"));
        Assert.Contains("\"tId\":\"2\",\"dt\":\"WORD\"", defaults);
    }

    // The report's own link tells it from the other reports this class's server sent.
    [Fact]
    public void AReportSentWithTheCompanyContactUntickedReachesTheTwoTypedAddressesAndNotTheContact()
    {
        var phone = new Phone(_BackEnd);

        var run = LogInFull(phone, Steps(OpenReport("Bayview Tower - Weekly Walk"),
            "tap Email company contact", "type Email = north@crew.example", "type Email#2 = south@crew.example", "tap Send report", "tap Send report"));

        Assert.Contains("[ ]\n  Email company contact", run.All.First(s => s.StartsWith("> tap Email company contact")));
        var report = Mail("north@crew.example").Split('\n').Last(l => l.StartsWith("Report: "));
        Assert.Contains(report, Mail("south@crew.example").Split('\n'));
        Assert.DoesNotContain(report, Mail("facilities@bayview.example").Split('\n'));
    }

    [Fact]
    public void AnExtraAddressThatIsNoEmailAddressStopsTheReport()
    {
        var phone = new Phone(_BackEnd);

        var run = LogInFull(phone, Steps(OpenReport("Bayview Tower - Weekly Walk"),
            "type Email = site office", "tap Send report", "tap Send report"));

        Assert.Contains("One of the extra email addresses is not a valid email address.", run.Last);
        Assert.Contains("*Submit*", run.Last);
        Assert.DoesNotContain("site office", _BackEnd.Http.GetStringAsync("/outbox").Result);
    }

    [Fact]
    public void PreviewOpensTheReportTheServerMadeAndCountsItForAFreeAccount()
    {
        var phone = new Phone(_BackEnd);

        var run = phone.LogIn("owner@sparrow.example", "Sparrow#2024", Steps(OpenReport("Kitchen Remodel - Elm St"), "tap Preview"));

        Assert.Contains("Previews: 0 of 10 used", run.All[^2]);
        Assert.DoesNotContain("imagedocspickeradd", run.All[^2]);
        var opened = run.Last.Split('\n').Single(l => l.StartsWith("[platform] open ")).Substring("[platform] open ".Length).Trim();
        Assert.StartsWith(_BackEnd.Url + "/reports/", opened);
        Assert.Contains("Preview - Kitchen Remodel - Elm St", _BackEnd.Http.GetStringAsync(opened).Result);
        Assert.Contains("Previews: 1 of 10 used", run.Last);
    }

    [Fact]
    public void AFreeAccountPastItsMonthsSubmissionsAndItsReportSettingsGetTheUpgradePageWhichClosesAndNoHistory()
    {
        for (var i = 0; i < 3; i++)
            _BackEnd.Post("/loginserv.asmx/emailreport", ("userid", "102"), ("jobid", "1003"), ("jsonObj", "[{\"ec\":\"\"}]"));
        var phone = new Phone(_BackEnd);

        var run = phone.LogIn("owner@sparrow.example", "Sparrow#2024", Steps(new[] { "tap Inspection history", "tap OK" },
            Steps(OpenReport("Kitchen Remodel - Elm St"), "tap Send report", "tap Close", "tap Account settings", "tap Upgrade", "tap Close")));

        Assert.Contains("Inspection history is available with the full version.", run.All.First(s => s.StartsWith("> tap Inspection history")));
        Assert.DoesNotContain("/history/", run.Output);
        Assert.Contains("The free version has limits. Upgrade to the full version for unlimited inspections and reports, and to work offline.", run.All.First(s => s.StartsWith("> tap Send report")));
        Assert.Contains("Submissions: 3 of 3 used", run.All.First(s => s.StartsWith("> tap Close")));
        Assert.Contains("The free version has limits. Upgrade to the full version for unlimited inspections and reports, and to work offline.", run.All[^2]);
        Assert.Contains("[button Close]", run.All[^2]);
        Assert.DoesNotContain("The free version has limits. Upgrade to the full version for unlimited inspections and reports, and to work offline.", run.Last);
        Assert.Contains("[button Account settings]", run.Last);
        Assert.Contains("Submissions: 3 of 3 used", _BackEnd.Post("/loginserv.asmx/CheckAppModeStats", ("userid", "102"), ("setting", "ReportStats")));
    }

    [Fact]
    public void TheFlyoutOpensTheAccountsSafetyDocsAndOneOfThemTheHistoryAndThePrivacyPolicy()
    {
        var phone = new Phone(_BackEnd);

        var run = LogInFull(phone,
            "tap Safety documents", "tap Safety Programs", "tap Fall Protection Plan", "back", "tap Inspection history", "tap Privacy Policy");

        Assert.Contains("menu: Safety documents | Inspection history | Privacy Policy\n", run.Last.Replace("\r", ""));
        var docs = run.All.First(s => s.StartsWith("> tap Safety Programs"));
        Assert.Contains("Lockout Tagout Procedure", docs);
        Assert.Contains("Fall Protection Plan", docs);
        Assert.DoesNotContain("Hazard Communication", docs);
        Assert.Contains($"[platform] open {_BackEnd.Url}/docs/2", run.Output);
        Assert.Contains("Fall Protection Plan", _BackEnd.Http.GetStringAsync("/docs/2").Result);
        Assert.Contains($"[platform] open {_BackEnd.Url}/history/101", run.Output);
        Assert.Contains("Inspection history", _BackEnd.Http.GetStringAsync("/history/101").Result);
        Assert.Contains("[platform] open http://www.inspectionapp.example/privacy/PrivacyPolicy2018.pdf", run.Output);
    }
}
