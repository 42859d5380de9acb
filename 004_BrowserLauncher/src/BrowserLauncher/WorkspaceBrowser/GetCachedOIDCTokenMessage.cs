/*
 * Request and reply for a cached OIDC token. The request wraps a TokenRequestData, an auth domain
 * plus a reference URI, under oidcTokenReqData. The reply returns the token as a plain string
 * under oidcToken.
 */
using Newtonsoft.Json;
namespace BrowserLauncher.WorkspaceBrowser
{
    public class GetCachedOIDCTokenMessage : BrowserMessage
    {
        public GetCachedOIDCTokenMessage() : base(BrowserMessageId.GetCachedOIDCTokenFromGALRIZO)
        {
        }

        [Newtonsoft.Json.JsonProperty(PropertyName = "oidcTokenReqData")]
        public TokenRequestData OidcTokenReqData
        {
            get; set;
        }
    }

    public class SetCachedOIDCTokenMessage : BrowserMessage
    {
        public SetCachedOIDCTokenMessage() : base(BrowserMessageId.SetCachedOIDCTokenToBrowser)
        {
        }


        [Newtonsoft.Json.JsonProperty(PropertyName = "oidcToken")]
        public string OIDCToken
        {
            get; set;
        }

    }
}
