using Quararel.Maui.Controls;
using Quararel.Maui.Models.Enums;

namespace SafetyInspection.Views;

/// <summary>
/// The Config page's checkbox: a ColoredCheckbox whose colour the page binds through CheckboxColor.
/// </summary>
public class QuararelCheckbox : ColoredCheckbox
{
    public static readonly BindableProperty CheckboxColorProperty =
        BindableProperty.Create(nameof(CheckboxColor), typeof(CheckboxColor), typeof(QuararelCheckbox), CheckboxColor.Black,
            propertyChanged: (bindable, oldValue, newValue) => ((QuararelCheckbox)bindable).CheckedColor = (CheckboxColor)newValue);

    public CheckboxColor CheckboxColor
    {
        get => (CheckboxColor)GetValue(CheckboxColorProperty);
        set => SetValue(CheckboxColorProperty, value);
    }
}
