namespace Quararel.Maui.Controls
{
    /// <summary>
    /// Lays its content over the whole area and covers it with a busy overlay (indicator and
    /// message) while IsBusy is true. MAUI copy of the Xamarin.Forms twin.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WaitIndicatingLayout : AbsoluteLayout
    {
        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create("IsBusy", typeof(bool), typeof(WaitIndicatingLayout), false, BindingMode.OneWay, null, propertyChanged: IsBusyPropertyChanged);

        public static readonly BindableProperty BusyMessageProperty = BindableProperty.Create("BusyMessage", typeof(string), typeof(WaitIndicatingLayout), defaultValue: "Please wait...", defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty ActivityIndicatorColorProperty = BindableProperty.Create("ActivityIndicatorColor", typeof(Color), typeof(WaitIndicatingLayout),
                                                                                                         defaultValue: Colors.Green, defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty MessageColorProperty = BindableProperty.Create("MessageColor", typeof(Color), typeof(WaitIndicatingLayout),
                                                                                                        defaultValue: Colors.Green, defaultBindingMode: BindingMode.OneWay);

        private static void IsBusyPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var indicator = (WaitIndicatingLayout)bindable;
            indicator.OnIsBusyPropertyChanged();
        }

        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }

        public string BusyMessage
        {
            get { return (string)GetValue(BusyMessageProperty); }
            set { SetValue(BusyMessageProperty, value); }
        }

        public Color ActivityIndicatorColor
        {
            get { return (Color)GetValue(ActivityIndicatorColorProperty); }
            set { SetValue(ActivityIndicatorColorProperty, value); }
        }

        public Color MessageColor
        {
            get { return (Color)GetValue(MessageColorProperty); }
            set { SetValue(MessageColorProperty, value); }
        }

        public WaitIndicatingLayout()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Content added after the overlay fills the whole area (the Xamarin twin's ContentPresenter did this).
        /// </summary>
        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);
            if (child is BindableObject view && child != BusyGrid && GetLayoutFlags(view) == Microsoft.Maui.Layouts.AbsoluteLayoutFlags.None)
            {
                SetLayoutFlags(view, Microsoft.Maui.Layouts.AbsoluteLayoutFlags.All);
                SetLayoutBounds(view, new Rect(0, 0, 1, 1));
            }
        }

        void OnIsBusyPropertyChanged()
        {
            // Keeps the overlay drawn above the content while busy.
            if (BusyGrid != null)
                BusyGrid.ZIndex = this.IsBusy ? 1 : -1;
        }
    }
}
