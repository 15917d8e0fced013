/*
 * Turns Xamarin.Forms image sources into streams, byte arrays or SkiaSharp bitmaps.
 * GetImageBytesAsync builds on GetStreamAsync, which calls the stream factory held by a
 * StreamImageSource; GetSKBitmapAsync picks a loading path by source type and decodes the result
 * with SKBitmap.Decode.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using SkiaSharp;
using Xamarin.Forms;

namespace Quararel.Xamarin.Extensions
{
    public static class ImageSourceExtensions
    {
        public static async Task<System.IO.Stream> GetStreamAsync(this StreamImageSource imageSource, CancellationToken cancellationToken = default)
        {
            // A null source, or one without a stream factory, yields null rather than throwing.
            if (imageSource?.Stream == null)
            {
                return null;
            }

            return await imageSource.Stream(cancellationToken);
        }

        public static async Task<byte[]> GetImageBytesAsync(this StreamImageSource imageSource, CancellationToken cancellationToken = default)
        {
            var imageStream = await imageSource.GetStreamAsync(cancellationToken);
            if (imageStream == null)
            {
                return null;
            }

            // The whole image is buffered in memory; ToArray copies the buffer no matter where the
            // stream position is.
            var ms = new System.IO.MemoryStream();
            await imageStream.CopyToAsync(ms);
            
            return ms.ToArray();
        }

        public static async Task<SKBitmap> GetSKBitmapAsync(this ImageSource imageSource)
        {
            if (imageSource == null)
            {
                return null;
            }

            SKBitmap skBitmap = null;
            // Each branch handles one source type; any other type falls through and null is
            // returned.
            if (imageSource is StreamImageSource streamImageSource)
            {
                using (var stream = await streamImageSource.GetStreamAsync())
                {
                    skBitmap = SKBitmap.Decode(stream);
                }
            }
            else if (imageSource is UriImageSource uriImageSource)
            {
                // URI sources are downloaded in full with a new HttpClient per call, so a network
                // error or failed status surfaces as an exception from this method.
                using (var http = new HttpClient())
                {
                    using (var stream = await http.GetStreamAsync(uriImageSource.Uri))
                    {
                        using (var ms = new System.IO.MemoryStream())
                        {
                            if (stream == null)
                            {
                                return null;
                            }

                            await stream.CopyToAsync(ms);

                            // CopyToAsync leaves the position at the end; rewinding lets Decode
                            // read from the first byte.
                            ms.Seek(0, System.IO.SeekOrigin.Begin);
                            skBitmap = SKBitmap.Decode(ms);
                        }
                    }
                }
            }
            else if (imageSource is FileImageSource fileImageSource)
            {
                // File sources are decoded straight from the path held in File.
                skBitmap = SKBitmap.Decode(fileImageSource.File);
            }

            return skBitmap;
        }
    }
}
