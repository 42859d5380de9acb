/*
 * Carries a whole SSOIdentityProvidersCookies set, handed in through the only constructor and
 * stored in a public field under ssoIdentityProvidersCookies, the same key the initialize message
 * uses.
 */
using BrowserLauncher.WorkspaceBrowser;
using Newtonsoft.Json;
namespace BrowserLauncher.WorkspaceBrowser
{
    // A SendIDPCookiesToBrowserMessage is sent from StoreFront to the browser when asked for sending the IDP cookies
    public class SendIDPCookiesToBrowserMessage : BrowserMessage
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "ssoIdentityProvidersCookies")]
        public SSOIdentityProvidersCookies identityProvidersCookies;

        public SendIDPCookiesToBrowserMessage(SSOIdentityProvidersCookies idpCookies) : base(BrowserMessageId.SendIDPCookiesToBrowser)
        {
            identityProvidersCookies = idpCookies;
        }
    }
}
