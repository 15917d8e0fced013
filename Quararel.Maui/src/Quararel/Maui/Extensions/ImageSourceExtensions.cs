/*
 * Turns MAUI image sources into raw data. GetImageBytesAsync builds on GetStreamAsync to return a
 * byte array for stream-backed sources. GetSKBitmapAsync picks a loading path by the runtime type
 * of the source: a stream, a URI fetched over HTTP, or a file path. A null source, or a source of
 * any other type, gives null.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using SkiaSharp;
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Quararel.Maui.Extensions
{
    public static class ImageSourceExtensions
	{
        public static async Task<Stream> GetStreamAsync(this StreamImageSource imageSource,
            CancellationToken cancellationToken = default)
        {
            // A source with no stream delegate gives null rather than throwing, so callers must
            // test the result for null.
            if (imageSource?.Stream is null)
                return null;

            return await imageSource.Stream(cancellationToken);
        }

        public static async Task<byte[]> GetImageBytesAsync(this StreamImageSource imageSource, CancellationToken cancellationToken = default)
        {
            // The whole stream is copied into memory, so the array holds every byte the source
            // produced; a null stream gives a null result.
            var stream = await imageSource.GetStreamAsync(cancellationToken);

            if (stream is null) return null;

            var ms = new MemoryStream();

            await stream.CopyToAsync(ms);

            return ms.ToArray();
        }

       

        public static async Task<SKBitmap> GetSKBitmapAsync(this Microsoft.Maui.Controls.ImageSource imageSource)
        {
            if (imageSource is null)
                return null;

            SKBitmap skBitmap = null;

            // Only these three source kinds are handled; for a StreamImageSource the stream comes
            // from GetStreamAsync with the default cancellation token.
            if (imageSource is StreamImageSource)
            {
                using var stream = await ((StreamImageSource)imageSource).GetStreamAsync();

                skBitmap = SKBitmap.Decode(stream);
            }
            else if (imageSource is UriImageSource)
            {
                var uri = ((UriImageSource)imageSource).Uri;

                using (var http = new HttpClient())
                {
                    using var stream = await http.GetStreamAsync(uri);
                    using MemoryStream memStream = new MemoryStream();
                    if (stream == null)
                        return null;
                    await stream.CopyToAsync(memStream);
                    // The copy leaves the position at the end of the buffer; rewinding to zero
                    // lets SKBitmap.Decode read from the first byte.
                    memStream.Seek(0, SeekOrigin.Begin);

                    skBitmap = SKBitmap.Decode(memStream);
                }

            }
            else if (imageSource is FileImageSource)
            {
                var file = ((FileImageSource)imageSource).File;

                // Decode gets the file path exactly as stored in the source and reads the image
                // from that path.
                skBitmap = SKBitmap.Decode(file);
            }

            return skBitmap;
        }
    }
}
