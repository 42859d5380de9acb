/*
 * Base of every message here. Each subclass passes its own fixed BrowserMessageId to this
 * constructor, and it is serialized as messageId.
 */
using Newtonsoft.Json;
namespace BrowserLauncher.WorkspaceBrowser
{
    public class BrowserMessage
    {
        public BrowserMessage(BrowserMessageId id)
        {
            Id = id;
        }

        [Newtonsoft.Json.JsonProperty(PropertyName = "messageId")]
        public BrowserMessageId Id
        {
            get; set;
        }
    }
}
