/*
 * A tappable content view that marks itself selected when tapped and exposes a color for its
 * selection state. A tap on MainFrame runs TappedCommand, whose handler sets IsSelected to true
 * and then raises Tapped. Changes to IsSelected, SelectedColor or UnselectedColor all go through
 * OnSelectedChanged, which recomputes CurrentColor. A tap only ever sets IsSelected to true, so
 * clearing the selection has to come from outside through IsSelected.
 */
using System;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Quararel.Maui.Controls;

public partial class RatingButton : ContentView
{
    public static readonly BindableProperty LabelProperty =
        BindableProperty.Create(nameof(Label), typeof(string), typeof(RatingButton),
            string.Empty, BindingMode.OneWay);

    /// <summary>
    /// Untyped payload that this class stores but never reads.
    /// </summary>
    public static readonly BindableProperty ValueProperty =
        BindableProperty.Create(nameof(Value), typeof(object), typeof(RatingButton),
            null, BindingMode.OneWay);

    public static readonly BindableProperty UnselectedColorProperty =
        BindableProperty.Create(nameof(UnselectedColor), typeof(Color), typeof(RatingButton),
            Colors.White, BindingMode.OneWay, propertyChanged: UnselectedColorPropertyChanged);

    public static readonly BindableProperty SelectedColorProperty =
        BindableProperty.Create(nameof(SelectedColor), typeof(Color), typeof(RatingButton),
            Color.FromArgb("#c9c9c9"), BindingMode.OneWay, propertyChanged: SelectedColorPropertyChanged);

    /// <summary>
    /// The default of White matches the UnselectedColor default, so CurrentColor is already correct
    /// for an unselected button before any callback has run.
    /// </summary>
    public static readonly BindableProperty CurrentColorProperty =
        BindableProperty.Create(nameof(CurrentColor), typeof(Color), typeof(RatingButton),
            Colors.White, BindingMode.OneWay);

    /// <summary>
    /// TwoWay, so the true written by a tap flows back to a bound source; the callback fires only
    /// on an actual change.
    /// </summary>
    public static readonly BindableProperty IsSelectedProperty =
    BindableProperty.Create(
        nameof(IsSelected),
        typeof(bool),
        typeof(RatingButton),
        false,
        BindingMode.TwoWay,
        propertyChanged: IsSelectedPropertyChanged);


    public string Label
    {
        get => (string)GetValue(LabelProperty);
        set => SetValue(LabelProperty, value);
    }

    public object Value
    {
        get => GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    static void UnselectedColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var button = (RatingButton)bindable;
        button.OnSelectedChanged();
    }
    public Color UnselectedColor
    {
        get => (Color)GetValue(UnselectedColorProperty);
        set => SetValue(UnselectedColorProperty, value);
    }

    static void SelectedColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var button = (RatingButton)bindable;
        button.OnSelectedChanged();
    }
    public Color SelectedColor
    {
        get => (Color)GetValue(SelectedColorProperty);
        set => SetValue(SelectedColorProperty, value);
    }

    public Color CurrentColor
    {
        get => (Color)GetValue(CurrentColorProperty);
        private set => SetValue(CurrentColorProperty, value);
    }
    static void IsSelectedPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var button = (RatingButton)bindable;
        button.OnSelectedChanged();
    }

    public bool IsSelected
    {
        get => (bool)GetValue(IsSelectedProperty);
        set => SetValue(IsSelectedProperty, value);
    }

    public Command TappedCommand { get; }

    public event EventHandler<TappedEventArgs> Tapped;



    public RatingButton()
	{
		InitializeComponent();

        TappedCommand = new Command(OnTapped);

        // MainFrame comes from the XAML, so this must follow InitializeComponent.
        MainFrame.GestureRecognizers.Add(new TapGestureRecognizer
        {
            Command = TappedCommand,
        });

    }

    void OnTapped()
    {
        // This is set before raising Tapped so handlers see IsSelected and CurrentColor already
        // updated; a repeat tap keeps IsSelected true but still raises the event.
        IsSelected = true;
        Tapped?.Invoke(this, new TappedEventArgs(null));
    }

    void OnSelectedChanged()
    {
        // With the default colors, selected gives #c9c9c9 and unselected gives White.
        CurrentColor = IsSelected
            ? SelectedColor
            : UnselectedColor;
    }
}
