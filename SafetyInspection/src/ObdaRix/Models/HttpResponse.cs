namespace ObdaRix.Models
{
    /// <summary>
    /// The server's answer to the registration steps; ResponseCode holds the status as text ("200", "400").
    /// </summary>
    public class HttpResponse<T>
    {
        public string ResponseCode { get; set; }
        public T ResponseData { get; set; }
        public string MessageHeader { get; set; }
        public string ResponseMessage { get; set; }
    }
}
