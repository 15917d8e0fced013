/*
 * Loads drop-down items from a web service: the stored parameters are POSTed as a form, any XML
 * wrapper is stripped from the reply and each element of the JSON array becomes a DropDownListItem
 * using field names chosen at construction.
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
    public class WebServiceListItemProvider : IListItemProvider
    {
        private readonly string _ServiceUrl;
        private readonly string _ValueFieldName;
        private readonly string _TextField;
        private readonly string _ColorField;

        public Dictionary<string, string> Parameters { get; }

        public WebServiceListItemProvider(string serviceUrl, Dictionary<string, string> serviceParameters, string valueFieldName, string textField, string colorField = null)
        {
            _ServiceUrl = serviceUrl;
            Parameters = serviceParameters;
            _ValueFieldName = valueFieldName;
            _TextField = textField;
            // When no color field is given, items get Color null, replacing the DropDownListItem
            // default.
            _ColorField = colorField;
        }

        public async Task<List<DropDownListItem>> GetAll()
        {
            using (var httpClient = new HttpClient())
            {
                var httpResponse = await httpClient.PostAsync(_ServiceUrl, new FormUrlEncodedContent(Parameters));
                if (!httpResponse.IsSuccessStatusCode)
                {
                    // A failed status returns null, while an empty body returns an empty list, so
                    // callers must handle both.
                    return null;
                }

                var response = await httpResponse.Content.ReadAsStringAsync();
                var data = response.RemoveXmlElements();

                if (string.IsNullOrWhiteSpace(data))
                {
                    return new List<DropDownListItem>();
                }

                // With value field "id" and text field "name", {"id":3,"name":"Red"} gives Value
                // "3" and Text "Red"; a missing field makes the call throw.
                return JArray.Parse(data).Select(x =>
                {
                    return new DropDownListItem
                    {
                        Value = x[_ValueFieldName].ToString(),
                        Text = x[_TextField].ToString(),
                        Color = string.IsNullOrWhiteSpace(_ColorField) ? null : x[_ColorField].ToString()
                    };
                }).ToList();
            }
        }
    }
}
