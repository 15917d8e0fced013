// Creates a few Quararel.Xamarin controls off a device on the input given here and prints what they hold.
// Usage: dotnet run --project examples/QuararelXamarinExample -- [filter text] [image file]
using System.Collections.ObjectModel;
using Quararel.Xamarin.Controls;
using Quararel.Xamarin.Models;
using QuararelXamarinExample;
using SkiaSharp;
using Xamarin.Forms;

XamarinHost.Init();

// A drop-down list filtered through its FilterCommand, then given a selection.
var equipment = new[]
{
    new DropDownListItem { Value = "1", Text = "Ladder", DescriptionText = "Aluminium, 3 m" },
    new DropDownListItem { Value = "2", Text = "Harness" },
    new DropDownListItem { Value = "3", Text = "Hard hat" },
    new DropDownListItem { Value = "4", Text = "Scaffold tower", DescriptionText = "Mobile" },
};
var dropDown = new DropDownList { HeaderText = "Equipment", CanFilter = true, ItemsSource = equipment };
dropDown.FilterCommand = new Command(() => dropDown.ItemsSource = equipment
    .Where(i => i.Text.Contains(dropDown.FilterText ?? "", StringComparison.OrdinalIgnoreCase)).ToList());
dropDown.ItemSelected += (s, e) => Console.WriteLine($"  ItemSelected raised: {(e.Item as DropDownListItem)?.Text}");
dropDown.FilterText = args.Length > 0 ? args[0] : "ar";
dropDown.FilterCommand.Execute(null);
var shown = dropDown.ItemsSource.Cast<DropDownListItem>().ToList();
Console.WriteLine($"DropDownList '{dropDown.HeaderText}', filter '{dropDown.FilterText}': {string.Join(", ", shown.Select(i => i.Text))}");
dropDown.SelectedItem = shown.FirstOrDefault();
Console.WriteLine($"  selected: {(dropDown.SelectedItem as DropDownListItem)?.Text ?? "(none)"}");

// A checkbox list: ticking items puts them in SelectedItems.
var hazards = new ObservableCollection<CheckboxListItem>
{
    new CheckboxListItem { Value = "fall", Label = "Working at height" },
    new CheckboxListItem { Value = "noise", Label = "Noise" },
    new CheckboxListItem { Value = "dust", Label = "Dust" },
};
var checkboxList = new CheckboxList { HeaderText = "Hazards", ItemsSource = hazards, SelectedItems = new List<object>() };
hazards[0].IsChecked = true;
hazards[2].IsChecked = true;
Console.WriteLine($"CheckboxList '{checkboxList.HeaderText}' selected: {string.Join(", ", checkboxList.SelectedItems.Cast<CheckboxListItem>().Select(i => i.Label))}");

// A date picker with a date and a time.
var datePicker = new Quararel.Xamarin.Controls.DatePicker { HeaderText = "Inspected on", Date = new DateTime(2024, 3, 5), Time = new TimeSpan(14, 5, 0), IncludeTime = true };
Console.WriteLine($"DatePicker '{datePicker.HeaderText}': {datePicker.DateAndTimeString}");

// A photo picker fed an image file through the gallery stand-in; it crops the photo to its edge sizes.
var imageFile = args.Length > 1 ? args[1] : SampleImage.Create();
Environment.SetEnvironmentVariable("QUARAREL_MEDIA_FILE", imageFile);
var photoPicker = new PhotoPicker { HeaderText = "Photo", LongEdgeSize = 600, ShortEdgeSize = 540 };
await photoPicker.UseGalleryCommand.ExecuteAsync();
using (var photo = SKBitmap.Decode(photoPicker.ImageBytes))
    Console.WriteLine($"PhotoPicker '{photoPicker.HeaderText}' from {Path.GetFileName(imageFile)}: " +
        (photo == null ? $"no photo ({photoPicker.ErrorMessage})" : $"{photo.Width}x{photo.Height} JPEG, {photoPicker.ImageBytes.Length} bytes"));
