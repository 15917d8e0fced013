/*
 * Builds the row template for a list: each row is an alternating-colour cell holding a grid with a
 * 50×50 image bound to the item's "file" and a small label bound to its "desc".
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Quararel.Maui.Controls;

namespace SafetyInspection.Views
{
    public partial class InspectSubCatDetailPage : ContentPage
    {
        private DataTemplate LoadDataTemplate()
        {
            // The factory runs each time the list creates a cell, so every row gets its own cell,
            // image and label instead of sharing one instance.
            return new DataTemplate(() =>
            {

                var openCell = new AlternateRowColorViewCell
                {
                    StyleId = "OpenCell",
                    EvenColor = Colors.White,
                    UnevenColor = Colors.LightGray
                };

                var fileImage = new Image
                {
                    WidthRequest = 50,
                    HeightRequest = 50
                };
                Grid.SetRow(fileImage, 0);
                Grid.SetColumn(fileImage, 0);
                // "file" and "desc" are property paths on each row's item; a name that matches no
                // property leaves the image or text blank rather than throwing.
                fileImage.SetBinding(Image.SourceProperty, "file");

                // "ListViewRowLabelStyle" comes from the device styles in the app's resources, found
                // through the row's parents.
                var descLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    VerticalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.Start
                };
                Grid.SetRow(descLabel, 0);
                Grid.SetColumn(descLabel, 1);
                descLabel.SetDynamicResource(VisualElement.StyleProperty, "ListViewRowLabelStyle");
                descLabel.SetBinding(Label.TextProperty, "desc");

                var fileLog = new Grid
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Padding = new Thickness(5),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Star }
                    },
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto }
                    },
                    Children =
                    {
                        fileImage,
                        descLabel
                    }
                };

                // The grid is the cell's only content, so both controls must be in its Children to
                // appear.
                openCell.View = fileLog;
                return openCell;

            });
        }

    }



}
