/*
 * Builds the template that turns each drop-down entry into a cell with a fixed orange selection
 * colour, holding a label bound to the entry's Text and Color. Label style comes from a named
 * resource, while font size, line limit and wrapping follow the list control itself.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;

namespace Quararel.Xamarin.Controls
{
	public partial class DropDownList : PrimaryControlBase
    {
        private DataTemplate CreateItemTemplate()
        {
            // The factory runs for each created cell, so every cell gets its own label and
            // bindings.
            return new DataTemplate(() =>
            {
                var cell = new ExtendedViewCell();
                cell.SetValue(ExtendedViewCell.SelectedBackgroundColorProperty, Color.FromRgb(241, 122, 0));

                var label = new Label();
                label.SetBinding(Label.TextProperty, "Text");
                label.SetBinding(VisualElement.BackgroundColorProperty, "Color");

                // Resources on the control win. The application's resources are checked only if
                // that lookup fails, and with no current application no style is applied.
                if (Resources.TryGetValue("DropDownListViewItemLabelStyle", out var style)
                    || Application.Current?.Resources.TryGetValue("DropDownListViewItemLabelStyle", out style) == true)
                {
                    label.Style = (Style)style;
                }

                // These bind to the control rather than the item, so changing its item settings
                // updates all cells.
                label.SetBinding(Label.FontSizeProperty, new Binding("ItemFontSize", source: this));
                label.SetBinding(Label.MaxLinesProperty, new Binding("ItemMaxLines", source: this));
                label.SetBinding(Label.LineBreakModeProperty, new Binding("ItemLineBreakMode", source: this));

                cell.View = label;
                return cell;
            });
        }
    }
}
