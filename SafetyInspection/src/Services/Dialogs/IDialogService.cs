/*
 * Abstracts an awaitable alert with title, message and one dismiss label.
 */
using System.Threading.Tasks;

namespace SafetyInspection.Services.Dialogs
{
    public interface IDialogService
    {
        Task DisplayAlert(string title, string message, string cancelButtonLabel);
    }
}
