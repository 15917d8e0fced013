/*
 * Abstracts navigation to a route string, plus going back normally or modally.
 */
using System.Threading.Tasks;

namespace SafetyInspection.Services.Routing
{
    public interface IRoutingService
    {
        Task NavigateTo(string route);
        Task GoBack();
        Task GoBackModal();
    }
}
