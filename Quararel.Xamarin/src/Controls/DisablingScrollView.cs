/*
 * Extends the Xamarin.Forms ScrollView with two bindable boolean flags; each property getter and
 * setter goes through its BindableProperty, so bindings, styles and code all read and write the
 * same stored value.
 */
using Xamarin.Forms;

namespace Quararel.Xamarin.Controls;

public class DisablingScrollView : ScrollView
{
    public bool IsScrollingDisabled
    {
        get => (bool)GetValue(IsScrollingDisabledProperty);
        set => SetValue(IsScrollingDisabledProperty, value);
    }

    public bool ScrollToTopWhenDisabled
    {
        get => (bool)GetValue(ScrollToTopWhenDisabledProperty);
        set => SetValue(ScrollToTopWhenDisabledProperty, value);
    }

    /// <summary>
    /// Defaults to false; OneWay mode carries changes from the binding source into this view but
    /// never writes the value back to the source.
    /// </summary>
    public static readonly BindableProperty IsScrollingDisabledProperty = BindableProperty.Create(nameof(IsScrollingDisabled), typeof(bool), typeof(DisablingScrollView), default(bool), BindingMode.OneWay);

    public static readonly BindableProperty ScrollToTopWhenDisabledProperty = BindableProperty.Create(nameof(ScrollToTopWhenDisabled), typeof(bool), typeof(DisablingScrollView), default(bool), BindingMode.OneWay);

}
