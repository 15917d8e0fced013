/*
 * Layout choice for a radio button list: automatic or manual.
 */
namespace Quararel.Xamarin.Models.Enums
{
    public enum RadioButtonListLayoutMode
    {
        Auto,
        Manual
    }
}
