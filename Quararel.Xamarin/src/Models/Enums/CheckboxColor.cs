/*
 * Colour choices for checkboxes: black, green, red or blue.
 */
namespace Quararel.Xamarin.Models.Enums
{
    public enum CheckboxColor
    {
        Black,
        Green,
        Red,
        Blue
    }
}
