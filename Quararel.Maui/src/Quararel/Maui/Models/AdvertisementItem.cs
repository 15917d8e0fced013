using Newtonsoft.Json.Linq;
using Quararel.Maui.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Quararel.Maui.Models
{
	/// <summary>
	/// Advertising banner item
	/// </summary>
	public class AdvertisementItem
	{
		/// <summary>
		/// Banner's advertising id
		/// </summary>
		public int Id { get; set; }
		/// <summary>
		/// Banner's image URL
		/// </summary>
		public string ImageUrl { get; set; }

		/// <summary>
		/// Banner's click URL
		/// </summary>
		public string ActionUrl { get; set; }

		/// <summary>
		/// List position
		/// </summary>
		public int Position { get; set; }
	}

	/// <summary>
	/// Service for getting banners to show
	/// </summary>
	public class WebServiceAdvertisementProvider : IAdvertisementProvider
	{
		private readonly string _ServiceUrl;

		/// <summary>
		/// Service request parameters.<br />
		/// pageName = active page name<br />
		/// os = active device operating system (Android, Ios, Windows)<br />
		/// uie = Country
		/// </summary>
		public Dictionary<string, string> Parameters { get; }

		/// <param name="serviceUrl">Search service URL</param>
		/// <param name="serviceParameters">Parameters that will be added to the service request query</param>
		public WebServiceAdvertisementProvider(string serviceUrl, Dictionary<string, string> serviceParameters)
		{
			_ServiceUrl = serviceUrl;
			// Stored by reference, so later changes to the caller's dictionary affect every
			// request.
			Parameters = serviceParameters;
		}

		/// <summary>
		/// Return all advertising banner list.<br />
		/// Response must be a &lt;string&gt;JSON type&lt;/string&gt;. If no result is returned web service should return an empty JSON array []
		/// </summary>
		public async Task<List<AdvertisementItem>> GetAll()
		{
			using (var httpClient = new HttpClient())
			{
				var response = await httpClient.PostAsync(_ServiceUrl, new FormUrlEncodedContent(Parameters));
				// A failed status yields an empty list, so callers cannot tell a service error
				// from having no banners.
				if (!response.IsSuccessStatusCode)
					return new List<AdvertisementItem>();

				var jsonResult = (await response.Content.ReadAsStringAsync()).RemoveXmlElements();
				// Blank text left after RemoveXmlElements is treated as no banners, the same as an
				// empty JSON array.
				if (string.IsNullOrWhiteSpace(jsonResult))
					return new List<AdvertisementItem>();

				// Each element needs the keys id, i, a and p. A missing key makes ToString throw,
				// and a non-integer id or p throws FormatException, which fails the whole list.
				var result = JArray.Parse(jsonResult).Select(x => new AdvertisementItem
				{
					Id = int.Parse(x["id"].ToString()),
					ImageUrl = x["i"].ToString(),
					ActionUrl = x["a"].ToString(),
					Position = int.Parse(x["p"].ToString()),
				}).ToList();

				return result;
			}
		}
	}
}
