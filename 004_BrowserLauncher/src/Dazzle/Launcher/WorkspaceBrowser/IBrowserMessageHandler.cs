using System.Collections.Generic;
using Dazzle.Model;
using BrowserLauncherHelper;
using BrowserLauncher.WorkspaceBrowser;

namespace Dazzle.Launcher.WorkspaceBrowser
{
    /// <summary>
    /// Delegate to handle both client and browser hello messages
    /// </summary>
    /// <param name="id">browser-message-id of the message</param>
    /// <param name="message">the messages to be passed on to browser</param>
    /// <returns></returns>
    public delegate bool HandshakeHandler(BrowserMessageId id, string message);

    /// <summary>
    /// Delegate to handle send token message
    /// </summary>
    /// <param name="msgId">browser-message-id of the message</param>
    /// <param name="token">the token to be passed on</param>
    /// <returns></returns>
    public delegate bool SendTokenDispatcher(BrowserMessageId msgId, string token);

    /// <summary>
    /// Delegate used to pass a cookie message on; returns true when dispatch succeeded.
    /// </summary>
    public delegate bool CookieDispatcher(string msg);

    /// <summary>
    /// Contract for a handler of browser messages; the dispatcher and handshake properties are
    /// settable so the owner can wire them before messages arrive.
    /// </summary>
    public interface IBrowserMessageHandler
    {
        #region Members
        /// <summary>
        /// boolean to denote if browser is initialized
        /// </summary>
        bool Initialized { get; set; }

        /// <summary>
        /// the current app state
        /// </summary>
        IGlobalState State { get; set; }

        /// <summary>
        /// Set this before processing cookie messages, since a null delegate cannot be invoked.
        /// </summary>
        CookieDispatcher CookieDispatcher { get; set; }

        /// <summary>
        /// Handles both client and browser hello messages, keyed by message id.
        /// </summary>
        HandshakeHandler HandshakeHandler { get; set; }

        /// <summary>
        /// The token dispatchers for Primary and OpenID tokens
        /// </summary>
        SendTokenDispatcher SendTokenDispatcher { get; set; }

        #endregion

        #region Methods
        /// <summary>
        /// set the cookie transporter
        /// </summary>
        /// <param name="cookieTransporter">IDP cookie transporter <see cref="BrowserLauncherHelper.IIDPCookieTransporter"/> </param>
        void SetCookieTransporter(BrowserLauncherHelper.IIDPCookieTransporter cookieTransporter);

        /// <summary>
        /// gets the cookie transporter
        /// </summary>
        /// <returns></returns>
        IIDPCookieTransporter GetCookieTransporter();
        /// <summary>
        /// Returns cookies the client holds for the given identity provider domains.
        /// </summary>
        SSOIdentityProvidersCookies GetIDPCookiesFromClient(HashSet<string> idpDomains);
        /// <summary>
        /// Called to process the messages received from the browser
        /// </summary>
        /// <param name="messageInBytes">reveiced message in bytes</param>
        void ProcessMessage(byte[] messageInBytes);

        /// <summary>
        /// Start the App Protection Service if required
        /// </summary>
        /// <param name="message">app p message in json format</param>
        void StartAppPService(StartAppProtectionServiceMessage message);

        /// <summary>
        /// method to send store reachability information to browser.
        /// </summary>
        /// <param name="message"></param>
        void SendReachabilityInfo(GetReachabilityMessage message);

        #endregion
    }

}
