/*
 * Holds two strings, siURL and siURLt, serialized under those names.
 */
namespace SafetyInspection.Models
{
	public class jobsig
	{
        public string siURL { get; set; }
        public string siURLt { get; set; }
    }
}
