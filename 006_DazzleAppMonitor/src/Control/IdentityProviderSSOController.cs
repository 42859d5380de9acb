/*
 * Connects identity-provider login completion to the browser helper. Construction gives the auth
 * web view to a cookie transporter, subscribes the helper's cookie handler to AuthCookieChanged,
 * and registers for the shared "LoginFinished" event. When that event fires, AuthCookieChanged is
 * raised only if workspace browser SSO is enabled.
 */
using System;
using Dazzle.Browsers;
using Dazzle.BrowserLauncher;
using Dazzle.Logger;

namespace Dazzle.AppMonitor.Control
{
    internal class IdentityProviderSSOController
    {
        public const string LoginFinished = "LoginFinished";
        public event EventHandler AuthCookieChanged;

        private void Initialize(IGalretiaWebBrowser authWebView)
        {
            CtxBrowserHelper.SetCookieTransporter(new BrowserLauncherHelper.CookieTransporter(authWebView));
            this.AuthCookieChanged += new EventHandler(CtxBrowserHelper.OnIDPCookieChanged);
            Shared.EventManager.Register(new System.Collections.Generic.List<string> { LoginFinished }, new EventHandler(OnIDPCookieChanged));
            Tracer.Launch.Trace("IdentityProviderSSOController initialized");
        }

        public IdentityProviderSSOController(IGalretiaWebBrowser authWebView)
        {
            Initialize(authWebView);
        }

        public void OnIDPCookieChanged(object sender, EventArgs args)
        {
            Tracer.Launch.Trace("OnIDPCookieChangedAsync() Login done");
            if (Config.WorkspaceBrowserSSOEnabled)
            {
                // The event is raised with null EventArgs, so handlers must not read the args.
                AuthCookieChanged?.Invoke(this, null);
            }
        }
    }
}
