// Stand-in for CommunityToolkit.Maui's app builder hook: the stand-in has no handlers or services to register.
using Microsoft.Maui.Hosting;

namespace CommunityToolkit.Maui
{
    public static class AppBuilderExtensions
    {
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
    }
}

// Namespaces the apps import but call nothing from; each needs a type to exist.
namespace CommunityToolkit.Maui.Converters { internal static class NamespaceMarker { } }
namespace CommunityToolkit.Maui.Extensions { internal static class NamespaceMarker { } }
namespace CommunityToolkit.Maui.Primitives { internal static class NamespaceMarker { } }
namespace CommunityToolkit.Maui.Core.Primitives { internal static class NamespaceMarker { } }
