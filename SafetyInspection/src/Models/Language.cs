/*
 * Pairs Name with CI, both set by the constructor and writable later.
 */
namespace SafetyInspection.Models
{
    public class Language
    {
        public Language(string name, string ci)
        {
            Name = name;
            CI = ci;
        }

        public string Name { get; set; }

        public string CI { get; set; }
    }
}
