using System.Collections.ObjectModel;
using System.Globalization;
using Quararel.Xamarin.Controls;
using Quararel.Xamarin.Extensions;
using Quararel.Xamarin.Models;
using Quararel.Xamarin.Pages;
using QuararelXamarinExample;
using SkiaSharp;
using Xamarin.Forms;
using Xunit;

// Xamarin.Forms keeps its host in statics, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Quararel.Xamarin.Tests;

public class ControlTests
{
    public ControlTests() => XamarinHost.Init();

    static IEnumerable<Element> Descendants(Element element) =>
        ((IElementController)element).LogicalChildren.SelectMany(child => Descendants(child).Prepend(child));

    static T Find<T>(Element element, Func<T, bool> match = null) where T : Element =>
        Descendants(element).OfType<T>().First(e => match == null || match(e));

    static async Task Until(Func<bool> condition)
    {
        for (var i = 0; i < 100 && !condition(); i++)
            await Task.Delay(50);
        Assert.True(condition());
    }

    static string Jpeg(int width, int height)
    {
        var path = Path.Combine(Path.GetTempPath(), $"photo-{Guid.NewGuid():N}.jpg");
        using var bitmap = new SKBitmap(width, height);
        using (var canvas = new SKCanvas(bitmap))
            canvas.Clear(SKColors.Orange);
        using var data = bitmap.Encode(SKEncodedImageFormat.Jpeg, 90);
        File.WriteAllBytes(path, data.ToArray());
        return path;
    }

    static readonly DropDownListItem[] Equipment =
    {
        new() { Value = "1", Text = "Ladder", DescriptionText = "Aluminium, 3 m" },
        new() { Value = "2", Text = "Harness" },
        new() { Value = "3", Text = "Hard hat" },
    };

    [Fact]
    public void DropDownListFilterButtonRunsTheFilterCommandOverItsFilterText()
    {
        var list = new DropDownList { CanFilter = true, ItemsSource = Equipment };
        list.FilterCommand = new Command(() => list.ItemsSource = Equipment.Where(i => i.Text.StartsWith(list.FilterText)).ToList());
        Find<Entry>(list, e => e.ReturnCommand != null).Text = "Ha";

        ((IButtonController)Find<ImageButton>(list, b => b.Command != null)).SendClicked();

        Assert.Equal(new[] { "Harness", "Hard hat" }, Find<ListView>(list).ItemsSource.Cast<DropDownListItem>().Select(i => i.Text));
    }

    [Fact]
    public void DropDownListOpensToFitItsItemsAndClosesWhenAnItemIsPicked()
    {
        var list = new DropDownList { ItemsSource = Equipment };
        object raised = null;
        list.ItemSelected += (s, e) => raised = e.Item;

        ((IButtonController)Descendants(list).OfType<ImageButton>().Last()).SendClicked();
        Assert.True(list.IsListVisible);
        Assert.Equal(3 * list.RowHeight, list.CalculatedListHeight);

        Find<ListView>(list).SelectedItem = Equipment[1];
        Assert.Same(Equipment[1], list.SelectedItem);
        Assert.Same(Equipment[1], raised);
        Assert.False(list.IsListVisible);
    }

    [Fact]
    public void DropDownListShowsTheDescriptionOnASecondLine()
    {
        var listView = Find<ListView>(new DropDownList { ItemsSource = Equipment });
        var cell = (ViewCell)((DataTemplateSelector)listView.ItemTemplate).SelectTemplate(Equipment[0], listView).CreateContent();
        cell.BindingContext = Equipment[0];

        Assert.Equal(new[] { "Ladder", "Aluminium, 3 m" }, Descendants(cell.View).OfType<Label>().Select(l => l.Text));
    }

    [Fact]
    public void CheckboxListKeepsTheTickedItems()
    {
        var items = new ObservableCollection<CheckboxListItem> { new() { Value = "a", Label = "Noise" }, new() { Value = "b", Label = "Dust" } };
        var list = new CheckboxList { ItemsSource = items, SelectedItems = new List<object>() };

        items[0].IsChecked = true;
        items[1].IsChecked = true;
        items[0].IsChecked = false;

        Assert.Equal(new object[] { items[1] }, list.SelectedItems);
    }

    [Fact]
    public void SegmentListSelectsTheTappedSegmentsItem()
    {
        var items = new List<RadioButtonListItem> { new() { Value = "y", Label = "Yes" }, new() { Value = "n", Label = "No" } };
        var segments = new SegmentList { ItemsSource = items };

        ((IButtonController)Descendants(segments).OfType<Button>().Last()).SendClicked();

        Assert.Same(items[1], segments.SelectedItem);
        Assert.Equal(new[] { "Yes", "No" }, segments.InternalItems.Select(i => i.Text));
    }

    [Fact]
    public void DatePickerShowsItsDateAndTimeAndClears()
    {
        CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("en-US");
        var picker = new Controls.DatePicker { Date = new DateTime(2024, 3, 5), Time = new TimeSpan(14, 5, 0) };
        Assert.Equal("3/5/2024", picker.DateAndTimeString);

        picker.IncludeTime = true;
        Assert.Equal("03/05/2024 02:05 PM", picker.DateAndTimeString);

        ((IButtonController)Find<Button>(picker, b => b.Text == "X")).SendClicked();
        Assert.Equal((null, null, ""), (picker.Date, picker.Time, picker.DateAndTimeString));
    }

    [Fact]
    public async Task SignaturePadSavesTheStrokesOnWhiteAtItsSize()
    {
        var pad = new SignaturePad();
        Find<Syncfusion.XForms.SignaturePad.SfSignaturePad>(pad).AddStroke(new[] { new Point(10, 45), new Point(300, 45) });

        pad.AcceptCommand.Execute(null);
        await Until(() => pad.ImageBytes != null);

        using var image = SKBitmap.Decode(pad.ImageBytes);
        Assert.Equal((320, 90), (image.Width, image.Height));
        Assert.Equal(SKColors.White, image.GetPixel(150, 10));
        Assert.True(image.GetPixel(150, 45).Red < 100);
        Assert.True(pad.ShowImage);
    }

    // The landscape photo is too narrow for the 3:2 target, so its crop window is cut in height; a larger 3:2 photo is only resized.
    [Theory]
    [InlineData(400, 800)]
    [InlineData(800, 600)]
    [InlineData(600, 400)]
    public async Task PhotoPickerCropsAGalleryPhotoToItsEdgeSizes(int width, int height)
    {
        Environment.SetEnvironmentVariable("QUARAREL_MEDIA_FILE", Jpeg(width, height));
        var picker = new PhotoPicker { LongEdgeSize = 300, ShortEdgeSize = 200 };

        await picker.UseGalleryCommand.ExecuteAsync();

        using var photo = SKBitmap.Decode(picker.ImageBytes);
        Assert.Equal((300, 200), (photo.Width, photo.Height));
        Assert.False(picker.IsBusy);
        Assert.NotNull(picker.ImageSource);
    }

    [Fact]
    public async Task ImageEditorPageSavesTheCroppedPhotoToItsFile()
    {
        var page = new ImageEditorPage { ImageFilePath = Path.Combine(Path.GetTempPath(), $"edited-{Guid.NewGuid():N}.jpg"), LongEdgeSize = 120, ShortEdgeSize = 100 };
        string saved = null;
        page.ImageEditorSave += (s, e) => saved = e.Location;
        var source = File.ReadAllBytes(Jpeg(200, 200));
        page.ImageSource = ImageSource.FromStream(() => new MemoryStream(source));
        await Until(() => Find<Syncfusion.SfImageEditor.XForms.SfImageEditor>(page).ActualImageRenderedBounds.Width > 0);

        foreach (var item in new[] { "Ok", "Save" })
            ((IButtonController)Find<Button>(page, b => b.Text == item)).SendClicked();
        await Until(() => saved != null);

        using var photo = SKBitmap.Decode(saved);
        Assert.Equal((120, 100), (photo.Width, photo.Height));
    }

    [Fact]
    public void GeoLocationShowsItsTagAndMap()
    {
        var geo = new GeoLocation { Coordinates = new Models.Location { Latitude = 51.5, Longitude = -0.1 }, MapUrl = "https://maps.example/51.5,-0.1" };

        Assert.Contains(Descendants(geo).OfType<Label>(), l => l.Text == "Remove geo tag");
        var map = Find<WebView>(geo);
        Assert.True(map.IsVisible);
        Assert.Equal("https://maps.example/51.5,-0.1", ((UrlWebViewSource)map.Source).Url);
    }

    [Fact]
    public void StringExtensionsCheckEmailAddressesAndMakeAcronyms()
    {
        Assert.True("site.lead@example.co".IsEmailAddress());
        Assert.False("site.lead@example".IsEmailAddress());
        Assert.Equal("CST", "Central Standard Time".CreateAcronym());
    }
}
