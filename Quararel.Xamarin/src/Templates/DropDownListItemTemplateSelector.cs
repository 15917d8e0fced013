using Quararel.Xamarin.Models;
using Xamarin.Forms;

namespace Quararel.Xamarin.Templates
{
    public class DropDownListItemTemplateSelector : DataTemplateSelector
    {
        #region Properties

        public DataTemplate SingleLineTemplate { get; set; }

        public DataTemplate TwoLineTemplate { get; set; }

        #endregion Properties

        #region Methods

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Items that are not DropDownListItem fall back to the single-line layout.
            if (item is not DropDownListItem dropDownListItem)
            {
                return SingleLineTemplate;
            }

            // A description that is empty or only whitespace counts as absent, so the item stays
            // single-line.
            if (!string.IsNullOrWhiteSpace(dropDownListItem.DescriptionText))
            {
                return TwoLineTemplate;
            }
            else
            {
                return SingleLineTemplate;
            }
        }

        #endregion Methods
    }
}
