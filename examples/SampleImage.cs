// Shared by both examples: the picture their photo pickers are fed when no image file is given.
using SkiaSharp;

static class SampleImage
{
    /// <summary>Writes an 800x600 JPEG to the temp folder and returns its path.</summary>
    public static string Create()
    {
        var path = Path.Combine(Path.GetTempPath(), "quararel-sample.jpg");
        using var bitmap = new SKBitmap(800, 600);
        using (var canvas = new SKCanvas(bitmap))
        {
            canvas.Clear(SKColors.SkyBlue);
            canvas.DrawCircle(400, 300, 150, new SKPaint { Color = SKColors.Orange });
        }
        using var data = bitmap.Encode(SKEncodedImageFormat.Jpeg, 90);
        File.WriteAllBytes(path, data.ToArray());
        return path;
    }
}
