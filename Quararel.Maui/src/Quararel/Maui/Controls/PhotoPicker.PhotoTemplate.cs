/*
 * Builds in code the view for one photo tile: an image filling a 2x2 grid, and a delete button in
 * its top-right cell. Both send the bound photo to commands on the picker, and styles are looked
 * up by key, starting with the picker's own resources.
 */
namespace Quararel.Maui.Controls;

public partial class PhotoPicker : PrimaryControlBase
{
    private Grid LoadPhotoTemplate()
    {
        // With 8:2 star sizing, the right column and the top row each take a fifth, so the button
        // in column 1, row 0 fills the top-right corner over the image.
        var grid = new Grid
        {
            Style = FindStyle("MultiPhotoGridStyle"),
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(8.0, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(2.0, GridUnitType.Star)),
            },
            RowDefinitions =
            {
                new RowDefinition(new GridLength(2.0, GridUnitType.Star)),
                new RowDefinition(new GridLength(8.0, GridUnitType.Star)),
            },
        };

        var image = new Image();
        Grid.SetColumnSpan(image, 2);
        Grid.SetRowSpan(image, 2);
        image.Style = FindStyle("MultiPhotoImageStyle");
        // Binding to "." uses the tile's own context, the photo item, which also becomes each
        // command's parameter.
        image.SetBinding(Image.SourceProperty, new Binding("."));

        var tapGestureRecognizer = new TapGestureRecognizer();
        // Setting the source to this resolves the command on the picker instead of on the photo
        // item.
        tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("PhotoSelectedCommand", source: this));
        tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
        image.GestureRecognizers.Add(tapGestureRecognizer);
        grid.Children.Add(image);

        var button = new Button();
        Grid.SetColumn(button, 1);
        button.SetBinding(Button.CommandProperty, new Binding("DeletePhotoCommand", source: this));
        button.SetBinding(Button.CommandParameterProperty, new Binding("."));
        button.Text = "X";
        button.Style = FindStyle("MultiPhotoDeleteButtonStyle");
        grid.Children.Add(button);

        return grid;
    }

    private Style FindStyle(string key)
    {
        // Control resources win over those of its child elements, where the tile styles sit, and
        // those over application ones; null if the key is in none or isn't a Style.
        if (Resources.TryGetValue(key, out var value))
        {
            return value as Style;
        }

        foreach (var child in Children.OfType<VisualElement>())
        {
            // The first child that holds the key ends the search, even when its value is not a
            // Style.
            if (child.Resources.TryGetValue(key, out value))
            {
                return value as Style;
            }
        }

        if (Application.Current?.Resources.TryGetValue(key, out value) ?? false)
        {
            return value as Style;
        }

        return null;
    }
}
