namespace SafetyInspection.Models
{

    /// <summary>
    /// Password is serialized with the key "p", so this object carries a credential whenever it is
    /// sent or saved.
    /// </summary>
    public class ObsUser
    {
        //used in API call GET_LOC
        [Newtonsoft.Json.JsonProperty("a")]
        public string AccountId { get; set; }

        //device online user id
        [Newtonsoft.Json.JsonProperty("o")]
        public string OUserId { get; set; }

        //used in API call GET_LOC
        [Newtonsoft.Json.JsonProperty("u")]
        public string UserId { get; set; }

        //used in API call GET_LOC
        [Newtonsoft.Json.JsonProperty("uuid")]
        public string UUID { get; set; }

        //used in API call GET_LOC
        [Newtonsoft.Json.JsonProperty("tuuid")]
        public string TabletUUID { get; set; }

        //used in API call GET_LOC
        [Newtonsoft.Json.JsonProperty("un")]
        public string UserName { get; set; }

        //used in API call GET_LOC
        [Newtonsoft.Json.JsonProperty("p")]
        public string Password { get; set; }

        //used in API call GET_LOC
        [Newtonsoft.Json.JsonProperty("e")]
        public string Email { get; set; }

        //used in API call GET_LOC
        [Newtonsoft.Json.JsonProperty("f")]
        public string FirstName { get; set; }

        //used in API call GET_LOC
        [Newtonsoft.Json.JsonProperty("l")]
        public string LastName { get; set; }

        //used in API call GET_LOC
        [Newtonsoft.Json.JsonProperty("s")]
        public string SignatureFile { get; set; }//jp image code

        /// <summary>
        /// "sel" is a string, not a bool, so compare it as text.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("sel")]
        public string Selected { get; set; }
    }
}
