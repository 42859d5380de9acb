/*
 * Bridges a hosted web UI and the native client. Script calls the public methods here by name, and
 * each method works through the Controller, the WebControl, background queues or pool tasks.
 * Results go back through InvokeScript, which posts a named script callback, usually carrying the
 * caller's callback id, onto the WPF dispatcher. Slow work runs off the UI thread: resource
 * resolution, local-app discovery, PNA requests and image recoloring. Dialogs and launch
 * bookkeeping return to the dispatcher. Native events flow the other way through the invoke_*
 * helpers, the event bus and push notifications, and shared state includes the refreshing flag, a
 * pending goOnline callback id, the canLogoff flag and a static list of launchable local-app
 * paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Web;
using System.Windows;
using System.Diagnostics;
using System.Windows.Forms;
using Dazzle.AppMonitor.Control;
using Dazzle.Model;
using System.ComponentModel;
using Dazzle.BaseClassLibrary;
using Dazzle.BaseClassLibrary.Registry;
using Dazzle.BaseClassLibrary.Utility;
using Dazzle.BaseClassLibrary.Net;
using Dazzle.Logger;
using Dazzle.Browsers;
using Dazzle.DeliveryServicesClient;
using Dazzle.ResourceProvider;
using Dazzle.Install;
using Dazzle.PNAgent;
using Dazzle.AppMonitor.WpfUi.WpfUtils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections;
using System.Diagnostics.Eventing.Reader;
using System.Globalization;
using System.Threading;
using System.Windows.Interop;
using System.Windows.Threading;
using CustomMsgBox = Dazzle.CustomMessageBox;
using System.Threading.Tasks;
using System.Drawing;
using Dazzle.BaseClassLibrary.Analytics;
using Analytics;
using Dazzle.BaseClassLibrary.Utility;
using Microsoft.Win32;
using Dazzle.BrowserLauncher;
using Dazzle.AppMonitor.WpfUi.Windows.ResourceMessageBox;
using Dazzle.AppMonitor.WpfUi.Windows;
using System.Security.Principal;
using System.Collections.ObjectModel;
namespace Dazzle.AppMonitor.WpfUi.Web
{
    /// <summary>
    /// ComVisible with an AutoDual class interface exposes every public method to COM late-bound
    /// callers by name, which is how the web UI reaches the lowercase methods below. Renaming a
    /// public method or changing its parameters changes the script-facing contract, and
    /// sync_getCapabilities lists the names the web UI may use.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class ScriptHost : IWebUICallbacks
    {
        /// <summary>
        /// The hosting web control. Most methods read store details, the offline cache, the owner
        /// window for dialogs and refresh bookkeeping from it, so script calls rely on it being
        /// set.
        /// </summary>
        protected WebControl web;
        /// <summary>
        /// Outgoing channel to script. InvokeScript is the only caller here, and openWindow also
        /// hands it to WpfHelper so opened windows can reply.
        /// </summary>
        protected Dazzle.Browsers.ICallsToJavascript callsToJs;
        protected readonly IScriptHostRegistryConfig scriptHostRegistryConfig;
        protected readonly LocalAppHelper localAppHelper;

        /// <summary>
        /// Used in both directions: dispatchEventToNative forwards web events to native code, and
        /// CreateEventAndDispatchToWeb sends native events to the web UI.
        /// </summary>
        protected EventBus eventBus;

        /// <summary>
        /// Process-wide toast handler instance. The constructor attaches IWSMessageHandler to its
        /// bridge event so push messages become web UI events.
        /// </summary>
        private PushNotificationController.IWSToastHandler handler;

        private const int DEFAULT_DIMENSION = 500;

        /// <summary>
        /// Name of the script callback shared by every reply of launchLocalApp, whether the outcome
        /// is success, error or a missing file.
        /// </summary>
        private const string LaunchLocalAppAction = "ctxs_launchLocalApp_complete";

        /// <summary>
        /// Static, so the lowercase list of allowed paths is shared by every host instance.
        /// getLocalApps replaces it after each discovery, and launchLocalApp fills it lazily while
        /// it is still null. A path not in this list is never launched.
        /// </summary>
        private static IEnumerable<string> LocalAppPathList = null;

        /// <summary>
        /// Launch preference written into the connection-lease metadata of a resource rebuilt from
        /// launch parameters.
        /// </summary>
        private const string LAUNCH_MODE_CL_ONLY = "LeaseOnly";

        /// <summary>
        /// Set by canLogoff and consumed by the next attemptLogoff. That call then clears jobs and
        /// tokens directly instead of running the legacy logoff, so the order canLogoff then
        /// attemptLogoff is what selects the direct path.
        /// </summary>
        private bool canLogOffInvoked;

        protected readonly CtxAnalytics ctxAnalytics;


        /// <summary>
        /// True while a web UI refresh is running. It is set by noteRefreshStart and
        /// invoke_Refresh, and cleared by noteRefreshDone, or by InvokeScript when posting
        /// ctxs_async_refresh throws. invoke_Refresh will not start a second refresh while it is
        /// set, and getInstalledApps starts a native refresh only while it is set.
        /// </summary>
        public bool refreshing { get; set; }

        /// <summary>
        /// Callback id of a goOnline request on a cloud account that did not succeed at once.
        /// goOnlineComplete answers it later and clears it, so only one pending request is
        /// remembered and a newer one overwrites it.
        /// </summary>
        private string goOnlineCallbackId = "";


        /// <summary>
        /// Builds a default registry config when none is passed and subscribes to the toast
        /// handler's bridge event. It then assigns the Controller's native and inactivity logoff
        /// requests to this instance's invoke methods. Plain assignment replaces any earlier
        /// handler, so the most recently constructed host receives those requests.
        /// </summary>
        public ScriptHost(WebControl web, Dazzle.Browsers.ICallsToJavascript callsToJavascript, EventBus evBus, IScriptHostRegistryConfig scriptHostRegistryConfig = null)
        {
            // NOTE - web might be null if we're running unit tests!!!
            this.web = web;
            this.callsToJs = callsToJavascript;
            this.scriptHostRegistryConfig = scriptHostRegistryConfig ?? new ScriptHostRegistryConfig();
            // The helper is built from the same config object, so discovery toggles and app lists
            // read the same registry settings.
            localAppHelper = new LocalAppHelper(this.scriptHostRegistryConfig);
            this.eventBus = evBus;
            
            this.handler = PushNotificationController.IWSToastHandler.Instance;
            this.handler.IWSMessageHandlerBridge += IWSMessageHandler;

            Controller.RequestNativeLogoff = invoke_RequestNativeLogoff;
            Controller.RequestInactivityLogoff = invoke_RequestInactivityLogoff;

            ctxAnalytics = CtxAnalytics.GetAnalytics();
        }
        /// <summary>
        /// Turns a push notification into a web UI event. With no action URL the feed card's
        /// details are shown; otherwise the card's action is executed with that URL. Exceptions are
        /// logged and swallowed, so the push handler never sees them.
        /// </summary>
        private void IWSMessageHandler(object sender, PushNotificationController.PushNotificationArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(e.ActionUrl))
                {
                    Iws_show_feedCard_details(e.FeedId.ToString().Trim());
                    Tracer.Web.Trace("Message Received via IWS" + e.FeedId.ToString().Trim());
                }
                else
                {
                    Iws_invoke_action(e.FeedId.ToString().Trim(), e.ActionUrl.ToString());
                    Tracer.Web.Trace("Message Received via IWS" + e.FeedId.ToString().Trim() + " ," + e.ActionUrl.ToString());
                }
            }
            catch (Exception ex)
            {
                Tracer.Web.Trace("Exception occur while handling the exception " + ex.ToString() + " ");
            }
        }
        /// ////////////////////////////////////////////////////////////////////////////////
        // Methods Webjs can call
        /// ////////////////////////////////////////////////////////////////////////////////

        #region Methods Webjs can call

        public void ready()
        {
            // The web UI is marked in sync with the native refresh before pageReady runs, so
            // anything pageReady triggers already sees the synced state.
            Tracer.Web.Trace("ScriptHost.ready");
            web.NoteWebUIInSyncWithNativeRefresh();
            web.pageReady();
        }

        public void loading()
        {
            // Only a trace block is recorded; the call has no other effect.
            using (Tracer.Web.Block("ScriptHost.loading"))
            {
	
            }
        }

        // Takes a string callback method as the first parameter
        public void getStoreDetails(string callbackid)
        {
            // Each secondary store is reported through its own
            // ctxs_getStoreDetails_addSecondaryStore call. The sequence ends with
            // ctxs_getStoreDetails_complete carrying the callback id, which marks the end of the
            // list. Sub-providers that are neither PNAgent clients nor current Delivery Services
            // providers are skipped.
            using (Tracer.Web.Block("ScriptHost.getStoreDetails"))
            {
                // build the list of secondary/additional stores first
                foreach (var p in web.ListSubProviders())
                {
                    string id = p.ID;
                    string url;
                    string type;

                    if (p is Dazzle.PNAgent.PNAgentClient) // PNAgent site
                    {
                        url = p.ConfigURL;
                        int x = url.LastIndexOf('/');
                        url = url.Substring(0, x);
                        type = "PNA";
                    }
                    else if ((p is Provider) && (p.StoreType == StoreType.DeliveryServicesCurrent))
                    {
                        type = "DS";
                        url = p.GetStoreURL().ToString();
                    }
                    else
                    {
                        continue;
                    }
                    
                    // The trailing true is sent for every secondary store reported here.
                    InvokeScript("ctxs_getStoreDetails_addSecondaryStore", new object[] { id, url, type, true });
                }

                // send the primary store additional information in the final taillored callback
                string mainurl = web.Provider.GetStoreURL().ToString();
                int idx = mainurl.LastIndexOf('/');
                if (idx != -1)
                {
                    mainurl = mainurl.Substring(0, idx + 1);
                }

                // Tells the web UI whether it already matches the native refresh. It is true
                // unless the web control reports being out of sync.
                bool refresh = !web.WebUIIsOutOfSyncWithNativeRefresh();

                InvokeScript("ctxs_getStoreDetails_complete", new object[] { callbackid, web.Provider.ID, mainurl, refresh});
            }
        }

        /// <summary>
        /// Returns a JSON object whose accounts array holds every enabled provider, with its
        /// friendly name as displayName and its ID as actionId. Only the current provider gets an
        /// enabled entry. The actionId is the value sendAction later receives to switch accounts.
        /// </summary>
        public string getAccounts()
        {
            using (Tracer.Web.Block("ScriptHost.getAccounts"))
            {
                var providers = Controller.State.Providers.Where(x => x.Enabled);
                IList<string> accountList = new List<string>();
                foreach (var p in providers)
                {
                    accountList.Add(JSONHelper.JO(null,
                       JSONHelper.JS("displayName", p.FriendlyName, true),
                       JSONHelper.JS("actionId", p.ID, true),
                       ((Controller.State.CurrentProvider == p)) ? JSONHelper.JS("enabled", "true", true) : null
                    ));
                }
                return JSONHelper.JO(null, 
                    JSONHelper.JA("accounts",accountList)                   
                );  
            }
        }

        public void showAccounts()
        {
            // The store manager is opened through BeginInvoke on the web control's dispatcher, so
            // this call returns before the window appears.
            Tracer.UI.Trace($"{DateTime.UtcNow.ToString("HH:mm:ss:fff")}: MenuAccounts_Click");
            using (Tracer.Web.Block("ScriptHost.showAccounts"))
            {
                web.Dispatcher.BeginInvoke(
                    new Action(() => { web.WpfAppPickerWindow.ManageStores(null, null); }));
            }
        }

        /// <summary>
        /// The action is either the literal allAccounts, which clears the provider selection, or a
        /// provider ID taken from getAccounts' actionId. An unknown ID is only traced.
        /// </summary>
        public void sendAction(string action)
        {
            using (Tracer.Web.Block("ScriptHost.sendAction"))
            {
                if (string.Compare(action, "allAccounts") == 0)
                {
                    Tracer.UI.Trace($"{DateTime.UtcNow.ToString("HH:mm:ss:fff")}: MenuAllAccounts_Click");
                    Controller.ChangeProvider(null);
                }
                else     // Use provider Id to switch
                {
                    IProvider provider = Controller.State.GetProviderById(action);

                    if (provider != null)
                    {
                        // A provider whose customer id equals the dummy value is reported as
                        // unavailable and is not switched to.
                        if (provider.GetProperty(Config.propertyCustomerId) == Config.dummyCustomerId)
                        {
                            System.Windows.MessageBox.Show(AMResource.StoreIsNotAvailable, AMResource.StartMenuShortcutName, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            return;
                        }
                        // While the browser is running, the switch continues only if the user
                        // answers OK. Any other answer aborts it; on OK the browser is closed
                        // before the provider changes.
                        if (CtxBrowserHelper.IsBrowserRunning())
                        {
                            var result = CustomMessageBox.MessageBoxProvider.Show(
                                string.Format(AMResource.BrowserCloseOnSwitchWarningTitle, provider.FriendlyName),
                                AMResource.BrowserCloseOnSwitchWarningMessage,
                                MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
                            if (result != MessageBoxResult.OK)
                            {
                                return;
                            }
                            CtxBrowserHelper.ExitBrowser();
                        }
                        Tracer.UI.Trace($"{DateTime.UtcNow.ToString("HH:mm:ss:fff")}: MenuSwitchStore_Click");
                        Controller.ChangeProvider(provider);
                    }
                    else
                    {
                        Tracer.Web.Trace("Error while switching to provider whose ID is : {0}", action);
                    }
                }
            }
        }

        /// <summary>
        /// Asks on a pool thread whether active sessions may be logged off, prompting the user and
        /// using a fresh GUID as the call id. Jobs and auth tokens are cleared only when the answer
        /// is true. Nothing is sent back to the web UI.
        /// </summary>
        public void logOff() //called from webui
        {
            Tracer.UI.Trace($"{DateTime.UtcNow.ToString("HH:mm:ss:fff")}: Logout_Start");
            using (Tracer.Web.Block("logoff callback from webUI"))
            {
                Task.Run(() => Controller.CanLogOffActiveSessions(true, Guid.NewGuid().ToString())).ContinueWith(task =>
                {
                    if (task.IsCompleted && task.Result)
                    {
                        Controller.ClearJobsAndAuthTokens();
                    }
                });
            }
        }

        /// <summary>
        /// If canLogoff ran first, its flag is consumed and jobs and tokens are cleared at once,
        /// with no callback. Otherwise the legacy logoff runs, treated as user-initiated when the
        /// parameter text contains userLogoff. Its result reaches script as
        /// ctxs_attemptLogoff_complete.
        /// </summary>
        public void attemptLogoff(string jsonStringifiedParams, string callbackId)
        {
            Tracer.UI.Trace($"{DateTime.UtcNow.ToString("HH:mm:ss:fff")}: AttemptLogout_Start");
            using (Tracer.Web.Block("logoff callback from webUI"))
            {
                if(canLogOffInvoked)
                {
                    canLogOffInvoked = false;
                    Controller.ClearJobsAndAuthTokens();
                }
                else
                {
                    Controller.LegacyLogOff(jsonStringifiedParams.Contains("userLogoff"), callbackId,
                    (id, result) =>
                   {
                       invoke_attemptLogoff_complete(id, result);
                   });
                }
            }
        }
        
        /// <summary>
        /// Answer from the web UI to a ctxs_async_requestLogoff request. After an inactivity
        /// request, a succeeded result clears only the current provider's auth tokens, clears
        /// leases if that logoff was explicit, shows the sign-in page for current Delivery Services
        /// stores and resets the inactivity flag. After any other request, succeeded clears all
        /// jobs and tokens. Any other result is only logged.
        /// </summary>
        public void requestLogoff_complete(string callbackId, string response)
        {
            using (Tracer.Web.Block("RequestLogoff_complete block "))
            {
                // response is a stringified object with properties "result" and "id" where:
                // "result" is a string: "succeeded" | "canceled"
                // "id" is the request logoff call id (we're assuming, for now at least, there's only one at a time)
                var responseResult = JObject.Parse(response)["result"].ToObject<string>();
                if (responseResult == "succeeded")
                {
                    if (web.inactivityLogOffInitiated)
                    {
                        Controller.ClearAuthTokensForProvider(Controller.State.CurrentProvider.ConfigURL);
                        if (web.isInactivityLogoffExplicit)
                        {
                            web.ClearLeasesOnLogout();
                            web.isInactivityLogoffExplicit = false;
                        }

                        if (Controller.State.CurrentProvider != null &&
                            Controller.State.CurrentProvider.StoreType == StoreType.DeliveryServicesCurrent)
                        {
                            web.WpfAppPickerWindow.showSignInToAccessPage();
                        }
                        web.inactivityLogOffInitiated = false;
                    }
                    else
                    {
                        Controller.ClearJobsAndAuthTokens();
                    }
                }
                else
                {
                    Tracer.UI.Error("Logout complete failed");

                }
            }
        }

        /// <summary>
        /// Reason text containing userLogoff turns on the user prompt. The flag is set before the
        /// check starts, so a following attemptLogoff takes the direct clearing path even while the
        /// check is still running. The answer goes out on the dispatcher as
        /// ctxs_canLogoff_complete, with a JSON object whose result is proceed or canceled.
        /// </summary>
        public void canLogoff(string reasonParam, string callbackId)
        {
            using (Tracer.Web.Block("CanLogOff Block"))
            {
                // reason is a string: "userLogoff" or "systemLogoff"
                // callbackId is a string that is a unique id to identify this single method call
                bool prompt = reasonParam.Contains("userLogoff");
                canLogOffInvoked = true;
                using (Tracer.Web.Block("logoff callback from webUI"))
                {
                    Task.Run(() => Controller.CanLogOffActiveSessions(prompt, callbackId)).ContinueWith(task =>
                    {
                        if (task.IsCompleted)
                        {
                            var result = task.Result ? "proceed" : "canceled";
                            Controller.SafeWpfDispatcherInvoke(() =>
                            {
                                var response = JSONHelper.JO(null, JSONHelper.JS("result", result, true)).ToString();
                                InvokeScript("ctxs_canLogoff_complete", new object[] { callbackId, response });
                            });
                        }
                    });
                }
            }
        }


        /// <summary>
        /// Synchronous handshake that returns a JSON string describing the platform, the functions
        /// the web UI may call, client settings and menu preferences. The function list is a fixed
        /// base plus entries gated by connection leasing, by whether the web UI's capability JSON
        /// supports the settings API, and by registry flags. As a side effect it stores in
        /// Config.IsNewLogOffFlowEnabled whether the web UI supports the new logoff flow, so that
        /// flag is current only after this call.
        /// </summary>
        public string sync_getCapabilities(string jsonCapabilties)
        {
            using (Tracer.Web.Block("ScriptHost.getCapabilities Json Capabilities" + jsonCapabilties))
            {
                // assuming that params.apiversion == "1.1" since webui sends 1.1 only currently
                var asName = $"Name={Assembly.GetEntryAssembly().FullName}";

                string hostOffline = "false";
                var asList = asName.Split(',').Select(p => p.Trim()).ToList();

                // collect the bulk of the supported functions
                var functions = new List<string>(new string[] {
                    "sync_getCapabilities",
                    
                    "loading",
                    "ready",            
                    "getStoreDetails",
                    "ajax",
                    "subscribe",
                    "installApp",
                    "launchApp",
                    "launchApp2",
                    "sync_getFileUri",
                    "sync_getUserDisplayName",
                    "sync_setPNASubscriptionStatus",
                    "sync_getPNASubscriptionStatus",
                    "goOnline",
                    "getInstalledApps",
                    "pnaRequest",
                    "writeTraceMessage",
                    "recolorImage",
                    "unsubscribe",
                    "noteRefreshStart",
                    "noteRefreshDone",
                    "sync_getItem",
                    "sync_setItem",
                    "asyncIWSActionCallback",
                    "openWindow",
                    "closeWindow",
                    "focusWindow",
                    "isWindowClosed",
                    "dispatchEventToNative",
                    "dispatchEventToNative2",
                    "getLocalApps",
                    "launchLocalApp",
                    "getLocalAppWhitelist",
                    "setUserPreferences",
                    "attemptLogoff",
                    "canLogoff",
                    "requestLogoff_complete"
                });

                // Online status and lease-based resource launch are advertised only when
                // connection leasing is enabled, matching the getOnlineStatus and launchResource
                // entry points.
                if (Config.ConnectionLeasingEnabled)
                {
                    functions.AddRange(new List<string>(new string[] { "getOnlineStatus", "launchResource" }));
                }

                // update with latest capabilities if webUI supports it
                if (ScriptHostHelper.isWebUISettingsSupported(jsonCapabilties))
                {
                    // A web UI that supports the settings API gets the account and logoff
                    // functions, plus the hardcoded menuPreferences object further down. An older
                    // web UI gets only the settingsMenu pair, and null in the menuPreferences
                    // slot.
                    functions.AddRange(new List<string>(new string[] { "logOff", "showAccounts", "sendAction", "getAccounts" }));
                }
                else //fall back to old storefront settings
                {
                    functions.AddRange(new List<string>(new string[] { "settingsMenu", "settingsMenu2"}));
                }

                // we read launchCEB function from registry until it become WSUI 23.11 capabilties; hence decoupling from release train
                if (Config.IsLaunchCEBFromWSUIEnabled)
                {
                    functions.AddRange(new List<string>(new string[] { "launchObrotroWorkspaceBrowserApp" }));
                }

                // createShortcuts is advertised only for the primary store whose desktop-shortcut
                // setting is true or unset, and only when the registry flag for shortcuts through
                // the web UI is on.
                if(Controller.State.CurrentProvider.isPrimaryStore()
                    && Controller.State.CurrentProvider.Settings.PutShortcutsOnDesktopNullable.GetValueOrDefault(true)
                    && Config.IsDesktopShortcutsViaWSUIEnabled)
                {
                    functions.AddRange(new List<string>(new string[]{ "createShortcuts"}));
                }

                // Each name is passed through JSONHelper.JS so the functions array receives JSON
                // string values rather than raw names.
                for (var i = 0; i < functions.Count; i++)
                {
                    functions[i] = JSONHelper.JS(null, functions[i], true);
                }

                // enableOffline is true only for accounts that are not cloud accounts.
                if (!web.isCloudAccount())
                {
                    hostOffline = "true";
                }

                var preferredLanguages = new List<string>();
                var culture = CultureInfo.CurrentUICulture;
                // Walks from the UI culture up to, but not including, the invariant culture. For
                // example, en-US gives the quoted entries en-US and then en.
                while (culture != CultureInfo.InvariantCulture)
                {
                    preferredLanguages.Add($"\"{culture.Name}\"");
                    culture = culture.Parent;
                }

                // clientAddress is the local IP address chosen for the current provider's config
                // URL. Like the createShortcuts check above, it reads
                // Controller.State.CurrentProvider directly.
                var os = JSONHelper.JO(null,
                    JSONHelper.JS("apiversion", "1.1", true),
                    JSONHelper.JO("platform",
                        JSONHelper.JS("id", "windowsdesktop", true),
                        JSONHelper.JS("appname", ScriptHostHelper.getInfo(asList, "Name", ""), true),
                        JSONHelper.JS("appversion", ScriptHostHelper.getInfo(asList, "Version", ""), true),
                        JSONHelper.JS("appculture", ScriptHostHelper.getInfo(asList, "Culture", ""), true),
                        JSONHelper.JS("appkey", ScriptHostHelper.getInfo(asList, "PublicKeyToken", ""), true),
                        JSONHelper.JS("buildVersion", Config.Version, true) /* for deducing major version number*/,
                        JSONHelper.JS("deviceId", Environment.MachineName, true)  /* for deducing the device id*/
                    ),
                    JSONHelper.JS("enableOffline", hostOffline, false),
                    JSONHelper.JO("localApps", JSONHelper.JV("enableDiscovery", scriptHostRegistryConfig.IsLocalAppDiscoveryToggleOn()),
                    JSONHelper.JV("enableUserManagement", scriptHostRegistryConfig.IsEnableUserManageLocalApps())),
                    JSONHelper.JA("preferredLanguages", preferredLanguages),
                    JSONHelper.JA("functions", functions),
                    JSONHelper.JO("features"),

                    JSONHelper.JO("clientSettings",
                        JSONHelper.JS("clientName", Environment.MachineName, true),
                        JSONHelper.JS("clientAddress",
                        HostIPAddr.GetClientIPAddress(
                    new Uri(Controller.State.CurrentProvider.ConfigURL)), true),
                        JSONHelper.JV("clearAppListOnLogoff", Config.ClearAppListOnLogoff),
                        JSONHelper.JS("clientInfoForSubscriptionUser", Config.ClientInfoForSubscription_User, true),
                        JSONHelper.JS("clientInfoForSubscriptionHost", Config.ClientInfoForSubscription_Host, true),
                        JSONHelper.JV("disableCacheOfResourceList", Config.DisableCacheOfResourceList),
                        JSONHelper.JV("crashReportingDisabled", !Config.SentrySupport),
                        JSONHelper.JV("thirdPartyTelemetryDisabled", Config.ThirdPartyTelemetryDisabled)
                    ),

                    // only include hardcoded menu options if webui doesn't support our new API calls
                    ScriptHostHelper.isWebUISettingsSupported(jsonCapabilties) ?
                    JSONHelper.JO("menuPreferences",
                        JSONHelper.JV("about", true),
                        JSONHelper.JV("logoff", true),
                        JSONHelper.JV("preferences", false),
                        JSONHelper.JV("refresh", true),
                        JSONHelper.JV("accounts", true),
                        JSONHelper.JV("accountSwitch", true),
                        JSONHelper.JV("manageLocalApps", scriptHostRegistryConfig.IsLocalAppDiscoveryToggleOn() &&
                        scriptHostRegistryConfig.IsEnableUserManageLocalApps())
                        ) : null,
                    JSONHelper.JV("showStoreFrontToWorkspaceMigrationGuideInfo", ScriptHostHelper.IsMigrationOnboardingScreenRequired(this.web))
                );
                Config.IsNewLogOffFlowEnabled = ScriptHostHelper.isNewLogOffFlowSupported(jsonCapabilties);
                return os;
            }
        }

        /// <summary>
        /// Adds a prefix to a script trace before logging it on the JS channel. A non-zero delta1
        /// wins: delta1 5 gives ++5 message. With delta1 zero and delta2 not negative, the prefix
        /// has one plus: delta2 12 gives +12 message. Otherwise now is read as milliseconds and
        /// shown as hours, minutes, seconds and milliseconds of the span, so 3723004 gives
        /// 01:02:03:004 and whole days are not shown.
        /// </summary>
        public void writeTraceMessage(string message, double now, long delta1, long delta2)
        {
            if (delta1 != 0)
            {
                message = $"++{delta1} {message}";
            }
            else if (delta1 == 0 && delta2 >= 0)
            {
                message = $"+{delta2} {message}";
            }
            else
            {
                message = $"{TimeSpan.FromMilliseconds(now).ToString("hh\\:mm\\:ss\\:fff")}: {message}";
            }

            Tracer.JS.Trace(message);
        }

        /// <summary>
        /// Resolves the RID and returns without any callback when it does not resolve. Otherwise a
        /// self-removing PropertyChanged handler, attached before Controller.Subscribe starts,
        /// waits for the resource to enter a transitional state. The first stable State or
        /// ServerState change after that reports subscribed, pending (subscribed on the server
        /// pending authentication) or unsubscribed through ctxs_subscribe_complete. Stable changes
        /// seen before any transitional one are ignored.
        /// </summary>
        public void subscribe(String rid, String callbackid)
        {
            using (Tracer.Web.Block("ScriptHost.subscribe"))
            {
                // decode rid
                IResource resource = ScriptHostHelper.ToResource(web, rid, null);
                if (resource == null)
                {
                    return;
                }

                // pump change notifications to call the webUI's callback when the state changes to a stable state
                bool inprogress = false;
                // Declared as null first so the lambda can name itself when it detaches.
                PropertyChangedEventHandler onStatusChanged = null;
                onStatusChanged = (sender, args) =>
                {
                    if (args.PropertyName != "State" && args.PropertyName != "ServerState")
                        return;

                    if (SubscriptionStateUtils.IsATranssitionState(resource.State))
                    {
                        // begin tracking according to state machine rule... a resource must have started a transitional state before we conclude that it has reached a stable state.  
                        inprogress = true;
                    }
                    else
                    {
                        // if (this resource is in a transitional state && current state is stable) || (somehow we never saw a transitional state)
                        if (inprogress)
                        {
                            // resource has transitioned to a stable state.
                            string status;
                            if (SubscriptionStateUtils.IsLogicallySubscribed(resource.State))
                            {
                                status = "subscribed";
                            }
                            else if (resource.ServerState == ServerSubscriptionState.SubscribedPendingAuthentication)
                            {
                                status = "pending";
                            }
                            else
                            {
                                status = "unsubscribed";
                            }

                            // stop listening for resource content changes, report back to callback function and clear bookeeping variables appropriately
                            resource.PropertyChanged -= onStatusChanged;
                            InvokeScript("ctxs_subscribe_complete", new object[] { callbackid, status });
                        }
                    }
                };

                // subscribe to the resource's changes
                resource.PropertyChanged += onStatusChanged;

                // ask the resource subscriptions controller to subscribe, let the state machine take the lead
                Controller.Subscribe(resource);
            }
        }

        /// <summary>
        /// Uses the same transition tracking as subscribe, but starts Controller.Unsubscribe and
        /// reports through ctxs_unsubscribe_complete. The status reflects the resource's final
        /// state, so a resource that remains logically subscribed reports subscribed.
        /// </summary>
        public void unsubscribe(String rid, String callbackid)
        {
            using (Tracer.Web.Block("ScriptHost.unsubscribe"))
            {
                // decode rid
                IResource resource = ScriptHostHelper.ToResource(web, rid, null);
                if (resource == null)
                {
                    return;
                }

                // pump change notifications to call the webUI's callback when the state changes to a stable state
                bool inprogress = false;
                PropertyChangedEventHandler onStatusChanged = null;
                onStatusChanged = (sender, args) =>
                {
                    if (args.PropertyName != "State" && args.PropertyName != "ServerState")
                        return;

                    if (SubscriptionStateUtils.IsATranssitionState(resource.State))
                    {
                        // begin tracking according to state machine rule... a resource must have started a transitional state before we conclude that it has reached a stable state.  
                        inprogress = true;
                    }
                    else
                    {
                        // if (this resource is in a transitional state && current state is stable) || (somehow we never saw a transitional state)
                        if (inprogress)
                        {
                            // resource has transitioned to a stable state.
                            string status;
                            if (SubscriptionStateUtils.IsLogicallySubscribed(resource.State))
                            {
                                status = "subscribed";
                            }
                            else if (resource.ServerState == ServerSubscriptionState.SubscribedPendingAuthentication)
                            {
                                status = "pending";
                            }
                            else
                            {
                                status = "unsubscribed";
                            }
                            // stop listening for resource content changes, report back to callback function and clear bookeeping variables appropriately
                            resource.PropertyChanged -= onStatusChanged;
                            InvokeScript("ctxs_unsubscribe_complete", new object[] { callbackid, status });
                        }
                    }
                };

                // subscribe to the resource's changes
                resource.PropertyChanged += onStatusChanged;

                // ask the resource subscriptions controller to unsubscribe, let the state machine take the lead
                Controller.Unsubscribe(resource);
            }
        }

        // Takes a string callback method as the first parameter
        public void installApp(String rid, String callbackid)
        {
            // Unlike subscribe, an unresolved RID is answered at once with false. Otherwise the
            // subscription controller's completion callback reports whether the resource ended up
            // locally installed.
            IResource resource = ScriptHostHelper.ToResource(web, rid, null);

            if (resource == null)
            {
                InvokeScript("ctxs_installApp_complete", new object[] { callbackid, false });
                return;
            }

            SubscriptionsController.Subscribe(resource, () =>
            {
                InvokeScript("ctxs_installApp_complete", new object[] { callbackid, SubscriptionStateUtils.LocallyInstalled(resource.State) });
            });
        }

        /// <summary>
        /// The current store is captured on the calling thread. launchAppImpl then resolves and
        /// launches in the background and answers through ctxs_launchApp_complete.
        /// </summary>
        public void launchApp(string rid, string callbackid)
        {

            // get the current store info
            CurrentStoreInfo info = new CurrentStoreInfo(web);

            launchAppImpl(info, rid, callbackid);
        }

        public void ajax(string method, string url, string packedheaders, string data, string saveasfile, string callbackid)
        {
            CurrentStoreInfo info = new CurrentStoreInfo(web);

            Controller.SafeWpfDispatcherInvoke(() =>
            {
                Tracer.Web.Trace("Resetting watchdog timer before executing ajax for {0}", UrlHandler.GetUrlForLogs(url));
                web.ResetTimer();

                bool local_only = false;
                Uri urlUri = new Uri(info.StoreUri,url);

                web.ProcessAjaxRequest(info, method, urlUri, packedheaders, data, saveasfile, local_only, callbackid, new WebControl.AjaxSuccess(this.ajaxSuccess), new WebControl.AjaxFail(this.ajaxfail));
            });
        }

        /// <summary>
        /// Runs only when Config.DisableSharefile does not have all the SecondGen bits set;
        /// otherwise the call is only traced and no callback is sent. Background refresh is
        /// switched on before launching, and the result goes to ctxs_launchApp2_complete.
        /// </summary>
        public void launchApp2(String rid, String strJasonParam, String callbackid)
        {
            if ((Config.DisableSharefile & (int)Config.DisableSharefileFlags.SecondGen) != (int)Config.DisableSharefileFlags.SecondGen)
            {
                // get the current store info
                CurrentStoreInfo info = new CurrentStoreInfo(web);

                //For Dropbox. To unblock dropbox in terms of launch time and subscription status after startup.
                Config.DoBackgroundRefresh = true;

                launchAppWithParamImpl(info, rid, strJasonParam, callbackid, (id, status) =>
                {
                    invoke_launchApp2_complete(id, status);
                });
            }
            else
            {
                Tracer.Web.Trace("Feature open with xenapp is disabled by featureflag");
            }
        }

        /// <summary>
        /// Takes the whole launch description as JSON instead of a RID. The JSON overload of
        /// launchAppWithParamImpl rebuilds a fallback resource from it and reports through
        /// ctxs_launchResource_complete.
        /// </summary>
        public void launchResource(string strlaunchParams, string callbackid)
        {
            CurrentStoreInfo info = new CurrentStoreInfo(web);
            Config.DoBackgroundRefresh = true;
            launchAppWithParamImpl(info, strlaunchParams, callbackid);
        }

        /// <summary>
        /// Stores the web UI's preference text unchanged as a string value under the current user's
        /// key. CreateSubKey opens the key, or creates it when missing, and each call overwrites
        /// the value.
        /// </summary>
        public void setUserPreferences(string content)
        {
            using (var r = LiveRegistry.Static.CurrentUser.CreateSubKey("SOFTWARE\\Obrotro\\Dazzle"))
            {
                r.SetValue("UserPreferences", content, RegistryValueKind.String);
            }
        }

        class WindowSize
        {
            public int height;
            public int width;
        }

        /// <summary>
        /// Only the second point is used to place the menu, with zero width and height.
        /// </summary>
        public void settingsMenu(int x1, int y1, int x2, int y2)
        {
            Controller.SafeWpfDispatcherInvoke(() =>
            {
                web.settingsMenu(x2, y2, 0, 0, 0, 0);
            });
        }

        /// <summary>
        /// Passes the second point and the given width and height to the web control; the first
        /// point plays no part.
        /// </summary>
        public void settingsMenu2(double x1, double y1, double x2, double y2,double w, double h)
        {
            Controller.SafeWpfDispatcherInvoke(() =>
            {
                //x1/y1 is refering the poistion of setting button in outer window
                // not needed now since we're crate the menu in an ownded window so overiding x1 and y1
                web.settingsMenu(x2, y2, w, h, 0, 0);
            });
        }

        /// <summary>
        /// The channel strings are parsed on the calling thread, so a non-numeric channel is only
        /// traced and nothing is queued or answered. The recoloring itself runs in recolorImage2 on
        /// the high-priority background queue.
        /// </summary>
        public void recolorImage(string url, string red, string green, string blue, bool blend, string handle)
        {
            CurrentStoreInfo info = new CurrentStoreInfo(web);
            int r;
            int g;
            int b;
            try
            {
                r = Convert.ToInt32(red);
                g = Convert.ToInt32(green);
                b = Convert.ToInt32(blue);
                Action invoke = () => { recolorImage2(info, url, r, g, b, blend, handle); };
                BackgroundJobList.Instance.AddToHighPriorityQueue("recolorImage", invoke);
            }
            catch (FormatException e)
            {
                Tracer.Web.Trace("{0}, {1}, {2} are not numbers. Exception\n {3}", red, green, blue, e);
            }


        }

        /// <summary>
        /// The work is queued on the high-priority background list rather than run on the calling
        /// thread. pnarequest2 always answers ctxs_pnaRequest_complete.
        /// </summary>
        public void pnarequest(string store, string requestType, string requestBody, bool allowauthui, string callbackid)
        {
            // do work on seperate thread in case gui is blocked doing something else and igoa clean up is run


            Action invoke = () => { pnarequest2(store, requestType, requestBody, allowauthui, callbackid); };
            BackgroundJobList.Instance.AddToHighPriorityQueue("pnarequest", invoke);

        }

        /// <summary>
        /// Reads from the web control's offline cache and returns null when there is no cache.
        /// </summary>
        public string sync_getItem(string key)
        {
            if (web.OfflineCache != null)
            {
                return web.OfflineCache.getItem(key);
            }
            else
            {
                return null;
            }
        }

        public string sync_getFileUri(string id)
        {
            Tracer.Web.Trace("ScriptHost.sync_getFileUri called");

            string iconfilename;

            if (Config.PwaSupport != Config.PwaSupportCapability.Enabled)
            {
                if (!ScriptHostHelper.IsFileCached(id, ".png"))
                {
                    return null;
                }

                return ScriptHostHelper.GetDataURLbyId(id, ".png");
            }
            else
            {
                iconfilename = ScriptHostHelper.ToStashedFileName(id, ".png");
                if (!File.Exists(iconfilename))
                {
                    return null;
                }
                else
                {
                    return new Uri(iconfilename).ToString();
                }

            }

        }

        /// <summary>
        /// Does nothing when the web control has no offline cache.
        /// </summary>
        public void sync_setItem(string key, string value)
        {
            using (Tracer.Web.Block("ScriptHost.sync_setItem"))
            {
                if (web.OfflineCache != null)
                {
                    web.OfflineCache.setItem(key, value);
                }
            }
        }

        /// <summary>
        /// Starts a subscriptions-only refresh of the provider named in the RID, with credential UI
        /// prevented. The refresh callback then subscribes or unsubscribes the resource; any other
        /// requested status changes nothing. The requested status is returned at once, before that
        /// callback runs, and also when the provider is unknown.
        /// </summary>
        public string sync_setPNASubscriptionStatus(string rid, string requestedStatus)
        {
            using (Tracer.Web.Block("ScriptHost.setPNASubscriptionStatus"))
            {
                string providerId = ResourceUtils.ProviderIdFromRID(rid);

                IProvider provider = Controller.State.Providers.FirstOrDefault(p => (p.ID == providerId));

                if (provider != null)
                {
                    //For a PNA site, there is no way we can obtain the localized user name from the AuthManager, so call the standard refresh mechanism which should ask again for a username
                    //after we've called provider.GetUserName(), provider.LoggedOnUser should be populated
                    Controller.Refresh(RefreshMode.SubscriptionsOnly, CredUIMode.PreventUI, () =>
                    {
                        IResource resource = ScriptHostHelper.ToResource(web, rid, null);
                        if (resource != null)
                        {
                            if (requestedStatus == "subscribed")
                            {
                                Controller.Subscribe(resource);
                            }
                            else if (requestedStatus == "unsubscribed")
                            {
                                Controller.Unsubscribe(resource);
                            }
                        }
                    }, UserIntent.KeepSubscriptions, provider);

                    return requestedStatus;
                }
                return requestedStatus;
            }
        }

        /// <summary>
        /// Reports subscribed or unsubscribed from the resource's local state, or null when the RID
        /// does not resolve.
        /// </summary>
        public string sync_getPNASubscriptionStatus(string rid)
        {
            using (Tracer.Web.Block("ScriptHost.getPNASubscriptionStatus"))
            {
                IResource resource = ScriptHostHelper.ToResource(web, rid, null);
                if (resource != null)
                {
                    return SubscriptionStateUtils.IsLogicallySubscribed(resource.State) ? "subscribed" : "unsubscribed";
                }
                return null;
            }
        }

        /// <summary>
        /// Queued in the background. goOnline2 calls the web control and decides whether to answer
        /// now or leave the answer to goOnlineComplete.
        /// </summary>
        public void goOnline(string store, string callbackid)
        {
            Action invoke = () => { goOnline2(store, callbackid); };
            BackgroundJobList.Instance.AddToHighPriorityQueue("goonline", invoke);
        }

        /// <summary>
        /// Reports the current provider's online status. When that status is null, as it is after
        /// invoke_LogOff clears it, the cloud online status is sent instead.
        /// </summary>
        public void getOnlineStatus(string store, string callbackid)
        {
            string goOnlineStatus = Controller.State.CurrentProvider.OnlineStatus ?? StatusStrings.cloudOnlineStatus ;
            using (Tracer.Web.Block($"getOnlineStatus status={goOnlineStatus}"))
            {
                string response = JSONHelper.JO(null,
                        JSONHelper.JS("status", goOnlineStatus, true)
                    );
                InvokeScript("ctxs_getOnlineStatus_complete", new object[] { callbackid, response });
            }
        }

       
        /// <summary>
        /// Runs discovery on a pool thread and always answers ctxs_getLocalApps_complete. The
        /// payload is a camelCase JSON array of the apps, or an empty string when discovery is off
        /// or anything throws. A successful discovery also replaces the shared allowed-path list,
        /// so apps found here become launchable through launchLocalApp.
        /// </summary>
        public void getLocalApps(string storeId, string callbackId)
        {
            string localAppListString = string.Empty;
            Task.Run(() =>
            {
                try
                {
                    if(scriptHostRegistryConfig.IsLocalAppDiscoveryToggleOn())
                    {
                        List<LocalApp> localAppList = localAppHelper.GetLocalAppList();

                        // The count event is sent only for a non-empty list.
                        if(localAppList!= null && localAppList.Count > 0)
                        {
                            GAEvents.SendGetLocalAppCountEvent(ctxAnalytics, localAppList.Count);
                        }
                        LocalAppPathList = GetLocalAppPathList(localAppList);

                        var jsonSettings = new JsonSerializerSettings
                        {
                            ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
                        };

                        localAppListString = JsonConvert.SerializeObject(localAppList, jsonSettings);
                    }
                   
                }
                catch(Exception ex)
                {
                    Tracer.Web.Error("Exception in getLocalApps call by webUI, exception: " + ex.Message);
                }
                InvokeScript("ctxs_getLocalApps_complete", new object[] { callbackId, localAppListString });
            });

        }

        /// <summary>
        /// Lowercases target and shortcut paths and joins them with Union, which drops duplicates,
        /// so C:\Apps\Tool.exe and c:\apps\tool.exe count once. The result is a deferred query over
        /// the given list, evaluated again each time it is searched.
        /// </summary>
        private IEnumerable<string> GetLocalAppPathList(List<LocalApp> localAppList)
        {
            return localAppList.Select(app => app.TargetPath.ToLower()).
                Union(localAppList.Select(app => app.ShortcutPath.ToLower()));
        }

        /// <summary>
        /// Launches only when discovery is on, jsonData is not blank, its path member names an
        /// existing file, and that path is in the allowed-path list. The path is compared in
        /// lowercase, with doubled backslashes reduced to single ones. Disabled discovery or blank
        /// data return with no callback; every other outcome answers with Success, Error or
        /// ErrorFileNotFound. Calls are serialized on positionChangeLocker.
        /// </summary>
        public void launchLocalApp(string resourceId, string jsonData, string callbackId)
        {
            lock(positionChangeLocker)
            {
                if(!scriptHostRegistryConfig.IsLocalAppDiscoveryToggleOn())
                {
                    return;
                }
                if(string.IsNullOrWhiteSpace(jsonData))
                {
                    return;
                }

                // query local app list if needed
                if(LocalAppPathList == null)
                {
                    // When getLocalApps has not run yet, the list is built here, so a launch can
                    // succeed before the web UI has asked for local apps.
                    List<LocalApp> localAppList = localAppHelper.GetLocalAppList();
                    LocalAppPathList = GetLocalAppPathList(localAppList);
                }

                try
                {
                    var jsonDataObject = JObject.Parse(jsonData);
                    string path = jsonDataObject["path"].ToString();

                    // C:\Tools\App.exe matches a stored c:\tools\app.exe, because both sides are
                    // lowercase.
                    if(File.Exists(path) && LocalAppPathList.Contains(path.ToLower().Replace("\\\\", "\\")))
                    {
                        Process localAppProcess = null;
                        Tracer.Web.Trace("launching path: {0}", path);

                        // handle file first, try regular launch first
                        try
                        {
                            // If starting the path directly throws, explorer.exe is started hidden
                            // with the path as its argument as a second attempt.
                            localAppProcess = Process.Start(path);
                        }
                        catch(Exception ex)
                        {
                            Tracer.Web.Error(ex, "Launch failed, will try to launch by explorer.exe");
                            localAppProcess = Process.Start(new ProcessStartInfo()
                            {
                                FileName = "explorer.exe",
                                Arguments = path,
                                WindowStyle = ProcessWindowStyle.Hidden
                            });
                        }
                        
                        // Process.Start returns null when no new process was started, and that
                        // case is reported as Error.
                        if(localAppProcess != null)
                        {
                            Tracer.Web.Trace("{0} is launched", path);
                            GAEvents.SendLaunchLocalAppEvent(ctxAnalytics, path);
                            InvokeScript(LaunchLocalAppAction, new object[] { callbackId, LaunchAppStatus.Success.ToString() });
                        }
                        else
                        {
                            Tracer.Web.Error("{0} is not launched", path);
                            InvokeScript(LaunchLocalAppAction, new object[] { callbackId, LaunchAppStatus.Error.ToString() });
                        }
                    }
                    else
                    {
                        Tracer.Web.Error("{0} not found!", path);
                        InvokeScript(LaunchLocalAppAction, new object[] { callbackId, LaunchAppStatus.ErrorFileNotFound.ToString() });
                    }
                }
                catch(Exception ex)
                {
                    Tracer.Web.Error("Failed to parse json " + jsonData + " with error " + ex.Message);
                    InvokeScript(LaunchLocalAppAction, new object[] { callbackId, LaunchAppStatus.Error.ToString() });
                }
            }
         
        }

        /// <summary>
        /// Sends the whitelist as camelCase JSON through ctxs_getLocalAppWhitelist_complete, or an
        /// empty string if anything throws. When discovery is off, the return inside the try leaves
        /// the method before the callback, so nothing is sent.
        /// </summary>
        public void getLocalAppWhitelist(string storeId,string callbackId)
        {
            string jsonLocalAppList = string.Empty;
            try
            {
                if (!scriptHostRegistryConfig.IsLocalAppDiscoveryToggleOn())
                {
                    return;
                }
                List<LocalApp> localAppList = localAppHelper.GetLocalAppWhitelist();
                if(localAppList != null && localAppList.Count > 0)
                {
                    GAEvents.SendGetLocalAppWhitelistEvent(ctxAnalytics, localAppList.Select(app => app.TargetPath));
                }
                var jsonSettings = new JsonSerializerSettings
                {
                    ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
                };
                jsonLocalAppList = JsonConvert.SerializeObject(localAppList, jsonSettings);
            }
            catch (Exception ex)
            {
                Tracer.Web.Error("Exception in getLocalAppWhitelist call by webUI, exception: " + ex.Message);
            }
            InvokeScript("ctxs_getLocalAppWhitelist_complete", new object[] { callbackId, jsonLocalAppList });
        }

        /// <summary>
        /// Answers ctxs_getInstalledApps_complete with the within-provider ids of the matching
        /// resources of the given store. A resource matches when it has a suitable client and is
        /// either subscribed on the server or, if the server says unsubscribed, installed locally.
        /// Resources without a provider pass the store filter. Ids are joined with semicolons, for
        /// example app1;app2, and an empty result is sent as an empty string.
        /// </summary>
        public void getInstalledApps(string storeid, string callbackid)
        {
            // In refresh-web-UI-first mode, while a refresh runs and the cloud is online, a native
            // refresh starts as well. Normally it is a full user refresh. When invoke_Refresh
            // asked to skip session reconnect, the flag is reset and only the current store is
            // refreshed in the background.
            if (Config.RefreshWebUIFirst && refreshing && !Controller.IsCloudOffline())
            {
                if (!web.SkipSessionReconnect)
                {
                    Controller.UserRequestedRefreshStart(Controller.State.CurrentProvider);
                }
                else
                {
                    web.SkipSessionReconnect = false;
                    // only refresh current store
                    BackgroundJobList.Instance.AddToHighPriorityQueue("getInstalledApps Refresh",
                        () =>
                        {
                            var providers = new List<IProvider>(new IProvider[] { Controller.State.CurrentProvider });

                            Controller.RefreshInCurrentThread(RefreshMode.Ordering, true, null, providers, UserIntent.Automatic);
                            Controller.RefreshUserName(Controller.State.CurrentProvider);
                        });
                }
            }

            //we've just been asked by webui to return app states, we need an up to the moment version of SERVERSTATE() 
            Tracer.Web.Trace("Queue LocalSync");
            Controller.QueueLocalSync(null);

            BackgroundJobList.Instance.AddToHighPriorityQueue("getInstalledApps",
                () =>
                {
                    // In refresh-web-UI-first mode, this is where the web UI is marked in sync,
                    // since noteRefreshDone skips that step in that mode.
                    web.NoteWebUIInSyncWithNativeRefresh();
                    using (Tracer.Web.Block("ScriptHost.getInstalledApps"))
                    {
                        ObservableCollection<IResource> resources = Controller.State.Resources;
                        string result = null;
                        foreach (IResource resource in resources)
                        {
                            if (resource.Provider != null && resource.Provider.ID != storeid)
                                continue;
                            if (!resource.HaveSuitableClient)
                                continue;
                            if (resource.ServerState == ServerSubscriptionState.Unsubscribed)
                            {
                                if (!SubscriptionStateUtils.LocallyInstalled(resource.State))
                                    continue;
                            }
                            else if (!resource.ServerState.IsSubscribed())
                                continue;
                            string iwais = ResourceUtils.IdWithinProviderFromRID(resource.RID);
                            if (result == null)
                            {
                                result = iwais;
                            }
                            else
                            {
                                result = result + ";" + iwais;
                            }
                        }
                        InvokeScript("ctxs_getInstalledApps_complete", new object[] { callbackid, result ?? "", true });
                    }
                });
        }

        public string sync_getUserDisplayName()
        {
            Tracer.Web.Trace("ScriptHost.sync_getUserDisplayName called");
            return Controller.State.LoggedOnUser;
        }

        /// <summary>
        /// Logs hash state before the refresh and sets refreshing. When the cloud is offline, a
        /// goOnline for the current store starts on a pool thread so the refresh can leave offline
        /// mode. The multiple-stores warning appears only when the forced shared-config sync
        /// returns 12.
        /// </summary>
        public void noteRefreshStart()
        {
            Tracer.Web.Trace("noteRefreshStart");
            Tracer.UI.Trace($"{DateTime.UtcNow.ToString("HH:mm:ss:fff")}: MenuRefresh_Click");
            web.BeforeRefreshLogHashState();
            refreshing = true;

            //In CWC, when the user is in offline mode, if the user clicks refresh button to switch, the offline banner is displayed in the store with no ability for the user to get out of the offline mode, 
            // until the user restarts the app. To overcome this issue, We make cloud controller to goOnline immediately when refresh button is clicked
            if (Controller.IsCloudOffline())
            {
                Task.Run(() =>
                {
                    Tracer.ConnectionLeasing.Trace("Cloud-Offline Refresh clicked: triggering a goOnline");
                    var info = new CurrentStoreInfo(web);
                    web.GoOnline(info.Provider.ID);
                });
            }

            if (ConfigUtils.GALRIZOShareConfigForceSync() == 12)
            {
                Tracer.Misc.Trace("Multi config stores are found when clicking the refresh menu of cloud web control");
                System.Windows.Forms.MessageBox.Show(AMResource.MultipleStoresAreConfiguring, BrandingHelper.BrandingHelper.BrandName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }


        /// <summary>
        /// Clears refreshing whatever the counts are. Outside refresh-web-UI-first mode, the web UI
        /// is marked in sync only when at least one refresh succeeded.
        /// </summary>
        public void noteRefreshDone(int numsuccess, int numfailed)
        {
            Tracer.Web.Trace("ScriptHost.noteRefreshDone");
            refreshing = false;
            if (!Config.RefreshWebUIFirst && numsuccess > 0)
            {
                web.NoteWebUIInSyncWithNativeRefresh();
            }
        }

        /// <summary>
        /// Resets the current provider's last refresh status to Unknown, then switches the web
        /// control back to its UI on the dispatcher.
        /// </summary>
        public void do_tryagain()
        {
            Tracer.UI.Trace($"{DateTime.UtcNow.ToString("HH:mm:ss:fff")}: Sign_In_Button_Clicked");
            Tracer.UI.Trace("Calling do_tryagain(); resetting lastrefreshstatus");
            Controller.State.CurrentProvider.LastRefreshStatus = LastRefreshStatus.Unknown;
            Controller.SafeWpfDispatcherInvoke(() =>
            {
                web.SwitchToUI();
            });
        }

        /// <summary>
        /// Places the settings menu at a fixed point, 95 units in from the control's right edge and
        /// 50 down, with no size.
        /// </summary>
        public void ErrorSettingMenu()
        {
            Controller.SafeWpfDispatcherInvoke(() =>
            {
                web.settingsMenu(web.ActualWidth - 95, 50, 0, 0, 0, 0);
            });
        }

        /// <summary>
        /// Forwards on the calling thread. dispatchEventToNative2 forwards on a pool thread, so its
        /// caller does not wait.
        /// </summary>
        public void dispatchEventToNative(string event_ToNative)
        {
            this.eventBus.DispatchEventToNative(event_ToNative);
        }
        public void dispatchEventToNative2(string event_ToNative)
        {
            Task.Run(() =>
            {
                this.eventBus.DispatchEventToNative2(event_ToNative);
            });
        }

        //Args should get as call back function
        public void openWindow(string url, string JSParams, string callbackId)
        {
            // WpfHelper keeps the script channel in a static field, so it is set before each open
            // to let the new window reply to this web UI.
            WpfHelper.callsToJs = callsToJs;
            WpfHelper.OpenWindow(url, JSParams, callbackId, web.BrowserEnvironment, web?.WpfAppPickerWindow);
        }
        //Args (null, String: Window UUID)
        public void focusWindow(string windowUuid)
        {
            // The window id from script is the window handle written as a decimal number.
            // ConvertToHandle maps it back to the WPF window; an id that does not map leaves the
            // window null, and nothing happens.
            Controller.SafeWpfDispatcherInvoke(() =>
            {
                try
                {
                    Tracer.Web.Trace("Call to focus window with UUID : " + windowUuid);
                    Window window=null;
                    ConvertToHandle(windowUuid, ref window);
                    window?.Focus();
                }
                catch (Exception ex)
                {
                    Tracer.Web.Trace("Exception in focusWindow call by webUI windowUUID received : " + windowUuid + " ; exception : " + ex.Message);
                }
            });
        }
        //Args (null, String: Window UUID)
        public void closeWindow(string windowUuid)
        {
            Controller.SafeWpfDispatcherInvoke(() =>
            {
                try
                {
                    Tracer.Web.Trace("Call to close window with UUID : " + windowUuid);

                    Window window = null;
                    ConvertToHandle(windowUuid, ref window);
                    window?.Close();
                }
                catch (Exception ex)
                {
                    Tracer.Web.Trace("Exception in closeWindow call by webUIwindowUUID received : " + windowUuid + " ; exception : " + ex.Message);
                }
            });
        }
        //Args (null, String: Window UUID, callback)
        public void isWindowClosed(string windowUuid, string callbackId)
        {
            Controller.SafeWpfDispatcherInvoke(() =>
            {
                try
                {
                    Tracer.Web.Trace("Call to isWindowClosed with UUID : " + windowUuid);
                    Window window = null;
                    ConvertToHandle(windowUuid, ref window);

                    // bool.ToString gives True or False with a capital letter. An id that is not a
                    // number, or not a live WPF window, is reported as True, meaning closed.
                    string windowClosed = (window == null).ToString();
                    Tracer.Web.Trace("Call to isWindowClosed for window with UUID : " + windowUuid+ " Value being returned : "+ windowClosed);
                    InvokeScript("ctxs_isWindowClosed_complete", new object[] { callbackId, windowClosed });
                }
                catch (Exception ex)
                {
                    Tracer.Web.Trace("Exception in isWindowClosed call by webUIwindowUUID received : " + windowUuid + " ; exception : " + ex.Message);
                }
            });
        }

        /// <summary>
        /// Starts the standalone browser. When it launched or was already running, the resource
        /// named by resourceID in the JSON parameters is recorded with the server on a pool thread,
        /// and success is reported afterwards. Any other launch status reports failed at once.
        /// </summary>
        public void launchObrotroWorkspaceBrowserApp(string Params, string callbackid)
        {
            Tracer.Web.Trace("ScriptHost.launchObrotroWorkspaceBrowserApp called with callbackid : {0}", callbackid);
            Config.DoBackgroundRefresh = true;
            
            var result = CtxBrowserHelper.LaunchBrowserInStandaloneMode();
            if (result == LaunchStatus.LaunchedWithEnterpriseBrowser || result == LaunchStatus.LaunchedWithAlreadyRunningEnterpriseBrowser)
            {
                var data = JsonConvert.DeserializeObject<Dictionary<string, string>>(Params);
                IResource resource = ScriptHostHelper.ToResource(web, data["resourceID"], null);
                ThreadPool.QueueUserWorkItem((res) =>
                {
                    Controller.SendRecordLaunchUrlToServer(resource);
                    invoke_launchObrotroWorkspaceBrowserApp_complete(callbackid, "success");
                });
            }
            else
            {
                invoke_launchObrotroWorkspaceBrowserApp_complete(callbackid, "failed");
            }
        }

        /// <summary>
        /// Turns on desktop shortcuts for the whole current store only when it is the primary store
        /// and its ID equals storeId, and then answers true. Any other case answers false and
        /// changes nothing.
        /// </summary>
        public void createShortcuts(string storeId, string rIds, string callbackId)
        {
            Tracer.Web.Trace("ScriptHost.createShortcuts called with callbackid : {0}", callbackId);
            var currentProvider = Controller.State.CurrentProvider;
            if (currentProvider != null && currentProvider.isPrimaryStore() && currentProvider.ID == storeId)
            {
                currentProvider.UserEnabledDesktopShortcuts = true;
                InvokeScript("ctxs_createShortcuts_complete", new object[] { callbackId, true });
                return;
            }
            InvokeScript("ctxs_createShortcuts_complete", new object[] { callbackId, false });
        }

        /// <summary>
        /// A null or empty name is sent as an empty string, always with the ready marker.
        /// </summary>
        internal void invoke_NoteUserName(string name)
        {
            Tracer.Web.Trace("ScriptHost.invoke_NoteUserName called");
            InvokeScript("ctxs_async_setUserName", new object[] { string.IsNullOrEmpty(name) ? "" : name, "ready" });
        }

        /// <summary>
        /// A failure reuses the ajax callback with error and the numeric status code, for example
        /// 404, and no content. A success also sends the content and headers.
        /// </summary>
        public void ajaxfail(string callbackid, HttpStatusCode StatusCode)
        {
            InvokeScript("ctxs_ajax_complete", new object[] { callbackid, "error", (int)StatusCode, null });
        }

        public void ajaxSuccess(string callbackId, HttpStatusCode statusCode, string responseContent, string headers)
        {
            InvokeScript("ctxs_ajax_complete", new object[] { callbackId, StatusStrings.Success, (int)statusCode, responseContent, headers });
        }

        /// <summary>
        /// The cached online status is cleared first, so getOnlineStatus falls back to the cloud
        /// online value after logoff.
        /// </summary>
        internal void invoke_LogOff()
        {
            Controller.State.CurrentProvider.OnlineStatus = null;
            InvokeScript("ctxs_async_noteLogoff");
        }

        /// <summary>
        /// Starts a web UI refresh unless one is already running. The skip-reconnect flag is stored
        /// on the web control even when the refresh is ignored, and getInstalledApps later reads
        /// and resets it.
        /// </summary>
        internal void invoke_Refresh(bool skipSessionReconnect = false)
        {
            web.SkipSessionReconnect = skipSessionReconnect;
            if (!refreshing)
            {
                refreshing = true;
                InvokeScript("ctxs_async_refresh");
                return;
            }
            Tracer.Web.Trace("Igorning ScriptHost.invoke_Refresh, already refresh in progress");
        }

        internal void GiveFocusBackToWeb()
        {
            InvokeScript("ctxs_async_giveFocus");
        }

        internal void invoke_attemptLogoff_complete(string callbackId, string result)
        {
            InvokeScript("ctxs_attemptLogoff_complete", new object[] { callbackId, result });
        }

        /// <summary>
        /// Assigned to Controller.RequestNativeLogoff by the constructor. The web UI answers
        /// through requestLogoff_complete.
        /// </summary>
        internal void invoke_RequestNativeLogoff(string reason, string callbackId)
        {
            InvokeScript("ctxs_async_requestLogoff", new object[] { reason, callbackId });
        }

        /// <summary>
        /// The inactivity flags are set on the web control before the web UI is asked, so
        /// requestLogoff_complete takes its inactivity branch when the answer arrives.
        /// </summary>
        internal void invoke_RequestInactivityLogoff(string reason, string callbackId, bool explicitLogoff)
        {
            web.inactivityLogOffInitiated = true;
            web.isInactivityLogoffExplicit = explicitLogoff;
            InvokeScript("ctxs_async_requestLogoff", new object[] { reason, callbackId });
        }

        internal void invoke_launchApp2_complete(string callbackId, string status)
        {
            InvokeScript("ctxs_launchApp2_complete", new object[] { callbackId, status });
        }

        internal void invoke_launchResource_complete(string callbackId, string status)
        {
            InvokeScript("ctxs_launchResource_complete", new object[] { callbackId, "success" });
        }

        internal void invoke_launchApp_comlete(string callbackId, string status)
        {
            InvokeScript("ctxs_launchApp_complete", new object[] { callbackId, "success" });
        }

        internal void invoke_launchObrotroWorkspaceBrowserApp_complete(string callbackid, string status)
        {
            InvokeScript("ctxs_launchObrotroWorkspaceBrowserApp_complete", new object[] { callbackid, status });
        }

        /// <summary>
        /// Dispatches an execute-action event for the feed card, with a fresh GUID as event id and
        /// the action URL in the payload.
        /// </summary>
        internal void Iws_invoke_action(string feedCardId, string actionUrl)
        {
            string id = Guid.NewGuid().ToString();
            string type = "action/iws/feedCard/action/execute";
            object payload = new EventBusPayloads.PayloadInvokeAction
            {
                feedCardId = feedCardId,
                sourceOrigin = "MICRO_APPS",
                action = new EventBusPayloads.PayloadAction { url = actionUrl }
            };
            CreateEventAndDispatchToWeb(id, type, payload);
        }

        /// <summary>
        /// Forwards native shortcut events only when the value after the storeId marker in args
        /// equals the current provider's ID. viewAllResources reads its kind from args[1] and
        /// openRecentAction its action id from args[2]. openRecentFile reads its URL from args[2]
        /// and the value after the provider marker. The last two also log an analytics event on a
        /// pool thread. Other names do nothing, and index errors are caught and traced.
        /// </summary>
        internal void DispatchEventToWebUI(string name, string[] args)
        {
            try
            {
                int storeIdIndex = Array.FindIndex(args, IsStoreID);
                if (Equals(args.GetValue(storeIdIndex + 1), Controller.State.CurrentProvider.ID))
                {
                    switch (name)
                    {
                        case "viewAllResources":
                            ViewAllResourcesToWebUI(args[1]);
                            break;
                        case "openRecentAction":
                            RecentActionToWebUI(args[2]);
                            Task.Run(() =>
                            {
                                CtxAnalytics.GetAnalytics().LogEvent(CtxAnalyticsConst.CATEGORY_STARTMENU_ACTION, CtxAnalyticsConst.ACTION_STARTMENU_ACTION_CLICK, args[2], 1);
                            });
                            break;
                        case "openRecentFile":
                            RecentFileToWebUI(args[2], args[Array.IndexOf(args, "provider") + 1]);
                            Task.Run(() =>
                            {
                                CtxAnalytics.GetAnalytics().LogEvent(CtxAnalyticsConst.CATEGORY_JUMPLIST, CtxAnalyticsConst.ACTION_JUMPLIST_FILE_CLICK, args[2], 1);
                            });
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.Web.Trace("Exception occured in DispatchRecentsToWebUI function : " + ex.Message.ToString());
            }
        }

        private static bool IsStoreID(string argument)
        {
            return string.Equals(argument, "storeId");
        }

        /// <summary>
        /// Dispatches a view event whose payload URN ends with the feed card id.
        /// </summary>
        internal void Iws_show_feedCard_details(string feedCardId)
        {
            string id = Guid.NewGuid().ToString();
            string type = "action/view";
            object payload = new EventBusPayloads.PayloadShowDetails { urn = "urn:obrotro:workspace:feedCard:" + feedCardId };
            CreateEventAndDispatchToWeb(id, type, payload);
        }

        /// <summary>
        /// Every call into script goes through here and is posted through the WPF dispatcher
        /// wrapper, so callers on any thread may use it. A failed call is logged. If the failed
        /// call was ctxs_async_refresh while refreshing was set, the flag is cleared so
        /// invoke_Refresh can start a refresh again.
        /// </summary>
        public void InvokeScript(string name, params object[] args)
        {
            Controller.SafeWpfDispatcherInvoke(() =>
            {
                try
                {
                    Tracer.Web.Trace("Call Web Script: {0}", name);
                    callsToJs.invokeScript(name, args);
                }
                catch (Exception ex)
                {
                    if (string.Equals(name, "ctxs_async_refresh", StringComparison.OrdinalIgnoreCase) && refreshing)
                    {
                        Tracer.Web.Trace("Resetting refresh because refresh call failed!!!");
                        refreshing = false;
                    }
                    Tracer.Web.Error(ex, "Error calling web script Script Name: {0}", name);
                }
            });
        }

        /// <summary>
        /// Parses the id as a 32-bit decimal handle, looks it up with HwndSource and casts the root
        /// visual to Window. A bad number, an unknown handle or a root that is not a Window throws
        /// inside the try and is only traced. In that case window keeps its old value, which every
        /// caller sets to null.
        /// </summary>
        private void ConvertToHandle(string windowUuid, ref Window window)
        {
            try
            {
                IntPtr handle = new IntPtr(Convert.ToInt32(windowUuid));
                window = (Window)HwndSource.FromHwnd(handle).RootVisual;
            }
            catch (Exception ex)
            {
                Tracer.Web.Trace("Exception occured in ConvertToHandle function : " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Maps apps, desktops and actions to the navigation routes allApps, allDesktops and
        /// allActions. Only apps and desktops log analytics, and any other value is ignored.
        /// </summary>
        private void ViewAllResourcesToWebUI(string arg)
        {
            string type = "action/platform/navigate";
            switch (arg)
            {
                case "apps":
                    CtxAnalytics.GetAnalytics().LogEvent(CtxAnalyticsConst.CATEGORY_JUMPLIST, CtxAnalyticsConst.ACTION_JUMPLIST_APP_CLICK, CtxAnalyticsConst.LABEL_ALL_APPS, 1);
                    ViewAllResourcesToWebUIHelper("allApps", type);
                    break;
                case "desktops":
                    CtxAnalytics.GetAnalytics().LogEvent(CtxAnalyticsConst.CATEGORY_JUMPLIST, CtxAnalyticsConst.ACTION_JUMPLIST_DESKTOP_CLICK, CtxAnalyticsConst.LABEL_ALL_DESKTOPS, 1);
                    ViewAllResourcesToWebUIHelper("allDesktops", type);
                    break;
                case "actions":
                    ViewAllResourcesToWebUIHelper("allActions", type);
                    break;
            }
        }

        private void ViewAllResourcesToWebUIHelper(string routeId, string type)
        {
            CreateEventAndDispatchToWeb(Guid.NewGuid().ToString(), type, new EventBusPayloads.PayloadAllResources { routeId = routeId });
        }

        private void RecentActionToWebUI(string actionID)
        {
            CreateEventAndDispatchToWeb(Guid.NewGuid().ToString(), "action/view",
                new EventBusPayloads.PayloadRecentActions { urn = "urn:obrotro:workspace:action:" + actionID },
                new { isModal = false });
        }

        private void RecentFileToWebUI(string url, string provider)
        {
            CreateEventAndDispatchToWeb(Guid.NewGuid().ToString(), "action/view",
                new EventBusPayloads.PayloadRecentFiles { urn = "urn:obrotro:workspace:file:" + provider + ":" + WebUtility.UrlEncode(url) });
        }

        /// <summary>
        /// Rebuilds a fallback resource from the launch JSON and passes it, with its icon URL, to
        /// the main overload, whose completion goes to ctxs_launchResource_complete. Empty input, a
        /// document that cannot be parsed and missing ResourceData are only traced, and no callback
        /// is sent.
        /// </summary>
        private void launchAppWithParamImpl(CurrentStoreInfo info, String strlaunchParams, String callbackid)
        {
            if (!string.IsNullOrEmpty(strlaunchParams))
            {
                try
                {
                    LaunchParamModel strLaunchData = JsonConvert.DeserializeObject<LaunchParamModel>(strlaunchParams);
                    if (strLaunchData != null)
                    {
                        ResourceModel strResourceData = strLaunchData.ResourceData;
                        if (strResourceData != null)
                        {
                            Tracer.ConnectionLeasing.Trace($"launchAppWithParamImpl::ResourceId parsed: {strResourceData.id} PreferLeaseLaunch: {strLaunchData.PreferLeaseLaunch}");
                         
                            // The browser resource id from the launch parameters is copied onto
                            // the resource data before the fallback resource is built from that
                            // data.
                            strResourceData.obrotroBrowserResourceID = strLaunchData.obrotroBrowserResourceID;
                            // A RID-shaped string made of the current store ID, @@ and the
                            // resource id lets ProviderIdFromRID pick out the provider part. If no
                            // provider matches, the fallback is built with a null provider.
                            var resourceProviderId = ResourceUtils.ProviderIdFromRID(info.Provider.ID + "@@" + strResourceData.id);
                            var provider = Controller.State.Providers.FirstOrDefault(p => (p.ID == resourceProviderId));

                            if(strResourceData.clmetadata != null)
                            {
                                Tracer.ConnectionLeasing.Trace("launchAppWithParamImpl::Updating launchPreference for fallBack resource since fromWebCache=true");
                                // Resources that carry connection-lease metadata are forced to the
                                // lease-only launch preference.
                                strResourceData.clmetadata.launchpreference = LAUNCH_MODE_CL_ONLY;
                            }
                            var fallbackResource = new Dazzle.DeliveryServicesClient.Resource(
                                strResourceData, provider as Provider, true);
                            Tracer.ConnectionLeasing.Trace("launchAppWithParamImpl::Successfully created resource object from launchParams");
                            // Share-file data, when present, is wrapped as a one-element JSON
                            // array of LaunchParamModel holding only that field. Otherwise null is
                            // passed as the launch parameter.
                            string shareFileData = !string.IsNullOrEmpty(strLaunchData.ShareFileData) ?
                                JsonConvert.SerializeObject(new List<LaunchParamModel> {
                                    new LaunchParamModel
                                    { ShareFileData = strLaunchData.ShareFileData } }) :
                                null;

                            launchAppWithParamImpl(info, fallbackResource.RID, shareFileData, callbackid, (id, status) =>
                            {
                                invoke_launchResource_complete(id, status);
                            },fallbackResource : fallbackResource, iconurl : strResourceData.iconurl); 
                        }
                        else
                        {
                            Tracer.ConnectionLeasing.Trace("launchAppWithParamImpl::ResourceData not found in LaunchParams");
                        }
                    }
                    else
                    {
                        Tracer.ConnectionLeasing.Trace("launchAppWithParamImpl::Failed to deserialize LaunchParams");
                    }
                }
                catch (Exception)
                {
                    Tracer.ConnectionLeasing.Error("launchAppWithParamImpl::Exception while parsing ResourceData from LaunchParams");
                }
            }
            else
            {
                Tracer.ConnectionLeasing.Trace("launchAppWithParamImpl::LaunchParams null or empty");
            }
        }

        /// <summary>
        /// Resolves the RID on a pool thread, then continues on the dispatcher. A null result falls
        /// back to fallbackResource; a resource still null reports failure through
        /// ctxs_launchApp2_complete after the passthrough check. A resource that is already
        /// launching gets no callback. Otherwise a disabled store may be enabled through a dialog,
        /// and the launch runs on the thread pool while a self-removing handler reports success.
        /// </summary>
        private void launchAppWithParamImpl(CurrentStoreInfo info, String rid, String strJasonParam, String callbackid, Action<string, string> callBackFunction, IResource fallbackResource = null, string iconurl = null)
        {
            Tracer.Web.Trace("Enter launchAppWithParamImpl");

            Action<IResource> postRefresh = (resource) =>
            {
                Controller.SafeWpfDispatcherInvoke(() =>
                {
                    if (resource == null && fallbackResource != null)
                    {
                        Tracer.ConnectionLeasing.Trace("launchAppWithParamImpl::Failed to find resource in GALRIZO-Cache, falling back to the resource object from Web-Cache");
                        resource = fallbackResource;
                    }

                    if (resource != null)
                    {
                        switch (((ResourceBase)resource).ResourceType)
                        {
                            case ResourceType.PNAApplication:
                                Tracer.UI.Trace($"{DateTime.UtcNow.ToString("HH:mm:ss:fff")}: ResourceLaunchApp_Start");
                                break;
                            case ResourceType.PNADesktop:
                                Tracer.UI.Trace($"{DateTime.UtcNow.ToString("HH:mm:ss:fff")}: ResourceLaunchDesktop_Start");
                                break;
                            case ResourceType.SaasApplication:
                                Tracer.UI.Trace($"{DateTime.UtcNow.ToString("HH:mm:ss:fff")}: ResourceLaunchSaas_Start");
                                break;
                            default:
                                Tracer.UI.Trace($"{DateTime.UtcNow.ToString("HH:mm:ss:fff")}: ResourceLaunch_Start");
                                break;
                        }
                    }
                    else
                    {
                        Tracer.Web.Trace("launchAppWithParamImpl: resource is null, resource id : {0}", rid);
                        if (Controller.State.PassthroughHelper.IsPassthroughClient)
                        {
                            Tracer.Web.Trace("launchAppWithParamImpl: Session running in Passthrough");
                            // In a passthrough session, a RID ending with the published app name
                            // first gets a success callback so the web UI is not left waiting,
                            // then an error dialog. The failure callback below follows in either
                            // case.
                            if (rid != null && rid.EndsWith(Controller.State.PassthroughHelper.PublishedAppName))
                            {
                                Tracer.Web.Trace("launchAppWithParamImpl: RID is same as Passthrough Name");
                                //Webui should not be hanging on waiting this callback to proceed
                                callBackFunction.Invoke(callbackid, "success");
                                System.Windows.Forms.MessageBox.Show(AMResource.ErrorLaunchDesktopInPassThrough,
                                    BrandingHelper.BrandingHelper.BrandName, MessageBoxButtons.OK,
                                    MessageBoxIcon.Hand);
                            }
                        }
                        invoke_launchApp2_complete(callbackid, "failure");
                        return;
                    }


                    if (resource != null && !resource.IsLaunching)
                    {
                        bool continueLaunch = true;

                        // For a resource of a disabled store, declining the dialog ends the launch
                        // but still reports success. Accepting with the checkbox ticked clears the
                        // enabled flag and re-enables file type associations for each logically
                        // subscribed resource of that store. It then sets the user override on the
                        // store and refreshes only that store. Accepting without the checkbox
                        // launches without enabling the store.
                        if (!resource.Provider.Enabled)
                        {
                            //Show a message form and enable the store if but no notification app.
                            //After the store has been activated, the Refresh should be called to acknowledge the subscirption state chnage
                            ResourceMessageBox rMessageBox = ResourceMessageBox.LaunchDisabledAppMakeEnabled(web.WpfAppPickerWindow, resource, true);
                            rMessageBox.ShowDialog();

                            if (rMessageBox.DialogResult == false)
                            {
                                continueLaunch = false;
                                callBackFunction.Invoke(callbackid, "success");
                            }

                            if (continueLaunch)
                            {

                                if (rMessageBox.CheckBoxChecked == true)
                                {
                                    foreach (IResource r in Controller.State.Resources.Where(resourcex => (SubscriptionStateUtils.IsLogicallySubscribed(resourcex.State) && (resourcex.Provider != null) && (resourcex.Provider.ID == resource.Provider.ID))))
                                    {
                                        ResourceSubscriptionStateUtils.ClearFlag(r, SubscriptionState.ResourceEnabled);
                                        InstallAPI.EnableFTA(r);
                                    }

                                    //do the refresh only for the selected store
                                    resource.Provider.EnabledUserOverride = true;
                                    Controller.Refresh(RefreshMode.Ordering, CredUIMode.PreventUI, null, UserIntent.UserInitiated, resource.Provider);
                                }

                            }


                        }

                        if (continueLaunch)
                        {
                            // Success is reported only after IsLaunching has been seen true and
                            // then false. The handler is attached before the launch is queued, so
                            // the first change is not missed.
                            bool inprogress = false;
                            PropertyChangedEventHandler onStatusChanged = null;
                            onStatusChanged = (sender, args) =>
                            {
                                if (args.PropertyName != "IsLaunching")
                                    return;

                                if (resource.IsLaunching)
                                {
                                    // begin tracking according to state machine rule... a resource must have started a transitional state before we conclude that it has reached a stable state.  
                                    inprogress = true;
                                }
                                else
                                {
                                    // if (this resource is in a transitional state && current state is stable) || (somehow we never saw a transitional state)
                                    if (inprogress)
                                    {
                                        resource.PropertyChanged -= onStatusChanged;
                                        callBackFunction.Invoke(callbackid, "success");
                                    }
                                }
                            };

                            // subscribe to the resource's changes
                            resource.PropertyChanged += onStatusChanged;

                            // Controller.Launch runs on the thread pool so the dispatcher stays
                            // free while it works.
                            ThreadPool.QueueUserWorkItem((_) =>
                            {
                                Controller.Launch(resource, strJasonParam,iconurl);
                            });
                        }


                    }

                });
            };

            // this needs to happen on a background thread because the refresh must happen to sync
            // the logfs with the on-disk state, and a refresh action cannot be taken on the 
            // ui thread
            Task.Run(() =>
            {
                return ScriptHostHelper.ToResource(web, rid, info);
            }).ContinueWith(resource =>
            {
                // A resolved resource without its own browser resource id takes the fallback's.
                // When resolution returned null, this access throws and is only logged, and
                // postRefresh then substitutes the fallback.
                try
                {
                    //the existing ObrotroBrowserResourceID already has value of resorce found in the galrizo cache
                    //this code is to copy the value when the resource was from fallback resource
                    resource.Result.ObrotroBrowserResourceID = resource.Result.ObrotroBrowserResourceID ?? fallbackResource?.ObrotroBrowserResourceID;
                }
                catch (Exception ex)
                {
                    Tracer.Launch.Error(ex, "Loading ObrotroBrowserResourceID from fallback resource failed");
                }
                postRefresh.Invoke(resource.Result);
            });
        }

        /// <summary>
        /// Per-instance lock that serializes launchLocalApp calls.
        /// </summary>
        object positionChangeLocker = new object();
        #endregion



        /// <summary>
        /// For cloud accounts the callback id is stored first, and a result other than success
        /// leaves the callback pending for goOnlineComplete. A success, or any result for a
        /// non-cloud account, is answered at once and the stored id cleared.
        /// </summary>
        private void goOnline2(string store, string callbackid)
        {
            string result = web.GoOnline(store);
            if (web.isCloudAccount())
            {
                goOnlineCallbackId = callbackid;
                if (result != "success")
                {
                    return;
                }
            }
            InvokeScript("ctxs_goOnline_complete", new object[] { callbackid, result });
            goOnlineCallbackId = string.Empty;
        }

        /// <summary>
        /// Answers the pending goOnline callback once with the given status. With no pending id,
        /// the call is ignored.
        /// </summary>
        public void goOnlineComplete(string status)
        {
            if (!string.IsNullOrEmpty(goOnlineCallbackId))
            {
                InvokeScript("ctxs_goOnline_complete", new object[] { goOnlineCallbackId, status });
                goOnlineCallbackId = string.Empty;
            }
        }

        /// <summary>
        /// Resolves the RID on a pool thread, then on the dispatcher looks up the resource's icon
        /// URL in the cached enumeration. It launches much like the parameter overload and answers
        /// ctxs_launchApp_complete. An unresolved RID gets no callback except in the passthrough
        /// case, and neither does a resource already launching.
        /// </summary>
        private void launchAppImpl(CurrentStoreInfo info, String rid, String callbackid)
        {
            Tracer.Web.Trace("Enter launchAppImpl");
            string iconurl_app = null;
            Action<IResource> postRefresh = (resource) =>
            {
                Controller.SafeWpfDispatcherInvoke(() =>
                {
                    if (resource == null)
                    {
                        Tracer.Web.Trace("launchAppImpl: resource is null, resource id : {0}", rid);
                        // Passthrough support
                        if (Controller.State.PassthroughHelper.IsPassthroughClient)
                        {
                            Tracer.Web.Trace("launchAppImpl: Session running in Passthrough");
                            if (rid != null && rid.EndsWith(Controller.State.PassthroughHelper.PublishedAppName))
                            {
                                Tracer.Web.Trace("launchAppImpl: RID is same as Passthrough Name");
                                //Webui should not be hanging on waiting this callback to proceed
                                invoke_launchApp_comlete(callbackid, "success");
                                System.Windows.Forms.MessageBox.Show(AMResource.ErrorLaunchDesktopInPassThrough,
                                    BrandingHelper.BrandingHelper.BrandName, MessageBoxButtons.OK,
                                    MessageBoxIcon.Hand);
                            }
                        }
                        return;
                    }

                    if (resource != null && !resource.IsLaunching)
                    {
                        // The cached enumeration is stored under enum- plus the provider ID. Its
                        // resources array is searched for the entry whose id is the third
                        // @-separated piece of the RID; for example, S1@@app1 splits into S1, an
                        // empty piece and app1.
                        string scope = ("enum-" + resource.Provider.ID);
                        string enumresponse = sync_getItem(scope);

                        JObject joResponse = JObject.Parse(enumresponse);
                        var resourceList = JArray.Parse(JsonConvert.DeserializeObject<Dictionary<string, object>>(enumresponse)["resources"].ToString());
                        foreach (JObject resourcejObject in resourceList.Children<JObject>())
                        {
                            if (resourcejObject["id"].ToString() == rid.Split(new[] { '@' })[2])
                            {
                                // IR4.5 JIRA: ICAWEB-17293 - the applications icons are mixed up on workspace page
                                iconurl_app = resourcejObject["iconurl"].ToString();
                                break;
                            }

                        }


                        bool continueLaunch = true;

                        if (!resource.Provider.Enabled)
                        {
                            //Show a message form and enable the store if but no notification app.
                            //After the store has been activated, the Refresh should be called to acknowledge the subscirption state chnage
                            ResourceMessageBox rMessageBox = ResourceMessageBox.LaunchDisabledAppMakeEnabled(web.WpfAppPickerWindow, resource, true);
                            rMessageBox.ShowDialog();

                            if (rMessageBox.DialogResult == false)
                            {
                                continueLaunch = false;
                                invoke_launchApp_comlete(callbackid, "success");
                            }

                            if (continueLaunch)
                            {

                                if (rMessageBox.CheckBoxChecked == true)
                                {
                                    foreach (IResource r in Controller.State.Resources.Where(resourcex => (SubscriptionStateUtils.IsLogicallySubscribed(resourcex.State) && (resourcex.Provider != null) && (resourcex.Provider.ID == resource.Provider.ID))))
                                    {
                                        ResourceSubscriptionStateUtils.ClearFlag(r, SubscriptionState.ResourceEnabled);
                                        InstallAPI.EnableFTA(r);
                                    }

                                    //do the refresh only for the selected store
                                    resource.Provider.EnabledUserOverride = true;
                                    Controller.Refresh(RefreshMode.Ordering, CredUIMode.PreventUI, null, UserIntent.UserInitiated, resource.Provider);
                                }

                            }


                        }

                        if (continueLaunch)
                        {
                            bool inprogress = false;
                            PropertyChangedEventHandler onStatusChanged = null;
                            onStatusChanged = (sender, args) =>
                            {
                                if (args.PropertyName != "IsLaunching")
                                    return;

                                if (resource.IsLaunching)
                                {
                                    // begin tracking according to state machine rule... a resource must have started a transitional state before we conclude that it has reached a stable state.  
                                    inprogress = true;
                                }
                                else
                                {
                                    // if (this resource is in a transitional state && current state is stable) || (somehow we never saw a transitional state)
                                    if (inprogress)
                                    {
                                        resource.PropertyChanged -= onStatusChanged;
                                        invoke_launchApp_comlete(callbackid, "success");
                                    }
                                }
                            };

                            // subscribe to the resource's changes
                            resource.PropertyChanged += onStatusChanged;

                            ThreadPool.QueueUserWorkItem((_) =>
                            {
                                Controller.Launch(resource, "", iconurl_app);
                            });
                        }

                    }

                });
            };

            // this needs to happen on a background thread because the refresh must happen to sync
            // the logfs with the on-disk state, and a refresh action cannot be taken on the 
            // ui thread
            Task.Run(() =>
            {
                return ScriptHostHelper.ToResource(web, rid, info);
            }).ContinueWith(resource => {
                postRefresh.Invoke(resource.Result);
            });
        }

        /// <summary>
        /// Sets the CtxsDeviceId cookie to hostName within a cookie header string. An existing pair
        /// is replaced in place: with hostName PC1, a=1; CtxsDeviceId=old becomes
        /// a=1;CtxsDeviceId=PC1, because the pieces are rejoined with a bare semicolon. A blank
        /// header becomes CtxsDeviceId=PC1, and any other header gets ; CtxsDeviceId=PC1 appended.
        /// A blank hostName returns an empty string.
        /// </summary>
        public string GetCookieValue(string hostName, string cookieValue)
        {
            if (string.IsNullOrWhiteSpace(hostName))
            {
                return string.Empty;
            }
            if (cookieValue.Contains("CtxsDeviceId"))
            {
                var cookies = cookieValue.Split(';');
                for (int i = 0; i < cookies.Length; i++)
                {
                    if (cookies[i].Contains("CtxsDeviceId"))
                    {
                        cookies[i] = "CtxsDeviceId=" + hostName;
                        cookieValue = string.Join(";", cookies);
                        break;
                    }
                }
            }
            else if (string.IsNullOrWhiteSpace(cookieValue))
            {
                cookieValue = "CtxsDeviceId=" + hostName;
            }
            else
            {
                cookieValue = cookieValue + "; CtxsDeviceId=" + hostName;
            }
            return cookieValue;
        }

        /// <summary>
        /// Maps the URL to a file under the current site directory and writes a tinted copy, named
        /// after the colour, if it does not already exist. It then answers
        /// ctxs_recolorImage_complete with the recoloured URL. Paths outside the site directory,
        /// paths whose .. segments cannot be collapsed and missing files return with no callback.
        /// </summary>
        private void recolorImage2(CurrentStoreInfo info, string url, int red, int green, int blue, bool blend, string handle)
        {
            //Prase the url passed into legit local file path
            if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                url = url.Substring("file:///".Length);
            }

            string localpath = Uri.UnescapeDataString(new Uri(url).LocalPath);
            if (!Path.IsPathRooted(localpath))
            {
                // A relative path is taken as relative to the current site directory.
                localpath = Path.Combine(info.CurrentSiteDirectory, localpath);
            }

            // Each pass removes one \..\ together with the directory before it, so
            // C:\site\a\..\b.png becomes C:\site\b.png. When no separator comes before the ..
            // segment, the method stops without replying.
            while (true)
            {
                // check if the recolor path contains "\" which would automatically increase the directory level by 1
                // only valid path that contains "\..\" is .... which signifies one directory up. any other path that contains more than one level of \..\ is considred invalid 
                // and will not be permitted
                int c = localpath.IndexOf(@"\..\", StringComparison.OrdinalIgnoreCase);
                if (c == -1)
                {
                    break;
                }
                int c2 = localpath.LastIndexOf('\\', c - 1);

                // If the last index of a \ wasn't found then the path is either not formed correctly or deeper than what is permitted
                if (c2 == -1)
                {
                    Tracer.Web.Trace("Warning access to file outside of web directory:{0}", localpath);
                    return;
                }


                localpath = String.Format("{0}{1}", localpath.Substring(0, c2), localpath.Substring(c + 3));

            }

            // After collapsing, the path must start with the site directory, compared without
            // case.
            if (!localpath.StartsWith(info.CurrentSiteDirectory, StringComparison.OrdinalIgnoreCase))
            {
                // error - trying to access file outside of root directory - we must stop as this is a file system exploit
                Tracer.Web.Trace("Warning access to file outside of web directory:{0}", localpath);
                return;
            }

            if (!File.Exists(localpath))
            {
                // fail silently. CTXGFX-4432 - Local App Access - the code that invokes this does not expect a response
                return;
            }

            // load file - get extension and name to reform new colorised name for this image
            string ext = Path.GetExtension(localpath);
            // Each channel is written as two uppercase hex digits, so 255, 128 and 0 give _FF8000,
            // and icon.png becomes icon_FF8000.png beside the original. An existing file of that
            // name is reused without redrawing.
            string name = string.Format("_{0,2:X2}{1,2:X2}{2,2:X2}", red, green, blue);
            string recolorpath = localpath.Substring(0, localpath.Length - ext.Length) + name + ext;

            if (!File.Exists(recolorpath))
            {
                // create a new bitmap as a copy of the input one
                // this method copies 64 channel bitmaps into 32 bit bitmaps if there is no mask file (which reduces brightness) - the purpose of this function is to improve this so the images are correct
                // also loads 256 colour bitmaps - the purpose here to re-implement that feature!
                using (var originalbitmap = new System.Drawing.Bitmap(localpath))
                {
                    int width = originalbitmap.Width;
                    int height = originalbitmap.Height;

                    for (int y = 0; y < height; y++)
                    {
                        for (int x = 0; x < width; x++)
                        {
                            // With blend, each pixel's red channel scales the target colour;
                            // without it, the factor is 255 and the target colour is used as it
                            // is. Alpha is kept. For red 200 and a target of 255, 128, 0, the new
                            // pixel is 200, 100, 0, since integer division truncates 200*128/255.
                            System.Drawing.Color oldpixel = originalbitmap.GetPixel(x, y);

                            // only 24bit bitmaps are blendable, this is always 255 if they didn't set blend or 32bit bitmaps
                            int blendvalue = blend ? oldpixel.R : 255;

                            // calculate new colors based on original pixel to get correct brightness values
                            System.Drawing.Color newpixel = System.Drawing.Color.FromArgb(oldpixel.A, blendvalue * red / 255, blendvalue * green / 255, blendvalue * blue / 255);
                            originalbitmap.SetPixel(x, y, newpixel);
                        }
                    }

                    originalbitmap.Save(recolorpath);
                }
            }

            // The reply URL is the url after any file prefix was trimmed, with the same suffix
            // inserted before the extension, and then unescaped.
            string recoloredUrl = Uri.UnescapeDataString(url.Substring(0, url.Length - ext.Length) + name + ext);
            InvokeScript("ctxs_recolorImage_complete", new object[] { handle, recoloredUrl });
        }

        // Perform an account enumeration from the pnaclient and send it back to webjs
        // requestBody is the POST data
        private void pnarequest2(string store, string requestType, string requestBody, bool allowauthui, string callbackid)
        {
            // Only a store whose provider is a PNAgentClient is queried, and its response text is
            // sent with success. An exception from the request sends failure with an empty body,
            // and so does an unknown store or another provider type.
            IProvider provider = Controller.State.Providers.FirstOrDefault(p => (p.ID == store));

            if (provider != null)
            {
                PNAgentClient pnaCLient = provider as PNAgentClient;
                if (pnaCLient != null)
                {
                    //Leavig error codes like webuicallbacks
                    string status;
                    string resultString;

                    try
                    {
                        resultString = pnaCLient.DoRequest(requestType, requestBody, allowauthui);
                        status = "success";
                    }
                    catch (Exception)
                    {
                        status = "failure";
                        resultString = "";
                    }
                    
                    InvokeScript("ctxs_pnaRequest_complete", new object[] { callbackid, status, resultString});
                    return;
                }


                

            }

            InvokeScript("ctxs_pnaRequest_complete", new object[] { callbackid, "failure", "" });
        }

        /// <summary>
        /// Wraps the id, type, payload and optional meta into an Event and sends it to the web UI
        /// through the event bus. Every caller here passes a fresh GUID as the id.
        /// </summary>
        private void CreateEventAndDispatchToWeb(string id, string type, dynamic payload, dynamic meta = null)
        {
            eventBus.DispathEventToWebUI(new Event(id, type, payload, meta));
        }

        /// <summary>
        /// These values are sent by name to ctxs_launchLocalApp_complete, so renaming one changes
        /// what the web UI receives.
        /// </summary>
        public enum LaunchAppStatus
        {
            Success,
            Error,
            ErrorFileNotFound
        }
    }
}
