/*
 * Shows a view built from a DataTemplateSelector in place of fixed content. The view is rebuilt
 * when the selector changes or when the binding context changes. Each rebuild asks the selector
 * for a template for the current BindingContext and creates a fresh View from it.
 */
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace Quararel.Maui.Controls
{
    public class ContentControl : ContentView
    {
        /// <summary>
        /// Defaults to null, which leaves the control empty. The binding mode defaults to TwoWay.
        /// </summary>
        public static BindableProperty ContentTemplateSelectorProperty = BindableProperty.Create(
           nameof(ContentTemplateSelector),
           typeof(DataTemplateSelector),
           typeof(ContentControl),
           null,
           defaultBindingMode: BindingMode.TwoWay,
           propertyChanged: ContentTemplateSelectorPropertyChanged);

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

        /// <summary>
        /// Runs on every selector or binding-context change. A null selector or a null template
        /// clears Content at once. A real View is assigned later, through the main-thread queue.
        /// </summary>
        private void SetContent()
        {
            if (ContentTemplateSelector != null)
            {
                var item = ContentTemplateSelector?.SelectTemplate(BindingContext, null);
                var template = item?.CreateContent();

                if (template == null)
                {
                    Content = null!;
                    return;
                }

                // Anything the template creates that is not a View, such as a Cell, throws instead
                // of being shown.
                if (!(template is View viewContent))
                {
                    throw new System.ArgumentException($"DataTemplate must return an element of type {typeof(View)}. The template found returns {template?.GetType()}.");
                }

                // The assignment is posted rather than run inline, so Content still holds the
                // previous view when this method returns.
                MainThread.BeginInvokeOnMainThread(() => Content = viewContent);
            }
            else
            {
                Content = null;
            }
        }
    }
}
