/*
 * Asynchronous source of safety document items for a given search text, exposing a
 * string-to-string parameter dictionary.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Quararel.Xamarin.Models;

namespace Quararel.Xamarin.Models
{
    public interface ISafetyDocItemProvider
    {
        Dictionary<string, string> Parameters { get; }
        Task<List<SafetyDocItem>> GetAll(string searchText);
    }
}
