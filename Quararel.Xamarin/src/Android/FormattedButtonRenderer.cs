/*
 * Maps a FormattedButton's LineBreakMode onto the native Android button's ellipsize and
 * single-line settings. The mapping runs when the element attaches and the native control exists,
 * and again whenever Text or LineBreakMode changes. The three truncation modes and NoWrap force a
 * single line; CharacterWrap and WordWrap allow several lines.
 */
using System.ComponentModel;
using Android.Content;
using Android.Text;
using Android.Webkit;
using Quararel.Xamarin.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AButton = Android.Widget.Button;

namespace Quararel.Xamarin.Android
{
    public class FormattedButtonRenderer : ButtonRenderer
    {
        public FormattedButtonRenderer(Context c) : base(c)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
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

            // Text is watched as well as LineBreakMode because CharacterWrap must rewrite each new
            // text.
            if (e.PropertyName == nameof(FormattedButton.Text) ||
                e.PropertyName == nameof(FormattedButton.LineBreakMode))
            {
                SetLineBreakMode();
            }
        }

        private void SetLineBreakMode()
        {
            // The element must be a FormattedButton for this cast to succeed.
            switch (((FormattedButton)Element).LineBreakMode)
            {
                case LineBreakMode.HeadTruncation:
                    Control.Ellipsize = TextUtils.TruncateAt.Start;
                    Control.SetSingleLine(true);
                    break;
                case LineBreakMode.MiddleTruncation:
                    Control.Ellipsize = TextUtils.TruncateAt.Middle;
                    Control.SetSingleLine(true);
                    break;
                case LineBreakMode.TailTruncation:
                    Control.Ellipsize = TextUtils.TruncateAt.End;
                    Control.SetSingleLine(true);
                    break;
                case LineBreakMode.NoWrap:
                    // With no ellipsize mode, a too-long single line is cut off with no ellipsis
                    // drawn.
                    Control.Ellipsize = null;
                    Control.SetSingleLine(true);
                    break;
                case LineBreakMode.CharacterWrap:
                    Element.Text = Element.Text?.Replace(' ', '\u00A0');
                    Control.Ellipsize = null;
                    Control.SetSingleLine(false);
                    break;
                case LineBreakMode.WordWrap:
                    Control.Ellipsize = null;
                    Control.SetSingleLine(false);
                    break;
            }
        }
    }
}
