/*
 * Encodes an SKImage as JPEG at quality 75 on SkiaSharp's 0 to 100 scale and returns the encoded
 * bytes, copied out of a MemoryStream that is then disposed.
 */
using SkiaSharp;

namespace Quararel.Xamarin.Extensions
{
    public static class SKImageExtensions
    {
        public static byte[] GetBytes(this SKImage image)
        {
            using (var ms = new System.IO.MemoryStream())
            {
                using (var encodedImage = image.Encode(SKEncodedImageFormat.Jpeg, 75))
                {
                    encodedImage.SaveTo(ms);

                    ms.Seek(0, System.IO.SeekOrigin.Begin);
                    
                    return ms.ToArray();
                }
            }
        }
    }
}
