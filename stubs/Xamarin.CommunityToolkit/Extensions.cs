// Stand-in for Xamarin.CommunityToolkit's toast and snackbar extensions (Xamarin.CommunityToolkit.Extensions)
// and XCT.Init (Xamarin.CommunityToolkit.Helpers). No platform view shows them here: the toast lasts
// its duration, and the snackbar lasts its duration and reports that its action was not tapped.
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Extensions
{
    public static class NavigableElementExtensions
    {
        public static Task DisplayToastAsync(this VisualElement element, string message, int durationMilliseconds = 3000)
            => Task.Delay(durationMilliseconds);

        public static async Task<bool> DisplaySnackBarAsync(this VisualElement element, string message, string actionButtonText, Func<Task> action, TimeSpan? duration = null)
        {
            await Task.Delay(duration ?? TimeSpan.FromSeconds(3));
            return false;
        }
    }
}

namespace Xamarin.CommunityToolkit.Helpers
{
    public static class XCT
    {
        public static void Init()
        {
        }
    }
}
