/*
 * Holds one checkbox entry's value, label, color and checked state, raising PropertyChanged
 * through a shared SetProperty helper whenever a setter stores a different value, so bound views
 * can refresh.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Quararel.Maui.Models.Enums;

namespace Quararel.Maui.Models;

public class CheckboxListItem : INotifyPropertyChanged
{
    string? _Value;
    string? _Label;
    CheckboxColor _Color;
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

    public CheckboxColor Color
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

    void SetProperty<T>(ref T? field, T? value, [CallerMemberName] string? propertyName = null)
    {
        // A null stored value makes this comparison null rather than true, so the assignment and
        // the event still happen even when null replaces null.
        if (field?.Equals(value) == true)
        {
            return;
        }

        field = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
