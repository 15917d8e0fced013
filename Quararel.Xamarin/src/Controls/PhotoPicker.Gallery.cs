/*
 * Lets the user pick images from the device gallery and hands the results to
 * ProcessFilesFromGallery, reporting any failure through ErrorMessage. Multi-photo picking on iOS
 * older than 14 takes a separate path, while every other case builds a MediaPickRequest for
 * MediaGallery. OldIosPhoto adapts a Plugin.Media file to IMediaFile, and IsBusyDisposable toggles
 * a busy flag across a using block.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NativeMedia;
using Quararel.Xamarin.Resources;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Quararel.Xamarin.Controls
{
    /// <summary>
    /// Provides ability to capture photos with the camera.
    /// </summary>
    public partial class PhotoPicker : PrimaryControlBase
    {
        private async Task UseGallery()
        {
            // The limit applies only in multi-photo mode: with MaxImageCount 5 and five images
            // already held, the message is set and the method returns before the busy state is
            // entered.
            if(UseMultiplePhotos && ImageSources.Count >= MaxImageCount)
            {
                ErrorMessage = $"{AppResources.ErrMsgMaxNumberImages} ({MaxImageCount}) {AppResources.ErrMsgMaxImagesAlreadySelected}";
                return;
            }

            using(ShowBusyWhileExecuting())
            {
                ErrorMessage = string.Empty;
                _CurrentlySelectedImage = null;
                // Version 13.7 compares below 14.0 and takes the old path; 14.0 itself does not.
                if(UseMultiplePhotos && DeviceInfo.Platform == DevicePlatform.iOS && DeviceInfo.Version < new Version(14, 0))
                {
                    await this.PickMultipleFromGalleryOnOldIos();
                }
                else
                {
                    var mediaRequest = new MediaPickRequest(MaxImageCount, MediaFileType.Image)
                    {
                        PresentationSourceBounds = System.Drawing.Rectangle.Empty,
                        Title = "Select one or more photos"
                    };
                    // Single-photo mode replaces the request with one capped at a single image.
                    if(!UseMultiplePhotos)
                    {
                        mediaRequest = new MediaPickRequest(1, MediaFileType.Image)
                        {
                            PresentationSourceBounds = System.Drawing.Rectangle.Empty,
                            Title = "Select a photo"
                        };
                    }

                    IMediaFile[] files = null;
                    try
                    {
                        // If the picker or its Files is null, files stays null and is still passed
                        // on for processing.
                        files = (await MediaGallery.PickAsync(mediaRequest, new CancellationToken()))?.Files?.ToArray();

                        await ProcessFilesFromGallery(files);
                    }
                    catch (Exception e)
                    {
                        // Failures from both picking and processing end up here as the shown
                        // error.
                        ErrorMessage = e.Message;
                    }
                }
            }
        }

        /// <summary>
        /// The content type is always reported as JPEG, whatever the path's extension.
        /// </summary>
        private class OldIosPhoto : IMediaFile, IDisposable
        {
            private readonly Plugin.Media.Abstractions.MediaFile _OldMediaFile;

            public OldIosPhoto(Plugin.Media.Abstractions.MediaFile oldMediaFile)
            {
                if(oldMediaFile == null)
                {
                    throw new ArgumentNullException(nameof(oldMediaFile));
                }

                _OldMediaFile = oldMediaFile;
            }

            /// <summary>
            /// A path such as "/tmp/IMG_1.jpg" gives "IMG_1" here and ".jpg" below.
            /// </summary>
            public string NameWithoutExtension => System.IO.Path.GetFileNameWithoutExtension(_OldMediaFile.Path);

            public string Extension => System.IO.Path.GetExtension(_OldMediaFile.Path);

            public string ContentType => "image/jpeg";

            public MediaFileType? Type => MediaFileType.Image;

            public void Dispose()
            {
                _OldMediaFile?.Dispose();
            }

            public Task<Stream> OpenReadAsync()
            {
                // The stream is obtained synchronously and wrapped in an already completed task.
                return Task.FromResult(_OldMediaFile.GetStream());
            }
        }

        private class IsBusyDisposable : IDisposable
        {
            private readonly Action<bool> _BusySetter;

            public IsBusyDisposable(Action<bool> busySetter)
            {
                _BusySetter = busySetter;
                // Busy is set true as soon as the object is constructed, and set false again only
                // on Dispose.
                _BusySetter.Invoke(true);
            }

            public void Dispose()
            {
                _BusySetter.Invoke(false);
            }
        }
    }
}
