/*
 * Receives a token response, mapping the snake_case access, refresh and ID token JSON fields onto
 * properties through Newtonsoft attributes.
 */
namespace SafetyInspection.Models
{
    public class MicrosoftAuthResponse
    {
        [Newtonsoft.Json.JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [Newtonsoft.Json.JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }

        [Newtonsoft.Json.JsonProperty("id_token")]
        public string IdToken { get; set; }
    }
}
