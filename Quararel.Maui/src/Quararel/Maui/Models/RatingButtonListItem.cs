/*
 * Holds one rating button entry's value, label and selection flag, notifying listeners through
 * PropertyChanged whenever a setter changes a value.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Quararel.Maui.Models;

public class RatingButtonListItem : INotifyPropertyChanged
{
    string? _Value;
    string? _Label;
    bool _IsSelected;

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

    public bool IsSelected
    {
        get => _IsSelected;
        set => SetProperty(ref _IsSelected, value);
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    void SetProperty<T>(ref T? field, T? value, [CallerMemberName] string? propertyName = null)
    {
        // Setting an equal value returns early without an event, so setting IsSelected to its
        // current state raises nothing for bindings.
        if (field?.Equals(value) == true)
        {
            return;
        }

        field = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
