// Stand-in for Sentry.Maui: UseSentry lets the app fill a SentryOptions and starts the served Sentry SDK with it
// (SentrySdk.Init); the MAUI-specific breadcrumbs and event enrichment of the real package are not there.
using Microsoft.Maui.Hosting;

namespace Sentry.Maui
{
    public class SentryMauiOptions : SentryOptions
    {
    }

    public static class SentryMauiAppBuilderExtensions
    {
        public static MauiAppBuilder UseSentry(this MauiAppBuilder builder, Action<SentryMauiOptions> configureOptions)
        {
            var options = new SentryMauiOptions();
            configureOptions?.Invoke(options);
            // A DSN that is no address (the placeholder a release build fills in) leaves reporting
            // off, as an empty one does, instead of failing the start.
            if (!Uri.TryCreate(options.Dsn, UriKind.Absolute, out _))
                options.Dsn = string.Empty;
            SentrySdk.Init(options);
            return builder;
        }
    }
}
