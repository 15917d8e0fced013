/*
 * Builds in code the visual tree for one checklist row of the photo detail page. The result is a
 * two-row Grid. Its first row holds yes/no tap images, two minus/count/plus counters and a name
 * label, and its second row holds a thin black separator. Every tap image sends its command to the
 * enclosing PhotoDetailPage's binding context and passes the row item as the parameter, so the
 * page's view model handles taps for all rows. The row item's IsCheckMark and IsNumeric values
 * decide whether the check-mark images or the counters show, and the two kinds share columns 0 and
 * 3.
 */
using System.Windows.Input;
using SafetyInspection.ViewModels;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace SafetyInspection.Views
{
    public partial class PhotoDetailPage : ContentPage
    {
        private sealed partial class ChecklistRowTemplate
        {
            internal object LoadDataTemplate()
            {
                // The relative source walks up the visual tree to the first PhotoDetailPage
                // ancestor. Paths such as BindingContext.YesCommand therefore resolve on the
                // page's view model. All other bindings here use the default source, which is the
                // row item.
                var pageSource = new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(PhotoDetailPage));

                // Local helper that makes a 45 by 45 image. Its picture comes from the row item,
                // and tapping it runs a command looked up on the page.
                Image CreateTapImage(string imagePath, string commandPath, LayoutOptions horizontalOptions)
                {
                    var image = new Image
                    {
                        HorizontalOptions = horizontalOptions,
                        WidthRequest = 45d,
                        HeightRequest = 45d
                    };
                    image.SetBinding(Image.SourceProperty, new Binding(imagePath));

                    var tap = new TapGestureRecognizer();
                    tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(commandPath, source: pageSource));
                    // The "." path binds to the row's whole BindingContext, so the page command
                    // receives the tapped item and can tell which row to change.
                    tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                    image.GestureRecognizers.Add(tap);
                    return image;
                }

                // Builds a horizontal minus, count, plus strip in row 0 of the given column. The
                // strip shows only while the row item's IsNumeric is true. The count's text and
                // colour come from the given row-item paths.
                StackLayout CreateCounter(int column, LayoutOptions horizontalOptions,
                    string minusImagePath, string minusCommandPath,
                    string countPath, string colorPath,
                    string plusImagePath, string plusCommandPath)
                {
                    var counter = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = horizontalOptions,
                        VerticalOptions = LayoutOptions.Start
                    };
                    // These attached values are stored on the strip itself. The grid reads them
                    // once the strip is added to its children.
                    Grid.SetRow(counter, 0);
                    Grid.SetColumn(counter, column);
                    counter.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsNumeric"));

                    counter.Children.Add(CreateTapImage(minusImagePath, minusCommandPath, LayoutOptions.Start));

                    var countLabel = new Label
                    {
                        HorizontalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalOptions = LayoutOptions.Center
                    };
                    countLabel.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
                    countLabel.SetBinding(Label.TextProperty, new Binding(countPath));
                    countLabel.SetBinding(Label.TextColorProperty, new Binding(colorPath));
                    counter.Children.Add(countLabel);

                    counter.Children.Add(CreateTapImage(plusImagePath, plusCommandPath, LayoutOptions.Start));
                    return counter;
                }

                var grid = new Grid
                {
                    Margin = new Thickness(0d, 0d, 0d, 0d)
                };
                // Column 1 is the only star column, so it takes all width left after the three
                // content-sized columns. The weight of 50 has no other star column to compete
                // with. Row 1 is fixed at one unit high for the separator.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50d, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1d) });

                // The yes image and the safe counter both sit in column 0, so IsCheckMark and
                // IsNumeric decide which of them appears there.
                var yesImage = CreateTapImage("YesSatusImg", "BindingContext.YesCommand", LayoutOptions.Start);
                Grid.SetRow(yesImage, 0);
                Grid.SetColumn(yesImage, 0);
                yesImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsCheckMark"));
                grid.Children.Add(yesImage);

                // For the safe counter, the count text comes from the item's "p" value and its
                // colour from SafeFontColor.
                grid.Children.Add(CreateCounter(0, LayoutOptions.Start,
                    "SafeMinusImg", "BindingContext.SafeMinusCommand",
                    "p", "SafeFontColor",
                    "SafePlusImg", "BindingContext.SafePlusCommand"));

                var nameLabel = new Label
                {
                    MinimumWidthRequest = 100d,
                    HorizontalOptions = LayoutOptions.Start,
                    FontSize = new OnIdiom<double> { Phone = 11d, Tablet = 20d }
                };
                Grid.SetRow(nameLabel, 0);
                Grid.SetColumn(nameLabel, 1);
                nameLabel.SetBinding(Label.TextProperty, new Binding("n"));
                nameLabel.SetDynamicResource(VisualElement.StyleProperty, "ListViewRowLabelStyle");
                nameLabel.SetBinding(VisualElement.BackgroundColorProperty, new Binding("backgroundColor"));
                grid.Children.Add(nameLabel);

                // The no image is pushed to the right edge of column 3, where it shares the cell
                // with the unsafe counter.
                var noImage = CreateTapImage("NoSatusImg", "BindingContext.NoCommand", LayoutOptions.End);
                Grid.SetRow(noImage, 0);
                Grid.SetColumn(noImage, 3);
                noImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsCheckMark"));
                grid.Children.Add(noImage);

                // For the unsafe counter, the count text comes from the item's "f" value and its
                // colour from UnSafeFontColor.
                grid.Children.Add(CreateCounter(3, LayoutOptions.EndAndExpand,
                    "UnSafeMinusImg", "BindingContext.UnSafeMinusCommand",
                    "f", "UnSafeFontColor",
                    "UnSafePlusImg", "BindingContext.UnSafePlusCommand"));

                // The separator spans all four columns of row 1, drawing a full-width black line
                // under each row.
                var separator = new BoxView
                {
                    HeightRequest = 1d,
                    BackgroundColor = Colors.Black,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                Grid.SetRow(separator, 1);
                Grid.SetColumnSpan(separator, 4);
                grid.Children.Add(separator);

                return grid;
            }
        }
    }
}
