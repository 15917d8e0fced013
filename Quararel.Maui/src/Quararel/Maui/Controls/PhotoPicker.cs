/*
 * Helper methods for the photo picker: they bind or unbind the editor's description, pop the
 * editor page, rebuild the displayed image sources from stored bytes, set which image view is
 * shown, expose a busy scope, open the editor popup and wait for it to close, and resize images
 * with SkiaSharp. UI work is queued on the main thread.
 */
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Plugin.Media; 
using Plugin.Media.Abstractions;
using Quararel.Maui.Pages;
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using CommunityToolkit.Maui.Views;
using SkiaSharp;

namespace Quararel.Maui.Controls;

public partial class PhotoPicker : PrimaryControlBase
{
    #region Methods

    void SetupDescriptionBinding()
    {
        // With the flag off, the editor page's description binding is removed; with it on, the
        // description is bound two-way to DescriptionFromEditor on this control.
        if (!ShowDescriptionInEditor)
            _EditorPage.RemoveBinding(ImageEditorPage.DescriptionProperty);
        else
            _EditorPage.SetBinding(ImageEditorPage.DescriptionProperty, new Binding(nameof(DescriptionFromEditor), mode: BindingMode.TwoWay, source: this));
    }

    void ClosePhotoEditor()
    {
        // Navigation is posted to the main thread and not awaited, and any exception from PopAsync
        // is swallowed.
        MainThread.BeginInvokeOnMainThread(async () => 
        {
            try
            {
                await Navigation.PopAsync();
            }
            catch { }
        });
    }

    void UpdateImageSources()
    {
        // A null or empty byte list only clears the sources. Otherwise the list is cleared before
        // refilling, so it stays in step with ImagesBytes.
        if (ImagesBytes != null && ImagesBytes.Count > 0)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                ImageSources.Clear();
                foreach (var imgByte in ImagesBytes)
                {
                    // Each image gets its own stream, and the lambda hands back a fresh instance
                    // on every call.
                    ImageSources.Add(ImageSource.FromStream(() => new MemoryStream(imgByte)));
                }
            });
        }
        else
        {
            MainThread.BeginInvokeOnMainThread(() => ImageSources.Clear());
        }
    }

    void SetShowFlags()
    {
        // At most one of the two flags is true; both are false when DisplaySelectedPhotos is off.
        ShowMultipleImages = UseMultiplePhotos && DisplaySelectedPhotos;
        ShowSingleImage = !UseMultiplePhotos && DisplaySelectedPhotos;
    }

    IDisposable ShowBusyWhileExecuting() => new IsBusyDisposable((newValue) => SetIsBusy(newValue));
    void SetIsBusy(bool newValue) => IsBusy = newValue;

    Task StartPhotoEditorOnImageTap(byte[] data)
    {
        var tcs = new TaskCompletionSource<object>();

        MainThread.BeginInvokeOnMainThread(() =>
        {
            var popup = new ImageEditorPopup(data, _EditorPage);
            popup.Show();
            // The returned task completes on the popup's Closed event, and TrySetResult ignores
            // any later Closed events.
            popup.Closed += delegate { tcs.TrySetResult(null); };
        });
        
        return tcs.Task;
    }

    #region Image Resizer

    /// <summary>
    /// Resizes an image such as a Photo or other image
    /// </summary>
    /// <param name="fileContents">image</param>
    /// <param name="maxWidth">max width in pixels to resize to</param>
    /// <param name="maxHeight">max height in pixels to resize to</param>
    public byte[] ResizeImage(
        byte[] fileContents,
        int maxWidth,
        int maxHeight,
        SKFilterQuality quality = SKFilterQuality.Medium)
    {
        using var mStream = new MemoryStream(fileContents);
        using var sourceBitmap = SKBitmap.Decode(mStream);
        // The output is exactly maxWidth by maxHeight, so aspect ratio is not kept: a 4000×3000
        // photo resized with 800 and 800 becomes 800×800.
        using var img = sourceBitmap.Resize(new SKImageInfo(maxWidth, maxHeight), quality);
        using var mimg = SKImage.FromBitmap(img);
        using var data = mimg.Encode();        
        return data.ToArray();
    }

    #endregion Image Resizer

    #endregion Methods
}
