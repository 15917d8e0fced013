using Plugin.Media;
using Plugin.Media.Abstractions;
using AppResources = Quararel.Maui.Resources.LocalizationResources.AppResources;

namespace Quararel.Maui.Controls
{
    // The multi-photo pick for old iOS and the scoped busy flag of the Xamarin.Forms PhotoPicker,
    // brought over to MAUI; the MAUI control crops and edits Plugin.Media files directly.
    public partial class PhotoPicker
    {
        private async Task PickMultipleFromGalleryOnOldIos()
        {
            try
            {
                if (CrossMedia.Current.IsPickPhotoSupported == false)
                {
                    ErrorMessage = AppResources.ErrPhotoPermissionNotGranted ?? "";
                    // IsBusy is cleared directly here, unlike the other paths, which rely on the
                    // disposable from ShowBusyWhileExecuting.
                    IsBusy = false;
                    return;
                }

                ErrorMessage = string.Empty;

                PickMediaOptions options = new PickMediaOptions()
                {
                    PhotoSize = PhotoSize.Medium,
                    ModalPresentationStyle = MediaPickerModalPresentationStyle.FullScreen
                };

                // When the collection is already full this is zero or negative and is passed to
                // the picker and its title unchanged.
                int selectCount = MaxImageCount - ImageSources.Count;

                MultiPickerOptions multiOptions = new MultiPickerOptions()
                {
                    MaximumImagesCount = selectCount,
                    AlbumSelectTitle = AppResources.ErrAlbumSelectPick + " " + string.Format("{0} ", selectCount)  + AppResources.ErrAlbumSelectPhoto
                };

                var files = await CrossMedia.Current.PickPhotosAsync(options, multiOptions);

                if (files == null || files.Count <= 0)
                {
                    ErrorMessage = AppResources.ErrorNoPhotoReturn ?? "";
                    return;
                }

                // A single photo with auto crop off goes to the editor; two or more are always
                // auto cropped, since the editor handles one image at a time.
                if (files.Count == 1 && AutoCropSinglePhoto == false) // don't need to auto crop, take user to editor
                {
                    await StartPhotoEditor(files[0]);
                    return;
                }

                // multiple photos
                List<byte[]> bytesList = new List<byte[]>();
                foreach (var file in files)
                {
                    // The check counts photos already queued in this pass, so at most
                    // MaxImageCount photos exist after adding, and extra picks are dropped.
                    if (ImageSources.Count + bytesList.Count >= MaxImageCount)
                    {
                        break;
                    }

                    var cropped = await AutoCropPhoto(file);

                    bytesList.Add(cropped);
                }
                if (bytesList.Any())
                {
                    AddToImagesBytes(bytesList);
                }

            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
            }
        }

        /// <summary>
        /// Scoped busy flag: it sets true on creation and false on Dispose, meant for a using
        /// block. Nested scopes do not count, so the inner Dispose clears busy while the outer
        /// scope is still running.
        /// </summary>
        private class IsBusyDisposable : IDisposable
        {
            private readonly Action<bool> _BusySetter;

            public IsBusyDisposable(Action<bool> busySetter)
            {
                _BusySetter = busySetter;
                _BusySetter.Invoke(true);
            }

            public void Dispose()
            {
                _BusySetter.Invoke(false);
            }
        }
    }
}
