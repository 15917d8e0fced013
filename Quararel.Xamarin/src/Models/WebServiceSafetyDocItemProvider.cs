/*
 * Searches a document tree on a web service by POSTing the stored parameters plus the search text,
 * stripping any XML wrapper and deserializing the JSON into nested SafetyDocItem objects.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Quararel.Xamarin.Extensions;

namespace Quararel.Xamarin.Models
{
    public class WebServiceSafetyDocItemProvider : ISafetyDocItemProvider
    {
        private readonly string _ServiceUrl;

        public Dictionary<string, string> Parameters { get; }

        public WebServiceSafetyDocItemProvider(string serviceUrl, Dictionary<string, string> serviceParameters)
        {
            _ServiceUrl = serviceUrl;
            Parameters = serviceParameters;
        }

        public async Task<List<SafetyDocItem>> GetAll(string searchText)
        {
            // Writes into the dictionary passed to the constructor, so the caller sees searchText
            // added and it stays set between calls; a null search becomes an empty string.
            Parameters["searchText"] = searchText ?? string.Empty;
            
            using (var http = new HttpClient())
            {
                var httpResponse = await http.PostAsync(_ServiceUrl, new FormUrlEncodedContent(Parameters));
                if (!httpResponse.IsSuccessStatusCode)
                {
                    return new List<SafetyDocItem>();
                }

                var response = await httpResponse.Content.ReadAsStringAsync();
                var data = response.RemoveXmlElements();

                if (string.IsNullOrWhiteSpace(data))
                {
                    return new List<SafetyDocItem>();
                }

                // A body holding JSON null gives a null list.
                return JsonConvert.DeserializeObject<List<SafetyDocItem>>(data);
            }
        }
    }
}
