using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Quararel.Xamarin.Helpers
{
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension<BindingBase>
    {
        public string Text { get; set; }
        public string StringFormat { get; set; }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }

        /// <summary>
        /// Binds to the manager's indexer, so Text="Save" gives Path [Save] and the value comes
        /// from this["Save"]. The binding is OneWay because the translated text is read-only.
        /// </summary>
        public BindingBase ProvideValue(IServiceProvider serviceProvider)
        {
            //Here we have created Binding object which will provide object for each
            //translation  on which we are applying our Localized XAML extensions.
            //In thsi cases Label text.
            var binding = new Binding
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
