/*
 * Plain longitude and latitude pair stored as doubles, with no range checks.
 */
namespace Quararel.Xamarin.Models
{
    public class Location
    {
        public double Longitude { get; set; }
        public double Latitude { get; set; }
    }
}
