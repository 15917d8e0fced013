using System;
using Xamarin.Forms;

namespace Quararel.Xamarin.Controls
{
    /// <summary>
    /// Shows a view built from the template that ContentTemplateSelector picks for the current
    /// BindingContext; the view is rebuilt whenever either the selector or the binding context
    /// changes.
    /// </summary>
    public class ContentControl : ContentView
    {
        public static BindableProperty ContentTemplateSelectorProperty =
            BindableProperty.Create(nameof(ContentTemplateSelector), typeof(DataTemplateSelector), typeof(ContentControl), null, BindingMode.OneWay,
propertyChanged: ContentTemplateSelectorPropertyChanged);

        /// <summary>
        /// The bindable property system calls this after the selector value changes, so switching
        /// selectors replaces the shown view.
        /// </summary>
        private static void ContentTemplateSelectorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((ContentControl)bindable).SetContent();
        }

        public DataTemplateSelector ContentTemplateSelector
        {
            get => (DataTemplateSelector)GetValue(ContentTemplateSelectorProperty);
            set => SetValue(ContentTemplateSelectorProperty, value);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            SetContent();
        }

        void SetContent()
        {
            // With no selector, or a template that creates nothing, the previous view is cleared
            // rather than kept.
            if (ContentTemplateSelector == null)
            {
                Content = null;
                return;
            }

            var template = ContentTemplateSelector.SelectTemplate(BindingContext, null);
            var content = template?.CreateContent();

            if (content == null)
            {
                Content = null;
                return;
            }

            // Content that is not a View, such as a Cell, throws ArgumentException.
            var viewContent = content as View;
            if (viewContent == null)
                throw new ArgumentException($"DataTemplate must return an element of type {typeof(View)}. The template found returns {content?.GetType()}.");

            // The new view is queued on the main thread, so Content changes only after this method
            // returns, while the null cases above apply at once.
            Device.BeginInvokeOnMainThread(() => { Content = viewContent; });
        }
    }
}
