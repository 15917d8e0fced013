/*
 * Builds each photo tile of the picker in code: a 2x2 grid holding the photo and a delete button,
 * both bound to commands on the picker with the photo item as parameter. Styles for the grid,
 * image and button are looked up by key when a tile is built, first in the control's resources,
 * then its logical descendants, then the application's.
 */
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Quararel.Xamarin.Controls {
    [global::Xamarin.Forms.Xaml.XamlFilePath("Controls/PhotoPicker.xaml")]
    public partial class PhotoPicker : PrimaryControlBase {

        ///<summary>Builds the tile shown for each photo: the image, tappable to select it,
        ///and a delete button in the top right corner.</summary>
        private DataTemplate CreatePhotoItemTemplate() {
            // The factory runs once per tile, so every tile gets its own controls and every style
            // lookup happens at that point.
            return new DataTemplate(() => {
                // Star sizes 8:2 across and 2:8 down make the top right cell a fifth of the tile
                // each way, e.g. 20 by 20 on a 100 by 100 tile.
                var grid = new Grid {
                    Style = FindStyle("MultiPhotoGridStyle"),
                    ColumnDefinitions = {
                        new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) }
                    },
                    RowDefinitions = {
                        new RowDefinition { Height = new GridLength(2, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(8, GridUnitType.Star) }
                    }
                };

                var image = new Image { Style = FindStyle("MultiPhotoImageStyle") };
                Grid.SetColumnSpan(image, 2);
                Grid.SetRowSpan(image, 2);
                // "." binds to the tile's binding context, so the item itself must serve as the
                // image source.
                image.SetBinding(Image.SourceProperty, new Binding("."));

                var tap = new TapGestureRecognizer();
                // With source set to this, the command comes from the picker, while the parameter
                // below still resolves against the item and hands over the tapped photo.
                tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("PhotoSelectedCommand", source: this));
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                image.GestureRecognizers.Add(tap);
                grid.Children.Add(image);

                var deleteButton = new Button { Text = "X" };
                // Row stays 0, and because the button is added after the image it sits over the
                // image's top right corner.
                Grid.SetColumn(deleteButton, 1);
                deleteButton.SetBinding(Button.CommandProperty, new Binding("DeletePhotoCommand", source: this));
                deleteButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
                deleteButton.Style = FindStyle("MultiPhotoDeleteButtonStyle");
                grid.Children.Add(deleteButton);

                return grid;
            });
        }

        ///<summary>Builds one photo tile, as the DataTemplate of the photos layout asks for it.</summary>
        private object LoadImageTemplate() => CreatePhotoItemTemplate().CreateContent();

        /// <summary>
        /// Looks in the control's own resources first, then those of its child elements, then the
        /// application's; returns null when none holds the key or the value is not a Style.
        /// </summary>
        private Style FindStyle(string key) {
            object value;
            // A key found here whose value is not a Style yields null without trying the later
            // sources.
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value as Style;
            var childStyle = FindStyleInChildren(this, key);
            if (childStyle != null)
                return childStyle;
            var appResources = Application.Current?.Resources;
            if (appResources != null && appResources.TryGetValue(key, out value))
                return value as Style;
            return null;
        }

        private static Style FindStyleInChildren(Element element, string key) {
            foreach (var child in ((IElementController)element).LogicalChildren) {
                object value;
                // Unlike FindStyle, a matching key with a non-Style value is skipped and the
                // depth-first search goes on.
                if (child is VisualElement visual && visual.Resources != null && visual.Resources.TryGetValue(key, out value) && value is Style style)
                    return style;
                var found = FindStyleInChildren(child, key);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
