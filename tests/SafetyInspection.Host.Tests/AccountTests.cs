using System.Text.RegularExpressions;

namespace SafetyInspection.Host.Tests;

public class AccountTests : IClassFixture<BackEnd>
{
    readonly BackEnd _BackEnd;
    public AccountTests(BackEnd backEnd) => _BackEnd = backEnd;

    static readonly string[] LogOutToLoginPage = { "tap Config", "tap Logout", "tap OK", "back" };

    string LoginAnswer(string email, string password) =>
        _BackEnd.Post("/loginserv.asmx/LoginInspectionUser", ("username", email), ("password", password), ("syskey", "test"));

    string Mail(string to) => _BackEnd.Http.GetStringAsync("/outbox?to=" + Uri.EscapeDataString(to)).Result;

    // An account as CreateUserAccount leaves it (registration incomplete); with a profile when complete.
    string NewAccount(string email, string password, bool complete)
    {
        var id = Regex.Match(_BackEnd.Post("/loginserv.asmx/CreateUserAccount", ("email", email), ("pwd", password), ("companyName", "Test Co")), "\"ResponseData\":\"(\\d+)\"").Groups[1].Value;
        if (complete)
            _BackEnd.Post("/loginserv.asmx/CompleteInspectionUserProfile", ("userid", id), ("firstName", "Test"), ("lastName", "User"));
        return id;
    }

    [Fact]
    public void AWrongPasswordShowsTheAppsMessageAndTheRightOneReachesHomeWithTheServersMenu()
    {
        var screens = new Phone(_BackEnd).Run("tap Login", "type Email/Username = inspector@harbor.example", "type Password = Harbor#2025", "tap Login",
            "type Password = Harbor#2024", "tap Login", "tap OK", "tap Download");

        Assert.Contains("Your login information is not valid or not currently active.", screens.All[4]);
        Assert.Contains("*Home*", screens.Last);
        Assert.Contains("menu: Safety documents", screens.Last);
    }

    [Fact]
    public void AUserWhoseRegistrationIsIncompleteIsSentToTheProfilePageWhichChecksItsFields()
    {
        NewAccount("half@accounts.example", "Half#2024x", false);

        var screens = new Phone(_BackEnd).Run("tap Login", "type Email/Username = half@accounts.example", "type Password = Half#2024x", "tap Login",
            "tap OK", "type First name = Hal", "type Last name = Finch", "tap Continue");

        Assert.Contains("please complete your profile", screens.All[4]);
        Assert.Contains("[entry First name: ]", screens.All[5]);
        Assert.Contains("Please enter your Phone Number", screens.Last);
    }

    [Fact]
    public void ANewAccountFromGetStartedGoesThroughProfileAndChecklistToHomeAndLogsInAgain()
    {
        var screens = new Phone(_BackEnd).Run("tap Get started", "tap Get started", "tap Create Account",
            "type Company Name = Acme Roofing", "type Email = new@accounts.example", "type Password = Acme#2024x", "tap Create Account",
            "tap Complete profile", "type First name = Ann", "type Last name = Lee", "type Phone number = 5551234567", "tap Continue",
            "tap Continue", "tap OK", "tap General Ind", "tap Continue", "tap Schedule Walkthrough");

        Assert.Contains("Please enter your Company Name", screens.All[3]);
        Assert.Contains("Account created", screens.All[7]);
        Assert.Contains("Please select At least one box.", screens.All[13]);
        Assert.Contains("[platform] open https://calendly.com/?name=Ann Lee&email=new@accounts.example", screens.Last);
        Assert.Contains("*Home*", screens.Last);
        Assert.Contains("\"n\":\"Ann Lee\"", LoginAnswer("new@accounts.example", "Acme#2024x"));
        Assert.Contains("*Home*", new Phone(_BackEnd).LogIn("new@accounts.example", "Acme#2024x").Last);
    }

    [Fact]
    public void TheLoginPagesSignUpLinkRegistersInTwoStepsAndMailsAPasswordThatLogsIn()
    {
        var screens = new Phone(_BackEnd).LogIn("inspector@harbor.example", "Harbor#2024", new[] { "tap OK" }.Concat(LogOutToLoginPage).Concat(new[] { "tap Sign up for a free account",
            "type First name = Rae", "type Last name = Stone", "type Job title = Foreman", "type Work email = rae@accounts.example",
            "type Email confirmation = rae@accounts.example", "tap downbutton", "tap Trade Show", "tap Continue",
            "tap Register", "tap OK", "type Company = Stone Builders", "tap Construction Ind", "tap Register" }).ToArray());

        Assert.Contains("Healthcare", screens.All[^6]);
        Assert.Contains("Please enter your company name.", screens.All[^5]);
        Assert.Contains("Your account has been created.", screens.Last);
        var password = Regex.Match(Mail("rae@accounts.example"), "Password: (\\S+)").Groups[1].Value;
        Assert.Contains("\"n\":\"Rae Stone\"", LoginAnswer("rae@accounts.example", password));
    }

    [Fact]
    public void LoginAssistanceMailsTheCredentialsWritesToSupportAndResetsThePassword()
    {
        var screens = new Phone(_BackEnd).Run("tap Login", "tap Forgot Username or Password?", "tap Email credentials", "tap OK",
            "type Email address = nobody@accounts.example", "tap Email credentials", "tap OK",
            "type Email address = owner@sparrow.example", "tap Email credentials", "tap OK", "tap Email support", "type Email address = owner@sparrow.example", "tap Reset password");

        Assert.Contains("Please enter your email.", screens.All[3]);
        Assert.Contains("That email address could not be found.", screens.All[6]);
        Assert.Contains("An email has been sent.", screens.All[9]);
        Assert.Contains("[platform] email to support@helpdesk.example: Inspection App Login Assistance", screens.All[11]);
        Assert.Contains("We have emailed you your password.", screens.Last);
        var mail = Mail("owner@sparrow.example");
        Assert.Contains("Subject: Your login details", mail);
        Assert.Contains("Subject: Your password", mail);
    }

    [Fact]
    public async Task MicrosoftSignInWithTheCodeFromTheSignInServiceReachesHome()
    {
        using var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { BaseAddress = _BackEnd.Http.BaseAddress };
        var answer = await browser.PostAsync("/common/oauth2/authorize", new FormUrlEncodedContent(new Dictionary<string, string>
            { ["email"] = "owner@sparrow.example", ["password"] = "Sparrow#2024", ["redirect_uri"] = "obdarix://auth", ["state"] = "1" }));
        var phone = new Phone(_BackEnd) { SignInCode = Regex.Match(answer.Headers.Location!.ToString(), "code=([0-9a-f]+)").Groups[1].Value };

        var screens = phone.Run("tap Login", "tap SSO Login", "tap OK", "tap Download");

        Assert.Contains("[platform] sign in at", screens.All[2]);
        Assert.Contains("*Home*", screens.Last);
        Assert.Contains("*Home*", phone.Run().First);
    }

    [Fact]
    public void LoggingOutFromTheConfigTabClearsTheStoredLoginAndTheNextStartAsksToLogIn()
    {
        var phone = new Phone(_BackEnd);

        var screens = phone.LogIn("inspector@harbor.example", "Harbor#2024", "tap OK", "tap Config", "tap Logout");

        Assert.Contains("You have been logged out.", screens.Last);
        Assert.Contains("[button Login]", screens.Last);
        Assert.DoesNotContain("inspector@harbor.example", File.ReadAllText(Path.Combine(phone.DataFolder, "preferences.json")));
        Assert.Contains("[button Login]", phone.Run().First);
    }

    [Fact]
    public void DeletingTheAccountFromTheConfigTabStopsItsLogin()
    {
        NewAccount("gone@accounts.example", "Gone#2024x", true);

        var screens = new Phone(_BackEnd).LogIn("gone@accounts.example", "Gone#2024x", "tap Config", "tap Account deletion", "tap Delete");

        Assert.Contains("Your account has been deleted.", screens.Last);
        Assert.Contains("Invalid UUID", LoginAnswer("gone@accounts.example", "Gone#2024x"));
    }
}
