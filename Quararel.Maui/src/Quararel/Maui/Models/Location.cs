namespace Quararel.Maui.Models
{
	/// <summary>
	/// Geographic position
	/// </summary>
	public class Location
	{
		/// <summary>
		/// Both values are stored as given; no range is checked.
		/// </summary>
		public double Longitude { get; set; }

		public double Latitude { get; set; }
	}
}
