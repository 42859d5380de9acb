/*
 * Receives UTF-8 JSON messages from the browser as byte arrays, reads each message's Id and passes
 * the typed message to a matching handler. The handlers fetch a store cookie from the matching
 * providers in State, convert cookies in both directions between the browser's SerializableCookie
 * and the library Cookie, read or store cached tokens through the AuthmanLiteController singleton,
 * and report store reachability and AppProtection status. Replies go out through the
 * CookieDispatcher, SendTokenDispatcher and HandshakeHandler delegates, and cookies move through
 * the transporter from SetCookieTransporter. All of these must be assigned before messages arrive.
 * Exceptions raised under ProcessMessage are logged rather than rethrown.
 */
using Dazzle.Logger;
using System;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Dazzle.Model;
using BrowserLauncher.WorkspaceBrowser;
using Dazzle.BrowserLauncher;
using System.Collections.Generic;
using AuthmanLite;
using Dazzle;
using BrowserLauncherHelper;
using SSPUtility;

namespace Dazzle.Launcher.WorkspaceBrowser
{
    /// <summary>
    /// This class is responsible to verify the messages received over native messaging
    /// by cwalauncher, format and dispatch the messages to appropriate component for further processing .
    /// Eg. AML, SSP utility etc.
    /// </summary>
    public class BrowserMessageHandler : IBrowserMessageHandler
    {
        /// <summary>
        /// Stays null until SetCookieTransporter is called. SetIDPCookies and
        /// GetIDPCookiesFromClient both dereference it.
        /// </summary>
        private IIDPCookieTransporter idpCookieTransporter;

        public bool Initialized { get; set; }

        /// <summary>
        /// ProcessCookieRequest scans its Providers collection to find the store the browser asked
        /// about.
        /// </summary>
        public IGlobalState State { get; set; }

        /// <summary>
        /// Invoked as a delegate with the cookie string that goes back to the browser. If it is
        /// unassigned, ProcessCookieRequest throws, and ProcessMessage catches and logs the
        /// exception.
        /// </summary>
        public CookieDispatcher CookieDispatcher { get; set; }

        /// <summary>
        /// Receives the message Id and the raw JSON text of handshake messages, which are passed on
        /// without typed deserialization.
        /// </summary>
        public HandshakeHandler HandshakeHandler { get; set; }

        /// <summary>
        /// Invoked with the reply Id and the token string that GetCachedTokenFromAML read.
        /// </summary>
        public SendTokenDispatcher SendTokenDispatcher { get; set; }

        public void SetCookieTransporter(IIDPCookieTransporter cookieTransporter)
        {
            this.idpCookieTransporter = cookieTransporter;
        }

        public IIDPCookieTransporter GetCookieTransporter()
        {
            return this.idpCookieTransporter;
        }

        /// <summary>
        /// Every provider whose ConfigURL equals StoreURL, ignoring case, is handled, so two
        /// matching providers send two cookies and no match sends nothing.
        /// </summary>
        public void ProcessCookieRequest(GetNGSCookieMessage message)
        {
            Tracer.Launch.Trace("Processing NGS Cookie request with store URL {0}", message.StoreURL);
            string ngsCookie = null;
            foreach (var provider in State.Providers.Where(x => string.Equals(x.ConfigURL, message.StoreURL, StringComparison.OrdinalIgnoreCase)))
            {
                Tracer.Launch.Trace("Found matching provider");
                string authUrl = null;
                string customerId = null;
                customerId = provider.GetProperty(Dazzle.Config.propertyCustomerId);
                authUrl = provider.GetProperty(Dazzle.Config.propertyAuthDomain);
                // Cloud accounts need both the auth domain and the customer id before the cookie
                // is requested, and an empty result is only traced, never dispatched.
                if (true == provider.IsCloudAccount())
                {
                    if (!string.IsNullOrEmpty(authUrl) && !string.IsNullOrEmpty(customerId))
                    {
                        ngsCookie = CtxBrowserHelper.GetNgsCookieFromEndPoints(provider, true, authUrl, customerId);
                    }
                    else
                    {
                        Tracer.Launch.Trace("AuthDomain = {0} or CustomerId = {1} is empty", authUrl, customerId);
                    }

                    if (!string.IsNullOrEmpty(ngsCookie))
                    {
                        Tracer.Launch.Trace("Dispatching Cookie to browser");
                        CookieDispatcher(ngsCookie);
                    }

                    else
                    {
                        Tracer.Launch.Trace("Failed to get cookie. cookie value is null or empty");
                    }
                }
                else
                {
                    // The on-prem path first looks up the default logon point by the provider's
                    // ServiceRecordId and passes it with the provider.
                    ngsCookie = CtxBrowserHelper.GetNGSCookieForOnPremStore(
                                ConfigUtils.GetDefaultLogonPointBySrIdFromRegistry(provider.ServiceRecordId),
                                provider);
                    Tracer.Launch.Trace("Dispatching Cookie to browser");
                    CookieDispatcher(ngsCookie);
                }
            }
        }

        /// <summary>
        /// Converts the browser's cookies into library cookies and hands them to the transporter as
        /// one entry keyed by the message URL. An empty cookie list makes no transporter call.
        /// </summary>
        public void SetIDPCookies(SendIDPCookiesToClientMessage message)
        {
            var cookiesForIDP = new Dictionary<String, List<Dazzle.BaseClassLibrary.Net.Cookie>>();
            List<Dazzle.BaseClassLibrary.Net.Cookie> cookiesForSSO = new List<Dazzle.BaseClassLibrary.Net.Cookie>();
            message.Cookies.ForEach(
                (SerializableCookie workspaceBrowserCookie) =>
                {
                    Dazzle.BaseClassLibrary.Net.Cookie cookieToBeSaved = new Dazzle.BaseClassLibrary.Net.Cookie();
                    cookieToBeSaved.Domain = workspaceBrowserCookie.Domain;
                    cookieToBeSaved.IsSession = workspaceBrowserCookie.IsSession;
                    // Session cookies keep the default Expires, and GetIDPCookiesFromClient also
                    // skips the expiry for them.
                    if (!workspaceBrowserCookie.IsSession)
                    {
                        // ExpirationDate is read as whole seconds since the Unix epoch, so 3600
                        // becomes one hour past the epoch.
                        DateTimeOffset expiryDate = DateTimeOffset.FromUnixTimeSeconds(workspaceBrowserCookie.ExpirationDate);
                        // Kept as UTC, so GetIDPCookiesFromClient's ToUniversalTime leaves it as it is.
                        cookieToBeSaved.Expires = expiryDate.UtcDateTime;
                    }
                    cookieToBeSaved.IsHttpOnly = workspaceBrowserCookie.HttpOnly;
                    cookieToBeSaved.Name = workspaceBrowserCookie.Name;
                    cookieToBeSaved.Path = workspaceBrowserCookie.Path;
                    // The SameSite text is parsed by CookieSameSite.FromString, and
                    // GetIDPCookiesFromClient turns it back into text with ToString.
                    cookieToBeSaved.SameSite = Dazzle.BaseClassLibrary.Net.CookieSameSite.FromString(workspaceBrowserCookie.SameSite);
                    cookieToBeSaved.IsSecure = workspaceBrowserCookie.Secure;
                    cookieToBeSaved.Value = workspaceBrowserCookie.Value;

                    cookiesForSSO.Add(cookieToBeSaved);
                });


            if (cookiesForSSO.Count > 0)
            {
                // Only one key is ever added here, so Add cannot meet a duplicate.
                cookiesForIDP.Add(message.URL, cookiesForSSO);
                idpCookieTransporter.SetWebViewCookies(cookiesForIDP);
            }
        }

        public SSOIdentityProvidersCookies GetIDPCookiesFromClient(HashSet<string> idpDomains)
        {
            List<string> queryDomains = idpDomains.Select(x => "https://" + x).ToList();
            var idpCookies = this.GetCookieTransporter().GetWebViewCookies(queryDomains);
            var cookiesForIDP = new Dictionary<String, List<SerializableCookie>>();

            foreach (KeyValuePair<string, List<Dazzle.BaseClassLibrary.Net.Cookie>> idp in idpCookies)
            {
                List<SerializableCookie> cookiesForSSO = new List<SerializableCookie>();
                idp.Value.ForEach((Dazzle.BaseClassLibrary.Net.Cookie cookie) =>
                {
                    var cookieForBrowserSSO = new SerializableCookie();
                    cookieForBrowserSSO.Domain = cookie.Domain;
                    cookieForBrowserSSO.IsSession = cookie.IsSession;

                    if (!cookie.IsSession)
                    {
                        // ToUniversalTime leaves a Utc-kind value unchanged and shifts Local or
                        // Unspecified values. The cast to long truncates the fraction, so 90.7
                        // seconds becomes 90.
                        cookieForBrowserSSO.ExpirationDate = (long)cookie.Expires.ToUniversalTime().Subtract((new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc))).TotalSeconds;
                    }

                    cookieForBrowserSSO.HttpOnly = cookie.IsHttpOnly;
                    cookieForBrowserSSO.Name = cookie.Name;
                    cookieForBrowserSSO.Path = cookie.Path;
                    cookieForBrowserSSO.SameSite = cookie.SameSite.ToString();
                    cookieForBrowserSSO.Secure = cookie.IsSecure;
                    // Each cookie records the transporter key it was grouped under, which is the
                    // https-prefixed query string.
                    cookieForBrowserSSO.Url = idp.Key;
                    cookieForBrowserSSO.Value = cookie.Value;
                    cookiesForSSO.Add(cookieForBrowserSSO);
                });

                // Identity providers that returned no cookies are left out of the result.
                if (cookiesForSSO.Count > 0)
                {
                    cookiesForIDP.Add(idp.Key, cookiesForSSO);
                }
            }

            return new SSOIdentityProvidersCookies(cookiesForIDP);
        }
        /// <summary>
        /// Wraps the two request values in a JSON object with "authDomain" and "referenceUri" keys,
        /// passes it to the cache lookup chosen by msgId, and replies with the matching
        /// Set...ToBrowser Id. An unknown Id, or an exception, is logged and no reply is sent.
        /// </summary>
        public void GetCachedTokenFromAML(string auth, string refUri, BrowserMessageId msgId)
        {
            try
            {
                string AuthCachedToken = null;

                string message = JsonConvert.SerializeObject(new Dictionary<string, string>()
                    {
                        { "authDomain", auth },
                        { "referenceUri", refUri},
                    });
                if (msgId == BrowserMessageId.GetCachedPrimaryTokenFromGALRIZO)
                {
                    AuthCachedToken = AuthmanLiteController.GetInstance().getCachedPrimaryTokenEntry(message, null);
                    this.SendTokenDispatcher(BrowserMessageId.SetCachedPrimaryTokenToBrowser, AuthCachedToken);
                }
                else if (msgId == BrowserMessageId.GetCachedOIDCTokenFromGALRIZO)
                {
                    AuthCachedToken = AuthmanLiteController.GetInstance().getCachedOIDCTokensEntry(message, null);
                    this.SendTokenDispatcher(BrowserMessageId.SetCachedOIDCTokenToBrowser, AuthCachedToken);
                }
                else
                {
                    Tracer.AML.Error("Unknown msg Id for token request");
                }
            }
            catch (Exception e)
            {
                Tracer.AML.Error("Error while getting Cached Primary token from aml" + e.Message);
            }
        }
        /// <summary>
        /// Ids other than the two store requests fall through silently. Exceptions from the store
        /// calls are logged with their message only.
        /// </summary>
        public void StoreCachedTokenToAML(string token, BrowserMessageId msgId)
        {
            try
            {
                if (msgId == BrowserMessageId.SetStorePrimaryTokenToGALRIZO)
                {
                    AuthmanLiteController.GetInstance().StorePrimaryTokenInAML(token, null);
                }
                else if (msgId == BrowserMessageId.SetStoreOIDCTokenToGALRIZO)
                {
                    AuthmanLiteController.GetInstance().StoreOIDCTokenInAML(token, null);
                }
            }
            catch (Exception e)
            {
                Tracer.AML.Error("Error while storing token to aml from browser" + e.Message);
            }
        }
        /// <summary>
        /// Process message sent over from browser. It reads the id sent in message ,
        /// deserializes into respective message type and dispatches to appropriate function to process message.
        /// </summary>
        /// <param name="messageInBytes"></param>
        public void ProcessMessage(byte[] messageInBytes)
        {
            // A failure anywhere below is logged here, including bad JSON, a missing field in a
            // typed message and an unassigned delegate. The browser gets no error reply.
            try
            {
                // A null byte array throws at this point and is caught below.
                string requestString = Encoding.UTF8.GetString(messageInBytes);
                Tracer.Launch.Trace("Message Received from browser, length {0}", requestString.Length);
                // This first pass reads only the Id. Each case then deserializes the same text
                // again into its own message type so the extra fields are filled in.
                var browserMessage = JsonConvert.DeserializeObject<BrowserMessage>(requestString);
                // If the JSON text is the literal null, browserMessage is null and reading Id
                // throws, which the catch logs.
                switch (browserMessage.Id)
                {
                    case BrowserMessageId.GetNGSCookie:
                        GetNGSCookieMessage ngsCookieMessage = JsonConvert.DeserializeObject<GetNGSCookieMessage>(requestString);
                        ProcessCookieRequest(ngsCookieMessage);
                        break;
                    case BrowserMessageId.SendIDPCookiesToClient:
                        SendIDPCookiesToClientMessage IDPCookieJarMessage = JsonConvert.DeserializeObject<SendIDPCookiesToClientMessage>(requestString);
                        SetIDPCookies(IDPCookieJarMessage);
                        break;
                    case BrowserMessageId.BrowserHelloResponse:
                    case BrowserMessageId.PreInitDataFromBrowser:
                        // Both handshake Ids share one handler, which gets the raw text to parse
                        // itself.
                        this.HandshakeHandler(browserMessage.Id, requestString);
                        break;
                    case BrowserMessageId.StartAppProtectionService:
                        StartAppProtectionServiceMessage startAppPSrvcMsg = JsonConvert.DeserializeObject<StartAppProtectionServiceMessage>(requestString);
                        StartAppPService(startAppPSrvcMsg);
                        break;
                    case BrowserMessageId.GetCachedPrimaryTokenFromGALRIZO:
                        GetCachedPrimaryTokenMessage getPrimaryTokenMessage = JsonConvert.DeserializeObject<GetCachedPrimaryTokenMessage>(requestString);
                        // If the typed message lacks PrimaryTokenReqData, this dereference throws
                        // and the catch logs it.
                        GetCachedTokenFromAML(getPrimaryTokenMessage.PrimaryTokenReqData.Authdomain, getPrimaryTokenMessage.PrimaryTokenReqData.ReferenceUri, BrowserMessageId.GetCachedPrimaryTokenFromGALRIZO);
                        break;
                    case BrowserMessageId.GetCachedOIDCTokenFromGALRIZO:
                        GetCachedOIDCTokenMessage getOIDCTokenMessage = JsonConvert.DeserializeObject<GetCachedOIDCTokenMessage>(requestString);
                        GetCachedTokenFromAML(getOIDCTokenMessage.OidcTokenReqData.Authdomain, getOIDCTokenMessage.OidcTokenReqData.ReferenceUri, BrowserMessageId.GetCachedOIDCTokenFromGALRIZO);
                        break;
                    case BrowserMessageId.SetStorePrimaryTokenToGALRIZO:
                        SetStorePrimaryTokenToGALRIZOMessage storePrimaryTokenMessage = JsonConvert.DeserializeObject<SetStorePrimaryTokenToGALRIZOMessage>(requestString);
                        StoreCachedTokenToAML(storePrimaryTokenMessage.PrimaryToken, BrowserMessageId.SetStorePrimaryTokenToGALRIZO);
                        break;
                    case BrowserMessageId.SetStoreOIDCTokenToGALRIZO:
                        SetStoreOIDCTokenToGALRIZOMessage storeOIDCTokenMessage = (JsonConvert.DeserializeObject<SetStoreOIDCTokenToGALRIZOMessage>(requestString));
                        StoreCachedTokenToAML(storeOIDCTokenMessage.OIDCToken, BrowserMessageId.SetStoreOIDCTokenToGALRIZO);
                        break;
                    case BrowserMessageId.GetReachability:
                        GetReachabilityMessage getReachabilityMessage = JsonConvert.DeserializeObject<GetReachabilityMessage>(requestString);
                        SendReachabilityInfo(getReachabilityMessage);
                        break;
                    default:
                        Tracer.Launch.Error("OnMessageReceived. Received unknown message ID {0}", browserMessage.Id);
                        // Returning here has the same effect as break, because nothing follows the
                        // switch.
                        return;
                }
            }
            catch (Exception ex)
            {
                Tracer.Launch.Error(ex, "OnMessageReceived Exception occurred");
            }
        }

        /// <summary>
        /// The status is computed for the requested store URL and sent through CtxBrowserHelper
        /// rather than through a dispatcher property.
        /// </summary>
        public void SendReachabilityInfo(GetReachabilityMessage message)
        {
            string url = message.StoreUrl;

            var reachabilityStatus = CtxBrowserHelper.GetReachabilityStatusForStore(url);
            Tracer.Misc.Trace("Reachability Info for store: {0} is: {1}", url, reachabilityStatus);
            CtxBrowserHelper.SendStoreReachabilityStatus(reachabilityStatus);
        }

        public void StartAppPService(StartAppProtectionServiceMessage message)
        {
            // A return value of 0 from StartAppProtectionSrv counts as running, and any other
            // value is reported as not running. The message argument is not read.
            bool isAppProtectionServiceRunning = (AppProtectionHelper.StartAppProtectionSrv() == 0);
            Tracer.Misc.Trace("Is AppProtection running {0}", isAppProtectionServiceRunning);
            CtxBrowserHelper.SendAppPRunningStatus(isAppProtectionServiceRunning);
        }
    }
}
