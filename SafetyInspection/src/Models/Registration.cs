/*
 * Holds two JSON payload shapes mapped through Newtonsoft attributes. Registration binds signup
 * fields to one- and two-letter keys, while Update uses camelCase keys that match its property
 * names. Every member of both is a string, so no value is parsed, validated or range-checked here;
 * whatever text arrives is kept as is.
 */
namespace SafetyInspection.Models
{
    public class Registration
    {
        /// <summary>
        /// The JSON keys are the wire contract: renaming a property is harmless, but changing a key
        /// string breaks matching with any payload that already uses it.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("fn")]
        public string FirstName { get; set; }

        [Newtonsoft.Json.JsonProperty("ln")]
        public string LastName { get; set; }

        [Newtonsoft.Json.JsonProperty("t")]
        public string Title { get; set; }

        [Newtonsoft.Json.JsonProperty("e")]
        public string Email { get; set; }

        [Newtonsoft.Json.JsonProperty("h")]
        public string How { get; set; }

        [Newtonsoft.Json.JsonProperty("co")]
        public string Company { get; set; }

        /// <summary>
        /// Address1 and Address2 use the keys "ao" and "at", which do not follow the property
        /// names, so keep those keys when editing.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("ao")]
        public string Address1 { get; set; }

        [Newtonsoft.Json.JsonProperty("at")]
        public string Address2 { get; set; }

        [Newtonsoft.Json.JsonProperty("c")]
        public string City { get; set; }

        [Newtonsoft.Json.JsonProperty("s")]
        public string State { get; set; }

        [Newtonsoft.Json.JsonProperty("z")]
        public string Zip { get; set; }

        [Newtonsoft.Json.JsonProperty("cp")]
        public string CellPhone { get; set; }
    }

    /// <summary>
    /// Nullable annotations only affect compiler warnings; absent JSON keys leave these null at
    /// runtime either way.
    /// </summary>
    public class Update
    {
        [Newtonsoft.Json.JsonProperty("facility")]
        public string? Facility { get; set; }

        [Newtonsoft.Json.JsonProperty("location")]
        public string? Location { get; set; }

        [Newtonsoft.Json.JsonProperty("customer")]
        public string? Customer { get; set; }

        [Newtonsoft.Json.JsonProperty("jobId")]
        public string? JobId { get; set; }

        /// <summary>
        /// Kept as text, not System.DateTime, so the format stays whatever the sender wrote, and
        /// TimeZone is likewise unparsed.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("dateTime")]
        public string? DateTime { get; set; }

        [Newtonsoft.Json.JsonProperty("observation")]
        public string? Observation { get; set; }

        [Newtonsoft.Json.JsonProperty("type")]
        public string? Type { get; set; }

        [Newtonsoft.Json.JsonProperty("severityRating")]
        public string? SeverityRating { get; set; }

        [Newtonsoft.Json.JsonProperty("obsCategory")]
        public string? ObsCategory { get; set; }

        [Newtonsoft.Json.JsonProperty("obsCause")]
        public string? ObsCause { get; set; }

        [Newtonsoft.Json.JsonProperty("action")]
        public string? Action { get; set; }

        [Newtonsoft.Json.JsonProperty("who")]
        public string? Who { get; set; }

        [Newtonsoft.Json.JsonProperty("timeZone")]
        public string? TimeZone { get; set; }
    }
}
