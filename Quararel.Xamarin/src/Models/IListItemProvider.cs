/*
 * Asynchronous source of drop-down list items, exposing a string-to-string parameter dictionary
 * alongside them.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Quararel.Xamarin.Models;

namespace Quararel.Xamarin.Models
{
    public interface IListItemProvider
    {
        Dictionary<string, string> Parameters { get; }
        Task<List<DropDownListItem>> GetAll();
    }
}
