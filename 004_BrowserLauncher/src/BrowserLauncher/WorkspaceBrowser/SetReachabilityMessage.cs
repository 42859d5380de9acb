/*
 * Carries a StoreReachability value under reachabilityMode, the same key and type the initialize
 * message uses for its ReachabilityMode, with messageId SetReachability.
 */
using Newtonsoft.Json;
namespace BrowserLauncher.WorkspaceBrowser
{
    // A SetReachabilityMessage is sent from StoreFront to the browser to set the reachability information for the store URL
    public class SetReachabilityMessage : BrowserMessage
    {
        public SetReachabilityMessage() : base(BrowserMessageId.SetReachability)
        {
        }

        [Newtonsoft.Json.JsonProperty(PropertyName = "reachabilityMode")]
        public StoreReachability ReachabilityMode
        {
            get; set;
        }
    }
}
