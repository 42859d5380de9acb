/*
 * Handshake message with messageId ClientHelloRequest. It carries the client's ComponentVersion
 * under clientVersion, which mirrors browserVersion in the hello response.
 */
using Newtonsoft.Json;
namespace BrowserLauncher.WorkspaceBrowser
{
    // A HelloRequest is sent from StoreFront to the Browser as the very first message
    public class ClientHelloRequestMessage : BrowserMessage
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "clientVersion")]
        public ComponentVersion Version { get; set; }
        public ClientHelloRequestMessage() : base(BrowserMessageId.ClientHelloRequest)
        {

        }
    }
}
