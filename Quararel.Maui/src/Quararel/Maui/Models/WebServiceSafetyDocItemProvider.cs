using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Quararel.Maui.Extensions;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Quararel.Maui.Models
{
    public class WebServiceSafetyDocItemProvider : ISafetyDocItemProvider
    {
        private readonly string _ServiceUrl;

        /// <summary>
        /// Parameters to be sent to service<br />
        /// searchText = Text to be searched<br />
        /// userName = Current user name<br />
        /// </summary>
        /// <remarks>
        /// searchText parameter is added in realtime to this collection, it should not be included by the caller<br />
        /// </remarks>
        public Dictionary<string, string> Parameters { get; }

        public WebServiceSafetyDocItemProvider(string serviceUrl, Dictionary<string, string> serviceParameters)
        {
            _ServiceUrl = serviceUrl;
            Parameters = serviceParameters;
        }

        /// <summary>
        /// Search for documents
        /// </summary>
        /// <param name="searchText">Text to look for</param>
        /// <returns>List of items found</returns>
        public async Task<List<SafetyDocItem>> GetAll(string searchText)
        {
            //Agregar el fitro de búsqueda a los parámetros del servicio
            Parameters["searchText"] = searchText ?? string.Empty;

            // searchText has already been written into Parameters before this request. A null
            // search is sent as empty. The dictionary is the caller's own, so it keeps the last
            // search text after the call.
            using (var http = new HttpClient())
            {
                var response = await http.PostAsync(_ServiceUrl, new FormUrlEncodedContent(Parameters));

                // A failed status gives an empty list, the same as an empty body.
                if (!response.IsSuccessStatusCode)
                    return new List<SafetyDocItem>();

                var jsonResult = (await response.Content.ReadAsStringAsync()).RemoveXmlElements();
                if (string.IsNullOrWhiteSpace(jsonResult))
                    return new List<SafetyDocItem>();

                // A body of JSON null deserializes to null, not to an empty list.
                return JsonConvert.DeserializeObject<List<SafetyDocItem>>(jsonResult);
            }
        }
    }
}
