/*
 * Two one-field messages that hand over a store's primary token or OIDC token under primaryToken
 * or oidcToken. The cached-token replies use the same keys, so the JSON bodies match and only
 * messageId tells the two directions apart.
 */
using Newtonsoft.Json;
namespace BrowserLauncher.WorkspaceBrowser
{
    public class SetStorePrimaryTokenToGALRIZOMessage : BrowserMessage
    {
        public SetStorePrimaryTokenToGALRIZOMessage() : base(BrowserMessageId.SetStorePrimaryTokenToGALRIZO)
        {
        }


        [Newtonsoft.Json.JsonProperty(PropertyName = "primaryToken")]
        public string PrimaryToken
        {
            get; set;
        }
    }

    public class SetStoreOIDCTokenToGALRIZOMessage : BrowserMessage
    {
        public SetStoreOIDCTokenToGALRIZOMessage() : base(BrowserMessageId.SetStoreOIDCTokenToGALRIZO)
        {
        }


        [Newtonsoft.Json.JsonProperty(PropertyName = "oidcToken")]
        public string OIDCToken
        {
            get; set;
        }
    }
}
