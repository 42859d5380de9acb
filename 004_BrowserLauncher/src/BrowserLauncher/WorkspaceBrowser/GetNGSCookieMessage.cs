/*
 * Request message with messageId GetNGSCookie whose only payload is a store URL, under the key
 * storeURL with a capital URL.
 */
using Newtonsoft.Json;
namespace BrowserLauncher.WorkspaceBrowser
{
    public class GetNGSCookieMessage : BrowserMessage
    {
        public GetNGSCookieMessage() : base(BrowserMessageId.GetNGSCookie)
        {
        }

        [Newtonsoft.Json.JsonProperty(PropertyName = "storeURL")]
        public string StoreURL
        {
            get; set;
        }
    }
}
