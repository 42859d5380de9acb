/*
 * Wraps a WPF WebView2 control behind the IGalretiaWebBrowser interface and adds the application's
 * navigation, cookie, header and scripting rules. The constructor creates the control and attaches
 * a Loaded handler. On the first Loaded, that handler waits for the shared EdgeBrowserEnvironment,
 * creates the core webview, configures it and raises the private ready event. Until
 * IsEdgeBrowserReady is true, calls that need the core webview (visibility, focus, loading a URL,
 * script binding, title tracking) are queued as handlers on that event and run once it fires.
 * Navigation and resource handlers then inject headers and cookies, report navigation progress,
 * intercept ICA documents, hand EPA scheme URLs to UrlHelper and report crashed processes to the
 * environment.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using Browsers;
using Dazzle.BaseClassLibrary.Net;
using Dazzle.BaseClassLibrary.Utility;
using Dazzle.Browsers.CustomEventHandler;
using Dazzle.Logger;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json;
using SentryCrashReportingHelper;
using Shared;
using static IENativeMethods;
using Cookie = Dazzle.BaseClassLibrary.Net.Cookie;
using EventManager = Shared.EventManager;

namespace Dazzle.Browsers
{
    /// <summary>  
    /// This controller deals with the Edge web browser functions.          
    /// </summary>  
    public class EdgeBrowser : IGalretiaWebBrowser
    {
        #region Members        
        /// <summary>
        /// The WPF control hosted by this wrapper. Its CoreWebView2 stays null until the Loaded
        /// handler has awaited EnsureCoreWebView2Async, so direct users of CoreWebView2 need
        /// IsEdgeBrowserReady first.
        /// </summary>
        private WebView2 edgeWebView;
        /// <summary>
        /// Environment passed to EnsureCoreWebView2Async. It starts as the value read in the
        /// constructor and is replaced by the shared environment once that is ready; the crash
        /// message also reads its browser version.
        /// </summary>
        CoreWebView2Environment webView2Environment;

        /// <summary>
        /// Static, so SetTestPremise affects every EdgeBrowser created afterwards. Test instances
        /// never attach the Loaded initialization, so they never become ready and queued actions
        /// never run.
        /// </summary>
        private static bool isTestInstance = false;
        /// <summary>
        /// Set once, just before the ready event is raised. It decides whether a call acts now or
        /// is queued on EdgeBrowserReadyEvent.
        /// </summary>
        private bool IsEdgeBrowserReady { get; set; }

        /// <summary>
        /// Receives initialization failures and crash notices, and supplies the shared WebView2
        /// environment when it is an EdgeBrowserEnvironment.
        /// </summary>
        private IBrowserEnvironment _browserEnvironment;

        private string _browserFriendlyName;
        /// <summary>
        /// Handle passed with ConfigUrl to UrlHelper.ProcessEPARequest when a navigation uses the
        /// whitelisted EPA scheme.
        /// </summary>
        public nint SspHandle { get; set; }
        public string ConfigUrl { get; set; }

        /// <summary>
        /// Set only by CloseBrowser after it disposes a loaded control. It stops a later Loaded
        /// from initializing and makes script calls return early.
        /// </summary>
        private bool isEdgeBrowserDisposed = false;
        #endregion

        /// <summary>
        /// Creates the WebView2 control; it joins the environment's browser process when WPF loads
        /// it and the environment is ready.
        /// </summary>
        /// <param name="options">headers, cookies and download handling for this view</param>
        /// <param name="environment">the shared environment, an <see cref="EdgeBrowserEnvironment"/></param>
        /// <param name="name">friendly name used in traces</param>
        public EdgeBrowser(BrowserOptions options, IBrowserEnvironment environment, string name)
        {
            // Stored before Initialize runs because the navigation, new-window and resource
            // handlers read these options on every event.
            browserOptions = options;
            _browserEnvironment = environment;
            _browserFriendlyName = name;
            edgeWebView = new WebView2();
            // Attached to the WPF control rather than to CoreWebView2, so these handlers can be
            // subscribed before the core webview exists.
            edgeWebView.NavigationStarting += OnNavigationStarting;
            edgeWebView.NavigationCompleted += OnNavigationCompleted;
            edgeWebView.CoreWebView2InitializationCompleted += OnInitializationCompleted;
            if (!isTestInstance)
            {
                // Initialize has no await of its own, so it returns as soon as it has attached the
                // Loaded handler. The cast yields null for any other environment type, and the
                // Loaded handler then falls back to that value.
                Initialize((environment as EdgeBrowserEnvironment)?.webView2Environment);
            }
        }

        /// <summary>
        /// Initializes the web browser instance.
        /// </summary>
        /// <param name="environment">web browser's environment.</param>
        private async Task Initialize(CoreWebView2Environment environment)
        {
            // Kept as a fallback in case SharedEnvironmentWhenReady returns null because the
            // environment is not an EdgeBrowserEnvironment.
            webView2Environment = environment;

            // To prevent multiple browser objects being initialized, we do this in a Loaded event.
            edgeWebView.Loaded += async ( sender, e ) => 
            {
                // Any failure in the awaited setup is caught below and reported, so
                // IsEdgeBrowserReady stays false and the queued ready actions never run.
                try
                {
                    // Loaded fires each time the control enters the visual tree. This guard runs
                    // the setup only once, and never after CloseBrowser has disposed the control.
                    if (!IsEdgeBrowserReady && !isEdgeBrowserDisposed)
                    {
                        // Waits for the shared environment when it is not initialized yet. A null
                        // result keeps the environment captured in the constructor.
                        webView2Environment = await SharedEnvironmentWhenReady() ?? webView2Environment;
                        // CoreWebView2 is null before this await, and every setting, filter and
                        // handler below needs it.
                        await edgeWebView.EnsureCoreWebView2Async(webView2Environment);

                        // Create the virtual host to access the workspace folder.
                        string workspaceLocation = Path.Combine(Config.AnthemInstallDirectory, "WebModules", "workspace");
                        // Path to web app
                        edgeWebView.CoreWebView2.SetVirtualHostNameToFolderMapping("workspace.obrotro", workspaceLocation, Microsoft.Web.WebView2.Core.CoreWebView2HostResourceAccessKind.Allow);

                        // Configure webview settings
                        edgeWebView.CoreWebView2.Settings.AreDevToolsEnabled = false;
                        // The built-in error page stays off; failed navigations are reported by
                        // OnNavigationCompleted instead.
                        edgeWebView.CoreWebView2.Settings.IsBuiltInErrorPageEnabled = false;
                        edgeWebView.CoreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = false;
                        edgeWebView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
                        

                        // Without this filter WebResourceRequested never fires, so additional
                        // headers and ICA interception only work when the options allow it.
                        if (CanAddResourceFilter())
                        {
                            // The "*" pattern with the All context sends every request of every
                            // kind through CoreWebView2_WebResourceRequested.
                            edgeWebView.CoreWebView2.AddWebResourceRequestedFilter("*", CoreWebView2WebResourceContext.All);
                        }

                        // Appends to the default agent string, giving "<default> GALRIZO/<Version>
                        // <detailedWinVersion>", followed by " UserAgent/<custom>" when a custom
                        // agent is configured.
                        edgeWebView.CoreWebView2.Settings.UserAgent += " GALRIZO/" + Config.Version + " " + Config.detailedWinVersion;
                        if(!string.IsNullOrEmpty(Config.CustomUserAgent))
                        {
                            edgeWebView.CoreWebView2.Settings.UserAgent += " UserAgent/" + Config.CustomUserAgent;
                        }

                        //Register for failure events while loading the WebView2 control
                        edgeWebView.CoreWebView2.ProcessFailed += CoreWebView2_ProcessFailed;
                        
                        // These handlers hang on CoreWebView2 rather than the WPF control, so they
                        // can only be attached after EnsureCoreWebView2Async.
                        edgeWebView.CoreWebView2.NewWindowRequested += CoreWebView2_NewWindowRequested;
                        edgeWebView.CoreWebView2.WebResourceRequested += CoreWebView2_WebResourceRequested;

                        // The configuration flag is checked here, so the certificate handler is
                        // attached only when the prompt is to be suppressed; the handler checks
                        // the flag again.
                        if (Config.SuppressCertSelectionPrompt)
                        {
                            try
                            {
                                // A NotImplementedException when subscribing is logged and does
                                // not stop initialization.
                                edgeWebView.CoreWebView2.ClientCertificateRequested += CoreWebView2_ClientCertificateRequested;
                            }
                            catch (NotImplementedException ex)
                            {
                                Logger.Tracer.Browsers.Error("Client certificate request registering failed");
                            }
                        }
                        // Set before raising the event so that a call made during or after the
                        // ready handlers acts directly and does not queue onto an event that will
                        // not fire again.
                        IsEdgeBrowserReady = true;
                        // Runs every action queued by _Visibility, Focus, LoadURL,
                        // SetJavaScriptObjectRepository and TitleChanged, in the order they were
                        // subscribed.
                        this.EdgeBrowserReadyEvent?.Invoke(this, EventArgs.Empty);
                    }
                }
                catch (System.Exception ex)
                {
                    // The full exception text goes to the fatal trace, while the environment
                    // receives only the exception message.
                    string message = "Exception occurred while Initializing " + _browserFriendlyName + " Edge webview2:" + ex.ToString();
                    Logger.Tracer.Browsers.FatalError(new Exception(message), "Error occurred during Webview2 initialization");
                    _browserEnvironment.BrowserInitializationFailed(ex.Message.ToString());
                }
            };
        }

        /// <summary>
        /// The shared environment is created asynchronously, possibly after this view was built: it is taken when the
        /// view loads, waiting until it is ready.
        /// </summary>
        private async Task<CoreWebView2Environment> SharedEnvironmentWhenReady()
        {
            // Any other environment type has no shared WebView2 environment to wait for. Null
            // tells the caller to keep its own value.
            if (!(_browserEnvironment is EdgeBrowserEnvironment edgeEnvironment))
            {
                return null;
            }
            // Completed by the environment's OnInitialized event; TrySetResult ignores any further
            // raises.
            var ready = new TaskCompletionSource<bool>();
            EventHandler onInitialized = (sender, e) => ready.TrySetResult(true);
            // Subscribes before checking IsInitialized, so an initialization that finishes between
            // the check and the await still completes the task rather than leaving the wait
            // hanging.
            edgeEnvironment.OnInitialized += onInitialized;
            if (!edgeEnvironment.IsInitialized)
            {
                await ready.Task;
            }
            // Unsubscribes in both cases so the environment keeps no reference to this completion
            // source.
            edgeEnvironment.OnInitialized -= onInitialized;
            return edgeEnvironment.webView2Environment;
        }

        /// <summary>
        /// Handled false lets WebView2 open its own popup window. With openInSystemBrowser set, the
        /// popup is suppressed and the URI is opened through a process start.
        /// </summary>
        private void CoreWebView2_NewWindowRequested(object sender, CoreWebView2NewWindowRequestedEventArgs e)
        {
            e.Handled = false;
            if (browserOptions != null && browserOptions.openInSystemBrowser)
            {
                e.Handled = true;
                UrlHelper.OpenUrlUsingProcessStart(e.Uri);
            }
        }

        /// <summary>
        /// With no options the filter is never added, which disables header injection and ICA
        /// interception.
        /// </summary>
        public bool CanAddResourceFilter()
        {
            if (browserOptions != null)
            {
                return browserOptions.allowWebResourceFilter;
            }
            return false;
        }

        /// <summary>
        /// Any non-empty configured port counts as enabled; the value itself is not checked here.
        /// </summary>
        public bool ShouldUseRemoteDebuggingPort()
        {
            string remoteDebuggingPort = Config.RemoteDebuggingPort;
            return !string.IsNullOrEmpty(remoteDebuggingPort);
        }

        public bool ShouldAllowSSOForEdgeWebview()
        {
            return Config.AllowSSOForEdgeWebview;
        }
        /// <summary>
        /// Marks <see cref="EdgeBrowser" /> as a test instance
        /// </summary>
        public static void SetTestPremise()
        {
            // Must be called before the instances under test are constructed, because the
            // constructor reads this flag only once.
            isTestInstance = true;
        }

        /// <summary>
        /// Reads the URL from the control's Source, not from the event args. Navigation events are
        /// sent only when RecordNavigationUrls is on, while failures and successes are always
        /// traced.
        /// </summary>
        private void OnNavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            string url = (sender as WebView2).Source.ToString();

            if (RecordNavigationUrls)
            {
                // The event carries local time while the trace line uses UTC.
                EventManager.SendEvent("UrlNavigationFinished", this, new UrlNavigationFinishedEventArgs(DateTime.Now, url, e.NavigationId));
                Tracer.Browsers.Trace(DateTime.UtcNow.ToString("HH:mm:ss:fff") + ": UrlNavigationFinished event fired");
            }
            if (!e.IsSuccess)
            {
                // URLs go through UrlHandler.GetUrlForLogs before they are written to traces.
                Tracer.Browsers.Error("Navigation failed for Url "+UrlHandler.GetUrlForLogs(url)+" in webview " + _browserFriendlyName + " with error: " + e.WebErrorStatus.ToString());
                SentryCrashReporting.AddBreadCrumb("Navigation failed in webview " + _browserFriendlyName, "SelfService", SentryCrashReportingHelper.SentryCrashReporting.BreadcrumbLevel.Info);
                SentryCrashReporting.CaptureMessage("Navigation failed with error: " + e.WebErrorStatus.ToString());
            }
            else
            {
                Tracer.Browsers.Trace(String.Format("Navigation completed for  Url : {0} having navigation ID {1}", UrlHandler.GetUrlForLogs(url), e.NavigationId));
            }
            
            // Reports loading as finished (false) after every navigation, whether it succeeded or
            // failed.
            if (LoadingStateChanged != null)
            {
                var cefBrowserLoadingStateChangedEventArgs = new Dazzle.Browsers.CustomEventHandler.CtxLoadingStateChangedEventArgs(false);
                LoadingStateChanged?.Invoke(this, cefBrowserLoadingStateChangedEventArgs);
            }
        }

        /// <summary>
        /// Only fires for requests that match the filter added when CanAddResourceFilter is true.
        /// As an async void handler, exceptions after the first await cannot reach the caller, so
        /// the interception is wrapped in its own try.
        /// </summary>
        private async void CoreWebView2_WebResourceRequested(object sender, CoreWebView2WebResourceRequestedEventArgs e)
        {
            if (browserOptions?.additionalHeaders != null)
            {
                Tracer.Browsers.Trace("Adding additional headers from Browser options...");
                foreach (var header in browserOptions.additionalHeaders)
                {
                    // Headers are set on every request of every kind before the context check, so
                    // images and scripts receive them too.
                    e.Request.Headers.SetHeader(header.Key, header.Value);
                }
            }
            // ICA interception applies only to top-level document requests.
            if(e.ResourceContext != CoreWebView2WebResourceContext.Document)
            {
                return;
            }
            // Matches ".ica" anywhere in the URI, including its query string.
            if (e.Request.Uri.Contains(".ica"))
            {
                if (browserOptions?.icaFileDownloadCallback!=null)
                {
                    // The 404 response is assigned before the first await, while the handler is
                    // still running synchronously, so the webview shows no content for this
                    // request and the file is fetched separately below.
                    CoreWebView2WebResourceResponse redirectResponse = edgeWebView.CoreWebView2.Environment.CreateWebResourceResponse(null, 404, "Not found", string.Empty);
                    e.Response = redirectResponse;
                    try
                    {
                        Tracer.Browsers.Trace("Attempting to intercept ICA file...");

                        // Copies the request's headers except User-Agent and Keep-Alive for the
                        // separate fetch.
                        Dictionary<string, string> headers = new Dictionary<string, string>();
                        var iterator = e.Request.Headers.GetIterator();
                        while (iterator.MoveNext())
                        {
                            if (!iterator.Current.Key.Equals("User-Agent") &&
                                !iterator.Current.Key.Equals("Keep-Alive"))
                            {
                                // Dictionary.Add throws on a repeated header name; the catch below
                                // would then log the error and skip the launch.
                                headers.Add(iterator.Current.Key, iterator.Current.Value);
                            }
                        }
                        (await (Task<Dictionary<string, object>>)HTTPFetch.Fetch(JsonConvert.SerializeObject(new Dictionary<string, object> { { "url", e.Request.Uri }, { "method", "GET" }, { "body", "" }, { "headers", headers }, { "id", Guid.NewGuid().ToString() } }))).TryGetValue("body", out object responseBody);
                        // The fetch result's "body" is treated as base64 and decoded as UTF-8
                        // text. A missing body leaves responseBody null, and the exception is
                        // caught and traced.
                        string icaFileContent = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(responseBody.ToString()));
                        // Passes the decoded ICA content and the original URI to the callback
                        // supplied in the options.
                        browserOptions.icaFileDownloadCallback(icaFileContent, e.Request.Uri);
                    }
                    catch (Exception ex)
                    {
                        Tracer.Browsers.Trace(TraceKind.Error, $"Error launching session using ICA file: {ex}");
                    }
                }
            }
        }

        /// <summary>
        /// Trace only. Readiness is tracked by the Loaded handler, not by this event.
        /// </summary>
        private void OnInitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            Tracer.Browsers.Trace(String.Format("{0} Webview2 initialization completed event fired having status as: {1} and exception raised as {2}.", _browserFriendlyName, e.IsSuccess, e.InitializationException));

        }

        /// <summary>
        /// Public and read on every event, so replacing it after construction changes header,
        /// cookie, popup and filter behaviour for later requests; the resource filter itself is
        /// added only once.
        /// </summary>
        public BrowserOptions browserOptions;

        /// <summary>
        /// Fires at most once, from the Loaded handler. Deferred callers subscribe lambdas to it
        /// and they are never removed.
        /// </summary>
        private event EventHandler EdgeBrowserReadyEvent;
        /// <summary>
        /// Runs on every navigation: it optionally reports the start, writes the option cookies for
        /// the target URL, raises the OIDC completion event for the redirect scheme and cancels EPA
        /// scheme navigations after handing them to UrlHelper.
        /// </summary>
        private void OnNavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            Tracer.Browsers.Trace(String.Format("Navigation Started for Url : {0} having navigation ID {1} and browser friendly name: {2}", UrlHandler.GetUrlForLogs(e.Uri), e.NavigationId, _browserFriendlyName));
            if (RecordNavigationUrls)
            {
                // Sent with the same navigation ID that OnNavigationCompleted later reports, so
                // the start and finish events can be matched.
                EventManager.SendEvent("UrlNavigationStarted", this, new UrlNavigationStartedEventArgs(DateTime.Now, e.Uri, e.NavigationId));
                Tracer.Browsers.Trace(DateTime.UtcNow.ToString("HH:mm:ss:fff") + ": UrlNavigationStarted event fired");
            }

            if(browserOptions?.CookiesForAllUrls != null)
            {
                Tracer.Browsers.Trace("Adding cookies from Browser options...");

                Uri requestUrl = new Uri(e.Uri);
                foreach (var cookie in browserOptions.CookiesForAllUrls)
                {
                    string cookieValue = cookie.Value;
                    string cookieDomain = requestUrl.Host;

                    CoreWebView2Cookie myCookie = edgeWebView.CoreWebView2.CookieManager.CreateCookie(cookie.Key, cookieValue, cookieDomain, requestUrl.AbsolutePath);
                    // AddOrUpdateCookie replaces a cookie with the same name, domain and path, so
                    // repeating the navigation does not duplicate them.
                    edgeWebView.CoreWebView2.CookieManager.AddOrUpdateCookie(myCookie);
                }
            }
            // This code block is to handle "ctxwinamloauth://" which is returned by AM's OIDC code after the oAuth sequence is completed.
            if (e.Uri.StartsWith("ctxwinamloauth://"))
            {

                Tracer.Browsers.Trace("Inside handling ctxwinamloauth");
                // thiis event is handled by the app's code.
                OidcAuthCompletedEventArgs customEventArgs = new OidcAuthCompletedEventArgs(e.Uri.ToString(), false);
                OnOIDCAuthCompleteEvent?.Invoke(this, customEventArgs);
                e.Cancel = false;
            }

            // Every URI is classified, including the OIDC redirect just handled. Only the
            // whitelisted EPA result changes the navigation here.
            UrlHelper.SchemeReturnValues retVal = UrlHelper.ValidateUrlScheme(e.Uri);
            Tracer.Browsers.Trace(string.Format("Url scheme: {0}", retVal));

            if (retVal == UrlHelper.SchemeReturnValues.SCHEME_WHITELISTED_EPA)
            {
                Tracer.Browsers.Trace(string.Format("SSP handle: {0}, config url: {1}.", SspHandle, ConfigUrl));
                UrlHelper.ProcessEPARequest(e.Uri, SspHandle, ConfigUrl);
                // Cancelling stops WebView2 from trying to load the EPA scheme itself once
                // UrlHelper has processed it.
                e.Cancel = true;
            }
        }


        /// <summary>
        /// An empty message means the failure kind is not one that is treated as a crash, so
        /// nothing is logged.
        /// </summary>
        private void CoreWebView2_ProcessFailed(object sender, CoreWebView2ProcessFailedEventArgs e)
        {
            string message = GetProcessFailedExceptionDetails(sender, e);

            if (String.IsNullOrEmpty(message) == false)
            {
                Tracer.Browsers.FatalError(new Exception(message), "Corewebview2 process failed exception occur.");
                SentryCrashReporting.AddBreadCrumb("ProcessFailedException in " + _browserFriendlyName + " : " + message, "SelfService", SentryCrashReportingHelper.SentryCrashReporting.BreadcrumbLevel.Info);
            }
        }

        private void CoreWebView2_ClientCertificateRequested(object sender, CoreWebView2ClientCertificateRequestedEventArgs e)
        {
            Tracer.Browsers.Trace("Inside CoreWebView2_ClientCertificateRequested event handler");

            // Handled false lets WebView2 show its normal certificate selection prompt.
            e.Handled = false;

            var certificatesList = e.MutuallyTrustedCertificates;

            // Selects automatically only when exactly one mutually trusted certificate exists;
            // with zero or several the prompt is shown.
            if (certificatesList != null 
                && certificatesList.Count() == 1
                && Config.SuppressCertSelectionPrompt)
            {
                // if only one cert and requirement set up to hide cert prompt.
                Tracer.Browsers.Trace("CertificateList count is 1,hence selecting it  without showing certificate prompt");
                e.SelectedCertificate = certificatesList.FirstOrDefault();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Only the render, browser and frame-render process exits and an unresponsive renderer
        /// count as crashes. These notify the environment through BrowserCrashed and return a
        /// detailed message; every other kind returns an empty string.
        /// </summary>
        private string GetProcessFailedExceptionDetails(object sender, CoreWebView2ProcessFailedEventArgs e)
        {
            string message = string.Empty;
            if (e.ProcessFailedKind == CoreWebView2ProcessFailedKind.RenderProcessExited ||
                e.ProcessFailedKind == CoreWebView2ProcessFailedKind.RenderProcessUnresponsive ||
                e.ProcessFailedKind == CoreWebView2ProcessFailedKind.BrowserProcessExited ||
                e.ProcessFailedKind == CoreWebView2ProcessFailedKind.FrameRenderProcessExited)
            {
                this._browserEnvironment.BrowserCrashed();
                var edgeEnv = this._browserEnvironment as EdgeBrowserEnvironment;
                // Includes the environment's web UI restart flag when the environment is an
                // EdgeBrowserEnvironment, otherwise an empty value.
                message = string.Format("Browser Process failed having  process failed kind as: {0}, Reason: {1}, Description: {2} , Framed information for the failed process: {3} and Exit code is :{4}. Sender details as {5} and browser process version is {6}, Allow to reload WebUI is {7}", e.ProcessFailedKind.ToString(), e.Reason.ToString(), e.ProcessDescription, e.FrameInfosForFailedProcess, e.ExitCode, sender.ToString(), webView2Environment.BrowserVersionString, edgeEnv?.bAllowResartWebUI);
                return message;
            }
            return message;
        }

        #region ICtxwebBrowser Members

        /// <summary>
        /// Gets UI element
        /// </summary>
        /// <value>WPF Edge Browser UI element</value>
        public UIElement GetUIElement
        {
            // Returns the control even before it is ready, so it can be placed in the visual tree,
            // which is what raises Loaded and starts initialization.
            get { return edgeWebView; }
        }

        /// <summary>
        /// Gets or sets Edge browser's Visibility
        /// </summary>
        public Visibility _Visibility
        {
            get
            {
                    
                    // The getter reads the control directly without using the dispatcher.
                    return edgeWebView.Visibility;
            }
            set
            {
                // Dispatcher.Invoke lets callers set visibility from any thread. Before the
                // browser is ready the value is queued, and when several sets are queued they all
                // run in order, so the last value wins.
                edgeWebView?.Dispatcher.Invoke(() =>
                {
                    if (IsEdgeBrowserReady)
                    {
                        edgeWebView.Visibility = value;
                        return;
                    }
                    this.EdgeBrowserReadyEvent += (sender1, e1) =>
                    {
                        edgeWebView.Visibility = value;
                    };
                });
                Tracer.Browsers.Trace(String.Format(" Visibility as {0} for Browser friendly name : {1} ", value, _browserFriendlyName));
            }
        }


        /// <summary>
        /// Gets or sets Address
        /// </summary>
        public string Address
        {
            get
            {
                // Source is null until a navigation has set it, and the address is null then.
                if (null == edgeWebView.Source)
                {
                    return null;
                }
                return edgeWebView.Source.ToString();

            }
            set
            {
                // new Uri throws on a null or relative address. Setting Source navigates through
                // the WPF control rather than LoadURL, so no transaction header is added.
                edgeWebView.Source = new Uri(value);
            }
        }
        /// <summary>      
        /// Gets Document
        /// </summary>        
        public ICustomDoc Document
        {
            get
            {
                // This browser exposes no document object, so the result is always null.
                return null;
            }
        }

        /// <summary>
        /// Event raised when the loading state changed
        /// </summary>
        public event EventHandler<CustomEventHandler.CtxLoadingStateChangedEventArgs> LoadingStateChanged;

        /// <summary>
        /// Event raised when OIDC authentication completed
        /// </summary>
        public event EventHandler<OidcAuthCompletedEventArgs> OnOIDCAuthCompleteEvent;

        /// <summary>
        /// Closes Edge Browser
        /// </summary>
        public void CloseBrowser()
        {
            Tracer.Browsers.Trace("Closing " + _browserFriendlyName);
            try
            {
                // Runs on the control's thread. A control that was never loaded is not disposed
                // and the flag stays false, so a later Loaded can still initialize it.
                edgeWebView?.Dispatcher.Invoke(() =>
                {
                    if (edgeWebView.IsLoaded)
                    {
                        this.edgeWebView.Dispose();
                        isEdgeBrowserDisposed=true;
                    }
                });
            }
            catch (Exception e)
            {
                // Exceptions from disposal are only traced; the caller never sees them.
                Tracer.Browsers.Trace("Exception Occur while deleting the object.");
            }
        }

        /// <summary>
        /// Focus Edge Browser window
        /// </summary>
        public void Focus()
        {
            Tracer.Browsers.Trace(" Focus called on browser friendly name : " + _browserFriendlyName);
            // Focus is called on the control's thread, or deferred until the ready event when the
            // core webview does not exist yet.
            edgeWebView?.Dispatcher.Invoke(() =>
            {
                if (IsEdgeBrowserReady)
                {
                    edgeWebView.Focus();
                    return;
                }             
                this.EdgeBrowserReadyEvent += (sender1, e1) =>
                {
                    edgeWebView.Focus();
                };
            });
        }
        public object GetJavaScriptObjectRepository()
        {
            // Always null; objects registered through SetJavaScriptObjectRepository are not
            // returned here.
            return null;
        }
        /// <summary>
        ///  Gets Edge Browser window height
        /// </summary>
        /// <returns></returns>
        public double Height()
        {
            // ActualHeight is 0 until WPF has laid out the control.
            return edgeWebView.ActualHeight;
        }
        /// <summary>
        /// Overloaded Execute JavaScript code in the main frame
        /// </summary>
        /// <param name="name">The function name to be executed</param>
        /// <param name="args">Argument array The name param is the name of the function to be executed </param>
        public void InvokeScript(string name, params object[] args)
        {
            Tracer.Browsers.Trace("EdgeInvokeScriptAsync begins : " + name);
            try
            {
                // Starts the script without awaiting it, so a failure inside the script call is
                // not seen by this try. Unlike most callers here, it does not wait for readiness.
                edgeWebView?.Dispatcher.Invoke(() =>
                {
                    if (isEdgeBrowserDisposed)
                    {
                        Tracer.Browsers.Trace("Returning from " + _browserFriendlyName + " EdgeInvokeScript: " + name + " as browser is disposed.");
                        return;
                    }
                  
                    edgeWebView?.ExecuteScriptAsync(BuildJavacriptFunction(name, args));
                });
            }
            catch (System.Exception e)
            {
                Tracer.Browsers.Trace("EdgeInvokeScriptAsync Exception " + e.Message);
            }
            Tracer.Browsers.Trace("EdgeInvokeScriptAsync ends : " + name);
        }

        /// <summary>
        /// Execute JavaScript code in the main frame
        /// </summary>
        /// <param name="name">The function name to be executed</param>
        /// <param name="args">Argument array The name param is the name of the function to be executed </param>
        public void InvokeScriptAsync(string name, params object[] args)
        {
            Tracer.Browsers.Trace("EdgeInvokeScriptAsync begins : " + name);
            try
            {
                // The async lambda makes Invoke return a Task without waiting for it. Invoke
                // returns at the first await, and the inner catch logs script failures as errors.
                edgeWebView?.Dispatcher.Invoke(async () =>
                {
                    try
                    {
                        if (isEdgeBrowserDisposed)
                        {
                            Tracer.Browsers.Trace("Returning from " + _browserFriendlyName + " EdgeInvokeScriptAsync: " + name + " as browser is disposed.");
                            return;
                        }

                        // When the control is null, the conditional call yields null and the await
                        // throws; the inner catch then logs the exception.
                        await edgeWebView?.ExecuteScriptAsync(BuildJavacriptFunction(name, args));
                    }
                    catch (System.Exception e)
                    {
                        Tracer.Browsers.Error("EdgeInvokeScriptAsync Exception in "+_browserFriendlyName+" : " + e.Message);
                    }
                });               
            }
            catch (System.Exception e)
            {
                Tracer.Browsers.Trace("EdgeInvokeScriptAsync Exception : " + e.Message);
            }
            Tracer.Browsers.Trace("EdgeInvokeScriptAsync ends : " + name);
        }

        /// <summary>
        /// Escapes the backslash first so the escapes added for quotes, tabs and line breaks are
        /// not escaped again. For example, a'b becomes a\'b, which is safe inside the single quotes
        /// that BuildJavacriptFunction adds.
        /// </summary>
        private Func<string, string> EncodeScriptParam { get; set; } = str => str.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\t", "\\t").Replace("\r", "\\r").Replace("\n", "\\n");

        /// <summary>
        /// This function form javacript fuction along with parameters for webbrowser's invokescript function
        /// </summary>
        /// <param name="methodName">The method name to be executed</param>
        /// <param name="args">array of arguements</param>
        public string BuildJavacriptFunction(string methodName, object[] args)
        {
            // Formats each argument as a JavaScript literal and joins the arguments with ", ". For
            // example, f with (null, 3, true, "a'b") gives f(null, 3, true, 'a\'b'); and f with no
            // arguments gives f();.
            StringBuilder sb = new StringBuilder();
            sb.Append(methodName);
            sb.Append("(");

            if (args.Length > 0)
            {
                for (int i = 0; i < args.Length; i++)
                {
                    object s = args[i];
                    // if null value passed
                    if (s == null)
                    {
                        sb.Append("null");
                    }
                    // if numeric value passed
                    else if (IsNumeric(s))
                    {
                        // The invariant culture keeps a decimal point, so 1.5 becomes 1.5 and not
                        // 1,5 under a comma-decimal culture.
                        sb.Append(Convert.ToString(args[i], CultureInfo.InvariantCulture));
                    }
                    // if value passed as bool type
                    else if (s is bool)
                    {
                        // bool.ToString gives True or False; lowering it gives the JavaScript
                        // literals true and false.
                        sb.Append(args[i].ToString().ToLowerInvariant());
                    }
                    else
                    {
                        // string values passed
                        sb.Append("'");
                        // Everything else, chars and objects included, is sent as a quoted string
                        // of its ToString text.
                        sb.Append(EncodeScriptParam(s.ToString()));
                        sb.Append("'");
                    }

                    sb.Append(", ");
                }

                // Drops the ", " left after the last argument; this only runs when at least one
                // argument was written.
                sb.Remove(sb.Length - 2, 2);
            }

            sb.Append(");");
            return sb.ToString();
        }

        private bool IsNumeric(object value)
        {
            // Only the built-in numeric types count. A char or an enum falls through to the string
            // branch.
            return value is sbyte
                    || value is byte
                    || value is short
                    || value is ushort
                    || value is int
                    || value is uint
                    || value is long
                    || value is ulong
                    || value is float
                    || value is double
                    || value is decimal;
        }
        /// <summary>
        /// The Loaded event occurs when the element is laid out, rendered, and ready for interaction.
        /// </summary>
        /// <param name="eventHandler"></param>
        public void LoadedEvent(RoutedEventHandler eventHandler)
        {
            // Subscribes next to the initialization handler attached by Initialize; the order
            // between the two is not controlled here.
            edgeWebView.Loaded += eventHandler;
        }

        /// <summary>
        /// Load a URL using Edge handling
        /// </summary>
        /// <param name="url">URL, to be loaded</param>
        public void LoadURL(string url)
        {
            // Runs on the control's thread and defers the navigation until the core webview
            // exists. A URL loaded before ready is kept in a closure until then.
            edgeWebView.Dispatcher.Invoke(() =>
            {
                if (IsEdgeBrowserReady)
                {
                    LoadURLAsync(url);
                    return;
                }

                this.EdgeBrowserReadyEvent += (sender1, e1) =>
                {
                    LoadURLAsync(url);
                };
            });
        }

        public void LoadURLAsync(string url)
        {
            string transactionId = string.Empty;
            // The result is null when the options or the header map is missing, false when the key
            // is absent, and true only when the header exists.
            var key = browserOptions?.additionalHeaders?.TryGetValue("Obrotro-TransactionId", out transactionId);
            if (key.HasValue && key.Value && !string.IsNullOrWhiteSpace(transactionId))
            {
                // The transaction id is sent as a single "Obrotro-TransactionId:<id>" header on
                // this top-level request only.
                var webRequest = edgeWebView.CoreWebView2.Environment.CreateWebResourceRequest(url, "GET", null, "Obrotro-TransactionId" + ":" + transactionId);
                edgeWebView.CoreWebView2.NavigateWithWebResourceRequest(webRequest);
                return;
            }

            // Requires CoreWebView2, so direct callers must ensure readiness first; LoadURL does
            // this for them.
            edgeWebView.CoreWebView2.Navigate(url);
        }

        /// <summary>
        /// Refresh active web page
        /// </summary>
        public void Refresh()
        {
            edgeWebView.Reload();
        }

        /// <summary>
        /// Register JavaScript to WPF application object binding
        /// </summary>
        /// <param name="jsObjRepo">JavaScript to WPF application object</param>
        public void SetJavaScriptObjectRepository(object jsObjRepo, string bindingparam = "external", Boolean needsAsyncBinding = false)
        {
            // A null object is ignored. The binding is added immediately when ready, otherwise
            // once the ready event fires.
            if (jsObjRepo != null)
            {
                if (IsEdgeBrowserReady)
                {
                    SetJavaScriptObjectRepositoryAsync(jsObjRepo, bindingparam, false);
                    return;
                }             
                this.EdgeBrowserReadyEvent += (sender1, e1) =>
                {
                    SetJavaScriptObjectRepositoryAsync(jsObjRepo, bindingparam, false);
                };
            }
        }

        /// <summary>
        /// Register JavaScript to WPF application object binding aysnchronously
        /// </summary>
        /// <param name="jsObjRepo">JavaScript to WPF application object</param>
        private async Task SetJavaScriptObjectRepositoryAsync(object jsObjRepo, string bindingparam, Boolean needsAsyncBinding = false)
        {
            // AddHostObjectToScript exposes the object under
            // chrome.webview.hostObjects.<bindingparam>.
            edgeWebView.CoreWebView2.AddHostObjectToScript(bindingparam, jsObjRepo);
        
            // For the default binding the script reads: if (chrome.webview &&
            // chrome.webview.hostObjects && chrome.webview.hostObjects) window.external =
            // chrome.webview.hostObjects.sync.external. This gives pages a synchronous proxy under
            // the old window name.
            string script = string.Format(
            "if (chrome.webview && chrome.webview.hostObjects && chrome.webview.hostObjects) window." + bindingparam + " = chrome.webview.hostObjects.sync." + bindingparam);
            // The script runs on each document created after this call, so a page that is already
            // loaded does not get the window alias until it reloads.
            await edgeWebView.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(script);
            Tracer.Browsers.Trace("Edge : Registering Scripthost " + bindingparam + " object for Javascript Binding");
        }

        /// <summary>
        ///  Determines the width of Edge Browser Window
        /// </summary>
        /// <returns>Width of Edge Browser window</returns>
        public double Width()
        {
            // ActualWidth is 0 until WPF has laid out the control.
            return edgeWebView.ActualWidth;
        }
               
        
        /// <summary>
        /// Occurs when navigation to a content fragment completes successfully
        /// </summary>
        /// <param name="eventHandler">as no realtime implementation </param>
        public void Navigated(System.Windows.Navigation.NavigatedEventHandler eventHandler)
        {

        }

        /// <summary>
        /// Indicates whether visited URLs are to be stored
        /// </summary>
        public bool RecordNavigationUrls { get; set; }

        /// <summary>
        /// The Title value has changed
        /// </summary>
        public event EventHandler<CtxDocumentTitleChangedEventArgs> OnTitleChangedEvent;

        /// <summary>
        /// Occurs after the value of the DocumentTitle property has been updated
        /// </summary>
        /// <param name="eventHandler">the event identifier</param>
        public void TitleChanged(EventHandler<DependencyPropertyChangedEventArgs> eventHandler)
        {
            // Each call adds one more DocumentTitleChanged subscription, now or on ready, and each
            // subscription raises OnTitleChangedEvent. The handler passed in is not subscribed
            // itself.
            if (IsEdgeBrowserReady)
            {
                this.edgeWebView.CoreWebView2.DocumentTitleChanged += (object s, Object e) =>
                {
                    TitleChanged();
                };
                return;
            }
            this.EdgeBrowserReadyEvent += (sender1, e1) =>
            {
                this.edgeWebView.CoreWebView2.DocumentTitleChanged += (object s, Object e) =>
                {
                    TitleChanged();
                };
            };
        }

        /// <summary>
        /// Raises OnTitleChangedEvent event
        /// </summary>
        private void TitleChanged()
        {
            
            // The sender is passed as null, and the new title is read from CoreWebView2 when the
            // event is raised.
            if (OnTitleChangedEvent != null)
            {
                CtxDocumentTitleChangedEventArgs CtxDocumentTitleChangedEventArgs = new CtxDocumentTitleChangedEventArgs(edgeWebView.CoreWebView2.DocumentTitle);
                OnTitleChangedEvent(null, CtxDocumentTitleChangedEventArgs);
            }
        }

        /// <summary>
        /// Acquire pointer to IE WebBrowser interface. Available only on IE and ChromiumBrowser. 
        /// Required for only specific situations.
        /// </summary>
        /// <returns>Pointer to Application's WebBrowser interface</returns>
        public SHDocVw.WebBrowser GetActiveXHandle()
        {
            // Always null, since this browser has no ActiveX interface.
            return null;
        }

        /// <summary>
        /// Navigates to the previous page (if available).
        /// </summary>
        public void GoBack()
        {
            // Does nothing before the browser is ready or when there is no history entry, so it is
            // safe to call early without throwing.
            if (IsEdgeBrowserReady && edgeWebView.CoreWebView2.CanGoBack)
            {
                edgeWebView.CoreWebView2.GoBack();

            }
        }
        /// <summary>
        /// Navigates to the next page (if available).
        /// </summary>
        public void GoForward()
        {
            if (IsEdgeBrowserReady && edgeWebView.CoreWebView2.CanGoForward)
            {
                edgeWebView.CoreWebView2.GoForward();
            }
        }

        
        /// <summary>
        /// Deletes all cookies
        /// </summary>
        public void DeleteCookies()
        {
            // Runs on the control's thread. It needs CoreWebView2 and is not deferred, so calling
            // it before ready throws.
            edgeWebView.Dispatcher.Invoke(() =>
            {
                edgeWebView.CoreWebView2.CookieManager.DeleteAllCookies();
            });
        }

        /// <summary>
        /// Converts the generic cookie to a WebView2 cookie. Session cookies get Expires set to
        /// DateTime.MinValue instead of their stored expiry.
        /// </summary>
        private CoreWebView2Cookie GetWebViewCookie(Cookie cookie)
        {
            CoreWebView2Cookie webViewCookie = edgeWebView.CoreWebView2.CookieManager.CreateCookie(cookie.Name, cookie.Value, cookie.Domain, cookie.Path);
            if (cookie.IsSession)
            {
                webViewCookie.Expires = DateTime.MinValue;
            }
            else
            {
                webViewCookie.Expires = cookie.Expires;
            }
            webViewCookie.IsHttpOnly = cookie.IsHttpOnly;
            webViewCookie.IsSecure = cookie.IsSecure;
            webViewCookie.SameSite = GenericSameSiteKindToWebView2SameSiteKind(cookie.SameSite.SameSiteKind);

            return webViewCookie;
        }

        /// <summary>
        /// WebView2 to generic mapping: None, Lax and Strict map by name, and any other value keeps
        /// the No_Restriction default.
        /// </summary>
        private CookieSameSite WebView2SameSiteKindToGenericSameSiteKind(CoreWebView2CookieSameSiteKind sameSite)
        {
            var genericSameSiteKind = CookieSameSite.Kind.No_Restriction;

            switch (sameSite)
            {
                case CoreWebView2CookieSameSiteKind.None:
                    {
                        genericSameSiteKind = CookieSameSite.Kind.None;
                        break;
                    }
                case CoreWebView2CookieSameSiteKind.Lax:
                    {
                        genericSameSiteKind = CookieSameSite.Kind.Lax;
                        break;
                    }
                case CoreWebView2CookieSameSiteKind.Strict:
                    {
                        genericSameSiteKind = CookieSameSite.Kind.Strict;
                        break;
                    }
            }
            return new CookieSameSite(genericSameSiteKind);
        }

        /// <summary>
        /// Generic to WebView2 mapping: any kind other than None, Lax and Strict, No_Restriction
        /// included, becomes None. So a cookie that round-trips through GetCookies and SetCookies
        /// can come back as None.
        /// </summary>
        private CoreWebView2CookieSameSiteKind GenericSameSiteKindToWebView2SameSiteKind(CookieSameSite.Kind genericKind)
        {
            var WebView2SameSiteKind = CoreWebView2CookieSameSiteKind.None;

            switch (genericKind)
            {
                case CookieSameSite.Kind.None:
                    {
                       WebView2SameSiteKind = CoreWebView2CookieSameSiteKind.None;
                        break;
                    }
                case CookieSameSite.Kind.Lax:
                    {
                        WebView2SameSiteKind = CoreWebView2CookieSameSiteKind.Lax;
                        break;
                    }
                case CookieSameSite.Kind.Strict:
                    {
                        WebView2SameSiteKind = CoreWebView2CookieSameSiteKind.Strict;
                        break;
                    }
            }
            return WebView2SameSiteKind;
        }

        public List<Cookie> GetCookies(string uri)
        {
            //getcookie is an async operation, whose completion is called from within a WPF WebView event handler.
            //As this is a windows event handler , the action is queued in the windows app dispatcher queue.
            //However due to the blocking call in this function, the dispatcher thread is still blocked, causing a deadlock.
            //Hence this is executed in a WPF Dispatcher queue, which handles the deadlock.
            return edgeWebView.Dispatcher.Invoke(async () =>
            {
                // A URI with no matching cookies gives an empty list, which becomes an empty
                // result.
                List<CoreWebView2Cookie> edgeWebView2Cookies = await edgeWebView.CoreWebView2.CookieManager.GetCookiesAsync(uri);

                // Each WebView2 cookie is copied field by field into the generic Cookie, with its
                // SameSite value converted by WebView2SameSiteKindToGenericSameSiteKind.
                return await Task.FromResult(
                    edgeWebView2Cookies.Select(
                        (x) =>
                        new Cookie
                        {
                            Domain = x.Domain,
                            Expires = x.Expires,
                            IsHttpOnly = x.IsHttpOnly,
                            IsSecure = x.IsSecure,
                            IsSession = x.IsSession,
                            Name = x.Name,
                            Path = x.Path,
                            SameSite = WebView2SameSiteKindToGenericSameSiteKind(x.SameSite),
                            Value = x.Value
                        }).ToList());
            }).Result;
        }

        /// <summary>
        /// Each cookie is converted and stored in its own dispatcher call. A null list throws, and
        /// all of this requires the core webview to be ready.
        /// </summary>
        public void SetCookies(List<Cookie> cookies)
        {
            cookies.ForEach((cookie) =>
            {
                edgeWebView.Dispatcher.Invoke(() =>
                {
                    CoreWebView2Cookie webView2Cookie = GetWebViewCookie(cookie);
                    edgeWebView.CoreWebView2.CookieManager.AddOrUpdateCookie(webView2Cookie);
                });
            });
        }

        #endregion

    }
}
