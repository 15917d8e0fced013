/*
 * Applies a FormattedButton's line break mode to the native Android text view behind a button. It
 * runs once the renderer has a control, and again whenever the Text or LineBreakMode property
 * changes. Each mode maps to an ellipsize position plus a single-line or multi-line setting.
 */
using Android.Text;
using Microsoft.Maui.Controls.Compatibility.Platform.Android.AppCompat;
using Microsoft.Maui.Controls.Platform;
using System.ComponentModel;
using Quararel.Maui.Controls;
using PlatformView = Android.Widget.TextView;

namespace Quararel.Maui.Platforms.Android;

public class FormattedButtonRenderer : ButtonRenderer
{
    public FormattedButtonRenderer(global::Android.Content.Context c) : base(c)
    {
    }
    protected override void OnElementChanged(ElementChangedEventArgs<Microsoft.Maui.Controls.Button> e)
    {
        base.OnElementChanged(e);
        if (Control != null)
        {
            SetLineBreakMode();
        }
    }

    protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        base.OnElementPropertyChanged(sender, e);

        // Text changes are watched too, because character wrap rewrites the text, and any new text
        // has to be converted again.
        if (
            e.PropertyName == FormattedButton.TextProperty.PropertyName
            || e.PropertyName == FormattedButton.LineBreakModeProperty.PropertyName)
        {
            SetLineBreakMode();
        }
    }

    private void SetLineBreakMode()
    {
        switch ((Element as FormattedButton).LineBreakMode)
        {
            case Microsoft.Maui.LineBreakMode.HeadTruncation:
                Control.Ellipsize = TextUtils.TruncateAt.Start;
                Control.SetSingleLine(true);
                break;

            case Microsoft.Maui.LineBreakMode.MiddleTruncation:
                Control.Ellipsize = TextUtils.TruncateAt.Middle;
                Control.SetSingleLine(true);
                break;

            case Microsoft.Maui.LineBreakMode.TailTruncation:
                Control.Ellipsize = TextUtils.TruncateAt.End;
                Control.SetSingleLine(true);
                break;

            case Microsoft.Maui.LineBreakMode.NoWrap:
                Control.Ellipsize = null;
                Control.SetSingleLine(true);
                break;

            case Microsoft.Maui.LineBreakMode.CharacterWrap:
                if (Element.Text != null)
                    Element.Text = Element.Text.Replace(' ', '\u00A0');
                Control.Ellipsize = null;
                Control.SetSingleLine(false);
                break;

            case Microsoft.Maui.LineBreakMode.WordWrap:
                Control.Ellipsize = null;
                Control.SetSingleLine(false);
                break;
        }
    }
}
