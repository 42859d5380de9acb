/*
 * Envelope for events exchanged with the web UI. Newtonsoft maps its properties to the JSON keys
 * id, type, payload and meta, and payload and meta are untyped dynamic values.
 */
using Newtonsoft.Json;

namespace Dazzle.AppMonitor.WpfUi.Web
{
    public class Event
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        [JsonProperty(PropertyName = "payload")]
        public dynamic Payload { get; set; }

        [JsonProperty(PropertyName = "meta")]
        public dynamic Meta { get; set; }

        /// <summary>
        /// EventBus serializes with NullValueHandling.Ignore, so a null meta leaves no meta key in
        /// the JSON.
        /// </summary>
        public Event(string id, string type, dynamic payload, dynamic meta = null)
        {
            Id = id;
            Type = type;
            Payload = payload;
            Meta = meta;
        }
    }
}
