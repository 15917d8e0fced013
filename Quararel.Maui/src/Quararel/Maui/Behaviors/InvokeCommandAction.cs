namespace Quararel.Maui.Behaviors;

/// <summary>
/// An EventHandlerBehavior action that runs Command with CommandParameter (or, when none is set,
/// the event's arguments, through Converter if one is given).
/// </summary>
public class InvokeCommandAction : BindableObject, IAction
{
    public static readonly BindableProperty CommandProperty =
        BindableProperty.Create(nameof(Command), typeof(System.Windows.Input.ICommand), typeof(InvokeCommandAction), null);

    public static readonly BindableProperty CommandParameterProperty =
        BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(InvokeCommandAction), null);

    public static readonly BindableProperty ConverterProperty =
        BindableProperty.Create(nameof(Converter), typeof(IValueConverter), typeof(InvokeCommandAction), null);

    public System.Windows.Input.ICommand Command
    {
        get => (System.Windows.Input.ICommand)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    public object CommandParameter
    {
        get => GetValue(CommandParameterProperty);
        set => SetValue(CommandParameterProperty, value);
    }

    public IValueConverter Converter
    {
        get => (IValueConverter)GetValue(ConverterProperty);
        set => SetValue(ConverterProperty, value);
    }

    public Task<bool> Execute(object sender, object parameter)
    {
        if (Command == null)
            return Task.FromResult(false);

        object resolved = CommandParameter
            ?? (Converter != null ? Converter.Convert(parameter, typeof(object), null, null) : parameter);

        if (!Command.CanExecute(resolved))
            return Task.FromResult(false);

        Command.Execute(resolved);
        return Task.FromResult(true);
    }
}
