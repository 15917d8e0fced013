/*
 * Builds the item template for a drop-down list in which each row shows two stacked labels: a
 * title bound to the item's Text and a description bound to its DescriptionText. Both labels take
 * their size and wrapping from the control's ItemFontSize, ItemMaxLines and ItemLineBreakMode. The
 * row background follows the item's Color, and an ExtendedViewCell wraps each row with an orange
 * selected background.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Quararel.Xamarin.Controls
{
    public partial class DropDownList : PrimaryControlBase
    {
        private DataTemplate LoadDataTemplate()
        {
            // The factory runs once for each cell created, so every row gets its own grid and
            // labels.
            DataTemplate normalViewTemplate = new DataTemplate(() =>
            {
                Grid grid = new Grid
                {
                    RowSpacing = 0
                };
                grid.SetBinding(VisualElement.BackgroundColorProperty, new Binding("Color"));
                // The Auto row sizes to the title, and the star row gives the description the
                // remaining height.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

                // The style key must be in this control's Resources when a cell is built, because
                // the indexer throws on a missing key.
                var sourceLabelTitle = new Label
                {
                    Style = (Style)this.Resources["DropDownListViewItemLabelStyle"]
                };
                sourceLabelTitle.SetBinding(Label.TextProperty, new Binding("Text"));
                // With source: this, the binding reads from the control rather than the item, so
                // changing ItemFontSize on the control resizes every row.
                sourceLabelTitle.SetBinding(Label.FontSizeProperty, new Binding("ItemFontSize", source: this));
                sourceLabelTitle.SetBinding(Label.MaxLinesProperty, new Binding("ItemMaxLines", source: this));
                sourceLabelTitle.SetBinding(Label.LineBreakModeProperty, new Binding("ItemLineBreakMode", source: this));
                grid.Children.Add(sourceLabelTitle);

                var sourceLabelDescription = new Label
                {
                    Style = (Style)this.Resources["DropDownListViewItemLabelStyle"]
                };
                // Without this the description stays in row 0 and overlaps the title.
                Grid.SetRow(sourceLabelDescription, 1);
                sourceLabelDescription.SetBinding(Label.TextProperty, new Binding("DescriptionText"));
                sourceLabelDescription.SetBinding(Label.FontSizeProperty, new Binding("ItemFontSize", source: this));
                sourceLabelDescription.SetBinding(Label.MaxLinesProperty, new Binding("ItemMaxLines", source: this));
                sourceLabelDescription.SetBinding(Label.LineBreakModeProperty, new Binding("ItemLineBreakMode", source: this));
                grid.Children.Add(sourceLabelDescription);

                var selectedController = new ExtendedViewCell
                {
                    View = grid,
                    SelectedBackgroundColor = Color.FromHex("#F17A00")
                };

                return selectedController;
            });

            return normalViewTemplate;
        }
    }
}
