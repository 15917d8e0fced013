// Stand-in for Plugin.Media (Xam.Plugin.Media). There is no camera or photo library here: the camera and the picker
// return the image file(s) named in the QUARAREL_MEDIA_FILE environment variable (comma-separated paths; the camera
// takes the first). When it is unset or empty the user is taken to have cancelled, and both return null.
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new MediaImplementation();
    }

    internal class MediaImplementation : IMedia
    {
        public bool IsPickPhotoSupported => true;

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            var path = ConfiguredFiles().FirstOrDefault();
            return Task.FromResult(path == null ? null : new MediaFile(path));
        }

        public Task<List<MediaFile>> PickPhotosAsync(PickMediaOptions options = null, MultiPickerOptions pickerOptions = null, CancellationToken token = default)
        {
            token.ThrowIfCancellationRequested();
            var paths = ConfiguredFiles();
            if (pickerOptions != null && pickerOptions.MaximumImagesCount > 0)
                paths = paths.Take(pickerOptions.MaximumImagesCount).ToList();
            return Task.FromResult(paths.Count == 0 ? null : paths.Select(p => new MediaFile(p)).ToList());
        }

        static List<string> ConfiguredFiles() =>
            (Environment.GetEnvironmentVariable("QUARAREL_MEDIA_FILE") ?? "")
                .Split(',').Select(p => p.Trim()).Where(p => p.Length > 0).ToList();
    }
}

namespace Plugin.Media.Abstractions
{
    public interface IMedia
    {
        bool IsPickPhotoSupported { get; }
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
        Task<List<MediaFile>> PickPhotosAsync(PickMediaOptions options = null, MultiPickerOptions pickerOptions = null, CancellationToken token = default);
    }

    public enum PhotoSize { Medium, Full }

    public enum MediaPickerModalPresentationStyle { FullScreen }

    /// <summary>Held only: the files are returned as they are.</summary>
    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;
        public MediaPickerModalPresentationStyle ModalPresentationStyle { get; set; }
    }

    public class StoreCameraMediaOptions
    {
    }

    public class MultiPickerOptions
    {
        public int MaximumImagesCount { get; set; }
        public string AlbumSelectTitle { get; set; }
    }

    public class MediaFile : IDisposable
    {
        public MediaFile(string path) => Path = path;

        public string Path { get; }

        public Stream GetStream() => File.OpenRead(Path);

        /// <summary>The files are read as stored; no rotation is applied.</summary>
        public Stream GetStreamWithImageRotatedForExternalStorage() => GetStream();

        public void Dispose()
        {
        }
    }
}
