using SkiaSharp;

namespace Quararel.Maui.Controls {
    /// <summary>
    /// A signature box: the user draws, Accept turns the strokes into a JPEG in ImageBytes, Clear
    /// empties it (SignatureCleared). Setting ImageBytes shows that image instead. MAUI copy of the
    /// Xamarin.Forms twin; the strokes are drawn on a MAUI GraphicsView.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignaturePad : PrimaryControlBase {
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
        /// Set by the app to whether it loaded a saved signature. Held only: the box shows a saved
        /// signature through ImageBytes and is open for drawing otherwise, as in the Xamarin.Forms twin.
        /// </summary>
        public static readonly BindableProperty IsShowSignaturePadProperty =
            BindableProperty.Create(nameof(IsShowSignaturePad), typeof(bool), typeof(SignaturePad), true);

        public bool IsShowSignaturePad {
            get => (bool)GetValue(IsShowSignaturePadProperty);
            set => SetValue(IsShowSignaturePadProperty, value);
        }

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

        readonly StrokesDrawable _Strokes = new StrokesDrawable();

        bool _HasStrokes => _Strokes.Strokes.Count > 0;

        public SignaturePad() {
            ClearCommand = new Command(Clear, CanClear);
            AcceptCommand = new Command(Accept, CanAccept);
            InitializeComponent();
            SigView.Drawable = _Strokes;
        }

        private bool CanClear() {
            return _HasStrokes || ShowImage;
        }

        private void Clear() {
            _Strokes.Strokes.Clear();
            SigView.Invalidate();
            ImageSource = null;
            UpdateCanExecuteOnCommands();
            OnSignatureCleared();
        }
        public event EventHandler<EventArgs> SignatureCleared;

        protected void OnSignatureCleared() {
            SignatureCleared?.Invoke(this, new EventArgs());
        }

        private bool CanAccept() {
            return _HasStrokes && !ShowImage;
        }

        private void Accept() {
            ImageBytes = CreateFinalImage();
        }

        private void UpdateImageShown() {
            ShowImage = ImageSource != null;
        }

        void SigView_StartInteraction(object sender, TouchEventArgs e) {
            _Strokes.Strokes.Add(new List<PointF>(e.Touches));
            SigView.Invalidate();
            UpdateCanExecuteOnCommands();
        }

        void SigView_DragInteraction(object sender, TouchEventArgs e) {
            if (_Strokes.Strokes.Count == 0)
                return;
            _Strokes.Strokes[^1].AddRange(e.Touches);
            SigView.Invalidate();
        }

        private void UpdateCanExecuteOnCommands() {
            MainThread.BeginInvokeOnMainThread(() => {
                ClearCommand.ChangeCanExecute();
                AcceptCommand.ChangeCanExecute();
            });
        }

        public static readonly BindableProperty AcceptButtonBGColorProperty =
            BindableProperty.Create(nameof(AcceptButtonBGColor),
                typeof(Color),
                typeof(SignaturePad),
                Colors.Green);

        public Color AcceptButtonBGColor {
            get => (Color)GetValue(AcceptButtonBGColorProperty);
            set => SetValue(AcceptButtonBGColorProperty, value);
        }

        /// <summary>The strokes drawn black on white at SignatureWidth x SignatureHeight, as JPEG bytes.</summary>
        private byte[] CreateFinalImage() {
            var imageInfo = new SKImageInfo(SignatureWidth, SignatureHeight);
            float scaleX = SigView.Width > 0 ? (float)(SignatureWidth / SigView.Width) : 1f;
            float scaleY = SigView.Height > 0 ? (float)(SignatureHeight / SigView.Height) : 1f;
            using var paint = new SKPaint { IsAntialias = true, Color = SKColors.Black, StrokeWidth = 2, Style = SKPaintStyle.Stroke, StrokeCap = SKStrokeCap.Round };
            using var signatureSurface = SKSurface.Create(imageInfo);
            var canvas = signatureSurface.Canvas;
            canvas.Clear(SKColors.White);
            foreach (var stroke in _Strokes.Strokes) {
                for (int i = 1; i < stroke.Count; i++)
                    canvas.DrawLine(stroke[i - 1].X * scaleX, stroke[i - 1].Y * scaleY, stroke[i].X * scaleX, stroke[i].Y * scaleY, paint);
            }
            canvas.Flush();
            using SKImage image = signatureSurface.Snapshot();
            using var encoded = image.Encode(SKEncodedImageFormat.Jpeg, 75);
            return encoded.ToArray();
        }

        class StrokesDrawable : IDrawable {
            public List<List<PointF>> Strokes { get; } = new List<List<PointF>>();

            public void Draw(ICanvas canvas, RectF dirtyRect) {
                canvas.StrokeColor = Colors.Black;
                canvas.StrokeSize = 2;
                foreach (var stroke in Strokes) {
                    for (int i = 1; i < stroke.Count; i++)
                        canvas.DrawLine(stroke[i - 1], stroke[i]);
                }
            }
        }
    }
}
