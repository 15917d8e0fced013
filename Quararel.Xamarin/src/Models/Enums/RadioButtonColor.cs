/*
 * Colour choices for radio buttons: green, red or blue.
 */
namespace Quararel.Xamarin.Models.Enums
{
    public enum RadioButtonColor
    {
        Green,
        Red,
        Blue
    }
}
