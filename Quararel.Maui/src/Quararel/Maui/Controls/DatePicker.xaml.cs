/*
 * A date field with an optional time. Its text, clear-button visibility and icon style are
 * recomputed from the bindable Date, Time, IncludeTime and AllowValueToBeCleared properties
 * whenever they change. Clicking the icon opens SFDatePicker, seeded with the current Date, and
 * remembers the prior value. Cancel restores that value, and OK commits the picker's selection.
 * The IsSetDateInput flag suppresses text updates while the picker is open, so the displayed
 * string changes only when a value is committed or restored.
 */
namespace Quararel.Maui.Controls;

public partial class DatePicker
{
    #region Constants

    /// <summary>
    /// In .NET custom formats "/" becomes the current culture's date separator, so the output
    /// depends on culture.
    /// </summary>
    private const string DateOnlyFormatString = "MM/dd/yyyy";
    /// <summary>
    /// hh is a 12-hour clock with the tt designator; for example, 5 March 2024 14:30 formats as
    /// "03/05/2024 02:30 PM" under an en-US culture.
    /// </summary>
    private const string DateAndTimeFormatString = "MM/dd/yyyy hh:mm tt";

    #endregion Constants

    #region Bindable Properties

    /// <summary>
    /// The default is the date at static initialization, evaluated once for the type rather than
    /// per instance.
    /// </summary>
    public static readonly BindableProperty DateProperty = BindableProperty.Create("Date", typeof(DateTime?), typeof(DatePicker), DateTime.Now.Date, BindingMode.TwoWay, propertyChanged: DatePropertyChanged);
    private static void DatePropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        DatePicker control = (DatePicker)bindable;
        control.SetDateAndTimeString();
    }
    public DateTime? Date
    {
        get => (DateTime?)GetValue(DateProperty);
        set => SetValue(DateProperty, value);
    }
    public static readonly BindableProperty IncludeTimeProperty = BindableProperty.Create("IncludeTime", typeof(bool), typeof(DatePicker), false, BindingMode.TwoWay, propertyChanged: IncludeTimePropertyChanged);
    private static void IncludeTimePropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        DatePicker control = (DatePicker)bindable;
        control.SetDateAndTimeString();
        control.SetImageButtonStyle();
    }
    public bool IncludeTime
    {
        get => (bool)GetValue(IncludeTimeProperty);
        set => SetValue(IncludeTimeProperty, value);
    }
    public static readonly BindableProperty TimeProperty = BindableProperty.Create("Time", typeof(TimeSpan?), typeof(DatePicker), new TimeSpan(), BindingMode.TwoWay, propertyChanged: TimePropertyChanged);
    private static void TimePropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        DatePicker control = (DatePicker)bindable;
        control.SetDateAndTimeString();
    }
    public TimeSpan? Time
    {
        get => (TimeSpan?)GetValue(TimeProperty);
        set => SetValue(TimeProperty, value);
    }

     /// <summary>
     /// OneWayToSource: the control computes this text and pushes it to the bound source.
     /// </summary>
     public static readonly BindableProperty DateAndTimeStringProperty = BindableProperty.Create("DateAndTimeString", typeof(string), typeof(DatePicker), string.Empty, BindingMode.OneWayToSource);
    public string DateAndTimeString
    {
        get => (string)GetValue(DateAndTimeStringProperty);
        private set => SetValue(DateAndTimeStringProperty, value);
    }
    public static readonly BindableProperty ShowClearButtonProperty = BindableProperty.Create("ShowClearButton", typeof(bool), typeof(DatePicker), false, BindingMode.OneWay);
    public bool ShowClearButton
    {
        get => (bool)GetValue(ShowClearButtonProperty);
        private set => SetValue(ShowClearButtonProperty, value);
    }
    
    public static readonly BindableProperty AllowValueToBeClearedProperty = BindableProperty.Create("AllowValueToBeCleared", typeof(bool), typeof(DatePicker), true, BindingMode.OneWay, 
        propertyChanged: AllowValueToBeClearedPropertyChanged);
    private static void AllowValueToBeClearedPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        DatePicker control = (DatePicker)bindable;
        control.SetDateAndTimeString();
    }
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

    public static readonly BindableProperty MaxDateValueProperty = BindableProperty.Create("MaxDateValue", typeof(DateTime), typeof(DatePicker), new DateTime(2050, 12, 31), BindingMode.TwoWay);
    public DateTime MaxDateValue
    {
        get => (DateTime)GetValue(MaxDateValueProperty);
        set => SetValue(MaxDateValueProperty, value);
    }

    #endregion Bindable Properties

    public bool IsSetDateInput { get; set; }
    public DateTime MaxDate { get; set; }
    private DateTime? dateBeforePickerOpened;

    public DatePicker()
	{
        this.MaxDate = DateTime.Now;
        InitializeComponent();
		// IsSetDateInput is still false here, so this call updates ShowClearButton but leaves
		// DateAndTimeString at its default.
		SetDateAndTimeString();
        IsSetDateInput = true;
	}

    #region Methods

    /// <summary>
    /// Called from every value-changing callback, so it must tolerate re-entry.
    /// </summary>
    void SetDateAndTimeString()
    {
        if (!this.Date.HasValue)
        {
            this.DateAndTimeString = string.Empty;
            this.ShowClearButton = false;
            return;
        }

        // Drops the time of day; for example, 2024-03-05 14:30 becomes 2024-03-05 00:00.
        DateTime DateWithTime = new DateTime(Date.Value.Year, Date.Value.Month, Date.Value.Day);

        string FormatString = DateOnlyFormatString;
        if (this.IncludeTime)
        {
            // Time is taken from Date's time of day. Assigning it fires TimePropertyChanged and
            // re-enters this method; the second pass assigns an equal value, so no further
            // callback fires.
            this.Time = Date.Value.TimeOfDay;
            DateWithTime += this.Time.Value;
            FormatString = DateAndTimeFormatString;
        }
        // False while the picker is open, so interim Date assignments do not alter the shown text.
        if (IsSetDateInput)
        {
            this.DateAndTimeString = DateWithTime.ToString(FormatString);
        }
        // A clear button appears only when a value exists and clearing is allowed.
        this.ShowClearButton = this.AllowValueToBeCleared;
    }

    void SetImageButtonStyle()
    {
        // The date-only style is applied first and replaced below when time is included.
        this.IconImageButton.Style = (Style)global::Quararel.Maui.Resources.DefaultStyles.SharedInstance["DatePickerImageButtonStyle"];
        if (this.IncludeTime)
        {
            this.IconImageButton.Style = (Style)global::Quararel.Maui.Resources.DefaultStyles.SharedInstance["DateTimePickerImageButtonStyle"];
        }
    }

    #endregion Methods

    #region Event Handlers

    void IconImageButton_Clicked(object sender, EventArgs e)
    {
        DateTime selectedDate = DateTime.Now;
        if (Date.HasValue)
        {
            // Seeds the picker from Date with seconds zeroed; for example, 14:30:45 becomes
            // 14:30:00. With no Date, the current moment is used.
            selectedDate = new DateTime(Date.Value.Year, Date.Value.Month, Date.Value.Day, Date.Value.Hour, Date.Value.Minute, 0);
        }
        // Saved so Cancel can restore it, including null.
        dateBeforePickerOpened = Date;
        IsSetDateInput = false;
        this.Date = selectedDate;
        this.SFDatePicker.SelectedDate = selectedDate;
        this.ShowDatePicker();
    }

    void SFDatePicker_CancelClicked(object sender, EventArgs e)
    {
        IsSetDateInput = true;
        this.Date = dateBeforePickerOpened;
        this.HideDatePicker();
    }

    void SFDatePicker_OkClicked(object sender, EventArgs e)
    {
        // Setting null first forces a change callback, so the text refreshes even when the
        // selection equals the current Date.
        this.Date = null;
        IsSetDateInput = true;
        this.Date = this.SFDatePicker.SelectedDate;
        this.HideDatePicker();
        if(IncludeTime)
        {
            if (Time == null)
            {
                // Fills in the current time of day when no time is set.
                Time = DateTime.Now - DateTime.Now.Date;
            }
        }
    }

    void ShowDatePicker()
    {
        this.SFDatePicker.IsOpen = true;
    }

    void HideDatePicker()
    {
        this.SFDatePicker.IsOpen = false;
    }

    void ClearButton_Clicked(object sender, EventArgs e)
    {
        // This triggers SetDateAndTimeString, which empties the text and hides the clear button.
        this.Date = null;
        this.Time = null;
    }

    #endregion Event Handlers
}
