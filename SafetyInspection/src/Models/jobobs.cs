/*
 * String record whose only logic maps pf to a display colour.
 */
namespace SafetyInspection.Models
{
    public class jobobs
    {
        public string jcid { get; set; }
        public string cid { get; set; }
        public string scid { get; set; }
        public string ii { get; set; }
        public string obsd { get; set; }
        public string obs { get; set; }
        public string rec { get; set; }
        public string pf { get; set; }	//we need to know if obs was passing/failing or other at time of observation
        public string ic { get; set; }
        public string sr { get; set; }
        public string cf { get; set; }
        public string scl { get; set; }

        //not coming from mobile
        public string StatusColor
        {
            get { return GetStatusColorColor(pf); }
        }

        private string GetStatusColorColor(string status)
        {
            // Exact, case-sensitive match: "P" gives Green, while "p", "F", an empty string or
            // null all give Red.
            if (status == "P")
            {
                return "Green";
            }
            else
            {
                return "Red";
            }
        }
    }
}
