using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Quararel.Maui.Models.Enums;
using Microsoft.Maui.Controls.Xaml;

namespace Quararel.Maui.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ColoredCheckbox : ContentView
	{
		#region Constructor

		 public ColoredCheckbox()
		{
			InitializeComponent();
			this.MainStackLayout.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(Tapped) });

			// The constructor sets the image once because the property-changed callback runs only
			// on an actual change, and the default Green never triggers it.
			SetCheckedImageSource();
		}

        #endregion

        #region Methods

        private void Tapped()
		{
			// Read-only blocks only taps; setting IsChecked from code or a binding still changes
			// the state and raises CheckedChanged.
			if (this.IsReadOnly)
			{
				return;
			}

			IsChecked = !IsChecked;
		}

		private void SetCheckedImageSource()
		{
			// The enum name becomes part of the file name, so each CheckboxColor member needs a
			// matching image, as checkboxunchecked.png and the radio button images are named.
			var suffix = this.CheckedColor.ToString().ToLowerInvariant();

			this.CheckedImageSource = ImageSource.FromFile($"checkboxchecked{suffix}.png");
		}

        #endregion

        #region Events

        public event EventHandler<CheckedChangedEventArgs> CheckedChanged;

		#endregion

		#region Bindable properties

		public static readonly BindableProperty CheckedColorProperty = BindableProperty.Create(nameof(CheckedColor), typeof(CheckboxColor), typeof(ColoredCheckbox), CheckboxColor.Green, BindingMode.TwoWay, null, CheckedColorPropertyChanged);
		public static readonly BindableProperty CheckedImageSourceProperty = BindableProperty.Create(nameof(CheckedImageSource), typeof(ImageSource), typeof(ColoredCheckbox), null, BindingMode.TwoWay);
		/// <summary>
		/// IsChecked binds two-way, so a toggle on tap is pushed back to the bound source.
		/// </summary>
		public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(ColoredCheckbox), false, BindingMode.TwoWay, null, IsCheckedPropertyChanged);
		public static readonly BindableProperty LabelProperty = BindableProperty.Create(nameof(Label), typeof(string), typeof(ColoredCheckbox), string.Empty);
		public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(object), typeof(ColoredCheckbox), null, BindingMode.OneWay);
		/// <summary>
		/// The default is computed once, when the type is initialised, not per instance.
		/// </summary>
		public static readonly BindableProperty LabelFontSizeProperty = BindableProperty.Create(nameof(LabelFontSize), typeof(double), typeof(ColoredCheckbox), 18d, BindingMode.OneWay);
		public static readonly BindableProperty LabelTextColorProperty = BindableProperty.Create(nameof(LabelTextColor), typeof(Color), typeof(ColoredCheckbox), Colors.Black, BindingMode.OneWay);
		/// <summary>
		/// -1 leaves the label's line count unlimited.
		/// </summary>
		public static readonly BindableProperty LabelMaxLinesProperty = BindableProperty.Create(nameof(LabelMaxLines), typeof(int), typeof(ColoredCheckbox), -1, BindingMode.OneWay);
		public static readonly BindableProperty LabelLineBreakModeProperty = BindableProperty.Create(nameof(LabelLineBreakMode), typeof(LineBreakMode), typeof(ColoredCheckbox), LineBreakMode.WordWrap, BindingMode.OneWay);
		public static readonly BindableProperty IsReadOnlyProperty = BindableProperty.Create(nameof(IsReadOnly), typeof(bool), typeof(ColoredCheckbox), false, BindingMode.OneWay);

		private static void CheckedColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var coloredCheckbox = bindable as ColoredCheckbox;
			coloredCheckbox.SetCheckedImageSource();
		}

		public CheckboxColor CheckedColor
		{
			get { return (CheckboxColor)GetValue(CheckedColorProperty); }
			set { SetValue(CheckedColorProperty, value); }
		}

		public ImageSource CheckedImageSource
		{
			get { return (ImageSource)GetValue(CheckedImageSourceProperty); }
			set { SetValue(CheckedImageSourceProperty, value); }
		}

		/// <summary>
		/// This runs only when the value actually changes, so setting the same value raises no
		/// CheckedChanged.
		/// </summary>
		private static void IsCheckedPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var coloredCheckbox = bindable as ColoredCheckbox;
			coloredCheckbox.OnCheckedChanged();
		}

		public bool IsChecked
		{
			get { return (bool)GetValue(IsCheckedProperty); }
			set { SetValue(IsCheckedProperty, value); }
		}

		public string Label
		{
			get { return (string)GetValue(LabelProperty); }
			set { SetValue(LabelProperty, value); }
		}

		public object Value
		{
			get { return GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}

		/// <summary>
		/// The converter lets XAML set this with named sizes such as "Large" as well as numbers.
		/// </summary>
		[TypeConverter(typeof(FontSizeConverter))]
		public double LabelFontSize
		{
			get { return (double)GetValue(LabelFontSizeProperty); }
			set { SetValue(LabelFontSizeProperty, value); }
		}

		public Color LabelTextColor
		{
			get { return (Color)GetValue(LabelTextColorProperty); }
			set { SetValue(LabelTextColorProperty, value); }
		}

		public int LabelMaxLines
		{
			get { return (int)GetValue(LabelMaxLinesProperty); }
			set { SetValue(LabelMaxLinesProperty, value); }
		}

		public LineBreakMode LabelLineBreakMode
		{
			get { return (LineBreakMode)GetValue(LabelLineBreakModeProperty); }
			set { SetValue(LabelLineBreakModeProperty, value); }
		}

		public bool IsReadOnly
		{
			get { return (bool)GetValue(IsReadOnlyProperty); }
			set { SetValue(IsReadOnlyProperty, value); }
		}

		#endregion

		#region EventHandlers

		private void OnCheckedChanged()
		{
			// The event carries the new state, read after the change has been stored.
			this.CheckedChanged?.Invoke(this, new CheckedChangedEventArgs(this.IsChecked));
		}

		#endregion
	}
}
