/*
 * Wraps an image editor control as a reusable view that loads a photo, makes the user crop it to
 * the LongEdgeSize by ShortEdgeSize ratio, and hands back the saved JPEG. Images arrive through
 * ImageBytes, which is turned into ImageSource on the main thread. Confirming the crop sets
 * CanSave, and the save toolbar item then saves at that fixed size. ImageSaving cancels the
 * editor's own save, writes the stream to a cache file, reads it back into ImageBytes and raises
 * ImageEditorSave. A private flag keeps that read-back from reloading the image, and Reset
 * restores the crop state after the editor resets.
 */
using Microsoft.Maui.Controls.Xaml;
using Syncfusion.Maui.ImageEditor;
using System.ComponentModel;

namespace Quararel.Maui.Controls;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class PhotoEditor : ContentView
{
    public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create(
        nameof(ImageSource),
        typeof(ImageSource),
        typeof(PhotoEditor),
        defaultValue: default,
        propertyChanged: null);

    public ImageSource ImageSource
    {
        get => (ImageSource)GetValue(ImageSourceProperty);
        set => SetValue(ImageSourceProperty, value);
    }

    public static readonly BindableProperty ErrorMessageProperty = BindableProperty.Create(
        nameof(ErrorMessage),
        typeof(string),
        typeof(PhotoEditor),
        defaultValue: string.Empty,
        propertyChanged: null);

    public string ErrorMessage
    {
        get => (string)GetValue(ErrorMessageProperty);
        set => SetValue(ErrorMessageProperty, value);
    }

    public static readonly BindableProperty ImageBytesProperty = BindableProperty.Create(
        nameof(ImageBytes),
        typeof(byte[]),
        typeof(PhotoEditor),
        defaultValue: default,
        propertyChanged: ImageBytesPropertyChanged
        );
    /// <summary>
    /// True only while ImageSaving assigns ImageBytes, so OnImageBytesChanged ignores bytes that
    /// came from the editor rather than from outside.
    /// </summary>
    private bool _InternallyUpdatingImageBytes;

	private static void ImageBytesPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		=> ((PhotoEditor)bindable).OnImageBytesChanged();

    public byte[] ImageBytes
    {
        get => (byte[])GetValue(ImageBytesProperty);
        set => SetValue(ImageBytesProperty, value);
    }

    /// <summary>
    /// Together with ShortEdgeSize this sets both the crop ratio and the pixel size of the saved
    /// image; the defaults 600 and 540 give a ratio of about 1.111.
    /// </summary>
    public static readonly BindableProperty LongEdgeSizeProperty = BindableProperty.Create(
        nameof(LongEdgeSize),
        typeof(int),
        typeof(PhotoEditor),
        defaultValue: 600,
        propertyChanged: null);

    public int LongEdgeSize
    {
        get => (int)GetValue(LongEdgeSizeProperty);
        set => SetValue(LongEdgeSizeProperty, value);
    }

    public static readonly BindableProperty ShortEdgeSizeProperty = BindableProperty.Create(
        nameof(ShortEdgeSize),
        typeof(int),
        typeof(PhotoEditor),
        defaultValue: 540,
        propertyChanged: null);

    public int ShortEdgeSize
    {
        get => (int)GetValue(ShortEdgeSizeProperty);
        set => SetValue(ShortEdgeSizeProperty, value);
    }

    public static readonly BindableProperty CanSaveProperty = BindableProperty.Create(
        nameof(CanSave),
        typeof(bool),
        typeof(PhotoEditor),
        defaultValue: null,
        propertyChanged: null);

    public bool CanSave
    {
        get => (bool)GetValue(CanSaveProperty);
        set => SetValue(CanSaveProperty, value);
    }

    public static readonly BindableProperty SavedFilePathProperty = BindableProperty.Create(
        nameof(SavedFilePath),
        typeof(string),
        typeof(PhotoEditor),
        defaultValue: null,
        propertyChanged: null);

    public string SavedFilePath
    {
        get => (string)GetValue(SavedFilePathProperty);
        set => SetValue(SavedFilePathProperty, value);
    }

    public static readonly BindableProperty IsEditingProperty = BindableProperty.Create(
        nameof(IsEditing),
        typeof(bool),
        typeof(PhotoEditor),
        defaultValue: null,
        propertyChanged: null);

    public bool IsEditing
    {
        get => (bool)GetValue(IsEditingProperty);
        set => SetValue(IsEditingProperty, value);
    }

    public static readonly BindableProperty SaveButtonTextProperty = BindableProperty.Create(
        nameof(SaveButtonText),
        typeof(string),
        typeof(PhotoEditor),
        defaultValue: "Save",
        propertyChanged: SaveButtonTextPropertyChanged);

	/// <summary>
	/// The toolbar item is found by its current label, which is the old value, and renamed to the
	/// new one, so ToolbarItemSelected can keep matching the save item against SaveButtonText.
	/// </summary>
	private static void SaveButtonTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		=> ((PhotoEditor)bindable).SetToolbarItemText((string)oldValue, (string)newValue);

    public string SaveButtonText
    {
        get => (string)GetValue(SaveButtonTextProperty);
        set => SetValue(SaveButtonTextProperty, value);
    }

    public static readonly BindableProperty ResetButtonTextProperty = BindableProperty.Create(
        nameof(ResetButtonText),
        typeof(string),
        typeof(PhotoEditor),
        defaultValue: "Reset",
        propertyChanged: ResetButtonTextPropertyChanged);

	private static void ResetButtonTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		=> ((PhotoEditor)bindable).SetToolbarItemText((string)oldValue, (string)newValue);

    public string ResetButtonText
    {
        get => (string)GetValue(ResetButtonTextProperty);
        set => SetValue(ResetButtonTextProperty, value);
    }

    public PhotoEditor()
    {
        InitializeComponent();

        // Remove Toolbar items we don't use
        RemoveToolbarItemByName("text,effects,flip,undo,redo");

        ImageEditor.ToolbarItemSelected += ImageEditorToolbarSettings_ToolbarItemSelected;
    }

    /// <summary>
    /// Cancel is blocked until the crop is confirmed, so the user can't leave crop mode. Ok while
    /// not yet saveable hides the crop tool and enables saving. The save item saves only once
    /// CanSave is true, and its default action is then cancelled.
    /// </summary>
    private void ImageEditorToolbarSettings_ToolbarItemSelected(object sender, ToolbarItemSelectedEventArgs e)
    {
        if (e.ToolbarItem.Name == "Cancel" && !CanSave)
        {
            e.Cancel = true;
        }
        else if (e.ToolbarItem.Name == "Ok" && !CanSave)
        {
            RemoveToolbarItemByName("crop");
            CanSave = true;
        }
        else if (e.ToolbarItem.Name == SaveButtonText && CanSave)
        {
            // Width is the long edge and height the short edge, so the defaults save a 600 by 540
            // image.
            Size size = new(LongEdgeSize, ShortEdgeSize);

            try
            {
                // An exception from Save is caught here, and the selection is still cancelled
                // below.
                ImageEditor.Save(ImageFileType.Jpeg, SavedFilePath, null, size);
            }
            catch (Exception)
            {
            }

            e.Cancel = true;
        }
    }

    public event EventHandler<ImageEditorSaveEventArgs> ImageEditorSave;

    public class ImageEditorSaveEventArgs : EventArgs
    {
        public string Location { get; set; }
        public Stream SavedPhotoStream { get; set; }
    }

    /// <summary>
    /// Every save is redirected here: the editor's own save is cancelled and its stream is copied
    /// to temp.jpg in the cache directory. FileMode.Create overwrites that file on each save. If
    /// writing throws, the method returns before any property changes or the event is raised.
    /// </summary>
    private async void ImageEditor_ImageSaving(object sender, ImageSavingEventArgs args)
    {
        args.Cancel = true;

        string filePath = Path.Combine(FileSystem.CacheDirectory, "temp.jpg");

        try
        {
            using (var fileStream = File.Open(filePath, FileMode.Create))
            {
                await args.ImageStream.CopyToAsync(fileStream);
                fileStream.Flush();
                fileStream.Close();
            }
        }
        catch
        {
            return;
        }

        // The flag brackets the assignment so the bytes just saved are not pushed back into
        // ImageSource.
        _InternallyUpdatingImageBytes = true;
        ImageBytes = File.ReadAllBytes(filePath);
        _InternallyUpdatingImageBytes = false;

        SavedFilePath = filePath;
        IsEditing = false;

        // Each subscriber gets the same MemoryStream over the saved bytes, along with the cache
        // file path.
        ImageEditorSave?.Invoke(this, new ImageEditorSaveEventArgs() { Location = SavedFilePath, SavedPhotoStream = new MemoryStream(ImageBytes)});
    }

    private void ImageEditor_ImageLoaded(object sender, System.EventArgs args)
    {
        // A newly loaded image gets its crop check at once, and its saved path is cleared until it
        // is saved.
        SetCroppingBoundary();

        SavedFilePath = string.Empty;
    }

    private void ImageEditor_EndReset(object sender, System.EventArgs args)
        => Reset();

    private void SetCroppingBoundary()
    {
        // Example: a rendered size of 1200 by 800 gives 1.5, against 600/540 ≈ 1.111. The
        // difference is 0.389, which exceeds 0.01, so the crop starts and IsEditing is set. An
        // image already within 0.01 of the target ratio is left as is.
        double imageRatio = ImageEditor.ImageRenderedSize.Width / ImageEditor.ImageRenderedSize.Height;
        double croppingRatio = (double)LongEdgeSize / ShortEdgeSize;

        if (Math.Abs(imageRatio - croppingRatio) > 0.01)
        {
            ImageEditor.Crop(LongEdgeSize, ShortEdgeSize);
            IsEditing = true;
        }
    }

    private void RemoveToolbarItemByName(string toolbarItemName)
    {
        ImageEditor.SetToolbarItemVisibility(toolbarItemName, false);
    }

    private void SetToolbarItemText(string toolbarItemName, string newText)
    {
        ((ImageEditorToolbarGroupItem)ImageEditor.Toolbars.First()
            .ToolbarItems.First())
            .Items.FirstOrDefault(i => i.Name == toolbarItemName)
            .Name = newText;
    }

    /// <summary>
    /// Runs after the editor's reset: saving is disabled and the crop is applied again, so the user
    /// must confirm it before saving.
    /// </summary>
    private void Reset()
    {
        CanSave = false;
        IsEditing = false;

        SetCroppingBoundary();
    }

    private void OnImageBytesChanged()
    {
        // Null bytes are ignored, so clearing ImageBytes leaves the current image shown.
        if (_InternallyUpdatingImageBytes || ImageBytes is null) return;

        // The update is queued on the main thread, so ImageSource changes on the UI thread even
        // when ImageBytes is set from another thread.
        MainThread.BeginInvokeOnMainThread(SetImageSourceFromImageBytes);
    }

    private void SetImageSourceFromImageBytes()
    {
        // The array is captured once, so every time the stream factory runs it opens a new stream
        // over these bytes rather than reading the property again.
        byte[] imageBytes = ImageBytes;

        ImageSource = ImageSource.FromStream(() => new MemoryStream(imageBytes));
    }

    private void OnSavePickerOpening(object sender, CancelEventArgs args)
    {
        // Cancelling each save picker means no picker is shown.
        args.Cancel = true;
    }

    private void ImageEditor_ImageEdited(object sender, System.EventArgs e)
    {
        // Any edit marks the view as editing; only a completed save clears it.
        IsEditing = true;
    }
}
