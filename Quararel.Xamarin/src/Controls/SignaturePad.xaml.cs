/*
 * A signature-capture control that wraps the XAML-declared SFSig pad with Clear and Accept
 * commands and returns the accepted signature as bytes. Strokes set _HasStrokes and refresh both
 * commands. Accept asks the pad to save, and its Saved handler redraws the pad image onto a white
 * SignatureWidth by SignatureHeight surface and stores the bytes in ImageBytes. Setting ImageBytes
 * builds ImageSource, which sets ShowImage, which again refreshes which commands can run.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Device = Xamarin.Forms.Device;
using System.IO;
using SkiaSharp;
using Xamarin.Essentials;
using Quararel.Xamarin.Extensions;

namespace Quararel.Xamarin.Controls {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignaturePad : PrimaryControlBase {
        /// <summary>
        /// Only ImageBytes changes and Clear set this property; its change callback keeps ShowImage
        /// in step with it.
        /// </summary>
        private static readonly BindableProperty ImageSourceProperty =
            BindableProperty.Create(propertyName: nameof(ImageSource),
                returnType: typeof(ImageSource),
                declaringType: typeof(SignaturePad),
                propertyChanged: ImageSourcePropertyChanged);

        public static void ImageSourcePropertyChanged(BindableObject bindable, object oldValue, object newValue) {
            SignaturePad signaturePad = (SignaturePad)bindable;
            signaturePad.UpdateImageShown();
        }

        public ImageSource ImageSource {
            get => (ImageSource)GetValue(ImageSourceProperty);
            private set => SetValue(ImageSourceProperty, value);
        }

        public static readonly BindableProperty ImageBytesProperty =
            BindableProperty.Create(propertyName: nameof(ImageBytes),
                returnType: typeof(byte[]),
                declaringType: typeof(SignaturePad),
                defaultBindingMode: BindingMode.OneWay,
                propertyChanged: ImageBytesPropertyChanged);

        /// <summary>
        /// Null bytes remove the image. Otherwise the stream factory wraps the same array in a new
        /// MemoryStream on each call, so the source can be loaded more than once.
        /// </summary>
        private static void ImageBytesPropertyChanged(BindableObject bindable, object oldValue, object newValue) {
            SignaturePad signaturePad = (SignaturePad)bindable;
            if (newValue != null) {
                byte[] imageData = (byte[])newValue;
                signaturePad.ImageSource = ImageSource.FromStream(() => new MemoryStream(imageData));
            } else {
                signaturePad.ImageSource = null;
            }
        }

        public byte[] ImageBytes {
            get => (byte[])GetValue(ImageBytesProperty);
            set => SetValue(ImageBytesProperty, value);
        }

        /// <summary>
        /// ShowImage is true exactly when ImageSource is non-null. Its change callback recomputes
        /// both commands, because each of them depends on it.
        /// </summary>
        public static readonly BindableProperty ShowImageProperty =
            BindableProperty.Create(propertyName: nameof(ShowImage),
                returnType: typeof(bool),
                declaringType: typeof(SignaturePad),
                propertyChanged: ShowImagePropertyChanged);

        private static void ShowImagePropertyChanged(BindableObject bindable, object oldValue, object newValue) {
            SignaturePad signaturePad = (SignaturePad)bindable;
            signaturePad.UpdateCanExecuteOnCommands();
        }

        public bool ShowImage {
            get => (bool)GetValue(ShowImageProperty);
            private set => SetValue(ShowImageProperty, value);
        }

        /// <summary>
        /// SignatureHeight and SignatureWidth give the pixel size of the final image, 320×90 by
        /// default. The pad image is stretched to exactly this size, so its aspect ratio is not
        /// kept.
        /// </summary>
        public static readonly BindableProperty SignatureHeightProperty =
            BindableProperty.Create(nameof(SignatureHeight),
                typeof(int),
                typeof(SignaturePad),
                defaultValue: 90);

        public int SignatureHeight {
            get => (int)GetValue(SignatureHeightProperty);
            set => SetValue(SignatureHeightProperty, value);
        }


        public static readonly BindableProperty SignatureWidthProperty =
            BindableProperty.Create(nameof(SignatureWidth),
                typeof(int),
                typeof(SignaturePad),
                defaultValue: 320);

        public int SignatureWidth {
            get => (int)GetValue(SignatureWidthProperty);
            set => SetValue(SignatureWidthProperty, value);
        }


        public Command ClearCommand { get; }
        public Command AcceptCommand { get; }

        /// <summary>
        /// Only the pad's StrokeStarted handler sets this to true, and only its Cleared handler
        /// sets it back to false.
        /// </summary>
        bool _HasStrokes;

        /// <summary>
        /// The commands are created before InitializeComponent so that XAML bindings to them find
        /// instances that are not null.
        /// </summary>
        public SignaturePad() {
            ClearCommand = new Command(Clear, CanClear);
            AcceptCommand = new Command(Accept, CanAccept);
            InitializeComponent();
        }

        /// <summary>
        /// Clear can run while there is unsaved ink or while an image is shown.
        /// </summary>
        private bool CanClear() {
            return _HasStrokes || ShowImage;
        }

        /// <summary>
        /// Setting ImageSource to null turns ShowImage off, but ImageBytes keeps the last accepted
        /// value.
        /// </summary>
        private void Clear() {
            SFSig.Clear();
            ImageSource = null;
            UpdateCanExecuteOnCommands();
            OnSignatureCleared();
        }
        // Occurs when clicked the clear button.
        public event EventHandler<EventArgs> SignatureCleared;

        protected void OnSignatureCleared() {
            SignatureCleared?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Accept needs ink and no image on show, so an accepted signature cannot be saved again
        /// until it is cleared.
        /// </summary>
        private bool CanAccept() {
            return _HasStrokes && !ShowImage;
        }

        /// <summary>
        /// Save produces no bytes here; the result arrives later through SFSig_Saved.
        /// </summary>
        private void Accept() {
            SFSig.Save();
        }

        private void UpdateImageShown() {
            ShowImage = ImageSource != null;
        }

        void SFSig_StrokeStarted(object sender, Syncfusion.XForms.Core.CancelEventArgs e) {
            _HasStrokes = true;
            UpdateCanExecuteOnCommands();
        }

        /// <summary>
        /// Command state changes go to the main thread because they update bound buttons, and they
        /// can be called from property callbacks or pad events.
        /// </summary>
        private void UpdateCanExecuteOnCommands() {
            Device.BeginInvokeOnMainThread(() => {
                ClearCommand.ChangeCanExecute();
                AcceptCommand.ChangeCanExecute();
            });
        }



        public static readonly BindableProperty AcceptButtonBGColorProperty =
            BindableProperty.Create(nameof(AcceptButtonBGColor),
                typeof(Color),
                typeof(SignaturePad),
                Color.Green);

        public Color AcceptButtonBGColor {
            get => (Color)GetValue(AcceptButtonBGColorProperty);
            set => SetValue(AcceptButtonBGColorProperty, value);
        }

        /// <summary>
        /// This handler is async void because it handles an event, so exceptions from
        /// CreateFinalImage never reach the code that called Save.
        /// </summary>
        private async void SFSig_Saved(object sender, EventArgs e) {
            await CreateFinalImage(SFSig.ImageSource);
        }

        private void SFSig_Cleared(object sender, EventArgs e) {
            _HasStrokes = false;
            UpdateCanExecuteOnCommands();
        }

        /// <summary>
        /// For example, a 600×200 pad image is stretched into a 320×90 white canvas. The snapshot
        /// bytes go to ImageBytes, which sets ImageSource and ShowImage and so disables Accept. A
        /// null source leaves everything as it was.
        /// </summary>
        private async Task CreateFinalImage(ImageSource imageSource) {
            if (imageSource == null) {
                return;
            }
            // Create final image with white background at size we want and resize original
            // sig image into it.
            using (var skbmap = await imageSource.GetSKBitmapAsync()) {
                var imageInfo = new SKImageInfo(SignatureWidth, SignatureHeight);
                var paint = new SKPaint() {
                    IsAntialias = true,
                    FilterQuality = SKFilterQuality.High
                };
                using (var signatureSurface = SKSurface.Create(imageInfo)) {
                    var canvas = signatureSurface.Canvas;
                    // The white fill comes first so that transparent parts of the pad image end up
                    // white instead of transparent.
                    canvas.Clear(SKColors.White);
                    canvas.DrawBitmap(skbmap, imageInfo.Rect, paint);
                    canvas.Flush();
                    SKImage image = signatureSurface.Snapshot();
                    ImageBytes = image.GetBytes();
                } //signatureSurface disposed
            } //skmap disposed
        }
    
    }
}
