/*
 * Holds seven int and four string members with no JSON attributes, so any serialized keys are the
 * member names as written.
 */
namespace SafetyInspection.Models
{
    public class jobpics
    {
        public int r { get; set; }
        public int j { get; set; }
        public int u { get; set; }
        public string d { get; set; }
        public string p { get; set; }
        public string n { get; set; }
        public string f { get; set; }
        public int s { get; set; }
        public int c { get; set; }
        public int del { get; set; }
        public int ii { get; set; }
    }
}
