/*
 * Has no payload beyond messageId GetPreInitDataFromBrowser. The policy details travel in the list
 * inside PreInitDataFromBrowserMessage.
 */
using Newtonsoft.Json;
namespace BrowserLauncher.WorkspaceBrowser
{
    // A GetPreInitDataFromBrowserMessage is sent from StoreFront to the browser to request information about supported policies
    public class GetPreInitDataFromBrowserMessage : BrowserMessage
    {
        public GetPreInitDataFromBrowserMessage() : base(BrowserMessageId.GetPreInitDataFromBrowser)
        {
        }
    }
}
