// Stand-in for Syncfusion.Maui.Picker's SfDatePicker and SfDateTimePicker: MAUI views that hold SelectedDate, show a
// MAUI DatePicker (plus a TimePicker for SfDateTimePicker) with Cancel / OK buttons (always in Default mode, only
// while IsOpen in the dialog modes), raise SelectionChanged when the date changes and OkButtonClicked /
// CancelButtonClicked when those buttons are pressed.
using Microsoft.Maui.Controls;
using Syncfusion.Maui.Core;

namespace Syncfusion.Maui.Picker
{
    public enum PickerMode { Default, Dialog, RelativeDialog }

    public enum PickerDateFormat { Default, MM_dd_yyyy }

    public enum PickerTimeFormat { Default, hh_mm_tt }

    public class PickerFooterView : BindableObject
    {
        public double Height { get; set; } = 40;
    }

    /// <summary>Column captions; held only, the stand-in draws no columns.</summary>
    public class DateTimePickerColumnHeaderView : BindableObject
    {
        public static readonly BindableProperty DayHeaderTextProperty = Create(nameof(DayHeaderText));
        public static readonly BindableProperty MonthHeaderTextProperty = Create(nameof(MonthHeaderText));
        public static readonly BindableProperty YearHeaderTextProperty = Create(nameof(YearHeaderText));
        public static readonly BindableProperty HourHeaderTextProperty = Create(nameof(HourHeaderText));
        public static readonly BindableProperty MinuteHeaderTextProperty = Create(nameof(MinuteHeaderText));
        public static readonly BindableProperty MeridiemHeaderTextProperty = Create(nameof(MeridiemHeaderText));

        static BindableProperty Create(string name) =>
            BindableProperty.Create(name, typeof(string), typeof(DateTimePickerColumnHeaderView), string.Empty);

        public string DayHeaderText { get => (string)GetValue(DayHeaderTextProperty); set => SetValue(DayHeaderTextProperty, value); }
        public string MonthHeaderText { get => (string)GetValue(MonthHeaderTextProperty); set => SetValue(MonthHeaderTextProperty, value); }
        public string YearHeaderText { get => (string)GetValue(YearHeaderTextProperty); set => SetValue(YearHeaderTextProperty, value); }
        public string HourHeaderText { get => (string)GetValue(HourHeaderTextProperty); set => SetValue(HourHeaderTextProperty, value); }
        public string MinuteHeaderText { get => (string)GetValue(MinuteHeaderTextProperty); set => SetValue(MinuteHeaderTextProperty, value); }
        public string MeridiemHeaderText { get => (string)GetValue(MeridiemHeaderTextProperty); set => SetValue(MeridiemHeaderTextProperty, value); }
    }

    public class DateTimeSelectionChangedEventArgs : EventArgs
    {
        public DateTime? OldValue { get; init; }
        public DateTime? NewValue { get; init; }
    }

    /// <summary>What SfDatePicker and SfDateTimePicker share.</summary>
    public abstract class DatePickerViewBase : SfView
    {
        public static readonly BindableProperty SelectedDateProperty = BindableProperty.Create(nameof(SelectedDate), typeof(DateTime?),
            typeof(DatePickerViewBase), null, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((DatePickerViewBase)b).OnSelectedDateChanged((DateTime?)o, (DateTime?)n),
            coerceValue: (b, v) => v ?? ((DatePickerViewBase)b).SelectedDate);

        public static readonly BindableProperty MinimumDateProperty = BindableProperty.Create(nameof(MinimumDate), typeof(DateTime),
            typeof(DatePickerViewBase), new DateTime(1900, 1, 1), propertyChanged: (b, o, n) => ((DatePickerViewBase)b)._DatePicker.MinimumDate = (DateTime)n);

        public static readonly BindableProperty MaximumDateProperty = BindableProperty.Create(nameof(MaximumDate), typeof(DateTime),
            typeof(DatePickerViewBase), new DateTime(2100, 12, 31), propertyChanged: (b, o, n) => ((DatePickerViewBase)b)._DatePicker.MaximumDate = (DateTime)n);

        public static readonly BindableProperty ModeProperty = BindableProperty.Create(nameof(Mode), typeof(PickerMode),
            typeof(DatePickerViewBase), PickerMode.Default, propertyChanged: (b, o, n) => ((DatePickerViewBase)b).UpdateVisibility());

        public static readonly BindableProperty IsOpenProperty = BindableProperty.Create(nameof(IsOpen), typeof(bool),
            typeof(DatePickerViewBase), false, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((DatePickerViewBase)b).UpdateVisibility());

        public static readonly BindableProperty FooterViewProperty = BindableProperty.Create(nameof(FooterView), typeof(PickerFooterView),
            typeof(DatePickerViewBase), null, propertyChanged: (b, o, n) => ((DatePickerViewBase)b)._Footer.HeightRequest = ((PickerFooterView)n)?.Height ?? 40);

        readonly Microsoft.Maui.Controls.DatePicker _DatePicker = new();
        readonly TimePicker _TimePicker;
        readonly Grid _Footer;
        readonly VerticalStackLayout _Panel;

        protected DatePickerViewBase(bool withTime)
        {
            _DatePicker.MinimumDate = MinimumDate;
            _DatePicker.MaximumDate = MaximumDate;
            _DatePicker.DateSelected += (s, e) => SelectedDate = e.NewDate?.Date + (SelectedDate?.TimeOfDay ?? TimeSpan.Zero);
            _Panel = new VerticalStackLayout { _DatePicker };
            if (withTime)
            {
                _TimePicker = new TimePicker();
                _TimePicker.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == nameof(TimePicker.Time) && _TimePicker.Time is TimeSpan time)
                        SelectedDate = (SelectedDate ?? DateTime.Today).Date + time;
                };
                _Panel.Add(_TimePicker);
            }

            var cancel = new Button { Text = "Cancel" };
            cancel.Clicked += (s, e) => CancelButtonClicked?.Invoke(this, EventArgs.Empty);
            var ok = new Button { Text = "OK" };
            ok.Clicked += (s, e) => OkButtonClicked?.Invoke(this, EventArgs.Empty);
            _Footer = new Grid { ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(), new ColumnDefinition()), HeightRequest = 40 };
            _Footer.Add(cancel, 0);
            _Footer.Add(ok, 1);
            _Panel.Add(_Footer);
            Content = _Panel;
        }

        /// <summary>Once a date is held, a null (say from a bound value being cleared) leaves it as it is.</summary>
        public DateTime? SelectedDate
        {
            get => (DateTime?)GetValue(SelectedDateProperty);
            set => SetValue(SelectedDateProperty, value);
        }

        public DateTime MinimumDate
        {
            get => (DateTime)GetValue(MinimumDateProperty);
            set => SetValue(MinimumDateProperty, value);
        }

        public DateTime MaximumDate
        {
            get => (DateTime)GetValue(MaximumDateProperty);
            set => SetValue(MaximumDateProperty, value);
        }

        public PickerMode Mode
        {
            get => (PickerMode)GetValue(ModeProperty);
            set => SetValue(ModeProperty, value);
        }

        /// <summary>Opens (shows) the picker in the dialog modes.</summary>
        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        public PickerFooterView FooterView
        {
            get => (PickerFooterView)GetValue(FooterViewProperty);
            set => SetValue(FooterViewProperty, value);
        }

        public event EventHandler OkButtonClicked;
        public event EventHandler CancelButtonClicked;
        public event EventHandler<DateTimeSelectionChangedEventArgs> SelectionChanged;

        protected void SetDisplayFormats(string dateFormat, string timeFormat)
        {
            _DatePicker.Format = dateFormat;
            if (_TimePicker != null)
                _TimePicker.Format = timeFormat;
        }

        void OnSelectedDateChanged(DateTime? oldValue, DateTime? newValue)
        {
            _DatePicker.Date = newValue?.Date;
            if (_TimePicker != null)
                _TimePicker.Time = newValue?.TimeOfDay;
            SelectionChanged?.Invoke(this, new DateTimeSelectionChangedEventArgs { OldValue = oldValue, NewValue = newValue });
        }

        void UpdateVisibility() => _Panel.IsVisible = Mode == PickerMode.Default || IsOpen;
    }

    public class SfDatePicker : DatePickerViewBase
    {
        public SfDatePicker() : base(withTime: false)
        {
        }
    }

    public class SfDateTimePicker : DatePickerViewBase
    {
        public static readonly BindableProperty DateFormatProperty = BindableProperty.Create(nameof(DateFormat), typeof(PickerDateFormat),
            typeof(SfDateTimePicker), PickerDateFormat.Default, propertyChanged: (b, o, n) => ((SfDateTimePicker)b).UpdateFormats());

        public static readonly BindableProperty TimeFormatProperty = BindableProperty.Create(nameof(TimeFormat), typeof(PickerTimeFormat),
            typeof(SfDateTimePicker), PickerTimeFormat.Default, propertyChanged: (b, o, n) => ((SfDateTimePicker)b).UpdateFormats());

        public SfDateTimePicker() : base(withTime: true)
        {
        }

        public PickerDateFormat DateFormat
        {
            get => (PickerDateFormat)GetValue(DateFormatProperty);
            set => SetValue(DateFormatProperty, value);
        }

        public PickerTimeFormat TimeFormat
        {
            get => (PickerTimeFormat)GetValue(TimeFormatProperty);
            set => SetValue(TimeFormatProperty, value);
        }

        public DateTimePickerColumnHeaderView ColumnHeaderView { get; set; } = new();

        void UpdateFormats() => SetDisplayFormats(DateFormat == PickerDateFormat.MM_dd_yyyy ? "MM/dd/yyyy" : "d",
            TimeFormat == PickerTimeFormat.hh_mm_tt ? "hh:mm tt" : "t");
    }
}

// A namespace the app imports but calls nothing from.
namespace Syncfusion.Maui.Picker.Internals { internal static class NamespaceMarker { } }
