/*
 * Carries one NGS cookie string under the key NGSCookie, the same key AccessControlServiceConfig
 * uses, with messageId SendNGSCookie.
 */
using Newtonsoft.Json;
namespace BrowserLauncher.WorkspaceBrowser
{
    public class SendNGSCookieMessage : BrowserMessage
    {
        public SendNGSCookieMessage() : base(BrowserMessageId.SendNGSCookie)
        {
        }

        [Newtonsoft.Json.JsonProperty(PropertyName = "NGSCookie")]
        public string NGSCookie
        {
            get; set;
        }
    }
}
