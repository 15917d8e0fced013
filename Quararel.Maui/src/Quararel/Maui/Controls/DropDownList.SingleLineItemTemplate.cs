/*
 * Builds the cell used as the drop-down's single-line row template. The cell holds a one-row grid
 * containing a label. Item data is bound to the grid and the label, while font size, line limit
 * and wrapping follow properties of the owning DropDownList.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Quararel.Maui.Controls;

public partial class DropDownList : PrimaryControlBase
{
    /// <summary>
    /// Builds one row of the single-line item template; each generated row is an ExtendedViewCell
    /// holding a one-row grid with a single label.
    /// </summary>
    private object LoadSingleLineItemTemplate()
    {
        {
            // Highlight color shown when the row is selected, given as RGBA components in the 0–1
            // range.
            var cell = new ExtendedViewCell()
            {
                SelectedBackgroundColor = new Color(0.94509804f, 0.47843137f, 0.0000000f, 1.0f),
            };
            var grid = new Grid()
            {
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition(GridLength.Star),
                },
            };
            // With no source set, "Color" resolves against each row's binding context, which is
            // its item.
            grid.SetBinding(VisualElement.BackgroundColorProperty, new Binding("Color"));

            var label = new Label
            {
                Style = (Style)global::Quararel.Maui.Resources.DefaultStyles.SharedInstance["DropDownListViewItemLabelStyle"],
            };
            label.SetBinding(Label.TextProperty, new Binding("Text"));
            Grid.SetRow(label, 0);
            // Setting source to this binds to the control rather than the item, so changing
            // ItemFontSize updates every row at once.
            label.SetBinding(Label.FontSizeProperty, new Binding("ItemFontSize", source: this));
            label.SetBinding(Label.MaxLinesProperty, new Binding("ItemMaxLines", source: this));
            label.SetBinding(Label.LineBreakModeProperty, new Binding("ItemLineBreakMode", source: this));

            grid.Children.Add(label);
            cell.View = grid;
            return cell;
        }
    }
}
