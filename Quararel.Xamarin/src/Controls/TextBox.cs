using Xamarin.Forms;

namespace Quararel.Xamarin.Controls
{
    /// <summary>
    /// A headed one-line text field: an Entry bound two-way to Text and limited to MaxLength.
    /// </summary>
    public class TextBox : PrimaryControlBase
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(TextBox), null, BindingMode.TwoWay);
        public static readonly BindableProperty MaxLengthProperty = BindableProperty.Create(nameof(MaxLength), typeof(int), typeof(TextBox), int.MaxValue);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public int MaxLength { get => (int)GetValue(MaxLengthProperty); set => SetValue(MaxLengthProperty, value); }

        public TextBox()
        {
            var header = new Label();
            header.SetBinding(Label.TextProperty, new Binding(nameof(HeaderText), stringFormat: "{0}:", source: this));
            header.SetBinding(IsVisibleProperty, new Binding(nameof(IsHeaderVisible), source: this));
            header.SetDynamicResource(StyleProperty, "ControlHeaderLabelStyle");

            var entry = new Entry();
            entry.SetBinding(Entry.TextProperty, new Binding(nameof(Text), BindingMode.TwoWay, source: this));
            entry.SetBinding(InputView.MaxLengthProperty, new Binding(nameof(MaxLength), source: this));
            entry.SetBinding(Entry.PlaceholderProperty, new Binding(nameof(HeaderText), source: this));
            entry.SetBinding(Entry.PlaceholderColorProperty, new Binding(nameof(PlaceholderColor), source: this));

            var error = new Label { TextColor = Color.Red };
            error.SetBinding(Label.TextProperty, new Binding(nameof(ErrorMessage), source: this));
            error.SetBinding(IsVisibleProperty, new Binding(nameof(HasError), source: this));

            Children.Add(header);
            Children.Add(entry);
            Children.Add(error);
        }
    }
}
