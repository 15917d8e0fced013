namespace SafetyInspection.Host.Tests;

public class StartTests : IClassFixture<BackEnd>
{
    readonly BackEnd _BackEnd;
    public StartTests(BackEnd backEnd) => _BackEnd = backEnd;

    [Fact]
    public void WithoutAStoredLoginTheAppAsksToLogInAndAfterALoginANewStartGoesHome()
    {
        var phone = new Phone(_BackEnd);

        var first = phone.LogIn("inspector@harbor.example", "Harbor#2024");

        Assert.Contains("[button Login]", first.First);
        Assert.Contains("*Home*", first.Last);
        var second = phone.Run();
        Assert.Contains("*Home*", second.First);
        Assert.DoesNotContain("[button Login]", second.First);
    }
}
