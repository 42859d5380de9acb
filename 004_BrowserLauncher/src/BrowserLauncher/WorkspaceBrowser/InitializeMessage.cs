/*
 * Defines the initialize payload and the two blocks nested in it: access-control service settings
 * and a set of boolean feature flags. Each member maps to a fixed JSON key through JsonProperty,
 * so C# names can be renamed freely, but changing a key changes the wire format. Json.NET leaves
 * members missing from incoming JSON at their defaults: booleans stay false and reference types
 * stay null.
 */
using System.Collections.Generic;
using BrowserLauncher.WorkspaceBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BrowserLauncher.WorkspaceBrowser
{
    /// <summary>
    /// The keys in this block mix casings: policyurl, authDomain, NGSCookie and securePolicyurl.
    /// Serialization writes them exactly as spelled in the attributes.
    /// </summary>
    public class AccessControlServiceConfig
    {

        [Newtonsoft.Json.JsonProperty(PropertyName = "policyurl")]
        public string Policyurl
        {
            get; set;
        }

        [Newtonsoft.Json.JsonProperty(PropertyName = "authDomain")]
        public string AuthDomain
        {
            get; set;
        }

        /// <summary>
        /// Uses the same NGSCookie key as SendNGSCookieMessage, so both carry the cookie value
        /// under one name.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "NGSCookie")]
        public string NGSCookie
        {
            get; set;
        }

        [Newtonsoft.Json.JsonProperty(PropertyName = "securePolicyurl")]
        public string SecurePolicyUrl
        {
            get; set;
        }
    }

    /// <summary>
    /// Each switch defaults to false. A flag left unset by the sender is still written out as
    /// false, not omitted, because Json.NET includes default values unless configured otherwise.
    /// </summary>
    public class LdFlags
    {

        [Newtonsoft.Json.JsonProperty(PropertyName = "policyDocVerificationEnabled")]
        public bool PolicyDocVerificationEnabled
        {
            get; set;
        }

        [Newtonsoft.Json.JsonProperty(PropertyName = "makeWorkBrowserEnabled")]
        public bool MakeWorkBrowserEnabled
        {
            get; set;
        }

        [Newtonsoft.Json.JsonProperty(PropertyName = "spaOnPremWithCEBEnabled")]
        public bool SPAOnPremWithCEBEnabled
        {
            get; set;
        }
    }

    // An InitializeMessage is sent from StoreFront to the browser to initialize the connection and send session data
    public class InitializeMessage:BrowserMessage
    {
        public InitializeMessage():base(BrowserMessageId.Initialize)
        {

        }

        [Newtonsoft.Json.JsonProperty(PropertyName = "username")]
        public string Username
        {
            get; set;
        }

        [Newtonsoft.Json.JsonProperty(PropertyName = "storeUrl")]
        public string StoreUrl
        {
            get; set;
        }
        
        [Newtonsoft.Json.JsonProperty(PropertyName = "serviceRecordId")]
        public string ServiceRecordId
        {
            get; set;
        }

        [Newtonsoft.Json.JsonProperty(PropertyName = "customerId")]
        public string CustomerId
        {
            get; set;
        }

        [Newtonsoft.Json.JsonProperty(PropertyName = "accessControlServiceConfig")]
        public AccessControlServiceConfig ACSConfig
        {
            get; set;
        }

        /// <summary>
        /// AppProtectionInstalled and AppProtectionActive use PascalCase keys, unlike the camelCase
        /// keys around them, in the same way as AppPRunning in the status message.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "AppProtectionInstalled")]
        public bool AppProtectionInstalled
        {
            get; set;
        }

        [Newtonsoft.Json.JsonProperty(PropertyName = "AppProtectionActive")]
        public bool AppProtectionActive
        {
            get; set;
        }

        [Newtonsoft.Json.JsonProperty(PropertyName = "basicProxyAuthConfig")]
        public BasicProxyAuthConfig BasicAuthProxyConfig
        {
            get; set;
        }

        /// <summary>
        /// A null list is written as JSON null, not as an empty array.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "identityProvidersToSync")]
        public List<string> IdentityProvidersToSync
        {
            get; set;
        }

        /// <summary>
        /// A public field rather than a property, which Json.NET serializes through the attribute
        /// all the same. SendIDPCookiesToBrowserMessage uses the same key and type.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "ssoIdentityProvidersCookies")]
        public SSOIdentityProvidersCookies identityProvidersCookies;

        [Newtonsoft.Json.JsonProperty(PropertyName = "launchMode")]
        public LaunchModeType LaunchMode
        {
            get; set;
        }

        [Newtonsoft.Json.JsonProperty(PropertyName = "ldFlags")]
        public LdFlags LdFlags
        {
            get; set;
        }

        /// <summary>
        /// Stored as an untyped JObject, so any policy structure passes through without a dedicated
        /// class.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "appConfigPolicy")]
        public JObject AppConfigPolicy { get; set; }

        /// <summary>
        /// LaunchMessage uses the same transactionId key.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "transactionId")]
        public string TransactionId
        {
            get; set;
        }

        [Newtonsoft.Json.JsonProperty(PropertyName = "isCloudAccount")]
        public bool IsCloudAccount
        {
            get; set;
        }

        [Newtonsoft.Json.JsonProperty(PropertyName = "onPremGatewayUrl")]
        public string OnPremGatewayUrl
        {
            get; set;
        }

        /// <summary>
        /// Uses the same key and type as SetReachabilityMessage.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "reachabilityMode")]
        public StoreReachability ReachabilityMode
        {
            get; set;
        }
    }
}
