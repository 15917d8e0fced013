namespace SafetyInspection.Host.Tests;

// The inspect tab and its checklist, on the seed job "Bayview Tower - Weekly Walk" (1001): Housekeeping has one
// safe item, Fall Protection one unsafe item, Electrical nothing answered. Each test has its own server, as each
// changes the job's answers.
public class ChecklistTests
{
    const string Job = "Bayview Tower - Weekly Walk";

    static string Post(BackEnd server, string op, params (string, string)[] fields) =>
        server.Post("/loginserv.asmx/" + op, new[] { ("userid", "101"), ("uuid", "x") }.Concat(fields).ToArray());

    [Fact]
    public void YesAllOnACategoryIsSavedAndRaisesItsGradeAndTheJobsScore()
    {
        using var server = new BackEnd();
        var phone = new Phone(server);

        var run = phone.LogIn("inspector@harbor.example", "Harbor#2024", "tap OK", $"tap {Job}", "tap Electrical", "tap Yes", "tap Update");

        var inspect = run.All[^4];
        Assert.Contains("Safety score: 50%", inspect);
        Assert.Contains("[button Submit]", inspect);
        Assert.Contains("- Fall Protection\n   [image catchkbox_p]", inspect);
        Assert.Contains("- Electrical\n   [image catchkbox_n]", inspect);
        Assert.Contains("[image greencheckbox]\n  GFCI protection", run.All[^2]);
        Assert.Contains("Safety score: 75%", run.Last);
        Assert.Contains("- Electrical\n   [image catchkbox_e]", run.Last);
        Assert.Contains("\"n\":\"Electrical\",\"r\":\"GEN\",\"j\":\"1001\",\"c\":\"3\",\"m\":\"\",\"i\":\"E\"", Post(server, "getjobcategory", ("jobid", "1001"), ("catid", "0")));
        Assert.Contains("\"s\":\"75\"", Post(server, "getJobSummary", ("jobid", "1001")));
    }

    [Fact]
    public void NoOnAnItemAndTheCategoryCommentAreSavedAndTheGradeFalls()
    {
        using var server = new BackEnd();
        var phone = new Phone(server);

        var run = phone.LogIn("inspector@harbor.example", "Harbor#2024", "tap OK", $"tap {Job}", "tap Housekeeping",
            "tap emptycheckbox#2 (Materials", "tap OK", "type Category comments = Aisles need sweeping", "tap Update");

        Assert.Contains("[image redcheckbox]\n  [image emptycheckbox]\n  Waste", run.All[^4]);
        Assert.Contains("Safety score: 33%", run.Last);
        Assert.Contains("- Housekeeping\n   [image catchkbox_p]", run.Last);
        var rows = Post(server, "getjobsubcategory", ("jobid", "1001"), ("catid", "1"));
        Assert.Contains("\"s\":\"12\",\"c\":\"1\",\"n\":\"Materials stacked and stored safely\",\"i\":\"F\"", rows);
        Assert.Contains("\"m\":\"Aisles need sweeping\"", Post(server, "getjobcategory", ("jobid", "1001"), ("catid", "0")));
    }

    [Fact]
    public void TheDetailOfAnItemShowsItsStandardAndRecommendationAndItsValuesAndANewInstanceAreSaved()
    {
        using var server = new BackEnd();
        var phone = new Phone(server);

        var run = phone.LogIn("inspector@harbor.example", "Harbor#2024", "tap OK", $"tap {Job}", "tap Fall Protection", "tap Guardrails",
            "tap Recommendation", "back", "tap OSHA standard",
            "type Comments = Rail down on level 3", "tap downbutton", "tap Immediate danger", "tap downbutton#2", "tap Defective equipment",
            "tap 0 RPs selected", "tap Add responsible parties", "tap Keystone Concrete", "tap OK", "tap Apex Electric", "tap OK",
            "tap Start new", "tap Update");

        Assert.Contains($"[entry {Programs.AppText("DdlSeverityRatingOptional")}: High]", run.All[10]);
        Assert.Contains($"[entry {Programs.AppText("DdlContributingFactorOptional")}: None]", run.All[10]);
        Assert.Contains("Install guardrails before work resumes.", run.All[11]);
        Assert.Contains("[platform] open https://www.osha.gov/laws-regs/regulations/standardnumber/1926/1926.502", run.Output);
        Assert.Contains("[button 1 RPs selected]", run.All[^3]);
        var rows = Post(server, "getjobsubcategory", ("jobid", "1001"), ("catid", "2"));
        Assert.Contains("\"s\":\"21\",\"c\":\"2\",\"n\":\"Guardrails on open sides and edges?1926.502(b)\",\"i\":\"F\"", rows);
        Assert.Contains("\"ic\":\"Rail down on level 3\",\"iv\":\"N\",\"ip\":\"5\",\"scl\":\"1\",\"udfOne\":\"2\"", rows);
        Assert.Contains("\"s\":\"21\",\"c\":\"2\",\"n\":\"Guardrails on open sides and edges?1926.502(b)\",\"i\":\"\"", rows);
        Assert.Contains("\"ii\":\"1\"", rows);
        Assert.Contains("\"scl\":\"1~Apex Electric^3~Keystone Concrete\"", Post(server, "getjob", ("jobid", "1001")));
    }

    // A party that the search hides stays selected on the item, and one added meanwhile joins the job's list beside the others.
    [Fact]
    public void PartiesHiddenByTheSearchStaySelectedAndOnTheJobWhenANewOneIsAdded()
    {
        using var server = new BackEnd();
        var phone = new Phone(server);

        var run = phone.LogIn("inspector@harbor.example", "Harbor#2024", "tap OK", $"tap {Job}", "tap Fall Protection", "tap Guardrails",
            "tap 0 RPs selected", "tap Apex Electric", "tap OK", "tap 1 RPs selected", "type Search = Keystone", "tap Search",
            "tap Add responsible parties", "tap Keystone Concrete", "tap OK", "tap OK", "tap Update", "tap Update");

        Assert.Contains("[button 1 RPs selected]", run.All[^3]);
        Assert.Contains("\"ic\":\"Guardrail missing on level 3\",\"iv\":\"N\",\"ip\":\"3\",\"scl\":\"1\"", Post(server, "getjobsubcategory", ("jobid", "1001"), ("catid", "2")));
        Assert.Contains("\"scl\":\"1~Apex Electric^3~Keystone Concrete\"", Post(server, "getjob", ("jobid", "1001")));
    }

    [Fact]
    public void TheDetailOfAnItemWithoutAStandardShowsNoStandardButton()
    {
        using var server = new BackEnd();
        var phone = new Phone(server);

        var run = phone.LogIn("inspector@harbor.example", "Harbor#2024", "tap OK", $"tap {Job}", "tap Electrical", "tap emptycheckbox#2 (Extension", "tap OK",
            "tap Extension cords");

        Assert.Contains("Extension cords free of damage\n  [ ]\n  Important", run.Last);
        Assert.DoesNotContain("OSHA standard", run.Last);
    }

    [Fact]
    public void ImportantAndImmediatelyCorrectedTickedOnTheDetailOfAnItemAreSaved()
    {
        using var server = new BackEnd();
        var phone = new Phone(server);

        var run = phone.LogIn("inspector@harbor.example", "Harbor#2024", "tap OK", $"tap {Job}", "tap Fall Protection", "tap Guardrails",
            "tap Important", "tap Immediately corrected", "tap Update", "tap Update");

        Assert.Contains("[x]\n  Immediately corrected", run.All[^3]);
        Assert.Contains("[x]\n  Important", run.All[^3]);
        var rows = Post(server, "getjobsubcategory", ("jobid", "1001"), ("catid", "2"));
        Assert.Contains("\"ic\":\"Guardrail missing on level 3\",\"iv\":\"Y\"", rows);
        Assert.Contains("\"ii\":\"0\",\"im\":\"1\"", rows);
    }

    [Fact]
    public void SearchAsksForATextAndOpensTheSubCategoriesOfAHit()
    {
        using var server = new BackEnd();
        var phone = new Phone(server);

        var run = phone.LogIn("inspector@harbor.example", "Harbor#2024", "tap OK", $"tap {Job}", "tap search", "tap Search", "tap OK",
            "type Search text = guardrail", "tap Search", "tap Guardrails");

        Assert.Contains("--- dialog ---", run.All[^5]);
        Assert.Contains("- Fall Protection Guardrails on open sides and edges?1926.502(b)", run.All[^2]);
        Assert.DoesNotContain("Housekeeping", run.All[^2]);
        Assert.Contains("Fall Protection\n", run.Last);
        Assert.Contains("Harnesses and lanyards inspected", run.Last);
    }

    // The observations inspection is made on the create page with the account's ad hoc type, which picks the ad hoc checklist.
    [Fact]
    public void AnObservationIsAddedEditedAndDeletedOnAnObservationsInspection()
    {
        using var server = new BackEnd();
        var phone = new Phone(server);

        var added = phone.LogIn("inspector@harbor.example", "Harbor#2024", "tap OK", "tap Start new", "tap Inspection type downbutton", "tap Ad Hoc Observations",
            "type Inspection name = Lobby Observations", "tap Company downbutton", "tap Bayview Medical Center", "type Location description = Lobby",
            "tap Start new", "tap OK", "tap Start new observation",
            "tap Update", "tap OK", "pick Observation type = Negative", "type Observation = Wet floor at entrance",
            "type Recommendation = Place warning signs", "tap downbutton", "tap High", "tap Update");
        var changed = phone.Run("tap Lobby Observations", "tap Wet floor at entrance", "type Observation = Wet floor at side door", "tap Update");
        var obs = Post(server, "getjobobs", ("jobid", "1004"), ("iteminstance", "-1"));
        var deleted = phone.Run("tap Lobby Observations", "tap Wet floor at side door", "tap Delete", "tap Delete");

        Assert.Contains("[entry Checklist: Ad Hoc Observations]", added.All[10]);
        Assert.Contains("Observations: 0\n [button Start new observation]", added.All[^10]);
        Assert.Contains("Please select the Observation Type.", added.All[^8]);
        Assert.Contains("Observations: 1", added.Last);
        Assert.Contains("- Wet floor at entrance", added.Last);
        Assert.Contains("- Wet floor at side door", changed.Last);
        Assert.Contains("\"obs\":\"Wet floor at side door\",\"rec\":\"Place warning signs\",\"pf\":\"F\",\"ic\":\"N\",\"sr\":\"3\"", obs);
        Assert.Contains("Observations: 0", deleted.Last);
        Assert.Contains("[]", Post(server, "getjobobs", ("jobid", "1004"), ("iteminstance", "-1")));
    }

    // A new observation's first photo saves the observation with it, and the page stays open for more.
    [Fact]
    public void AFirstPhotoOnANewObservationSavesItAndThePageStaysOpen()
    {
        using var server = new BackEnd();
        var phone = new Phone(server) { MediaFile = PhotoTests.Png() };

        var run = phone.LogIn("inspector@harbor.example", "Harbor#2024", "tap OK", "tap Start new", "tap Inspection type downbutton", "tap Ad Hoc Observations",
            "type Inspection name = Lobby Observations", "tap Company downbutton", "tap Bayview Medical Center", "type Location description = Lobby",
            "tap Start new", "tap OK", "tap Start new observation", "pick Observation type = Negative", "type Observation = Wet floor at entrance",
            "tap Gallery", "tap Ok", "tap Save", "wait 5");

        Assert.Contains("[entry Observation: Wet floor at entrance]", run.Last);
        Assert.Contains("\"obs\":\"Wet floor at entrance\"", Post(server, "getjobobs", ("jobid", "1004"), ("iteminstance", "-1")));
        Assert.Contains("\"j\":\"1004\",\"u\":\"101\",\"f\":\"Y\",\"del\":\"0\",\"p\":\"/files/", Post(server, "getpictures", ("jobid", "1004")));
    }

    // The free account's seed job "Oak Ave Garage - Tally Walk" (1002) is in counting mode (its i is 1): each item shows
    // -/+ counters for safe and unsafe instead of Yes/No. No-all marks every item unsafe, then the counters are set.
    [Fact]
    public void NoAllAndTheCountersOfACountingJobAreSavedAndGradeTheCategory()
    {
        using var server = new BackEnd();
        var phone = new Phone(server);
        string Read(string op, params (string, string)[] fields) =>
            server.Post("/loginserv.asmx/" + op, new[] { ("userid", "102"), ("uuid", "x"), ("jobid", "1002") }.Concat(fields).ToArray());

        var run = phone.LogIn("owner@sparrow.example", "Sparrow#2024", "tap Oak Ave Garage", "tap Electrical", "tap No",
            "tap btnadd (0 GFCI", "tap OK", "tap btnadd (1 GFCI", "tap btnsub (2 GFCI",
            "tap btnadd#2 (0 Extension", "tap btnadd#2 (0 Extension cords free of damage 1", "tap Update");

        Assert.Contains("[image btnsubg]\n  0\n  [image btnadd]\n  GFCI protection on temporary power\n  [image moredetailsdisabled]", run.All[^9]);
        Assert.Contains("GFCI protection on temporary power\n  [image moredetailsenabled]", run.All[^8]);
        Assert.Contains("[image btnsub]\n  1\n  [image btnadd]\n  GFCI", run.All[^2]);
        Assert.Contains("Extension cords free of damage\n  [image moredetailsenabled]\n  [image btnsub]\n  2", run.All[^2]);
        Assert.Contains("Safety score: 33%", run.Last);
        Assert.Contains("Observations: 2 of 10 used", run.Last);
        Assert.Contains("- Electrical\n   [image catchkbox_p]", run.Last);
        var rows = Read("getjobsubcategory", ("catid", "3"));
        Assert.Contains("\"s\":\"31\",\"c\":\"3\",\"n\":\"GFCI protection on temporary power\",\"i\":\"F\",\"p\":\"1\",\"f\":\"0\"", rows);
        Assert.Contains("\"s\":\"32\",\"c\":\"3\",\"n\":\"Extension cords free of damage\",\"i\":\"F\",\"p\":\"0\",\"f\":\"2\"", rows);
        Assert.Contains("\"n\":\"Electrical\",\"r\":\"GEN\",\"j\":\"1002\",\"c\":\"3\",\"m\":\"\",\"i\":\"P\"", Read("getjobcategory", ("catid", "0")));
        Assert.Contains("\"s\":\"33\"", Read("getJobSummary"));
    }
}
