namespace Quararel.Maui.Controls
{
    /// <summary>
    /// A headed text field: a one-line Entry bound to Text, or, with IsMultiline, an Editor bound
    /// to EditorInput.
    /// </summary>
    public class TextBox : PrimaryControlBase
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(TextBox), null, BindingMode.TwoWay);
        public static readonly BindableProperty EditorInputProperty = BindableProperty.Create(nameof(EditorInput), typeof(string), typeof(TextBox), null, BindingMode.TwoWay);
        public static readonly BindableProperty IsMultilineProperty = BindableProperty.Create(nameof(IsMultiline), typeof(bool), typeof(TextBox), false);
        public static readonly BindableProperty MaxLengthProperty = BindableProperty.Create(nameof(MaxLength), typeof(int), typeof(TextBox), int.MaxValue);
        public static readonly BindableProperty KeyboardLayoutProperty = BindableProperty.Create(nameof(KeyboardLayout), typeof(Keyboard), typeof(TextBox), Keyboard.Default);
        public static readonly BindableProperty ReturnTypeProperty = BindableProperty.Create(nameof(ReturnType), typeof(ReturnType), typeof(TextBox), ReturnType.Default);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string EditorInput { get => (string)GetValue(EditorInputProperty); set => SetValue(EditorInputProperty, value); }
        public bool IsMultiline { get => (bool)GetValue(IsMultilineProperty); set => SetValue(IsMultilineProperty, value); }
        public int MaxLength { get => (int)GetValue(MaxLengthProperty); set => SetValue(MaxLengthProperty, value); }
        public Keyboard KeyboardLayout { get => (Keyboard)GetValue(KeyboardLayoutProperty); set => SetValue(KeyboardLayoutProperty, value); }
        public ReturnType ReturnType { get => (ReturnType)GetValue(ReturnTypeProperty); set => SetValue(ReturnTypeProperty, value); }

        public TextBox()
        {
            var header = new Label();
            header.SetBinding(Label.TextProperty, new Binding(nameof(HeaderText), stringFormat: "{0}:", source: this));
            header.SetBinding(IsVisibleProperty, new Binding(nameof(IsHeaderVisible), source: this));
            header.SetDynamicResource(StyleProperty, "ControlHeaderLabelStyle");

            var entry = new Entry();
            entry.SetBinding(Entry.TextProperty, new Binding(nameof(Text), BindingMode.TwoWay, source: this));
            entry.SetBinding(Entry.PlaceholderProperty, new Binding(nameof(HeaderText), source: this));
            entry.SetBinding(Entry.PlaceholderColorProperty, new Binding(nameof(PlaceholderColor), source: this));
            entry.SetBinding(Entry.ReturnTypeProperty, new Binding(nameof(ReturnType), source: this));
            entry.SetBinding(IsVisibleProperty, new Binding(nameof(IsMultiline), source: this, converter: new Converters.InverseBoolConverter()));

            var editor = new Editor { AutoSize = EditorAutoSizeOption.TextChanges };
            editor.SetBinding(Editor.TextProperty, new Binding(nameof(EditorInput), BindingMode.TwoWay, source: this));
            editor.SetBinding(Editor.PlaceholderProperty, new Binding(nameof(HeaderText), source: this));
            editor.SetBinding(IsVisibleProperty, new Binding(nameof(IsMultiline), source: this));

            foreach (InputView input in new InputView[] { entry, editor })
            {
                input.SetBinding(InputView.MaxLengthProperty, new Binding(nameof(MaxLength), source: this));
                input.SetBinding(InputView.KeyboardProperty, new Binding(nameof(KeyboardLayout), source: this));
            }

            var error = new Label { TextColor = Colors.Red };
            error.SetBinding(Label.TextProperty, new Binding(nameof(ErrorMessage), source: this));
            error.SetBinding(IsVisibleProperty, new Binding(nameof(HasError), source: this));

            Children.Add(header);
            Children.Add(entry);
            Children.Add(editor);
            Children.Add(error);
        }
    }
}
