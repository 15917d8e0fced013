// Stand-in for Syncfusion's SfSignaturePad (Syncfusion.SfSignaturePad.XForms, not served here): it collects
// strokes (given to AddStroke, as point lists in the pad's units; Xamarin.Forms reports no touch
// positions), and Save draws them with SkiaSharp in StrokeColor on a transparent PNG of the pad's
// requested size, offered as ImageSource.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SkiaSharp;
using Syncfusion.XForms.Core;
using Xamarin.Forms;

namespace Syncfusion.XForms.SignaturePad
{
    public class SfSignaturePad : View
    {
        readonly List<Point[]> _Strokes = new List<Point[]>();

        public Color StrokeColor { get; set; } = Color.Black;
        public ImageSource ImageSource { get; private set; }

        public event EventHandler<CancelEventArgs> StrokeStarted;
        public event EventHandler Saved;
        public event EventHandler Cleared;

        public void AddStroke(IEnumerable<Point> points)
        {
            var args = new CancelEventArgs();
            StrokeStarted?.Invoke(this, args);
            if (!args.Cancel)
                _Strokes.Add(points.ToArray());
        }

        public void Save()
        {
            ImageSource = null;
            if (_Strokes.Count > 0)
            {
                var bytes = DrawStrokes();
                ImageSource = ImageSource.FromStream(() => new MemoryStream(bytes));
            }
            Saved?.Invoke(this, EventArgs.Empty);
        }

        public void Clear()
        {
            _Strokes.Clear();
            ImageSource = null;
            Cleared?.Invoke(this, EventArgs.Empty);
        }

        byte[] DrawStrokes()
        {
            var points = _Strokes.SelectMany(s => s).ToList();
            var width = (int)Math.Ceiling(WidthRequest > 0 ? WidthRequest : points.Max(p => p.X) + 1);
            var height = (int)Math.Ceiling(HeightRequest > 0 ? HeightRequest : points.Max(p => p.Y) + 1);
            var color = new SKColor((byte)(StrokeColor.R * 255), (byte)(StrokeColor.G * 255), (byte)(StrokeColor.B * 255), (byte)(StrokeColor.A * 255));
            using (var surface = SKSurface.Create(new SKImageInfo(width, height)))
            using (var paint = new SKPaint { Color = color, StrokeWidth = 3, IsAntialias = true, Style = SKPaintStyle.Stroke, StrokeCap = SKStrokeCap.Round })
            {
                surface.Canvas.Clear(SKColors.Transparent);
                foreach (var stroke in _Strokes)
                {
                    using (var path = new SKPath())
                    {
                        path.MoveTo((float)stroke[0].X, (float)stroke[0].Y);
                        foreach (var point in stroke.Skip(1))
                            path.LineTo((float)point.X, (float)point.Y);
                        surface.Canvas.DrawPath(path, paint);
                    }
                }
                using (var image = surface.Snapshot())
                using (var data = image.Encode(SKEncodedImageFormat.Png, 100))
                    return data.ToArray();
            }
        }
    }
}
