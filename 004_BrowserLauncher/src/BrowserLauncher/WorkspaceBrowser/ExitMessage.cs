/*
 * Session-ending message with messageId Exit that carries a free-text reason under the key reason.
 */
using Newtonsoft.Json;
namespace BrowserLauncher.WorkspaceBrowser
{
    // An ExitMessage is sent from StoreFront to the browser when the session is ending
    public class ExitMessage:BrowserMessage
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "reason")]
        public string Reason { get; set; }

        public ExitMessage() : base(BrowserMessageId.Exit)
        {

        }
    }
}
