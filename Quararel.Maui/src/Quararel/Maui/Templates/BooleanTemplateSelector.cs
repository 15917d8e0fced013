/*
 * Chooses a template from a boolean item's value.
 */
namespace Quararel.Maui.Templates
{
    public class BooleanTemplateSelector : DataTemplateSelector
    {
        #region Properties

        public DataTemplate TrueTemplate { get; set; }

        public DataTemplate FalseTemplate { get; set; }

        #endregion Properties

        #region Methods

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Anything that is not a bool, null included, falls back to FalseTemplate.
            if (item is not bool value)
            {
                return FalseTemplate;
            }

            return value ? TrueTemplate : FalseTemplate;
        }

        #endregion Methods
    }
}
