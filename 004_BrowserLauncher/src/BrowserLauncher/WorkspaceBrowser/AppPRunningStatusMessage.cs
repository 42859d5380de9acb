/*
 * Defines a status message whose messageId is fixed to AppPRunningStatus and whose only payload is
 * one boolean, serialized under the key AppPRunning.
 */
using Newtonsoft.Json;
namespace BrowserLauncher.WorkspaceBrowser
{
    public class AppPRunningStatusMessage : BrowserMessage
    {
        public AppPRunningStatusMessage() : base(BrowserMessageId.AppPRunningStatus)
        {
        }

        [Newtonsoft.Json.JsonProperty(PropertyName = "AppPRunning")]
        public bool AppPRunning
        {
            get; set;
        }
    }
}
