namespace SafetyInspection.Host.Tests;

public class LocationTests : IClassFixture<BackEnd>
{
    readonly BackEnd _BackEnd;
    public LocationTests(BackEnd backEnd) => _BackEnd = backEnd;

    // The notice shown after login is acknowledged, then home's row of the seed job 1001 is opened.
    static readonly string[] OpenJob = { "tap OK", "tap Bayview Tower" };

    string GetJob() => _BackEnd.Post("/loginserv.asmx/getjob", ("userid", "101"), ("jobid", "1001"), ("uuid", ""));

    [Fact]
    public void TheGeolocationPageSavesThePhonesLocationForTheJob()
    {
        var phone = new Phone(_BackEnd) { Location = "40.71,-74.01" };

        var screens = phone.LogIn("inspector@harbor.example", "Harbor#2024", OpenJob.Concat(new[] { "tap locationpin", "tap Close" }).ToArray());

        Assert.Contains($"[web {_BackEnd.Url}/geoLocation.aspx?lat=40.71&lon=-74.01&jobId=1001&userId=101", screens.All[^2]);
        Assert.Contains("\"lat\":\"40.71\",\"lon\":\"-74.01\"", GetJob());
        Assert.Contains("[image greenlocationpin]", screens.Last);
    }

    [Fact]
    public void WithoutALocationFixTheGeolocationPageSaysSoAndTheJobKeepsItsLocation()
    {
        var phone = new Phone(_BackEnd);
        var before = GetJob();

        var screens = phone.LogIn("inspector@harbor.example", "Harbor#2024", OpenJob.Append("tap locationpin").ToArray());

        Assert.Contains("Your location could not be found.", screens.Last);
        Assert.Contains("[web ]", screens.Last);
        Assert.Equal(before, GetJob());
    }

    [Fact]
    public async Task TheWeatherPageShowsTheNearestStationsConditionsAndSavesAndRemovesThemOnTheJob()
    {
        var phone = new Phone(_BackEnd) { Location = "40.71,-74.01" };
        var icon = (await _BackEnd.Http.GetByteArrayAsync("/wx/rain.png")).Length;

        var saved = phone.LogIn("inspector@harbor.example", "Harbor#2024", OpenJob.Concat(new[] { "tap wxred", "tap Save", "tap Close" }).ToArray());

        var weather = saved.All[^3];
        Assert.Contains("New York, NY", weather);
        Assert.Contains("Light Rain", weather);
        Assert.Contains("Temperature: 55 F", weather);
        Assert.Contains($"[image {icon} bytes]", weather);
        Assert.Contains("Gust: 16 mph", saved.All[^2]);
        Assert.Contains("\"wx\":\"New York Light Rain 55 F\"", GetJob());
        Assert.Contains("[image wxgreen]", saved.Last);

        // Away from the saved station, the saved panel still shows the saved wind.
        phone.Location = "41.98,-87.9";
        var removed = phone.Run(OpenJob.Concat(new[] { "tap wxgreen", "tap Remove", "tap OK", "tap OK", "tap Close" }).ToArray());

        Assert.Contains("Wind: NW 15 mph", removed.All[^5]);
        Assert.Contains("Wind: E 10 mph", removed.All[^5]);
        Assert.Contains("The weather has been removed from the inspection.", removed.All[^3]);
        Assert.Contains("\"wx\":\"\"", GetJob());
        Assert.Contains("[image wxred]", removed.Last);
    }
}
