/*
 * One advertisement as filled by WebServiceAdvertisementProvider from JSON keys id, i, a and p.
 */
namespace Quararel.Xamarin.Models
{
    public class AdvertisementItem
    {
        public int Id { get; set; }
        public string ImageUrl { get; set; }
        public string ActionUrl { get; set; }
        public int Position { get; set; }
    }
}
