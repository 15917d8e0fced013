/*
 * Fills drop-down items from a SQLite query, binding the stored parameter array to the query's
 * placeholders in order and mapping result columns to DropDownListItem properties by name.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using SQLite;

namespace Quararel.Xamarin.Models
{
    public class SqlLiteListItemProvider : IListItemProvider
    {
        private readonly SQLiteAsyncConnection _Connection;
        private readonly string _Query;
        private readonly string[] _QueryParameters;

        public Dictionary<string, string> Parameters { get; }

        public SqlLiteListItemProvider(SQLiteAsyncConnection connection, string query, string[] queryParameters)
        {
            _Connection = connection;
            _Query = query;
            _QueryParameters = queryParameters;
        }

        public async Task<List<DropDownListItem>> GetAll()
        {
            // A property with no matching column keeps its initializer value, so Color stays at
            // its default unless the query returns a Color column.
            return await _Connection.QueryAsync<DropDownListItem>(_Query, _QueryParameters);
        }
    }
}
