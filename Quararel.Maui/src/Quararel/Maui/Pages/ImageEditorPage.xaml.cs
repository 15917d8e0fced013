using Quararel.Maui.Helpers;
using Syncfusion.Maui.ImageEditor;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Controls.Xaml;
using System;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Globalization;

namespace Quararel.Maui.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImageEditorPage : ContentPage
    {
        public ImageEditorPage()
        {
            // The culture is set before InitializeComponent so that the Translate markup in the
            // XAML resolves in the user's language.
            LoadMultilingual();
            InitializeComponent();

            // IsUsingEditor disables the surrounding scroll view, so drag gestures go to the image
            // editor instead of scrolling the page.
            IsUsingEditor = true;

            BackButtonCommand = new Command(BackButton);

            // Remove Annotation Toolbar after Click
            RemoveToolbarItemByName("text,effects,flip,undo,redo");

            // Remove Annotation Toolbar after Click
            ImageEditor.ToolbarItemSelected += ToolbarSettings_ToolbarItemSelected;

        }

        // Back Button overridden event
        protected override bool OnBackButtonPressed()
        {
            // The override must return synchronously, but the confirmation dialog is awaited. The
            // dialog therefore runs on the main thread after this method has returned.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                if (await AskToGoBack())
                {
                    base.OnBackButtonPressed();
                    await Navigation.PopAsync();
                }
            });
            // Returning true always suppresses the default back navigation. The page is popped
            // only after the user confirms in the dialog.
            return true;
        }

        // Back Button Triggered
        private void BackButton()
        {
            // The toolbar/Shell back command goes through the same confirmation as the hardware
            // back button.
            OnBackButtonPressed();
        }

        // Handle Page Actions
        protected async override void OnAppearing()
        {
            base.OnAppearing();

            // Request Read/Write Permission
            await Task.WhenAll
            (
                Permissions.RequestAsync<Permissions.StorageWrite>(),
                Permissions.RequestAsync<Permissions.Photos>()
            );

            // This is a one-shot delay of 1000 ms, because the callback returns false. The
            // description field appears only after the page has been showing for that long.
            Dispatcher.StartTimer(TimeSpan.FromMilliseconds(1000), ShowDescriptionAfterTimerExpires);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // The field is hidden on leaving, so on each reappearance it shows again only after
            // the delay.
            HideDescription();
        }

        //Alert to Ask Have Changes Exisit
        public async Task<bool> AskToGoBack()
        {
            return await DisplayAlert(Quararel.Maui.Resources.LocalizationResources.AppResources.AlertImageEditorPageDeleteTitle, Quararel.Maui.Resources.LocalizationResources.AppResources.AlertImageEditorPageMessage, Quararel.Maui.Resources.LocalizationResources.AppResources.AlertImageEditorPageMessageYes, Quararel.Maui.Resources.LocalizationResources.AppResources.AlertImageEditorPageMessageNo);
        }

        // Used for Reverting Cropping Back
        private void Reset()
        {
            // Clearing CanSave sends the toolbar back to the pre-Ok state. Save is ignored until
            // Ok is tapped again.
            CanSave = false;

            // Reset Cropping boundary 
            SetCroppingBoundary();
        }

        // Set Cropping boundary of ImageEditor
        private void SetCroppingBoundary()
        {
            // This is called from ImageLoaded, so the rendered bounds are only read after an image
            // is in place.
            var currentAspectRatio = ImageEditor.ImageRenderedSize.Width / ImageEditor.ImageRenderedSize.Height;
            // The cast to double avoids integer division. Without it, 600 / 540 would give 1.
            var cropAspectRatio = (double)LongEdgeSize / ShortEdgeSize;

            // The crop frame is only forced when the rendered image's ratio differs from the
            // target. With the defaults the target is 600 / 540 ≈ 1.111, so a rendered ratio from
            // about 1.101 to 1.121 is left alone.
            if (Math.Abs(currentAspectRatio - cropAspectRatio) <= 0.01)
            {
                return;
            }

            // This applies a crop frame with the LongEdgeSize:ShortEdgeSize ratio.
            ImageEditor.Crop(LongEdgeSize, ShortEdgeSize);
        }


        private void RemoveToolbarItemByName(string toolbarItemName)
        {
            // The name argument can hold several comma-separated items, as the constructor passes
            // them.
            ImageEditor.SetToolbarItemVisibility(toolbarItemName, false);
        }

        // Trigger on Image Loaded
        private void ImageEditor_ImageLoaded(object sender, EventArgs args)
        {
            SetCroppingBoundary();
        }

        //Used to Save Image
        private async void ImageEditor_ImageSaving(object sender, ImageSavingEventArgs args)
        {
            // Cancelling stops the editor's own save so the page can write the exported stream to
            // ImageFilePath itself.
            args.Cancel = true;

            // A bound ImageFilePath takes precedence, and the fallback is written back to the
            // property.
            if (string.IsNullOrWhiteSpace(ImageFilePath))
            {
                // With no path bound, every save goes to one fixed cache file. FileMode.Create
                // below truncates it, so each save replaces the previous image.
                ImageFilePath = Path.Combine(FileSystem.CacheDirectory, "temp.jpg");
            }

            //Saving the file using the FileStream class
            try
            {
                using(FileStream fileStream = File.Open(ImageFilePath, FileMode.Create)) 
                {
                    _SavedPhotoStream = new MemoryStream();
                    await args.ImageStream.CopyToAsync(_SavedPhotoStream);
                    _SavedPhotoStream.Position = 0;
                    await _SavedPhotoStream.CopyToAsync(fileStream);
                    _SavedPhotoStream.Position = 0;
                    fileStream.Flush();
                    fileStream.Close();
                }
            }
            catch
            {
                return;
            }

            // Subscribers get the location only after the write block has finished, so the file on
            // disk is complete when they read it.
            ImageEditorSave?.Invoke(this, new ImageEditorSaveEventArgs
            {
                Location = ImageFilePath,
                SavedPhotoStream = _SavedPhotoStream
            });
        }

        MemoryStream _SavedPhotoStream = new MemoryStream();

        // Reset button states when cropping is funished
        private void ImageEditor_EndReset(object sender, EventArgs args)
        {
            // This runs when the editor finishes a reset. It restores the crop frame and the save
            // state.
            Reset();
        }

        //Save Button triggerred
        private void ToolbarSettings_ToolbarItemSelected(object sender, ToolbarItemSelectedEventArgs e)
        {
            // Any toolbar tap returns gestures to the editor.
            IsUsingEditor = true;
            // Toolbar flow. Cancel is ignored until a crop has been confirmed. Ok confirms the
            // crop, hides the crop tool and enables Save. Save exports only once CanSave is set.
            if (e.ToolbarItem.Name == "Cancel" && !CanSave)
            {
                e.Cancel = true;
                return;
            }
            else if (e.ToolbarItem.Name == "Ok" && !CanSave)
            {
                RemoveToolbarItemByName("crop");
                CanSave = true;
                return;
            }
            else if (e.ToolbarItem.Name == "Save" && CanSave)
            {
                // This is the export size in pixels, with the long edge first. With the defaults
                // the result is 600 x 540.
                Size size = new Size(LongEdgeSize, ShortEdgeSize);
                try
                {
                    ImageEditor.Save(ImageFileType.Jpeg, ImageFilePath, null, size);
                }
                catch (Exception)
                {
                }
                // Cancelling the Save item keeps the editor from acting on the tap itself, because
                // the export above already handles it.
                e.Cancel = true;
                return;
            }
        }

        private bool ShowDescriptionAfterTimerExpires()
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                DescriptionTextBox.IsVisible = ShowDescription;
            });
            // Returning false stops the timer after this single run.
            return false;
        }

        private void HideDescription()
        {
            DescriptionTextBox.IsVisible = false;
        }

        // Bindable ImageSource property
        public static readonly BindableProperty ImageSourceProperty =
            BindableProperty.Create("ImageSource",
                returnType: typeof(ImageSource),
                declaringType: typeof(ImageEditorPage),
                defaultValue: null,
                defaultBindingMode: BindingMode.TwoWay);
        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        // Bindable ImageFile property
        public static readonly BindableProperty ImageFilePathProperty =
            BindableProperty.Create("ImageFilePath",
                returnType: typeof(string),
                declaringType: typeof(ImageEditorPage),
                defaultValue: null,
                defaultBindingMode: BindingMode.TwoWay);
        public string ImageFilePath
        {
            get { return (string)GetValue(ImageFilePathProperty); }
            set { SetValue(ImageFilePathProperty, value); }
        }

        // Bindable LongEdgeSize property
        public static readonly BindableProperty LongEdgeSizeProperty =
            BindableProperty.Create("LongEdgeSize",
                returnType: typeof(int),
                declaringType: typeof(ImageEditorPage),
                defaultValue: 600,
                defaultBindingMode: BindingMode.TwoWay);
        public int LongEdgeSize
        {
            get { return (int)GetValue(LongEdgeSizeProperty); }
            set { SetValue(LongEdgeSizeProperty, value); }
        }

        // Bindable ShortEdgeSize property
        public static readonly BindableProperty ShortEdgeSizeProperty =
            BindableProperty.Create("ShortEdgeSize",
                returnType: typeof(int),
                declaringType: typeof(ImageEditorPage),
                defaultValue: 540,
                defaultBindingMode: BindingMode.TwoWay);
        public int ShortEdgeSize
        {
            get { return (int)GetValue(ShortEdgeSizeProperty); }
            set { SetValue(ShortEdgeSizeProperty, value); }
        }

        // Bindable ErrorMessage property
        public static readonly BindableProperty ErrorMessageProperty =
            BindableProperty.Create("ErrorMessage",
                returnType: typeof(string),
                declaringType: typeof(ImageEditorPage),
                defaultValue: string.Empty,
                defaultBindingMode: BindingMode.TwoWay);
        public string ErrorMessage
        {
            get { return (string)GetValue(ErrorMessageProperty); }
            set { SetValue(ErrorMessageProperty, value); }
        }

        // Bindable CanSave property
        public static readonly BindableProperty CanSaveProperty =
            BindableProperty.Create("CanSave",
                returnType: typeof(bool),
                declaringType: typeof(ImageEditorPage),
                defaultValue: false,
                defaultBindingMode: BindingMode.TwoWay);
        public bool CanSave
        {
            get { return (bool)GetValue(CanSaveProperty); }
            set { SetValue(CanSaveProperty, value); }
        }

        // Bindable ShowDescription property
        public static readonly BindableProperty ShowDescriptionProperty =
            BindableProperty.Create("ShowDescription",
                returnType: typeof(bool),
                declaringType: typeof(ImageEditorPage),
                defaultValue: false,
                defaultBindingMode: BindingMode.OneWay);
        public bool ShowDescription
        {
            get { return (bool)GetValue(ShowDescriptionProperty); }
            set { SetValue(ShowDescriptionProperty, value); }
        }

        // Bindable Description property
        public static readonly BindableProperty DescriptionProperty =
            BindableProperty.Create("Description",
                returnType: typeof(string),
                declaringType: typeof(ImageEditorPage),
                defaultValue: null,
                defaultBindingMode: BindingMode.OneWay);
        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        // Bindable DescriptionMaxLength property
        public static readonly BindableProperty DescriptionMaxLengthProperty =
            BindableProperty.Create("DescriptionMaxLength",
                returnType: typeof(int),
                declaringType: typeof(ImageEditorPage),
                defaultValue: int.MaxValue,
                defaultBindingMode: BindingMode.OneWay);
        public int DescriptionMaxLength
        {
            get { return (int)GetValue(DescriptionMaxLengthProperty); }
            set { SetValue(DescriptionMaxLengthProperty, value); }
        }

        #region Event Handlers

        private void ImageEditor_Focused(object sender, FocusEventArgs e)
        {
            IsUsingEditor = true;
        }

        private void ImageEditor_Unfocused(object sender, FocusEventArgs e)
        {
            // Leaving the editor lets the page scroll again.
            IsUsingEditor = false;
        }

        /// <summary>
        /// While the description is focused, scrolling is re-enabled so the field can be brought
        /// into view.
        /// </summary>
        private void DescriptionTextBox_Focused(object sender, FocusEventArgs e)
        {
            IsUsingEditor = false;
        }

        private void ImageEditor_ImageEdited(object sender, EventArgs e)
        {
            IsUsingEditor = true;
        }

        private void DescriptionTextBox_Unfocused(object sender, FocusEventArgs e)
        {
            // Focus returns to the editor's gesture mode once the description loses focus.
            IsUsingEditor = true;
        }

        public static readonly BindableProperty IsUsingEditorProperty =
            BindableProperty.Create("IsUsingEditor",
                returnType: typeof(bool),
                declaringType: typeof(ImageEditorPage),
                defaultValue: false,
                defaultBindingMode: BindingMode.OneWay);
        public bool IsUsingEditor
        {
            get { return (bool)GetValue(IsUsingEditorProperty); }
            set { SetValue(IsUsingEditorProperty, value); }
        }
        
        #endregion

        // Navigation Command

        public event EventHandler<ImageEditorSaveEventArgs> ImageEditorSave;
        public ICommand BackButtonCommand;


        private void LoadMultilingual()
        {
            String UserSelectedCulture;
            if (Preferences.Get("UserPreferedLanguage", null) != null)
            {
                UserSelectedCulture = Preferences.Get("UserPreferedLanguage", null);
                LocalizationResourceManager.Instance.SetCulture(CultureInfo.GetCultureInfo(UserSelectedCulture));
            }
            else
            {
                // This branch runs only when no preference is stored, so the culture falls back to
                // "en".
                UserSelectedCulture = Preferences.Get("UserPreferedLanguage", "en");
                LocalizationResourceManager.Instance.SetCulture(CultureInfo.GetCultureInfo(UserSelectedCulture));
            }
        }
    }
}
