/*
 * Holds one radio button entry's value, label, color and checked state; each setter routes through
 * SetProperty, which stores the value and raises PropertyChanged with the calling property's name
 * only when the value differs.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Quararel.Maui.Models.Enums;

namespace Quararel.Maui.Models;

public class RadioButtonListItem : INotifyPropertyChanged
{
    string? _Value;
    string? _Label;
    RadioButtonColor _Color;
    bool _IsChecked;

    public string? Value
    {
        get => _Value;
        set => SetProperty(ref _Value, value);
    }

    public string? Label
    {
        get => _Label;
        set => SetProperty(ref _Label, value);
    }

    public RadioButtonColor Color
    {
        get => _Color;
        set => SetProperty(ref _Color, value);
    }

    public bool IsChecked
    {
        get => _IsChecked;
        set => SetProperty(ref _IsChecked, value);
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// CallerMemberName fills propertyName with the calling setter's property, for example
    /// IsChecked, so bindings know which member changed.
    /// </summary>
    void SetProperty<T>(ref T? field, T? value, [CallerMemberName] string? propertyName = null)
    {
        if (field?.Equals(value) == true)
        {
            return;
        }

        field = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
