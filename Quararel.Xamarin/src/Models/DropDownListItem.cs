/*
 * Plain data for one drop-down entry: a value, display text, description and a color string that
 * starts at a fixed hex value.
 */
namespace Quararel.Xamarin.Models
{
    public class DropDownListItem
    {
        public string Value { get; set; }
        public string Text { get; set; }
        public string DescriptionText { get; set; }
        public string Color { get; set; } = "#00FFFFFF";
    }
}
