// Stand-in for NativeMedia's SaveMediaPermission (Xamarin.MediaGallery): the permission to save photos into the
// gallery, asked for as Xamarin.Essentials' storage-write permission.
using Xamarin.Essentials;

namespace NativeMedia
{
    public class SaveMediaPermission : Permissions.StorageWrite
    {
    }
}
