/*
 * Keeps a formatted display string and a clear-button flag in step with the bindable Date, Time,
 * IncludeTime and AllowValueToBeCleared values, and drives two Syncfusion popups for picking them.
 * Each change to those properties reruns SetDateAndTimeString, which writes DateAndTimeString and
 * ShowClearButton. The icon button opens the date popup. Its OK handler may then open the time
 * popup when IncludeTime is set. The clear button nulls both values, which empties the string.
 */
using Quararel.Xamarin.Resources;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Quararel.Xamarin.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DatePicker : PrimaryControlBase
    {
        /// <summary>
        /// "d" is the current culture's short date pattern; the second pattern adds a 12-hour clock
        /// with an AM/PM designator, so a Time of 14:05 shows as "02:05 PM" after the date.
        /// </summary>
        const string DateOnlyFormatString = "d";
        const string DateAndTimeFormatString = "MM/dd/yyyy hh:mm tt";

        /// <summary>
        /// DateTime.Now.Date is evaluated once, when the static field is initialized, so every
        /// instance defaults to the day the type was first loaded.
        /// </summary>
        public static readonly BindableProperty DateProperty = BindableProperty.Create("Date", typeof(DateTime?), typeof(DatePicker), DateTime.Now.Date, BindingMode.TwoWay, propertyChanged: DatePropertyChanged);
        static void DatePropertyChanged(BindableObject bindable, object oldValue, object newValue) => ((DatePicker)bindable).SetDateAndTimeString();
        public DateTime? Date
        {
            get => (DateTime?)GetValue(DateProperty);
            set => SetValue(DateProperty, value);
        }

        public static readonly BindableProperty IncludeTimeProperty = BindableProperty.Create("IncludeTime", typeof(bool), typeof(DatePicker), false, BindingMode.TwoWay, propertyChanged: IncludeTimePropertyChanged);
        static void IncludeTimePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var datePicker = (DatePicker)bindable;
            datePicker.SetDateAndTimeString();
            datePicker.SetImageButtonStyle();
        }        
        public bool IncludeTime
        {
            get => (bool)GetValue(IncludeTimeProperty);
            set => SetValue(IncludeTimeProperty, value);
        }

        /// <summary>
        /// The default is a zero TimeSpan, not null, so with IncludeTime on, a new control shows
        /// 12:00 AM.
        /// </summary>
        public static readonly BindableProperty TimeProperty = BindableProperty.Create("Time", typeof(TimeSpan?), typeof(DatePicker), new TimeSpan(), BindingMode.TwoWay, propertyChanged: TimePropertyChanged);
        static void TimePropertyChanged(BindableObject bindable, object oldValue, object newValue) => ((DatePicker)bindable).SetDateAndTimeString();
        public TimeSpan? Time
        {
            get => (TimeSpan?)GetValue(TimeProperty);
            set => SetValue(TimeProperty, value);
        }

        /// <summary>
        /// OneWayToSource pushes the computed string out to the bound source; the control itself is
        /// the only writer, through the private setter.
        /// </summary>
        public static readonly BindableProperty DateAndTimeStringProperty = BindableProperty.Create(nameof(DateAndTimeString), typeof(string), typeof(DatePicker), string.Empty, BindingMode.OneWayToSource);
        public string DateAndTimeString
        {
            get => (string)GetValue(DateAndTimeStringProperty);
            private set => SetValue(DateAndTimeStringProperty, value);
        }
        
        /// <summary>
        /// Derived state: true only while Date has a value and AllowValueToBeCleared is true.
        /// </summary>
        public static readonly BindableProperty ShowClearButtonProperty = BindableProperty.Create("ShowClearButton", typeof(bool), typeof(DatePicker), false, BindingMode.OneWay);
        public bool ShowClearButton
        {
            get => (bool)GetValue(ShowClearButtonProperty);
            private set => SetValue(ShowClearButtonProperty, value);
        }

        public static readonly BindableProperty AllowValueToBeClearedProperty = BindableProperty.Create("AllowValueToBeCleared", typeof(bool), typeof(DatePicker), true, BindingMode.OneWay, propertyChanged: AllowValueToBeClearedPropertyChanged);
        static void AllowValueToBeClearedPropertyChanged(BindableObject bindable, object oldValue, object newValue) => ((DatePicker)bindable).SetDateAndTimeString();
        public bool AllowValueToBeCleared
        {
            get => (bool)GetValue(AllowValueToBeClearedProperty);
            set => SetValue(AllowValueToBeClearedProperty, value);
        }

        public static readonly BindableProperty IsDisabledProperty = BindableProperty.Create("IsDisabled", typeof(bool), typeof(DatePicker), false, BindingMode.TwoWay);
        public bool IsDisabled
        {
            get => (bool)GetValue(IsDisabledProperty);
            set => SetValue(IsDisabledProperty, value);
        }

        public DatePicker()
        {
           InitializeComponent();
           // Property-changed callbacks do not fire for default values, so the initial string is
           // built here.
           SetDateAndTimeString();
        }

        void SetDateAndTimeString()
        {
            if (!Date.HasValue)
            {
                DateAndTimeString = string.Empty;
                ShowClearButton = false;
                return;
            }

            // Rebuilding from year, month and day drops any time-of-day carried in Date, so only
            // Time contributes the clock part.
            var datetime = new DateTime(Date.Value.Year, Date.Value.Month, Date.Value.Day);
            var format = DateOnlyFormatString;
            // If IncludeTime is on but Time is null, the date-only format is used.
            if (IncludeTime && Time.HasValue)
            {
                // TimeSpan addition rolls over, so a Time of 25 hours moves the shown date forward
                // one day and shows 01:00 AM.
                datetime = datetime + Time.Value;
                format = DateAndTimeFormatString;
            }

            DateAndTimeString = datetime.ToString(format);

            ShowClearButton = AllowValueToBeCleared;
        }

        void SetImageButtonStyle()
        {
            // The date style is applied first and is replaced only when IncludeTime is true, so
            // switching IncludeTime off restores the date style.
            IconImageButton.Style = (Style)DefaultStyles.SharedInstance["DatePickerImageButtonStyle"];
            if (IncludeTime)
            {
                IconImageButton.Style = (Style)DefaultStyles.SharedInstance["DateTimePickerImageButtonStyle"];
            }
        }
        
        void IconImageButton_Clicked(object sender, EventArgs e)
        {
            ShowDatePicker();
        }

        void SFDatePicker_CancelClicked(object sender, Syncfusion.XForms.Pickers.DateChangedEventArgs e)
        {
            HideDatePicker();
        }

        void SFDatePicker_OkClicked(object sender, Syncfusion.XForms.Pickers.DateChangedEventArgs e)
        {
            // The popup's date is copied only when Date is null; an existing Date is kept as it
            // is.
            if (!Date.HasValue)
            {
                Date = SFDatePicker.Date;
            }
            HideDatePicker();

            if (IncludeTime)
            {
                if (!Time.HasValue)
                {
                    // Seeds Time with the current time of day, for example 14:05:30, so the time
                    // popup has a starting value.
                    Time = DateTime.Now - DateTime.Now.Date;
                }
                ShowTimePicker();
            }
        }

        void SFTimePicker_CancelClicked(object sender, Syncfusion.XForms.Pickers.TimeChangedEventArgs e)
        {
            HideTimePicker();
        }

        void SFTimePicker_OkClicked(object sender, Syncfusion.XForms.Pickers.TimeChangedEventArgs e)
        {
            // As with the date popup, the chosen time is copied only when Time is null.
            if (!Time.HasValue)
            {
                Time = SFTimePicker.Time;
            }
            HideTimePicker();
        }

        void ShowDatePicker()
        {
            SFDatePicker.IsOpen = true;
        }

        void ShowTimePicker()
        {
            SFTimePicker.IsOpen = true;
        }

        void HideDatePicker()
        {
            SFDatePicker.IsOpen = false;
        }

        void HideTimePicker()
        {
            SFTimePicker.IsOpen = false;
        }

        void ClearButton_Clicked(object sender, EventArgs e)
        {
            // default for a nullable is null; setting Date to null makes SetDateAndTimeString
            // empty the string and hide the clear button.
            Date = default;
            Time = default;
        }        
    }
}
