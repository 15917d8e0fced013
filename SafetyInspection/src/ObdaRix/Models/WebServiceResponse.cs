using System.Net;

namespace ObdaRix.Models
{
    /// <summary>
    /// The server's answer to the registration and account calls: a status code, a header and
    /// message for an alert, and the returned data (e.g. a user id, or fields joined by '~').
    /// </summary>
    public class WebServiceResponse
    {
        public HttpStatusCode ResponseCode { get; set; }
        public string ResponseData { get; set; }
        public string MessageHeader { get; set; }
        public string ResponseMessage { get; set; }
    }
}
