using Newtonsoft.Json;
using Quararel.Maui.Extensions;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Quararel.Maui.Models
{
	/// <summary>
	/// Item of a list 
	/// </summary>
	public class DropDownListItem
	{
		/// <summary>
		/// The actual value of the list item (example: it can be an Id or a code)
		/// </summary>
		public string Value { get; set; }

		/// <summary>
		/// Value to be display in the selection field
		/// </summary>
		public string Text { get; set; }

		/// <summary>
		/// Value to be display in the dropdown list item
		/// </summary>
		public string DescriptionText { get; set; }

		/// <summary>
		/// Color that will be used to display item in dropdown list (if applicable)
		/// </summary>
		public Microsoft.Maui.Graphics.Color Color { get; set; } = Microsoft.Maui.Graphics.Color.FromArgb("00FFFFFF");

	}

	/// <summary>
	/// Service for getting a list of items
	/// </summary>
	public class WebServiceListItemProvider : IListItemProvider
	{
		private readonly string _ServiceUrl;

		private readonly string _ValueFieldName;
		private readonly string _TextField;

		private readonly string _ColorField;

		/// <summary>
		/// Service request parameters
		/// </summary>
		public Dictionary<string, string> Parameters { get; }

		/// <param name="serviceUrl">Service URL</param>
		/// <param name="serviceParameters">Parameters that will be added to the service request query</param>
		/// <param name="valueFieldName">Nombre del campo que actuará como valor del item (<see cref="DropDownListItem.Value"/> property value of <see cref="DropDownListItem"/>)</param>
		/// <param name="textField">Nombre del campo que actuará como texto del item (<see cref="DropDownListItem.Text"/> property value of <see cref="DropDownListItem"/>)</param>
		/// <param name="colorField">Name of the field that will act as the list item color</param>
		public WebServiceListItemProvider(string serviceUrl, Dictionary<string, string> serviceParameters,
			string valueFieldName, string textField, string colorField = null)
		{
			_ServiceUrl = serviceUrl;
			Parameters = serviceParameters;
			_ValueFieldName = valueFieldName;
			_TextField = textField;
			// colorField is optional; null or whitespace turns color mapping off.
			_ColorField = colorField;
		}

		/// <summary>
		/// Return all the items of the list. Response must contain a <![CDATA[&lt;string&gt;JSON type&lt;/string&gt;]]>. If no result is returned web service should return an empty JSON array []
		/// </summary>
		public async Task<List<DropDownListItem>> GetAll()
		{
			using (var httpClient = new HttpClient())
			{
				var response = await httpClient.PostAsync(_ServiceUrl, new FormUrlEncodedContent(Parameters));
				// A failed status returns null, but an empty body returns an empty list, so
				// callers must handle both.
				if (!response.IsSuccessStatusCode)
					return null;


				var strResult = (await response.Content.ReadAsStringAsync()).RemoveXmlElements();
				if (string.IsNullOrWhiteSpace(strResult))
					return new List<DropDownListItem>();


				// Every element must contain the configured value and text fields, or ToString
				// throws on the missing token. When no color field is configured, Color is set to
				// null, replacing the transparent default of DropDownListItem. DescriptionText is
				// never filled here.
				var result = Newtonsoft.Json.Linq.JArray.Parse(strResult).Select(x => new DropDownListItem
				{
					Value = x[_ValueFieldName].ToString(),
					Text = x[_TextField].ToString(),
					Color = (!string.IsNullOrWhiteSpace(_ColorField)
						 ? (Microsoft.Maui.Graphics.Color)Convert.ChangeType(x[_ColorField], typeof(Microsoft.Maui.Graphics.Color))
						 : null)
				}).ToList();

				return result;
			}
		}
	}

	/// <summary>
	/// Service for getting a list of items
	/// </summary>
	public class SqlLiteListItemProvider : IListItemProvider
	{
		private readonly SQLiteAsyncConnection _Connection;
		private readonly string _Query;
		private readonly string[] _QueryParameters;


		/// <param name="connection">Connection to database</param>
		/// <param name="query">Query that brings the elements of the list</param>
		/// <param name="queryParameters">Parameters that will be included in that query</param>
		public SqlLiteListItemProvider(SQLiteAsyncConnection connection, string query, string[] queryParameters)
		{
			_Connection = connection;
			_Query = query;
			_QueryParameters = queryParameters;

		}

		public Dictionary<string, string> Parameters { get; }

		/// <summary>
		/// Return all the items of the list.
		/// </summary>
		public async Task<List<DropDownListItem>> GetAll()
		{
			// SQLite-net maps result columns to DropDownListItem properties by name, so the query
			// must alias its columns as Value, Text or DescriptionText. Columns with no matching
			// property are ignored. _QueryParameters bind to the ? placeholders in order.
			return await _Connection.QueryAsync<DropDownListItem>(_Query, _QueryParameters);
		}
	}

}
