using Xamarin.Forms;

namespace Quararel.Xamarin.Controls
{
    /// <summary>
    /// Base and XAML root of the library's input controls: a header, a placeholder colour and an
    /// error message. A StackLayout, so a control's XAML content and code-built views are its
    /// children.
    /// </summary>
    public class PrimaryControlBase : StackLayout
    {
        public static readonly BindableProperty HeaderTextProperty =
            BindableProperty.Create(nameof(HeaderText), typeof(string), typeof(PrimaryControlBase), string.Empty);

        public string HeaderText
        {
            get => (string)GetValue(HeaderTextProperty);
            set => SetValue(HeaderTextProperty, value);
        }

        public static readonly BindableProperty IsHeaderVisibleProperty =
            BindableProperty.Create(nameof(IsHeaderVisible), typeof(bool), typeof(PrimaryControlBase), true);

        public bool IsHeaderVisible
        {
            get => (bool)GetValue(IsHeaderVisibleProperty);
            set => SetValue(IsHeaderVisibleProperty, value);
        }

        public static readonly BindableProperty PlaceholderColorProperty =
            BindableProperty.Create(nameof(PlaceholderColor), typeof(Color), typeof(PrimaryControlBase), Color.Gray);

        public Color PlaceholderColor
        {
            get => (Color)GetValue(PlaceholderColorProperty);
            set => SetValue(PlaceholderColorProperty, value);
        }

        public static readonly BindableProperty ErrorMessageProperty =
            BindableProperty.Create(nameof(ErrorMessage), typeof(string), typeof(PrimaryControlBase), string.Empty,
                propertyChanged: (bindable, oldValue, newValue) => ((PrimaryControlBase)bindable).OnPropertyChanged(nameof(HasError)));

        public string ErrorMessage
        {
            get => (string)GetValue(ErrorMessageProperty);
            set => SetValue(ErrorMessageProperty, value);
        }

        public bool HasError => !string.IsNullOrWhiteSpace(ErrorMessage);
    }
}
