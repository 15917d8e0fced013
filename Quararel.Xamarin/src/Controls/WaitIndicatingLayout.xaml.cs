/*
 * Shows or hides a busy overlay by changing the stacking order of the XAML-defined BusyGrid child
 * instead of toggling its visibility. Setting IsBusy fires a static change callback, which hands
 * off to the instance method that raises or lowers the grid. The message text and the two colours
 * are bindable values with defaults, available for binding.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Quararel.Xamarin.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WaitIndicatingLayout : AbsoluteLayout
    {
        /// <summary>
        /// Defaults to false. The change callback runs only when the value actually changes, so
        /// setting false on a new layout leaves BusyGrid wherever the XAML placed it.
        /// </summary>
        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create("IsBusy", typeof(bool), typeof(WaitIndicatingLayout), false, BindingMode.OneWay, null, propertyChanged: IsBusyPropertyChanged);

        public static readonly BindableProperty BusyMessageProperty = BindableProperty.Create("BusyMessage", typeof(string), typeof(WaitIndicatingLayout), defaultValue: "Please wait...", defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty ActivityIndicatorColorProperty = BindableProperty.Create("ActivityIndicatorColor", typeof(Color), typeof(WaitIndicatingLayout),
                                                                                                         defaultValue: Color.Green, defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty MessageColorProperty = BindableProperty.Create("MessageColor", typeof(Color), typeof(WaitIndicatingLayout),
                                                                                                        defaultValue: Color.Green, defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// A static callback is required by BindableProperty.Create, so this one casts the bindable
        /// and forwards to the instance handler.
        /// </summary>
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

        /// <summary>
        /// InitializeComponent creates BusyGrid from the XAML, and it must exist before any IsBusy
        /// change reaches OnIsBusyPropertyChanged.
        /// </summary>
        public WaitIndicatingLayout()
        {
            InitializeComponent();
        }

        /// <summary>
        /// RaiseChild moves BusyGrid to the end of Children so it draws over its siblings.
        /// LowerChild moves it to the front so they cover it.
        /// </summary>
        void OnIsBusyPropertyChanged()
        {
            if (this.IsBusy)
                this.RaiseChild(this.BusyGrid);
            else
                this.LowerChild(this.BusyGrid);
        }
    }
}
