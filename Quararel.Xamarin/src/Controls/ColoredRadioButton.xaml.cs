/*
 * Renders a tappable radio-style option whose checked picture comes from an embedded PNG chosen by
 * colour and device idiom. Changing CheckedColor rebuilds CheckedImageSource, and changing
 * IsChecked raises CheckedChanged with the new state. A tap on the layout only ever sets IsChecked
 * to true, so unchecking has to come from code or a binding. Value and Label are plain bindable
 * data that the control itself never reads.
 */
using System;
using System.Windows.Input;
using Quararel.Xamarin.Models.Enums;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace Quararel.Xamarin.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ColoredRadioButton : ContentView
    {
        /// <summary>
        /// Defaults to Green, and any later change rebuilds the checked picture through
        /// CheckedColorPropertyChanged.
        /// </summary>
        public static readonly BindableProperty CheckedColorProperty =
            BindableProperty.Create(
                propertyName: nameof(CheckedColor),
                returnType: typeof(RadioButtonColor),
                declaringType: typeof(ColoredRadioButton),
                defaultValue: RadioButtonColor.Green,
                defaultBindingMode: BindingMode.OneWay,
                propertyChanged: CheckedColorPropertyChanged);
        /// <summary>
        /// Has no change callback because SetCheckedImageSource writes it, though a binding or
        /// caller can still overwrite the computed picture.
        /// </summary>
        public static readonly BindableProperty CheckedImageSourceProperty =
            BindableProperty.Create(
                propertyName: nameof(CheckedImageSource),
                returnType: typeof(ImageSource),
                declaringType: typeof(ColoredRadioButton),
                defaultValue: null,
                defaultBindingMode: BindingMode.OneWay);
        /// <summary>
        /// Bindable properties skip the change callback when the new value equals the old one, so
        /// setting it true twice raises CheckedChanged once.
        /// </summary>
        public static readonly BindableProperty IsCheckedProperty =
            BindableProperty.Create(
                propertyName: nameof(IsChecked),
                returnType: typeof(bool),
                declaringType: typeof(ColoredRadioButton),
                defaultValue: false,
                defaultBindingMode: BindingMode.OneWay,
                propertyChanged: IsCheckedPropertyChanged);
        public static readonly BindableProperty ValueProperty =
            BindableProperty.Create(
                propertyName: nameof(Value),
                returnType: typeof(Object),
                declaringType: typeof(ColoredRadioButton),
                defaultValue: null,
                defaultBindingMode: BindingMode.TwoWay);
        public static readonly BindableProperty LabelProperty =
            BindableProperty.Create(
                propertyName: nameof(Label),
                returnType: typeof(string),
                declaringType: typeof(ColoredRadioButton),
                defaultValue: string.Empty,
                defaultBindingMode: BindingMode.TwoWay);
        
        /// <summary>
        /// The callback is static, so it casts the sender back to the control before rebuilding
        /// that instance's picture.
        /// </summary>
        private static void CheckedColorPropertyChanged(BindableObject bindable, Object oldValue, Object newValue)
        {
            ColoredRadioButton button = (ColoredRadioButton)bindable;
            button.SetCheckedImageSource();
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

        private static void IsCheckedPropertyChanged(BindableObject bindable, Object oldValue, Object newValue)
        {
            ColoredRadioButton button = (ColoredRadioButton)bindable;
            button.OnCheckedChanged();
        }

        public bool IsChecked
        {
            get => (bool)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }

        public event EventHandler<CheckedChangedEventArgs> CheckedChanged;

        public Object Value
        {
            get => GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }

        public ColoredRadioButton()
        {
            InitializeComponent();

            // The tap recognizer sits on MainStackLayout, so only taps on that layout check the
            // button.
            MainStackLayout.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(Tapped) });

            // Bindable properties do not run their change callbacks for default values, so the
            // Green picture must be built here.
            SetCheckedImageSource();
        }

        private void Tapped()
        {
            // Never sets false, so tapping an already checked button leaves it checked and raises
            // no event.
            this.IsChecked = true;
        }

        private void OnCheckedChanged()
        {
            // With no subscribers the change is silent, and the event arguments carry the state
            // after the change.
            if (CheckedChanged != null)
            {
                CheckedChanged(this, new CheckedChangedEventArgs(IsChecked));
            }
        }
        
        private void SetCheckedImageSource()
        {
            var assembly = "Quararel.Xamarin.Images";
            var color = "Green";
            var scale = string.Empty;

            // Any colour other than Red or Blue keeps the Green fallback.
            if (this.CheckedColor == RadioButtonColor.Red)
            {
                color = "Red";
            }

            if (this.CheckedColor == RadioButtonColor.Blue)
            {
                color = "Blue";
            }

            // Only tablets get the "@2x" suffix, and every other idiom uses the unsuffixed file.
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                scale = "@2x";
            }
            
            this.CheckedImageSource = ImageSource.FromResource(assembly + ".RadioButtonChecked" + color + scale + ".png");
        }
    }
}
