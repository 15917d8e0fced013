namespace SafetyInspection.Models
{
    public class obsMenu
    {
        public string t { get; set; }//text name
        public string a { get; set; }//value name after click/press of button
        /// <summary>
        /// An int flag, where nonzero means pressed.
        /// </summary>
        public int au { get; set; }//pressed
        public int o { get; set; }//order
        /// <summary>
        /// oo is kept next to o so the original order is still there when an override is used.
        /// </summary>
        public int oo { get; set; }//order override
    }
    /// <summary>
    /// JSON keys match the property names, so renaming a property is safe only while the attribute
    /// stays.
    /// </summary>
    public class ddlItem
    {
        [Newtonsoft.Json.JsonProperty("val")]
        public string val { get; set; }
        [Newtonsoft.Json.JsonProperty("txt")]
        public string txt { get; set; }
        [Newtonsoft.Json.JsonProperty("col")]
        public string col { get; set; }
    }
    public class obsCustomer
    {
        [Newtonsoft.Json.JsonProperty("c")]
        public string c { get; set; }
        [Newtonsoft.Json.JsonProperty("cn")]
        public string cn { get; set; }
    }

    /// <summary>
    /// This has the same shape and keys as obsCustomer, so one payload can deserialize into either.
    /// </summary>
    public class obsCustomerGroup
    {
        [Newtonsoft.Json.JsonProperty("c")]
        public string c { get; set; }
        [Newtonsoft.Json.JsonProperty("cn")]
        public string cn { get; set; }
    }

    /// <summary>
    /// The properties are named c and cn but map to JSON keys "g" and "gn"; use the keys, not the
    /// names, when matching server data.
    /// </summary>
    public class obsFacilityGroup
    {
        [Newtonsoft.Json.JsonProperty("g")]
        public string c { get; set; }
        [Newtonsoft.Json.JsonProperty("gn")]
        public string cn { get; set; }
    }

    public class obsCauses
    {
        [Newtonsoft.Json.JsonProperty("c")]
        public string c { get; set; }
        [Newtonsoft.Json.JsonProperty("cn")]
        public string cn { get; set; }
    }

    /// <summary>
    /// Every field is a string, even dates, coordinates and flags, so callers parse and check them
    /// themselves.
    /// </summary>
    public class JobList
    {
        //required entry from mobile
        [Newtonsoft.Json.JsonProperty("j")]
        public string j { get; set; }//job id 

        [Newtonsoft.Json.JsonProperty("n")]
        public string n { get; set; }//job name 
        [Newtonsoft.Json.JsonProperty("c")]
        public string c { get; set; }//job typ

        [Newtonsoft.Json.JsonProperty("d")]
        public string d { get; set; }//job date

        [Newtonsoft.Json.JsonProperty("desc")]
        public string desc { get; set; }//job description

        [Newtonsoft.Json.JsonProperty("l")]
        public string l { get; set; }//job location
        [Newtonsoft.Json.JsonProperty("t")]
        public string t { get; set; }//job template 

        [Newtonsoft.Json.JsonProperty("jc")]
        public string jc { get; set; }//jc   

        [Newtonsoft.Json.JsonProperty("cu")]
        public string cu { get; set; }//customer

        [Newtonsoft.Json.JsonProperty("s")]
        public string s { get; set; }//job status

        /// <summary>
        /// This setting drives the order of the nested subcategories.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("p")]
        public string p { get; set; }//naics plan setting, going to use order of nested subcategory for naics
        [Newtonsoft.Json.JsonProperty("g")]
        public string g { get; set; }
        [Newtonsoft.Json.JsonProperty("dv")]
        public string dv { get; set; }//greenbook config
        [Newtonsoft.Json.JsonProperty("e")]
        public string e { get; set; }//email notice
        [Newtonsoft.Json.JsonProperty("f")]
        public string f { get; set; }//extended option
        [Newtonsoft.Json.JsonProperty("rt")]
        public string rt { get; set; }//require tagging
        [Newtonsoft.Json.JsonProperty("m")]
        public string m { get; set; }//user.mode, controls single or all

        //survey starts here
        [Newtonsoft.Json.JsonProperty("cc")]
        public string cc { get; set; }//site contact  
        [Newtonsoft.Json.JsonProperty("dm")]
        public string dm { get; set; }//display mode
        [Newtonsoft.Json.JsonProperty("pm")]
        public string pm { get; set; }//photo mode 
        [Newtonsoft.Json.JsonProperty("cm")]
        public string cm { get; set; }
        [Newtonsoft.Json.JsonProperty("ne")]
        public string ne { get; set; }
        [Newtonsoft.Json.JsonProperty("nc")]
        public string nc { get; set; }
        [Newtonsoft.Json.JsonProperty("m1")]
        public string m1 { get; set; }
        [Newtonsoft.Json.JsonProperty("m2")]
        public string m2 { get; set; }
        [Newtonsoft.Json.JsonProperty("pe")]
        public string pe { get; set; }//parameters
        [Newtonsoft.Json.JsonProperty("mj")]
        public string mj { get; set; }//mobile job
        [Newtonsoft.Json.JsonProperty("ss")]
        public string ss { get; set; }//stamp sig
        /// <summary>
        /// Latitude and longitude are strings, so parse them with the invariant culture to avoid
        /// comma decimal separators.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("lat")]
        public string lat { get; set; }//latitude
        [Newtonsoft.Json.JsonProperty("lon")]
        public string lon { get; set; }//longitude
        [Newtonsoft.Json.JsonProperty("sa")]
        public string sa { get; set; }//start answer
        [Newtonsoft.Json.JsonProperty("scl")]
        public string scl { get; set; }//SCL -- category limit
        [Newtonsoft.Json.JsonProperty("sinp")]
        public string sinp { get; set; }//surveyed in person 
        [Newtonsoft.Json.JsonProperty("siURL")]
        public string siURL { get; set; }//signature file name
        [Newtonsoft.Json.JsonProperty("sid")]
        public string sid { get; set; }//survey id
        [Newtonsoft.Json.JsonProperty("pgp")]
        public string pgp { get; set; }//progress on path  
        [Newtonsoft.Json.JsonProperty("wx")]
        public string wx { get; set; }
        /// <summary>
        /// This is set only on a job being cloned and holds the source job's id.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("joborigid")]
        public string joborigid { get; set; }//the id of current job being cloned
    }
}
