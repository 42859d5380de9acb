/*
 * Defines TokenRequestData, the auth domain and reference URI that say which cached token is
 * wanted, and the request and reply pair for a cached primary token. The request wraps a
 * TokenRequestData under primaryTokenReqData, and the reply returns the token string under
 * primaryToken. The OIDC token request reuses the same TokenRequestData type.
 */
using Newtonsoft.Json;
namespace BrowserLauncher.WorkspaceBrowser
{
    public class TokenRequestData
    {
        /// <summary>
        /// The C# name is Authdomain, but the key is authDomain, the same key
        /// AccessControlServiceConfig uses.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "authDomain")]
        public string Authdomain { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "referenceUri")]
        public string ReferenceUri { get; set; }

        public TokenRequestData()
        {
        }
    }

    public class GetCachedPrimaryTokenMessage : BrowserMessage
    {
        public GetCachedPrimaryTokenMessage() : base(BrowserMessageId.GetCachedPrimaryTokenFromGALRIZO)
        {
        }

        [Newtonsoft.Json.JsonProperty(PropertyName = "primaryTokenReqData")]
        public TokenRequestData PrimaryTokenReqData
        {
            get; set;
        }
    }

    public class SetCachedPrimaryTokenMessage : BrowserMessage
    {
        public SetCachedPrimaryTokenMessage() : base(BrowserMessageId.SetCachedPrimaryTokenToBrowser)
        {
        }


        [Newtonsoft.Json.JsonProperty(PropertyName = "primaryToken")]
        public string PrimaryToken
        {
            get; set;
        }
    }
}
