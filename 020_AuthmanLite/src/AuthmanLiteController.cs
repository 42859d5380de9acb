/*
 * Bridges native code to the AML script running in the main view and hosts the login web view.
 * Each request gets a GUID id and a context stored in requestMap, and then amlMainBridge is
 * called. A completion method such as SetResponse later removes that id and releases the caller,
 * either by unblocking it or by completing its Task. The bridges, map, dispatcher and instance are
 * static and shared. The constructor (or SetTestPremise followed by the constructor) must run
 * before any request, and Dispose clears this state again. Showing, hiding and exiting the login
 * page also restore the host window and raise login events.
 */
using Dazzle;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using Browsers;
using Dazzle.BaseClassLibrary;
using Dazzle.BaseClassLibrary.Utility;
using Dazzle.Browsers;
using Dazzle.Browsers.CustomEventHandler;
using Dazzle.Logger;
using Dazzle.Model;
using Newtonsoft.Json;
using SentryCrashReportingHelper;
using Shared;
using EventManager = Shared.EventManager;
using Grids = Dazzle.BaseClassLibrary.Grids;

namespace AuthmanLite
{
    [ComVisibleAttribute(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class AuthmanLiteController : IAuthmanLiteController
    {
        public IGalretiaWebBrowser AuthmanliteMainView { get; set; }
        public IGalretiaWebBrowser AuthmanliteLoginView { get; set; }

        /// <summary>
        /// Static and created only when null, so a second controller reuses the bridges that were
        /// bound to the first one until Dispose clears them.
        /// </summary>
        private static IAuthmanliteMainBridge amlMainBridge;
        private static AuthmanliteLoginBridge amlLoginBridge;

        public static ICTXBrowserFactory browserFactory;
        private IHostIndexControls hostIndexControl;
        public WindowVisibilityState StoredHostWindowVisibilityState { get; set; }
        /// <summary>
        /// When true, the constructor skips creating the factory, map, dispatcher and cryptography,
        /// so SetTestPremise must already have supplied them; _friendlyName then stays null.
        /// </summary>
        public static bool isTestInstance = false;
        private static IAuthmanLiteController _instance;
        public static ICryptography cryptography;
        /// <summary>
        /// When true, HideLoginWindow shows the SelfService view after success and does not raise
        /// UserLoggedInEvent.
        /// </summary>
        public static bool isCurrentProviderAllAccounts = false;

        public string referenceUri { get; set; }
        private static bool isAMLWindowOpen;
        private readonly string _friendlyName;
        /// <summary>
        /// Filled only by SetLoggedOffComplete. ClearState and ClearStateForStore load its first
        /// entry only when it holds exactly one URL.
        /// </summary>
        public static string[] webLogOffUrls;

        public static IDispatcher Dispatcher { get; set; }
        /// <summary>
        /// Maps request id to its context. An entry is added before the bridge call and removed by
        /// the first completion for that id.
        /// </summary>
        private static ConcurrentDictionary<string, IAMLRequestContext> requestMap;
        private string webViewType;

        /// <summary>
        /// Set by CleanExit. While true, request methods return an aborted response or false
        /// without touching the bridge.
        /// </summary>
        public static bool IsShuttingDown = false;

        public Grids StoredGridBeforeLogin = Grids.LogonPortal;
        /// <summary>
        /// False when no controller exists or AuthmanLite is unsupported, whatever the stored flag
        /// says. For example, flag true with Config.AuthmanLiteSupported false reads as false.
        /// </summary>
        public static bool IsAMLWindowOpen { get { return _instance == null ? false : Config.AuthmanLiteSupported && isAMLWindowOpen; } private set { isAMLWindowOpen = value; } }

        public bool IsAuthmanLiteReady { get; set; }

        public event EventHandler AuthmanLiteReadyEvent;

        public event EventHandler RefreshFlowTriggeredEvent;

        public event EventHandler UserLoggedInEvent;

        public bool IsSilentLoginInProgress { get; set; }

        /// <summary>
        /// Must be called before the constructor, so that the constructor's null checks keep the
        /// injected main bridge instead of creating one.
        /// </summary>
        public static void SetTestPremise(Dazzle.Browsers.ICTXBrowserFactory factory, Dazzle.Model.IDispatcher dispatcher, ConcurrentDictionary<string, IAMLRequestContext> map, IAuthmanliteMainBridge authmanliteMainBridge, ICryptography cryptography)
        {        
            isTestInstance = true;            
            browserFactory = factory;
            requestMap = map;
            Dispatcher = dispatcher;
            amlMainBridge = authmanliteMainBridge;
            AuthmanLiteController.cryptography = cryptography;
        }

        public AuthmanLiteController(IHostIndexControls wpfRoot, IGalretiaWebBrowser mainView, ICallsToJavascript mainView_comms, IBrowserEnvironment browserEnvironment)
        {
            if (!isTestInstance)
            {
                browserFactory = new GALRETIABrowserFactory();
                requestMap = new ConcurrentDictionary<string, IAMLRequestContext>();
                Dispatcher = CurrentDispatcherWrapper.Instance;
                // Tokens are protected per user when they are stored, and at machine scope
                // otherwise.
                cryptography = new Cryptography(Config.StoreAuthenticationTokens ? ProtectionMode.CurrentUser : ProtectionMode.LocalMachine);
                _friendlyName = "AuthmanliteLoginView";
                Tracer.AML.Trace("Initializing authmanLite module...");
            }

            // The transaction header starts empty. ShowLoginWindowHelper fills it per login when
            // the view is an EdgeBrowser.
            var browserOption = new BrowserOptions
            {
                additionalHeaders = new Dictionary<string, string>
                {
                    {"Obrotro-TransactionId", string.Empty }
                }
            };

            AuthmanliteLoginView = browserFactory.GetBrowser(environment: browserEnvironment, name: _friendlyName, options: browserOption);
            AuthmanliteMainView = mainView;

            hostIndexControl = wpfRoot;

            amlMainBridge = amlMainBridge ?? new AuthmanliteMainBridge(this, mainView_comms, cryptography);
            // The script in the main view reaches amlMainBridge under the name "ctxsNative". The
            // login page reaches amlLoginBridge under "external".
            AuthmanliteMainView.SetJavaScriptObjectRepository(amlMainBridge, "ctxsNative");

            ICallsToJavascript authmanliteView_comms = new CallsToJavascript(AuthmanliteLoginView);
            amlLoginBridge = amlLoginBridge ?? new AuthmanliteLoginBridge(this, authmanliteView_comms, new DeviceIdHelper());
         AuthmanliteLoginView.SetJavaScriptObjectRepository(amlLoginBridge, "external",false);

            hostIndexControl.InitialiseViewProperties(AuthmanliteLoginView.GetUIElement, Visibility.Visible);
            hostIndexControl.AddElementToGrid(AuthmanliteLoginView.GetUIElement, Grids.CDFAMLWebview);
            // Set only after the views and bridges are wired, so GetInstance and IsAMLWindowOpen
            // never see a half-built controller.
            _instance = this;

            //Loading browser control.
            AuthmanliteLoginView.LoadURL("about:blank");
        }

        /// <summary>
        /// TryRemove makes completion one-shot: an unknown or repeated id is ignored. Response is
        /// stored before GotResponse so the released caller reads it.
        /// </summary>
        public void SetResponse(string id, IAMLResponse amlResponse)
        {
            Tracer.AML.Trace(TraceKind.Info, $"SetResponse called for id : {id}");

            if (requestMap.TryRemove(id, out IAMLRequestContext reqContext))
            {
                reqContext.Response = amlResponse;
                reqContext.GotResponse();
            }
        }

        /// <summary>
        /// Stores the logoff URLs parsed from a JSON string array before releasing the waiter.
        /// ClearStateForStore therefore sees this store's URLs once WaitForResponse returns.
        /// Response on the context is left unchanged.
        /// </summary>
        public void SetLoggedOffComplete(string id, string webLogoffUrl)
        {
            Tracer.AML.Trace(TraceKind.Info, $"SetLoggedOffComplete called for id : {id}, webLogoffUrl: {webLogoffUrl}");
            webLogOffUrls = JsonConvert.DeserializeObject<string[]>(webLogoffUrl);
            if (requestMap.TryRemove(id, out IAMLRequestContext reqContext))
            {
                reqContext.GotResponse();
            }
        }

        /// <summary>
        /// Wraps the raw reply text so that getCachedPrimaryTokenEntry can read it back from
        /// Response.Response.
        /// </summary>
        public void getCachedPrimaryTokenEntryComplete(string id, string response)
        {
            Tracer.AML.Trace(TraceKind.Info, $"getCachedPrimaryTokenEntryComplete called for id : {id} & reponse is empty? {string.IsNullOrEmpty(response)}");
            if (requestMap.TryRemove(id, out IAMLRequestContext reqContext))
            {
                var amlResponse = new AMLResponse
                {
                    Response = response
                };
                reqContext.Response = amlResponse;
                reqContext.GotResponse();
            }
        }

        public void getCachedOIDCTokensEntryComplete(string id, string response)
        {
            Tracer.AML.Trace(TraceKind.Info, $"getCachedOIDCTokensEntryComplete called for id : {id} & reponse is empty? {string.IsNullOrEmpty(response)}");

            if (requestMap.TryRemove(id, out IAMLRequestContext reqContext))
            {
                var amlResponse = new AMLResponse
                {
                    Response = response
                };
                reqContext.Response = amlResponse;
                reqContext.GotResponse();
            }
        }

        /// <summary>
        /// Convert.ToBoolean takes "true" or "True" as true, and null or "false" as false; any
        /// other text throws FormatException.
        /// </summary>
        public void SetLoggedOnState(string id, string response)
        {
            Tracer.AML.Trace(TraceKind.Info, $"SetLoggedOnState called for id : {id}");

            if (requestMap.TryRemove(id, out IAMLRequestContext reqContext))
            {
                reqContext.LoggedOnState = Convert.ToBoolean(response);
                reqContext.GotResponse();
            }
        }

        /// <summary>
        /// Returns the last constructed controller, or null before construction and after Dispose.
        /// </summary>
        public static IAuthmanLiteController GetInstance()
        {
            return _instance;
        }

        /// <summary>
        /// Blocks the calling thread until the completion for the generated id arrives. A
        /// caller-supplied context must be blocking, because a non-blocking one has no event and
        /// WaitForResponse would return at once.
        /// </summary>
        public IAMLResponse SendReceive(string requestParamsString, string body, string headers, IAMLRequestContext reqContext = null)
        {
            if (IsShuttingDown)
            {
                return new AMLResponse { ErrorCode = AMLErrors.AuthmanliteErrorCodes.AML_REQUEST_ABORTED.ToString() };
            }

            var requestContext = reqContext ?? new AMLRequestContext(true);
            var id = GenerateRequestId();

            // Registered before the bridge call, so a reply that arrives immediately still finds
            // its context.
            requestMap.TryAdd(id, requestContext);

            Tracer.AML.Trace(TraceKind.Info, $"SendReceive id : {id}");
            amlMainBridge.SendReceive(requestParamsString, body, headers, id);

            requestContext.WaitForResponse();

            return requestContext.Response;
        }

        /// <summary>
        /// Awaits the completion Task instead of blocking. A caller-supplied context must be
        /// non-blocking, because a blocking one yields a null Task and awaiting it throws.
        /// </summary>
        public async Task<IAMLResponse> SendReceiveAsync(string requestParamsString, string body, string headers, IAMLRequestContext reqContext = null)
        {
            if (IsShuttingDown)
            {
                return new AMLResponse { ErrorCode = AMLErrors.AuthmanliteErrorCodes.AML_REQUEST_ABORTED.ToString() };
            }

            var requestContext = reqContext ?? new AMLRequestContext(false);
            var id = GenerateRequestId();

            requestMap.TryAdd(id, requestContext);

            Tracer.AML.Trace(TraceKind.Info, $"SendReceiveAsync id : {id}");

            amlMainBridge.SendReceive(requestParamsString, body, headers, id);

            return await requestContext.WaitForResponseCompletion();
        }

        /// <summary>
        /// Same flow as SendReceiveAsync, but sent through the bridge's SendReceiveWithToken.
        /// </summary>
        public async Task<IAMLResponse> SendReceiveAsyncWithToken(string requestParamsString, string body, string headers, IAMLRequestContext reqContext = null)
        {
            if (IsShuttingDown)
            {
                return new AMLResponse { ErrorCode = AMLErrors.AuthmanliteErrorCodes.AML_REQUEST_ABORTED.ToString() };
            }

            var requestContext = reqContext ?? new AMLRequestContext(false);
            var id = GenerateRequestId();

            requestMap.TryAdd(id, requestContext);

            Tracer.AML.Trace(TraceKind.Info, $"SendReceiveWithToken id : {id}");

            amlMainBridge.SendReceiveWithToken(requestParamsString, body, headers, id);

            return await requestContext.WaitForResponseCompletion();
        }

        /// <summary>
        /// A new GUID string per request keeps ids in requestMap distinct.
        /// </summary>
        private string GenerateRequestId()
        {
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Subscribed only while a login is shown. When a load finishes, the dispatcher thread
        /// makes the host window visible, switches to the login view, raises the page-loaded events
        /// and starts the offline banner timer. The open flag becomes true here, not when the load
        /// starts.
        /// </summary>
        public void OnLoadingStateChanged(object sender, CtxLoadingStateChangedEventArgs args)
        {
            //Make Window visible once Browser loading done.
            if (!args.IsLoading)
            {
                Dispatcher.Invoke(() =>
                {
                    hostIndexControl.WindowVisibilityState = new WindowVisibilityState()
                    {
                        IsOnScreen = true
                    };

                    hostIndexControl.CurrentView = View.AuthmanliteLoginView;
                    EventManager.SendEvent("AddAccountFlowFinished", this, new AddAccountFlowFinishedEventArgs(DateTime.Now));
                    EventManager.SendEvent("LoginPageLoaded", this, new LoginPageLoadedEventArgs(DateTime.Now));
                    Tracer.AML.Trace(DateTime.UtcNow.ToString("HH:mm:ss:fff") + ": LoginPageLoaded, AddAccountFlowFinished events fired");
                    IsAMLWindowOpen = true;
                    hostIndexControl.StartTryOfflineBannerTimer();
                });
            }
        }

        /// <summary>
        /// Expects a JSON object with startUrl, referenceUri, webViewType and transactionId.
        /// </summary>
        public void ShowLoginWindow(string param)
        {
            var deserialize = JsonConvert.DeserializeObject<LoginWindowParams>(param);
            ShowLoginWindowHelper(deserialize.startUrl, deserialize.referenceUri, deserialize.webViewType, deserialize.transactionId);
        }

        /// <summary>
        /// ConfigUrl and SspHandle are updated on every call. Everything else runs only when no
        /// login window is open.
        /// </summary>
        private void ShowLoginWindowHelper(string url, string refUri, string webViewType, string transactionId = "")
        {
            AuthmanliteLoginView.ConfigUrl = refUri;
            AuthmanliteLoginView.SspHandle = hostIndexControl.SspHandle;
            if (!IsAMLWindowOpen)
            {
                this.referenceUri = refUri;

                AuthmanliteLoginView.LoadingStateChanged += OnLoadingStateChanged;
                AuthmanliteLoginView.OnOIDCAuthCompleteEvent += OnOIDCAuthCompletedEventArgs;

                this.webViewType = webViewType;
  
                // Captured here so that HideLoginWindow can put the host window back as it was
                // before the login.
                StoredHostWindowVisibilityState = hostIndexControl.WindowVisibilityState;

                Tracer.AML.Trace(TraceKind.Info, "Call to show login window, url : " + UrlHandler.GetUrlForLogs(url) + ", hostvisibility before login : " + $"{StoredHostWindowVisibilityState.IsOnScreen}");

                EventManager.SendEvent("LoginStarted", this, new LoginStartedEventArgs(DateTime.Now, refUri));
                Tracer.AML.Trace(DateTime.UtcNow.ToString("HH:mm:ss:fff") + ": LoginStarted event fired");

                // Only an EdgeBrowser gets the transaction id header. Other browsers keep the
                // empty value set in the constructor.
                if (AuthmanliteLoginView is EdgeBrowser edgeBrowser)
                {
                    edgeBrowser.browserOptions.additionalHeaders["Obrotro-TransactionId"] = transactionId;
                }

                // Turned back off at the end of HideLoginWindow.
                AuthmanliteLoginView.RecordNavigationUrls = true;

                AuthmanliteLoginView.LoadURL(url);

                // Setting the account information like store name and url
                hostIndexControl.UpdateStoreNameAndUrl(refUri);

                SentryCrashReporting.AddBreadCrumb($"Login page rendered for url {UrlHandler.GetUrlForLogs(url)}", "SelfService", SentryCrashReporting.BreadcrumbLevel.Info);
            }
        }

        /// <summary>
        /// A completed OIDC auth is treated as success, with the event's Url passed on as the state
        /// context.
        /// </summary>
        private void OnOIDCAuthCompletedEventArgs(object sender, OidcAuthCompletedEventArgs e)
        {
            ExitLoginPage(e.Url, LoginPageAction.AuthSuccess);
        }

        /// <summary>
        /// This function happens when login window is really closed.
        /// </summary>
        public void HostWindowClosed(string stateContext)
        {
            // Ignored when no login window is open. Unlike ExitLoginPage, this leaves the view and
            // the host window state unchanged.
            if (!IsAMLWindowOpen)
                return;

            amlMainBridge.InformAMLAboutExit(stateContext, referenceUri, webViewType);

            ClearFlagAndEventHandler();
        } 

        /// <summary>
        /// Removing a handler that is not subscribed does nothing, so a repeated call leaves
        /// subscriptions unchanged. referenceUri is cleared here, so anything that needs it must
        /// run first.
        /// </summary>
        private void ClearFlagAndEventHandler()
        {
            AuthmanliteLoginView.LoadingStateChanged -= OnLoadingStateChanged;
            AuthmanliteLoginView.OnOIDCAuthCompleteEvent -= OnOIDCAuthCompletedEventArgs;

            IsAMLWindowOpen = false;
            referenceUri = null;
        }

        /// <summary>
        /// The view becomes Loading only on AuthSuccess when the provider is not all accounts and
        /// config comes from SelfService. For example, a failure, or success with
        /// isCurrentProviderAllAccounts true, gives SelfService.
        /// </summary>
        public void HideLoginWindow(LoginPageAction action)
        {
            ClearFlagAndEventHandler();

            // Send a notification to SelfService to load
            if (action == LoginPageAction.AuthSuccess && !isCurrentProviderAllAccounts && Config.ConfigAccountFromSelfService)
            {
                UserLoggedInEvent?.Invoke(this, EventArgs.Empty);
            }
            
            hostIndexControl.CurrentView = action == LoginPageAction.AuthSuccess && !isCurrentProviderAllAccounts && Config.ConfigAccountFromSelfService ? View.Loading : View.SelfService;
            
            // Loading a blank page unloads the login page so that it does not stay in the view.
            AuthmanliteLoginView.LoadURL("about:blank");
            hostIndexControl.WindowVisibilityState = StoredHostWindowVisibilityState;

            Tracer.AML.Trace(TraceKind.Info, "Call to hide login window, hostvisibility after login : " + $"{StoredHostWindowVisibilityState.IsOnScreen}");

            if (action == LoginPageAction.AuthSuccess)
            {
                EventManager.SendEvent("LoginFinished", this, new LoginFinishedEventArgs(DateTime.Now));
                EventManager.SendEvent("WorkspaceLoadStarted", this, new WorkspaceLoadStartedEventArgs(DateTime.Now));
                Tracer.AML.Trace(DateTime.UtcNow.ToString("HH:mm:ss:fff") + ": LoginFinished, WorkspaceLoadStarted events fired");
                // InitCLSyncController runs on the dispatcher thread after the success events have
                // been raised.
                Dispatcher.Invoke(() =>
                {
                    hostIndexControl.InitCLSyncController();
                });
            }
            else
            {
                EventManager.SendEvent("LoginFailed", this, new LoginFailedEventArgs(DateTime.Now));
                Tracer.AML.Trace(DateTime.UtcNow.ToString("HH:mm:ss:fff") + ": LoginFailed event fired");
            }

            AuthmanliteLoginView.RecordNavigationUrls = false;

            SentryCrashReporting.AddBreadCrumb($"Login page closed with status {action}", "SelfService", SentryCrashReporting.BreadcrumbLevel.Info);
        }

        /// <summary>
        /// This function is called by loginview bridge exit function to send a inform signal to AML and exit login page.
        /// </summary>
        public void ExitLoginPage(string stateContext, LoginPageAction action)
        {
            Tracer.AML.Trace(TraceKind.Info, "Call to exit login page");
            
            // Must come before HideLoginWindow, which clears referenceUri through
            // ClearFlagAndEventHandler.
            InformAMLAboutExit(stateContext);

            HideLoginWindow(action);
        }

        public void InformAMLAboutExit(string stateContext)
        {
            amlMainBridge.InformAMLAboutExit(stateContext, referenceUri, webViewType);
        }

        /// <summary>
        /// Blocks until the storage-clear completion arrives. It then either loads the single web
        /// logoff URL or deletes the login view's cookies; for example, two stored URLs lead to
        /// DeleteCookies. Any exception is logged and not rethrown.
        /// </summary>
        public void ClearState(IAMLRequestContext reqContext = null)
        {
            if (IsShuttingDown)
            {
                return;
            }

            try
            {
                Tracer.AML.Trace(TraceKind.Info, $"Invoking clearStorage AML");
                var id = GenerateRequestId();
                var requestContext = reqContext ?? new AMLRequestContext(true);
                requestMap.TryAdd(id, requestContext);

                amlMainBridge.ClearStorage(id);

                requestContext.WaitForResponse();

                if (Config.WebLogoffUrlSupport && webLogOffUrls?.Length == 1)
                {
                    Tracer.AML.Trace(TraceKind.Info, $"Invoking LoadWebLogoffUrl");
                    LoadWebLogoffUrl();
                }
                else
                {
                    Tracer.AML.Trace(TraceKind.Info, $"Invoking DeleteCookies");
                    DeleteCookies();
                }
            }
            catch(System.Exception e)
            {
                Tracer.AML.Trace("Error while clearing state for AML", e);
            }
        }

        /// <summary>
        /// Runs LoadURL on a thread-pool thread. Callers do not await it, so ClearState returns
        /// before the page loads.
        /// </summary>
        public async void LoadWebLogoffUrl()
        {
            await Task.Run(() =>
            {                
                AuthmanliteLoginView.LoadURL(webLogOffUrls[0]);
            });
        }

        /// <summary>
        /// Logs off one store. Its completion comes through SetLoggedOffComplete, which sets
        /// webLogOffUrls before this method's wait ends.
        /// </summary>
        public void ClearStateForStore(string referenceUri, IAMLRequestContext reqContext = null)
        {
            if (IsShuttingDown)
            {
                return;
            }

            try
            {
                Tracer.AML.Trace(TraceKind.Info, $"Invoking clearStorage for particular store AML");
                var id = GenerateRequestId();
                var requestContext = reqContext ?? new AMLRequestContext(true);
                requestMap.TryAdd(id, requestContext);

                amlMainBridge.LogOff(id, referenceUri);

                requestContext.WaitForResponse();

                if (Config.WebLogoffUrlSupport && webLogOffUrls?.Length == 1)
                {
                    Tracer.AML.Trace(TraceKind.Info, $"Invoking LoadWebLogoffUrl");
                    LoadWebLogoffUrl();
                }
                else
                {
                    Tracer.AML.Trace(TraceKind.Info, $"Invoking DeleteCookies");
                    DeleteCookies();
                }
            }
            catch(System.Exception)
            {
                Tracer.AML.Trace("Error while clearing state for AML");
            }
        }

        /// <summary>
        /// Setting IsShuttingDown first makes new requests fail fast. Every pending request is then
        /// completed with the same aborted response; removal through SetResponse is valid during
        /// the loop because Keys is a snapshot.
        /// </summary>
        public void CleanExit()
        {
            AuthmanLiteReadyEvent = null;

            IsShuttingDown = true;

            Tracer.AML.Trace("CleanExit was called - aborting all pending requests ...");

            // Abort all outstanding requests

            var amlRes = new AMLResponse
            {
                ErrorCode = AMLErrors.AuthmanliteErrorCodes.AML_REQUEST_ABORTED.ToString()
            };

            foreach (var requestId in requestMap.Keys)
            {
                SetResponse(requestId, amlRes);
            }
        }

        /// <summary>
        /// Returns false when shutting down. A request aborted by CleanExit also yields false,
        /// since LoggedOnState is then never set.
        /// </summary>
        public bool IsLoggedOnToAuthService(string tokenServiceUrl, IAMLRequestContext reqContext = null)
        {
            if (IsShuttingDown)
            {
                return false;
            }

            var requestContext = reqContext ?? new AMLRequestContext(true);
            var id = GenerateRequestId();

            requestMap.TryAdd(id, requestContext);

            amlMainBridge.IsLoggedOnToAuthService(tokenServiceUrl, id);
            requestContext.WaitForResponse();

            Tracer.AML.Trace(TraceKind.Info, $"IsLoggedOnToAuthService id : {id}, logged on to store: {tokenServiceUrl} with status: {requestContext.LoggedOnState}");

            return requestContext.LoggedOnState;
        }

        /// <summary>
        /// Blocks until getCachedPrimaryTokenEntryComplete supplies the reply text. If CleanExit
        /// aborts the request, Response.Response is null and null is returned.
        /// </summary>
        public string getCachedPrimaryTokenEntry(string tokenMessage, IAMLRequestContext reqContext = null)
        {
            var requestContext = reqContext ?? new AMLRequestContext(true);
            var id = GenerateRequestId();

            requestMap.TryAdd(id, requestContext);

            amlMainBridge.GetCachedPrimaryTokenEntry(id, tokenMessage);
            requestContext.WaitForResponse();

            Tracer.AML.Trace(TraceKind.Info, $"response received for getCachedPrimaryTokenEntry request with id : {id}");

            return requestContext.Response.Response;
        }

        public string getCachedOIDCTokensEntry(string tokenMessage, IAMLRequestContext reqContext = null)
        {
            var requestContext = reqContext ?? new AMLRequestContext(true);
            var id = GenerateRequestId();

            requestMap.TryAdd(id, requestContext);

            amlMainBridge.getCachedOIDCTokensEntry(id, tokenMessage);
            requestContext.WaitForResponse();

            Tracer.AML.Trace(TraceKind.Info, $"response received for getCachedOIDCTokensEntry request with id : {id}");

            return requestContext.Response.Response;
        }

        /// <summary>
        /// Does not wait. The context stays in requestMap until a completion for the id arrives or
        /// CleanExit aborts it.
        /// </summary>
        public void StorePrimaryTokenInAML(string token, IAMLRequestContext reqContext = null)
        {
            var requestContext = reqContext ?? new AMLRequestContext(true);
            var id = GenerateRequestId();

            requestMap.TryAdd(id, requestContext);

            amlMainBridge.storePrimaryTokenEntry(id, token);
            
            Tracer.AML.Trace(TraceKind.Info, $"Primary token to be stored has been sent to AML with id : {id}");
        }

        public void StoreOIDCTokenInAML(string token, IAMLRequestContext reqContext = null)
        {
            var requestContext = reqContext ?? new AMLRequestContext(true);
            var id = GenerateRequestId();

            requestMap.TryAdd(id, requestContext);

            amlMainBridge.storeOIDCTokensEntry(id, token);

            Tracer.AML.Trace(TraceKind.Info, $"OIDC token to be stored has been sent to AML with id : {id}");
        }

        /// <summary>
        /// The flag is set before the event is raised, so handlers already see IsAuthmanLiteReady
        /// as true.
        /// </summary>
        public void AuthmanLiteReady()
        {
            Tracer.AML.Trace("Authmanlite SDK is initialized with storage");
            SentryCrashReporting.AddBreadCrumb("Authmanlite SDK is initialized with storage", "SelfService", SentryCrashReporting.BreadcrumbLevel.Info);
            IsAuthmanLiteReady = true;
            AuthmanLiteReadyEvent?.Invoke(this, EventArgs.Empty);
        }

        public void RefreshTokenFlowTriggered(string referenceUri, string id)
        {
            Tracer.AML.Trace(TraceKind.Info, $"Refresh Token Flow Triggered with id : {id}, for store : {referenceUri}");
            EventManager.SendEvent("RefreshTokenFlowFinished", this, new RefreshTokenFlowFinishedEventArgs(referenceUri, DateTime.Now));
            EventManager.SendEvent("WorkspaceLoadStarted", this, new WorkspaceLoadStartedEventArgs(DateTime.Now));
            Tracer.AML.Trace(DateTime.UtcNow.ToString("HH:mm:ss:fff") + ": RefreshTokenFlowFinished, WorkspaceLoadStarted events fired");
            // Handlers receive the store's reference URI and the id supplied by the caller.
            RefreshFlowTriggeredEvent?.Invoke(this, new RefreshFlowTriggeredEventArgs(referenceUri, id));
        }

        public void SetStoreConfiguration(string accountInfo, IAMLRequestContext reqContext = null)
        {
            amlMainBridge.SetStoreConfiguration(accountInfo);
        }

        private void DeleteCookies()
        {
            AuthmanliteLoginView.DeleteCookies();
        }

        /// <summary>
        /// Boolean settings become "True" or "False" through ToString.
        /// </summary>
        public Dictionary<string, string> GetAMLInitData()
        {
            var data = new Dictionary<string, string>
            {
                ["primaryTokenLifeTime"] = Config.AMLPrimaryTokenValidity,
                ["secondaryTokenLifeTime"] = Config.AMLSecondaryTokenValidity,
                ["longLivedTokenSupport"] = Config.LongLivedTokenSupport.ToString(),
                ["platform"] = Config.Platform,
                ["saveTokens"] = Config.StoreAuthenticationTokens.ToString(),
                ["compressedGroupsEnabled"] = Config.IsCompressedGroupEnabled.ToString()
            };

            return data;
        }

        /// <summary>
        /// Nulls the static state, so a later constructor creates a new map and new bridges. Until
        /// then, calls that use requestMap or the bridges need a new controller.
        /// </summary>
        public void Dispose()
        {
            hostIndexControl.RemoveElementFromGrid(Grids.CDFAMLWebview);
            browserFactory = null;
            requestMap = null;
            Dispatcher = null;
            cryptography = null;
            AuthmanliteLoginView.CloseBrowser();
            amlMainBridge = null;
            amlLoginBridge = null;
            AuthmanLiteReadyEvent = null;
            _instance = null;
        }
    }
}
