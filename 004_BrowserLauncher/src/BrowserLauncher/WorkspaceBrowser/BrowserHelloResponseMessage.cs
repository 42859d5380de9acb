/*
 * Reply message whose messageId is fixed to BrowserHelloResponse. It reports the browser's version
 * as a ComponentVersion under the key browserVersion.
 */
using Newtonsoft.Json;
namespace BrowserLauncher.WorkspaceBrowser
{
    // A HelloResponse is sent from Browser to StoreFront as a response to a HelloRequest
    public class BrowserHelloResponseMessage : BrowserMessage
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "browserVersion")]
        public ComponentVersion Version { get; set; }

        public BrowserHelloResponseMessage() : base(BrowserMessageId.BrowserHelloResponse)
        {
        }
    }
}
