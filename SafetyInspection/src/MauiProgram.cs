using Microsoft.Extensions.Logging;
using Quararel.Maui.Extensions;
using SafetyInspection.Services;
using SafetyInspection.ViewModels;
using SafetyInspection.Services.Routing;
using SafetyInspection.Views;
using RGPopup.Maui.Extensions;
using CommunityToolkit.Maui;
using Syncfusion.Maui.Core.Hosting;
using Syncfusion.Maui.Picker;
using Sentry.Maui;


namespace SafetyInspection;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();

        builder.UseMauiApp<App>()
			.UseSentry(options =>
			{
				// BACKEND
				options.Dsn = "<sentry-dsn>";

#if DEBUG
				options.Debug = true; // Slight performance impact, so this shuld only be used for debugging.
#endif
				options.AutoSessionTracking = true;
				options.SetBeforeSend((sentryEvent, hint) =>
				{
					// Example 1: Drop the event if a certain exception is involced
					if (sentryEvent.Exception is InvalidOperationException)
					{
						return null; // Drop the event
					}

					// Example 2: Remove or redact sensitive data from the event
					if (sentryEvent.Request != null)
					{
						sentryEvent.Request.Cookies = ""; // Remove Cookies
						// Remove or replace the Authorization header
						if (sentryEvent.Request.Headers.ContainsKey("Authorization"))
						{
							sentryEvent.Request.Headers["Authorization"] = "REDACTED";
						}
					}

					// Return the modified event
					return sentryEvent;
				});
			})
        .UseQuararelFonts()
        .UseMauiCommunityToolkit()
        .ConfigureSyncfusionCore()
        .UseRGPopup();

#if DEBUG
	builder.Services.AddLogging(configure =>
	{
		configure.AddDebug();
		configure.SetMinimumLevel(LogLevel.Debug);
	});
#endif
        // Register database as Singleton
        builder.Services.AddSingleton(_ => App.Database);

        // Register services and view models (the services are the ones App registers with Splat)
        builder.Services.AddTransient(_ => Splat.Locator.Current.GetService<IRestService>());
        builder.Services.AddTransient(_ => Splat.Locator.Current.GetService<IRoutingService>());

        builder.Services.AddTransient<CreateInspectionViewModel>();
        builder.Services.AddTransient<InspectViewModel>();
        builder.Services.AddTransient<HomeViewModel>();

        // Register pages
        builder.Services.AddTransient<CreateInspectionPage>();
        builder.Services.AddTransient<InspectPage>();
        builder.Services.AddTransient<HomePage>();


        var app = builder.Build();

        return app;
    }
}
