using System;
using System.IO;
using System.Linq;
using Syncfusion.SfImageEditor.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Quararel.Xamarin.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PhotoEditor : ContentView
	{
		public ImageSource ImageSource
		{
			get => (ImageSource)GetValue(ImageSourceProperty);
			set => SetValue(ImageSourceProperty, value);
		}

		public static readonly BindableProperty ImageSourceProperty =
			BindableProperty.Create(nameof(ImageSource),
									typeof(ImageSource),
									typeof(PhotoEditor),
									default(ImageSource));

		public string ErrorMessage
		{
			get => (string)GetValue(ErrorMessageProperty);
			set => SetValue(ErrorMessageProperty, value);
		}

		public static readonly BindableProperty ErrorMessageProperty =
			BindableProperty.Create(nameof(ErrorMessage),
									typeof(string),
									typeof(PhotoEditor),
									string.Empty);

		/// <summary>
		/// Set only while ImageSaving writes ImageBytes.
		/// </summary>
		bool _InternallyUpdatingImageBytes;

		static void ImageBytesPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var photoEditor = (PhotoEditor)bindable;
			photoEditor.OnImageBytesChanged();
		}

		public byte[] ImageBytes
		{
			get => (byte[])GetValue(ImageBytesProperty);
			set => SetValue(ImageBytesProperty, value);
		}

		public static readonly BindableProperty ImageBytesProperty =
			BindableProperty.Create(nameof(ImageBytes),
									typeof(byte[]),
									typeof(PhotoEditor),
									default(byte[]),
									propertyChanged: ImageBytesPropertyChanged);

		public int LongEdgeSize
		{
			get => (int)GetValue(LongEdgeSizeProperty);
			set => SetValue(LongEdgeSizeProperty, value);
		}

		public static readonly BindableProperty LongEdgeSizeProperty =
			BindableProperty.Create(nameof(LongEdgeSize),
									typeof(int),
									typeof(PhotoEditor),
									600);

		public int ShortEdgeSize
		{
			get => (int)GetValue(ShortEdgeSizeProperty);
			set => SetValue(ShortEdgeSizeProperty, value);
		}

		public static readonly BindableProperty ShortEdgeSizeProperty =
			BindableProperty.Create(nameof(ShortEdgeSize),
									typeof(int),
									typeof(PhotoEditor),
									540);

		public bool CanSave
		{
			get => (bool)GetValue(CanSaveProperty);
			set => SetValue(CanSaveProperty, value);
		}

		public static readonly BindableProperty CanSaveProperty =
			BindableProperty.Create(nameof(CanSave),
									typeof(bool),
									typeof(PhotoEditor));

		public string SavedFilePath
		{
			get => (string)GetValue(SavedFilePathProperty);
			set => SetValue(SavedFilePathProperty, value);
		}

		public static readonly BindableProperty SavedFilePathProperty =
			BindableProperty.Create(nameof(SavedFilePath),
									typeof(string),
									typeof(PhotoEditor));

		public bool IsEditing
		{
			get => (bool)GetValue(IsEditingProperty);
			set => SetValue(IsEditingProperty, value);
		}

		public static readonly BindableProperty IsEditingProperty =
			BindableProperty.Create(nameof(IsEditing),
									typeof(bool),
									typeof(PhotoEditor));

		static void SaveButtonTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var pe = (PhotoEditor)bindable;
			pe.SetToolbarItemText("Save", (string)newValue);
		}

		public string SaveButtonText
		{
			get => (string)GetValue(SaveButtonTextProperty);
			set => SetValue(SaveButtonTextProperty, value);
		}

		public static readonly BindableProperty SaveButtonTextProperty =
			BindableProperty.Create(nameof(SaveButtonText),
									typeof(string),
									typeof(PhotoEditor),
									defaultValue: "Save",
									propertyChanged: SaveButtonTextPropertyChanged);

		static void ResetButtonTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var pe = (PhotoEditor)bindable;
			pe.SetToolbarItemText("Reset", (string)newValue);
		}

		public string ResetButtonText
		{
			get => (string)GetValue(ResetButtonTextProperty);
			set => SetValue(ResetButtonTextProperty, value);
		}

		public static readonly BindableProperty ResetButtonTextProperty =
			BindableProperty.Create(nameof(ResetButtonText),
									typeof(string),
									typeof(PhotoEditor),
									defaultValue: "Reset",
									propertyChanged: ResetButtonTextPropertyChanged);

		/// <summary>
		/// Never read or written after construction.
		/// </summary>
		MemoryStream _SavedPhotoStream = new MemoryStream();

		public PhotoEditor()
		{
			InitializeComponent();

			RemoveToolbarItemByName("text,effects,flip,undo,redo");

			ImageEditor.ToolbarSettings.ToolbarItemSelected += ImageEditorToolbarSettings_ToolbarItemSelected;
		}

		/// <summary>
		/// Two-stage flow. While CanSave is false, Ok only accepts the initial crop and enables
		/// saving, and Cancel is blocked. Once CanSave is true, Save writes the file.
		/// </summary>
		void ImageEditorToolbarSettings_ToolbarItemSelected(object sender, ToolbarItemSelectedEventArgs e)
		{
			if (e.ToolbarItem.Name == "Cancel" && !CanSave)
			{
				//Ignore so editing carries on from when image first added.
				e.Cancel = true;
				return;
			}

			if (e.ToolbarItem.Name == "Ok" && !CanSave)
			{
				//Save initial crop rotion without saving file so editor is shown again before returning to profile
				//screen after first adding image.

				//On iOS the crop option needs to be removed otherwise changes are not seen.
				RemoveToolbarItemByName("crop");
				CanSave = true;
				return;
			}

			if (e.ToolbarItem.Name == "Save" && CanSave)
			{
				//Initiate the save process.
				var imageSaveSize = new Size(LongEdgeSize, ShortEdgeSize);

				try
				{
					ImageEditor.Save(".jpg", imageSaveSize);
				}
				catch (Exception)
				{
					//On iOS the parsing here is used to determine the ImageSaving arguement
					//required to initiate the save.
				}

				// Cancelling the toolbar selection leaves the real work to the ImageSaving
				// handler.
				e.Cancel = true;
			}
		}

		/// <summary>
		/// Runs when the editor saves. The built-in save is cancelled and the stream is written to
		/// a fixed cache file instead, so each save overwrites the previous temp.jpg.
		/// </summary>
		async void ImageEditor_ImageSaving(object sender, ImageSavingEventArgs args)
		{
			args.Cancel = true;

			//On Android and iOS an error occurs when saving an image the file is larger than 500 x 500 px so refactored to avoid.
			string filePath = Path.Combine(FileSystem.CacheDirectory, "temp.jpg");

			try
			{
				using (FileStream fileStream = File.Open(filePath, System.IO.FileMode.Create))
				{
					await args.Stream.CopyToAsync(fileStream);
					fileStream.Flush();
					fileStream.Close();
				}
			}
			catch
			{
				return;
			}

			// The flag keeps OnImageBytesChanged from feeding these bytes back into ImageSource,
			// which would reload the editor and clear SavedFilePath through ImageLoaded.
			_InternallyUpdatingImageBytes = true;
			ImageBytes = File.ReadAllBytes(filePath);
			_InternallyUpdatingImageBytes = false;
			SavedFilePath = filePath;
			IsEditing = false;
		}

		/// <summary>
		/// A new image clears SavedFilePath, so a path from an earlier save doesn't stay attached
		/// to a different photo.
		/// </summary>
		void ImageEditor_ImageLoaded(object sender, ImageLoadedEventArgs args)
		{
			//Set an initial crop image boundry to the desired image size if the loaded image does not match
			//the expected boundary.
			SetCroppingBoundary();

			//Reset the editor state anytime an image is loaded
			SavedFilePath = string.Empty;
		}

		void ImageEditor_EndReset(object sender, EndResetEventArgs args)
		{
			Reset();
		}

		/// <summary>
		/// Starts cropping to the LongEdgeSize:ShortEdgeSize ratio unless the rendered image
		/// already matches it within 0.01. With the defaults the target is 600/540 ≈ 1.111, so an
		/// image rendered at 1000 x 900 (≈1.111) skips cropping.
		/// </summary>
		void SetCroppingBoundary()
		{
			//Set an initial crop image boundry to the desired image size if the loaded image does not match
			//the expected boundary.

			var imageAspectRatio = ImageEditor.ActualImageRenderedBounds.Width / ImageEditor.ActualImageRenderedBounds.Height;
			// The cast avoids integer division. Without it 600 / 540 would give 1.
			var actualAspectRatio = (double)LongEdgeSize / ShortEdgeSize;

			//Allow for some small difference in aspect ratio, otherwise cropping will be immediately shown.
			if (Math.Abs(imageAspectRatio - actualAspectRatio) <= 0.01)
				return;

			// A ShortEdgeSize of zero makes the ratio infinite, so the tolerance test never passes
			// and cropping always starts.
			ImageEditor.ToggleCropping(LongEdgeSize, ShortEdgeSize, false);
			IsEditing = true;
		}

		/// <summary>
		/// Takes a comma-separated list of item names, as in the constructor.
		/// </summary>
		void RemoveToolbarItemByName(string toolbarItemName)
		{
			ImageEditor.SetToolbarItemVisibility(toolbarItemName, false);
		}

		/// <summary>
		/// Throws if no toolbar item has this name.
		/// </summary>
		void SetToolbarItemText(string toolbarItemName, string newText)
		{
			ImageEditor.ToolbarSettings.ToolbarItems.First(x => x.Name == toolbarItemName).Text = newText;
		}

		/// <summary>
		/// Called after the editor's reset. It returns to the first-load state, where Ok sets the
		/// crop again before Save is allowed.
		/// </summary>
		void Reset()
		{
			CanSave = false;
			IsEditing = false;

			SetCroppingBoundary();
		}

		/// <summary>
		/// Only outside changes to ImageBytes reach the editor. Null is ignored, so clearing the
		/// bytes leaves the current image shown.
		/// </summary>
		void OnImageBytesChanged()
		{
			if (_InternallyUpdatingImageBytes)
				return;

			if (ImageBytes == null)
				return;

			// Deferred to the main thread because ImageSource is bound to the editor view.
			Device.BeginInvokeOnMainThread(SetImageSourceFromImageBytes);
		}

		/// <summary>
		/// The bytes are captured once, and the factory returns a new stream over them on every call.
		/// </summary>
		void SetImageSourceFromImageBytes()
		{
			var imageBytes = ImageBytes;
			ImageSource = ImageSource.FromStream(() =>
			{
				return new MemoryStream(imageBytes);
			});
		}

		/// <summary>
		/// Any edit marks the control as editing. ImageSaving clears the flag after a successful
		/// write.
		/// </summary>
		void ImageEditor_ImageEdited(object sender, ImageEditedEventArgs e)
		{
			//Action to take when toolbar item other than Ok or Cancel
			IsEditing = true;
		}
	}
}
