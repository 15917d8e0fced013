/*
 * Lets a user add photos from the camera or the gallery and keeps them as encoded image bytes. In
 * single-photo mode they go in ImageBytes with its ImageSource preview; in multiple-photo mode
 * they go in ImagesBytes with the ImageSources list; UseMultiplePhotos chooses the mode. Each
 * photo either goes straight through AutoCropPhoto, which orients, crops and resizes it to
 * LongEdgeSize by ShortEdgeSize and re-encodes it as JPEG at quality 75, or is oriented and handed
 * to one shared ImageEditorPage pushed onto the navigation stack. Editor results come back only
 * through EditorPage_ImageEditorSave, which reads the file the editor saved, stores its bytes and
 * deletes that file. The field _CurrentlySelectedImage links these steps: PhotoSelected sets it so
 * a save replaces an existing photo, and the camera and gallery commands clear it so a save adds
 * one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;
using NativeMedia;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Quararel.Maui.Extensions;
using Quararel.Maui.Pages;
using SkiaSharp;
using FileResult = Microsoft.Maui.Storage.FileResult;
using AppResources = Quararel.Maui.Resources.LocalizationResources.AppResources;

namespace Quararel.Maui.Controls;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class PhotoPicker : PrimaryControlBase
{
    #region Bindable Properties and corresponding functions
    /// <summary>
    /// Preview for single-photo mode. ImageBytesPropertyChanged writes it from the bytes and sets
    /// it to null when the bytes are null.
    /// </summary>
    public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create(
        nameof(ImageSource),
        typeof(ImageSource),
        typeof(PhotoPicker),
        null,
        BindingMode.OneWay);

    public ImageSource ImageSource
    {
        get => (ImageSource)GetValue(ImageSourceProperty);
        set => SetValue(ImageSourceProperty, value);
    }

    /// <summary>
    /// No default value is given here; the constructor assigns a fresh collection to each instance.
    /// DeletePhoto, PhotoSelected and the editor save handler look images up in it by reference
    /// with IndexOf, and treat the position found as the same position in ImagesBytes.
    /// </summary>
    public static readonly BindableProperty ImageSourcesProperty = BindableProperty.Create(
        nameof(ImageSources),
        typeof(ObservableCollection<ImageSource>),
        typeof(PhotoPicker));

    public ObservableCollection<ImageSource> ImageSources
    {
        get => (ObservableCollection<ImageSource>)GetValue(ImageSourcesProperty);
        set => SetValue(ImageSourcesProperty, value);
    }

    /// <summary>
    /// Target long edge for auto-cropped photos, default 1200. It is passed, together with
    /// ShortEdgeSize (default 900), to CropAndResize or OrientCropAndResize.
    /// </summary>
    public static readonly BindableProperty LongEdgeSizeProperty =
        BindableProperty.Create(nameof(LongEdgeSize), typeof(int), typeof(PhotoPicker), 1200);

    public int LongEdgeSize
    {
        get => (int)GetValue(LongEdgeSizeProperty);
        set => SetValue(LongEdgeSizeProperty, value);
    }

    public static readonly BindableProperty ShortEdgeSizeProperty =
        BindableProperty.Create(nameof(ShortEdgeSize), typeof(int), typeof(PhotoPicker), 900);

    public int ShortEdgeSize
    {
        get => (int)GetValue(ShortEdgeSizeProperty);
        set => SetValue(ShortEdgeSizeProperty, value);
    }

    /// <summary>
    /// The default value creator gives each instance its own empty array, so a missing value is an
    /// empty array rather than null.
    /// </summary>
    public static BindableProperty ImageBytesProperty =
        BindableProperty.Create(nameof(ImageBytes), typeof(byte[]), typeof(PhotoPicker),
            defaultValueCreator: bindable => Array.Empty<byte>(),
            propertyChanged: ImageBytesPropertyChanged);

    /// <summary>
    /// A null value clears the preview. Any other array, including an empty one, becomes a stream
    /// source, so an empty array is not treated like null.
    /// </summary>
    private static void ImageBytesPropertyChanged(BindableObject bindable, object? oldValue, object? newValue)
    {
        PhotoPicker instance = (PhotoPicker)bindable;
        if (newValue == null)
        {
            instance.ImageSource = null;
            return;
        }
        byte[] newBytes = (byte[])newValue;
        // Every call of the factory gets a new MemoryStream, so each read starts at the first byte.
        instance.ImageSource =
            ImageSource.FromStream(() => new MemoryStream(newBytes));
    }

    public byte[]? ImageBytes
    {
        get => (byte[]?)GetValue(ImageBytesProperty);
        set => SetValue(ImageBytesProperty, value);
    }

    /// <summary>
    /// Declared as Collection&lt;byte[]&gt;, and the default is a plain Collection, which raises no
    /// change events. For that reason the add and delete paths in this file call UpdateImageSources
    /// themselves after changing it.
    /// </summary>
    public static BindableProperty ImagesBytesProperty =
        BindableProperty.Create(nameof(ImagesBytes), typeof(Collection<byte[]>), typeof(PhotoPicker),
            defaultValueCreator: bindable => new Collection<byte[]>(),
            propertyChanged: ImagesBytesPropertyChanged);

    /// <summary>
    /// Moves the CollectionChanged subscription from the old collection to the new one. The
    /// subscription only happens when the value is an ObservableCollection&lt;byte[]&gt;.
    /// Unsubscribing first means changes to a replaced collection no longer refresh this control.
    /// It then refreshes once for the new content.
    /// </summary>
    private static void ImagesBytesPropertyChanged(BindableObject bindable, object? oldValue, object? newValue)
    {
        PhotoPicker instance = (PhotoPicker)bindable;
        if (oldValue is ObservableCollection<byte[]> oldCollection)
        {
            oldCollection.CollectionChanged -= instance.ImagesBytes_CollectionChanged;
        }

        if (newValue is ObservableCollection<byte[]> newCollection)
        {
            newCollection.CollectionChanged += instance.ImagesBytes_CollectionChanged;
        }
        instance.UpdateImageSources();
    }
    public Collection<byte[]> ImagesBytes
    {
        get => (Collection<byte[]>)GetValue(ImagesBytesProperty);
        set => SetValue(ImagesBytesProperty, value);
    }

    /// <summary>
    /// False (the default) keeps one photo in ImageBytes. True appends photos to ImagesBytes, up to
    /// MaxImageCount. Both changes of this flag and of DisplaySelectedPhotos rerun SetShowFlags.
    /// </summary>
    public static BindableProperty UseMultiplePhotosProperty =
        BindableProperty.Create(nameof(UseMultiplePhotos), typeof(bool), typeof(PhotoPicker),
            false, propertyChanged: UseMultiplePhotosPropertyChanged);

    private static void UseMultiplePhotosPropertyChanged(BindableObject bindable, object? oldValue, object? newValue)
    {
        PhotoPicker instance = (PhotoPicker)bindable;
        instance.SetShowFlags();
    }

    public bool UseMultiplePhotos
    {
        get => (bool)GetValue(UseMultiplePhotosProperty);
        set => SetValue(UseMultiplePhotosProperty, value);
    }

    public static BindableProperty DisplaySelectedPhotosProperty =
        BindableProperty.Create(nameof(DisplaySelectedPhotos), typeof(bool), typeof(PhotoPicker), false,
            propertyChanged: DisplaySelectedPhotosPropertyChanged);

    private static void DisplaySelectedPhotosPropertyChanged(BindableObject bindable, object? oldValue, object? newValue)
    {
        PhotoPicker instance = (PhotoPicker)bindable;
        instance.SetShowFlags();
    }

    public bool DisplaySelectedPhotos
    {
        get => (bool)GetValue(DisplaySelectedPhotosProperty);
        set => SetValue(DisplaySelectedPhotosProperty, value);
    }

    /// <summary>
    /// Upper limit on photos in multiple mode, default 3. Camera and gallery compare it with
    /// ImageSources.Count before starting. It is also the gallery picker's maximum, and
    /// ProcessFilesFromGallery enforces it again while adding picks.
    /// </summary>
    public static readonly BindableProperty MaxImageCountProperty =
        BindableProperty.Create(nameof(MaxImageCount), typeof(int), typeof(PhotoPicker), 3);

    public int MaxImageCount
    {
        get => (int)GetValue(MaxImageCountProperty);
        set => SetValue(MaxImageCountProperty, value);
    }

    public static readonly BindableProperty OriginalPhotoAlbumNameProperty =
        BindableProperty.Create(nameof(OriginalPhotoAlbumName), typeof(string), typeof(PhotoPicker),
            AppResources.LabelTempAlbumName);

    public string OriginalPhotoAlbumName
    {
        get => (string)GetValue(OriginalPhotoAlbumNameProperty);
        set => SetValue(OriginalPhotoAlbumNameProperty, value);
    }

    /// <summary>
    /// OneWayToSource pushes the control's value out to the bound source. The setter is private, so
    /// only this class can change it.
    /// </summary>
    public static readonly BindableProperty IsBusyProperty =
        BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(PhotoPicker), false,
            BindingMode.OneWayToSource);

    public bool IsBusy
    {
        get => (bool)GetValue(IsBusyProperty);
        private set => SetValue(IsBusyProperty, value);
    }

    /// <summary>
    /// Both display flags have private setters and are written only from inside the control.
    /// </summary>
    public static BindableProperty ShowSingleImageProperty =
        BindableProperty.Create(nameof(ShowSingleImage), typeof(bool), typeof(PhotoPicker));

    public bool ShowSingleImage
    {
        get => (bool)GetValue(ShowSingleImageProperty);
        private set => SetValue(ShowSingleImageProperty, value);
    }

    public static BindableProperty ShowMultipleImagesProperty =
        BindableProperty.Create(nameof(ShowMultipleImages), typeof(bool), typeof(PhotoPicker));

    public bool ShowMultipleImages
    {
        get => (bool)GetValue(ShowMultipleImagesProperty);
        private set => SetValue(ShowMultipleImagesProperty, value);
    }

    public static BindableProperty ButtonLayoutDirectionProperty =
        BindableProperty.Create(nameof(ButtonLayoutDirection), typeof(FlexDirection), typeof(PhotoPicker),
            FlexDirection.Row);

    public FlexDirection ButtonLayoutDirection
    {
        get => (FlexDirection)GetValue(ButtonLayoutDirectionProperty);
        set => SetValue(ButtonLayoutDirectionProperty, value);
    }

    public static BindableProperty JustifyButtonsProperty =
        BindableProperty.Create(nameof(JustifyButtons), typeof(FlexJustify), typeof(PhotoPicker),
            FlexJustify.SpaceEvenly);

    public FlexJustify JustifyButtons
    {
        get => (FlexJustify)GetValue(JustifyButtonsProperty);
        set => SetValue(JustifyButtonsProperty, value);
    }

    /// <summary>
    /// Optional confirmation. When it is null, DeletePhoto removes the photo without asking. When
    /// it completes with false, nothing is removed.
    /// </summary>
    public static BindableProperty ConfirmDeletePhotoFuncProperty =
        BindableProperty.Create(nameof(ConfirmDeletePhotoFunc), typeof(Func<Task<bool>>), typeof(PhotoPicker),
            null);

    public Func<Task<bool>> ConfirmDeletePhotoFunc
    {
        get => (Func<Task<bool>>)GetValue(ConfirmDeletePhotoFuncProperty);
        set => SetValue(ConfirmDeletePhotoFuncProperty, value);
    }

    public static BindableProperty IsCameraButtonShownProperty =
        BindableProperty.Create(nameof(IsCameraButtonShown), typeof(bool), typeof(PhotoPicker), true);

    public bool IsCameraButtonShown
    {
        get => (bool)GetValue(IsCameraButtonShownProperty);
        set => SetValue(IsCameraButtonShownProperty, value);
    }

    public static BindableProperty IsGalleryButtonShownProperty =
        BindableProperty.Create(nameof(IsGalleryButtonShown), typeof(bool), typeof(PhotoPicker), true);

    public bool IsGalleryButtonShown
    {
        get => (bool)GetValue(IsGalleryButtonShownProperty);
        set => SetValue(IsGalleryButtonShownProperty, value);
    }

    /// <summary>
    /// Bound onto the editor page's ShowDescription in CreateEditorPage. When it is true, the save
    /// handler copies the editor's Description into DescriptionFromEditor. A change also reruns
    /// SetupDescriptionBinding.
    /// </summary>
    public static BindableProperty ShowDescriptionInEditorProperty =
        BindableProperty.Create(nameof(ShowDescriptionInEditor), typeof(bool), typeof(PhotoPicker), false,
            propertyChanged: ShowDescriptionInEditorPropertyChanged);

    private static void ShowDescriptionInEditorPropertyChanged(BindableObject bindable, object? oldValue, object? newValue)
    {
        (bindable as PhotoPicker)?.SetupDescriptionBinding();
    }

    public bool ShowDescriptionInEditor
    {
        get => (bool)GetValue(ShowDescriptionInEditorProperty);
        set => SetValue(ShowDescriptionInEditorProperty, value);
    }

    public static BindableProperty DescriptionFromEditorProperty =
        BindableProperty.Create(nameof(DescriptionFromEditor), typeof(string), typeof(PhotoPicker), default(string),
            BindingMode.Default);

    public string DescriptionFromEditor
    {
        get => (string)GetValue(DescriptionFromEditorProperty);
        set => SetValue(DescriptionFromEditorProperty, value);
    }

    /// <summary>
    /// Bound into the editor page. Without an explicit value it stays at the int default, 0.
    /// </summary>
    public static BindableProperty DescriptionMaxLengthProperty =
        BindableProperty.Create(nameof(DescriptionMaxLength), typeof(int), typeof(PhotoPicker));

    public int DescriptionMaxLength
    {
        get => (int)GetValue(DescriptionMaxLengthProperty);
        set => SetValue(DescriptionMaxLengthProperty, value);
    }

    /// <summary>
    /// Default -1. PhotoSelected sets it to the tapped photo's position before opening the editor;
    /// nothing in this file resets it.
    /// </summary>
    public static BindableProperty SelectedPhotoIndexProperty =
        BindableProperty.Create(nameof(SelectedPhotoIndex), typeof(int), typeof(PhotoPicker), -1,
            BindingMode.TwoWay);

    public int SelectedPhotoIndex
    {
        get => (int)GetValue(SelectedPhotoIndexProperty);
        set => SetValue(SelectedPhotoIndexProperty, value);
    }

    /// <summary>
    /// When true, camera and gallery results skip the editor and go through AutoCropPhoto into the
    /// stored bytes. A multiple-mode gallery pick of two or more files is auto-cropped whatever
    /// this flag says.
    /// </summary>
    public static BindableProperty AutoCropSinglePhotoProperty =
        BindableProperty.Create(nameof(AutoCropSinglePhoto), typeof(bool), typeof(PhotoPicker), false);

    /// <summary>
    /// Even if it doesn't get resized to fill the preferred size, it will still be cropped, stretched, and sized as, if it were multiple photos.
    /// </summary>
    public bool AutoCropSinglePhoto
    {
        get => (bool)GetValue(AutoCropSinglePhotoProperty);
        set => SetValue(AutoCropSinglePhotoProperty, value);
    }

    /// <summary>
    /// When true, the camera photo's stream is saved through MediaGallery under photo.Path, before
    /// it is cropped or edited.
    /// </summary>
    public static BindableProperty SaveCameraImagesToGalleryProperty =
        BindableProperty.Create(nameof(SaveCameraImagesToGallery), typeof(bool), typeof(PhotoPicker), false);

    public bool SaveCameraImagesToGallery
    {
        get => (bool)GetValue(SaveCameraImagesToGalleryProperty);
        set => SetValue(SaveCameraImagesToGalleryProperty, value);
    }

    /// <summary>
    /// Set to "camera.png" in the constructor after InitializeComponent, so a value assigned in
    /// this control's own XAML is overwritten there. A value set by a consumer after construction
    /// still applies. The gallery icon works the same way.
    /// </summary>
    public static BindableProperty ImageSourceCameraProperty =
        BindableProperty.Create(nameof(ImageSourceCamera), typeof(ImageSource), typeof(PhotoPicker));

    public ImageSource ImageSourceCamera
    {
        get => (ImageSource)GetValue(ImageSourceCameraProperty);
        set => SetValue(ImageSourceCameraProperty, value);
    }

    public static BindableProperty ImageSourceGalleryProperty =
        BindableProperty.Create(nameof(ImageSourceGallery), typeof(ImageSource), typeof(PhotoPicker));

    public ImageSource ImageSourceGallery
    {
        get => (ImageSource)GetValue(ImageSourceGalleryProperty);
        set => SetValue(ImageSourceGalleryProperty, value);
    }

    /// <summary>
    /// The delete and select commands use default options. The camera and gallery commands flow
    /// escaping exceptions to the task scheduler instead of rethrowing them, though both methods
    /// already catch most failures into ErrorMessage.
    /// </summary>
    public IAsyncRelayCommand<ImageSource> DeletePhotoCommand { get; }
    public IAsyncRelayCommand<ImageSource> PhotoSelectedCommand { get; }
    public IAsyncRelayCommand UseCameraCommand { get; }
    public AsyncRelayCommand UseGalleryCommand { get; }
    #endregion

    /// <summary>
    /// One editor page per control, created once in the constructor and reused for every edit, so
    /// its save subscription and bindings are set up only once.
    /// </summary>
    private readonly ImageEditorPage _EditorPage;
    /// <summary>
    /// Null means the next editor save adds a new photo; non-null means it replaces this photo.
    /// PhotoSelected sets it; the camera and gallery commands clear it, and so does a successful
    /// replacement.
    /// </summary>
    private ImageSource? _CurrentlySelectedImage;

    /// <summary>
    /// The collection and commands are assigned before InitializeComponent because these properties
    /// raise no change notification, so bindings built by the XAML must find them already set.
    /// </summary>
    public PhotoPicker()
    {
        ImageSources = new ObservableCollection<ImageSource>();
        
        DeletePhotoCommand = new AsyncRelayCommand<ImageSource>(DeletePhoto);
        PhotoSelectedCommand = new AsyncRelayCommand<ImageSource>(PhotoSelected);
        UseCameraCommand = new AsyncRelayCommand(UseCamera, AsyncRelayCommandOptions.FlowExceptionsToTaskScheduler);
        UseGalleryCommand = new AsyncRelayCommand(UseGallery, AsyncRelayCommandOptions.FlowExceptionsToTaskScheduler);
        InitializeComponent();

        // SetShowFlags runs here because property-changed callbacks do not fire for default
        // values, so the flags would otherwise not reflect the initial UseMultiplePhotos and
        // DisplaySelectedPhotos.
        _EditorPage = CreateEditorPage();
        ImageSourceCamera = "camera.png";
        ImageSourceGallery = "gallery.png";
        SetShowFlags();
    }

    /// <summary>
    /// The bindings use this control as Source, so the editor keeps following later changes to
    /// ShowDescriptionInEditor and DescriptionMaxLength.
    /// </summary>
    private ImageEditorPage CreateEditorPage()
    {
        ImageEditorPage returnValue = new ImageEditorPage();
        returnValue.ImageEditorSave += EditorPage_ImageEditorSave;
        returnValue.SetBinding(ImageEditorPage.ShowDescriptionProperty,
            new Binding(nameof(ShowDescriptionInEditor)) { Source = this });

        returnValue.SetBinding(ImageEditorPage.DescriptionMaxLengthProperty,
            new Binding(nameof(DescriptionMaxLength)) { Source = this });
        return returnValue;
    }

    /// <summary>
    /// Asks for confirmation first, then removes the bytes at the photo's position in ImageSources.
    /// Example: with three photos, deleting the second gives IndexOf 1, so ImagesBytes.RemoveAt(1)
    /// runs and the list is refreshed. The range check skips removal when the source is not found
    /// (-1) or ImagesBytes is shorter than that position.
    /// </summary>
    private async Task DeletePhoto(ImageSource? imageSource)
    {
        if (imageSource == null)
        {
            return;
        }

        if (ConfirmDeletePhotoFunc != null)
        {
            bool isDelete = await ConfirmDeletePhotoFunc();
            if (!isDelete)
            {
                return;
            }
        }

        int indexToDelete = ImageSources.IndexOf(imageSource);
        if (indexToDelete >= 0 && ImagesBytes.Count > indexToDelete)
        {
            ImagesBytes.RemoveAt(indexToDelete);
            UpdateImageSources();
        }
    }

    /// <summary>
    /// Opens the editor on an existing photo. The stored bytes go through ResizeImage with 1200 by
    /// 1200 and medium filter quality before they reach the editor.
    /// </summary>
    private async Task PhotoSelected(ImageSource? imageSource)
    {
        if (imageSource == null)
        {
            return;
        }

        // Recorded before anything else so that EditorPage_ImageEditorSave later treats the save
        // as a replacement of this photo.
        _CurrentlySelectedImage = imageSource;
        // This looks up the position by reference among the current sources. A source not found
        // in the list gives -1, so the editor is not opened.
        int index = ImageSources.IndexOf(_CurrentlySelectedImage);
        if (index < 0)
        {
            _CurrentlySelectedImage = null;
            return;
        }
        SelectedPhotoIndex = index;

        byte[] bytes = ImagesBytes[index];
        byte[] resizedImage = ResizeImage(bytes, 1200, 1200, SKFilterQuality.Medium);

        try
        {
            await StartPhotoEditorOnImageTap(resizedImage);
        }
        catch (Exception)
        {
            // Clearing the selection after a failed start stops a later save from being taken as a
            // replacement of this photo.
            _CurrentlySelectedImage = null;
        }
    }

    /// <summary>
    /// The cap is checked before the busy indicator starts, so a rejected attempt only sets
    /// ErrorMessage. Example: MaxImageCount 3 with three photos shown gives the max-images message,
    /// and the camera never opens.
    /// </summary>
    private async Task UseCamera()
    {
        if (UseMultiplePhotos && (ImageSources.Count >= MaxImageCount))
        {
            ErrorMessage = $"{AppResources.ErrMsgMaxNumberImages} ({MaxImageCount}) {AppResources.ErrMsgMaxImagesAlreadySelected}";
            return;
        }

        using IDisposable? isBusy = ShowBusyWhileExecuting();

        // Clearing the selection makes any editor save that follows add a new photo instead of
        // replacing one.
        ErrorMessage = string.Empty;
        _CurrentlySelectedImage = null;

        try
        {
            // Capture support is checked first. Then the camera permission is requested, and a
            // denied request stops with its own message.
            if (!MediaGallery.CheckCapturePhotoSupport())
            {
                ErrorMessage = AppResources.ErrCameraPermissionNotGranted ?? "";
                return;
            }

            PermissionStatus cameraStatus = await Permissions.RequestAsync<Permissions.Camera>();
            if (cameraStatus != PermissionStatus.Granted)
            {
                ErrorMessage = AppResources.ErrCameraPermissionRequired ?? "";
                return;
            }

            using MediaFile? photo =
                await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions());
            // A null photo ends the command with an error message; nothing is stored.
            if (photo == null)
            {
                ErrorMessage = AppResources.ErrCameraNotFound ?? "";
                return;
            }

            if (SaveCameraImagesToGallery)
            {
                await MediaGallery.SaveAsync(MediaFileType.Image, photo.GetStream(), photo.Path);
            }

            // Without auto-crop the photo goes to the editor, and the result arrives later through
            // the save handler. With auto-crop the bytes are stored at once: appended in multiple
            // mode, or replacing ImageBytes in single mode.
            if (!AutoCropSinglePhoto)
            {
                await StartPhotoEditor(photo);
                return;
            }

            byte[] newImage = await AutoCropPhoto(photo);

            if (UseMultiplePhotos)
            {
                AddToImagesBytes(newImage);
                return;
            }

            ImageBytes = newImage;
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
        }
    }

    /// <summary>
    /// Same cap check and reset steps as UseCamera. On iOS, multiple mode hands the whole pick to
    /// PickMultipleFromGalleryOnOldIos.
    /// </summary>
    private async Task UseGallery()
    {
        if (UseMultiplePhotos && (ImageSources.Count >= MaxImageCount))
        {
            ErrorMessage = $"{AppResources.ErrMsgMaxNumberImages} ({MaxImageCount}) {AppResources.ErrMsgMaxImagesAlreadySelected}";
            return;
        }

        using IDisposable? isBusy = ShowBusyWhileExecuting();

        ErrorMessage = string.Empty;
        _CurrentlySelectedImage = null;

        if (UseMultiplePhotos && DeviceInfo.Platform == DevicePlatform.iOS)
        {
            await PickMultipleFromGalleryOnOldIos();
            return;
        }
        MediaPickRequest request = new MediaPickRequest(MaxImageCount, MediaFileType.Image)
        {
            PresentationSourceBounds = System.Drawing.Rectangle.Empty,
            Title = AppResources.TitleSelectOneOrMore ?? ""

        };

        if (!UseMultiplePhotos)
        {
            MediaPickRequest requestSingle = new MediaPickRequest(1, MediaFileType.Image)
            {
                PresentationSourceBounds = System.Drawing.Rectangle.Empty,
                Title = AppResources.TitleMultiPhoto ?? ""
            };
        }

        MediaFile[]? files = null;

        try
        {
            await Task.Delay(100);
            // Only single mode reaches this on iOS. It picks one photo with the MAUI MediaPicker
            // and always opens the editor, so AutoCropSinglePhoto is not applied on this path.
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                FileResult? result = await MediaPicker.PickPhotoAsync();
                await StartPhotoEditoriOS(result);
                return;
            }

            // On other platforms this opens the multi-picker at full size, limited to
            // MaxImageCount. A null result passes on as null, and ProcessFilesFromGallery reports
            // it as nothing returned.
            files = (await CrossMedia.Current.PickPhotosAsync(
                new PickMediaOptions { PhotoSize = PhotoSize.Full },
                new MultiPickerOptions { MaximumImagesCount = this.MaxImageCount, AlbumSelectTitle = AppResources.TitleSelectOneOrMore ?? ""}))?.ToArray();

            await ProcessFilesFromGallery(files);
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
        }
    }


    /// <summary>
    /// Checks for a permission to use photos
    /// Please note that DO NOT call this method for taking photos it is not necessary
    /// Documentation: https://docs.microsoft.com/en-us/xamarin/essentials/permissions
    /// </summary>
    /// <returns>Result of the action</returns>
    public async Task<bool> CheckAndRequestPhotoPermission()
    {
        // The first check can only lead to a rationale query. The request below runs in every
        // case, and only its result decides the return value.
        PermissionStatus photoStatus = await Permissions.CheckStatusAsync<Permissions.Photos>();
        if (photoStatus != PermissionStatus.Granted)
        {
            if (photoStatus != PermissionStatus.Denied ||
                DeviceInfo.Platform != DevicePlatform.iOS)
            {
                Permissions.ShouldShowRationale<Permissions.Photos>();
            }
        }

        photoStatus = await Permissions.RequestAsync<Permissions.Photos>();
        return photoStatus == PermissionStatus.Granted;
    }

    /// <summary>
    /// A null result, as when no photo comes back, sets the nothing-returned message. Otherwise the
    /// photo is decoded, oriented through Orient with its codec, re-encoded as JPEG at quality 75
    /// and opened in the editor.
    /// </summary>
    private async Task StartPhotoEditoriOS(FileResult? photo)
    {
        if (photo == null)
        {
            ErrorMessage = AppResources.ErrGalleryNothingReturn ?? "";
            return;
        }

        try
        {
            Stream stream = photo.OpenReadAsync().Result;
            using SKCodec codec = SKCodec.Create(stream);
            using SKBitmap originalBitmap = SKBitmap.Decode(codec);
            using SKBitmap oriented = originalBitmap.Orient(codec);
            using SKData encoded = oriented.Encode(SKEncodedImageFormat.Jpeg, 75);

            // The editor may read the stream after the using declarations above release the
            // encoded data, so the source reads a copy of its bytes.
            byte[] bytes = encoded.ToArray();
            ImageSource source = ImageSource.FromStream(() => new MemoryStream(bytes));
            await StartPhotoEditor(source);
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
        }
    }

    /// <summary>
    /// Handles the gallery result case by case. A null or empty result is an error. A pick larger
    /// than MaxImageCount is rejected whole, so nothing is added. Single mode uses only the first
    /// file.
    /// </summary>
    private async Task ProcessFilesFromGallery(MediaFile[]? files)
    {
        if (files is not { Length: > 0 })
        {
            ErrorMessage = AppResources.ErrGalleryNothingReturn ?? "";
            return;
        }

        if (files.Length > MaxImageCount)
        {
            ErrorMessage = $"{AppResources.ErrNoImageAdded} {MaxImageCount} {AppResources.ErrNoPhotoAddedAtTime}";
            return;
        }

        if (!UseMultiplePhotos)
        {
            if (!AutoCropSinglePhoto)
            {
                await StartPhotoEditor(files[0]);
                return;
            }

            // must auto crop
            byte[] bytes = await AutoCropPhoto(files[0]);
            ImageBytes = bytes;
            return;
        }

        // One file in multiple mode without auto-crop goes to the editor. Two or more files are
        // always auto-cropped.
        if (files.Length == 1 && !AutoCropSinglePhoto)
        {
            await StartPhotoEditor(files[0]);
            return;
        }

        // The loop stops once existing plus new photos reach the cap. Example: cap 3, two photos
        // already shown, two picked: the first passes (2 + 0 < 3), the second stops the loop (2 +
        // 1 = 3), so one photo is added.
        List<byte[]> bytesList = new List<byte[]>();
        foreach (MediaFile? item in files)
        {
            if ((ImageSources.Count + bytesList.Count) >= this.MaxImageCount)
            {
                break;
            }

            bytesList.Add(await AutoCropPhoto(item));
        }

        // The batch is added in one call, so one explicit refresh follows all the adds.
        if (bytesList.Any())
        {
            AddToImagesBytes(bytesList);
        }
    }

    /// <summary>
    /// Runs when the editor saves to e.Location. If no file exists there, the stored bytes stay as
    /// they were, but the page still closes.
    /// </summary>
    private void EditorPage_ImageEditorSave(object sender, ImageEditorSaveEventArgs e)
    {
        using IDisposable? isBusy = ShowBusyWhileExecuting();
        bool isExists = File.Exists(e.Location);

        // The description is copied before the mode branch, so both modes get it.
        if (ShowDescriptionInEditor)
        {
            DescriptionFromEditor = _EditorPage.Description;
        }

        // In single mode every save replaces ImageBytes, whether the editor was opened for a new
        // photo or an existing one.
        if (!UseMultiplePhotos)
        {
            // must be a new image to add - len ImagesBytes == 0
            // must be updating image - len ImageBytes == 1
            if (isExists)
            {
                ImageBytes = File.ReadAllBytes(e.Location);
            }

            DeleteTemporaryFile(e.Location);

            ClosePhotoEditor();
            return;
        }

        // if _CurrentlySelectedImage == null, then it must a brand new image
        // if _CurrentlySelectedImage != null, then we are updating an existing image
        if (isExists && _CurrentlySelectedImage == null)
        {
            AddToImagesBytes(File.ReadAllBytes(e.Location));
        }

        if (isExists && _CurrentlySelectedImage != null)
        {
            // update an image - _CurrentlySelectedImage has the ImageSource of the selected image
            int index = ImageSources.IndexOf(_CurrentlySelectedImage);
            ImagesBytes[index] = File.ReadAllBytes(e.Location);
            _CurrentlySelectedImage = null;
        }

        // The temporary file is removed in every branch before the page closes, including when no
        // bytes were read.
        DeleteTemporaryFile(e.Location);

        ClosePhotoEditor();
    }

    /// <summary>
    /// Errors from File.Delete are swallowed so that a file that cannot be removed does not stop
    /// the editor page from closing.
    /// </summary>
    private void DeleteTemporaryFile(string filePath)
    {
        if (!File.Exists(filePath))
        {
            return;
        }

        try
        {
            File.Delete(filePath);
        }
        catch
        {
            // ignore
        }
    }

    /// <summary>
    /// Any kind of collection change, whether add, remove, replace or reset, triggers a refresh.
    /// </summary>
    private void ImagesBytes_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        UpdateImageSources();
    }

    /// <summary>
    /// Byte-array form of AutoCropPhoto. A TopLeft origin needs no rotation and goes through
    /// CropAndResize only. Any other origin goes through OrientCropAndResize with the codec. Both
    /// paths encode as JPEG at quality 75 and return the MemoryStream's buffer.
    /// </summary>
    private async Task<byte[]> AutoCropPhotoiOS(byte[] photo)
    {
        using Stream stream = new MemoryStream(photo);
        using SKCodec codec = SKCodec.Create(stream);
        using SKBitmap originalBitmap = SKBitmap.Decode(codec);
        if (codec.EncodedOrigin == SKEncodedOrigin.TopLeft)
        {
            // orientation is fine
            using SKBitmap finalBitmap = originalBitmap.CropAndResize(LongEdgeSize, ShortEdgeSize);
            using MemoryStream stream1 = new MemoryStream();
            using SKData encoded = finalBitmap.Encode(SKEncodedImageFormat.Jpeg, 75);
            encoded.SaveTo(stream1);
            stream1.Seek(0, SeekOrigin.Begin);
            return stream1.GetBuffer();
        }

        using SKBitmap finalBitmap1 = originalBitmap.OrientCropAndResize(codec, LongEdgeSize, ShortEdgeSize);
        using MemoryStream stream2 = new MemoryStream();
        using SKData encoded1 = finalBitmap1.Encode(SKEncodedImageFormat.Jpeg, 75);
        encoded1.SaveTo(stream2);
        stream2.Seek(0, SeekOrigin.Begin);
        return stream2.GetBuffer();

    }

    /// <summary>
    /// On iOS the stream is read through GetStreamWithImageRotatedForExternalStorage; other
    /// platforms use GetStream. The codec is created once, so the same EncodedOrigin picks between
    /// plain crop-and-resize and orient-crop-and-resize. Output is JPEG at quality 75 with
    /// LongEdgeSize by ShortEdgeSize.
    /// </summary>
    private async Task<byte[]> AutoCropPhoto(MediaFile photo)
    {
        using SKCodec codec = SKCodec.Create(DeviceInfo.Current.Platform == DevicePlatform.iOS
            ? photo.GetStreamWithImageRotatedForExternalStorage()
            : photo.GetStream());
        using SKBitmap originalBitmap = SKBitmap.Decode(codec);
        if (codec.EncodedOrigin == SKEncodedOrigin.TopLeft)
        {
            // orientation is fine
            using SKBitmap finalBitmap = originalBitmap.CropAndResize(LongEdgeSize, ShortEdgeSize);
            using MemoryStream stream = new MemoryStream();
            using SKData encoded = finalBitmap.Encode(SKEncodedImageFormat.Jpeg, 75);
            encoded.SaveTo(stream);
            stream.Seek(0, SeekOrigin.Begin);
            return stream.GetBuffer();
        }

        using SKBitmap finalBitmap1 = originalBitmap.OrientCropAndResize(codec, LongEdgeSize, ShortEdgeSize);
        using MemoryStream stream1 = new MemoryStream();
        using SKData encoded1 = finalBitmap1.Encode(SKEncodedImageFormat.Jpeg, 75);
        encoded1.SaveTo(stream1);
        stream1.Seek(0, SeekOrigin.Begin);
        return stream1.GetBuffer();
    }

    /// <summary>
    /// Every single add from the camera and the editor save handler goes through here, so the list
    /// refresh is not skipped.
    /// </summary>
    private void AddToImagesBytes(byte[] newImage)
    {
        ImagesBytes.Add(newImage);
        UpdateImageSources();
    }

    /// <summary>
    /// Used by the gallery batch path. It adds all images before making one explicit refresh call.
    /// </summary>
    private void AddToImagesBytes(IEnumerable<byte[]> newImages)
    {
        foreach (byte[] image in newImages)
        {
            ImagesBytes.Add(image);
        }
        UpdateImageSources();
    }

    /// <summary>
    /// Uses the same per-platform stream choice as AutoCropPhoto, but only orients the image
    /// without cropping it. A denied write permission from the ImageSource overload surfaces in the
    /// catch below as ErrorMessage.
    /// </summary>
    private async Task StartPhotoEditor(MediaFile photo)
    {
        try
        {
            using Stream stream = DeviceInfo.Current.Platform == DevicePlatform.iOS
                ? photo.GetStreamWithImageRotatedForExternalStorage()
                : photo.GetStream();

            using SKCodec codec = SKCodec.Create(stream);
            using SKBitmap originalBitmap = SKBitmap.Decode(codec);
            using SKBitmap oriented = originalBitmap.Orient(codec);
            using SKData encoded = oriented.Encode(SKEncodedImageFormat.Jpeg, 75);

            // The editor may open the stream after this method has returned and disposed the
            // encoded data, so the source reads a copy of its bytes.
            byte[] bytes = encoded.ToArray();
            ImageSource source = ImageSource.FromStream(() => new MemoryStream(bytes));
            await StartPhotoEditor(source);
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
        }
    }

    /// <summary>
    /// Like StartPhotoEditoriOS, but awaits the open and disposes the file stream. The bytes are
    /// copied out for the same reason as in the other editor starters.
    /// </summary>
    private async Task StartPhotoEditorTest(FileResult photo)
    {
        try
        {
            using Stream stream = await photo.OpenReadAsync();
            using SKCodec codec = SKCodec.Create(stream);
            using SKBitmap originalBitmap = SKBitmap.Decode(codec);
            using SKBitmap oriented = originalBitmap.Orient(codec);
            using SKData encoded = oriented.Encode(SKEncodedImageFormat.Jpeg, 75);

            byte[] bytes = encoded.ToArray();
            ImageSource source = ImageSource.FromStream(() => new MemoryStream(bytes));
            await StartPhotoEditor(source);
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
        }
    }

    /// <summary>
    /// The work runs on the main thread because it pushes a page. The main-thread action is an
    /// async lambda that cannot be awaited directly, so the TaskCompletionSource lets callers await
    /// it and receive its failures.
    /// </summary>
    private Task StartPhotoEditor(ImageSource image)
    {
        TaskCompletionSource<object?> tcs = new TaskCompletionSource<object?>();
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            // The media permission is requested before every push. A denial faults the returned
            // task with the localized write-permission message, and the editor is not shown.
            PermissionStatus photoStatus = await Permissions.RequestAsync<Permissions.Media>();
            if (photoStatus != PermissionStatus.Granted)
            {
                tcs.SetException(new Exception(AppResources.ErrWritePermissionRequired ?? ""));
                return;
            }

            try
            {
                // The image is assigned before the push so the page has it when it appears. The
                // task completes once the push finishes, not when editing ends; results arrive
                // later through ImageEditorSave.
                _EditorPage.ImageSource = image;
                await Navigation.PushAsync(_EditorPage);

                tcs.SetResult(null);
            }
            catch (Exception ex)
            {
                tcs.SetException(ex);
            }
        });

        return tcs.Task;
    }
}
