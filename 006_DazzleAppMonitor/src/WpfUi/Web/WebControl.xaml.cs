/*
 * Hosts the store web page inside a WPF user control and switches between loading, sign-in, error
 * and store views, which sit as children of one grid. The page's script calls reach native code
 * through a ScriptHost exposed to it as its external object. Ajax requests from the page go to the
 * current provider asynchronously and return on the UI thread through ProcessResponse. Downloads
 * must pass a domain whitelist check, get a target from a save dialog and show up as progress
 * buttons in a toolbar row of the grid. OnLoaded or SwitchToUI reset the browser and call
 * ReloadWebPage; pageReady then marks the web window ready, which gates deferred events and user
 * name updates. For the IE engine the control also acts as the document host handler, which
 * suppresses the context menu and browser shortcut keys.
 */
using mshtml;
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Management;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Web;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Windows;
using Dazzle.Browsers;
using Dazzle.Logger;
using Dazzle.AppMonitor.Control;
using Dazzle.Model;
using System.Threading;
using System.Threading.Tasks;
using Dazzle.BaseClassLibrary;
using Dazzle.BaseClassLibrary.Analytics;
using Dazzle.LaunchUtils;
using System.Net.NetworkInformation;
using SentryCrashReportingHelper;
using System.Text;
using Dazzle.AppMonitor.WpfUi.UserControls;
using Dazzle.ResourceProvider;
using Dazzle.AppMonitor.Helper;
using Microsoft.Win32;
using System.Reflection;
using System.Windows.Controls.Primitives;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Windows.Input;
using System.Windows.Interop;
using System.Configuration;
using System.Diagnostics;
using Dazzle.BrowserLauncher;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Globalization;
using Dazzle.CustomMessageBox;
using Keys = System.Windows.Forms.Keys;
using DialogResult = System.Windows.Forms.DialogResult;
using SaveFileDialog = System.Windows.Forms.SaveFileDialog;

namespace Dazzle.AppMonitor.WpfUi.Web
{
    /// <summary>
    /// Interaction logic for WebControl.xaml
    /// </summary>
    public partial class WebControl : UserControl, IENativeMethods.IDocHostUIHandler, IWebControl
    {
        /// <summary>
        /// Callback shapes handed in by the script bridge. Success carries the HTTP status, the
        /// body and the packed response headers; failure carries only a status chosen by
        /// ProcessResponse or ProcessAjaxRequest.
        /// </summary>
        public delegate void AjaxSuccess(string callbackId, HttpStatusCode statusCode, string responseContent, string headers);
        public delegate void AjaxFail(string callbackid, HttpStatusCode StatusCode);

        /// <summary>
        /// Per-process switch for urlmon features. The constructor calls it with
        /// SET_FEATURE_ON_PROCESS and false to turn two features off, and it treats any non-zero
        /// return as failure.
        /// </summary>
        [DllImport("urlmon.dll")]
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.Error)]
        static extern int CoInternetSetFeatureEnabled(int FeatureEntry, [MarshalAs(UnmanagedType.U4)] int dwFlags, bool fEnable);
        /// <summary>
        /// Shared by all instances and filled lazily by isURLAllowedforSharefileDownload from the
        /// provider's whitelist. That method refetches only while the list is empty, so a filled
        /// list is reused for every later download check.
        /// </summary>
        public static List<String> whitelistedurl = new List<string>();
        private const int FEATURE_WEBOC_POPUPMANAGEMENT = 5;
        private const int FEATURE_SECURITYBAND = 9;
        private const int SET_FEATURE_ON_PROCESS = 0x00000002;

        /// <summary>
        /// Bit flags returned by GetProfileType. ExecuteReloadWebpage tests only the Roaming bit:
        /// flags 0x3 (Temporary and Roaming) have it set, while flags 0x1 do not.
        /// </summary>
        [Flags]
        enum Win32ProfileType
        {
            Local = 0x00000000,
            Temporary = 0x00000001,
            Roaming = 0x00000002,
            Mandatory = 0x00000004
        }

        /// <summary>
        /// Used by SetFormOwner to write the owner window handle into a Windows Forms window.
        /// </summary>
        [DllImport("user32.dll")]
        static extern int SetWindowLong(HandleRef hWnd, int nIndex, int dwNewLong);

        [DllImport("Userenv.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern Boolean GetProfileType(ref UInt32 pdwflags);

        /// <summary>
        /// A negative result means the high bit is set, which means the key is down when the call
        /// is made. TranslateAccelerator uses it to see which modifier keys go with a key message.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern short GetAsyncKeyState(int vKey);

        /// <summary>
        /// This is used to determine whether sharefile / other dynamic links are activated the first time or are they sending ajax requests.
        /// </summary>
        bool webWindowReady = false;
        /// <summary>
        /// Set by the first pageReady that runs the full setup, so InitiateQuickLaunch is started
        /// once per control instance from that path.
        /// </summary>
        bool firstTimeWebUiLoadDone = false;
        /// <summary>
        /// Gate for ProcessAjaxRequest. SwitchToUI clears it while the page is torn down and
        /// reloaded, and ReloadWebPage sets it again when it finishes without throwing. Requests
        /// that arrive while it is false are dropped and neither callback is called.
        /// </summary>
        bool allowAjaxRequests { get; set; }
        /// <summary>
        /// Indicates whether native refresh has triggered unload from offline mode back to online mode.
        /// </summary>
        bool lastEnumerationInOfflineMode = false;
        public bool inactivityLogOffInitiated = false;
        public bool isInactivityLogoffExplicit = false;

        /// <summary>
        /// Written by SwitchViewInWebGrid; the CurrentView property reads and writes the window's
        /// value instead of this field.
        /// </summary>
        View _CurrentView;
        /// <summary>
        /// Script bridge for the main store view. OpenWebUIViewBrowser replaces it whenever it
        /// recreates the browser, so callers must not keep an old reference.
        /// </summary>
        ScriptHost webUIBridge;
        /// <summary>
        /// Created only when a sign-in view exists, which is not the case in self-service
        /// configuration mode.
        /// </summary>
        readonly ScriptHost signinViewBridge;

        /// <summary>
        /// Static, so a handler added through any instance fires when any instance completes the
        /// full pageReady path. OpenRecentFile and ViewAllResources attach one-shot handlers that
        /// detach themselves.
        /// </summary>
        public static event EventHandler PageReadyEvent;
        String strDownloadURL;
        /// <summary>
        /// Downloads still in progress. It is guarded by m_thisLock because FileDownload,
        /// DownloadCompleted and CancelCloseWindoW all touch it. InitializeDownloadControls creates
        /// it.
        /// </summary>
        List<DownloadButton> m_DownloadControlList = null;
        /// <summary>
        /// Serializes VerifyRefreshStateAndUpdateCacheFile, which runs from the background job
        /// queue after each refresh.
        /// </summary>
        readonly object m_lockObject = new object();
        /// <summary>
        /// Cloud or on-premises singleton selected in the Provider setter. Most page loading,
        /// offline and go-online logic is delegated to it.
        /// </summary>
        private IProviderWebControl providerWebControl = null;
        private IProvider _provider;

        // WatchDog timer in case Native client hangs while enumerating the data.
        public System.Timers.Timer WatchDogloadScreenTimer;
        private object m_thisLock = new object();
        /// <summary>
        /// One tooltip reused for whichever settings menu item has keyboard focus; see
        /// MenuItem_GotKeyboardFocus.
        /// </summary>
        ToolTip MenuToolTipKbFocus = new ToolTip();
        /// <summary>
        /// Items UpdateSelectStoreMenu added to the switch-store submenu. They are kept so the next
        /// rebuild can remove them and unhook their click handlers.
        /// </summary>
        readonly List<MenuItem> _selectStoreMenuItems = new List<MenuItem>();
        ManualResetEvent waitforRefreshToComplete;

        /// <summary>
        /// Replacement for a whitelist '*'. It matches one or more letters, digits, dots or
        /// hyphens, so a single wildcard can span several subdomain labels.
        /// </summary>
        const string rgxMatch = "[a-zA-Z0-9.-]+";
        /// <summary>
        /// Serves twice: as a regex it finds a literal '*' in an entry, and as plain text it is the
        /// escaped form Regex.Escape produces for '*', which string.Replace then swaps for
        /// rgxMatch.
        /// </summary>
        const string wildCardmatch = @"\*";
        const string schamaType = "https";
        /// <summary>
        /// Grid row holding the download toolbar. Its height is set to 0 to hide the row and to 60
        /// while a download button is shown.
        /// </summary>
        const int rowNumber = 1;
        const double widthSize = 658.0;
        GALRETIABrowserFactory ViewFactory;
        WpfAppPicker _Window;
        /// <summary>
        /// Set by Refresh when it starts a native refresh, and passed to the provider control when
        /// that refresh completes.
        /// </summary>
        bool explicitRefresh = false;

        /// <summary>
        /// Delegates to providerWebControl, so it can be used only after Provider has been
        /// assigned.
        /// </summary>
        private Uri PageUri
        {
            get { return providerWebControl.PageUri; }
            set { providerWebControl.PageUri = value; }
        }

        public bool ExplicitLogOn { get; set; }

        public bool SwitchtoUIOnFastConnectLogin { get; set; }

        /// <summary>
        /// The store page's view, and the sign-in and loading views beside it.
        /// </summary>
        public IGalretiaWebBrowser WebUIView { get; set; }

        public IGalretiaWebBrowser SignInView { get; set; }

        public IGalretiaWebBrowser LoadingView { get; set; }

        public OfflineWebCache OfflineCache { get; set; }

        /// <summary>
        /// Delegates to the current bridge's refreshing field, so it follows whichever bridge
        /// OpenWebUIViewBrowser created last.
        /// </summary>
        public bool IsWebRefreshInProgress
        {
            get { return webUIBridge.refreshing; }
            set { webUIBridge.refreshing = value; }
        }

        /// <summary>
        /// Besides storing the value, the setter picks the cloud or on-premises singleton through
        /// isCloudAccount and wires the value and this control into it. isCloudAccount inspects
        /// Controller.State.CurrentProvider rather than the assigned value. ReloadWebPage assigns
        /// the controller's current provider, so the two agree on that path.
        /// </summary>
        public IProvider Provider
        {
            get { return _provider; }
            set
            {
                _provider = value;
                providerWebControl = isCloudAccount() ? CloudWebControl.GetInstance() : OnPremWebControl.GetInstance();
                providerWebControl.Provider = value;
                providerWebControl.web = this;
            }
        }

        /// <summary>
        /// Reports the go-online result string to the page through the current bridge.
        /// </summary>
        public void GoOnlineComplete(string status)
        {
            webUIBridge.goOnlineComplete(status);
        }

        public global::Browsers.IBrowserEnvironment BrowserEnvironment { get; set; }

        public IWritableGlobalState MainState
        {
            get { return Controller.State; }
        }

        /// <summary>
        /// Resets the download area to empty. It reuses or creates the list, closes the overflow,
        /// hides the trays and the close button, and collapses the toolbar row. Errors are only
        /// logged, so construction goes on.
        /// </summary>
        private void InitializeDownloadControls()
        {
            try
            {
                if (m_DownloadControlList == null)
                {
                    m_DownloadControlList = new List<DownloadButton>();
                }
                else
                {
                    m_DownloadControlList.Clear();
                }

                DownloadToolBar.IsOverflowOpen = false;
                DwProgressToolBarTray.Visibility = Visibility.Hidden;
                Btn_ToolBarClose.Visibility = Visibility.Hidden;
                SSP_ToolBarTray.Visibility = Visibility.Collapsed;
                this.myGrid.RowDefinitions[rowNumber].Height = new GridLength(0);
            }
            catch (Exception e)
            {
                Tracer.Web.Error("Exception in InitializeDownloadControls : {0}", e.Message);
            }
        }

        /// <summary>
        /// Clears finished download buttons and collapses the toolbar row. The close button becomes
        /// visible only after DownloadCompleted finds no active downloads.
        /// </summary>
        private void Btn_ToolBarClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Tracer.Web.Trace("Btn_ToolBarClose_Click clecked");

                DwProgressToolBarTray.Visibility = Visibility.Hidden;
                DownloadToolBar.Items.Clear();
                Btn_ToolBarClose.Visibility = Visibility.Hidden;
                SSP_ToolBarTray.Visibility = Visibility.Collapsed;
                this.myGrid.RowDefinitions[rowNumber].Height = new GridLength(0);
            }
            catch (Exception ex)
            {
                Tracer.Web.Error("Exception in Btn_ToolBarClose_Click : {0}", ex.Message);
            }
        }

        #region Constructor
        /// <summary>
        /// Creates the browser factory before InitializeComponent and hooks Loaded. The remaining
        /// setup happens in the overload below and in OnLoaded.
        /// </summary>
        public WebControl()
        {
            ViewFactory = new GALRETIABrowserFactory();
            InitializeComponent();
            waitforRefreshToComplete = new ManualResetEvent(false);
            this.Loaded += new RoutedEventHandler(this.OnLoaded);
            allowAjaxRequests = true;
        }

        /// <summary>
        /// Shows the shared tooltip only when focus arrives by keyboard (the mouse is not over the
        /// item) and the tooltip is not already open. The placement rectangle, built from the
        /// item's actual width and height, puts it beside the item.
        /// </summary>
        public void MenuItem_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!(sender as UIElement).IsMouseOver)
            {
                if (!MenuToolTipKbFocus.IsOpen)
                {
                    MenuItem mnuItem = (MenuItem)sender;

                    MenuToolTipKbFocus.PlacementTarget = (UIElement)sender;
                    MenuToolTipKbFocus.Placement = PlacementMode.Right;
                    MenuToolTipKbFocus.PlacementRectangle = new Rect(mnuItem.ActualWidth, mnuItem.ActualHeight, 0, 0);
                    MenuToolTipKbFocus.Content = mnuItem.ToolTip;
                    MenuToolTipKbFocus.IsOpen = true;
                }
            }
        }

        public void MenuItem_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (MenuToolTipKbFocus.IsOpen)
            {
                MenuToolTipKbFocus.IsOpen = false;
            }
        }

        /// <summary>
        /// When the settings submenu closes, focus returns to the store view and the page is told
        /// to restore its own focus.
        /// </summary>
        void SettingsMenu_SubmenuClosed(object sender, RoutedEventArgs re)
        {
            WebUIView.Focus();
            webUIBridge.GiveFocusBackToWeb();
        }

        /// <summary>
        /// Detaches the refresh and auth-error handlers that OnLoaded attached.
        /// </summary>
        private void WebControl_Unloaded(object sender, RoutedEventArgs e)
        {
            using (Tracer.Web.Block("WebControl_Unloaded"))
            {
                Controller.OnRefreshComplete -= new Controller.RefreshCompletionHandler(OnRefreshComplete);
                Controller.OnAuthProtocolError -= new Controller.AuthProtocolErrorHandler(OnAuthProtocolError);
            }
        }

        /// <summary>
        /// Switches to the error view only when the provider control says offline loading cannot
        /// continue. A null providerWebControl gives null, which is not false, so nothing happens
        /// in that case. The view change is marshalled to the dispatcher because this method runs
        /// from controller callbacks and from ProcessAjaxRequest.
        /// </summary>
        private void OnAuthProtocolError()
        {
            if (providerWebControl?.CanOfflineLoadContinue(Provider.OfflineWebStoreReady, GAEvents.OfflineBannerReason.PRESENTER, updateGoOnline: true) == false)
            {
                Tracer.Web.Block("Offline Load conditions are not met, switching to error page");
                Controller.SafeWpfDispatcherInvoke(() =>
                {
                    CurrentView = View.Error;
                });
            }
        }

        public WpfAppPicker WpfAppPickerWindow
        {
            get { return _Window; }
        }

        /// <summary>
        /// Registers this control as the IE document host handler, so the COM members at the end of
        /// the class (context menu, accelerators, external object) apply to that view. Other
        /// engines are skipped, and failures are only logged.
        /// </summary>
        private void SetDocHostUIHandler(IGalretiaWebBrowser wc)
        {
            try
            {
                if (wc.GetType() == typeof(IEBrowser))
                {
                    wc.Document.SetUIHandler(this);
                }
            }
            catch (Exception e)
            {
                Tracer.Web.Error("SetDocHostUIHandler failed {0}", e.Message);
            }
        }

        /// <summary>
        /// Turns off two per-process urlmon features before any browser is created. It then builds
        /// the sign-in and loading views, except when configuring from self-service; in that case
        /// both stay null and the null checks below skip their setup.
        /// </summary>
        public WebControl(WpfAppPicker Window, global::Browsers.IBrowserEnvironment browserEnvironment) :
            this()
        {
            using (Tracer.Web.Block("WebControl Create"))
            {
                int ret = CoInternetSetFeatureEnabled(FEATURE_WEBOC_POPUPMANAGEMENT, SET_FEATURE_ON_PROCESS, false);

                if (ret != 0)
                {
                    Tracer.Web.Block("CoInternetSetFeatureEnabled failed to disable Popup Management");
                }

                ret = CoInternetSetFeatureEnabled(FEATURE_SECURITYBAND, SET_FEATURE_ON_PROCESS, false);

                if (ret != 0)
                {
                    Tracer.Web.Block("CoInternetSetFeatureEnabled failed to disable Security Popup");
                }

                BrowserEnvironment = browserEnvironment;
                InitializeDownloadControls();

                //We do not need sign-in browser in case we are configuring on self-service.
                //no need to set java script object repository too
                if (!Config.ConfigAccountFromSelfService)
                {
                    SignInView = ViewFactory.GetBrowser(BrowserEnvironment, "SignInView");
                    LoadingView = ViewFactory.GetBrowser(BrowserEnvironment, "LoadingView");
                    myGrid.Children.Add(SignInView.GetUIElement);
                    myGrid.Children.Add(LoadingView.GetUIElement);
                }
                
                if (SignInView != null)
                {
                    ICallsToJavascript c = new CallsToJavascript(SignInView);
                    signinViewBridge = new ScriptHost(this, c, null);
                    SignInView.SetJavaScriptObjectRepository(signinViewBridge, "external", false);
                }

                // Needed for Caption Bar visibility bindings
                this.DataContext = this;

                // _Window must be set before the InitialiseViewProperties calls below, because
                // they go through WpfAppPickerWindow.
                _Window = Window;
                
                //Set browser visibility to Visible only when not configuring account from self-service
                if (!Config.ConfigAccountFromSelfService)
                {
                    // The loading view starts visible and the sign-in view collapsed, so the
                    // loading page is the first thing shown.
                    WpfAppPickerWindow.InitialiseViewProperties(LoadingView.GetUIElement, Visibility.Visible, false);
                    WpfAppPickerWindow.InitialiseViewProperties(SignInView.GetUIElement, Visibility.Collapsed, false);
                }

                // Both side views start on about:blank, and the IE host handler is attached after
                // that load has been requested.
                LoadingView?.LoadURL("about:blank");
                if (LoadingView?.GetType() == typeof(IEBrowser))
                {
                    SetDocHostUIHandler(LoadingView);
                }

                SignInView?.LoadURL("about:blank");
                if (SignInView?.GetType() == typeof(IEBrowser))
                {
                    SetDocHostUIHandler(SignInView);
                }

                // Make Selfservice watch for changes in the Log On/Off state so that
                // Selfservice can automatically refresh without the user having to click on refresh.

                ((INotifyPropertyChanged)Controller.State)
                    .PropertyChanged += new PropertyChangedEventHandler(mainState_PropertyChanged);

                // Send a refresh when the user has explicitly logged on during this process invocation.

                Controller.NoteExplicitLogon += (sender, args) =>
                {
                    // An explicit logon with no logged-on user name does nothing. Otherwise
                    // SkipSessionReconnect is set to true before Refresh runs.
                    if (!String.IsNullOrEmpty(MainState.LoggedOnUser))
                    {
                        SkipSessionReconnect = true;

                        Refresh();
                    }
                };
            }
        }

        /// <summary>
        /// This method is used to process the response after converting to dictionary.
        /// </summary>
        /// <param name="task">task</param>
        /// <param name="requestUri">requestUri</param>
        /// <param name="callbackid">callbackid</param>
        /// <param name="OnSuccess">OnSuccess</param>
        /// <param name="OnFailure">OnFailure</param>
        private void ProcessResponse(Task<Dictionary<string, string>> task, Uri requestUri, string callbackid, AjaxSuccess OnSuccess, AjaxFail OnFailure)
        {
            // Runs as the continuation on the captured UI context. A cancelled or faulted task
            // counts as a failure without reading Result. A completed task also fails when its
            // 'success' entry is not 'true', compared ignoring case.
            bool taskFailed = false;
            Dictionary<string, string> requestResult = null;
            //Check status of task.
            if (task.IsCanceled || task.IsFaulted)
            {
                taskFailed = true;
            }
            else
            {
                requestResult = task.Result;
            }

            // taskFailed short-circuits the test, so requestResult, which is null for failed
            // tasks, is indexed only for completed ones.
            if (taskFailed || string.Compare(requestResult["success"], "true", true) != 0)
            {
                var exception = task.Exception?.InnerExceptions?.FirstOrDefault();
                Tracer.Web.Error($"Ajax task completion failed for Url: {requestUri.AbsoluteUri}, TaskStatus: {task.Status}, Exception Msg: {exception?.Message}, Stack: {exception?.StackTrace}");
                var exceptionDetail = exception as CommsError;
                // Maps the first inner CommsError to a status for the page: failed credentials
                // give 401, corrupted metadata gives 503, and a timeout gives 408. Anything else,
                // including a non-CommsError fault or a completed task reporting failure, gives
                // 403.
                HttpStatusCode statusCode;
                if (exceptionDetail?.CredentialsProblem == CredentialsFailure.Failed)
                {
                    statusCode = HttpStatusCode.Unauthorized;
                }
                else if (exceptionDetail?.FailureType == ErrorType.MetadataContentCorruption)
                {
                    statusCode = HttpStatusCode.ServiceUnavailable;
                }
                else if (exceptionDetail?.FailureType == ErrorType.RequestTimeout)
                {
                    statusCode = HttpStatusCode.RequestTimeout;
                }
                else
                {
                    statusCode = HttpStatusCode.Forbidden;
                }
                OnFailure(callbackid, statusCode);
            }
            else
            {
                // responseStatus is parsed as an integer and cast, so '200' becomes
                // HttpStatusCode.OK. The body and headers are passed through as they are.
                var statusCode = (HttpStatusCode)(Convert.ToInt32(requestResult["responseStatus"]));
                OnSuccess(callbackid, statusCode, requestResult["responseBody"], requestResult["responseHeaders"]);
            }
        }

        /// <summary>
        /// This method is used to process the request for all protocols(SAML and SAML+MFA auth) 
        /// and for different domain types.
        /// </summary>
        /// <param name="method">method</param>
        /// <param name="requestUri">requestUri</param>
        /// <param name="packedheaders">packedheaders</param>
        /// <param name="data">data</param>
        /// <param name="saveasfile">saveasfile</param>
        /// <param name="isBackgroundRequest">isBackgroundRequest</param>
        /// <param name="callbackid">callbackid</param>
        /// <param name="OnSuccess">OnSuccess</param>
        /// <param name="OnFailure">OnFailure</param>
        public void ProcessAjaxRequest(CurrentStoreInfo info, string method, Uri requestUri, string packedheaders, string data, string saveasfile, bool isBackgroundRequest, string callbackid, AjaxSuccess OnSuccess, AjaxFail OnFailure)
        {
            // When ajax is disabled the request is dropped and neither callback runs, so the
            // page's pending callback is never answered.
            if (allowAjaxRequests)
            {
                try
                {
                    // ModifyHeaders may change isBackgroundRequest through ref. Its final value
                    // decides updateCache below, so a request that ends up marked as background
                    // does not update the cache.
                    var requestHeaders = ScriptHostHelper.ModifyHeaders(packedheaders, requestUri, data, ref isBackgroundRequest);

                    // URLs containing the root metadata path are sent with the token variant, and
                    // all others with the plain call. Both continue on the synchronization context
                    // captured here, so ProcessResponse and the page callbacks run on the calling
                    // UI thread.
                    if (requestUri.ToString().Contains(Config.getRootMetadata))
                    {
                        Provider.SendAndReceiveAsyncWithToken(/*updateCache*/ !isBackgroundRequest,
                            requestUri, requestHeaders, data, method, saveasfile)
                            .ContinueWith(task => ProcessResponse(task, requestUri, callbackid, OnSuccess, OnFailure), TaskScheduler.FromCurrentSynchronizationContext());
                    }
                    else
                    {
                        Provider.SendAndReceiveAsync(/*updateCache*/ !isBackgroundRequest,
                                        requestUri, requestHeaders, data, method, saveasfile)
                                        .ContinueWith(task => ProcessResponse(task, requestUri, callbackid, OnSuccess, OnFailure), TaskScheduler.FromCurrentSynchronizationContext());
                    }
                }
                catch (CommsError ce)
                {
                    // These catches handle failures raised while the request is being started;
                    // failures inside the task reach ProcessResponse instead. A missing smart card
                    // is treated as an auth-domain change: the current provider is notified,
                    // OnAuthProtocolError decides whether to show the error view, and the page
                    // callback is not called.
                    if (ce.CredentialsProblem == CredentialsFailure.NoSmartCard)
                    {
                        // below log is very important to tackle some scenarios like smart card is inserted after the
                        // stw has gone through the authdomain exception flow. In this scenario the switch to error 
                        // view should not happen and this log will help us in such scenariors to understand what has happened
                        Tracer.Web.Error("Authdomin exception occur while doing sendandrecive through Ajax. Switching to error view page.");
                        IProvider currentProvider = Controller.getCurrentProvider();
                        currentProvider?.NotifyAboutAuthDomainChange(true);
                        OnAuthProtocolError();
                    }
                    else if (ce.FailureType == ErrorType.MetadataContentCorruption)
                    {
                        Tracer.Web.Error($"Failed to queue Ajax ServiceUnavailable for Url: {requestUri.AbsoluteUri}");
                        OnFailure(callbackid, HttpStatusCode.ServiceUnavailable);
                    }
                    else if (ce.FailureType == ErrorType.RequestTimeout)
                    {
                        Tracer.Web.Error($"Failed to queue Ajax RequestTimeout for Url: {requestUri.AbsoluteUri}");
                        OnFailure(callbackid, HttpStatusCode.RequestTimeout);
                    }
                }
                catch (Exception e)
                {
                    // Any other exception while queuing answers the page with 403, the same
                    // default that ProcessResponse uses.
                    Tracer.Web.Error($"Failed to queue Ajax for Url: {requestUri.AbsoluteUri}, Message:{e.Message}, Stack:{e.StackTrace}");
                    OnFailure(callbackid, HttpStatusCode.Forbidden);
                }
            }
        }

        /// <summary>
        /// This method is to make sure that we are always navigating to about window 
        /// it is fix for CVE-2016-2088.
        /// </summary>
        private void SetLoadedEventHandler()
        {
            // Only the IE view gets this handler, so each time that view raises Loaded it is sent
            // back to about:blank.
            if (WebUIView.GetType() == typeof(IEBrowser))
            {
                WebUIView.LoadedEvent(Web_Loaded);
            }
        }

        private void Web_Loaded(object sender, RoutedEventArgs e)
        {
            WebUIView.LoadURL("about:blank");
        }

        /// <summary>
        /// This method checks whether a URL is allowed for sharefile links download
        /// </summary>
        /// <param name="strDownloadURL">strDownloadURL</param>
        /// <returns>boolean</returns>
        private bool isURLAllowedforSharefileDownload(string strDownloadURL)
        {
            // Returns false in four cases: the download-disable setting has its bit with value 4
            // set, no whitelist can be obtained, the URL is not https or cannot be parsed, or no
            // entry matches the host.
            bool retval = false;

            if ((Config.DisableSharefile & 4) != 4)
            {
                // Fetches from the provider only while the shared list is empty. If the provider's
                // list is still empty, a second attempt goes through CheckAndFillShareFileData.
                if (whitelistedurl.Count <= 0)
                {
                    Tracer.Web.Trace("Fetching Whitelist URLs");

                    Dazzle.DeliveryServicesClient.Provider p = Provider as Dazzle.DeliveryServicesClient.Provider;

                    whitelistedurl = p.whiteList;

                    if (whitelistedurl.Count <= 0)
                    {
                        Tracer.Web.Trace("Whitelist URL is not available now. refreshing it from cache");

                        // whitelisturl list is not available, because this might be UI is loading
                        // where Whitelisturl is not updated because of proper timing.
                        // Lets try filling Whitelisturl. Do not send downloadable request to server
                        if (p.CheckAndFillShareFileData() == true)
                        {
                            whitelistedurl = p.whiteList;
                        }
                    }
                }

                if (whitelistedurl.Count > 0)
                {
                    bool isHttps = false;
                    // getDomain leaves isHttps false when parsing fails, so an unparsable URL,
                    // whose domain is null, never reaches the matching loop.
                    string a = getDomain(strDownloadURL, ref isHttps);

                    if (isHttps)
                    {
                        foreach (string str in whitelistedurl)
                        {
                            // Check for wildcard match
                            if (Regex.IsMatch(str, wildCardmatch))
                            {
                                // Wildcard URL domain match
                                string pattern = "^" + Regex.Escape(str.ToLower()).Replace(wildCardmatch, rgxMatch) + "/?$";
                                if (Regex.IsMatch(a.ToLower(), pattern) || Regex.IsMatch(schamaType + "://" + a.ToLower(), pattern))
                                {
                                    retval = true;
                                    break;
                                }
                            }
                            else
                            {
                                // Non-wildcard URL domain match
                                bool secure = false;
                                // An entry without a wildcard is parsed as a URL and compared by
                                // host only, ignoring case; the entry's own scheme is not checked.
                                if (getDomain(str, ref secure).ToLower() == a.ToLower())
                                {
                                    retval = true;
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        Tracer.Web.Error("Download Url is not from available or the URL is not secure.");
                    }
                }
                else
                {
                    Tracer.Web.Error("There is no whitelisted urls available form server.");
                }
            }
            else
            {
                Tracer.Web.Trace("Download feature is disabled.");
            }

            return retval;
        }

        /// <summary>
        /// This method checks whether a URL is allowed for microapps download
        /// </summary>
        /// <param name="strDownloadURL">strDownloadURL</param>
        /// <returns>bool</returns>
        private bool isURLAllowedforMicroappsFileDownload(string strDownloadUrl)
        {
            // Allows an https URL whose host equals, ignoring case, the host of the provider's
            // microapps endpoints service. It returns false when the provider is not a delivery
            // services provider or the endpoint is blank.
            bool retval = false;
            bool isSecure = false;
            string domainOfDownloadUrl = getDomain(strDownloadUrl, ref isSecure);

            if (isSecure)
            {
                Dazzle.DeliveryServicesClient.Provider p = Provider as Dazzle.DeliveryServicesClient.Provider;

                if (p != null)
                {
                    string endpointsService = ((Dazzle.ResourceProvider.ProviderBase)p).GetMicroappsEndpointsService();

                    if (!string.IsNullOrWhiteSpace(endpointsService))
                    {
                        Tracer.Web.Trace("MicroappsendpointsServiceURL:{0} ", endpointsService);

                        bool secure = false;
                        if (getDomain(endpointsService, ref secure).ToLower() == domainOfDownloadUrl.ToLower())
                        {
                            retval = true;
                        }
                    }
                }
            }

            return retval;
        }

        /// <summary>
        /// This method downloads the file from the url when the url is allowed.
        /// </summary>
        /// <param name="strDownloadURL">strDownloadURL</param>
        /// <param name="filename">filename</param>
        /// <param name="bytes_total">bytes_total</param>
        /// <param name="requestCookie">requestCookie</param>
        public void FileDownload(string strDownloadURL, string filename, long bytes_total, string requestCookie)
        {
            // Either check is enough. The share-file check runs first, and the microapps check
            // runs only when it fails. A URL that passes neither is ignored.
            if ((isURLAllowedforSharefileDownload(strDownloadURL) == true) ||
                (isURLAllowedforMicroappsFileDownload(strDownloadURL) == true))
            {
                try
                {
                    Tracer.Web.Trace("Download URL is from whitelist :  {0}", strDownloadURL);

                    using (WebClient client = new WebClient())
                    {
                        // The start folder is the 'Downloads' sibling of the Personal folder. For
                        // example, 'C:\Users\name\Documents' gives 'C:\Users\name\Downloads'.
                        string strCurrentUserDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                        string root = Path.GetFullPath(Path.Combine(strCurrentUserDirectory.Substring(0, strCurrentUserDirectory.LastIndexOf("\\")).ToString(), "Downloads"));
                        string defaultExtension = string.Empty;
                        string filter = "All files (*.*)|*.*";
                        bool showFolderPrompt = false;
                        DialogResult dlgResult = DialogResult.None;
                        SaveFileDialog saveFileDialog;
                        // This sets the allowed TLS versions for every later ServicePointManager
                        // connection in the process, not just this download.
                        System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12 | System.Net.SecurityProtocolType.Tls13;

                        //In case SSP is downloading files from SFSS directly.
                        if (string.IsNullOrWhiteSpace(filename) || (bytes_total <= 0))
                        {
                            // When the caller did not give both a name and a positive size, a
                            // separate request reads the response headers to learn them.
                            // activeX_FileDownload always takes this path because it passes an
                            // empty name and 0.
                            var request = (HttpWebRequest)WebRequest.Create(strDownloadURL);

                            if (!string.IsNullOrWhiteSpace(requestCookie))
                            {
                                request.Headers.Add("Cookie", requestCookie);
                            }
                            var response = (HttpWebResponse)request.GetResponse();
                            // Without Content-Disposition, any name the caller gave is discarded
                            // and the user must choose a file in the dialog.
                            if (string.IsNullOrWhiteSpace(response.Headers["Content-Disposition"]))
                            {
                                filename = "";
                                defaultExtension = "";
                                showFolderPrompt = true;
                            }
                            else if (string.IsNullOrWhiteSpace(filename))
                            {
                                // Example: for 'attachment; filename="report.pdf"', the text after
                                // 'filename=' is taken and semicolons and quotes are removed,
                                // giving 'report.pdf'. The result is then re-read as UTF-8 from
                                // its ISO-8859-1 bytes, so UTF-8 names that were decoded as
                                // Latin-1 come out right.
                                filename = response.Headers["Content-Disposition"].Substring(response.Headers["Content-Disposition"].IndexOf("filename=") + 9).Replace(";", "").Replace("\"", "");
                                filename = Encoding.UTF8.GetString(Encoding.GetEncoding("ISO-8859-1").GetBytes(filename));
                                defaultExtension = Path.GetExtension(filename);
                                filter = defaultExtension + " files (*." + defaultExtension + ")|*." + defaultExtension + "|" + filter;
                            }

                            // Content-Length, when present, replaces bytes_total so the progress
                            // button knows the total; otherwise the caller's value is kept.
                            if (!string.IsNullOrWhiteSpace(response.Headers["Content-Length"]))
                            {
                                bytes_total = System.Convert.ToInt64(response.Headers["Content-Length"]);
                            }
                            response.Close();
                        }

                        // '%20' becomes a space, and Path.GetFileName drops any directory part, so
                        // a name like 'a/b/report.pdf' is saved as 'report.pdf'.
                        filename = Path.GetFileName(filename.Replace("%20", " "));
                        Tracer.Web.Trace("Received Download request for file :  {0}", filename);

                        saveFileDialog = new SaveFileDialog();
                        saveFileDialog.SupportMultiDottedExtensions = true;
                        saveFileDialog.Filter = filter;
                        saveFileDialog.DefaultExt = defaultExtension;

                        saveFileDialog.InitialDirectory = Path.GetFullPath(root);
                        saveFileDialog.RestoreDirectory = true;

                        // Setting default download folder.
                        RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\\\Obrotro\\\\Dazzle");
                        // The 'DownloadPreference' value under the current user's key chooses the
                        // start folder. The value '*' forces the save dialog, any other value
                        // becomes the initial directory, and a missing value falls back to root.
                        if (rk != null)
                        {
                            string downloadFolder = rk.GetValue("DownloadPreference", root).ToString();
                            if (downloadFolder.Equals("*"))
                            {
                                showFolderPrompt = true;
                            }
                            else
                            {
                                saveFileDialog.InitialDirectory = Path.GetFullPath(downloadFolder);
                            }
                            rk.Close();
                        }

                        // A name clash in the chosen folder is resolved before the dialog, so the
                        // suggested name is already free, such as 'report (1).pdf'.
                        if (File.Exists(Path.Combine(saveFileDialog.InitialDirectory, filename)))
                        {
                            Tracer.Web.Trace("{0} already exists in location {1} , renaming the file", filename, saveFileDialog.InitialDirectory);
                            filename = ModifyFileNameIfExists(saveFileDialog.InitialDirectory, filename);
                        }

                        saveFileDialog.FileName = filename;

                        if (saveFileDialog.DefaultExt.Length > 0)
                        {
                            saveFileDialog.AddExtension = true;
                            saveFileDialog.FilterIndex = 0; //Index of the "*" filter
                        }

                        //For some reason, the MouseDown event does not activate the window and its controls,
                        //and as a result the save dialog might go behind the main window.
                        //Using a number of ways to activate the main window including things like Window.Focus, Window.Activate, Activate,
                        //or Window.Show, or the older Win32 hacks or NativeMethods.SetForegroundWindow didn't work so we launch this modal
                        //dialog on a different thread.
                        //Finally, somehow this does not seem to work when opening a *new* view in a new Window. It works fine in the main Window.

                        dlgResult = DialogResult.OK;
                        // The dialog runs only when a folder prompt is needed. Without a prompt
                        // the result stays OK and the file name is made absolute in the initial
                        // directory.
                        if (showFolderPrompt)
                        {
                            dlgResult = Dispatcher.Invoke(
                                        new Func<DialogResult>(() =>
                                        {
                                            dlgResult = saveFileDialog.ShowDialog(); return dlgResult;
                                        })
                                        );
                        }
                        else
                        {
                            saveFileDialog.FileName = Path.Combine(saveFileDialog.InitialDirectory, saveFileDialog.FileName);
                        }

                        // An OK result that points into a folder that does not exist shows a
                        // message and throws. The outer catch logs the error and no download
                        // starts.
                        if (dlgResult == DialogResult.OK && !Directory.Exists(Path.GetDirectoryName(saveFileDialog.FileName)))
                        {
                            MessageBox.Show(AMResource.InvalidPathError, "", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            throw new InvalidDataException("Obrotro Files Download Path incorrect");
                        }

                        if (!string.IsNullOrWhiteSpace(requestCookie))
                        {
                            Tracer.Web.Trace("Adding  cookies to WebClient HTTPRequestHeader for downloading file");
                            client.Headers.Add(HttpRequestHeader.Cookie, requestCookie);
                        }

                        // The toolbar and the WebClient events are set up through the dispatcher.
                        // A cancelled dialog skips all of it, so no button is created and no
                        // download starts.
                        Dispatcher.Invoke(new Action(() =>
                                        {
                                            if (!showFolderPrompt || dlgResult == DialogResult.OK)
                                            {
                                                DownloadButton downloadbutton1 = new DownloadButton();

                                                downloadbutton1.Width = 225;
                                                downloadbutton1.Height = 40;

                                                downloadbutton1.InitializeDownloadButton(client, bytes_total, saveFileDialog.FileName);
                                                DownloadToolBar.Items.Add(downloadbutton1);

                                                DwProgressToolBarTray.Visibility = Visibility.Visible;
                                                Btn_ToolBarClose.Visibility = Visibility.Hidden;
                                                SSP_ToolBarTray.Visibility = Visibility.Visible;
                                                // Giving the row a height of 60 makes the toolbar
                                                // visible. The close button stays hidden until
                                                // DownloadCompleted finds no active downloads.
                                                this.myGrid.RowDefinitions[rowNumber].Height = new GridLength(60);

                                                client.DownloadFileCompleted += (sender, e) => DownloadCompleted(e, downloadbutton1);
                                                client.DownloadProgressChanged += (sender, e) => progressChanged(e, downloadbutton1);

                                                client.DownloadFileAsync(new Uri(strDownloadURL), saveFileDialog.FileName);

                                                // The list is changed under m_thisLock because
                                                // DownloadCompleted and CancelCloseWindoW use it as
                                                // well.
                                                lock (m_thisLock)
                                                {
                                                    if (m_DownloadControlList != null)
                                                    {
                                                        m_DownloadControlList.Add(downloadbutton1);
                                                    }
                                                }
                                            }
                                        }));
                    }
                }
                catch (Exception e)
                {
                    Tracer.Web.Error("Exception in FileDownload : {0}", e.Message);
                }
            }
        }

        /// <summary>
        /// Handler for IE's BeforeNavigate2. It remembers the URL for a following FileDownload
        /// event. It cancels the navigation unless the URL, decoded with code page 1252 and passed
        /// through scheme validation, is allowed by UrlHelper.
        /// </summary>
        internal void activeX_Navigate2(object pDisp, ref object URL,
                    ref object Flags,
                    ref object TargetFrameName,
                    ref object PostData,
                    ref object Headers,
                    ref bool Cancel)
        {
            this.strDownloadURL = URL.ToString();

            if (UrlHelper.IsUrlAllowedForNavigation(UrlHelper.ValidateUrlScheme(HttpUtility.UrlDecode(this.strDownloadURL, Encoding.GetEncoding(1252)))))
            {
                Cancel = false;
            }
            else
            {
                Tracer.Web.Trace("ActiveX_Navigate2:Blocking navigation to as it is either invalid or unsafe.");
                Cancel = true;
            }

            return;
        }
        /// <summary>
        /// These two handlers only trace browser initialization changes and change no state.
        /// </summary>
        private void CefBrowser_OnIsBrowserInitializedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Tracer.Web.Trace("CefBrowser_OnIsBrowserInitializedChanged: {0} {1}", e.Property.Name, e.NewValue);
        }
        private void CefAccountsBrowser_OnIsBrowserInitializedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Tracer.Web.Trace("CefAccountsBrowser_OnIsBrowserInitializedChanged: {0} {1}", e.Property.Name, e.NewValue);
        }
        /// <summary>
        /// This method is get the domain part from the url.
        /// </summary>
        /// <param name="dummyString">dummyString</param>
        /// <param name="isHttps">isHttps</param>
        /// <returns></returns>
        private string getDomain(string dummyString, ref bool isHttps)
        {
            // Returns the host of an absolute URL, or null when the URL cannot be parsed; the
            // exception is only traced. isHttps is set only after a successful parse, so callers
            // start it at false. Any scheme containing 'https', ignoring case, counts as secure.
            String domain = null;

            try
            {
                var uri = new Uri(dummyString);

                //The above Uri converts unicode urls to punycode
                domain = uri.Host;

                if (uri.Scheme.ToLower().Contains(schamaType))
                {
                    isHttps = true;
                }
                else
                {
                    isHttps = false;
                }
            }
            catch (Exception e)
            {
                Tracer.Web.Trace("Exception occur in getDomain : {0}", e.ToString());
            }
            return domain;
        }

        /// <summary>
        /// Cancel is set in finally, so IE's own download never starts, even when FileDownload
        /// throws. The URL comes from the last activeX_Navigate2 call, and the empty name and zero
        /// size make FileDownload read the headers first.
        /// </summary>
        internal void activeX_FileDownload(bool ActiveDocument, ref bool Cancel)
        {
            try
            {
                FileDownload(strDownloadURL, string.Empty, 0, string.Empty);
            }
            catch (Exception e)
            {
                Tracer.Web.Trace("Exception occir inside activeX_FileDownload {0} ", e.ToString());
            }
            finally
            {
                Cancel = true;
            }
        }

        /// <summary>
        /// Modify the file name if file already exists in given location.
        /// </summary>
        /// <param name="path">path as the directory to be checked</param>
        /// <param name="filename">filename as the filename to be checked.</param>
        /// <returns>full path of the file.</returns>
        private string ModifyFileNameIfExists(string path, string filename)
        {
            // Counts up from 1 until a free name is found and returns only the file name, not a
            // path. Example: when 'report.pdf' and 'report (1).pdf' both exist, the result is
            // 'report (2).pdf'.
            int i = 1;
            string filenameWithoutExt = Path.GetFileNameWithoutExtension(filename);
            string ext = Path.GetExtension(filename);
            string fullFileName = filenameWithoutExt + " (" + i.ToString() + ")" + ext;

            while (File.Exists(Path.Combine(path, fullFileName)))
            {
                i++;
                fullFileName = filenameWithoutExt + " (" + i.ToString() + ")" + ext;
            }
            Tracer.Web.Trace("ModifyFileNameAlreadyExists function : Returning file name {0}", fullFileName);
            return fullFileName;
        }

        /// <summary>
        /// Perform actions once download is completed.
        /// </summary>
        /// <param name="e">download operation arguments</param>
        /// <param name="downloadbutton1">control</param>
        private void DownloadCompleted(AsyncCompletedEventArgs e, DownloadButton downloadbutton1)
        {
            // Updates the button first, then removes it from the active list under the lock. When
            // the list becomes empty the close button appears, so the user can clear the toolbar.
            downloadbutton1.DownloadCompleted(e);

            //Remove download control from list and hide close button if all download is completed.
            lock (m_thisLock)
            {
                if (m_DownloadControlList != null)
                {
                    m_DownloadControlList.Remove(downloadbutton1);
                    if (m_DownloadControlList.Count <= 0)
                    {
                        Tracer.Web.Trace("All downloads has been completed");
                        Btn_ToolBarClose.Visibility = Visibility.Visible;
                    }
                }
            }
        }

        internal void OpenRecentAction(string[] args)
        {
            // If actions are not ready yet, a one-shot handler is added to
            // EventBus.ActionReadyEvent. It is declared null first so the lambda can remove itself
            // before it sends 'openRecentAction' to the page. webUIBridge is read when the handler
            // runs, so the bridge current at that moment gets the event.
            if (!EventBus.IsActionsLoadingReady)
            {
                EventHandler handler = null;
                handler = (s, e) =>
                {
                    EventBus.ActionReadyEvent -= handler;
                    webUIBridge?.DispatchEventToWebUI("openRecentAction", args);
                };
                EventBus.ActionReadyEvent += handler;
            }
            else
            {
                webUIBridge?.DispatchEventToWebUI("openRecentAction", args);
            }
        }

        internal void OpenRecentFile(string[] args)
        {
            // Same deferral pattern, but it waits for the static PageReadyEvent raised at the end
            // of pageReady. The handler sends the event to the bridge current when it fires.
            if (!webWindowReady)
            {
                EventHandler handler = null;
                handler = (s, e) =>
                {
                    PageReadyEvent -= handler;
                    webUIBridge?.DispatchEventToWebUI("openRecentFile", args);
                };
                PageReadyEvent += handler;
            }
            else
            {
                webUIBridge?.DispatchEventToWebUI("openRecentFile", args);
            }
        }

        internal void ViewAllResources(string[] args)
        {
            // Deferred like OpenRecentFile until the page reports ready, then sends
            // 'viewAllResources' with the given arguments.
            if (!webWindowReady)
            {
                EventHandler handler = null;
                handler = (s, e) =>
                {
                    PageReadyEvent -= handler;
                    webUIBridge?.DispatchEventToWebUI("viewAllResources", args);
                };
                PageReadyEvent += handler;
            }
            else
            {
                webUIBridge?.DispatchEventToWebUI("viewAllResources", args);
            }
        }

        /// <summary>
        /// Perform actions whenever the progress of download changes.
        /// </summary>
        /// <param name="e">download operation arguments</param>
        /// <param name="downloadbutton1">control</param>
        private void progressChanged(DownloadProgressChangedEventArgs e, DownloadButton downloadbutton1)
        {
            // Forwards each progress report to the button that belongs to this download's
            // WebClient.
            downloadbutton1.UpdateProgressBar(e);
        }

        private void Image_Close_MouseEnter(object sender, MouseEventArgs e)
        {
            // The close image swaps between its hover and normal pictures from the application's
            // resources.
            Image_Close.Source = new BitmapImage(new Uri("pack://application:,,,/SelfService;component/WpfUi/Images/dwn_cancel_hover.png"));
        }

        private void Image_Close_MouseLeave(object sender, MouseEventArgs e)
        {
            Image_Close.Source = new BitmapImage(new Uri("pack://application:,,,/SelfService;component/WpfUi/Images/dwn_cancel_normal.png"));
        }

        /// <summary>
        /// Writes the WPF owner's native handle, as reported by WindowInteropHelper, into the
        /// Windows Forms window through SetWindowLong.
        /// </summary>
        public static void SetFormOwner(System.Windows.Forms.Form webViewForm, Window owner)
        {
            WindowInteropHelper helper = new WindowInteropHelper(owner);
            SetWindowLong(new HandleRef(webViewForm, webViewForm.Handle), -8, helper.Handle.ToInt32());
        }
        #endregion

        #region INotifyPropertyChanged

        void mainState_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A new logged-on user name is pushed to the page only after pageReady has run;
            // changes before that are not forwarded from here.
            if (e.PropertyName == "LoggedOnUser" && webWindowReady)
            {
                var username = MainState.LoggedOnUser;

                InvokeNoteUsernameAction(username);
            }
        }
        #endregion

        #region Web


        private void SelectStoreSubmenuOpened(object sender, RoutedEventArgs args)
        {
            UpdateSelectStoreMenu();
        }

        void UpdateSelectStoreMenu()
        {

            // Does nothing before the control is loaded. Otherwise it removes the items from the
            // previous build together with their click handlers, so reopening the submenu never
            // duplicates entries or handlers.
            if (!IsLoaded)
            {
                return;
            }

            // Clean up submenu items.
            foreach (MenuItem item in _selectStoreMenuItems)
            {
                mnuSwitchStore.Items.Remove(item);
                item.Click -= mnuSelectStore_Click;
            }

            _selectStoreMenuItems.Clear();

            // Set the "Start page" menu item checkbox checked if necessary.
            ((MenuItem)mnuSwitchStore.Items[mnuSwitchStore.Items.Count - 1]).IsChecked = Controller.State.CurrentProvider == null;

            // Only enabled top-level accounts are listed; sub-providers are left out.
            List<IProvider> providers = new List<IProvider>();

            foreach (IProvider provider in MainState.Providers)
            {
                if (provider.IsSubProviderOf == null && provider.Enabled)
                    providers.Add(provider);
            }

            // Sort by friendly name.
            providers.Sort((x, y) => y.FriendlyName.CompareTo(x.FriendlyName));

            // Create new submenu entries.
            bool hasCloudAccounts = false;
            // The sort is descending, and each item is inserted at index 0, so the menu ends up
            // ascending above the fixed entries. Example: names B, A, C sort to C, B, A and are
            // inserted in that order, leaving A, B, C at the top.
            foreach (IProvider provider in providers)
            {
                MenuItem item = new MenuItem();
                item.Header = provider.FriendlyName;
                item.DataContext = provider;
                item.IsCheckable = true;
                item.IsChecked = provider.Equals(Controller.State.CurrentProvider);
                item.Visibility = Visibility.Visible;
                item.Click += mnuSelectStore_Click;

                mnuSwitchStore.Items.Insert(0, item);
                _selectStoreMenuItems.Add(item);

                // IsCloudAccount returns a nullable bool, and only true counts.
                if (!hasCloudAccounts && provider.IsCloudAccount() == true)
                {
                    hasCloudAccounts = true;
                }
            }

            // Collapse the "Start page" entries when cloud accounts are present.
            if (hasCloudAccounts)
            {
                mnuSelectAllStoresSeparator.Visibility = Visibility.Collapsed;
                mnuSelectAllStores.Visibility = Visibility.Collapsed;
            }
            else
            {
                mnuSelectAllStoresSeparator.Visibility = Visibility.Visible;
                mnuSelectAllStores.Visibility = Visibility.Visible;
            }

        }

        /// <summary>
        /// The account comes from the DataContext set in UpdateSelectStoreMenu. A delivery services
        /// account whose customer ID equals Config.dummyCustomerId is refused with a warning.
        /// Switching to a different account while the managed browser runs needs confirmation and
        /// closes that browser; Cancel leaves everything as it is. Choosing the current account
        /// calls ChangeProvider without asking.
        /// </summary>
        void mnuSelectStore_Click(object sender, RoutedEventArgs e)
        {
            // See if this insistence of attaching the value to the Tag property
            // breaks because we changed menu item creation to use WPF control.
            FrameworkElement feSource = e.Source as FrameworkElement;
            if (feSource != null)
            {
                var storeMenuItem = feSource.DataContext;
                // Changed store through drop down menu
                DeliveryServicesClient.Provider provider = storeMenuItem as DeliveryServicesClient.Provider;
                if (provider != null && (provider.GetProperty(Config.propertyCustomerId) == Config.dummyCustomerId))
                {
                    MessageBox.Show(AMResource.StoreIsNotAvailable, AMResource.StartMenuShortcutName, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                var account = storeMenuItem as IProvider;

                if (account != Controller.getCurrentProvider()
                    && CtxBrowserHelper.IsBrowserRunning())
                {
                    if (MessageBoxProvider.Show(string.Format(AMResource.BrowserCloseOnSwitchWarningTitle,
                        account.FriendlyName), AMResource.BrowserCloseOnSwitchWarningMessage, MessageBoxButton.OKCancel,
                        MessageBoxImage.Warning) != MessageBoxResult.OK)
                        return;
                    CtxBrowserHelper.ExitBrowser();
                }

                Controller.ChangeProvider(account);
            }
        }

        /// <summary>
        /// flag is true only when the databinds are set and we can safely execute the references to the dynamic attributes
        /// </summary>
        public bool WebControlLoaded { get; private set; }
        /// <summary>
        /// This method is fired when web control is loaded. This method will perform below activities :
        /// 1. Monitor refresh complete event.
        /// 2. Creates the timer for showing loading page.
        /// 3. Resets the web root.
        /// 4. Switches to loading view and reloads the web page.
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">RoutedEventArgs</param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // WPF can raise Loaded again when the control re-enters the visual tree, so
            // WebControlLoaded makes this setup run once. The local providerWebControl hides the
            // field, so the watchdog handler is bound to the singleton isCloudAccount picks at
            // this moment. ResetWebRootIfPresent creates the main view on the first run, and the
            // page load runs off the UI thread through FireAndForget.
            IProviderWebControl providerWebControl = null;
            if (WebControlLoaded)
            {
                Tracer.Web.Block("WebControl already initialized.");
                return;
            }
            WebControlLoaded = true;

            using (Tracer.Web.Block("WebControl OnLoad {0}", Config.WebUILoadingWatchDogTimeout.TotalMilliseconds))
            {
                Controller.OnRefreshComplete += new Controller.RefreshCompletionHandler(OnRefreshComplete);
                Controller.OnAuthProtocolError += new Controller.AuthProtocolErrorHandler(OnAuthProtocolError);
                // The timer is only created here; ResetTimer starts it.
                WatchDogloadScreenTimer = new System.Timers.Timer(Config.WebUILoadingWatchDogTimeout.TotalMilliseconds);

                providerWebControl = isCloudAccount() ? CloudWebControl.GetInstance() : OnPremWebControl.GetInstance();
                WatchDogloadScreenTimer.Elapsed += new System.Timers.ElapsedEventHandler(providerWebControl.WatchDogloadScreenTimerHandler);

                ResetWebRootIfPresent();

                // Navigated is hooked only for IE, where Browser_Navigated checks each loaded page
                // against PageUri.
                if (WebUIView.GetType() == typeof(IEBrowser))
                {
                    WebUIView.Navigated(new NavigatedEventHandler(Browser_Navigated));
                }

                CurrentView = View.Loading;

                //Once page has been rendered, invoke a reload to get a refresh for good measure.
                Utils.FireAndForget(ReloadWebPage);
            }
        }

        /// <summary>
        /// Returns true to keep the window open. With active downloads the user chooses: Cancel
        /// keeps the window, and any other choice cancels every download, empties the list and
        /// hides the toolbar row. Without active downloads the toolbar is cleared and false is
        /// returned.
        /// </summary>
        public bool CancelCloseWindoW()
        {
            bool retVal = false;
            int iDownloadcontrolcount = 0;

            lock (m_thisLock)
            {
                iDownloadcontrolcount = m_DownloadControlList.Count;
            }

            if (iDownloadcontrolcount > 0)
            {
                Tracer.Web.Trace("Still some download is going on. Pop up warning dialog");

                DownloadInProgressWarning dipw = new DownloadInProgressWarning();
                dipw.Owner = Window.GetWindow(this);
                dipw.ShowDialog();

                if (dipw.ChoosedOption == CancelOptions.Cancel)
                {
                    retVal = true;
                }
                else
                {
                    lock (m_thisLock)
                    {
                        foreach (DownloadButton downloadbutton1 in m_DownloadControlList)
                        {
                            downloadbutton1.m_client.CancelAsync();
                        }

                        m_DownloadControlList.Clear();
                    }

                    DwProgressToolBarTray.Visibility = Visibility.Hidden;
                    DownloadToolBar.Items.Clear();
                    Btn_ToolBarClose.Visibility = Visibility.Hidden;
                    SSP_ToolBarTray.Visibility = Visibility.Collapsed;
                    this.myGrid.RowDefinitions[rowNumber].Height = new GridLength(0);
                }
            }
            else //Main dialog is trying to close. So clear all download controls from the dialog.
            {
                Tracer.Web.Trace("Main dialog is getting closed. clear all download controls.");

                DwProgressToolBarTray.Visibility = Visibility.Hidden;
                DownloadToolBar.Items.Clear();
                Btn_ToolBarClose.Visibility = Visibility.Hidden;
                SSP_ToolBarTray.Visibility = Visibility.Collapsed;
                this.myGrid.RowDefinitions[rowNumber].Height = new GridLength(0);
            }

            return retVal;
        }

        /// <summary>
        /// This method will get called when the refresh gets completed. This method will take care of reconnecting the virtual desktop session which were launched online   
        /// via SSP.   
        /// </summary>
        private void OnRefreshComplete(IList<IProvider> providersRefreshed, RefreshMode mode, UserIntent intent)
        {
            // Reads and clears the one-shot SwitchtoUIOnFastConnectLogin flag right away on the
            // calling thread, and picks the follow-up: a full UI load after a good refresh of the
            // current account, otherwise the sign-in page. The cache check and that follow-up then
            // run in order inside one low-priority background job, and the view changes are
            // marshalled to the dispatcher.
            Action SwitchToUIAction = null;
            if (SwitchtoUIOnFastConnectLogin)
            {
                SwitchtoUIOnFastConnectLogin = false;
                if ((Controller.State.CurrentProvider != null) && (Controller.State.CurrentProvider.LastRefreshStatus == LastRefreshStatus.LastOK))
                {
                    SwitchToUIAction = () => Controller.SafeWpfDispatcherInvoke(SwitchToUI);
                }
                else
                {
                    SwitchToUIAction = () => Controller.SafeWpfDispatcherInvoke(() => CurrentView = View.SignInPage);
                }
            }            
            BackgroundJobList.Instance.AddToLowPriorityQueueOrReorder("OnRefreshComplete", () =>
            {
                VerifyRefreshStateAndUpdateCacheFile(providersRefreshed, mode);

                SwitchToUIAction?.Invoke();
            });
        }

        private void VerifyRefreshStateAndUpdateCacheFile(IList<IProvider> providersRefreshed, RefreshMode mode)
        {
            lock (m_lockObject)
            {
                Tracer.Web.Block("OnRefreshComplete webWindowReady = {0} ************", webWindowReady);
                // The sync state is read before the provider control updates the cache, so it
                // describes the page as it was before this refresh.
                bool wasWebUIOutOfSyncPriorToRefresh = WebUIIsOutOfSyncWithNativeRefresh();
                providerWebControl.VerifyRefreshStateAndUpdateCacheFile(providersRefreshed, mode, webWindowReady, wasWebUIOutOfSyncPriorToRefresh, explicitRefresh);
            }
        }

        /// <summary>
        /// Compare and determine state of UI and State
        /// </summary>
        /// <returns></returns>
        public bool WebUIIsOutOfSyncWithNativeRefresh()
        {
            // Compares the hash of what the page last showed with the server's resource list hash;
            // having no delivery services provider counts as out of sync. Example: a null or empty
            // LastWebEnumHash with a server hash containing any digit is treated as in sync, while
            // a server hash without digits stays out of sync.
            bool NativeStateChanged;
            DeliveryServicesClient.Provider provider = (Provider as DeliveryServicesClient.Provider);
            Tracer.Web.Trace("WebUIIsOutOfSyncWithNativeRefresh LastWebEnumHash - {0}, ServerResourceListHash - {1}", provider?.LastWebEnumHash, provider?.ServerResourceListHash);
            NativeStateChanged = provider == null || provider.LastWebEnumHash != provider.ServerResourceListHash;

            // Findings: 
            // 1) This check catches zero installed tags and will cause a state change to update web cache even though we want it to update.
            // 2) Other Check used to guard against a null hash being recorded before, but ended up putting check against blank: maybe not necessary, but does not hurt also.
            if (NativeStateChanged && provider != null && string.IsNullOrEmpty(provider.LastWebEnumHash) && provider.ServerResourceListHash.Any(Char.IsDigit))
            {
                // Not changed state  but has resource records stored from last time
                NativeStateChanged = false;
            }
            return NativeStateChanged;
        }

        /// <summary>
        /// Records the current server hash as shown, so WebUIIsOutOfSyncWithNativeRefresh returns
        /// false until the server hash changes.
        /// </summary>
        public void NoteWebUIInSyncWithNativeRefresh()
        {
            DeliveryServicesClient.Provider provider = (Provider as DeliveryServicesClient.Provider);

            if (provider != null)
            {
                provider.LastWebEnumHash = provider.ServerResourceListHash;
            }
        }

        /// <summary>
        /// write LastWebEnumHash, ServerResourceListHash into log.
        /// </summary>
        internal void BeforeRefreshLogHashState()
        {
            DeliveryServicesClient.Provider provider = (Provider as DeliveryServicesClient.Provider);
            Tracer.Web.Block("Before refresh LastWebEnumHash - {0}, Before refresh ServerResourceListHash - {1}", provider.LastWebEnumHash, provider.ServerResourceListHash);
        }

        public void ResetWebRootIfPresent()
        {
            SentryCrashReporting.AddBreadCrumb("Closing and Opening WebRoot", "SelfService");
            Tracer.Web.Trace("In ResetWebRootIfPresent");
            // Three cases. With no view yet, one is created. An Edge view is reused: it is blanked
            // and the provider control is told the page was unloaded. Any other engine is closed
            // and recreated, which also builds a new script bridge.
            if (this.WebUIView == null)
            {
                //first instance
                OpenWebUIViewBrowser();
            }
            else if (this.WebUIView.GetType() == typeof(EdgeBrowser))
            {
                //We don't need to create WebBrowser in case of ChromiumEdge. as Chrome Browser handles the memory clean ups properly
                this.WebUIView.LoadURL("about:blank");
                providerWebControl.OnUnloadWebPage();
            }
            else
            {
                //Close the Existing Browser and recreate it again.
                CloseWebUIViewBrowser();
                OpenWebUIViewBrowser();
            }
        }

        public void CloseWebUIViewBrowser()
        {
            Tracer.Web.Trace("In CloseWebUIViewBrowser");

            try
            {
                // The loading view is removed together with the main view, so OpenWebUIViewBrowser
                // can add both back with the loading view last, drawn on top in the grid. The
                // script object is detached before CloseBrowser, and WebUIView is set to null so
                // later calls see no browser. Errors are only traced.
                if (this.WebUIView != null && myGrid.Children.Contains(WebUIView.GetUIElement))
                {
                    myGrid.Children.Remove(WebUIView.GetUIElement);
                }

                if (LoadingView != null)
                {
                    if (myGrid.Children.Contains(LoadingView?.GetUIElement))
                    {
                        myGrid.Children.Remove(LoadingView.GetUIElement);
                    }
                }

                if (WebUIView != null)
                {
                    //Close the existing WebBrowser (not users Browser, but we use IE to embed the webresources) session.
                    WebUIView.SetJavaScriptObjectRepository(null, "external");

                    WebUIView.CloseBrowser();

                    WebUIView = null;
                    WatchDogloadScreenTimer.Stop();
                }
            }
            catch (Exception e)
            {
                Tracer.Web.Trace("CloseWebUIViewBrowser Exception occured while closing the web page {0}", e.ToString());
            }
        }

        public void OpenWebUIViewBrowser()
        {
            Tracer.Web.Trace("In OpenWebUIViewBrowser");

            //Recreate the WebUIView
            WebUIView = ViewFactory.GetBrowser(BrowserEnvironment,
                "mainWebUIView");

            // Each new browser gets its own JavaScript caller, event bus and ScriptHost, and the
            // page sees the bridge as 'external'.
            ICallsToJavascript c = new CallsToJavascript(WebUIView);
            EventBus eventBus = new EventBus(c);

            webUIBridge = new ScriptHost(this, c, eventBus);
            WebUIView.SetJavaScriptObjectRepository(webUIBridge, "external", false);

            // For IE the view is blanked, the host handler is installed, and BeforeNavigate2 and
            // FileDownload are routed to the navigation and download checks above.
            if (WebUIView.GetType() == typeof(IEBrowser))
            {
                //Loading the Blank page, as a workaround to fix Kiosk mode get blank page issue
                WebUIView.LoadURL("about:blank");
                SetDocHostUIHandler(WebUIView);
                SHDocVw.WebBrowser activeX = WebUIView.GetActiveXHandle();
                activeX.BeforeNavigate2 += activeX_Navigate2;
                activeX.FileDownload += activeX_FileDownload;
            }

            // The view starts collapsed; SwitchViewInWebGrid makes it visible for the Load, Web
            // and Error views.
            WpfAppPickerWindow.InitialiseViewProperties(WebUIView.GetUIElement, Visibility.Collapsed, false);

            WebUIView.GetUIElement.AllowDrop = true;

            myGrid.Children.Add(this.WebUIView.GetUIElement);

            if (!Config.ConfigAccountFromSelfService)
            {
                myGrid.Children.Add(this.LoadingView.GetUIElement);
            }
            SetLoadedEventHandler();
        }

        /// <summary>
        /// This method will be called to reload web page.
        /// </summary>
        public void ReloadWebPage()
        {
            // This is used to control whether we need to show SBL / GBL page when its explicit logon / logoff.
            bool explicitLogonForAnyOtherAccounts = ExplicitLogOn;
            // ExplicitLogOn is read and cleared first, so it affects only this one reload.
            ExplicitLogOn = false;

            using (Tracer.Web.Block("WebControl ReloadWebPage"))
            {
                try
                {
                    // Clearing webWindowReady makes the next pageReady run the full first-load
                    // path again, and until then OpenRecentFile and ViewAllResources defer their
                    // events.
                    webWindowReady = false;
                    // always reset the current provider back to the provider created at application startup
                    // otherwise a first launch followed by an account launch shows a cached account

                    Provider = Controller.State.CurrentProvider;
                    //In case there is a new account added and its not yet configured on web control. we need to complete the migration before launching the page
                    //there is a possibility of migration occuring again on ConfigureAccount.
                    if (Provider != null && Provider.StoreConfigurationStatus == StoreConfigurationStatus.LaunchOscBulkConfigEvaluated && Provider.Enabled)
                    {
                        // An account added by bulk configuration but not yet set up here is
                        // configured first and marked fully configured. The page reload then waits
                        // for OnSuccessfulStoreDiscovery, and that deferred reload does not pass
                        // the explicit logon flag.
                        AccountConfig.AccountConfigController.ConfigureNewAccountWithoutUI(Provider.ConfigURL, Provider.IsDiscoveredByEmail, sourceAddress: Provider.SourceAddress);
                        Provider.StoreConfigurationStatus = StoreConfigurationStatus.LaunchOscAccountFullyConfigured;
                        Provider.OnSuccessfulStoreDiscovery += (s, e) => ExecuteReloadWebpage();
                    }
                    else
                    {
                        ExecuteReloadWebpage(explicitLogonForAnyOtherAccounts);
                    }
                    // Reached only when no exception occurred; after a failure the flag keeps
                    // whatever value it had, which is false when SwitchToUI started the reload.
                    allowAjaxRequests = true;
                }
                catch (CommsError ce)
                {
                    // Cancelled requests and failed credentials go to the sign-in page. Other
                    // comms errors show the sign-in page only for on-premises accounts with
                    // ShowSignInPageOnLogOff set; otherwise resources are loaded offline.
                    if ((ce.WasCancelled) ||
                        (ce.CredentialsProblem == CredentialsFailure.Failed))
                    {
                        Tracer.Web.Error(ce.Message.ToString(), "ReloadWebPage");
                        Controller.SafeWpfDispatcherInvoke(() => CurrentView = View.SignInPage);
                    }
                    else
                    {
                        Tracer.Web.Error(ce, "ReloadWebPage");
                        if (Config.ShowSignInPageOnLogOff && !isCloudAccount()) // Cancellation on OnPrem accounts shows the sign-in page.
                        {
                            Controller.SafeWpfDispatcherInvoke(() => CurrentView = View.SignInPage);
                        }
                        else
                        {
                            providerWebControl.EnsureResourcesLoadOnOffline();
                        }
                    }
                }
                catch (Exception e)
                {
                    Tracer.Web.Error(e, "ReloadWebPage");
                    // Any other failure shows the error view.
                    Controller.SafeWpfDispatcherInvoke(() => CurrentView = View.Error);
                }
            }
        }

        private void ExecuteReloadWebpage(bool isExplicitLogon = false)
        {
            // The offline copy is used only when it is ready and this is not an explicit logon; a
            // roaming profile turns it off below. A cancelled last refresh throws a UserCancelled
            // CommsError instead of loading, and ReloadWebPage's CommsError handler turns that
            // into a view change.
            bool offlineWebLoad = Provider.OfflineWebStoreReady && !isExplicitLogon;

            /// In roaming profile scenario, we need to delete and update some registry values and also the store file
            /// and the authentication information which is saved in %APPDATA%. Otherwise, these info will be overwritten
            /// when UI logged off and the store file will contain wrong store information.
            /// We cannot disable the offline web store in this case.These will causes repeated asking for credindentials.
            UInt32 flags = 0;
            // If GetProfileType fails, the offline decision stays as it was.
            if (GetProfileType(ref flags))
            {
                if ((flags & (UInt32)Win32ProfileType.Roaming) != 0)
                {
                    Tracer.Web.Trace("profiletype roaming: {0}", flags);
                    offlineWebLoad = false;
                }
                else
                    Tracer.Web.Trace("profiletype not roaming : {0}", flags);
            }
            else
                Tracer.Web.Trace("GetProfileType failure ");

            if (Provider.LastRefreshStatus != LastRefreshStatus.Cancelled)
            {
                providerWebControl.ReloadWebPage(offlineWebLoad);
            }
            else
            {
                Tracer.Web.Trace("ReloadWebPage CommsError exception assuming offline and loading UI..");
                throw new CommsError(Provider, @"User has cancelled auth prompt", CredentialsFailure.UserCancelled);
            }
        }

        internal string GoOnline(string providerId)
        {
            using (Tracer.Web.Block("Go Online {0}", providerId))
            {
                try
                {
                    // Only the account that is currently loaded can go online. An unknown id, or
                    // any other account, returns StatusStrings.Failure.
                    IProvider account = MainState.Providers.FirstOrDefault(p => p.ID == providerId);

                    if (account != null
                        && account.Equals(Provider))
                    {
                        // From cloud offline status, lastEnumerationInOfflineMode makes a later
                        // pageReady on the already-ready page resend the user name and show the
                        // loaded view. An observed auth-domain change instead reloads the page on
                        // the dispatcher and reports offline status at once. Otherwise the loading
                        // view is shown before the provider control goes online.
                        if (Provider.OnlineStatus == StatusStrings.cloudOfflineStatus)
                        {
                            lastEnumerationInOfflineMode = true;

                            if (account.ChangeInAuthDomainObserved)
                            {
                                Tracer.Web.Block("Do a network refresh to fix Auth Domain change");

                                Controller.SafeWpfDispatcherInvoke(() => providerWebControl.ReloadWebPage(Provider.OfflineWebStoreReady));
                                return StatusStrings.cloudOfflineStatus;
                            }
                            else
                            {
                                CurrentView = View.Loading;
                            }
                        }

                        return providerWebControl.GoOnline();
                    }
                    return StatusStrings.Failure;
                }
                catch (CommsError ce)
                {
                    // Errors are turned into status strings for the page by the provider control,
                    // with the offline store state passed along.
                    return providerWebControl.HandleCommsError(ce, Provider.OfflineWebStoreReady);
                }
                catch (Exception extended)
                {
                    return providerWebControl.HandleGeneralException(extended);
                }
            }
        }

        public bool isCloudAccount()
        {
            // Returns false when online mode for cloud accounts is disabled, when no account is
            // current, or when IsCloudAccount() has no value; otherwise it returns that value.
            return !Config.DisableOnlineModeForCloudAccount && (Controller.State.CurrentProvider != null) && (Controller.State.CurrentProvider.IsCloudAccount() != null) ?
                    (bool)Controller.State.CurrentProvider.IsCloudAccount() : false;
        }
        internal IEnumerable<IProvider> ListSubProviders()
        {
            // Lazily yields enabled accounts, other than the current one, whose IsSubProviderOf
            // equals the current account's ServiceRecordId. MainState.Providers is read during
            // enumeration, not when the method is called.
            foreach (IProvider account in MainState.Providers)
            {
                if (account.Enabled
                    && !account.Equals(Provider)
                    && account.IsSubProviderOf == Provider.ServiceRecordId)
                {
                    yield return account;
                }
            }
        }

        public void BrowserNavigate(Uri uri)
        {
            // The work is marshalled to the dispatcher and skipped when no main view exists.
            Controller.SafeWpfDispatcherInvoke(() =>
            {
                if (WebUIView == null)
                {
                    Tracer.Web.Error("BrowserNavigate: WebUIView was null");
                    return;
                }

                Tracer.Web.Block("BrowserNavigate {0} {1}", uri.ToString(), WebUIView);
                try
                {
                    string currentUri = null, newUri = uri.AbsoluteUri;

                    if (WebUIView.Address != null)
                    {
                        currentUri = new Uri(WebUIView.Address).GetLeftPart(UriPartial.Path); // ignore query string and fragment
                        newUri = new Uri(uri.AbsoluteUri).GetLeftPart(UriPartial.Path);
                    }

                    // Outside Edge Chromium the view is made visible before navigating.
                    if (!Config.EdgeChromiumEnabled)
                    {
                        WebUIView._Visibility = Visibility.Visible;
                    }

                    if (currentUri == newUri)
                    {
                        Tracer.Web.Trace("BrowserNavigate Refresh Source = {0}, Uri = {1}.", WebUIView.Address, uri.AbsoluteUri);
                        WebUIView.Refresh();
                    }
                    else
                    {
                        Tracer.Web.Trace("BrowserNavigate Navigate to {0}.", uri);
                        WebUIView.LoadURL(uri.AbsoluteUri);
                    }
                }
                catch (Exception e)
                {
                    Tracer.Web.Error(e, "BrowserNavigate Error.");
                    CurrentView = View.Error;
                }
            });
        }

        /// <summary>
        /// Gets the error page local url.
        /// </summary>
        /// <returns>returns error page link.</returns>
        private string GetErrPageLink()
        {
            try
            {
                string baseUrl;

                // Server editions get a separate error page. The locale goes in the fragment, as
                // in 'Error.html#locale=fr' under the install directory. Returns null on any
                // failure, and SwitchViewInWebGrid checks for that.
                string culture = GetLocale();

                if (NativeMethods.IsOS(NativeMethods.OS_ANYSERVER))
                {
                    baseUrl = Config.AnthemInstallDirectory + "\\Error_s.html#locale=" + culture;
                }
                else
                {
                    baseUrl = Config.AnthemInstallDirectory + "\\Error.html#locale=" + culture;
                }
                Tracer.Web.Trace("GetErrPageLink: Error Link: " + baseUrl);
                return baseUrl;
            }
            catch (Exception e)
            {
                Tracer.Web.Error(e, "GetErrPageLink.");
                return null;
            }
        }

        /// <summary>
        /// Gets the account selection page local url.
        /// </summary>
        /// <returns>returns account selection page link.</returns>
        private string GetSAPageLink()
        {
            // Sign-in page path, with the same locale fragment as the error page.
            string baseUrl = Config.AnthemInstallDirectory + "\\SignInToAccess.html#locale=" + GetLocale();
            Tracer.Web.Trace("GetSAPageLink: " + baseUrl);
            return baseUrl;
        }

        /// <summary>
        /// Get the locale.
        /// </summary>
        /// <returns>locale name.</returns>
        private string GetLocale()
        {
            // Returns a language code the local pages support. Examples: 'fr-FR' gives 'fr';
            // 'zh-Hant-TW' or 'zh-TW' gives 'zh-TW'; 'zh-Hans-CN' gives 'zh-CN'; an unsupported
            // culture such as 'pl-PL' falls back to 'en'.
            string localeName = CultureInfo.CurrentCulture.Name; //e.g. FR-fr,en-US.
            Tracer.Web.Trace("CurrentCulture Name: " + localeName);
            string lang = localeName.Split('-')[0];
            String[] SupportedLang = new String[] { "da", "de", "en", "es", "fr", "it", "ja", "ko", "nl", "pt", "ru", "sv" };
            if (!SupportedLang.Contains(lang))
            {
                if (localeName.StartsWith("zh-Hans", StringComparison.OrdinalIgnoreCase) || localeName.StartsWith("zh-CN", StringComparison.OrdinalIgnoreCase))
                {
                    lang = "zh-CN";
                }
                else if (localeName.StartsWith("zh-Hant", StringComparison.OrdinalIgnoreCase) || localeName.StartsWith("zh-TW", StringComparison.OrdinalIgnoreCase))
                {
                    lang = "zh-TW";
                }
                else
                {
                    lang = "en";
                }
            }

            return lang;
        }

        public void ResetTimer()
        {
            // Stopping and starting again restarts the full watchdog interval, so each call while
            // loading pushes the timeout back.
            if (this.CurrentView == View.Loading && (this.WebUIView != null))
            {
                // Restart the watchdog timer while the loading page is shown
                WatchDogloadScreenTimer.Stop();
                WatchDogloadScreenTimer.Start();
            }
            else
            {
                Tracer.Web.Trace("Ignore timer reset if aren't loading and web view is null!");
            }
        }

        /// <summary>
        /// Get default page uri based on branding type.
        /// </summary>
        /// <returns>default page uri</returns>
        private string GetLoadingURL()
        {
            // Co-branded installations get their own loading page; all others use the default one.
            string url = Config.AnthemInstallDirectory + "\\loading.html";
            if (BrandingHelper.BrandingHelper.RebrandingType == BrandingHelper.BrandingHelper.BrandingType_CoBranding)
            {
                url = Config.AnthemInstallDirectory + "\\loading_cobranding.html";
                Tracer.Web.Trace("Loading cobranding page.");
            }

            return url;
        }

        public void SwitchViewInWebGrid(Dazzle.BaseClassLibrary.View value)
        {
            // The loading view reloads its page each time Loading is chosen, and choosing any
            // other view stops the watchdog timer.
            if (value == View.Loading)
            {
                string url = GetLoadingURL();

                LoadingView.LoadURL(url);
                LoadingView._Visibility = System.Windows.Visibility.Visible;

                Tracer.UI.Trace(DateTime.UtcNow.ToString("HH:mm:ss:fff") + ": LoadingPage_Render");
            }
            else
            {
                LoadingView._Visibility = System.Windows.Visibility.Collapsed;
                WatchDogloadScreenTimer.Stop();
            }

            // Choosing the sign-in page first resets the main browser and then loads the sign-in
            // page into its own view.
            if (value == View.SignInPage)
            {
                ResetWebRootIfPresent();
                string accountPageUrl = GetSAPageLink();
                SignInView.LoadURL(accountPageUrl);
                SignInView._Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                SignInView._Visibility = System.Windows.Visibility.Collapsed;
            }

            // The error page is loaded into the main view, which the visibility rule below then
            // shows.
            if (value == View.Error)
            {
                string errorPageUrl = GetErrPageLink();
                if (!String.IsNullOrEmpty(errorPageUrl))
                {
                    WebUIView.LoadURL(errorPageUrl);
                }
                else
                {
                    Tracer.Web.Trace("Error occured while setting the error view page.");
                }
            }

            // The main view is visible for Load, Web and Error and collapsed for every other view.
            WebUIView._Visibility = ((value == View.Load || value == View.Web || value == View.Error) ? Visibility.Visible : Visibility.Collapsed);
            _CurrentView = value;
        }

        public void Browser_Navigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            try
            {
                //following if statement is added because of an issue found in ie, if any navigation
                //happens to url with empty anchor, then we get final 
                //url with no url in it e.g. when the url is http://store.example/app/#, 
                //then the ie changes it to 
                //store.example/app/, this is fine but since
                //when this obtained uri is not compatibale with the base uri in order to solve this 
                //issue we are first checking if the base uri is same as the uri in obtained url.
                Uri errUrl = new Uri(GetErrPageLink());
                if (e.Uri.ToString() != "about:blank"
                    && !e.Uri.AbsolutePath.ToString().Equals(errUrl.AbsolutePath.ToString(), System.StringComparison.OrdinalIgnoreCase))
                {
                    object doc = ((WebBrowser)sender).Document;
                    if (doc == null) { throw new Exception("No Document"); }
                    IHTMLDocument2 htmlDoc = doc as IHTMLDocument2;
                    if (htmlDoc == null) { throw new Exception("Not HTML Doc"); }
                    String baseuri = PageUri.ToString();
                    int hash = baseuri.IndexOf('#');
                    if (-1 != hash)
                    {
                        baseuri = baseuri.Substring(0, hash);
                    }
                    String browserUri = new Uri(htmlDoc.url).ToString(); // convert the browser url to canonical form
                    if (!browserUri.StartsWith(baseuri, StringComparison.InvariantCultureIgnoreCase))
                    {
                        Tracer.Web.Trace("Mis-match: browserUri: {0} baseuri: {1}", browserUri, baseuri);
                        throw new Exception("Not right URL");
                    }
                    else
                    {
                        Tracer.Web.Trace("Match: browserUri: {0} baseuri: {1}", browserUri, baseuri);
                    }
                }
            }
            catch (Exception x)
            {   // Switch if not the right kind of page.
                Tracer.Web.Trace("Browser_Navigated[Switch to error]: " + x.ToString());
                CurrentView = View.Error;
            }
        }

        /// <summary>
        /// This method is to prepare the view for loading.
        /// Switch the UI to loading screen and pull fresh stuff from the server and load web page.
        /// </summary>
        internal void SwitchToUI()
        {
            // Ajax is blocked while the browser is rebuilt, so no request reaches a page that is
            // being replaced; ReloadWebPage allows it again. The loading view is shown before the
            // reload starts off the UI thread.
            allowAjaxRequests = false;

            ResetWebRootIfPresent();

            CurrentView = View.Loading;
            Utils.FireAndForget(ReloadWebPage);
        }

        /// <summary>
        /// Warm ups dazzling and anthem first launch on accounts configured and while re-connect flow after killing apps
        /// </summary>
        internal void InitiateQuickLaunch()
        {
            // Runs on the thread pool and does nothing without a logged-on user. When the provider
            // control allows it, the window is shown on the dispatcher and the browser environment
            // is initialized. A refresh is requested either way.
            Task.Run(() =>
            {
                if (String.IsNullOrEmpty(MainState.LoggedOnUser))
                {
                    return;
                }
                Tracer.Web.Trace("Initiate QuickLaunch, will load anthem and dazzling mod if required.");

                //Check and load cef dlls and init page.
                var canLoad = providerWebControl.CanLoadAnthemdAndDazzlingMod(Provider);
                if (canLoad)
                {
                    //Initiate first launch experience
                    Controller.SafeWpfDispatcherInvoke(() => Window.GetWindow(this)?.Show());
                    if (BrowserEnvironment != null)
                    {
                        // Initializing Anthem @ Launch.
                        BrowserEnvironment.Initialize();
                    }
                }

                //A Refresh is needed in load as well as refresh path. This can be moved to either of them
                Refresh();  // Query for values using a 2nd way too i.e using LRS.

                Tracer.Web.Trace("PageReady time response = " + UtilityDotNet.Utils.GetLog());
            });
        }

        public bool SkipSessionReconnect { get; set; }

        public View CurrentView
        {
            // Reads and writes the app picker window's value, so it needs _Window to be set.
            get { return WpfAppPickerWindow.CurrentView; }
            set { WpfAppPickerWindow.CurrentView = value; }
        }

        internal void Refresh()
        {
            // With RefreshWebUIFirst, the page is asked to refresh itself. Otherwise a native
            // explicit refresh of the current account alone is started, and explicitRefresh is set
            // for the cache check that OnRefreshComplete schedules.
            if (Config.RefreshWebUIFirst)
            {
                InvokeRefresh();
            }
            else
            {
                explicitRefresh = true;
                Controller.RefreshSomeProviders(
                   mode: RefreshMode.Explicit,
                   allowCredUI: CredUIMode.Explicit,
                   onComplete: null,
                   providers: new IProvider[] { Provider },
                   intent: UserIntent.Explicit);
            }
        }

        public void InvokeNoteUsernameAction(String username)
        {
            // These wrappers call the current bridge directly, so they need OpenWebUIViewBrowser
            // to have created one.
            webUIBridge.invoke_NoteUserName(username);
        }
        public void InvokeRefresh(bool skipSessionReconnect = false)
        {
            webUIBridge.invoke_Refresh(skipSessionReconnect);
        }

        public void OpenWindow(string url, string param, string callBackId)
        {
            webUIBridge.openWindow(url, param, callBackId);
        }


        internal void HandleAuthPromptCancel()
        {
            Tracer.Web.Trace("Auth Prompt Cancelled, showing Sign-in page");

            providerWebControl?.HandleAuthCancel();
        }

        internal void TryOfflineLoad()
        {
            Tracer.Web.Trace("Try offline mode clicked, loading offline page");

            providerWebControl.TryOfflineLoad();
        }

        internal void ClearLeasesOnLogout()
        {
            // The explicit logout is always recorded. Leases for the current account are deleted
            // on the UI thread only when connection leasing is enabled.
            Controller.SetExplicitLogout();
            if (Controller.IsConnectionLeasingEnabled)
            {
                Tracer.ConnectionLeasing.Trace("LogOff: triggered from " + Provider.ID);

                //Deleting leases for the store should occur independent of configuration as we might not have switched the configuration on launch
                this.Dispatcher.Invoke(() => { LeaseWorkflowHelper.DeleteLeasesForStore(Provider, true); });
            }
        }
        internal void pageReady()
        {
            using (Tracer.Web.Block("PageReady"))
            {
                //Added to support callbacks (ex: after native refresh) from webpage after it is already loaded
                if (webWindowReady)
                {
                    if (lastEnumerationInOfflineMode)
                    {
                        lastEnumerationInOfflineMode = false;
                        InvokeNoteUsernameAction(MainState.LoggedOnUser);

                        Controller.SafeWpfDispatcherInvoke(() =>
                        {
                            CurrentView = View.Load;
                        });
                    }

                    return;
                }

                // First readiness after a reload: the current account and its sub-accounts are
                // marked as having a usable offline web store before readiness is recorded and the
                // provider control is told.
                Provider.OfflineWebStoreReady = true;
                foreach (IProvider p in ListSubProviders())
                {
                    p.OfflineWebStoreReady = true;
                }

                webWindowReady = true;
                providerWebControl.pageReady();

                Controller.SafeWpfDispatcherInvoke(() =>
                {
                    CurrentView = View.Load;
                    // Account/Store migration for Prod access client. We end requiring a 
                    // fresh refresh here so that the account migration happens on launch

                    // This is a 2.1-ONLY Migration change and doesn't apply to Launch

                    if (Config.AccountMigrationEnabled
                        )
                    {
                        WpfAppPickerWindow?.webModulesController?.AccountConfig?.GetAccountMigrationInstance()?.StartSFToWSMigration(Provider);
                    }

                    // Only the first load of this control starts InitiateQuickLaunch; later
                    // reloads skip it.
                    if (!firstTimeWebUiLoadDone)
                    {
                        firstTimeWebUiLoadDone = true;
                        InitiateQuickLaunch();
                    }
                });
            }
            // Handlers waiting in OpenRecentFile and ViewAllResources run here and remove
            // themselves.
            if (PageReadyEvent != null)
            {
                PageReadyEvent(this, EventArgs.Empty);
            }
        }
        #endregion

        #region COM Interfaces
        /// <summary>
        /// IDocHostUIHandler results. S_OK means the host handled the call; S_FALSE and E_NOTIMPL
        /// let the browser use its default behavior.
        /// </summary>
        const uint E_NOTIMPL = 0x80004001;
        const uint S_OK = 0;
        const uint S_FALSE = 1;

        public uint ShowContextMenu(
            int dwID,
            IENativeMethods.POINT pt,
            object pcmdtReserved,
            object pdispReserved)
        {
            // Returning S_OK tells the browser that the host handled the menu, so no browser
            // context menu is shown.
            return S_OK;
        }

        public uint GetHostInfo(ref IENativeMethods.DOCHOSTUIINFO info)
        {
            // Replaces any incoming flags with this fixed set and clears the double-click setting.
            info.dwFlags = 0x40000000 | 0x04000000;
            Tracer.Web.Trace("Setting DPI AWARE Flag");
            info.dwDoubleClick = 0;

            return S_OK;
        }

        public uint ShowUI(
            int dwID,
            object activeObject,
            object commandTarget,
            object frame,
            object doc)
        {
            // This and the following members return E_NOTIMPL, so the browser keeps its default
            // behavior for them.
            return E_NOTIMPL;
        }

        public uint HideUI()
        {
            return E_NOTIMPL;
        }

        public uint UpdateUI()
        {
            return E_NOTIMPL;
        }

        public uint EnableModeless(bool fEnable)
        {
            return E_NOTIMPL;
        }

        public uint OnDocWindowActivate(bool fActivate)
        {
            return E_NOTIMPL;
        }

        public uint OnFrameWindowActivate(bool fActivate)
        {
            return E_NOTIMPL;
        }

        public uint ResizeBorder(
            IENativeMethods.COMRECT rect,
            object doc,
            bool fFrameWindow)
        {
            return E_NOTIMPL;
        }

        public uint TranslateAccelerator(
            ref System.Windows.Forms.Message msg,
            ref Guid group,
            int nCmdID)
        {
            // Swallows browser shortcuts by returning S_OK and passes everything else on with
            // S_FALSE. The listed keys are dropped only while a Control key is down at the moment
            // of the check, so Ctrl+P is blocked but P alone reaches the page.
            if (msg.Msg == 0x100) // WM_KEYDOWN
            {
                // CTRL-E search, CTRL-F find, CTRL-H history, CTRL-I favorites, CTRL-P print, CTRL-R refresh,
                // CTRL-S save as, CTRL-W close, CTRL-L and CTRL-O open file, CTRL-N new window, CTRL-F5 refresh,
                // CTRL-0, CTRL-Add and CTRL-Subtract text size features of IE
                if (msg.WParam == (IntPtr)(int)Keys.E
                    || msg.WParam == (IntPtr)(int)Keys.F
                    || msg.WParam == (IntPtr)(int)Keys.H
                    || msg.WParam == (IntPtr)(int)Keys.I
                    || msg.WParam == (IntPtr)(int)Keys.P
                    || msg.WParam == (IntPtr)(int)Keys.R
                    || msg.WParam == (IntPtr)(int)Keys.S
                    || msg.WParam == (IntPtr)(int)Keys.W
                    || msg.WParam == (IntPtr)(int)Keys.L
                    || msg.WParam == (IntPtr)(int)Keys.N
                    || msg.WParam == (IntPtr)(int)Keys.O
                    || msg.WParam == (IntPtr)(int)Keys.F5
                    || msg.WParam == (IntPtr)(int)Keys.D0
                    || msg.WParam == (IntPtr)(int)Keys.Add
                    || msg.WParam == (IntPtr)(int)Keys.Subtract) // + CTRL
                {
                    if (((GetAsyncKeyState((int)Keys.LControlKey) < 0) || (GetAsyncKeyState((int)Keys.RControlKey) < 0)))
                    {
                        return S_OK; // mark the message as handled and suppress default handling
                    }
                }
            }

            //disable refresh using shortcut key.
            if (msg.Msg == 0x100 && msg.WParam == (IntPtr)(int)Keys.F5)
            {
                // F5  The "refresh" feature of IE
                return S_OK; // mark the message as handled and suppress default handling
            }

            // Text size zooming not covered by CTRL-Add or CTRL-Subtract
            if (msg.Msg == 0x100)
            {
                // Ctrl+Shift with the main keyboard plus or minus keys is also blocked, which
                // covers zoom keys not caught above.
                if ((GetAsyncKeyState((int)Keys.LControlKey) < 0) || (GetAsyncKeyState((int)Keys.RControlKey) < 0))  // + CTRL
                {
                    if ((GetAsyncKeyState((int)Keys.LShiftKey) < 0) || (GetAsyncKeyState((int)Keys.RShiftKey) < 0))  // + SHIFT
                    {
                        if (msg.WParam == (IntPtr)(int)Keys.Oemplus || msg.WParam == (IntPtr)(int)Keys.OemMinus)
                        {
                            return S_OK; // mark the message as handled and suppress default handling
                        }
                    }
                }
            }

            //disable navigation using shortcuts like (alt+right or alt+left)
            if (msg.Msg == 0x104 && (GetAsyncKeyState((int)Keys.Menu) & 0x8000) == 0x8000) // WM_SYSKEYDOWN + ALT
            {
                // Alt+Left and Alt+Right arrive as system key messages and are blocked; other Alt
                // combinations pass.
                if (msg.WParam == (IntPtr)(int)Keys.Left || msg.WParam == (IntPtr)(int)Keys.Right)
                {
                    return S_OK; // mark the message as handled and suppress default handling
                }
            }
            return S_FALSE;
        }

        public uint GetOptionKeyPath(string[] pbstrKey, int dw)

        {
            return E_NOTIMPL;
        }

        public uint GetDropTarget(object pDropTarget, out object ppDropTarget)
        {
            ppDropTarget = null;
            return E_NOTIMPL;
        }

        public uint GetExternal(out object ppDispatch)
        {
            // Hands the main view's script object repository to the page as its external object.
            // Every document that uses this handler gets it, including the loading and sign-in
            // views.
            ppDispatch = WebUIView.GetJavaScriptObjectRepository();
            return S_OK;
        }

        public uint TranslateUrl(
            int dwTranslate,
            string strURLIn,
            out string pstrURLOut)
        {
            pstrURLOut = null;

            return E_NOTIMPL;
        }

        public uint FilterDataObject(
            System.Runtime.InteropServices.ComTypes.IDataObject pDO,
            out System.Runtime.InteropServices.ComTypes.IDataObject ppDORet)
        {
            ppDORet = null;
            return E_NOTIMPL;
        }

        #endregion

        internal void settingsMenu(double x, double y, double w, double h, double xadjust, double yadjust)
        {
            Tracer.Web.Trace("settingsMenu Location (web pixels) X: {0} Y: {1} Window Size {2}x{3}",
                x, y, w, h);

            // Maps page coordinates to WPF by the ratio of the page size to the view size, then
            // adds the adjustments. Example: x=100 in a page 1000 wide shown in a view 800 wide
            // gives 80, plus xadjust. A page size of zero or less skips the scaling.
            if ((w > 0.0) && (h > 0.0))
            {
                x = (x / w) * WebUIView.Width();
                y = (y / h) * WebUIView.Height();
            }
            x += xadjust;
            y += yadjust;

            Tracer.Web.Trace("settingsMenu Location (wpf pixels) X: {0} Y: {1}", x, y);

            MenuContainer.SetValue(Canvas.LeftProperty, x);
            MenuContainer.SetValue(Canvas.TopProperty, y);

            // Refresh for a single account is offered only in the loaded view, and log-off only
            // when an account is logged on.
            mnuRefreshSingle.Visibility = this.CurrentView == View.Load ? Visibility.Visible : Visibility.Collapsed;


            webUILogoff.Visibility = MainState.IsAtLeastOneAccountLoggedOn ?
                                     Visibility.Visible :
                                     Visibility.Collapsed;

            int enabledAccounts = 0;

            foreach (IProvider account in Controller.State.Providers)
            {
                if (account.Enabled)
                {
                    enabledAccounts++;
                }
            }

            // Menu items are recolored with the system menu brushes each time the menu opens.
            foreach (ItemsControl item in (IEnumerable)SettingsMenu.Items)
            {
                item.Background = SystemColors.MenuBrush;
                item.Foreground = SystemColors.MenuTextBrush;
            }

            // Switching stores is offered only when more than one account is enabled.
            mnuSwitchStore.Visibility = enabledAccounts > 1 ?
                                        Visibility.Visible :
                                        Visibility.Collapsed;

            // Opening the submenu and focusing its container lets keyboard users move through it;
            // SettingsMenu_SubmenuClosed gives focus back to the page.
            SettingsMenu.IsSubmenuOpen = true;
            MenuContainer.Focus();
        }
    }
}
