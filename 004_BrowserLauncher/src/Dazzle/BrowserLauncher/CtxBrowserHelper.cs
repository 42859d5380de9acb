/*
 * Drives the client's link to the workspace browser through one shared BrowserMessageHandler and
 * one WorkspaceBrowserManager, both created when the class is first used. Connect starts or
 * attaches to the browser. On a fresh connection it clears the handshake flag and sends a client
 * hello, and the handler later calls OnHandshake with the browser's hello and then its pre-init
 * data. Session data and URLs go through SendAfterHandshake, which queues them under
 * _handshakeLock until OnHandshake marks the handshake done and flushes the queue in order. Other
 * messages go straight to Send, which drops them when the browser is not running.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using BrowserLauncher.WorkspaceBrowser;
using BrowserLauncherHelper;
using Dazzle.BaseClassLibrary.Shims;
using Dazzle.Launcher.WorkspaceBrowser;
using Dazzle.Logger;
using Dazzle.Model;
using Newtonsoft.Json;

namespace Dazzle.BrowserLauncher
{
    /// <summary>
    /// The client's side of the workspace browser: starts it or connects to it, says hello, sends
    /// the store's session data and the URLs to open, and answers what the browser asks.
    /// Messages for a store wait until the handshake (client hello, browser hello, pre-init data)
    /// is done.
    /// </summary>
    public static class CtxBrowserHelper
    {
        /// <summary>
        /// NGS cookie endpoint of a cloud store, from its auth domain and customer id.
        /// </summary>
        private const string NgsCookieEndPointFormat = "https://{0}/{1}/ngs/cookie";

        /// <summary>
        /// Must stay above _manager: static initializers run in textual order, and CreateManager
        /// sets this handler's callbacks, so a null handler there would throw.
        /// </summary>
        private static readonly BrowserMessageHandler _handler = new BrowserMessageHandler();

        private static readonly WorkspaceBrowserManager _manager = CreateManager();

        /// <summary>
        /// Guards _handshakeDone and _pendingMessages together, so a message is either queued
        /// before the flush or sent after it, and none is left behind between the check and the
        /// flush.
        /// </summary>
        private static readonly object _handshakeLock = new object();

        /// <summary>
        /// Messages waiting for the handshake, kept in the order they were queued; cleared after
        /// each flush.
        /// </summary>
        private static readonly List<BrowserMessage> _pendingMessages = new List<BrowserMessage>();

        /// <summary>
        /// Starts false, so anything sent through SendAfterHandshake before any connection is
        /// queued.
        /// </summary>
        private static bool _handshakeDone;

        /// <summary>
        /// The callbacks are set before the factory receives the handler.
        /// </summary>
        private static WorkspaceBrowserManager CreateManager()
        {
            // Cookies the handler dispatches go out at once through Send, without waiting for the
            // handshake.
            _handler.CookieDispatcher = cookie => Send(new SendNGSCookieMessage { NGSCookie = cookie });
            _handler.HandshakeHandler = OnHandshake;
            _handler.SendTokenDispatcher = SendToken;
            return BrowserManagerFactory.CreateInstance(_handler);
        }

        #region Launch

        /// <summary>
        /// Opens a web or SaaS resource in the workspace browser, starting it if needed; without a
        /// configured workspace browser the system browser opens it.
        /// </summary>
        public static LaunchStatus LaunchWithBrowser(IProvider provider, IGlobalState state, string id, IResource resource, string url,
            IEnumerable<string> headers, string authDomain, string ngsCookie, string transactionId)
        {
            Tracer.Launch.Trace("LaunchWithBrowser resource {0} with TransactionId: {1}", id, transactionId);
            // Without an installed workspace browser the URL goes to the system browser, and the
            // status tells the caller which browser opened it.
            if (!_manager.BrowserInstalled())
            {
                return OpenInSystemBrowser(url) ? LaunchStatus.LaunchedWithDefaultSystemBrowser : LaunchStatus.Failure;
            }
            // A failed start or connection ends the launch before anything is queued.
            if (!Connect(state, true))
            {
                return LaunchStatus.Failure;
            }
            // Both messages are passed in one call, initialize first, so the browser gets the
            // session data before the URL it should open.
            SendAfterHandshake(BuildInitializeMessage(provider, authDomain, ngsCookie, transactionId, LaunchModeType.GALRIZO),
                new LaunchMessage { Url = url, AppName = resource?.FriendlyName, TransactionId = transactionId });
            return LaunchStatus.LaunchedWithEnterpriseBrowser;
        }

        public static LaunchStatus LaunchBrowserInStandaloneMode()
        {
            return _manager.LaunchBrowserInStandaloneMode();
        }

        /// <summary>
        /// Connects to a browser the user started and gives it the active store's session data.
        /// </summary>
        public static void IPCForStandAloneBrowserLaunch(IProvider provider, IGlobalState state, string authDomain, string customerId)
        {
            if (!Connect(state, false))
            {
                Tracer.Launch.Trace("StandAloneBrowser : no browser to connect to");
                return;
            }
            // A cookie is fetched only when IsCloudAccount returns true and both the auth domain
            // and the customer id are non-empty; otherwise the initialize message carries a null
            // cookie.
            string ngsCookie = provider.IsCloudAccount() == true && !string.IsNullOrEmpty(authDomain) && !string.IsNullOrEmpty(customerId)
                ? GetNgsCookieFromEndPoints(provider, false, authDomain, customerId) : null;
            // A new GUID is used as the transaction id because no resource launch supplies one.
            SendAfterHandshake(BuildInitializeMessage(provider, authDomain, ngsCookie, Guid.NewGuid().ToString(), LaunchModeType.Standalone));
        }

        /// <summary>
        /// Starts the browser (on a resource launch) or connects to a running one.
        /// </summary>
        public static bool WorkspaceBrowserInitialize(IGlobalState state, bool isResourceLaunch)
        {
            return Connect(state, isResourceLaunch);
        }

        public static bool IsBrowserRunning()
        {
            return _manager.IsBrowserRunning();
        }

        public static void ExitBrowser()
        {
            // Initialize(false), as on a connect without a resource launch, so the exit message
            // goes out only when a connection succeeds; it bypasses the handshake queue.
            if (_manager.Initialize(false))
            {
                Send(new ExitMessage { Reason = "logoff" });
            }
        }

        public static bool IsCEBEnabledForOnPrem()
        {
            return Config.SPAOnPremWithCEBEnabled && _manager.BrowserInstalled();
        }

        #endregion

        #region Cookies

        public static void SetCookieTransporter(IIDPCookieTransporter cookieTransporter)
        {
            _handler.SetCookieTransporter(cookieTransporter);
        }

        /// <summary>
        /// After a sign-in, sends the identity providers' cookies to a connected browser.
        /// </summary>
        public static void OnIDPCookieChanged(object sender, EventArgs args)
        {
            // Builds a case-insensitive set of every known provider's IdP domains, so the same
            // domain in different letter case counts once; a missing state, provider list or
            // domain list adds nothing.
            var idpDomains = new HashSet<string>((_handler.State?.Providers ?? Enumerable.Empty<IProvider>())
                .SelectMany(provider => provider.GetIdpDomains() ?? Enumerable.Empty<string>()), StringComparer.InvariantCultureIgnoreCase);
            // Cookies are sent only when there is at least one domain, a transporter was set
            // through SetCookieTransporter, and the browser is running.
            if (idpDomains.Count > 0 && _handler.GetCookieTransporter() != null && _manager.BrowserRunning())
            {
                Send(new SendIDPCookiesToBrowserMessage(_handler.GetIDPCookiesFromClient(idpDomains)));
            }
        }

        public static string GetNgsCookieFromEndPoints(IProvider provider, bool allowCredUi, string authUrl, string customerId)
        {
            return provider.GetNgsCookieFromEndPoints(allowCredUi, string.Format(NgsCookieEndPointFormat, authUrl, customerId));
        }

        /// <summary>
        /// An on-premises store's NGS cookie comes from its gateway's logon point.
        /// </summary>
        public static string GetNGSCookieForOnPremStore(string logonPoint, IProvider provider)
        {
            // An empty logon point gives null without calling the provider; this path passes true
            // for allowCredUi, while the standalone path passes false.
            return string.IsNullOrEmpty(logonPoint) ? null : provider.GetNgsCookieFromEndPoints(true, logonPoint);
        }

        #endregion

        #region Reachability and App Protection

        /// <summary>
        /// Inside or outside the store's network, from where the store was last located.
        /// </summary>
        public static StoreReachability GetReachabilityStatusForStore(string storeUrl)
        {
            // Matches the store by config URL, ignoring case; location is passed by ref and keeps
            // its starting 0 when no provider matches.
            IProvider provider = _handler.State?.Providers.FirstOrDefault(p => string.Equals(p.ConfigURL, storeUrl, StringComparison.OrdinalIgnoreCase));
            // The receiver locates each of its stores, as for the launcher's VPN hint.
            uint location = 0;
            if (provider != null)
            {
                AppReceiver.GetNetworkLocationForStore(provider.ConfigURL, ref location);
            }
            // LOCAL and HOMEBASE count as inside the network, WAN and REMOTE as outside, and any
            // other value gives Unknown.
            switch ((NetworkLocation)location)
            {
                case NetworkLocation.LOCAL:
                case NetworkLocation.HOMEBASE:
                    return StoreReachability.Internal;
                case NetworkLocation.WAN:
                case NetworkLocation.REMOTE:
                    return StoreReachability.External;
                default:
                    return StoreReachability.Unknown;
            }
        }

        public static void SendStoreReachabilityStatus(StoreReachability reachability)
        {
            Send(new SetReachabilityMessage { ReachabilityMode = reachability });
        }

        public static void SendAppPRunningStatus(bool isRunning)
        {
            Send(new AppPRunningStatusMessage { AppPRunning = isRunning });
        }

        #endregion

        #region Messages

        /// <summary>
        /// Connects to the browser; a new connection starts with the client hello.
        /// </summary>
        private static bool Connect(IGlobalState state, bool isResourceLaunch)
        {
            // The handler gets the state before connecting. Whether the browser was already
            // running is read before Initialize, so only a connection that Initialize itself opens
            // starts a new handshake.
            _manager.InitializeMessageHandler(state);
            bool connected = _manager.BrowserRunning();
            if (!_manager.Initialize(isResourceLaunch))
            {
                return false;
            }
            // A browser that was already running keeps its handshake state. A new one has the flag
            // reset, so later session data waits in the queue, and then the client hello with the
            // launcher's version starts the exchange.
            if (!connected)
            {
                lock (_handshakeLock)
                {
                    _handshakeDone = false;
                }
                Send(new ClientHelloRequestMessage { Version = new ComponentVersion(LauncherVersion.MajorVersion, LauncherVersion.MinorVersion, LauncherVersion.PatchVersion) });
            }
            return true;
        }

        private static bool OnHandshake(BrowserMessageId id, string message)
        {
            // The browser hello is answered by asking for pre-init data; any other id routed here
            // is parsed as the pre-init reply.
            if (id == BrowserMessageId.BrowserHelloResponse)
            {
                ComponentVersion version = JsonConvert.DeserializeObject<BrowserHelloResponseMessage>(message).Version;
                // Null-conditional access lets the trace run even when the browser sends no
                // version.
                Tracer.Launch.Trace("Browser version {0}.{1}.{2}", version?.MajorVersion, version?.MinorVersion, version?.PatchVersion);
                return Send(new GetPreInitDataFromBrowserMessage());
            }
            var preInitData = JsonConvert.DeserializeObject<PreInitDataFromBrowserMessage>(message);
            Tracer.Launch.Trace("Browser supports {0} app config policies", preInitData.AppConfigPolicyNames?.Count ?? 0);
            // Setting the flag and flushing inside one lock stops a concurrent SendAfterHandshake
            // from sending ahead of the queued messages. The queue is cleared even if a Send
            // returns false.
            lock (_handshakeLock)
            {
                _handshakeDone = true;
                _pendingMessages.ForEach(pending => Send(pending));
                _pendingMessages.Clear();
            }
            return true;
        }

        private static void SendAfterHandshake(params BrowserMessage[] messages)
        {
            lock (_handshakeLock)
            {
                // Only the check and the enqueue hold the lock; once the handshake is done,
                // messages are sent directly in the given order.
                if (!_handshakeDone)
                {
                    _pendingMessages.AddRange(messages);
                    return;
                }
            }
            foreach (BrowserMessage message in messages)
            {
                Send(message);
            }
        }

        private static bool SendToken(BrowserMessageId msgId, string token)
        {
            // The primary-token id gets the primary-token message; any other id is sent as an OIDC
            // token.
            return msgId == BrowserMessageId.SetCachedPrimaryTokenToBrowser
                ? Send(new SetCachedPrimaryTokenMessage { PrimaryToken = token })
                : Send(new SetCachedOIDCTokenMessage { OIDCToken = token });
        }

        private static bool Send(BrowserMessage message)
        {
            Tracer.Launch.Trace("Sending message {0} to browser", message.Id);
            // When the browser is not running, && skips both serializing and sending, and false is
            // returned.
            return _manager.BrowserRunning() && _manager.SendMessage(JsonConvert.SerializeObject(message));
        }

        private static InitializeMessage BuildInitializeMessage(IProvider provider, string authDomain, string ngsCookie, string transactionId, LaunchModeType launchMode)
        {
            // Computed once because it sets IsCloudAccount and decides whether an on-prem gateway
            // URL is looked up.
            bool isCloudAccount = provider.IsCloudAccount() == true;
            HashSet<string> idpDomains = provider.GetIdpDomains();
            // IdP cookies are included only when the provider has IdP domains, workspace browser
            // SSO is enabled and a cookie transporter is set; otherwise an empty cookie set is
            // sent. An on-prem store gets its service record's default logon point as gateway URL,
            // and a cloud store gets null. Reachability comes from the store's current network
            // location.
            return new InitializeMessage
            {
                Username = provider.UserName,
                StoreUrl = provider.ConfigURL,
                ServiceRecordId = provider.ServiceRecordId,
                CustomerId = provider.GetProperty(Config.propertyCustomerId),
                ACSConfig = new AccessControlServiceConfig
                {
                    Policyurl = provider.GetNgsPolicyURL()?.ToString(),
                    AuthDomain = authDomain,
                    NGSCookie = ngsCookie,
                    SecurePolicyUrl = provider.GetSecureBrowserPolicyUrl()?.ToString()
                },
                AppProtectionInstalled = !string.IsNullOrEmpty(Config.AppProtectionPath),
                AppProtectionActive = Config.appPSdk.AppPSdkIsAppProtectionRunning(),
                IdentityProvidersToSync = idpDomains?.ToList() ?? new List<string>(),
                identityProvidersCookies = idpDomains != null && Config.WorkspaceBrowserSSOEnabled && _handler.GetCookieTransporter() != null
                    ? _handler.GetIDPCookiesFromClient(idpDomains) : new SSOIdentityProvidersCookies(),
                LaunchMode = launchMode,
                LdFlags = new LdFlags
                {
                    PolicyDocVerificationEnabled = Config.PolicyDocVerificationEnabled,
                    MakeWorkBrowserEnabled = Config.MakeWorkBrowserEnabled,
                    SPAOnPremWithCEBEnabled = Config.SPAOnPremWithCEBEnabled
                },
                TransactionId = transactionId,
                IsCloudAccount = isCloudAccount,
                OnPremGatewayUrl = isCloudAccount ? null : ConfigUtils.GetDefaultLogonPointBySrIdFromRegistry(provider.ServiceRecordId),
                ReachabilityMode = GetReachabilityStatusForStore(provider.ConfigURL)
            };
        }

        private static bool OpenInSystemBrowser(string url)
        {
            try
            {
                // UseShellExecute true lets the shell open the URL with its default handler; a
                // failure is logged and returned as false, which LaunchWithBrowser turns into
                // Failure.
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
                return true;
            }
            catch (Exception ex)
            {
                Tracer.Launch.Error(ex, "Could not open {0} in the system browser", url);
                return false;
            }
        }

        #endregion
    }
}
