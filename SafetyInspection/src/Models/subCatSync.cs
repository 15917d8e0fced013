/*
 * Holds three record types. subCatSync and subCatSearchDisplay are string-only records without
 * JSON attributes, so serializers use their member names as keys. Photo maps short JSON keys,
 * keeps some local-only state out of JSON, and derives an assignment label and colour from its c
 * and s values on every read.
 */
namespace SafetyInspection.Models
{
    public class subCatSync
    {
        public string pi { get; set; }
        public string yb { get; set; }
        public string nb { get; set; }
        public string s { get; set; }
        public string pc { get; set; }
        public string fc { get; set; }
        public string opc { get; set; }
        public string ofc { get; set; }
        public string c { get; set; }
        public string jc { get; set; }
        public string cm { get; set; }
        public string j { get; set; }
        public string ic { get; set; }
        public string iv { get; set; }
        public string ip { get; set; }
        public string scl { get; set; }
        public string udfOne { get; set; }
        public string udfTwo { get; set; }	//also used for item max points
        public string ii { get; set; }
        public string pf { get; set; }
        public string im { get; set; }
    }


    public class Photo
    {
        [Newtonsoft.Json.JsonProperty("r")]
        public string jobRecId { get; set; }

        [Newtonsoft.Json.JsonProperty("p")]
        public string file { get; set; }

        [Newtonsoft.Json.JsonProperty("d")]
        public string desc { get; set; }

        /// <summary>
        /// displyName, modified, PhotoBytes and ShouldDelete are JsonIgnore, so they are never
        /// written and come back empty after a JSON round trip.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string displyName { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public string modified { get; set; }

        [Newtonsoft.Json.JsonProperty("c")]
        public string c { get; set; }

        [Newtonsoft.Json.JsonProperty("s")]
        public string s { get; set; }

        [Newtonsoft.Json.JsonProperty("ii")]
        public string ii { get; set; }

        /// <summary>
        /// Image bytes stay in memory only; the JSON carries just the file value under "p".
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public byte[] PhotoBytes { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public bool ShouldDelete { get; set; }


        /// <summary>
        /// Newtonsoft writes get-only public properties, so Assigned and AssignedColor appear in
        /// output but are ignored on input.
        /// </summary>
        public string Assigned
        {
            get { return IsAssigned(c, s, ii); }
        }
        public string AssignedColor
        {
            get { return GetAssignedColor(c, s, ii); }
        }

        private string IsAssigned(string catId, string subCatId, string itemInstance)
        {
            // Both values must differ from the string "0": c "3" with s "7" gives Yes, and c "3"
            // with s "0" gives No. Null is not equal to "0", so null with null gives Yes.
            if (catId != "0" && subCatId != "0")
            {
                return "Yes";
            }
            else
            {
                return "No";
            }
        }
        private string GetAssignedColor(string catId, string subCatId, string itemInstance)
        {
            // Uses the same test as IsAssigned, so Yes always pairs with Green and No with Red;
            // changing one condition alone breaks that pairing.
            if (catId != "0" && subCatId != "0")
            {
                return "Green";
            }
            else
            {
                return "Red";
            }
        }

    }

    /// <summary>
    /// Nine string members serialized under their own names.
    /// </summary>
    public class subCatSearchDisplay
    {
        public string s { get; set; }
        public string c { get; set; }
        public string jc { get; set; }
        public string jcid { get; set; }
        public string n { get; set; }//use this as the primary display, it is the same as yellowbook if available, but can be overwritted to something else
        public string cn { get; set; }
        public string m { get; set; }
        public string i { get; set; }
        public string cc { get; set; }
    }
}
