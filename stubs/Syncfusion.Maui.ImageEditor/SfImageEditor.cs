// Stand-in for Syncfusion.Maui.ImageEditor's SfImageEditor: a MAUI view that loads Source (a stream or file image)
// with SkiaSharp, shows it with a toolbar of buttons, crops to an aspect ratio (Crop starts a centred crop that the
// Ok item applies and the Cancel item drops), resets to the loaded image, and saves (Save encodes the image, raises
// ImageSaving with the stream, then writes the file and raises ImageSaved unless a handler cancelled).
using System.ComponentModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using SkiaSharp;
using Syncfusion.Maui.Core;

namespace Syncfusion.Maui.ImageEditor
{
    public enum ImageFileType { Png, Jpeg }

    public class ImageEditorToolbarItem : BindableObject
    {
        public static readonly BindableProperty NameProperty =
            BindableProperty.Create(nameof(Name), typeof(string), typeof(ImageEditorToolbarItem));

        public static readonly BindableProperty IsVisibleProperty =
            BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(ImageEditorToolbarItem), true);

        public ImageEditorToolbarItem() { }

        internal ImageEditorToolbarItem(string name) => Name = Key = name;

        /// <summary>The built-in item's original name, which picks its action even after Name is changed.</summary>
        internal string Key { get; }

        public string Name
        {
            get => (string)GetValue(NameProperty);
            set => SetValue(NameProperty, value);
        }

        public bool IsVisible
        {
            get => (bool)GetValue(IsVisibleProperty);
            set => SetValue(IsVisibleProperty, value);
        }
    }

    public class ImageEditorToolbarGroupItem : ImageEditorToolbarItem
    {
        public IList<ImageEditorToolbarItem> Items { get; } = new List<ImageEditorToolbarItem>();
    }

    public class ImageEditorToolbar
    {
        public IList<ImageEditorToolbarItem> ToolbarItems { get; } = new List<ImageEditorToolbarItem>();
    }

    public class ToolbarItemSelectedEventArgs : CancelEventArgs
    {
        public ImageEditorToolbarItem ToolbarItem { get; init; }
    }

    public class ImageSavingEventArgs : CancelEventArgs
    {
        public Stream ImageStream { get; init; }
    }

    public class SfImageEditor : SfView
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource),
            typeof(SfImageEditor), null, propertyChanged: (b, o, n) => ((SfImageEditor)b).LoadSource((ImageSource)n));

        readonly Image _Preview = new();
        readonly HorizontalStackLayout _MainRow = new();
        readonly HorizontalStackLayout _CropRow = new() { IsVisible = false };
        SKBitmap _Original;
        SKBitmap _Current;
        SKRectI? _PendingCrop;

        public SfImageEditor()
        {
            var group = new ImageEditorToolbarGroupItem();
            foreach (var name in new[] { "Reset", "Undo", "Redo", "Save" })
                group.Items.Add(new ImageEditorToolbarItem(name));
            var main = new ImageEditorToolbar();
            main.ToolbarItems.Add(group);
            foreach (var name in new[] { "Crop", "Text", "Effects", "Flip" })
                main.ToolbarItems.Add(new ImageEditorToolbarItem(name));
            var crop = new ImageEditorToolbar();
            crop.ToolbarItems.Add(new ImageEditorToolbarItem("Cancel"));
            crop.ToolbarItems.Add(new ImageEditorToolbarItem("Ok"));
            Toolbars = new List<ImageEditorToolbar> { main, crop };

            foreach (var item in LeafItems(main))
                _MainRow.Add(CreateButton(item));
            foreach (var item in LeafItems(crop))
                _CropRow.Add(CreateButton(item));

            var layout = new Grid { RowDefinitions = new RowDefinitionCollection(new RowDefinition(GridLength.Star), new RowDefinition(GridLength.Auto)) };
            layout.Add(_Preview, 0, 0);
            layout.Add(new VerticalStackLayout { _MainRow, _CropRow }, 0, 1);
            Content = layout;
        }

        public ImageSource Source
        {
            get => (ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        /// <summary>Toolbars[0] is the main toolbar (its first item groups Reset, Undo, Redo and Save); Toolbars[1] shows while cropping.</summary>
        public IList<ImageEditorToolbar> Toolbars { get; }

        /// <summary>The size of the image being edited (the stand-in draws it at its pixel size).</summary>
        public Size ImageRenderedSize { get; private set; }

        public event EventHandler<ToolbarItemSelectedEventArgs> ToolbarItemSelected;
        public event EventHandler<ImageSavingEventArgs> ImageSaving;
        public event EventHandler ImageSaved;
        public event EventHandler ImageLoaded;
        /// <summary>Raised by Reset once the loaded image is back.</summary>
        public event EventHandler BeginReset;
        /// <summary>Raised when Save has no folder; there is no picker here, so the file then goes to the temp folder.</summary>
        public event EventHandler<CancelEventArgs> SavePickerOpening;

        /// <summary>Starts a crop of the largest centred area with the width:height ratio (the whole image for 0, 0).</summary>
        public void Crop(double width, double height)
        {
            if (_Current == null)
                return;
            double w = _Current.Width, h = _Current.Height;
            if (width > 0 && height > 0)
            {
                double ratio = width / height;
                if (w / h > ratio) w = h * ratio;
                else h = w / ratio;
            }
            int left = (_Current.Width - (int)Math.Round(w)) / 2, top = (_Current.Height - (int)Math.Round(h)) / 2;
            _PendingCrop = new SKRectI(left, top, left + (int)Math.Round(w), top + (int)Math.Round(h));
            ShowCropToolbar(true);
        }

        public void Reset()
        {
            if (_Original == null)
                return;
            SetCurrent(_Original.Copy());
            BeginReset?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Names is a comma-separated list, matched without regard to case.</summary>
        public void SetToolbarItemVisibility(string names, bool isVisible)
        {
            var wanted = names.Split(',').Select(n => n.Trim()).ToHashSet(StringComparer.OrdinalIgnoreCase);
            foreach (var item in Toolbars.SelectMany(LeafItems).Where(i => wanted.Contains(i.Name)))
                item.IsVisible = isVisible;
        }

        public void Save(ImageFileType fileType = ImageFileType.Png, string fileName = null, string filePath = null, Size? imageSize = null)
        {
            if (_Current == null)
                return;
            SKBitmap resized = imageSize is Size size && size.Width > 0 && size.Height > 0
                ? _Current.Resize(new SKImageInfo((int)size.Width, (int)size.Height), new SKSamplingOptions(SKFilterMode.Linear))
                : null;
            byte[] bytes;
            using (resized)
            using (var data = (resized ?? _Current).Encode(fileType == ImageFileType.Jpeg ? SKEncodedImageFormat.Jpeg : SKEncodedImageFormat.Png, 90))
                bytes = data.ToArray();

            var saving = new ImageSavingEventArgs { ImageStream = new MemoryStream(bytes) };
            ImageSaving?.Invoke(this, saving);
            if (saving.Cancel)
                return;

            if (string.IsNullOrEmpty(filePath))
            {
                SavePickerOpening?.Invoke(this, new CancelEventArgs());
                filePath = Path.GetTempPath();
            }
            string extension = fileType == ImageFileType.Jpeg ? ".jpg" : ".png";
            string name = string.IsNullOrEmpty(fileName) ? $"ImageEditor_{DateTime.Now:yyyyMMdd_HHmmss}" : fileName;
            if (!Path.HasExtension(name))
                name += extension;
            File.WriteAllBytes(Path.Combine(filePath, name), bytes);
            ImageSaved?.Invoke(this, EventArgs.Empty);
        }

        static IEnumerable<ImageEditorToolbarItem> LeafItems(ImageEditorToolbar toolbar) =>
            toolbar.ToolbarItems.SelectMany(i => i is ImageEditorToolbarGroupItem g ? g.Items : new[] { i });

        Button CreateButton(ImageEditorToolbarItem item)
        {
            var button = new Button { Text = item.Name, IsVisible = item.IsVisible };
            item.PropertyChanged += (s, e) =>
            {
                button.Text = item.Name;
                button.IsVisible = item.IsVisible;
            };
            button.Clicked += (s, e) => OnToolbarItemTapped(item);
            return button;
        }

        void OnToolbarItemTapped(ImageEditorToolbarItem item)
        {
            var args = new ToolbarItemSelectedEventArgs { ToolbarItem = item };
            ToolbarItemSelected?.Invoke(this, args);
            if (args.Cancel)
                return;
            switch (item.Key)
            {
                case "Reset": Reset(); break;
                case "Save": Save(); break;
                case "Crop": Crop(0, 0); break;
                case "Ok": ApplyCrop(); break;
                case "Cancel": _PendingCrop = null; ShowCropToolbar(false); break;
            }
        }

        void ApplyCrop()
        {
            if (_PendingCrop is not SKRectI rect || _Current == null)
                return;
            var cropped = new SKBitmap(rect.Width, rect.Height);
            using (var canvas = new SKCanvas(cropped))
                canvas.DrawBitmap(_Current, rect, new SKRect(0, 0, rect.Width, rect.Height));
            SetCurrent(cropped);
        }

        void SetCurrent(SKBitmap bitmap)
        {
            if (_Current != _Original)
                _Current?.Dispose();
            _Current = bitmap;
            _PendingCrop = null;
            ShowCropToolbar(false);
            ImageRenderedSize = new Size(bitmap.Width, bitmap.Height);
            using var data = bitmap.Encode(SKEncodedImageFormat.Png, 100);
            byte[] png = data.ToArray();
            _Preview.Source = ImageSource.FromStream(() => new MemoryStream(png));
        }

        void ShowCropToolbar(bool cropping)
        {
            _CropRow.IsVisible = cropping;
            _MainRow.IsVisible = !cropping;
        }

        async void LoadSource(ImageSource source)
        {
            try
            {
                Stream stream = source switch
                {
                    StreamImageSource s when s.Stream != null => await s.Stream(CancellationToken.None),
                    FileImageSource f when File.Exists(f.File) => File.OpenRead(f.File),
                    _ => null,
                };
                if (stream == null)
                    return;
                SKBitmap bitmap;
                using (stream)
                    bitmap = SKBitmap.Decode(stream);
                if (bitmap == null)
                    return;
                var previous = _Original;
                SetCurrent(bitmap);
                _Original = bitmap.Copy();
                previous?.Dispose();
                ImageLoaded?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"SfImageEditor: could not load the image: {ex.Message}");
            }
        }
    }
}
