/*
 * Sends usage analytics to Segment. The constructor reads device and app details from
 * Platform.DeviceService and builds a single Analytics client. LogAction records track events, and
 * IdentifyInstall and IdentifyUser record identify calls carrying those details; each of them
 * flushes unless flush is false. The user id starts as "anonymous" and becomes the email passed to
 * IdentifyUser, which a later IdentifyInstall then reuses. UserIdPlugin, attached to the client,
 * moves a userId property out of event data into the event's own user id.
 */
using Microsoft.Maui;
using Segment.Analytics;
using Segment.Analytics.Utilities;
using Segment.Serialization;
using System.Collections.Generic;


namespace Quararel.Maui.Logging
{
    public class SegmentLogger : ISegmentLogger
    {
        private string _trackingId;
        private string _appId;
        private string _platform;
        private string _appVer;
        private string _osVer;
        private Analytics _analytics;

        private string _userId = "anonymous";

        /// <param name="apiKey">API Key generated in Segmnet for connecting to a specific source</param>
        public SegmentLogger(string apiKey)
        {
            // tracking configuration.
            _platform = Platform.DeviceService.Platform;
            _osVer = Platform.DeviceService.OsVersion;
            _appId = Platform.DeviceService.AppId;
            _appVer = Platform.DeviceService.AppVersion;
            _trackingId = Platform.DeviceService.TrackingId;

            Init(apiKey);
        }

        #region Helpers


        /// <summary>
        /// Events are held in memory and flushed to Segment when 20 are queued or after 30 seconds;
        /// an explicit Flush sends them sooner.
        /// </summary>
        private void Init(string apiKey)
        {
            // Create an analytics client.
            var configuration = new Configuration(
                writeKey: apiKey,
                flushAt: 20, //Queue Size for Logging. Event will be flsuh to Segment when reaches the queue size
                flushInterval: 30, //Time in Seconds - Flush the queue to Segment after a certain ammount of time
                defaultSettings: new Settings
                {
                    Integrations = new JsonObject { ["Segment.io"] = new JsonObject { ["apiKey"] = apiKey } }
                },
                true,
                true,
                storageProvider: new InMemoryStorageProvider(),
                eventPipelineProvider: new SyncEventPipelineProvider()
                );

            this._analytics = new Analytics(configuration);

            // The plugin is added here, once, so each event tracked through this client passes
            // through its Execute.
            _analytics.Add(new UserIdPlugin());
        }

        #endregion

        /// <summary>
        /// Track events carry platform, app and tracking ids but no version fields, unlike the
        /// identify calls below.
        /// </summary>
        public void LogAction(string page, string action, string message, bool flush = true)
        {
            _analytics.Track(action, new JsonObject {
                { "platform", _platform },
                { "appId", _appId },
                { "trackingId", _trackingId },
                { "page", page },
                { "message", message },
            });

            if (flush)
                Flush();
        }
        public void IdentifyInstall(bool flush = true)
        {
            _analytics.Identify(_userId, new JsonObject
            {
                { "platform", _platform },
                { "appId", _appId },
                { "trackingId", _trackingId },
                { "appVersion", _appVer },
                { "osVersion", _osVer },
            });

            if (flush)
                Flush();
        }

        public void IdentifyUser(string orgId, string email, string name, bool flush = true)
        {
            // Stored so that later IdentifyInstall calls report under this email instead of
            // "anonymous".
            this._userId = email;

            // A null orgId or name is sent as an empty string rather than being left out.
            _analytics.Identify(_userId, new JsonObject
            {
                { "platform", _platform },
                { "appId", _appId },
                { "trackingId", _trackingId },
                { "appVersion", _appVer },
                { "osVersion", _osVer },
                { "orgid",  orgId ?? "" },
                { "name",  name ?? "" }
            });

            if (flush)
                Flush();
        }




        /// <summary>
        /// Sends queued events now instead of waiting for the queue size or the interval.
        /// </summary>
        public void Flush()
        {
            _analytics.Flush();
        }
    }
    /// <summary>
    /// Enrichment plugin that lets callers pass a user id inside event properties, or inside traits
    /// for group events.
    /// </summary>
    class UserIdPlugin : EventPlugin
    {
        public override PluginType Type => PluginType.Enrichment;

        public override RawEvent Execute(RawEvent incomingEvent)
        {
            // Only track, page, screen and group events are patched; any other event passes
            // through unchanged.
            if (incomingEvent is TrackEvent trackEvent)
                PatchUserId(trackEvent, trackEvent.Properties);
            else if (incomingEvent is PageEvent pageEvent)
                PatchUserId(pageEvent, pageEvent.Properties);
            else if (incomingEvent is ScreenEvent screenEvent)
                PatchUserId(screenEvent, screenEvent.Properties);
            else if (incomingEvent is GroupEvent groupEvent)
                PatchUserId(groupEvent, groupEvent.Traits);

            return incomingEvent;
        }

        void PatchUserId(RawEvent @event, JsonObject jsonObject)
        {
            // The entry is removed after it is copied. For example, properties {userId: "u1",
            // page: "Home"} become UserId "u1" with properties {page: "Home"}.
            if (jsonObject.ContainsKey("userId"))
            {
                @event.UserId = jsonObject.GetString("userId");
                jsonObject.Remove("userId");
            }
        }
    }
}
