// Stand-in for Syncfusion's SfDatePicker and SfTimePicker (Syncfusion.SfPicker.XForms, not served here):
// each holds its value in a two-way bindable property and, while IsOpen, shows a Xamarin.Forms
// date or time picker on that value with OK and Cancel buttons that raise OkButtonClicked and
// CancelButtonClicked.
using System;
using Xamarin.Forms;

namespace Syncfusion.XForms.Pickers
{
    public class DateChangedEventArgs : EventArgs
    {
    }

    public class TimeChangedEventArgs : EventArgs
    {
    }

    public abstract class SfPickerBase : ContentView
    {
        public static readonly BindableProperty HeaderTextProperty = BindableProperty.Create(nameof(HeaderText), typeof(string), typeof(SfPickerBase));
        public static readonly BindableProperty IsOpenProperty = BindableProperty.Create(nameof(IsOpen), typeof(bool), typeof(SfPickerBase), false,
            propertyChanged: (b, o, n) => ((View)b).IsVisible = (bool)n);

        protected SfPickerBase(View picker)
        {
            IsVisible = false;
            var header = new Label();
            header.SetBinding(Label.TextProperty, new Binding(nameof(HeaderText), source: this));
            var ok = new Button { Text = "OK" };
            ok.Clicked += (s, e) => OnOk();
            var cancel = new Button { Text = "Cancel" };
            cancel.Clicked += (s, e) => OnCancel();
            Content = new StackLayout { Children = { header, picker, new StackLayout { Orientation = StackOrientation.Horizontal, Children = { ok, cancel } } } };
        }

        public string HeaderText { get => (string)GetValue(HeaderTextProperty); set => SetValue(HeaderTextProperty, value); }
        public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }
        public string PickerMode { get; set; }
        public string Format { get; set; }
        public bool ShowFooter { get; set; }

        protected abstract void OnOk();
        protected abstract void OnCancel();

        protected static BindableProperty Text<TOwner>(string name) => BindableProperty.Create(name, typeof(string), typeof(TOwner));
    }

    public class SfDatePicker : SfPickerBase
    {
        public static readonly BindableProperty DateProperty = BindableProperty.Create(nameof(Date), typeof(DateTime), typeof(SfDatePicker), DateTime.Today, BindingMode.TwoWay);
        public static readonly BindableProperty DayHeaderTextProperty = Text<SfDatePicker>(nameof(DayHeaderText));
        public static readonly BindableProperty MonthHeaderTextProperty = Text<SfDatePicker>(nameof(MonthHeaderText));
        public static readonly BindableProperty YearHeaderTextProperty = Text<SfDatePicker>(nameof(YearHeaderText));

        readonly Xamarin.Forms.DatePicker _Picker;

        public SfDatePicker() : this(new Xamarin.Forms.DatePicker())
        {
        }

        SfDatePicker(Xamarin.Forms.DatePicker picker) : base(picker)
        {
            _Picker = picker;
            picker.SetBinding(Xamarin.Forms.DatePicker.DateProperty, new Binding(nameof(Date), BindingMode.TwoWay, source: this));
        }

        public DateTime Date { get => (DateTime)GetValue(DateProperty); set => SetValue(DateProperty, value); }
        public DateTime MinimumDate { get => _Picker.MinimumDate; set => _Picker.MinimumDate = value; }
        public string DayHeaderText { get => (string)GetValue(DayHeaderTextProperty); set => SetValue(DayHeaderTextProperty, value); }
        public string MonthHeaderText { get => (string)GetValue(MonthHeaderTextProperty); set => SetValue(MonthHeaderTextProperty, value); }
        public string YearHeaderText { get => (string)GetValue(YearHeaderTextProperty); set => SetValue(YearHeaderTextProperty, value); }

        public event EventHandler<DateChangedEventArgs> OkButtonClicked;
        public event EventHandler<DateChangedEventArgs> CancelButtonClicked;

        protected override void OnOk() => OkButtonClicked?.Invoke(this, new DateChangedEventArgs());
        protected override void OnCancel() => CancelButtonClicked?.Invoke(this, new DateChangedEventArgs());
    }

    public class SfTimePicker : SfPickerBase
    {
        public static readonly BindableProperty TimeProperty = BindableProperty.Create(nameof(Time), typeof(TimeSpan), typeof(SfTimePicker), TimeSpan.Zero, BindingMode.TwoWay);
        public static readonly BindableProperty HourHeaderTextProperty = Text<SfTimePicker>(nameof(HourHeaderText));
        public static readonly BindableProperty MinutesHeaderTextProperty = Text<SfTimePicker>(nameof(MinutesHeaderText));
        public static readonly BindableProperty MeridiemHeaderTextProperty = Text<SfTimePicker>(nameof(MeridiemHeaderText));

        public SfTimePicker() : this(new TimePicker())
        {
        }

        SfTimePicker(TimePicker picker) : base(picker)
        {
            picker.SetBinding(TimePicker.TimeProperty, new Binding(nameof(Time), BindingMode.TwoWay, source: this));
        }

        public TimeSpan Time { get => (TimeSpan)GetValue(TimeProperty); set => SetValue(TimeProperty, value); }
        public string HourHeaderText { get => (string)GetValue(HourHeaderTextProperty); set => SetValue(HourHeaderTextProperty, value); }
        public string MinutesHeaderText { get => (string)GetValue(MinutesHeaderTextProperty); set => SetValue(MinutesHeaderTextProperty, value); }
        public string MeridiemHeaderText { get => (string)GetValue(MeridiemHeaderTextProperty); set => SetValue(MeridiemHeaderTextProperty, value); }

        public event EventHandler<TimeChangedEventArgs> OkButtonClicked;
        public event EventHandler<TimeChangedEventArgs> CancelButtonClicked;

        protected override void OnOk() => OkButtonClicked?.Invoke(this, new TimeChangedEventArgs());
        protected override void OnCancel() => CancelButtonClicked?.Invoke(this, new TimeChangedEventArgs());
    }
}
