/*
 * Three integer counts for today, week and month; JSON lacking a key leaves it zero.
 */
namespace SafetyInspection.Models
{
    public class ObsSummary
    {
        [Newtonsoft.Json.JsonProperty("today")]
        public int Today { get; set; }

        [Newtonsoft.Json.JsonProperty("week")]
        public int Week { get; set; }

        [Newtonsoft.Json.JsonProperty("month")]
        public int Month { get; set; }
    }
}
