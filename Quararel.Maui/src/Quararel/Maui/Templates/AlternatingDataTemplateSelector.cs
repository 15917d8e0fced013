/*
 * Picks one of two templates by whether an item's position in its StackLayout's bindable items
 * source is even or odd.
 */
using System.Collections;

namespace Quararel.Maui.Templates
{
    public class AlternatingDataTemplateSelector : DataTemplateSelector
    {
        #region Properties

        public DataTemplate UnevenTemplate { get; set; }

        public DataTemplate EvenTemplate { get; set; }

        #endregion Properties

        #region Methods

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            StackLayout stackLayout = container as StackLayout;
            // Any other container, or an items source that is not an IList, yields no template.
            if (stackLayout == null || BindableLayout.GetItemsSource(container) is not IList _items)
            {
                return null;
            }

            // IndexOf gives the first match, so duplicate items share a template; a missing item
            // gives -1, and -1 % 2 is -1, so it gets UnevenTemplate.
            int currentIndex = _items.IndexOf(item);
            if (currentIndex % 2 == 0)
            {
                return EvenTemplate;
            }
            else
            {
                return UnevenTemplate;
            }
        }

        #endregion Methods
    }
}
