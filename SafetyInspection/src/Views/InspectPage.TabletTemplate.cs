/*
 * Builds the tablet row template for the inspection page's list: each row is a cell holding a
 * two-column grid, with a large name label on the left and a status image on the right, all bound
 * to the row's item. The label style is searched for in the page resources first and then in the
 * application resources.
 */
using CommunityToolkit.Maui.Views;
using SafetyInspection.Helpers;
using SafetyInspection.Models;
using SafetyInspection.ViewModels;
using ObdaRix;
using ObdaRix.Services;
using Quararel.Maui.Controls;
using Syncfusion.Maui.Picker;

namespace SafetyInspection.Views;

public partial class InspectPage : ContentPage, IHasListView
{
    private DataTemplate CreateOpenCellTemplate()
    {
        // The factory runs for each realized row, so every row gets its own cell, grid, label and
        // image.
        return new DataTemplate(() =>
        {
            // Both alternating colors are white, so the row color comes from the grid's bound
            // BackgroundColor.
            var openCell = new AlternateRowColorViewCell
            {
                StyleId = "OpenCell",
                EvenColor = Colors.White,
                UnevenColor = Colors.White
            };

            var grid = new Grid
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Padding = new Thickness(5)
            };
            grid.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundColor");
            // Star widths 60 and 40 split the width proportionally; for example, 1000 units gives
            // 600 to the name and 400 to the image.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var nameLabel = new Label();
            Grid.SetRow(nameLabel, 0);
            Grid.SetColumn(nameLabel, 0);
            nameLabel.SetBinding(Label.TextProperty, "n");
            nameLabel.SetValue(VisualElement.StyleProperty, FindRowLabelStyle());
            nameLabel.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));
            grid.Children.Add(nameLabel);

            var statusImage = new Image();
            Grid.SetRow(statusImage, 0);
            Grid.SetColumn(statusImage, 1);
            statusImage.SetBinding(Image.SourceProperty, "CatSatusImg");
            statusImage.HorizontalOptions = LayoutOptions.EndAndExpand;
            statusImage.WidthRequest = 160;
            grid.Children.Add(statusImage);

            openCell.View = grid;
            return openCell;
        });
    }

    private object FindRowLabelStyle()
    {
        object style = null;
        // The page's own resource wins; the application dictionary is checked only when the page
        // lacks the key, and if neither has it the label gets a null style.
        if (!Resources.TryGetValue("ListViewRowLabelStyle", out style))
        {
            Application.Current?.Resources.TryGetValue("ListViewRowLabelStyle", out style);
        }

        return style;
    }
}
