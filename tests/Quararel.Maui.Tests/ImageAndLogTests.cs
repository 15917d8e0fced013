using Quararel.Maui.Extensions;
using Quararel.Maui.Logging;
using SkiaSharp;

namespace Quararel.Maui.Tests;

public class ImageAndLogTests
{
    static byte[] Jpeg(int width, int height)
    {
        using var bitmap = new SKBitmap(width, height);
        using var canvas = new SKCanvas(bitmap);
        canvas.Clear(SKColors.Orange);
        using var data = SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Jpeg, 90);
        return data.ToArray();
    }

    [Fact]
    public void PhotoIsOrientedCroppedAndResizedToTheTargetEdges()
    {
        using var codec = SKCodec.Create(new MemoryStream(Jpeg(800, 400)));
        using var bitmap = SKBitmap.Decode(codec);

        using var result = bitmap.OrientCropAndResize(codec, 600, 540);

        Assert.Equal((600, 540), (result.Width, result.Height));
    }

    // A photo too narrow (or too short) for the target's aspect is still cropped to that aspect and resized;
    // one of the target's aspect but larger is resized.
    [Theory]
    [InlineData(1000, 950, 600, 540)]
    [InlineData(950, 1000, 540, 600)]
    [InlineData(1200, 1080, 600, 540)]
    public void CropAndResizeGivesTheTargetSizeWhenThePhotoIsTooNarrowTooShortOrLarger(int width, int height, int targetWidth, int targetHeight)
    {
        using var bitmap = SKBitmap.Decode(Jpeg(width, height));

        using var result = bitmap.CropAndResize(targetWidth, targetHeight);

        Assert.Equal((targetWidth, targetHeight), (result.Width, result.Height));
    }

    [Fact]
    public void CropAndResizeReturnsTheInputWhenItAlreadyHasTheTargetSize()
    {
        using var bitmap = SKBitmap.Decode(Jpeg(600, 540));
        Assert.Same(bitmap, bitmap.CropAndResize(600, 540));
    }

    [Fact]
    public void FileLoggerWritesReadsAndClearsItsLog()
    {
        FileLogger.ClearErrorLogs();
        FileLogger.LogException(new InvalidOperationException("camera failed"));

        Assert.Contains("camera failed", FileLogger.GetErrorLogs());
        FileLogger.ClearErrorLogs();
        Assert.Null(FileLogger.GetErrorLogs());
    }

    [Fact]
    public void RemoveXmlElementsStripsTagsAndDecodesEntities()
    {
        Assert.Equal("1 & 2", "<a>1 &amp; <b>2</b></a>".RemoveXmlElements());
    }
}
