/*
 * Turns a XAML resource key into a one-way binding on the shared LocalizationResourceManager
 * instance, so the translated text comes from that source rather than being copied once at load.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using System;

namespace SafetyInspection.Helpers
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Layout", "MAUIX1012:XAML Binding preferred over string indexer", Justification = "<Pending>")]
    [ContentProperty(nameof(Text))]
    public class TranslateExtension : IMarkupExtension<BindingBase>
    {
        public string Text { get; set; }
        public string StringFormat { get; set; }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }

        public BindingBase ProvideValue(IServiceProvider serviceProvider)
        {
            Binding binding = new Binding()
            {
                Mode = BindingMode.OneWay,
                Path = $"[{Text}]",
                Source = LocalizationResourceManager.Instance,
                StringFormat = StringFormat
            };

            return binding;
        }
    }
}
