/*
 * Internal classes that describe event payload shapes: a urn for show-details, recent actions and
 * recent files, a routeId for all resources, and a feed-card invocation carrying card id, source
 * origin and an action URL. Only PayloadShowDetails sets an explicit JSON name.
 */
using Newtonsoft.Json;

namespace Dazzle.AppMonitor.WpfUi.Web
{
    public class EventBusPayloads
    {
        internal class PayloadShowDetails
        {
            [JsonProperty(PropertyName = "urn")] public string urn;
        }

        internal class PayloadInvokeAction
        {
            public string feedCardId { get; set; }
            public string sourceOrigin { get; set; }
            public PayloadAction action { get; set; }
        }

        internal class PayloadAction
        {
            public string url { get; set; }
        }

        internal class PayloadRecentActions
        {
            public string urn { get; set; }
        }

        internal class PayloadRecentFiles
        {
            public string urn { get; set; }
        }

        internal class PayloadAllResources
        {
            public string routeId { get; set; }
        }
    }
}
