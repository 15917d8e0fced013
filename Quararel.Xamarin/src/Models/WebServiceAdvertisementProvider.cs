/*
 * Loads advertisements by POSTing the stored parameters as a form to a service URL, stripping any
 * XML wrapper from the reply and parsing the rest as a JSON array. A failed status or an empty
 * body gives an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Quararel.Xamarin.Extensions;

namespace Quararel.Xamarin.Models
{
    public class WebServiceAdvertisementProvider : IAdvertisementProvider
    {
        private readonly string _ServiceUrl;
        public Dictionary<string, string> Parameters { get; }

        public WebServiceAdvertisementProvider(string serviceUrl, Dictionary<string, string> serviceParameters)
        {
            _ServiceUrl = serviceUrl;
            Parameters = serviceParameters;
        }

        public async Task<List<AdvertisementItem>> GetAll()
        {
            using (var httpClient = new HttpClient())
            {
                var httpResponse = await httpClient.PostAsync(_ServiceUrl, new FormUrlEncodedContent(Parameters));
                if (!httpResponse.IsSuccessStatusCode)
                {
                    return new List<AdvertisementItem>();
                }

                var response = await httpResponse.Content.ReadAsStringAsync();
                // Tags are removed and entities decoded, so a JSON array sent inside an XML string
                // element is recovered.
                var data = response.RemoveXmlElements();

                if (string.IsNullOrWhiteSpace(data))
                {
                    return new List<AdvertisementItem>();
                }

                // Each element needs keys id, i, a and p, with id and p parsing as integers, or
                // the call throws; {"id":"5","i":"x.png","a":"/go","p":"2"} yields Id 5 and
                // Position 2.
                return JArray.Parse(data).Select(x =>
                {
                    return new AdvertisementItem
                    {
                        Id = int.Parse(x["id"].ToString()),
                        ImageUrl = x["i"].ToString(),
                        ActionUrl = x["a"].ToString(),
                        Position = int.Parse(x["p"].ToString()),
                    };
                }).ToList();
            }
        }
    }
}
