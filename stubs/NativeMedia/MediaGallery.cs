// Stand-in for NativeMedia (Xamarin.MediaGallery). There is no camera or photo library here: capturing and picking
// return the image file(s) named in the QUARAREL_MEDIA_FILE environment variable (comma-separated paths; capture takes
// the first). When it is unset or empty the user is taken to have cancelled, and both return null. SaveAsync writes
// the file into the folder named by QUARAREL_MEDIA_GALLERY (default: MediaGallery in the temp folder).
namespace NativeMedia
{
    public enum MediaFileType { Image, Video }

    public interface IMediaFile : IDisposable
    {
        string NameWithoutExtension { get; }
        string Extension { get; }
        string ContentType { get; }
        MediaFileType? Type { get; }
        Task<Stream> OpenReadAsync();
    }

    public class MediaPickRequest
    {
        public MediaPickRequest(int selectionLimit = 1, params MediaFileType[] types)
        {
            SelectionLimit = selectionLimit;
            Types = types;
        }

        public int SelectionLimit { get; }
        public MediaFileType[] Types { get; }
        public string Title { get; set; }
        public System.Drawing.Rectangle PresentationSourceBounds { get; set; }
    }

    public class MediaPickResult
    {
        internal MediaPickResult(IEnumerable<IMediaFile> files) => Files = files;

        public IEnumerable<IMediaFile> Files { get; }
    }

    public static class MediaGallery
    {
        public static bool CheckCapturePhotoSupport() => true;

        public static Task<IMediaFile> CapturePhotoAsync(CancellationToken token = default)
        {
            token.ThrowIfCancellationRequested();
            var path = ConfiguredFiles().FirstOrDefault();
            return Task.FromResult<IMediaFile>(path == null ? null : new FileMediaFile(path));
        }

        public static Task<MediaPickResult> PickAsync(MediaPickRequest request, CancellationToken token = default)
        {
            token.ThrowIfCancellationRequested();
            var paths = ConfiguredFiles().Take(Math.Max(request.SelectionLimit, 1)).ToList();
            return Task.FromResult(paths.Count == 0 ? null : new MediaPickResult(paths.Select(p => (IMediaFile)new FileMediaFile(p)).ToList()));
        }

        public static async Task SaveAsync(MediaFileType type, Stream fileStream, string fileName)
        {
            string folder = Environment.GetEnvironmentVariable("QUARAREL_MEDIA_GALLERY");
            if (string.IsNullOrEmpty(folder))
                folder = Path.Combine(Path.GetTempPath(), "MediaGallery");
            Directory.CreateDirectory(folder);
            using (var target = File.Create(Path.Combine(folder, Path.GetFileName(fileName))))
                await fileStream.CopyToAsync(target);
        }

        static List<string> ConfiguredFiles() =>
            (Environment.GetEnvironmentVariable("QUARAREL_MEDIA_FILE") ?? "")
                .Split(',').Select(p => p.Trim()).Where(p => p.Length > 0).ToList();
    }

    internal class FileMediaFile : IMediaFile
    {
        readonly string _Path;

        public FileMediaFile(string path) => _Path = path;

        public string NameWithoutExtension => Path.GetFileNameWithoutExtension(_Path);
        public string Extension => Path.GetExtension(_Path);
        public MediaFileType? Type => MediaFileType.Image;

        public string ContentType
        {
            get
            {
                switch (Extension.ToLowerInvariant())
                {
                    case ".png": return "image/png";
                    case ".jpg":
                    case ".jpeg": return "image/jpeg";
                    default: return "application/octet-stream";
                }
            }
        }

        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(_Path));

        public void Dispose()
        {
        }
    }
}
