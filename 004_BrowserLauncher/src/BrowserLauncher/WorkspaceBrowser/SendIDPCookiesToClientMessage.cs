/*
 * Models identity-provider cookies in a fixed JSON shape. SerializableCookie is one cookie,
 * IDPDomainCookiesPair ties a domain to its cookie list, and SSOIdentityProvidersCookies keeps
 * those pairs as a list, so the JSON is an array of domain and cookies objects rather than an
 * object keyed by domain. SSOIdentityProvidersCookies travels in the initialize message and in
 * SendIDPCookiesToBrowserMessage, while SendIDPCookiesToClientMessage carries a single domain's
 * cookie list directly.
 */
using Newtonsoft.Json;
namespace BrowserLauncher.WorkspaceBrowser
{
    public class SerializableCookie
    {
        /// <summary>
        /// IsSession drives the two ShouldSerialize methods below but is never written itself.
        /// Json.NET can still read a session key on input, because those methods affect
        /// serialization only.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "session")]
        public bool IsSession;

        

        [Newtonsoft.Json.JsonProperty(PropertyName = "domain")]
        public string Domain { get; set; }

        /// <summary>
        /// Declared as long so large epoch values fit. The key is left out entirely for session
        /// cookies.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "expirationDate")]
        public long ExpirationDate { get; set; }
        

        [Newtonsoft.Json.JsonProperty(PropertyName = "httpOnly")]
        public bool HttpOnly { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "path")]
        public string Path { get; set; }
        
        [Newtonsoft.Json.JsonProperty(PropertyName = "sameSite")]
        public string SameSite { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "secure")]
        public bool Secure { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "url")]
        public string Url { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "value")]
        public string Value { get; set; }

        /// <summary>
        /// Follows Json.NET's ShouldSerialize convention: a persistent cookie gets an
        /// expirationDate key, and a session cookie gets none.
        /// </summary>
        public bool ShouldSerializeExpirationDate()
        {
            return !IsSession;
        }

        public bool ShouldSerializeIsSession()
        {
            return false;
        }

       
    }

    public class IDPDomainCookiesPair
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "domain")]
        public string Domain;
        [Newtonsoft.Json.JsonProperty(PropertyName = "cookies")]
        public System.Collections.Generic.List<SerializableCookie> Cookies;

        public IDPDomainCookiesPair(string domain, System.Collections.Generic.List<SerializableCookie> cookies)
        {
            Domain = domain;
            Cookies = cookies;
        }
    }

    public class SSOIdentityProvidersCookies
    {
        /// <summary>
        /// A list keeps insertion order and can hold the same domain twice; nothing here checks for
        /// duplicates.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "identityProvidersCookiesMap")]
        public System.Collections.Generic.List<IDPDomainCookiesPair> IdpCookiesMap;

        /// <summary>
        /// Computed from the list on every read and written to JSON through the attribute. With no
        /// setter, an incoming ssoIdentityProvidersAvailable value is ignored on input.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "ssoIdentityProvidersAvailable")]
        public bool SSOIdentityProvidersAvailable
        {
            get
            {
                return IdpCookiesMap.Count > 0;
            }
        }

        /// <summary>
        /// Json.NET uses this parameterless constructor when deserializing, so the list exists
        /// before pairs are added.
        /// </summary>
        public SSOIdentityProvidersCookies()
        {
            IdpCookiesMap = new System.Collections.Generic.List<IDPDomainCookiesPair>();
        }

        /// <summary>
        /// Stores the caller's list object itself, so later changes to that list show through here.
        /// </summary>
        public SSOIdentityProvidersCookies(System.Collections.Generic.List<IDPDomainCookiesPair> idpCookiesPairs)
        {
            IdpCookiesMap = idpCookiesPairs;
        }

        public SSOIdentityProvidersCookies(System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<SerializableCookie>> idpCookiesMap)
        {
            IdpCookiesMap = new System.Collections.Generic.List<IDPDomainCookiesPair>();

            // Pairs are added in the dictionary's enumeration order. For example, {"a.com": [c1,
            // c2]} becomes one pair with domain a.com holding both cookies.
            foreach (var idpCookiesPair in idpCookiesMap)
            {
                AddCookiesForIDP(idpCookiesPair.Key, idpCookiesPair.Value);
            }

        }

        public void AddCookiesForIDP(string domain, System.Collections.Generic.List<SerializableCookie> cookies)
        {
            IdpCookiesMap.Add(new IDPDomainCookiesPair(domain, cookies));
        }
    }
    // A SendIDPCookiesToClientMessage is sent from the browser to StoreFront containing client SSO cookies
    public class SendIDPCookiesToClientMessage : BrowserMessage
    {
        /// <summary>
        /// The field is named URL but is written under the key domain, the same key
        /// IDPDomainCookiesPair uses.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "domain")]
        public string URL;
        [Newtonsoft.Json.JsonProperty(PropertyName = "cookies")]
        public System.Collections.Generic.List<SerializableCookie> Cookies;

        public SendIDPCookiesToClientMessage() : base(BrowserMessageId.SendIDPCookiesToClient)
        {

        }
    }
}
