using System;
using SkiaSharp;

namespace Quararel.Maui.Extensions
{
    public static class SKBitmapExtensions
    {
        /// <summary>
        /// The caller owns the returned image and must dispose it.
        /// </summary>
        public static SKImage CreateCroppedImage(this SKBitmap bitmap, int x, int y, int width, int height)
        {
            SKImage croppedImage = null;

            using (var original = SKImage.FromBitmap(bitmap))
            {
                var cropRect = SKRectI.Create(x, y, width, height);
                croppedImage = original.Subset(cropRect);
            }

            return croppedImage;
        }

        /// <summary>
        /// Crops the largest centered window with the target aspect ratio, then scales it to width
        /// by height. When the bitmap already has that size, the input itself is returned, so
        /// callers must compare references before disposing.
        /// </summary>
        public static SKBitmap CropAndResize(this SKBitmap bitmap, int width, int height)
        {
            // maintain aspect ratio of cropped image
            var (x, y, cropWidth, cropHeight) = CalculateMaxCropWindow(width, height, bitmap.Width, bitmap.Height);

            // no cropping required
            if (x == 0 && y == 0 && cropWidth == bitmap.Width && cropHeight == bitmap.Height)
            {
                return width == bitmap.Width && height == bitmap.Height ? bitmap : bitmap.Resize(new SKImageInfo(width, height), SKFilterQuality.Medium);
            }

            // we need to start a new cropped pic and scale it
            using (var cropped = bitmap.CreateCroppedImage(x, y, cropWidth, cropHeight))
            using (var croppedBitmap = SKBitmap.FromImage(cropped))
            {
                // now we need to scale down from the crop to the final image size
                var finalBitmap = new SKBitmap(width, height, false);
                // finalBitmap is returned to the caller; cropped and croppedBitmap are disposed
                // when this block exits.
                croppedBitmap.ScalePixels(finalBitmap, SKFilterQuality.Medium);

                return finalBitmap;
            }
        }

        /// <summary>
        /// Returns a new bitmap drawn upright according to the codec's EncodedOrigin. The input is
        /// left untouched; the caller disposes both bitmaps.
        /// </summary>
        public static SKBitmap Orient(this SKBitmap bitmap, SKCodec codec)
        {
            // We need to rotate the image so that it is right side up in the proper orientation.
            // Images are not always saved right-side-up on the device itself, they might be MetadataRotation
            // set to one of 8 values which will indicate that the image is not viewed right-side-up.
            int useWidth = bitmap.Width;
            int useHeight = bitmap.Height;
            // The no-op default keeps TopLeft and any unlisted origin as stored, though a copy is
            // still made.
            Action<SKCanvas> adjustCanvas = canvas => { };

            switch (codec.EncodedOrigin)
            {
                //1
                //2
                case SKEncodedOrigin.TopRight:
                    // flip that image back and forth
                    adjustCanvas = canvas =>
                    {
                        // A negative x scale pivoted on the center mirrors the image and keeps it
                        // on the canvas.
                        canvas.Scale(-1, 1, useWidth / 2, useHeight / 2);
                    };
                    break;
                //3
                case SKEncodedOrigin.BottomRight:
                    // rotate 180
                    adjustCanvas = canvas =>
                    {
                        canvas.RotateDegrees(180, useWidth / 2, useHeight / 2);
                    };
                    break;
                //4
                case SKEncodedOrigin.BottomLeft:
                    // flip upside down
                    adjustCanvas = canvas =>
                    {
                        canvas.Scale(1, -1, useWidth / 2, useHeight / 2);
                    };
                    break;
                // The four transposed origins swap the output size, so a 4000x3000 bitmap gives a
                // 3000x4000 result.
                case SKEncodedOrigin.LeftTop:
                    // 5 flip diagonally
                    useWidth = bitmap.Height;
                    useHeight = bitmap.Width;
                    adjustCanvas = canvas =>
                    {
                        canvas.RotateDegrees(90, useWidth / 2, useHeight / 2);
                        // The negative y factor adds the vertical mirror that this origin needs on
                        // top of the rotation.
                        canvas.Scale(useHeight * 1f / useWidth, -useWidth * 1f / useHeight, useWidth / 2, useHeight / 2);
                    };
                    break;
                case SKEncodedOrigin.RightTop:
                    // 6 need to rotate 90 degrees clockwise
                    useWidth = bitmap.Height;
                    useHeight = bitmap.Width;
                    adjustCanvas = canvas =>
                    {
                        // The bitmap is first drawn stretched into the swapped rectangle. This
                        // scale is applied before the rotation and restores its shape. Example: a
                        // 4000x3000 input on a 3000x4000 canvas is scaled by 1.33 and 0.75, then
                        // turned 90 degrees to fill the canvas.
                        canvas.RotateDegrees(90, useWidth / 2, useHeight / 2);
                        canvas.Scale(useHeight * 1f / useWidth, useWidth * 1f / useHeight, useWidth / 2, useHeight / 2);
                    };
                    break;
                case SKEncodedOrigin.RightBottom:
                    // 7
                    useWidth = bitmap.Height;
                    useHeight = bitmap.Width;
                    adjustCanvas = canvas =>
                    {
                        canvas.RotateDegrees(90, useWidth / 2, useHeight / 2);
                        // Same as RightTop, with the x factor negated to add a horizontal mirror.
                        canvas.Scale(-useHeight * 1f / useWidth, useWidth * 1f / useHeight, useWidth / 2, useHeight / 2);
                    };
                    break;
                case SKEncodedOrigin.LeftBottom:
                    // 8
                    useWidth = bitmap.Height;
                    useHeight = bitmap.Width;
                    adjustCanvas = canvas =>
                    {
                        canvas.RotateDegrees(90, useWidth / 2, useHeight / 2);
                        // Both factors are negated, which mirrors both axes in addition to the
                        // rotation.
                        canvas.Scale(-useHeight * 1f / useWidth, -useWidth * 1f / useHeight, useWidth / 2, useHeight / 2);
                    };
                    break;
            }
            // The surface takes the possibly swapped size, and info.Rect is also the destination
            // rectangle the bitmap is stretched into.
            var info = new SKImageInfo(useWidth, useHeight);
            using (var surface = SKSurface.Create(info))
            {
                using (var paint = new SKPaint())
                {
                    paint.IsAntialias = true;
                    paint.FilterQuality = SKFilterQuality.High;

                    // Canvas transforms affect only later draws, so they must be set before
                    // DrawBitmap.
                    adjustCanvas(surface.Canvas);

                    surface.Canvas.DrawBitmap(bitmap, info.Rect, paint);
                    surface.Canvas.Flush();

                    using (var rotatedImage = surface.Snapshot())
                    {
                        // FromImage copies the pixels out, so the snapshot and surface can be
                        // disposed when this block exits.
                        return SKBitmap.FromImage(rotatedImage);
                    }
                }
            }
        }

        /// <summary>
        /// Orient always creates an intermediate bitmap, which is disposed here unless
        /// CropAndResize returned it unchanged. The input bitmap stays with the caller.
        /// </summary>
        public static SKBitmap OrientCropAndResize(this SKBitmap bitmap, SKCodec codec, int width, int height)
        {
            var bitmap2 = bitmap.Orient(codec);
            var result = bitmap2.CropAndResize(width, height);
            if (!ReferenceEquals(result, bitmap2))
            {
                bitmap2.Dispose();
            }

            return result;
        }

        /// <summary>
        /// Encodes to PNG, the default format for Encode. The returned source opens a new stream
        /// over the encoded data on each request.
        /// </summary>
        public static ImageSource CreateImageSource(this SKBitmap bitmap)
        {
            // FromPixels wraps the bitmap's pixels without copying, so the bitmap must stay alive
            // until Encode has finished inside this block.
            using (var finalImage = SKImage.FromPixels(bitmap.PeekPixels()))
            {
                var encoded = finalImage.Encode();

                return ImageSource.FromStream(() => encoded.AsStream());
            }
        }

        /// <summary>
        /// Finds the largest window with the width:height aspect, centered in the image. Example: a
        /// 100x50 target (aspect 2) on a 300x400 image gives width 300, height 150, x 0 and y 125.
        /// </summary>
        private static (int, int, int, int) CalculateMaxCropWindow(int width, int height, int imageWidth, int imageHeight)
        {

            float aspect = (float)width / height;
            float resizeX, resizeY, resizeWidth, resizeHeight;

            // Calculate the optimal (maximum) size to crop
            if (imageWidth <= imageHeight)
            {
                resizeWidth = imageWidth;
                resizeHeight = imageWidth / aspect;
            }
            else
            {
                resizeHeight = imageHeight;
                resizeWidth = imageHeight * aspect;
            }

            // The offsets center the window; an edge that already spans the image starts at 0.
            var halfWidth = resizeWidth / 2;
            var halfHeight = resizeHeight / 2;

            // center image
            resizeX = resizeWidth == imageWidth ? 0 : imageWidth / 2 - halfWidth;
            resizeY = resizeHeight == imageHeight ? 0 : imageHeight / 2 - halfHeight;

            // we may have a wonky image that is not wide enough
            if (resizeX < 0)
            {
                // A negative offset is half the overhang; subtracting it removes that half, and
                // the cap removes any remainder.
                resizeWidth -= Math.Abs(resizeX);

                if (resizeWidth > imageWidth)
                {
                    resizeWidth = imageWidth;
                }

                resizeX = 0;
                resizeHeight = resizeWidth / aspect;
                resizeY = (imageHeight - resizeHeight) / 2;
            }

            // .. or not tall enough
            if (resizeY < 0)
            {
                resizeHeight -= Math.Abs(resizeY);

                if (resizeHeight > imageHeight)
                {
                    resizeHeight = imageHeight;
                }

                resizeY = 0;
                resizeWidth = resizeHeight * aspect;
                resizeX = (imageWidth - resizeWidth) / 2;
            }

            // The casts truncate toward zero, so 150.7 becomes 150.
            return ((int)resizeX, (int)resizeY, (int)resizeWidth, (int)resizeHeight);
        }
    }
}
