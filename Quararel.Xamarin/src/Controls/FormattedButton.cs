/*
 * Button with a bindable LineBreakMode, defaulting to NoWrap; the Android renderer reads it to set
 * the native button's truncation and wrapping.
 */
using Xamarin.Forms;

namespace Quararel.Xamarin.Controls
{
    public class FormattedButton : Button
    {
        public static readonly BindableProperty LineBreakModeProperty = BindableProperty.Create(nameof(LineBreakMode), typeof(LineBreakMode), typeof(FormattedButton),
            defaultValue: LineBreakMode.NoWrap);

        public LineBreakMode LineBreakMode
        {
            get { return (LineBreakMode)GetValue(LineBreakModeProperty); }
            set { SetValue(LineBreakModeProperty, value); }
        }
    }
}
