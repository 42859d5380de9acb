/*
 * Launch request with messageId Launch that carries the URL to open under url, an application name
 * under appName and a transactionId. The transactionId key matches the one in the initialize
 * message.
 */
using Newtonsoft.Json;
namespace BrowserLauncher.WorkspaceBrowser
{
    // A LaunchMessage is sent from StoreFront to the browser to launch the specified URL
    public class LaunchMessage : BrowserMessage
    {
        public LaunchMessage() : base(BrowserMessageId.Launch)
        {
        }

        [Newtonsoft.Json.JsonProperty(PropertyName = "url")]
        public string Url
        {
            get; set;
        }

        

        [Newtonsoft.Json.JsonProperty(PropertyName = "appName")]
        public string AppName
        {
            get; set;
        }

        [Newtonsoft.Json.JsonProperty(PropertyName = "transactionId")]
        public string TransactionId
        {
            get; set;
        }
    }
}
