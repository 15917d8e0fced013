/*
 * Asynchronous source of advertisement items, exposing a string-to-string parameter dictionary
 * alongside them.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Quararel.Xamarin.Models;

namespace Quararel.Xamarin.Models
{
    public interface IAdvertisementProvider
    {
        Dictionary<string, string> Parameters { get; }
        Task<List<AdvertisementItem>> GetAll();
    }
}
