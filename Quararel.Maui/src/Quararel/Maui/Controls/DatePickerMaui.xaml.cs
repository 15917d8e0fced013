/*
 * Shows a date, optionally with a time of day, as formatted text, and lets the user change it
 * through a Syncfusion picker popup opened by an icon button. Changes to Date, Time, IncludeTime
 * and AllowValueToBeCleared all go through SetDateAndTimeString, which rebuilds DateAndTimeString
 * (pushed one way to the binding source) and decides whether the clear button shows. Opening the
 * popup records the current Date and turns off IsSetDateInput, so the provisional value written
 * into Date does not reach the text. OK or Cancel turns the flag back on and writes the final or
 * saved value. The clear button sets both Date and Time to null, which empties the text.
 */
using System;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Syncfusion.Maui.Picker;
using Syncfusion.Maui.Core;
using Quararel.Maui;
using Quararel.Maui.Resources;
using Quararel.Maui.Converters;

namespace Quararel.Maui.Controls;

/// <summary>
/// DatePickerMaui provides the control to input date and time information.
/// </summary>
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class DatePickerMaui : PrimaryControlBase
{
    #region Fields

    /// <summary>
    /// In a .NET custom format "/" is replaced by the current culture's date separator, so the
    /// output can differ from a literal slash.
    /// </summary>
    private const string DateOnlyFormatString = "MM/dd/yyyy";
    /// <summary>
    /// hh is the 12-hour clock and tt the AM/PM designator, so 14:30 renders as "02:30 PM" under an
    /// English culture.
    /// </summary>
    private const string DateAndTimeFormatString = "MM/dd/yyyy hh:mm tt";

    /// <summary>
    /// Identifies the Date bindable property.
    /// </summary>
    public static readonly BindableProperty DateProperty =
        BindableProperty.Create(nameof(Date), typeof(DateTime?), typeof(DatePickerMaui), DateTime.Now.Date, propertyChanged: DatePropertyChanged, defaultBindingMode: BindingMode.TwoWay);

    /// <summary>
    /// Identifies the IncludeTime bindable property.
    /// </summary>
    public static readonly BindableProperty IncludeTimeProperty =
        BindableProperty.Create(nameof(IncludeTime), typeof(bool), typeof(DatePickerMaui), false, propertyChanged: IncludeTimePropertyChanged, defaultBindingMode: BindingMode.TwoWay);

    /// <summary>
    /// Identifies the Time bindable property.
    /// </summary>
    public static readonly BindableProperty TimeProperty =
        BindableProperty.Create(nameof(Time), typeof(TimeSpan?), typeof(DatePickerMaui), default(TimeSpan), propertyChanged: TimePropertyChanged, defaultBindingMode: BindingMode.TwoWay);

    /// <summary>
    /// Identifies the DateAndTimeString bindable property.
    /// </summary>
    public static readonly BindableProperty DateAndTimeStringProperty =
        BindableProperty.Create(nameof(DateAndTimeString), typeof(string), typeof(DatePickerMaui), string.Empty, BindingMode.OneWayToSource);

    // Identifies the ShowClearButton bindable property.
    public static readonly BindableProperty ShowClearButtonProperty =
        BindableProperty.Create(nameof(ShowClearButton), typeof(bool), typeof(DatePickerMaui), false, BindingMode.OneWay);

    /// <summary>
    /// Identifies the AllowValueToBeCleared bindable property.
    /// </summary>
    public static readonly BindableProperty AllowValueToBeClearedProperty =
        BindableProperty.Create(nameof(AllowValueToBeCleared), typeof(bool), typeof(DatePickerMaui), true, BindingMode.OneWay, propertyChanged: AllowValueToBeClearedPropertyChanged);

    /// <summary>
    /// Identifies the IsDisabled bindable property.
    /// </summary>
    public static readonly BindableProperty IsDisabledProperty =
        BindableProperty.Create(nameof(IsDisabled), typeof(bool), typeof(DatePickerMaui), false, defaultBindingMode: BindingMode.TwoWay);

    /// <summary>
    /// Identifies the MaxDateValue bindable property.
    /// </summary>
    public static readonly BindableProperty MaxDateValueProperty =
        BindableProperty.Create(nameof(MaxDateValue), typeof(DateTime), typeof(DatePickerMaui), new DateTime(2050, 12, 31), defaultBindingMode: BindingMode.TwoWay);
    #endregion

    #region Callbacks

    /// <summary>
    /// Every change to Date runs the formatter, including the provisional value set when the popup
    /// opens. IsSetDateInput decides whether the text actually changes.
    /// </summary>
    private static void DatePropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var picker = ((DatePickerMaui)bindable);

        picker.SetDateAndTimeString();
    }

    private static void IncludeTimePropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var picker = ((DatePickerMaui)bindable);

        picker.SetDateAndTimeString();
        // Re-applies the icon style so it matches date-only or date-and-time mode.
        picker.SetImageButtonStyle();
    }

    private static void TimePropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var picker = ((DatePickerMaui)bindable);

        // SetDateAndTimeString assigns Time itself, so this callback can re-enter it once. The
        // nested assignment writes an equal value, which MAUI does not report as a change, so the
        // recursion stops there.
        picker.SetDateAndTimeString();
    }

    private static void AllowValueToBeClearedPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var picker = ((DatePickerMaui)bindable);

        // Refreshes ShowClearButton, which mirrors this flag whenever a date is present.
        picker.SetDateAndTimeString();
    }

    #endregion

    /// <summary>
    /// Gets the Date bindable property.
    /// </summary>
    public DateTime? Date
    {
        get => (DateTime?)GetValue(DateProperty);
        set => SetValue(DateProperty, value);
    }

    /// <summary>
    /// Gets bool bindable property to inculde Time
    /// </summary>
    public bool IncludeTime
    {
        get => (bool)GetValue(IncludeTimeProperty);
        set => SetValue(IncludeTimeProperty, value);
    }


    public TimeSpan? Time
    {
        get => (TimeSpan?)GetValue(TimeProperty);
        set => SetValue(TimeProperty, value);
    }


    public string DateAndTimeString
    {
        get => (string)GetValue(DateAndTimeStringProperty);
        private set => SetValue(DateAndTimeStringProperty, value);
    }


    public bool ShowClearButton
    {
        get => (bool)GetValue(ShowClearButtonProperty);
        private set => SetValue(ShowClearButtonProperty, value);
    }


    public bool AllowValueToBeCleared
    {
        get => (bool)GetValue(AllowValueToBeClearedProperty);
        set => SetValue(AllowValueToBeClearedProperty, value);
    }


    public bool IsDisabled
    {
        get => (bool)GetValue(IsDisabledProperty);
        set => SetValue(IsDisabledProperty, value);
    }


    public DateTime MaxDateValue
    {
        get => (DateTime)GetValue(MaxDateValueProperty);
        set => SetValue(MaxDateValueProperty, value);
    }


    /// <summary>
    /// Gate for DateAndTimeString. While it is false, Date changes still run SetDateAndTimeString
    /// but leave the text as it was. The picker handlers set it to false while the popup is open.
    /// </summary>
    public bool IsSetDateInput { get; set; }


    public DateTime MaxDate { get; set; }
    /// <summary>
    /// Date as it was when the popup opened, restored on Cancel. It may be null.
    /// </summary>
    private DateTime? dateBeforePickerOpened;

    /// <summary>
    /// Initializes a new instance of the <see cref="DatePickerMaui" /> class.
    /// </summary>
    public DatePickerMaui()
    {
        this.MaxDate = DateTime.Now;
        InitializeComponent();

        // Set the initial string text value
        SetDateAndTimeString();

        // Start allowing input to update date and time string
        IsSetDateInput = true;
    }

    #region Methods

    /// <summary>
    /// Rebuilds the display text and the clear-button flag from Date, IncludeTime and
    /// AllowValueToBeCleared.
    /// </summary>
    private void SetDateAndTimeString()
    {
        // A null Date means no value: the text is emptied and the clear button hidden, whatever
        // AllowValueToBeCleared says, and this branch ignores IsSetDateInput.
        if (!Date.HasValue)
        {
            DateAndTimeString = string.Empty;
            ShowClearButton = false;
            return;
        }

        // Keeps only the calendar day and drops any time part, so date-only mode never shows a
        // time.
        var dateAndTime = new DateTime(Date.Value.Year, Date.Value.Month, Date.Value.Day);
        var formatString = DateOnlyFormatString;

        if (IncludeTime)
        {
            // In time mode Time is taken from Date's time of day, overwriting any separately set
            // Time. This raises TimePropertyChanged when the value differs.
            Time = Date.Value.TimeOfDay;
            // Adds the time back. A Date at 14:30:45 yields 14:30:45 again, shown as "02:30 PM"
            // because the format has no seconds.
            dateAndTime += Time.Value;

            formatString = DateAndTimeFormatString;
        }

        // While the popup is open this is false, so the provisional Date is not shown.
        if(IsSetDateInput)
        {
            DateAndTimeString = dateAndTime.ToString(formatString);
        }
        // Runs even when the text is not refreshed.
        ShowClearButton = AllowValueToBeCleared;
    }

    /// <summary>
    /// To set style for imagebutton depends on Datepicker/DateTimePicker
    /// </summary>
    private void SetImageButtonStyle()
    {
        // To initialize any style
        IconImageButton.Style = (Style)DefaultStyles.SharedInstance["DatePickerImageButtonStyle"];

        // The date-only style is applied first, so switching IncludeTime back to false replaces
        // the date-and-time style.
        if (IncludeTime)
        {
            IconImageButton.Style = (Style)DefaultStyles.SharedInstance["DateTimePickerImageButtonStyle"];
        }
    }

    /// <summary>
    /// Opens the popup preloaded with the current Date, or with the current moment when Date is
    /// null.
    /// </summary>
    private void IconImageButton_Clicked(object sender, EventArgs e)
    {
        // Default date to now(or what is currently selected for the day) in case they don't take anything to hit done.
        var now = DateTime.Now;

        if (Date.HasValue)
        {
            //Need to remove all seconds
            now = new DateTime(Date.Value.Year, Date.Value.Month, Date.Value.Day, Date.Value.Hour, Date.Value.Minute, 0);
        }

        // Saved before Date is overwritten below, so Cancel can restore it, including null.
        dateBeforePickerOpened = Date;
        // Must come before the Date assignment, otherwise the provisional value would be written
        // into DateAndTimeString.
        IsSetDateInput = false;
        Date = now;
        SFDatePicker.SelectedDate = now;
        ShowDatePicker();
    }
    
    private void SFDatePicker_CancelClicked(object sender, EventArgs e)
    {
        // Re-enabled before restoring so the restored value rewrites the text. If the saved value
        // equals the provisional one, no change is raised and the text keeps what it showed before
        // opening.
        IsSetDateInput = true;
        Date = dateBeforePickerOpened;
        HideDatePicker();
    }

    private void SFDatePicker_OkClicked(object sender, EventArgs e)
    {
        // Clearing Date first makes the next assignment count as a change and run the formatter.
        // The picker's value is often equal to the provisional Date set on open.
        Date = null;
        // Set after the null step and before the real value, so the final value rewrites the text.
        IsSetDateInput = true;
        Date = SFDatePicker.SelectedDate;
        HideDatePicker();

        if(IncludeTime)
        {
            // Fills Time with the current time of day only if it is still null after the date was
            // applied.
            if(!Time.HasValue)
            {
                // Subtracting today's midnight from now gives the elapsed time of day, so 14:30
                // yields a TimeSpan of 14:30.
                Time = DateTime.Now - DateTime.Now.Date;
            }
        }
    }

    private void ShowDatePicker()
    {
        // The popup is opened and closed only through the picker's IsOpen property.
        SFDatePicker.IsOpen = true;
    }

    private void HideDatePicker()
    {
        SFDatePicker.IsOpen = false;
    }

    private void ClearButton_Clicked(object sender, EventArgs e)
    {
        // A null Date empties the text and hides the clear button. Time is cleared separately
        // because date-only mode never resets it.
        Date = null;
        Time = null;
    }

    #endregion
}
