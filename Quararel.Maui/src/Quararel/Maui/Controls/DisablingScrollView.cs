/*
 * Extends the MAUI ScrollView with two bool bindable properties, so each flag can be set from
 * XAML, styles or bindings.
 */
namespace Quararel.Maui.Controls
{
    public class DisablingScrollView : ScrollView
    {
        /// <summary>
        /// No default is passed to Create, so the flag reads false until set; nameof keeps the
        /// registered name matching the wrapper property.
        /// </summary>
        public static readonly BindableProperty IsScrollingDisabledProperty =
       BindableProperty.Create(nameof(IsScrollingDisabled), typeof(bool), typeof(DisablingScrollView));

        public bool IsScrollingDisabled
        {
            get => (bool)GetValue(IsScrollingDisabledProperty);
            set => SetValue(IsScrollingDisabledProperty, value);
        }

        /// <summary>
        /// Registered the same way, so this flag also starts false.
        /// </summary>
        public static readonly BindableProperty ScrollToTopWhenDisabledProperty =
       BindableProperty.Create(nameof(ScrollToTopWhenDisabled), typeof(bool), typeof(DisablingScrollView));

        public bool ScrollToTopWhenDisabled
        {
            get => (bool)GetValue(ScrollToTopWhenDisabledProperty);
            set => SetValue(ScrollToTopWhenDisabledProperty, value);
        }
    }
}
