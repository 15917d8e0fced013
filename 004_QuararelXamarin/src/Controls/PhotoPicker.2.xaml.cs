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
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhotoPicker : PrimaryControlBase
    {
        public ImageSource ImageSource { get; set; }
        public ObservableCollection<ImageSource> ImageSources { get; set; }
        public int LongEdgeSize { get; set; }
        public int ShortEdgeSize { get; set; }
        public byte[] ImageBytes { get; set; }
        public Collection<byte[]> ImagesBytes { get; set; }
        public bool UseMultiplePhotos { get; set; }
        public bool DisplaySelectedPhotos { get; set; }
        public int MaxImageCount { get; set; }
        public string OriginalPhotoAlbumName { get; set; }
        public FlexDirection ButtonLayoutDirection { get; set; }
        public FlexJustify JustifyButtons { get; set; }
        public Func<Task<bool>> ConfirmDeletePhotoFunc { get; set; }
        public bool IsCameraButtonShown { get; set; }
        public bool IsGalleryButtonShown { get; set; }
        public bool ShowDescriptionInEditor { get; set; }
        public string DescriptionFromEditor { get; set; }
        public int DescriptionMaxLength { get; set; }
        public int SelectedPhotoIndex { get; set; }
        public bool AutoCropSinglePhoto { get; set; }
        public bool SaveCameraImagesToGallery { get; set; }

        public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create(nameof(ImageSource), typeof(ImageSource), typeof(PhotoPicker), null, BindingMode.TwoWay);
        public static readonly BindableProperty ImageSourcesProperty = BindableProperty.Create(nameof(ImageSources), typeof(ObservableCollection<ImageSource>), typeof(PhotoPicker), null, BindingMode.TwoWay);
        /// <summary>
        /// Default target edges are 600 for the long edge and 540 for the short edge, in the units
        /// used by the resizing code.
        /// </summary>
        public static readonly BindableProperty LongEdgeSizeProperty = BindableProperty.Create(nameof(LongEdgeSize), typeof(int), typeof(PhotoPicker), 600, BindingMode.TwoWay);
        public static readonly BindableProperty ShortEdgeSizeProperty = BindableProperty.Create(nameof(ShortEdgeSize), typeof(int), typeof(PhotoPicker), 540, BindingMode.TwoWay);
        public static readonly BindableProperty ImageBytesProperty = BindableProperty.Create(nameof(ImageBytes), typeof(byte[]), typeof(PhotoPicker), null, BindingMode.TwoWay, propertyChanged: ImageBytesPropertyChanged);
        public static readonly BindableProperty ImagesBytesProperty = BindableProperty.Create(nameof(ImagesBytes), typeof(Collection<byte[]>), typeof(PhotoPicker), null, BindingMode.TwoWay, propertyChanged: ImagesBytesPropertyChanged);
        public static readonly BindableProperty UseMultiplePhotosProperty = BindableProperty.Create(nameof(UseMultiplePhotos), typeof(bool), typeof(PhotoPicker), false, BindingMode.OneWay, propertyChanged: UseMultiplePhotosPropertyChanged);
        public static readonly BindableProperty DisplaySelectedPhotosProperty = BindableProperty.Create(nameof(DisplaySelectedPhotos), typeof(bool), typeof(PhotoPicker), true, BindingMode.OneWay, propertyChanged: DisplaySelectedPhotosPropertyChanged);
        /// <summary>
        /// The default of 6 applies to both the pre-check and the size of the pick request.
        /// </summary>
        public static readonly BindableProperty MaxImageCountProperty = BindableProperty.Create(nameof(MaxImageCount), typeof(int), typeof(PhotoPicker), 6, BindingMode.OneWay);
        public static readonly BindableProperty OriginalPhotoAlbumNameProperty = BindableProperty.Create(nameof(OriginalPhotoAlbumName), typeof(string), typeof(PhotoPicker), null, BindingMode.OneWay);
        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(PhotoPicker), false, BindingMode.OneWay);
        /// <summary>
        /// The default here is null even though the property type is bool; the same pattern appears
        /// on the other null-default value-type properties below.
        /// </summary>
        public static readonly BindableProperty ShowSingleImageProperty = BindableProperty.Create(nameof(ShowSingleImage), typeof(bool), typeof(PhotoPicker), null, BindingMode.OneWay);
        public static readonly BindableProperty ShowMultipleImagesProperty = BindableProperty.Create(nameof(ShowMultipleImages), typeof(bool), typeof(PhotoPicker), null, BindingMode.OneWay);
        public static readonly BindableProperty ButtonLayoutDirectionProperty = BindableProperty.Create(nameof(ButtonLayoutDirection), typeof(FlexDirection), typeof(PhotoPicker), FlexDirection.Column, BindingMode.OneWay);
        public static readonly BindableProperty JustifyButtonsProperty = BindableProperty.Create(nameof(JustifyButtons), typeof(FlexJustify), typeof(PhotoPicker), FlexJustify.Start, BindingMode.OneWay);
        public static readonly BindableProperty ConfirmDeletePhotoFuncProperty = BindableProperty.Create(nameof(ConfirmDeletePhotoFunc), typeof(Func<Task<bool>>), typeof(PhotoPicker), null, BindingMode.OneWay);
        public static readonly BindableProperty IsCameraButtonShownProperty = BindableProperty.Create(nameof(IsCameraButtonShown), typeof(bool), typeof(PhotoPicker), true, BindingMode.OneWay);
        public static readonly BindableProperty IsGalleryButtonShownProperty = BindableProperty.Create(nameof(IsGalleryButtonShown), typeof(bool), typeof(PhotoPicker), true, BindingMode.OneWay);
        public static readonly BindableProperty ShowDescriptionInEditorProperty = BindableProperty.Create(nameof(ShowDescriptionInEditor), typeof(bool), typeof(PhotoPicker), false, BindingMode.OneWay, propertyChanged: ShowDescriptionInEditorPropertyChanged);
        public static readonly BindableProperty DescriptionFromEditorProperty = BindableProperty.Create(nameof(DescriptionFromEditor), typeof(string), typeof(PhotoPicker), null, BindingMode.OneWay);
        /// <summary>
        /// int.MaxValue is the default, so description length is effectively unlimited unless the
        /// host sets it.
        /// </summary>
        public static readonly BindableProperty DescriptionMaxLengthProperty = BindableProperty.Create(nameof(DescriptionMaxLength), typeof(int), typeof(PhotoPicker), int.MaxValue, BindingMode.OneWay);
        public static readonly BindableProperty SelectedPhotoIndexProperty = BindableProperty.Create(nameof(SelectedPhotoIndex), typeof(int), typeof(PhotoPicker), null, BindingMode.OneWay);
        public static readonly BindableProperty AutoCropSinglePhotoProperty = BindableProperty.Create(nameof(AutoCropSinglePhoto), typeof(bool), typeof(PhotoPicker), null, BindingMode.OneWay);
        public static readonly BindableProperty SaveCameraImagesToGalleryProperty = BindableProperty.Create(nameof(SaveCameraImagesToGallery), typeof(bool), typeof(PhotoPicker), true, BindingMode.OneWay);

        public PhotoPicker() : base()
        {
            InitializeComponent();
        }

        private async Task ExecuteTakePhotoCommand()
        {
            // The limit is checked before the busy state is set, so a full collection gives an
            // error without flashing the busy indicator. It is only enforced in multiple mode, and
            // ImageSources must be non-null here or this throws.
            if(UseMultiplePhotos && ImageSources.Count >= MaxImageCount)
            {
                ErrorMessage = $"{AppResources.ErrMsgMaxNumberImages} ({MaxImageCount}) {AppResources.ErrMsgMaxImagesAlreadySelected}";
                return;
            }

            // Busy is set true on entry and false on dispose, so it is cleared even when picking
            // throws or returns early.
            using(ShowBusyWhileExecuting())
            {
                // The previous error and current selection are cleared only after the count check
                // passes, so a limit error stays visible.
                ErrorMessage = string.Empty;
                _CurrentlySelectedImage = null;
                // Multiple selection on iOS before 14.0 is routed to a separate path built on
                // Plugin.Media files wrapped as IMediaFile; every other platform and version uses
                // MediaGallery.
                if(UseMultiplePhotos && DeviceInfo.Platform == DevicePlatform.iOS && DeviceInfo.Version < new Version(14, 0))
                {
                    await this.PickMultipleFromGalleryOnOldIos();
                }
                else
                {
                    // The request asks for up to MaxImageCount files, not the remaining free
                    // slots. For example, with MaxImageCount 6 and 4 photos already held, the
                    // picker still allows 6.
                    var mediaRequest = new MediaPickRequest(MaxImageCount, MediaFileType.Image)
                    {
                        PresentationSourceBounds = System.Drawing.Rectangle.Empty,
                        Title = "Select one or more photos"
                    };
                    // Single mode replaces the request with one limited to a single image, so
                    // MaxImageCount has no effect there.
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
                        // The token is never cancelled, so the pick runs until the user finishes
                        // or dismisses the picker. A dismissed picker or empty result can give
                        // null, and that null reaches ProcessFilesFromGallery.
                        files = (await MediaGallery.PickAsync(mediaRequest, new CancellationToken()))?.Files?.ToArray();

                        await ProcessFilesFromGallery(files);
                    }
                    catch (Exception e)
                    {
                        // Any failure while picking or processing is shown as the control's error
                        // message instead of propagating; files handled before the failure are not
                        // rolled back here.
                        ErrorMessage = e.Message;
                    }
                }
            }
        }

        /// <summary>
        /// Adapts a Plugin.Media file to IMediaFile so the photos picked on old iOS can share one
        /// processing path. ContentType and Type are always reported as a JPEG image whatever the
        /// file holds.
        /// </summary>
        private class OldIosPhoto : IMediaFile, IDisposable
        {
            private readonly Plugin.Media.Abstractions.MediaFile _OldMediaFile;

            public OldIosPhoto(Plugin.Media.Abstractions.MediaFile oldMediaFile)
            {
                // A null file is rejected at construction, so the members below can use
                // _OldMediaFile without checks.
                if(oldMediaFile == null)
                {
                    throw new ArgumentNullException(nameof(oldMediaFile));
                }

                _OldMediaFile = oldMediaFile;
            }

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
                // The stream comes back already completed; nothing here awaits I/O.
                return Task.FromResult(_OldMediaFile.GetStream());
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
