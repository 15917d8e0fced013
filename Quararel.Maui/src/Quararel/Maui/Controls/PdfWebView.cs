/*
 * Extends WebView with a string Uri property that data bindings can set.
 */
namespace Quararel.Maui.Controls;

public class PdfWebView:WebView
{
    /// <summary>
    /// Defaults to null and binds one-way, from the source to this view.
    /// </summary>
    public static readonly BindableProperty UriProperty =
        BindableProperty.Create(nameof(Uri), typeof(string), typeof(PdfWebView), defaultValue: null, BindingMode.OneWay);

    public string Uri
    {
        get => (string)GetValue(UriProperty);
        set => SetValue(UriProperty, value);
    }
}
