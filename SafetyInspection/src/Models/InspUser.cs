namespace SafetyInspection.Models
{
    public class InspUser
    {
        //used in API call GET_LOC
        [Newtonsoft.Json.JsonProperty("u")]
        public string UUID { get; set; }

        //used in API call GET_LOC
        [Newtonsoft.Json.JsonProperty("i")]
        public string UserId { get; set; }

        //used in API call GET_LOC
        [Newtonsoft.Json.JsonProperty("j")]
        public string CurrentJobId { get; set; }

        //used in API call GET_LOC
        [Newtonsoft.Json.JsonProperty("t")]
        public string Type { get; set; }

        //used in API call GET_LOC
        [Newtonsoft.Json.JsonProperty("a")]
        public string AccountId { get; set; }

        //used in API call GET_LOC
        [Newtonsoft.Json.JsonProperty("n")]
        public string Name { get; set; }

        //used in API call GET_LOC
        [Newtonsoft.Json.JsonProperty("m")]
        public string Mode { get; set; }

        //JSON of obdaRix subscription status
        [Newtonsoft.Json.JsonProperty("ssl")]
        public string SSL { get; set; }

        //JSON of obdaRix premium subscription status
        [Newtonsoft.Json.JsonProperty("ssls")]
        public string SSLS { get; set; }

        /// <summary>
        /// Sent as "ap"; the name ApplePay is kept as it stands, whatever the content.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("ap")]     
        public string ApplePay { get; set; }

        /// <summary>
        /// A missing "isFree" key deserializes to false.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("isFree")]     
        public bool IsFree { get; set; }

        /// <summary>
        /// This is a sign-in credential that is serialized along with the rest of the user, so
        /// avoid logging this object.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("sessionToken")]
        public string SessionToken { get; set; }
    }

    

}
