// Stand-in for Segment's analytics client (Segment.Analytics.CSharp). Nothing is sent anywhere: Track and Identify
// build the event, run it through the added plugins (by PluginType order, each plugin's Execute may change or drop
// it) and queue it; Flush (or reaching flushAt queued events) moves the queue to Sent and prints each event.
using Segment.Serialization;

namespace Segment.Serialization
{
    /// <summary>A JSON object as a string-keyed dictionary of values (strings, numbers, nested JsonObjects).</summary>
    public class JsonObject : Dictionary<string, object>
    {
        public string GetString(string key) => TryGetValue(key, out var value) ? value?.ToString() : null;

        public override string ToString() =>
            "{" + string.Join(", ", this.Select(p => $"\"{p.Key}\": " + (p.Value is string s ? $"\"{s}\"" : p.Value?.ToString() ?? "null"))) + "}";
    }
}

namespace Segment.Analytics
{
    public class Settings
    {
        public JsonObject Integrations { get; set; }
    }

    public interface IStorageProvider { }

    public interface IEventPipelineProvider { }

    public class Configuration
    {
        public Configuration(string writeKey, int flushAt = 20, int flushInterval = 30, Settings defaultSettings = null,
            bool autoAddSegmentDestination = true, bool useSynchronizeDispatcher = false,
            IStorageProvider storageProvider = null, IEventPipelineProvider eventPipelineProvider = null)
        {
            WriteKey = writeKey;
            FlushAt = flushAt;
            FlushInterval = flushInterval;
            DefaultSettings = defaultSettings;
            StorageProvider = storageProvider;
            EventPipelineProvider = eventPipelineProvider;
        }

        public string WriteKey { get; }
        public int FlushAt { get; }
        /// <summary>Seconds; held only, the stand-in flushes on count and on Flush().</summary>
        public int FlushInterval { get; }
        public Settings DefaultSettings { get; }
        public IStorageProvider StorageProvider { get; }
        public IEventPipelineProvider EventPipelineProvider { get; }
    }

    public enum PluginType { Before, Enrichment, Destination, After, Utility }

    public abstract class EventPlugin
    {
        public virtual PluginType Type => PluginType.Enrichment;

        /// <summary>Returns the (possibly changed) event, or null to drop it.</summary>
        public virtual RawEvent Execute(RawEvent incomingEvent) => incomingEvent;
    }

    public abstract class RawEvent
    {
        public string Type { get; protected set; }
        public string MessageId { get; } = Guid.NewGuid().ToString();
        public string Timestamp { get; } = DateTime.UtcNow.ToString("o");
        public string UserId { get; set; }
    }

    public class TrackEvent : RawEvent
    {
        public TrackEvent(string name, JsonObject properties) { Type = "track"; Event = name; Properties = properties ?? new JsonObject(); }
        public string Event { get; }
        public JsonObject Properties { get; }
        public override string ToString() => $"track '{Event}' user={UserId} {Properties}";
    }

    public class IdentifyEvent : RawEvent
    {
        public IdentifyEvent(string userId, JsonObject traits) { Type = "identify"; UserId = userId; Traits = traits ?? new JsonObject(); }
        public JsonObject Traits { get; }
        public override string ToString() => $"identify user={UserId} {Traits}";
    }

    // Page, screen and group events are never created by the calls the app makes; they exist for its plugin's type checks.
    public class PageEvent : RawEvent
    {
        public JsonObject Properties { get; } = new JsonObject();
    }

    public class ScreenEvent : RawEvent
    {
        public JsonObject Properties { get; } = new JsonObject();
    }

    public class GroupEvent : RawEvent
    {
        public JsonObject Traits { get; } = new JsonObject();
    }

    public class Analytics
    {
        readonly List<EventPlugin> _Plugins = new();
        readonly List<RawEvent> _Queue = new();
        readonly List<RawEvent> _Sent = new();
        string _UserId;

        public Analytics(Configuration configuration) => Configuration = configuration;

        public Configuration Configuration { get; }

        /// <summary>Events that went through Flush, oldest first.</summary>
        public IReadOnlyList<RawEvent> Sent { get { lock (_Queue) return _Sent.ToList(); } }

        public void Add(EventPlugin plugin)
        {
            lock (_Queue) _Plugins.Add(plugin);
        }

        public void Track(string name, JsonObject properties = null) => Process(new TrackEvent(name, properties) { UserId = _UserId });

        public void Identify(string userId, JsonObject traits = null)
        {
            _UserId = userId;
            Process(new IdentifyEvent(userId, traits));
        }

        public void Flush()
        {
            List<RawEvent> batch;
            lock (_Queue)
            {
                batch = _Queue.ToList();
                _Queue.Clear();
                _Sent.AddRange(batch);
            }
            foreach (var e in batch)
                Console.WriteLine($"Segment: {e}");
        }

        void Process(RawEvent incoming)
        {
            bool full;
            lock (_Queue)
            {
                RawEvent e = incoming;
                foreach (var plugin in _Plugins.OrderBy(p => p.Type))
                {
                    e = plugin.Execute(e);
                    if (e == null)
                        return;
                }
                _Queue.Add(e);
                full = _Queue.Count >= Configuration.FlushAt;
            }
            if (full)
                Flush();
        }
    }
}

namespace Segment.Analytics.Utilities
{
    public class InMemoryStorageProvider : IStorageProvider { }

    public class SyncEventPipelineProvider : IEventPipelineProvider { }
}
