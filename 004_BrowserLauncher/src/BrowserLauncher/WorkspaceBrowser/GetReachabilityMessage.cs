/*
 * Carries only the store URL, under storeUrl (unlike the storeURL key in the NGS cookie request),
 * with messageId GetReachability. The reachability answer type, StoreReachability, appears in
 * SetReachabilityMessage.
 */
using BrowserLauncher.WorkspaceBrowser;
using Newtonsoft.Json;
namespace BrowserLauncher.WorkspaceBrowser
{
    // A GetReachabilityMessage is sent from StoreFront to the browser to get the reachability information for the store URL
    public class GetReachabilityMessage : BrowserMessage
    {
        public GetReachabilityMessage() : base(BrowserMessageId.GetReachability)
        {
        }

        [Newtonsoft.Json.JsonProperty(PropertyName = "storeUrl")]
        public string StoreUrl
        {
            get; set;
        }
    }
}
