/*
 * Lets the user take a photo with the camera or pick photos from the gallery, then either
 * auto-crops them with SkiaSharp to LongEdgeSize by ShortEdgeSize as JPEG bytes or opens a shared
 * ImageEditorPage so the user can edit them by hand. In single mode the result goes into
 * ImageBytes, which drives ImageSource. In multiple mode it goes into ImagesBytes, from which
 * ImageSources is rebuilt in the same order on the main thread. DeletePhoto and PhotoSelected rely
 * on that order to map a tapped thumbnail back to its bytes. Editor results come back through the
 * ImageEditorSave event, and _CurrentlySelectedImage decides whether a result adds a new photo or
 * replaces an existing one.
 */
using NativeMedia;
using Plugin.Media;
using Plugin.Media.Abstractions;
using SkiaSharp;
using Quararel.Xamarin.Extensions;
using Quararel.Xamarin.Pages;
using Quararel.Xamarin.Resources;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Quararel.Xamarin.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhotoPicker : PrimaryControlBase
    {
        /// <summary>
        /// One editor page is built in the constructor and reused for every edit. Its ImageSource
        /// is swapped before each push, and its save event is wired once.
        /// </summary>
        private readonly ImageEditorPage _EditorPage;
        /// <summary>
        /// When this is null, the next editor save adds a new photo. When it is set, the save
        /// replaces the bytes at this source's index in ImageSources. PhotoSelected sets it, and
        /// UseCamera and the save handler reset it.
        /// </summary>
        private ImageSource _CurrentlySelectedImage;

        public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create(nameof(ImageSource), typeof(ImageSource), typeof(PhotoPicker), null);
        public ImageSource ImageSource { get { return (ImageSource)GetValue(ImageSourceProperty); } set { SetValue(ImageSourceProperty, value); } }

        public static readonly BindableProperty ImageSourcesProperty = BindableProperty.Create(nameof(ImageSources), typeof(ObservableCollection<ImageSource>), typeof(PhotoPicker), null);
        public ObservableCollection<ImageSource> ImageSources { get { return (ObservableCollection<ImageSource>)GetValue(ImageSourcesProperty); } set { SetValue(ImageSourcesProperty, value); } }

        public static readonly BindableProperty LongEdgeSizeProperty = BindableProperty.Create(nameof(LongEdgeSize), typeof(int), typeof(PhotoPicker));
        public int LongEdgeSize { get { return (int)GetValue(LongEdgeSizeProperty); } set { SetValue(LongEdgeSizeProperty, value); } }

        public static readonly BindableProperty ShortEdgeSizeProperty = BindableProperty.Create(nameof(ShortEdgeSize), typeof(int), typeof(PhotoPicker));
        public int ShortEdgeSize { get { return (int)GetValue(ShortEdgeSizeProperty); } set { SetValue(ShortEdgeSizeProperty, value); } }

        /// <summary>
        /// Setting ImageBytes rebuilds ImageSource through the callback below, and null clears the
        /// preview.
        /// </summary>
        public static readonly BindableProperty ImageBytesProperty = BindableProperty.Create(nameof(ImageBytes), typeof(byte[]), typeof(PhotoPicker), null, propertyChanged: ImageBytesPropertyChanged);
        private static void ImageBytesPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var obj = (PhotoPicker)bindable;
            if (newValue == null)
            {
                obj.ImageSource = null;
            }
            else
            {
                var bytes = ((byte[])newValue);
                // A new MemoryStream is returned on every call of the factory, so each reload
                // reads the bytes from position zero.
                obj.ImageSource = ImageSource.FromStream(() => new MemoryStream(bytes));
            }
        }
        public byte[] ImageBytes { get { return (byte[])GetValue(ImageBytesProperty); } set { SetValue(ImageBytesProperty, value); } }

        public static readonly BindableProperty ImagesBytesProperty = BindableProperty.Create(nameof(ImagesBytes), typeof(Collection<byte[]>), typeof(PhotoPicker), null, propertyChanged: ImagesBytesPropertyChanged);
        /// <summary>
        /// Only an ObservableCollection raises change events, so handlers are moved only for that
        /// type; a plain Collection is shown once here and afterwards only through this control's
        /// own explicit rebuilds.
        /// </summary>
        private static void ImagesBytesPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var obj = (PhotoPicker)bindable;

            // The handler is detached from the old collection so that edits to a collection no
            // longer bound here stop rebuilding this control's thumbnails.
            if (oldValue is ObservableCollection<byte[]> has)
            {
                has.CollectionChanged -= obj.ImagesBytes_CollectionChanged;
            }

            if (newValue is ObservableCollection<byte[]> does)
            {
                does.CollectionChanged += obj.ImagesBytes_CollectionChanged;
            }

            // The rebuild runs for any new value, including null, which clears ImageSources.
            obj.UpdateImageSources();
        }
        public System.Collections.ObjectModel.Collection<byte[]> ImagesBytes { get { return (Collection<byte[]>)GetValue(ImagesBytesProperty); } set { SetValue(ImagesBytesProperty, value); } }

        /// <summary>
        /// Changing either mode flag recomputes ShowSingleImage and ShowMultipleImages.
        /// </summary>
        public static readonly BindableProperty UseMultiplePhotosProperty = BindableProperty.Create(nameof(UseMultiplePhotos), typeof(bool), typeof(PhotoPicker), false, propertyChanged: UseMultiplePhotosPropertyChanged);
        private static void UseMultiplePhotosPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var obj = (PhotoPicker)bindable;
            obj.SetShowFlags();
        }
        public bool UseMultiplePhotos { get { return (bool)GetValue(UseMultiplePhotosProperty); } set { SetValue(UseMultiplePhotosProperty, value); } }

        public static readonly BindableProperty DisplaySelectedPhotosProperty = BindableProperty.Create(nameof(DisplaySelectedPhotos), typeof(bool), typeof(PhotoPicker), true, propertyChanged: DisplaySelectedPhotosPropertyChanged) ;
        private static void DisplaySelectedPhotosPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var obj = (PhotoPicker)bindable;
            obj.SetShowFlags();
        }
        public bool DisplaySelectedPhotos { get { return (bool)GetValue(DisplaySelectedPhotosProperty); } set { SetValue(DisplaySelectedPhotosProperty, value); } }

        /// <summary>
        /// This is the cap on photos held in multiple mode, 20 by default. The camera checks it
        /// against the current count, and the gallery paths use it to limit how many files are
        /// added.
        /// </summary>
        public static readonly BindableProperty MaxImageCountProperty = BindableProperty.Create(nameof(MaxImageCount), typeof(int), typeof(PhotoPicker), 20);
        public int MaxImageCount { get { return (int)GetValue(MaxImageCountProperty); } set { SetValue(MaxImageCountProperty, value); } }

        public static readonly BindableProperty OriginalPhotoAlbumNameProperty = BindableProperty.Create(nameof(OriginalPhotoAlbumName), typeof(string), typeof(PhotoPicker), "XFImageloading");
        public string OriginalPhotoAlbumName { get { return (string)GetValue(OriginalPhotoAlbumNameProperty); } set { SetValue(OriginalPhotoAlbumNameProperty, value); } }

        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(PhotoPicker), false);
        /// <summary>
        /// IsBusy is written only from inside this control, through ShowBusyWhileExecuting and the
        /// old iOS path.
        /// </summary>
        public bool IsBusy { get { return (bool)GetValue(IsBusyProperty); } private set { SetValue(IsBusyProperty, value); } }

        public static readonly BindableProperty ShowSingleImageProperty = BindableProperty.Create(nameof(ShowSingleImage), typeof(bool), typeof(PhotoPicker), false);
        public bool ShowSingleImage { get { return (bool)GetValue(ShowSingleImageProperty); } private set { SetValue(ShowSingleImageProperty, value); } }

        public static readonly BindableProperty ShowMultipleImagesProperty = BindableProperty.Create(nameof(ShowMultipleImages), typeof(bool), typeof(PhotoPicker), false);
        public bool ShowMultipleImages { get { return (bool)GetValue(ShowMultipleImagesProperty); } private set { SetValue(ShowMultipleImagesProperty, value); } }

        public IAsyncCommand<ImageSource> DeletePhotoCommand { get; }
        public IAsyncCommand<ImageSource> PhotoSelectedCommand { get; }
        public IAsyncCommand UseCameraCommand { get; }
        public IAsyncCommand UseGalleryCommand { get; }

        public static readonly BindableProperty ButtonLayoutDirectionProperty = BindableProperty.Create(nameof(ButtonLayoutDirection), typeof(FlexDirection), typeof(PhotoPicker), FlexDirection.Row);
        public FlexDirection ButtonLayoutDirection { get { return (FlexDirection)GetValue(ButtonLayoutDirectionProperty); } set { SetValue(ButtonLayoutDirectionProperty, value); } }

        public static readonly BindableProperty JustifyButtonsProperty = BindableProperty.Create(nameof(JustifyButtons), typeof(FlexJustify), typeof(PhotoPicker), FlexJustify.Start);
        public FlexJustify JustifyButtons { get { return (FlexJustify)GetValue(JustifyButtonsProperty); } set { SetValue(JustifyButtonsProperty, value); } }

/// <summary>
/// When this is null, a photo is deleted without asking. Otherwise the delete goes ahead only if
/// the returned task yields true.
/// </summary>
public static readonly BindableProperty ConfirmDeletePhotoFuncProperty = BindableProperty.Create(propertyName: nameof(ConfirmDeletePhotoFunc), returnType: typeof(Func<Task<bool>>), declaringType: typeof(PhotoPicker), null);
        public Func<Task<bool>> ConfirmDeletePhotoFunc { get { return (Func<Task<bool>>)GetValue(ConfirmDeletePhotoFuncProperty); } set { SetValue(ConfirmDeletePhotoFuncProperty, value); } }

        public static readonly BindableProperty IsCameraButtonShownProperty = BindableProperty.Create(nameof(IsCameraButtonShown), typeof(bool), typeof(PhotoPicker), true);
        public bool IsCameraButtonShown { get { return (bool)GetValue(IsCameraButtonShownProperty); } set { SetValue(IsCameraButtonShownProperty, value); } }

        public static readonly BindableProperty IsGalleryButtonShownProperty = BindableProperty.Create(nameof(IsGalleryButtonShown), typeof(bool), typeof(PhotoPicker), true);
        public bool IsGalleryButtonShown { get { return (bool)GetValue(IsGalleryButtonShownProperty); } set { SetValue(IsGalleryButtonShownProperty, value); } }

        public static readonly BindableProperty ShowDescriptionInEditorProperty = BindableProperty.Create(nameof(ShowDescriptionInEditor), typeof(bool), typeof(PhotoPicker), false, propertyChanged: ShowDescriptionInEditorPropertyChanged);
        private static void ShowDescriptionInEditorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is PhotoPicker obj)
            {
                obj.SetupDescriptionBinding();
            }
        }
        public bool ShowDescriptionInEditor { get { return (bool)GetValue(ShowDescriptionInEditorProperty); } set { SetValue(ShowDescriptionInEditorProperty, value); } }

        public static readonly BindableProperty DescriptionFromEditorProperty = BindableProperty.Create(nameof(DescriptionFromEditor), typeof(string), typeof(PhotoPicker), null);
        public string DescriptionFromEditor { get { return (string)GetValue(DescriptionFromEditorProperty); } set { SetValue(DescriptionFromEditorProperty, value); } }

        public static readonly BindableProperty DescriptionMaxLengthProperty = BindableProperty.Create(nameof(DescriptionMaxLength), typeof(int), typeof(PhotoPicker), 0);
        public int DescriptionMaxLength { get { return (int)GetValue(DescriptionMaxLengthProperty); } set { SetValue(DescriptionMaxLengthProperty, value); } }

        /// <summary>
        /// OneWayToSource pushes the index of the photo opened for editing out to the bound source.
        /// This control never reads it back.
        /// </summary>
        public static readonly BindableProperty SelectedPhotoIndexProperty = BindableProperty.Create(nameof(SelectedPhotoIndex), typeof(int), typeof(PhotoPicker), default(int), defaultBindingMode: BindingMode.OneWayToSource);
        public int SelectedPhotoIndex { get { return (int)GetValue(SelectedPhotoIndexProperty); } set { SetValue(SelectedPhotoIndexProperty, value); } }

        /// <summary>
        /// When true, the camera and gallery paths store cropped bytes directly. When false, a
        /// single photo is sent to the editor instead.
        /// </summary>
        public static readonly BindableProperty AutoCropSinglePhotoProperty = BindableProperty.Create(nameof(AutoCropSinglePhoto), typeof(bool), typeof(PhotoPicker), true);
        public bool AutoCropSinglePhoto { get { return (bool)GetValue(AutoCropSinglePhotoProperty); } set { SetValue(AutoCropSinglePhotoProperty, value); } }

        /// <summary>
        /// When true, each camera photo is also saved to the device gallery, but only if the
        /// save-media permission is granted. A denial does not stop the capture from being used.
        /// </summary>
        public static readonly BindableProperty SaveCameraImagesToGalleryProperty = BindableProperty.Create(propertyName: nameof(SaveCameraImagesToGallery), returnType: typeof(bool), declaringType: typeof(PhotoPicker), defaultValue: false);
        public bool SaveCameraImagesToGallery { get { return (bool)GetValue(SaveCameraImagesToGalleryProperty); } set { SetValue(SaveCameraImagesToGalleryProperty, value); } }

        public PhotoPicker()
        {
            // The collection exists before InitializeComponent, so it is already in place when the
            // control's XAML loads.
            ImageSources = new ObservableCollection<ImageSource>();

            DeletePhotoCommand = new AsyncCommand<ImageSource>(DeletePhoto);
            PhotoSelectedCommand = new AsyncCommand<ImageSource>(PhotoSelected);
            // With multiple executions turned off, the camera and gallery commands cannot start a
            // second run while one is still awaiting the picker or camera.
            UseCameraCommand = new AsyncCommand(UseCamera, allowsMultipleExecutions: false);
            UseGalleryCommand = new AsyncCommand(UseGallery, allowsMultipleExecutions: false);

            InitializeComponent();

            // The editor page is created after InitializeComponent, and before any command can
            // run.
            _EditorPage = CreateEditorPage();

            // Property-changed callbacks fire only on change, so the defaults (UseMultiplePhotos
            // false, DisplaySelectedPhotos true) are applied here. That gives ShowSingleImage true
            // and ShowMultipleImages false.
            SetShowFlags();
        }

        /// <summary>
        /// The editor's description visibility and length limit follow this control's properties
        /// through bindings. The description text itself is bound separately, in
        /// SetupDescriptionBinding.
        /// </summary>
        private ImageEditorPage CreateEditorPage()
        {
            var result = new ImageEditorPage();
            result.ImageEditorSave += EditorPage_ImageEditorSave;

            result.SetBinding(ImageEditorPage.ShowDescriptionProperty, new Binding(nameof(ShowDescriptionInEditor), source: this));
            result.SetBinding(ImageEditorPage.DescriptionMaxLengthProperty, new Binding(nameof(DescriptionMaxLength), source: this));

            return result;
        }

        /// <summary>
        /// The tapped source is located in ImageSources, and the bytes at the same index in
        /// ImagesBytes are removed. This works because UpdateImageSources builds the two lists in
        /// the same order.
        /// </summary>
        private async Task DeletePhoto(ImageSource imageSource)
        {
            if (imageSource == null)
            {
                return;
            }

            if (ConfirmDeletePhotoFunc != null)
            {
                if (!await ConfirmDeletePhotoFunc())
                {
                    return;
                }
            }

            // A source that is no longer listed gives -1, so nothing is removed. The same happens
            // when ImagesBytes is shorter than the index.
            int indexOfPhoto = ImageSources.IndexOf(imageSource);

            if (indexOfPhoto >= 0 && ImagesBytes.Count > indexOfPhoto) 
            {
                ImagesBytes.RemoveAt(indexOfPhoto);
                // The explicit rebuild covers a plain Collection, which raises no events. An
                // ObservableCollection is also rebuilt through ImagesBytes_CollectionChanged.
                UpdateImageSources();
            }
        }

        /// <summary>
        /// Opens the editor on the bytes behind a tapped thumbnail. The tapped source is kept, so
        /// that the save handler replaces that photo rather than adding a new one.
        /// </summary>
        private async Task PhotoSelected(ImageSource imageSource)
        {
            if (imageSource == null)
            {
                return;
            }
            _CurrentlySelectedImage = imageSource;
            int photoIndex = ImageSources.IndexOf(_CurrentlySelectedImage);
            // A source not found in ImageSources gives -1 here, so the editor is not opened.
            if (photoIndex < 0)
            {
                _CurrentlySelectedImage = null;
                return;
            }
            // This is set only after the index is known to be valid. For example, tapping the
            // third thumbnail sets it to 2 and opens ImagesBytes[2].
            SelectedPhotoIndex = photoIndex;
            var bytes = ImagesBytes[photoIndex];
            var imageToEdit = ImageSource.FromStream(() => new MemoryStream(bytes));
            try
            {
                await StartPhotoEditor(imageToEdit);
            }
            catch (Exception ex)
            {
                // The selection is cleared on failure, such as a denied write permission, so a
                // later editor save adds a photo rather than replacing this one.
                ErrorMessage = ex.Message;
                _CurrentlySelectedImage = null;
            }
        }

        /// <summary>
        /// Captures one photo. Each early exit leaves a message in ErrorMessage, and the busy scope
        /// covers the whole capture.
        /// </summary>
        private async Task UseCamera()
        {
            // The cap applies only in multiple mode. With MaxImageCount 20 and 20 thumbnails
            // shown, the message reads ErrMsgMaxNumberImages, then " (20) ", then
            // ErrMsgMaxImagesAlreadySelected.
            if (UseMultiplePhotos && ImageSources.Count >= MaxImageCount)
            {
                ErrorMessage = AppResources.ErrMsgMaxNumberImages + " ("+ string.Format("{0}) ", MaxImageCount) + AppResources.ErrMsgMaxImagesAlreadySelected ;
                return;
            }

            using (ShowBusyWhileExecuting())
            {
                ErrorMessage = string.Empty;
                // Clearing the selection makes an editor save from this capture add a new photo
                // instead of replacing one.
                _CurrentlySelectedImage = null;
                                
                try
                {
                    if (!MediaGallery.CheckCapturePhotoSupport())
                    {
                        ErrorMessage = AppResources.ErrCameraPermissionNotGranted;
                        return;
                    }
                    
                    var status = await Permissions.RequestAsync<Permissions.Camera>();
                    
                    if (status != PermissionStatus.Granted)
                    {
                        ErrorMessage = AppResources.ErrCameraPermissionRequired;
                        return;
                    }

                    // The captured file is disposed when this block ends. This is fine for the
                    // editor path, because StartPhotoEditor copies the image into a byte array
                    // before it returns.
                    using (var photo = await MediaGallery.CapturePhotoAsync())
                    {
                        if (photo == null)
                        {
                            ErrorMessage = AppResources.ErrCameraNotFound;
                            return;
                        }
                        if (SaveCameraImagesToGallery)
                        {
                            var writeStatus = await Permissions.RequestAsync<SaveMediaPermission>();
                            if (writeStatus == PermissionStatus.Granted)
                            {
                                var photoStream = await photo.OpenReadAsync();
                                // A new GUID file name is used for each saved copy, so repeated
                                // captures do not overwrite one another in the gallery.
                                await MediaGallery.SaveAsync(MediaFileType.Image, photoStream, $"{Guid.NewGuid()}.jpg");
                            }
                        }

                        // With auto-crop off, the photo goes to the editor in both single and
                        // multiple mode, and the result arrives later through
                        // EditorPage_ImageEditorSave.
                        if (AutoCropSinglePhoto == false)
                        {
                            await StartPhotoEditor(photo);
                            return;
                        }

                        // The cropped bytes go to ImagesBytes in multiple mode, or replace
                        // ImageBytes in single mode.
                        var croppedBytes = await AutoCropPhoto(photo);

                        if (UseMultiplePhotos == true)
                        {
                            AddToImagesBytes(croppedBytes);
                        }
                        else
                        {
                            ImageBytes = croppedBytes;
                        }
                    }
                    
                }
                catch (Exception ex)
                {
                    ErrorMessage = ex.Message;                    
                }
            }
        }

        /// <summary>
        /// Picks several photos through the Plugin.Media multi-picker. Each picked file is wrapped
        /// in OldIosPhoto so that it can go through the same AutoCropPhoto and StartPhotoEditor
        /// paths as other files.
        /// </summary>
        private async Task PickMultipleFromGalleryOnOldIos()
        {
            try
            {
                if (CrossMedia.Current.IsPickPhotoSupported == false)
                {
                    ErrorMessage = AppResources.ErrPhotoPermissionNotGranted;
                    // IsBusy is cleared directly here, because this method opens no
                    // ShowBusyWhileExecuting scope of its own.
                    IsBusy = false;
                    return;
                }

                ErrorMessage = string.Empty;

                PickMediaOptions options = new PickMediaOptions()
                {
                    PhotoSize = PhotoSize.Medium,
                    ModalPresentationStyle = MediaPickerModalPresentationStyle.FullScreen
                };

                // The picker is limited to the free slots. With MaxImageCount 20 and 15 photos
                // held, selectCount is 5, and the album title shows ErrAlbumSelectPick, " 5 ",
                // then ErrAlbumSelectPhoto.
                int selectCount = MaxImageCount - ImageSources.Count;

                MultiPickerOptions multiOptions = new MultiPickerOptions()
                {
                    MaximumImagesCount = selectCount,
                    AlbumSelectTitle = AppResources.ErrAlbumSelectPick + " " + string.Format("{0} ", selectCount)  + AppResources.ErrAlbumSelectPhoto
                };

                var files = await CrossMedia.Current.PickPhotosAsync(options, multiOptions);

                if (files == null || files.Count <= 0)
                {
                    ErrorMessage = AppResources.ErrorNoPhotoReturn;
                    return;
                }

                // A single file with auto-crop off goes to the editor instead. Several files are
                // always auto-cropped.
                if (files.Count == 1 && AutoCropSinglePhoto == false) // don't need to auto crop, take user to editor
                {
                    await StartPhotoEditor(new OldIosPhoto(files[0]));
                    return;
                }

                // multiple photos
                List<byte[]> bytesList = new List<byte[]>();
                foreach (var file in files)
                {
                    // This stops once held photos plus newly cropped ones reach the cap. For
                    // example, with 15 held, MaxImageCount 20 and 7 returned, 5 are cropped and
                    // the last 2 are dropped.
                    if (ImageSources.Count + bytesList.Count >= MaxImageCount)
                    {
                        break;
                    }

                    var cropped = await AutoCropPhoto(new OldIosPhoto(file));

                    bytesList.Add(cropped);
                }
                if (bytesList.Any())
                {
                    // All cropped images are added in one batch after the loop, so ImagesBytes is
                    // not changed while files are still being decoded.
                    AddToImagesBytes(bytesList);
                }

            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
            }
        }

        /// <summary>
        /// Handles files returned by a gallery pick. It chooses between the editor, a single
        /// auto-crop or a batch of auto-crops, based on the mode and the auto-crop flag.
        /// </summary>
        private async Task ProcessFilesFromGallery(IMediaFile[] files)
        {
            if (files == null || files.Length == 0)
            {
                ErrorMessage = AppResources.ErrGalleryNothingReturn;
                return;
            }

            // This rejects the whole pick when more files come back than the cap, without counting
            // photos already held. With MaxImageCount 20, 21 files add nothing, while 5 files with
            // 18 held pass this check and are trimmed by the loop below.
            if (files.Length > MaxImageCount)
            {
                ErrorMessage = AppResources.ErrNoImageAdded + " " + MaxImageCount.ToString() + " " + AppResources.ErrNoPhotoAddedAtTime;
                return;
            }

            // In single mode only the first file is used, and any others are ignored.
            if (UseMultiplePhotos == false) // take single directly to editor
            {
                if (AutoCropSinglePhoto == false)
                {
                    await StartPhotoEditor(files[0]);
                    return;
                }
                var croppedBytes = await AutoCropPhoto(files[0]);
                ImageBytes = croppedBytes;
                return;
            }

            // In multiple mode a lone file with auto-crop off is edited by hand. Two or more files
            // are always auto-cropped.
            if (files.Length == 1 && AutoCropSinglePhoto == false)
            {
                await StartPhotoEditor(files[0]);
                return;
            }

            // multiple photos
            List<byte[]> bytesList = new List<byte[]>();
            foreach (var file in files)
            {
                // For example, with 18 photos held, MaxImageCount 20 and 5 files, only the first 2
                // files are cropped and added.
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

        /// <summary>
        /// Receives the file the editor wrote to e.Location, stores its bytes according to the mode
        /// and the current selection, then deletes the file and pops the editor.
        /// </summary>
        private void EditorPage_ImageEditorSave(object sender, ImageEditorSaveEventArgs e)
        {
            using (ShowBusyWhileExecuting())
            {
                // The existence check is done once up front. If no file was written, nothing is
                // stored, but the editor is still closed.
                bool exists = File.Exists(e.Location);

                // The description is copied explicitly on save, in addition to the two-way binding
                // set up in SetupDescriptionBinding.
                if (ShowDescriptionInEditor)
                {
                    DescriptionFromEditor = _EditorPage.Description;
                }

                if (UseMultiplePhotos == false)
                {
                    if (exists)
                    {
                        ImageBytes = File.ReadAllBytes(e.Location);
                    }
                    DeleteTemporaryFile(e.Location);
                    ClosePhotoEditor();
                    return;
                }

                // With no selection, the edited image is a new capture or pick, and it is
                // appended.
                if (exists && _CurrentlySelectedImage == null)
                {
                    AddToImagesBytes(File.ReadAllBytes(e.Location));
                }
                if (exists && _CurrentlySelectedImage != null)
                {
                    int photoIndex = ImageSources.IndexOf(_CurrentlySelectedImage);
                    // A selection means the user is editing an existing thumbnail, so its bytes
                    // are replaced in place. On an ObservableCollection this raises a Replace
                    // change, which rebuilds the thumbnails.
                    ImagesBytes[photoIndex] = File.ReadAllBytes(e.Location);
                    _CurrentlySelectedImage = null;
                }
                DeleteTemporaryFile(e.Location);
                ClosePhotoEditor();
            }
        }

        /// <summary>
        /// File.Exists returns false for a null or empty path, so those values return here without
        /// an exception.
        /// </summary>
        private void DeleteTemporaryFile(string filePath)
        {
            if (File.Exists(filePath) == false)
            {
                return;
            }

            try
            {
                File.Delete(filePath);
            }
            catch
            {
                // do nothing otherwise really, because it is saving
                // either as new in PhotoPicker or it is replacing in PhotoPicker
            }
        }

        /// <summary>
        /// Any change, whether add, remove, replace or reset, rebuilds every thumbnail from
        /// scratch.
        /// </summary>
        private void ImagesBytes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateImageSources();
        }

        /// <summary>
        /// Decodes the photo, applies its stored orientation where needed, crops and resizes it to
        /// LongEdgeSize by ShortEdgeSize, and returns it as JPEG bytes at quality 75.
        /// </summary>
        private async Task<byte[]> AutoCropPhoto(IMediaFile photo)
        {
            using(var input = await photo.OpenReadAsync())
            {
                using (var codec = SKCodec.Create(input))
                {
                    using (var originalBitmap = SKBitmap.Decode(codec))
                    {
                        // The TopLeft origin means the pixels are already stored upright, so no
                        // rotation is needed. Any other origin goes through OrientCropAndResize,
                        // which is given the codec to read that origin.
                        if(codec.EncodedOrigin == SKEncodedOrigin.TopLeft)
                        {
                            using (var finalBitmap = originalBitmap.CropAndResize(LongEdgeSize, ShortEdgeSize))
                            {
                                using(var stream = new MemoryStream())
                                {
                                    // Both branches encode the same way, so thumbnails from either
                                    // branch share format and quality.
                                    finalBitmap.Encode(SKEncodedImageFormat.Jpeg, 75).SaveTo(stream);
                                    stream.Seek(0, SeekOrigin.Begin);
                                    return stream.GetBuffer();
                                }                                
                            }                            
                        }

                        using (var finalBitmap = originalBitmap.OrientCropAndResize(codec, LongEdgeSize, ShortEdgeSize))
                        {
                            using (var stream = new MemoryStream())
                            {
                                finalBitmap.Encode(SKEncodedImageFormat.Jpeg, 75).SaveTo(stream);
                                stream.Seek(0, SeekOrigin.Begin);
                                return stream.GetBuffer();
                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// The explicit rebuild covers a plain Collection. An ObservableCollection also triggers
        /// one through ImagesBytes_CollectionChanged.
        /// </summary>
        private void AddToImagesBytes(byte[] newImage)
        {
            ImagesBytes.Add(newImage);
            UpdateImageSources();
        }
        /// <summary>
        /// On an ObservableCollection each Add raises its own change event, so the thumbnails are
        /// rebuilt once per image as well as once at the end.
        /// </summary>
        private void AddToImagesBytes(IEnumerable<byte[]> newImages)
        {
            newImages.ForEach(x => ImagesBytes.Add(x));
            UpdateImageSources();
        }

        /// <summary>
        /// Bakes the photo's stored orientation into the pixels and re-encodes it as JPEG before
        /// passing it to the editor. Any failure, including a denied write permission from the
        /// overload below, ends up in ErrorMessage.
        /// </summary>
        private async Task StartPhotoEditor(IMediaFile photo)
        {
            try
            {
                using (var input = await photo.OpenReadAsync())
                {
                    using (var codec = SKCodec.Create(input))
                    {
                        using (var originalBitmap = SKBitmap.Decode(codec))
                        {                            
                            // Orient uses the codec's encoded origin, so the editor receives an
                            // image that is already upright.
                            using (var orientedBitmap = originalBitmap.Orient(codec))
                            {                                
                                using (var encoded = orientedBitmap.Encode(SKEncodedImageFormat.Jpeg, 75))
                                {
                                    // The encoded data is copied before this block ends, so the
                                    // factory can read it whenever the editor loads the image.
                                    var editorBytes = encoded.ToArray();
                                    var convertToEditorImage = ImageSource.FromStream(() => new MemoryStream(editorBytes));
                                    await StartPhotoEditor(convertToEditorImage);
                                    return;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
            }
        }

        /// <summary>
        /// Bridges the main-thread navigation to the caller through a TaskCompletionSource. The
        /// returned task finishes once the editor page has been pushed, not when editing ends, and
        /// the edited result arrives later through ImageEditorSave.
        /// </summary>
        private Task StartPhotoEditor(ImageSource image)
        {
            var tcs = new TaskCompletionSource<object>();
            Dispatcher.BeginInvokeOnMainThread(async () =>
            {
                // The write permission is requested before the editor opens. A denial fails the
                // task with ErrWritePermissionRequired and the page is not pushed.
                var writeStatus = await Permissions.RequestAsync<SaveMediaPermission>();

                if (writeStatus != PermissionStatus.Granted)
                {
                    tcs.SetException(new Exception(AppResources.ErrWritePermissionRequired));
                    return;
                }

                try
                {
                    _EditorPage.ImageSource = image;
                    await Navigation.PushAsync(_EditorPage);                    
                    // This completes only after PushAsync, so a navigation failure reaches the
                    // caller through the catch block below.
                    tcs.SetResult(null);
                }
                catch (Exception ex)
                {
                    tcs.SetException(ex);
                }
                
            });

            return tcs.Task;
        }

        /// <summary>
        /// Runs when ShowDescriptionInEditor changes. It adds or removes the binding of the
        /// editor's Description text to DescriptionFromEditor.
        /// </summary>
        private void SetupDescriptionBinding()
        {
            if (ShowDescriptionInEditor == false)
            {
                _EditorPage.RemoveBinding(ImageEditorPage.DescriptionProperty);
                return;
            }
            // TwoWay keeps text typed in the editor and DescriptionFromEditor in step in both
            // directions.
            _EditorPage.SetBinding(ImageEditorPage.DescriptionProperty, new Binding(nameof(DescriptionFromEditor), source: this, mode: BindingMode.TwoWay));
        }

        /// <summary>
        /// Pops the editor on the main thread. Navigation errors are swallowed, so a failed pop
        /// does not undo an image that was already stored.
        /// </summary>
        private void ClosePhotoEditor()
        {
            Dispatcher.BeginInvokeOnMainThread(async ()=>
            {
                try
                {
                    await Navigation.PopAsync();
                }
                catch
                {
                    // do nothing
                }
            });
        }

        /// <summary>
        /// Rebuilds ImageSources from ImagesBytes on the main thread, because ImageSources is bound
        /// to the UI. The work is queued, so ImageSources shows a change only after the main thread
        /// runs it.
        /// </summary>
        private void UpdateImageSources()
        {
            if (ImagesBytes == null || ImagesBytes.Count <= 0)
            {
                Device.BeginInvokeOnMainThread(() => 
                {
                    ImageSources.Clear();
                });
                return;
            }

            // The bytes are read when the queued action runs, so changes made before then are
            // included. The list is cleared first, so each index still matches ImagesBytes.
            Device.BeginInvokeOnMainThread(()=>
            {
                ImageSources.Clear();
                foreach (var bytes in ImagesBytes)
                {
                    // Each thumbnail's factory returns a new MemoryStream over its bytes on
                    // every call, as in ImageBytesPropertyChanged.
                    ImageSources.Add(ImageSource.FromStream(() => new MemoryStream(bytes)));
                }
            });
        }

        /// <summary>
        /// Display off hides both views. Display on shows the multiple view when UseMultiplePhotos
        /// is true, and the single view when it is false.
        /// </summary>
        private void SetShowFlags()
        {
            ShowMultipleImages = UseMultiplePhotos && DisplaySelectedPhotos;
            ShowSingleImage = UseMultiplePhotos == false && DisplaySelectedPhotos;
        }

        /// <summary>
        /// Passes SetIsBusy to an IsBusyDisposable. The using blocks in UseCamera and
        /// EditorPage_ImageEditorSave set how long it lives.
        /// </summary>
        private IDisposable ShowBusyWhileExecuting()
        {
            return new IsBusyDisposable(SetIsBusy);
        }
        private void SetIsBusy(bool newValue)
        {
            IsBusy = newValue;
        }
    }
}
