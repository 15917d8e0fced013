// Stand-in for Syncfusion's SfImageEditor (Syncfusion.SfImageEditor.XForms, not served here): it shows
// Source with a toolbar of buttons; loading decodes the image with SkiaSharp and raises ImageLoaded,
// ToggleCropping sets a crop ratio, and Save (or the Save button) crops the centre to that ratio,
// scales to the requested size and hands the encoded image to ImageSaving. The Reset button drops
// the crop and raises EndReset. Other toolbar items only raise ToolbarItemSelected.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SkiaSharp;
using Xamarin.Forms;

namespace Syncfusion.SfImageEditor.XForms
{
    public class ToolbarItem
    {
        public string Name { get; set; }
        public string Text { get; set; }
        public bool IsVisible { get; set; } = true;
    }

    public class ToolbarItemSelectedEventArgs : EventArgs
    {
        public ToolbarItem ToolbarItem { get; set; }
        public bool Cancel { get; set; }
    }

    public class ImageSavingEventArgs : EventArgs
    {
        public Stream Stream { get; set; }
        public bool Cancel { get; set; }
    }

    public class ImageLoadedEventArgs : EventArgs { }
    public class EndResetEventArgs : EventArgs { }
    public class ImageEditedEventArgs : EventArgs { }

    public class ToolbarSettings
    {
        public List<ToolbarItem> ToolbarItems { get; } = "Save,Reset,Undo,Redo,Text,Effects,Flip,Crop,Ok,Cancel".Split(',')
            .Select(name => new ToolbarItem { Name = name, Text = name }).ToList();

        public event EventHandler<ToolbarItemSelectedEventArgs> ToolbarItemSelected;

        internal bool Select(object sender, ToolbarItem item)
        {
            var args = new ToolbarItemSelectedEventArgs { ToolbarItem = item };
            ToolbarItemSelected?.Invoke(sender, args);
            return !args.Cancel;
        }
    }

    public class SfImageEditor : ContentView
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(SfImageEditor), null, BindingMode.TwoWay,
            propertyChanged: async (b, o, n) => await ((SfImageEditor)b).LoadAsync((ImageSource)n));

        readonly Image _Image = new Image();
        readonly StackLayout _Toolbar = new StackLayout { Orientation = StackOrientation.Horizontal };
        SKBitmap _Bitmap;
        double _CropRatio;

        public SfImageEditor()
        {
            _Image.SetBinding(Image.SourceProperty, new Binding(nameof(Source), source: this));
            Content = new StackLayout { Children = { _Image, _Toolbar } };
            BuildToolbar();
        }

        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public ToolbarSettings ToolbarSettings { get; } = new ToolbarSettings();
        public Rectangle ActualImageRenderedBounds { get; private set; }

        public event EventHandler<ImageSavingEventArgs> ImageSaving;
        public event EventHandler<ImageLoadedEventArgs> ImageLoaded;
        public event EventHandler<EndResetEventArgs> EndReset;
        public event EventHandler<ImageEditedEventArgs> ImageEdited;

        public void SetToolbarItemVisibility(string names, bool visible)
        {
            var hidden = names.Split(',').Select(n => n.Trim());
            foreach (var item in ToolbarSettings.ToolbarItems.Where(i => hidden.Contains(i.Name, StringComparer.OrdinalIgnoreCase)))
                item.IsVisible = visible;
            BuildToolbar();
        }

        public void ToggleCropping(double width, double height, bool isEllipse)
        {
            _CropRatio = height > 0 ? width / height : 0;
            ImageEdited?.Invoke(this, new ImageEditedEventArgs());
        }

        public void Save(string format, Size size)
        {
            if (_Bitmap == null)
                return;
            var crop = new SKRectI(0, 0, _Bitmap.Width, _Bitmap.Height);
            if (_CropRatio > 0)
            {
                var width = Math.Min(_Bitmap.Width, (int)(_Bitmap.Height * _CropRatio));
                var height = Math.Min(_Bitmap.Height, (int)(_Bitmap.Width / _CropRatio));
                crop = SKRectI.Create((_Bitmap.Width - width) / 2, (_Bitmap.Height - height) / 2, width, height);
            }
            var info = size.IsZero ? new SKImageInfo(crop.Width, crop.Height) : new SKImageInfo((int)size.Width, (int)size.Height);
            using (var surface = SKSurface.Create(info))
            {
                surface.Canvas.DrawBitmap(_Bitmap, crop, info.Rect);
                using (var image = surface.Snapshot())
                using (var data = image.Encode(format.EndsWith("png", StringComparison.OrdinalIgnoreCase) ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg, 90))
                    ImageSaving?.Invoke(this, new ImageSavingEventArgs { Stream = new MemoryStream(data.ToArray()) });
            }
        }

        async Task LoadAsync(ImageSource source)
        {
            _Bitmap?.Dispose();
            _Bitmap = null;
            _CropRatio = 0;
            if (source is StreamImageSource streamSource)
                using (var stream = await streamSource.Stream(CancellationToken.None))
                    _Bitmap = SKBitmap.Decode(stream);
            else if (source is FileImageSource fileSource)
                _Bitmap = SKBitmap.Decode(fileSource.File);
            if (_Bitmap == null)
                return;
            ActualImageRenderedBounds = new Rectangle(0, 0, _Bitmap.Width, _Bitmap.Height);
            ImageLoaded?.Invoke(this, new ImageLoadedEventArgs());
        }

        void BuildToolbar()
        {
            _Toolbar.Children.Clear();
            foreach (var item in ToolbarSettings.ToolbarItems.Where(i => i.IsVisible))
            {
                var button = new Button { Text = item.Text };
                button.Clicked += (s, e) => OnToolbarItemTapped(item);
                _Toolbar.Children.Add(button);
            }
        }

        void OnToolbarItemTapped(ToolbarItem item)
        {
            if (!ToolbarSettings.Select(this, item))
                return;
            if (item.Name == "Save")
                Save(".jpg", Size.Zero);
            if (item.Name == "Reset")
            {
                _CropRatio = 0;
                EndReset?.Invoke(this, new EndResetEventArgs());
            }
        }
    }
}
