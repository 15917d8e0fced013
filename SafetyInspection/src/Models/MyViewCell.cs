/*
 * Defines a list cell whose view is a horizontal stack holding one vertically centred label with
 * the fixed text "Flower", padded 20 on the left and 5 on the other sides.
 */
using Microsoft.Maui.Controls;

namespace SafetyInspection.Models
{
    public class MyViewCell : ViewCell
    {
        public MyViewCell()
        {
            var items = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(20, 5, 5, 5),
                Children = {
                        new Label {
                            Text = "Flower",
                            VerticalOptions = LayoutOptions.Center
                        },

                    }
            };

            View = items;
        }

    }
}
