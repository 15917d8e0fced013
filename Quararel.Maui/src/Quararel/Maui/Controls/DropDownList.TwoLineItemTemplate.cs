/*
 * Builds in code the row template for two-line DropDownList items. It creates an ExtendedViewCell
 * holding a two-row Grid, with the bound item's Text in the top row and its DescriptionText below.
 * The grid background follows the item's Color. Both labels take the same named style, looked up
 * in the control's resources first and then the application's. Their font size, line count and
 * wrapping bind to the control.
 */
#nullable disable

using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Graphics;
using Application = Microsoft.Maui.Controls.Application;
using Grid = Microsoft.Maui.Controls.Grid;

using Quararel.Maui.Helpers;
using Quararel.Maui.Templates;

namespace Quararel.Maui.Controls
{
    public partial class DropDownList
    {
            private object LoadTwoLineItemTemplate()
            {
                // The row's font size, line count and wrapping bind to this owner rather
                // than to the item, so every row follows the control's own settings.
                var owner = this;

                // Local resources win over application ones. When neither has the key it returns
                // null, so the "as Style" casts leave both labels with default styling.
                object FindResource(string key)
                {
                    if (owner is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var local))
                        return local;
                    if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var global))
                        return global;
                    return null;
                }

                var _this = new ExtendedViewCell();
                {
                    // The selection highlight is a fixed color, not bound to the item.
                    _this.SelectedBackgroundColor = Color.FromArgb("#F17A00");
                    var grid1 = new Grid();
                    {
                        grid1.SetBinding(VisualElement.BackgroundColorProperty, new Binding("Color"));
                        // Zero spacing keeps the description directly under the title.
                        grid1.RowSpacing = (0);
                        // The Auto row sizes to the title's text; the Star row below gives the
                        // description whatever height is left.
                        grid1.RowDefinitions.Add(new RowDefinition
                        {
                            Height = (GridLength.Auto)
                        });
                        grid1.RowDefinitions.Add(new RowDefinition
                        {
                            Height = (GridLength.Star)
                        });
                        // With no Grid.SetRow call, this label lands in row 0.
                        var label1 = new Label();
                        {
                            label1.SetBinding(Label.TextProperty, new Binding("Text"));
                            label1.Style = FindResource("DropDownListViewItemLabelStyle") as Style;
                            label1.SetBinding(Label.FontSizeProperty, new Binding("ItemFontSize", source: owner));
                            label1.SetBinding(Label.MaxLinesProperty, new Binding("ItemMaxLines", source: owner));
                            label1.SetBinding(Label.LineBreakModeProperty, new Binding("ItemLineBreakMode", source: owner));
                            grid1.Children.Add(label1);
                            var label2 = new Label();
                            Grid.SetRow(label2, 1);
                            {
                                label2.SetBinding(Label.TextProperty, new Binding("DescriptionText"));
                                label2.Style = FindResource("DropDownListViewItemLabelStyle") as Style;
                                label2.SetBinding(Label.FontSizeProperty, new Binding("ItemFontSize", source: owner));
                                label2.SetBinding(Label.MaxLinesProperty, new Binding("ItemMaxLines", source: owner));
                                label2.SetBinding(Label.LineBreakModeProperty, new Binding("ItemLineBreakMode", source: owner));
                                grid1.Children.Add(label2);
                                // The grid becomes the cell's view only after both labels are
                                // added.
                                _this.View = (grid1);
                                return _this;
                            }
                        }
                    }
                }
            }
    }
}
