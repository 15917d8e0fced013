/*
 * Contract for an action run asynchronously with a sender and parameter, reporting a bool.
 */
using System.Threading.Tasks;

namespace Quararel.Xamarin.Behaviors
{
    public interface IAction
    {
        Task<bool> Execute(object sender, object parameter);
    }
}
