// Stand-in for Syncfusion.Maui.Core: ConfigureSyncfusionCore (nothing to register here) and SfView, the base of the
// picker, segmented control and image editor stand-ins.
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;

namespace Syncfusion.Maui.Core
{
    public abstract class SfView : ContentView
    {
    }
}

namespace Syncfusion.Maui.Core.Hosting
{
    public static class AppHostBuilderExtensions
    {
        public static MauiAppBuilder ConfigureSyncfusionCore(this MauiAppBuilder builder) => builder;
    }
}

// A namespace the app imports but calls nothing from.
namespace Syncfusion.Maui.Core.Internals { internal static class NamespaceMarker { } }
