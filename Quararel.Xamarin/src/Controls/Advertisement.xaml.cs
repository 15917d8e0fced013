/*
 * Rotates through a bound set of advertisement items on a repeating timer, showing each item's
 * image in a button and opening its action link when the button is tapped. A System.Timers timer
 * is rebuilt whenever IntervalSeconds changes and fires on a worker thread. Each tick first
 * advances _CurrentAd in Position order, then passes the visual update to the main thread. The
 * image URL and the requested height are both picked from the screen width in device-independent
 * units, using the same four size bands. Disposing stops and releases the timer.
 */
using Quararel.Xamarin.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Quararel.Xamarin.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Advertisement : StackLayout, IDisposable
    {
        #region Fields

        /// <summary>
        /// The whole timer is replaced by ResetTimer instead of having its interval changed in
        /// place.
        /// </summary>
        private System.Timers.Timer _IntervalTimer = null;
        /// <summary>
        /// The timer thread advances this and main-thread callbacks read it; null means no ad has
        /// been selected yet or the source is empty.
        /// </summary>
        private AdvertisementItem? _CurrentAd = null;
        private bool _IsDisposed = false;

        #endregion Fields

        #region Properties

        /// <summary>
        /// The default is an empty list, so without a binding every tick clears the current ad and
        /// hides the control.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(
                nameof(ItemsSource),
                typeof(IEnumerable<AdvertisementItem>),
                typeof(Advertisement),
                new List<AdvertisementItem>(),
                BindingMode.TwoWay);

        public IEnumerable<AdvertisementItem> ItemsSource
        {
            get { return (IEnumerable<AdvertisementItem>)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public static readonly BindableProperty IntervalSecondsProperty =
          BindableProperty.Create(
              nameof(IntervalSeconds),
              typeof(int),
              typeof(Advertisement),
              10,
              BindingMode.TwoWay,
              propertyChanged: IntervalSecondsPropertyChanged);

        /// <summary>
        /// Any new interval rebuilds the timer, so the countdown starts again from zero and does
        /// not keep the time already elapsed.
        /// </summary>
        private static void IntervalSecondsPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (Advertisement)bindable;
            control.ResetTimer();
        }

        public int IntervalSeconds
        {
            get { return (int)GetValue(IntervalSecondsProperty); }
            set { SetValue(IntervalSecondsProperty, value); }
        }

        #endregion Properties

        #region Methods

        public Advertisement()
        {
            InitializeComponent();
            // Nothing is shown until the first interval elapses, which is 10 seconds with the
            // default value.
            ResetTimer();
        }

        private void ResetTimer()
        {
            // The handler is detached before disposal so the old timer no longer drives this
            // control.
            if (_IntervalTimer != null)
            {
                _IntervalTimer.Stop();
                _IntervalTimer.Elapsed -= IntervalTimer_Elapsed;
                _IntervalTimer.Dispose();
            }

            // Seconds become milliseconds, so 10 gives 10000; AutoReset keeps the timer firing
            // every interval.
            _IntervalTimer = new System.Timers.Timer(IntervalSeconds * 1000)
            {
                AutoReset = true
            };
            _IntervalTimer.Elapsed += IntervalTimer_Elapsed;
            _IntervalTimer.Start();
        }

        private void IntervalTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            var item = (System.Timers.Timer)sender;
            UpdateCurrentAd();
            UpdateDisplay();
        }

        private void UpdateCurrentAd()
        {
            if (ItemsSource == null || !ItemsSource.Any())
            {
                _CurrentAd = null;
                return;
            }

            // Sorting by Position sets the rotation order, whatever order the source has.
            AdvertisementItem[] items = ItemsSource.OrderBy(x => x.Position).ToArray();

            //start the ads or rotate to the start
            if (_CurrentAd == null || _CurrentAd.Position >= ItemsSource.Max(x => x.Position))
            {
                // With positions 1, 2 and 3, an ad at 3 wraps back to the item at 1, while an ad
                // at 1 moves to array index 1, the item at 2.
                _CurrentAd = items.First();
                return;
            }

            //rotate to the next ad
            _CurrentAd = items.ElementAt(Array.IndexOf(items, _CurrentAd) + 1);
        }

        /// <summary>
        /// A missing or blank ImageUrl hides the whole control instead of showing an empty button.
        /// </summary>
        private void UpdateDisplay()
        {
            if (string.IsNullOrWhiteSpace(_CurrentAd?.ImageUrl))
            {
                Dispatcher.BeginInvokeOnMainThread(() =>
                {
                    IsVisible = false;
                });
            }
            else
            {
                Dispatcher.BeginInvokeOnMainThread(() =>
                {
                    // Checked again because the timer thread may change _CurrentAd between queuing
                    // this callback and the moment it runs.
                    if (string.IsNullOrWhiteSpace(_CurrentAd?.ImageUrl))
                    {
                        return;
                    }

                    IsVisible = true;
                    SetRequestedHeightBasedOnScreenWidth();
                    Uri uri = GetUriBasedOnScreenWidth(_CurrentAd.ImageUrl);
                    AdImageButton.Source = ImageSource.FromUri(uri);
                });
            }
        }

        /// <summary>
        /// The bands are 1024 and up, 768 and up, 360 and up, and below 360; a width of about 411
        /// falls in the third band and gets a height of 56.
        /// </summary>
        private void SetRequestedHeightBasedOnScreenWidth()
        {
            double screenWidth = GetScreenWidth();

            if (screenWidth >= 1024)//XL
            {
                HeightRequest = 156d;
            }
            else if (screenWidth >= 768)//L
            {
                HeightRequest = 119d;
            }
            else if (screenWidth >= 360)//M
            {
                HeightRequest = 56d;
            }
            else//S
            {
                HeightRequest = 50d;
            }
        }

        /// <summary>
        /// The "XYZ" placeholder in the URL is replaced with the band's width, so a width of about
        /// 411 requests the "360" image.
        /// </summary>
        private Uri GetUriBasedOnScreenWidth(string url)
        {
            string width = string.Empty;
            double screenWidth = GetScreenWidth();
            if (screenWidth >= 1024)//XL
            {
                width = "1024";
            }
            else if (screenWidth >= 768)//L
            {
                width = "768";
            }
            else if (screenWidth >= 360)//M
            {
                width = "360";
            }
            else//S
            {
                width = "320";
            }

            return new Uri(url.Replace("XYZ", width));
        }

        /// <summary>
        /// Pixel width divided by density gives device-independent units; for example 1080 pixels
        /// at density 2.625 is about 411.4.
        /// </summary>
        private double GetScreenWidth()
        {
            return DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density;
        }

        /// <summary>
        /// Does nothing when the current ad has no action URL; otherwise it opens that URL in the
        /// browser.
        /// </summary>
        private async void AdImageButton_Clicked(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(_CurrentAd?.ActionUrl))
            {
                return;
            }

            await Browser.OpenAsync(new Uri(_CurrentAd.ActionUrl));
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// _IsDisposed makes repeated calls stop and release the timer only once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_IsDisposed)
            {
                return;
            }

            if (disposing)
            {
                _IntervalTimer.Stop();
                _IntervalTimer.Dispose();
            }

            _IsDisposed = true;
        }

        #endregion Methods
    }
}
