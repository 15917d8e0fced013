using System.Net;
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Quararel.Maui.Controls;
using Quararel.Maui.Models;
using RGPopup.Maui.Services;
using SafetyInspection.Host;
using SafetyInspection.Platform;
using SkiaSharp;

namespace Quararel.Maui.Tests;

/// <summary>The library's controls on a page of their own, in host/'s window, given a user's input.</summary>
public class ControlTests
{
    class TestApp(Page page) : Application
    {
        protected override Window CreateWindow(IActivationState activationState) => new(new NavigationPage(page));
    }

    /// <summary>The phone, at a known place; controls are created on its UI thread once it is there.</summary>
    static Task<T> OnUi<T>(Func<T> create)
    {
        PlatformStandIn.Install(new PlatformSettings { DataFolder = Path.Combine(Path.GetTempPath(), "quararel-tests"), Latitude = 37.78, Longitude = -122.41 });
        Requests.Watch();
        return PlatformStandIn.Dispatcher.DispatchAsync(create);
    }

    static async Task<Session> Show(params View[] views)
    {
        var session = new Session();
        await PlatformStandIn.Dispatcher.DispatchAsync(() =>
        {
            var layout = new VerticalStackLayout();
            foreach (var view in views)
                layout.Add(view);
            session.Open(new TestApp(new ContentPage { Title = "Controls", Content = layout }), new ServiceCollection().BuildServiceProvider());
        });
        await session.Settle(200);
        return session;
    }

    /// <summary>A server of the test's own on a free loopback port: each request at the given path gets the answer to its body.</summary>
    static HttpListener Serve(string path, Func<string, string> answer, out string url)
    {
        for (var port = 18800; ; port++)
        {
            url = $"http://127.0.0.1:{port}{path}";
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            try { listener.Start(); }
            catch (HttpListenerException) { continue; }
            _ = Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    var context = await listener.GetContextAsync();
                    var body = answer(await new StreamReader(context.Request.InputStream).ReadToEndAsync());
                    await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(body));
                    context.Response.Close();
                }
            });
            return listener;
        }
    }

    static async Task<string> Input(Session session, params string[] lines)
    {
        var screen = "";
        foreach (var line in lines)
        {
            Assert.Null(await session.Input(line));
            screen = await session.Settle(200);
        }
        return screen;
    }

    [Fact]
    public async Task PhotoPickerCropsTheGalleryPhotoInTheEditorAndHoldsItAtTheEditorsEdgeSizes()
    {
        var file = Path.Combine(Path.GetTempPath(), $"photo-{Guid.NewGuid():N}.jpg");
        using (var bitmap = new SKBitmap(800, 400))
        using (var data = bitmap.Encode(SKEncodedImageFormat.Jpeg, 90))
            File.WriteAllBytes(file, data.ToArray());
        Environment.SetEnvironmentVariable("QUARAREL_MEDIA_FILE", file);
        var picker = await OnUi(() => new PhotoPicker { HeaderText = "Photo" });
        var session = await Show(picker);

        await Input(session, "tap Gallery", "tap Ok", "tap Save");

        using var photo = SKBitmap.Decode(await OnUi(() => picker.ImageBytes));
        Assert.Equal((600, 540), (photo.Width, photo.Height));
        Assert.Equal("Controls", (await session.Settle(200)).Split('\n')[0].Trim('=', ' '));
    }

    [Fact]
    public async Task DatePickerTakesTheDateAndTimePickedInItsDialogOnOk()
    {
        var picker = await OnUi(() => new Quararel.Maui.Controls.DatePicker { HeaderText = "Inspected on", IncludeTime = true });
        var session = await Show(picker);

        await Input(session, "tap datetimebutton", "pick Inspected on = 2024-03-05", "pick Inspected on = 14:30", "tap OK");

        Assert.Equal(new DateTime(2024, 3, 5, 14, 30, 0), await OnUi(() => picker.Date));
        Assert.Equal(new DateTime(2024, 3, 5, 14, 30, 0).ToString("MM/dd/yyyy hh:mm tt"), await OnUi(() => picker.DateAndTimeString));
    }

    [Fact]
    public async Task DatePickerMauiShowsThePickedDateOnlyOnOk()
    {
        var picker = await OnUi(() => new DatePickerMaui { HeaderText = "Due" });
        var session = await Show(picker);

        await Input(session, "tap datebutton", "pick Due = 2024-04-01");
        Assert.Equal("", await OnUi(() => picker.DateAndTimeString));
        await Input(session, "tap OK");

        Assert.Equal(new DateTime(2024, 4, 1).ToString("MM/dd/yyyy"), await OnUi(() => picker.DateAndTimeString));
    }

    [Fact]
    public async Task DatePickersKeepTheirDateOnCancelAndShowALaterOne()
    {
        var picker = await OnUi(() => new Quararel.Maui.Controls.DatePicker { HeaderText = "Inspected on", IncludeTime = true });
        var pickerMaui = await OnUi(() => new DatePickerMaui { HeaderText = "Due" });
        var session = await Show(picker, pickerMaui);

        await Input(session, "tap datetimebutton", "pick Inspected on = 2024-03-05", "pick Inspected on = 14:30", "tap OK", "tap datetimebutton", "pick Inspected on = 2024-06-01", "tap Cancel",
            "tap datebutton", "pick Due = 2024-04-01", "tap OK", "tap datebutton", "pick Due = 2024-05-01", "tap Cancel");
        var kept = await OnUi(() => pickerMaui.Date);
        await OnUi(() => pickerMaui.Date = new DateTime(2024, 6, 1));

        Assert.Equal(new DateTime(2024, 3, 5, 14, 30, 0), await OnUi(() => picker.Date));
        Assert.Equal(new DateTime(2024, 4, 1), kept);
        Assert.Equal(new DateTime(2024, 6, 1).ToString("MM/dd/yyyy"), await OnUi(() => pickerMaui.DateAndTimeString));
    }

    [Fact]
    public async Task CheckboxListsWithoutASelectionListOfTheirOwnKeepTheirTicksApart()
    {
        var first = await OnUi(() => new CheckboxList { ItemsSource = new List<CheckboxListItem> { new() { Value = "a", Label = "Noise" } } });
        var second = await OnUi(() => new CheckboxList { ItemsSource = new List<CheckboxListItem> { new() { Value = "b", Label = "Dust" } } });
        var session = await Show(first, second);

        await Input(session, "tap Noise");

        Assert.Single(await OnUi(() => first.SelectedItems));
        Assert.Empty(await OnUi(() => second.SelectedItems));
    }

    [Fact]
    public async Task SegmentListSelectsTheTappedSegmentsItem()
    {
        var list = await OnUi(() => new SegmentList { ItemsSource = new List<RadioButtonListItem> { new() { Value = "1", Label = "Low" }, new() { Value = "3", Label = "High" } } });
        var session = await Show(list);

        await Input(session, "tap High");

        var selected = Assert.IsType<RadioButtonListItem>(await OnUi(() => list.SelectedItem));
        Assert.Equal(("3", "High"), (selected.Value, selected.Label));
    }

    [Fact]
    public async Task GeoLocationTagsThePhonesLocationAndRemovesItOnTheNextTap()
    {
        var geo = await OnUi(() => new GeoLocation { HeaderText = "Site" });
        var session = await Show(geo);

        Assert.Contains("Remove location", await Input(session, "tap Add location"));
        var tagged = await OnUi(() => geo.Coordinates);
        Assert.Equal((37.78, -122.41), (tagged.Latitude, tagged.Longitude));

        await Input(session, "tap Remove location");
        Assert.Null(await OnUi(() => geo.Coordinates));
    }

    [Fact]
    public async Task SafetyDocsPickerPicksADocumentFromTheServicesTree()
    {
        string posted = null;
        using var listener = Serve("/SafetyDocs.asmx/GetActiveSafetyDocs/", body =>
        {
            posted = body;
            return "<string xmlns=\"http://tempuri.org/\">[{\"sdid\":\"1\",\"dt\":1,\"n\":\"Safety Programs\",\"children\":" +
                "[{\"sdid\":\"2\",\"dt\":2,\"n\":\"Fall Protection Plan\",\"fn\":\"Safety Programs/Fall Protection Plan.pdf\"}]}]</string>";
        }, out var url);
        var picker = await OnUi(() => new SafetyDocsPicker { HeaderText = "Document", SafetyDocProvider = new WebServiceSafetyDocItemProvider(url, new() { ["accountId"] = "1" }) });
        var session = await Show(picker);

        await Input(session, "tap imagedocspickeradd", "tap Safety Programs", "tap Fall Protection Plan");

        Assert.Equal("accountId=1&searchText=", posted);
        Assert.Equal("Safety Programs/Fall Protection Plan.pdf", (await OnUi(() => picker.SelectedDocument))?.FullName);
        Assert.Contains("imagedocspickerremove", await session.Settle(200));

        // Going back from the list without a pick keeps the document.
        await Input(session, "tap imagedocspickeradd", "back");
        Assert.Equal("Safety Programs/Fall Protection Plan.pdf", (await OnUi(() => picker.SelectedDocument))?.FullName);
    }

    [Fact]
    public async Task RatingButtonAndColoredRadioButtonAreChosenByATapOnTheirLabel()
    {
        var (rating, radio) = await OnUi(() => (new RatingButton { Label = "Good" }, new ColoredRadioButton { Label = "Not compliant" }));
        var session = await Show(rating, radio);

        await Input(session, "tap Good", "tap Not compliant");

        Assert.True(await OnUi(() => rating.IsSelected));
        Assert.True(await OnUi(() => radio.IsChecked));
    }

    [Fact]
    public async Task ContentPopupShowsOverThePageAndClosesOnOk()
    {
        var closed = false;
        using var listener = Serve("/admin/", _ => "<p>Notice</p>", out var url);
        var session = await Show(await OnUi(() => new Label()));
        await PlatformStandIn.Dispatcher.DispatchAsync(async () =>
        {
            var popup = new ContentPopup("Notice", 200, url + "AdminPopUpView.aspx");
            popup.CallbackOkayEvent += (s, e) => closed = true;
            await PopupNavigation.Instance.PushAsync(popup);
        });
        Assert.Contains("Notice", await session.Settle(200));

        await Input(session, "tap OK");

        Assert.True(closed);
        Assert.Empty(PopupNavigation.Instance.PopupStack);
    }
}
