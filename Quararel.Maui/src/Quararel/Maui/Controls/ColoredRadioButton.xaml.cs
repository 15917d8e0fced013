/*
 * Implements a radio-style control whose look comes from two images, one for the checked state and
 * one for the unchecked state. The checked image's file name is built from CheckedColor, and it is
 * rebuilt whenever that color changes. A tap on the layout sets IsChecked to true. Each change to
 * IsChecked then raises CheckedChanged.
 */
using Quararel.Maui.Models.Enums;

namespace Quararel.Maui.Controls;

public partial class ColoredRadioButton
{
    /// <summary>
    /// Defaults to Green, and every change rebuilds CheckedImageSource through
    /// SetCheckedImageSource.
    /// </summary>
    public static readonly BindableProperty CheckedColorProperty =
        BindableProperty.Create(nameof(CheckedColor), typeof(RadioButtonColor), typeof(ColoredRadioButton),
            RadioButtonColor.Green,
            propertyChanged: CheckedColorPropertyChanged);

    public static readonly BindableProperty CheckedImageSourceProperty =
        BindableProperty.Create(nameof(CheckedImageSource), typeof(ImageSource), typeof(ColoredRadioButton),
            null);

    public static readonly BindableProperty UnCheckedImageSourceProperty =
        BindableProperty.Create(nameof(UnCheckedImageSource), typeof(ImageSource), typeof(ColoredCheckbox), null);

    /// <summary>
    /// Changes go through IsCheckedPropertyChanged, which raises CheckedChanged with the new state.
    /// </summary>
    public static readonly BindableProperty IsCheckedProperty =
        BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(ColoredRadioButton), defaultValue: false,
            propertyChanged: IsCheckedPropertyChanged);

    /// <summary>
    /// Value and Label bind two-way by default, so a bound source receives changes made on the
    /// control.
    /// </summary>
    public static readonly BindableProperty ValueProperty =
        BindableProperty.Create(nameof(Value), typeof(object), typeof(ColoredRadioButton),
            null, BindingMode.TwoWay);

    public static readonly BindableProperty LabelProperty =
        BindableProperty.Create(nameof(Label), typeof(string), typeof(ColoredRadioButton), string.Empty,
            BindingMode.TwoWay);

    private static void CheckedColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        ((ColoredRadioButton)bindable).SetCheckedImageSource();
    }

    public RadioButtonColor CheckedColor
    {
        get => (RadioButtonColor)GetValue(CheckedColorProperty);
        set => SetValue(CheckedColorProperty, value);
    }

    public ImageSource CheckedImageSource
    {
        get => (ImageSource)GetValue(CheckedImageSourceProperty);
        set => SetValue(CheckedImageSourceProperty, value);
    }

    public ImageSource UnCheckedImageSource
    {
        get => (ImageSource)GetValue(UnCheckedImageSourceProperty);
        set => SetValue(UnCheckedImageSourceProperty, value);
    }

    private static void IsCheckedPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        ((ColoredRadioButton)bindable).OnCheckedChanged();
    }

    public bool IsChecked
    {
        get => (bool)GetValue(IsCheckedProperty);
        set => SetValue(IsCheckedProperty, value);
    }

    public object Value
    {
        get => GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    public string Label
    {
        get => (string)GetValue(LabelProperty);
        set => SetValue(LabelProperty, value);
    }

    public event EventHandler<CheckedChangedEventArgs> CheckedChanged;

    /// <summary>
    /// Constructor
    /// </summary>
    public ColoredRadioButton()
    {
        InitializeComponent();

        // The tap handler sits on the whole stack layout, so a tap on the image or the label both
        // count.
        MainStackLayout.GestureRecognizers.Add(new TapGestureRecognizer
        {
            Command = new Command(Tapped)
        });

        UnCheckedImageSource = "radiobuttonunchecked.png";
        // This call is needed because the Green default never triggers
        // CheckedColorPropertyChanged, so the checked image would otherwise stay null.
        SetCheckedImageSource();
    }

    private void Tapped()
    {
        // A tap only ever checks the control; unchecking has to come from code or a binding.
        IsChecked = true;
    }

    /// <summary>
    /// OnCheckedChanged
    /// </summary>
    private void OnCheckedChanged()
    {
        // Subscribers receive the current IsChecked value, which is the value that was just set.
        CheckedChanged?.Invoke(this, new CheckedChangedEventArgs(IsChecked));
    }

    /// <summary>
    /// Set the CheckedImageSource by checking the CheckedColor property
    /// </summary>
    private void SetCheckedImageSource()
    {
        // Any color other than Red or Blue, including Green, falls back to this value.
        var color = "green";

        if (CheckedColor == RadioButtonColor.Red)
        {
            color = "red";
        }

        if (CheckedColor == RadioButtonColor.Blue)
        {
            color = "blue";
        }

        // For example, Blue gives "radiobuttoncheckedblue.png", and Green gives
        // "radiobuttoncheckedgreen.png".
        CheckedImageSource = $"radiobuttonchecked{color}.png";
    }
}
