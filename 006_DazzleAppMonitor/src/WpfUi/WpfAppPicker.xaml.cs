/*
 * Hosts the self-service window and decides which surface fills it: a native app picker
 * (AppPickerControl with a RuntimeViewModel), a web store view (WebControl), web module pages for
 * sign-in and account setup, or a custom portal, spread over four grids that BringGridToFront
 * raises one at a time while lowering the others. Provider changes on the shared global state flow
 * through ShowWebOrNativeStoreUI, which may hold the window on the loading view until store
 * discovery or logoff-on-start finishes, after which LoadUIBasedOnProvider picks the surface. The
 * browser environment created in the constructor is handed to every browser-backed controller;
 * when it requests a restart, the controllers are dropped and then rebuilt once its process exits.
 * Hiding the window means moving it off screen and out of the taskbar, with the last window state
 * kept in the registry. Command handlers mostly forward to the view model, which exists only after
 * the native UI has been loaded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Resources;
using System.Windows.Threading;
using AccountConfig;
using Browsers;
using Dazzle.AppMonitor;
using Dazzle.AppMonitor.CLSync;
using Dazzle.AppMonitor.Control;
using Dazzle.AppMonitor.Helper;
using Dazzle.AppMonitor.WpfUi;
using Dazzle.AppMonitor.WpfUi.UserControls;
using Dazzle.AppMonitor.WpfUi.Web;
using Dazzle.AppMonitor.WpfUi.Windows.EditFarms;
using Dazzle.BaseClassLibrary;
using Dazzle.BaseClassLibrary.Registry;
using Dazzle.BaseClassLibrary.UserActivityMonitor;
using Dazzle.Browsers;
using Dazzle.DeliveryServicesClient;
using Dazzle.Logger;
using Dazzle.Model;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using SentryCrashReportingHelper;
using SSPUtility;
using static Dazzle.AppMonitor.Helper.NativeMethods;
using PushNotificationController;

namespace Dazzle.AppMonitor.WpfUi
{
    public partial class WpfAppPicker : Window, IDisposable, IHostIndexControls
    {
        /// <summary>
        /// Backing field for CurrentView; it is assigned only inside the setter's dispatcher
        /// callback, after the matching grid has been brought forward, so the comparison there sees
        /// the view that was shown before.
        /// </summary>
        View _CurrentView;
        private IGlobalState _mainState;
        private Action _showManageStoresDialogCallback;
        private WorkspaceJumplist _jumplist;
        private ICTXBrowserFactory browserFactory;
        /// <summary>
        /// SetWindowVisibility reads this when the window comes back on screen, restores
        /// _PreviousWidth and _PreviousHeight, then clears it.
        /// </summary>
        public bool WidgetModeInProgress;
        /// <summary>
        /// Becomes true once the session-ended event fires and is never cleared;
        /// OnBrowserProcessExited checks it so browsers are not rebuilt while the session is
        /// ending.
        /// </summary>
        private bool isSystemShuttingDown;
        public WebModules.WebModulesController webModulesController;
        /// <summary>
        /// Static, so one connection-leasing controller serves the process; InitCLSyncController
        /// creates it only while it is still null.
        /// </summary>
        public static CLSyncController clSyncController;
        private UserActivityMonitor userActivityMonitor;
        /// <summary>
        /// Static view saved by PreserveViewBeforeAddAccount and restored by
        /// HandleCloseOnAddAccount.
        /// </summary>
        public static View viewBefore;
        private AutoUpdateInActivityHandler autoUpdateInActivityHandler;
        /// <summary>
        /// Created lazily by StartTryOfflineBannerTimer; StopTryOfflineBannerTimer disposes it and
        /// resets it to null, so a later start builds a fresh timer.
        /// </summary>
        private System.Windows.Forms.Timer tryOfflineModeBannerTimer;
        /// <summary>
        /// Single browser environment passed to every browser-backed controller; it raises the
        /// restart, process-exit and initialization-failure events handled below.
        /// </summary>
        private global::Browsers.IBrowserEnvironment _browserEnvironment;

        public View CurrentView
        {
            get 
            {
                return _CurrentView;
            }

            set
            {
                // All of the routing runs on the UI thread through the dispatcher helper, because
                // it changes grid z-order and visibility.
                Controller.SafeWpfDispatcherInvoke(() =>
                {
                    if (_CurrentView != value)
                    {
                        Tracer.Web.Trace("Switch view to {0}", value);

                        // Routing order matters: FallbackError and CustomPortal always get their
                        // own grids, and only other views depend on ConfigAccountFromSelfService.
                        // For example, with that flag on, View.Loading goes to LoadWebModulesView
                        // and ends on the web module grid; with it off, the window grid comes
                        // forward and WebRoot switches its inner view.
                        if (value == View.FallbackError)
                        {
                            BringGridToFront(Grids.AMLLoginGrid);
                        }
                        else if (value == View.CustomPortal)
                        {
                            BringGridToFront(Grids.CustomPortalGrid);
                        }
                        else if (Config.ConfigAccountFromSelfService)
                        {
                            LoadWebModulesView(value);
                        }
                        else
                        {
                            BringGridToFront(Grids.WindowGrid);
                            // Hides all content and shows the current view, aka 'value', and hides the previous view.
                            WebRoot?.SwitchViewInWebGrid(value);
                        }
                        _CurrentView = value;
                    }
                    else
                    {
                        Tracer.Web.Trace("Do not Switch view to {0}, it is already in this view", value);
                    }
                });
            }
        }

        public void SwitchView(View toView)
        {
            // Unlike the CurrentView setter, this sends the account config module the enum's own
            // name (for example "Loading") rather than the page names from
            // ConvertViewEnumToString, and does nothing when the web modules are not initialized.
            webModulesController?.AccountConfig.SwitchView(toView.ToString());
        }
        /// <summary>
        /// Load the webmodule view based on the View enum state.
        /// </summary>
        /// <param name="value"></param>
        public void LoadWebModulesView(View value)
        {
            // WebRoot stays visible only for the native window experience; every other view
            // collapses it so the web module page shows instead.
            if (WebRoot != null)
            {
                WebRoot.Visibility = (value == View.WindowExperience) ? Visibility.Visible : Visibility.Collapsed;
            }
            
            string viewName = ConvertViewEnumToString(value);
            // The load-screen watchdog keeps running only while the loading view is requested; any
            // other view stops it.
            if (value != View.Loading)
            {
                WebRoot?.WatchDogloadScreenTimer?.Stop();
            }
            
            // Sign-in and error pages start from a reset web root, so earlier web UI state is not
            // carried into them.
            if (value == View.SignInToAccess || value == View.Error)
            {
                WebRoot?.ResetWebRootIfPresent();
            }
            
            Tracer.UI.Trace("ConfigAccountFromSelfService is enabled. Rendering " + viewName);
            // WindowExperience and Web skip the module switch. Worked case: View.Web maps to
            // "webui", collapses WebRoot, sends nothing to the account module, and the final call
            // still raises the web module grid; View.Error maps to "error", resets WebRoot,
            // switches the module page and raises the same grid.
            switch (value)
            {
                case View.WindowExperience:
                case View.Web:
                   break;
                default:
                    webModulesController?.AccountConfig.SwitchView(viewName);
                    BringGridToFront(Grids.WebModuleGrid);
                    break;
            }
            // Final grid choice: the window grid only for WindowExperience, the web module grid
            // for every other view.
            BringGridToFront(value == View.WindowExperience ? Grids.WindowGrid : Grids.WebModuleGrid);
        }
        /// <summary>
        /// Maps a view to the page name the account config module is given; only four views have
        /// their own page, and every other view falls back to "webui".
        /// </summary>
        private string ConvertViewEnumToString(View view)
        {
            string viewName;
            switch (view)
            {
                case View.Loading:
                    viewName = "loading";
                    break;
                case View.SignInToAccess:
                    viewName = "signin";
                    break;
                case View.Error:
                    viewName = "error";
                    break;
                case View.WaitingForEmbeddingAccess:
                    viewName = "EPAWait";
                    break;
                default:
                    viewName = "webui";
                    break;
            }
            return viewName;
        }

        internal void CleanExit()
        {
            // The connection-leasing controller dumps its metadata first, while the window still
            // exists.
            clSyncController?.DumpMetadata();
            // Detaching MainWindow_Closing first lets Close go through: that handler cancels
            // closing in single-instance mode, or when WebRoot asks, and would otherwise only hide
            // the window.
            Closing -= new CancelEventHandler(MainWindow_Closing);
            Close();
        }

        /// <summary>
        /// Created on the first LoadNativeUI call; while it is null the command handlers below do
        /// nothing.
        /// </summary>
        private RuntimeViewModel _ViewModel
        {
            get;
            set;
        }

        private WindowState preservedWindowState
        {
            get
            {
                // Stored as the enum's name under the current user's key; any value other than
                // "Minimized" or "Maximized", including a missing one (default "Normal"), reads
                // back as Normal.
                switch (Config.ReadDynamicString("Software\\Obrotro\\Dazzle", "PreservedWindowState", Config.RegOrder.HKCU_ONLY, "Normal"))
                {
                    case "Minimized":
                        return WindowState.Minimized;
                    case "Maximized":
                        return WindowState.Maximized;
                    case "Normal":
                    default:
                        return WindowState.Normal;
                }
            }
            set
            {
                // Writes value.ToString(), so a maximized window is saved as "Maximized" and read
                // back as such by the getter above.
                LiveRegistry.Static.CurrentUser.OpenSubKey("Software\\Obrotro\\Dazzle", true).SetValue("PreservedWindowState", value.ToString());
            }
        }

        /// <summary>
        /// True between a restart request that tore the browser controllers down and the browser
        /// process exit that rebuilds them.
        /// </summary>
        private bool IsNewbrowserProcessFired { get; set; }

        private WindowVisibilityState _windowVisibilityState;

        /// <summary>
        /// Reading returns the last state passed to SetWindowVisibility; setting goes through
        /// SetWindowVisibility, which also moves the window.
        /// </summary>
        public WindowVisibilityState WindowVisibilityState
        {
            get
            {
                return _windowVisibilityState != null ? _windowVisibilityState : null;
            }
            set
            {
                SetWindowVisibility(value);
            }
        }

        /// <summary>
        /// Native app picker control; created once by LoadNativeUI and added to the window grid.
        /// </summary>
        public AppPickerControl Root { get; private set; }

        /// <summary>
        /// Web store control; created by LoadWebUI and set back to null when the browser
        /// controllers are disposed.
        /// </summary>
        public Web.WebControl WebRoot { get; private set; }

        /// <summary>
        /// Static loading window; HideLoadWindow and SetWindowVisibilityAndPosition collapse it
        /// when the main UI is ready or shown.
        /// </summary>
        public static LoadingWindow LoadIntermediateWindow { set; get; }

        public CustomPortal.CustomPortalController customPortalController { get; set; }


        /// <summary>
        /// Shared routed command; the constructor binds Alt+S to it and KbdSearchCommandMethod
        /// moves focus to the native search box, which LoadNativeUI creates.
        /// </summary>
        public static RoutedCommand KbdSearchCommand = new RoutedCommand();

        public IntPtr SspHandle { get; set; }
        private void KbdSearchCommandMethod(object sender, ExecutedRoutedEventArgs e)
        {
            Root.NewSearch.Focus();
        }

        /// <summary>
        /// Only builds the XAML content; none of the state, browser or event wiring of the other
        /// constructor is done here.
        /// </summary>
        public WpfAppPicker()
        {
            InitializeComponent();
        }

        public WpfAppPicker(IGlobalState mainState, Action showManageStoresDialogCallback, WindowVisibilityState windowState = null)
        {
            InitializeComponent();

            // The browser environment is created and initialized before InitializeWebModule below,
            // because the web modules are built on it, and its events are hooked so restarts and
            // fatal start-up errors reach this window.
            browserFactory = new GALRETIABrowserFactory();
            _browserEnvironment = browserFactory.GetBrowserEnvironment();
            _browserEnvironment.Initialize();
            _browserEnvironment.onBrowserRestartRequested += OnBrowserRestartRequested;
            _browserEnvironment.onBrowserProcessExited += OnBrowserProcessExited;
            _browserEnvironment.onBrowserInitializationFailed += OnBrowserInitializationFailed;

            // ProcessRenderMode applies to every WPF window of the process, not only this one.
            if (Config.UseSoftwareOnlyRendering)
            {
                Tracer.UI.Trace("Software Rendering set for SelfService Process");
                System.Windows.Media.RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            }

            if (Config.JumplistSupport)
            {
                _jumplist = new WorkspaceJumplist(this);
                // Recent items published on the event bus feed the jump list directly.
                EventBus.recentsAvailable += _jumplist.SetAllRecents;
            }

            _mainState = mainState;
            _showManageStoresDialogCallback = showManageStoresDialogCallback;
            // Provider switches and store dialog closes on the shared state are routed to
            // mainState_PropertyChanged.
            _mainState.PropertyChanged += new PropertyChangedEventHandler(mainState_PropertyChanged);

            if (Config.SilentAutoUpdateEnabled)
                autoUpdateInActivityHandler = new AutoUpdateInActivityHandler(Config.SilentAutoUpdateInactivityTimerInterval);

            // Activity is tracked only when inactivity timeout or silent auto-update needs it;
            // each detected activity resets both timers through OnActivityDetected.
            userActivityMonitor = new UserActivityMonitor(OnActivityDetected, Config.InactivityTimeoutSupport || Config.SilentAutoUpdateEnabled);

            this.Loaded += new RoutedEventHandler(Controller.MainWindowLoaded);

            // Add ALT + S command
            KbdSearchCommand.InputGestures.Add(new KeyGesture(Key.S, ModifierKeys.Alt));
            CommandBindings.Add(new CommandBinding(KbdSearchCommand, KbdSearchCommandMethod));
            InitializeWebModule();
            // Inactivity responses from the toast go to the controller only when both web modules
            // and inactivity timeout are enabled.
            if (Config.InitializeWebModules && Config.InactivityTimeoutSupport)
            {
                InactivityToastHandler.Instance.OnInactivityHandler = Controller.OnInactivityResponse;
            }
            //Ask to Logoff to all the providers that are marked for Logoff in GPO,subsequent calls will be made from Controller once provider is loaded
            if (((IGlobalState)Controller.State).Providers != null && ((IGlobalState)Controller.State).Providers.Count > 0)
            {
                // Each provider due for logoff at start is queued in ProvidersToLogOffOnStart
                // before its logoff begins; while that list is non-empty, ShowWebOrNativeStoreUI
                // keeps the loading view until the controller reports completion. Providers marked
                // for deletion are skipped.
                foreach (IProvider provider in ((IGlobalState)Controller.State).Providers)
                {
                    Provider p = provider as Provider;
                    if (p != null && !Controller.IsProviderMarkedforDeletion(p) && p.CheckIfItsTimetoLogOffOnStart())
                    {
                        p.InactivityLogOffOnStartCompleted = Controller.OnProvidersInactivityLogOffCompletedOnStart;
                        Controller.ProvidersToLogOffOnStart.Add(p);
                        Tracer.Controller.Trace("Initiating Inactivity logoff for the provider:" + p.ConfigURL);
                        p.InitiateInactivityTimerLogOff();
                    }
                }
            }
            // Session end is watched so a browser process exit during logoff or shutdown does not
            // trigger a rebuild.
            SystemEvents.SessionEnded += SystemEvents_SessionEnded;
        }

        private void SystemEvents_SessionEnded(object sender, SessionEndedEventArgs e)
        {
            isSystemShuttingDown = true;
            SentryCrashReporting.AddBreadCrumb($"SystemEvents_SessionEnded event called. Reason:{e.Reason}", "SelfService", SentryCrashReporting.BreadcrumbLevel.Info);
        }

        /// <summary>
        /// Handles fatal browser initialization errors that occur during WebView2 startup.
        /// When such errors are detected, this method displays an error message to the user,
        /// logs the error details, and initiates a clean application shutdown to prevent further issues.
        /// </summary>
        private void OnBrowserInitializationFailed(object sender, InitializationError e)
        {
            Tracer.Web.Trace($"Error occurred during Initialization of Weview2 : {e.ErrorString}");
            var ex = new BrowserInitializationException(e.ErrorString);
            CustomMessageBox.MessageBoxProvider.Show(AMResource.FatalErrorDuringBrowserInitialization, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            Program.CleanExit();
        }

        private void OnBrowserRestartRequested(object sender, EventArgs e)
        {
            Tracer.UI.Trace("New Browser Event start Processing");
            try
            {
                // The flag makes teardown happen once per restart: repeated requests before the
                // process exits are ignored, and only OnBrowserProcessExited clears the flag.
                if (IsNewbrowserProcessFired == false)
                {
                    DisposeBrowserControllers();
                    IsNewbrowserProcessFired = true;
                }
            }
            catch (Exception ex)
            {
                Tracer.UI.Error($"Exception Occur During {ex}");
            }
        }

        public void OnProviderChanged()
        {
            clSyncController?.DumpMetadata();
        }
        
        private void OnBrowserProcessExited(object sender, EventArgs e)
        {
            Tracer.UI.Trace(" Browser process Exit event fired");

            // A rebuild only follows a restart this window reacted to, and never during session
            // end; an exit without a prior restart request leaves the controllers as they are.
            if (IsNewbrowserProcessFired && isSystemShuttingDown == false)
            {
                IsNewbrowserProcessFired = false;
                ResetBrowserControllers();
            }
        }

        private void ResetBrowserControllers()
        {
            Tracer.UI.Trace("Inside ResetBrowserControllers");
            SentryCrashReporting.AddBreadCrumb($"Inside ResetBrowserControllers", "SelfService");
            try
            {
                // Rebuild order: re-initialize the browser environment, recreate the web modules
                // on it, then choose and show the store UI again.
                Controller.SafeWpfDispatcherInvoke(() =>
                {
                    _browserEnvironment.Initialize();
                    InitializeWebModule();
                    ShowWebOrNativeStoreUI();
                });
            }
            catch (Exception ex)
            {
                Tracer.UI.Error("Exception occurred while restarting Web view : " + ex.ToString());
            }

        }

        public void CloseBrowsers()
        {
            try
            {
                //Cleaning up all Edge Runtime instance allocated to the Processs.
                var browsers = new IGalretiaWebBrowser[]
                    {
                        webModulesController?.Aml?.AuthmanliteLoginView,
                        WebRoot?.WebUIView,
                        WebRoot?.SignInView,
                        WebRoot?.LoadingView,
                        webModulesController?.AccountConfig?.AccountConfigView,
                        customPortalController?.mainView
                    };
                // Entries for views that were never created are null and skipped.
                foreach (IGalretiaWebBrowser browser in browsers)
                {
                    
                    browser?.CloseBrowser();
                }
            }
            catch (Exception ex)
            {
                Tracer.UI.Trace(" Exception occur during Disposing the Edge Webview2  " + ex.Message);
            }
        }

        /// <summary>
        /// Sets up the web modules (sign-in and account configuration) when they are in use. The
        /// account module reaches the receiver and the account list through the app's functions
        /// (also when stores are added without its page), and the sign-in view's cookies are
        /// shared with the workspace browser once that view exists.
        /// </summary>
        private void InitializeWebModule()
        {
            // These delegates are set on every call, before the check below, so they are in place
            // even when the web modules are disabled or already exist.
            AccountConfigController.ConfigureCR = Receiver.ConfigureCR;
            AccountConfigController.GetAccountDetails = Controller.GetAccountDetails;
            // The null check makes repeated calls harmless; after DisposeBrowserControllers clears
            // the field, the next call builds a new instance on the current browser environment.
            if (Config.InitializeWebModules && webModulesController == null)
            {
                webModulesController = WebModules.WebModulesController.GetInstance(this, _browserEnvironment);
                if (webModulesController.Aml != null)
                {
                    // The sign-in single sign-on controller is initialized only when the sign-in
                    // module exists.
                    Controller.InitializeIDPSSOController();
                }
            }
        }

        /// <summary>
        /// Closes every browser view and drops the controllers built on them, so that
        /// ResetBrowserControllers builds them again on the restarted browser.
        /// </summary>
        private void DisposeBrowserControllers()
        {
            CloseBrowsers();
            if (webModulesController != null)
            {
                // All web module instances are closed, then the field is cleared so
                // InitializeWebModule creates new ones.
                WebModules.WebModulesController.CloseWebModuleInstances();
                webModulesController = null;
            }
            if (WebRoot != null)
            {
                // Clears every child of the window panel, not just WebRoot.
                RemoveElementFromGrid(Grids.WindowGrid);
                WebRoot = null;
            }
            // The custom portal controller is only dropped here; its browser was already closed by
            // CloseBrowsers.
            customPortalController = null;
        }

        internal void SwitchToLoadingPage(object sender, EventArgs eventArgs)
        {
            Tracer.UI.Trace("Switching to Loading Page");
            // Goes through the CurrentView setter, so the switch runs on the UI thread and is
            // skipped when the loading view is already current.
            CurrentView = View.Loading;
        }

        #region EVENT HANDLERS
        private void OnTryAgainClickedAccountConfig()
        {
            // With a web root, refresh status is reset and WebRoot switches back to its UI;
            // without one, the whole store UI selection runs again.
            if (WebRoot != null)
            {
                Tracer.Misc.Trace("Try Again clicked, webroot is not null, will be reloaded");
                Controller.State.CurrentProvider.LastRefreshStatus = LastRefreshStatus.Unknown;
                // ExplicitLogOn is set only for non-cloud accounts when the sign-in page is shown
                // on log off.
                if (!WebRoot.isCloudAccount() && Config.ShowSignInPageOnLogOff)
                {
                    Tracer.Misc.Trace("Try Again or Sign In clicked,setting ExplicitLogOn to true");
                    WebRoot.ExplicitLogOn = true;
                }
                Controller.SafeWpfDispatcherInvoke(() =>
                {
                    WebRoot.SwitchToUI();
                });
            }
            else
            {
                Tracer.Misc.Trace("Try Again clicked, webroot is null, will be Load Web or Native UI");
                ShowWebOrNativeStoreUI();
            }
        }

        void OnActivityDetected(object sender, EventArgs e)
        {
            (this._mainState.CurrentProvider as Provider)?.ResetInactivityTimer();
            this.autoUpdateInActivityHandler?.Reset();
        }

        public void SetWindowVisibility(WindowVisibilityState windowState)
        {
            SentryCrashReporting.AddBreadCrumb($"Setting WPF Onscreen Property to {windowState.IsOnScreen} shouldActive : {windowState.ShouldActivate}", "SelfService");

            Tracer.UI.Trace($"Setting WPF OnScreen Property {windowState.IsOnScreen} ");
            var isWindowOnScreen = windowState.IsOnScreen;
            // Going on screen starts the activity monitor on the UI thread; MainWindow_Closing
            // stops it when single-instance mode hides the window.
            if (isWindowOnScreen)
            {
                Controller.SafeWpfDispatcherInvoke(
                        () =>
                        {
                            userActivityMonitor?.Start();
                        }
                    );

                //Incase restart to SSPUI happens after switching to Widget view, SetWindowVisibilityAndPosition() will update Height and Width to default hence storing the previous values in Widget mode as class variables.
                if (WidgetModeInProgress)
                {
                    Width = _PreviousWidth;
                    Height = _PreviousHeight;
                    WidgetModeInProgress = false;
                }
            }

            //must be done under UI thread
            var shouldActivate = windowState.ShouldActivate;
            Controller.SafeWpfDispatcherInvoke(
                () =>
                {
                    SetWindowVisibilityAndPosition(shouldActivate, isWindowOnScreen);
                }
            );
            // The new state is stored last, so when SetWindowVisibilityAndPosition runs before
            // this line it still compares against the previous state and detects the change.
            _windowVisibilityState = windowState;
        }

        private void SetWindowVisibilityAndPosition(bool shouldActivate, bool isWindowOnScreen)
        {
            // The activation part applies on every on-screen call, even if the screen state is
            // unchanged: the loading window is collapsed and a minimized window is restored before
            // Activate.
            if (isWindowOnScreen)
            {
                if (LoadIntermediateWindow != null)
                    LoadIntermediateWindow.Visibility = Visibility.Collapsed;

                if (shouldActivate)
                {
                    if (WindowState == WindowState.Minimized)
                        WindowState = WindowState.Normal;

                    Activate();
                }
            }

            // Moving on or off screen happens only on the first call or when IsOnScreen flips.
            // Worked case: a maximized window sent off screen saves "Maximized" to the registry,
            // becomes Normal and is parked at -32000,-32000 as a tool window out of the taskbar;
            // when shown again it is resized, centered and set back to Maximized.
            if (_windowVisibilityState == null || _windowVisibilityState.IsOnScreen != isWindowOnScreen)
            {
                Tracer.UI.Trace($"OnScreen property has to be changed from {_windowVisibilityState?.IsOnScreen} to {isWindowOnScreen}");
                if (isWindowOnScreen)
                {
                    WpfUtils.WPFWindowsUtilHelper.ResizeToFitOnScreen(this, positionAtScreenCenter: true);
                    WindowState = preservedWindowState;
                    WindowStyle = WindowStyle.SingleBorderWindow;
                    BrandingHelperUI.BrandingHelperUI.ApplyBranding(this, true, true);

                    if (shouldActivate)
                        Activate();

                    ShowInTaskbar = true;
                    SentryCrashReporting.AddBreadCrumb($"Window visibility and position have been updated and it is now on screen", "SelfService");
                }
                else
                {
                    // A minimized window's state is not saved, so the last normal or maximized
                    // state is kept.
                    var ws = WindowState;
                    if (ws != WindowState.Minimized)
                    {
                        preservedWindowState = ws;
                        WindowState = WindowState.Normal; // Needed for maximize/restore to work after sync
                    }

                    SentryCrashReporting.AddBreadCrumb($"Window visibility and position have been updated and is away from the screen", "SelfService");
                    Top = MAX_TOP_OR_LEFT;
                    Left = MAX_TOP_OR_LEFT;
                    WindowStyle = WindowStyle.ToolWindow;                   // Hides app from alt+tab
                    ShowInTaskbar = false;
                }
            }
        }

        /// <summary>
        /// Widget-mode size that SetWindowVisibility restores; -1 until a real size is stored.
        /// </summary>
        public double _PreviousHeight = -1;
        public double _PreviousWidth = -1;

        /// <summary>
        /// Off-screen coordinate used for both Top and Left to park the window instead of hiding
        /// it.
        /// </summary>
        const double MAX_TOP_OR_LEFT = -32000;

        #endregion

        public void InitialiseViewProperties(UIElement element, Visibility webBrowserViewVisibility = Visibility.Visible, bool isZeroSizeWindow = false)
        {
            // Runs on the UI thread through the dispatcher helper.
            Controller.SafeWpfDispatcherInvoke(() =>
            {
                // Setting Grid.RowSpan allows the "Store Properties" overlay to render on top of the app picker and grid view.
                element.SetValue(Grid.RowSpanProperty, 1);
                element.SetValue(FrameworkElement.MinWidthProperty, 658.0);

                element.SetValue(FrameworkElement.VisibilityProperty, webBrowserViewVisibility);

                element.AllowDrop = true;
                // Zero size and zero opacity keep the element in the tree while it takes no space
                // and shows nothing; otherwise it is made opaque.
                if (isZeroSizeWindow)
                {
                    element.SetValue(FrameworkElement.WidthProperty, (double)0);
                    element.SetValue(FrameworkElement.HeightProperty, (double)0);
                    element.Opacity = 0;
                }
                else
                {
                    element.Opacity = 100.0;
                }

            });
        }

        private void MainWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Branding is applied again each time the window becomes visible.
            if (Visibility == Visibility.Visible)
            {
                BrandingHelperUI.BrandingHelperUI.ApplyBranding(this, true, true);
            }
        }

        #region FUNCTIONS THAT SHOULD BE MOVED TO VIEWMODEL

        public void LoadUI()
        {
            // Order matters: InitCLSyncController needs WebRoot, which exists only after
            // ShowWebOrNativeStoreUI has taken the web path.
            ShowWebOrNativeStoreUI();
            InitCLSyncController();
        }

        public void ConfigureAllPendingStores()
        {
            Tracer.UI.Trace("ConfigureAllPendingStores");
            foreach (var provider in Controller.State.Providers)
            {
                if (provider == null)
                    continue;

                if (!provider.Enabled) continue;
                
                Tracer.UI.Trace("ConfigureAllPendingStores: Provider Name: {0} Provider Type: {1}", provider.ID, provider.StoreType.ToString());
                // A store left in Initiated is set back to Pending so it is configured again
                // below. Example: Initiated becomes Pending, is configured without UI, and ends as
                // Initiated once more until discovery succeeds.
                if (StoreConfigurationStatus.Initiated == provider.StoreConfigurationStatus)
                {
                    provider.StoreConfigurationStatus = StoreConfigurationStatus.Pending;
                    Tracer.UI.Trace("ConfigureAllPendingStores,  FTU is initiated but not done, reset it");
                }

                if (StoreConfigurationStatus.Pending == provider.StoreConfigurationStatus)
                {
                    // Passes "false" in the position where ShowWebOrNativeStoreUI passes the
                    // provider's ConfiguredByAdministator value.
                    AccountConfig.AccountConfigController.ConfigureNewAccountWithoutUI(provider.ConfigURL, provider.IsDiscoveredByEmail, provider.SourceAddress, "false");
                    provider.StoreConfigurationStatus = StoreConfigurationStatus.Initiated;
                    // After discovery, only this provider is refreshed, silently and with its
                    // previous states, for app enumeration.
                    provider.OnSuccessfulStoreDiscovery += (s, e) =>
                    {
                        Tracer.Misc.Trace("ConfigureAllPendingStores Post configuring the store : doing  refresh");
                        Controller.RefreshSomeProviders(RefreshMode.PreviousStates, CredUIMode.Silent, null, new IProvider[] { provider }, UserIntent.AppEnumeration);
                    };
                }
            }
        }

        void IDisposable.Dispose()
        {
            // Unsubscribes from the shared state first, then runs the common cleanup in the public
            // Dispose.
            _mainState.PropertyChanged -= new PropertyChangedEventHandler(mainState_PropertyChanged);
            Dispose();
        }
        #endregion

        #region WPF STUFF

        public void InitCLSyncController()
        {
            // Leasing sync needs connection leasing enabled and a web root; the static field keeps
            // it to one instance.
            if (Controller.IsConnectionLeasingEnabled && clSyncController == null && WebRoot != null)
            {
                clSyncController = new CLSyncController(this, WebRoot);
                clSyncController.Initialize(_browserEnvironment);
            }
        }

        private void mainState_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            // A provider switch clears the jump list on the UI thread and the start menu actions,
            // then rebuilds the store UI for the new provider.
            if (e.PropertyName == "CurrentProvider")
            {
                Controller.SafeWpfDispatcherInvoke(() =>
                {
                    _jumplist?.Clear();
                });

                StartMenuActions.Clear();

                ShowWebOrNativeStoreUI();
            }

            // When the edit store dialog closes with no providers left, the empty-store view is
            // shown.
            if (e.PropertyName == "EditStoreDialogClosed")
            {
                if (Controller.State.Providers == null || Controller.State.Providers.Count == 0)
                {
                    ShowNoStoreView();
                }
            }
        }

        /// <summary>
        /// Updates store name and url and adds it as a label of the respective store. 
        /// Needed only for Authmanlite flow
        /// </summary>
        /// <param name="refUri"></param>
        public void UpdateStoreNameAndUrl(string refUri)
        {
            // string.Equals makes the ConfigURL match exact and case-sensitive; only the first
            // match updates the labels, and nothing changes when none match.
            foreach (var p in Controller.getCurrentProviders())
            {
                if (refUri.Equals(p.ConfigURL))
                {
                    Controller.SafeWpfDispatcherInvoke(() =>
                    {
                        lbl_storename.Content = p.FriendlyName;
                        lbl_storeurl.Content = p.GetStoreURL()?.Host;
                        Tracer.UI.Trace($"Update store name:{lbl_storename.Content} and storeurl:{lbl_storeurl.Content} in address bar for Authman lite login page");
                    });
                    break;
                }
            }
        }

        /// <summary>
        /// Updates url and adds it as a label for the respective custom portal. 
        /// Needed only for Custom Portal flow
        /// </summary>
        /// <param name="url"></param>
        public void UpdateCustomPortalUrl(string url)
        {
            // new Uri throws for a relative or malformed url; GetLeftPart(Authority) keeps scheme,
            // host and a non-default port and drops path and query.
            Uri uri = new Uri(url);
            lbl_customPortalUrl.Content = uri.GetLeftPart(UriPartial.Authority);
        }
        #endregion

        #region VIEWS AND VIEW MODELS
        private void ShowWebOrNativeStoreUI()
        {
            // The jump list is created on demand here because the constructor builds it only when
            // jump list support is on.
            if (!Config.JumplistSupport || Controller.State.Providers.Count == 0)
            {
                Tracer.Misc.Trace("Clearing jump list");
                _jumplist = _jumplist ?? new WorkspaceJumplist(this);
                _jumplist.Clear();
            }

            // Returns early outside self-service mode, or when the UI state is OpenAppPicker and
            // custom portals are disabled; && binds tighter than ||.
            if (!Config.SelfServiceMode || (Controller.State.CurrentUiState == UIState.OpenAppPicker) && !Config.CustomPortalEnabled)
            {
                return;
            }

            IProvider currentProvider = _mainState.CurrentProvider;
            Tracer.UI.Trace("ShowWebOrNativeStoreUI: Provider Name: {0} Provider Type: {1}", currentProvider == null ? "NULL" : currentProvider.ID, (currentProvider == null ? "NULL" : currentProvider.StoreType.ToString()));
            SentryCrashReporting.AddBreadCrumb(currentProvider == null ? $"ShowWebOrNativeStoreUI: Provider is null" : $"ShowWebOrNativeStoreUI: Provider Name: {currentProvider.ID} Provider Type : {currentProvider.StoreType.ToString()}", "SelfService");
            // A pending, enabled current provider is configured without UI and the loading view
            // shown; the UI is chosen later, on the UI thread, when discovery succeeds.
            if (currentProvider != null && currentProvider.StoreConfigurationStatus == StoreConfigurationStatus.Pending && currentProvider.Enabled)
            {
                AccountConfig.AccountConfigController.ConfigureNewAccountWithoutUI(currentProvider.ConfigURL, currentProvider.IsDiscoveredByEmail, currentProvider.SourceAddress, currentProvider.ConfiguredByAdministator);
                currentProvider.StoreConfigurationStatus = StoreConfigurationStatus.Initiated;
                CurrentView = View.Loading;
                currentProvider.OnSuccessfulStoreDiscovery += (s, e) =>
                {
                    Controller.SafeWpfDispatcherInvoke(LoadUIBasedOnProvider);
                };
                return;
            }
            // With no current provider and account config in self service: if an enabled,
            // non-deleted provider exists but no non-deleted one has finished configuring, stay on
            // loading. Example: two providers both Pending keep the loading view; one Complete
            // lets the flow continue.
            if(Config.ConfigAccountFromSelfService && currentProvider == null)
            {
                if (Controller.State.Providers.Where(p => !Controller.IsProviderMarkedforDeletion(p) && p.Enabled).Count() > 0)
                {
                    if (Controller.State.Providers.Where(p => p.StoreConfigurationStatus == StoreConfigurationStatus.Complete && !Controller.IsProviderMarkedforDeletion(p)).Count() == 0)
                    {
                        Tracer.Misc.Trace("there are providers pending discovery and current provider being switched to is null, sowe wait for the provider to be configured and then switch to that");
                        CurrentView = View.Loading;
                        return;
                    }
                }
            }
            // Providers queued for logoff at start keep the loading view until the controller
            // raises completion; then the UI is chosen on the UI thread.
            if (Controller.ProvidersToLogOffOnStart.Count > 0)
            {
                CurrentView = View.Loading;
                Controller.ProvidersLogOffOnStartCompleted += (s, e) =>
                {
                    Controller.SafeWpfDispatcherInvoke(LoadUIBasedOnProvider);
                };
                return;
            }
            LoadUIBasedOnProvider();
        }

        private void LoadUIBasedOnProvider()
        {
            IProvider selectedProvider = _mainState.CurrentProvider;
            SentryCrashReporting.AddBreadCrumb($"LoadUIBasedOnProvider : provider : {selectedProvider?.ConfigURL}", "SelfService");

            bool shouldLoadNativeUI;

            // Native UI is forced when there is no provider or the store type is CEIP or Unknown;
            // the registry PWA switch forces the web UI; otherwise the embedded browser's
            // capabilities decide.
            if (selectedProvider == null || selectedProvider.StoreType == StoreType.CEIP || selectedProvider.StoreType == StoreType.Unknown) // Force V1 for badly named stores, which shouldn't be treated as WSV2
            {
                shouldLoadNativeUI = true;
            }
            else if (Config.PwaSupport == Config.PwaSupportCapability.DisabledInReg)
            {
                shouldLoadNativeUI = false;
            }
            else
            {
                // Check for IE requirements for non-native WSV2 store
                bool isWin10 = NativeMethods.IsOS(NativeMethods.OS_ANYSERVER);
                bool isStoreInTrustedZone = true;
                // The zone check runs only when the OS check passes, a provider exists and
                // enhanced security configuration is on; otherwise the store counts as trusted.
                if (isWin10 && selectedProvider != null && Receiver.IsIEESCEnabled(Config.bIsAdmin))
                {
                    var baseUrl = new Uri(selectedProvider.ConfigURL).GetLeftPart(UriPartial.Authority);
                    var bUrlToZone = Receiver.GetUrlZone(baseUrl);
                    Tracer.UI.Trace($"ShowWebOrNativeStoreUI: baseUrl: {baseUrl} bUrlToZone: {bUrlToZone}");
                    isStoreInTrustedZone = bUrlToZone == 2; // 2 = Trusted
                }

                bool isIeJavaScriptNotEnabled = Receiver.IsJavaScriptEnabledInZone(1) == false; // 1 = Intranet
                var verison = new System.Windows.Forms.WebBrowser().Version;

                Tracer.UI.Trace("ShowWebOrNativeStoreUI: IEVersion : {0}, IsJavaScriptEnabled : {1}", verison.ToString(), !isIeJavaScriptNotEnabled);
                // Native UI is chosen for a browser control major version below 8, JavaScript
                // disabled in the intranet zone, or an untrusted store zone. Worked case: version
                // 11, JavaScript on and no enhanced security give false, so the web UI loads.
                shouldLoadNativeUI = verison.Major < 8 || isIeJavaScriptNotEnabled || !isStoreInTrustedZone;
            }

           
            // A custom portal provider takes precedence over the choice computed above, and its
            // controller is created anew on each call.
            if (selectedProvider is CustomPortalProvider)
            {
                Config.ReInitAppConfigFlags();
                AppProtectionHelper.Configure();
                customPortalController = new CustomPortal.CustomPortalController(this, selectedProvider.ConfigURL, _browserEnvironment, null);
                Controller.SetUIState(UIState.SelfServicePure);
            }
            else if (shouldLoadNativeUI)
            {
                // Before switching to native UI, the web UI browser is closed if a web root
                // exists.
                if (WebRoot != null)
                {
                    WebRoot.CloseWebUIViewBrowser();
                    SentryCrashReporting.AddBreadCrumb("Closing WebViewBrowser in case of Native UI being loaded", "SelfService");
                }
                //load native ui
                CurrentView = View.WindowExperience;
                LoadNativeUI();
            }
            else
            {
                LoadWebUI();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The window is fitted to the screen without centering, and only when it is meant to
            // be on screen.
            if (WindowVisibilityState != null)
            {
                if (WindowVisibilityState.IsOnScreen == true)
                {
                    WpfUtils.WPFWindowsUtilHelper.ResizeToFitOnScreen(this, positionAtScreenCenter: false);
                }
            }

            if (_ViewModel != null)
            {
                _ViewModel.ShowAppPicker();
                Root.NewSearch.Focus();
            }
        }

        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
            // Leaving the window closes any open popups of the native picker.
            if (_ViewModel != null)
            {
                _ViewModel.ClearPopups();
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Close preparation runs only outside single-instance mode, where MainWindow_Closing
            // hides the window instead of closing it.
            if ((Config.SelfServiceFlags & SSInit.FSingleInstanceProcess) == 0)
            {
                if (_ViewModel != null) _ViewModel.PrepareForClose();
            }

            base.OnClosing(e);
        }

        public void RefreshMyAppsView()
        {

            if (_ViewModel != null)
            {

                _ViewModel.SafeRefreshMyAppsView();
            }
        }


        public void Dispose()
        {
            // Errors during cleanup are traced and suppressed, so this method does not throw.
            try
            {
                // Unsubscribing from the static session-ended event stops it from calling back
                // into this window.
                SystemEvents.SessionEnded -= SystemEvents_SessionEnded;
                if (Root != null)
                {
                    Root.Dispose();
                }
                if (_ViewModel != null)
                {
                    _ViewModel.Dispose();
                }
                StopTryOfflineBannerTimer();
                _ViewModel = null;
            }
            catch (Exception e)
            {
                Tracer.UI.Error(e, "Unexpected error during dispose (suppressed)");
            }
        }

        #region Commands

        private void CommandBinding_CanAlwaysExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void CommandBinding_CanDisconnect(object sender, CanExecuteRoutedEventArgs e)
        {
            if (_ViewModel != null) _ViewModel.CommandBinding_CanDisconnect(e);
        }

        private void Request(object sender, ExecutedRoutedEventArgs e)
        {
            // The parameter is cast directly, so one that is not an IResource throws
            // InvalidCastException; a null one is passed on to the view model.
            IResource p_Resource = (IResource)e.Parameter;
            if (_ViewModel != null) _ViewModel.Request(p_Resource);
        }

        private void CancelRequest(object sender, ExecutedRoutedEventArgs e)
        {
            IResource p_Resource = (IResource)e.Parameter;
            if (_ViewModel != null) _ViewModel.CancelRequest(p_Resource);
        }

        private void Subscribe(object sender, ExecutedRoutedEventArgs e)
        {
            IResource p_Resource = (IResource)e.Parameter;
            if (_ViewModel != null) _ViewModel.Subscribe(p_Resource, true);
        }

        private void UnSubscribe(object sender, ExecutedRoutedEventArgs e)
        {
            IResource p_Resource = (IResource)e.Parameter;
            if (_ViewModel != null) _ViewModel.UnSubscribe(p_Resource);
        }

        private void Launch(object sender, ExecutedRoutedEventArgs e)
        {
            IResource p_Resource = (IResource)e.Parameter;
            if (_ViewModel != null) _ViewModel.LaunchApp(p_Resource);
        }

        private void CancelDownload(object sender, ExecutedRoutedEventArgs e)
        {
            IResource p_Resource = (IResource)e.Parameter;

            // Unlike the other resource handlers, this one skips a null resource.
            if (_ViewModel != null && p_Resource != null)
                _ViewModel.CancelDownload(p_Resource);
        }

        private void ClearSearch(object sender, ExecutedRoutedEventArgs e)
        {
            if (_ViewModel != null) _ViewModel.ClearSearch();
        }


        /// <summary>
        /// Show the Manage Stores dialog containing the list of stores added and permitting remove/management of current list
        /// </summary>
        public void ManageStores(object sender, ExecutedRoutedEventArgs e)
        {
            // Nothing happens when no callback was given to the constructor.
            if (_showManageStoresDialogCallback != null)
            {
                _showManageStoresDialogCallback();
            }
        }

        private void Refresh(object sender, ExecutedRoutedEventArgs e)
        {
            // Web stores with a web root refresh inside the web control; any other case starts a
            // controller refresh of the current provider.
            if (Controller.State.CurrentProvider != null
                && Controller.State.CurrentProvider.StoreType == StoreType.WebStore
                && WebRoot != null)
            {
                WebRoot.Refresh();
            }
            else
            {
                Controller.UserRequestedRefreshStart(Controller.State.CurrentProvider);
                
                // A warning box about stores still configuring is shown when
                // GALRIZOShareConfigForceSync returns 12.
                if (ConfigUtils.GALRIZOShareConfigForceSync() == 12)
                {
                    Tracer.Misc.Trace("Multi config stores are found when clicking the refresh menu of on prem web control");
                    System.Windows.Forms.MessageBox.Show(AMResource.MultipleStoresAreConfiguring, BrandingHelper.BrandingHelper.BrandName,
                                System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                }
            }

        }

        private void Reconnect(object sender, ExecutedRoutedEventArgs e)
        {
            if (_ViewModel != null) _ViewModel.Reconnect();
        }

        private void Disconnect(object sender, ExecutedRoutedEventArgs e)
        {
            if (_ViewModel != null) _ViewModel.Disconnect();
        }

        public void ShowSignIn()
        {

            // Only web stores with a web root react: leases are cleared first, then the sign-in
            // page is shown.
            if (Controller.State.CurrentProvider != null
                && Controller.State.CurrentProvider.StoreType == StoreType.WebStore
                && WebRoot != null)
            {
                WebRoot.ClearLeasesOnLogout();
                Tracer.Web.Trace("User logged off from web account. Showing signin page");
                showSignInToAccessPage();
            }
        }
        private void LogOff(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // Without a view model, the controller logs off directly with a new GUID string;
                // any exception is only traced.
                if (_ViewModel != null)
                    _ViewModel.LogOff();
                else
                    Controller.InitiateLogOff(true, Guid.NewGuid().ToString());
            }
            catch (Exception ex)
            {
                Tracer.Web.Trace("Error occured during logoff : {0}", ex.Message);
            }
        }
        public void showSignInToAccessPage()
        {
            Tracer.Web.Trace("Switching to view : SignInToAccess page");
            if (WebRoot != null)
            {
                // The sign-in page replaces the current view only when no offline web store is
                // ready, the account is a cloud account, or ShowSignInPageOnLogOff is set;
                // otherwise the offline store stays.
                if (!WebRoot.Provider.OfflineWebStoreReady || WebRoot.isCloudAccount() || Config.ShowSignInPageOnLogOff)
                {
                    WebRoot.IsWebRefreshInProgress = false;
                    WebRoot.CurrentView = View.SignInToAccess;
                }
            }
        }
        private void LogOn(object sender, ExecutedRoutedEventArgs e)
        {
            if (_ViewModel != null) _ViewModel.LogOn();
        }

        private void DownloadErrorCancel(object sender, ExecutedRoutedEventArgs e)
        {
            IResource p_Resource = (IResource)e.Parameter;
            if (_ViewModel != null) _ViewModel.DownloadErrorCancel(p_Resource);
        }

        private void DownloadErrorRetry(object sender, ExecutedRoutedEventArgs e)
        {
            IResource p_Resource = (IResource)e.Parameter;
            if (_ViewModel != null) _ViewModel.DownloadErrorRetry(p_Resource);
        }

        private void DownloadUpdate(object sender, ExecutedRoutedEventArgs e)
        {
            IResource p_Resource = (IResource)e.Parameter;
            if (_ViewModel != null) _ViewModel.DownloadUpdate(p_Resource);
        }

        private void DownloadPlugin(object sender, ExecutedRoutedEventArgs e)
        {
            IResource p_Resource = (IResource)e.Parameter;
            if (_ViewModel != null) _ViewModel.DownloadPlugin(p_Resource);
        }

        private void SelectAllStores(object sender, ExecutedRoutedEventArgs e)
        {
            // Passing null as the provider selects all stores.
            Controller.ChangeProvider(null);
        }

        #endregion

        private void LoadNativeUI()
        {
            SentryCrashReporting.AddBreadCrumb("Loading Native UI", "SelfService");
            bool needToSetFocus = false;
            // The first call builds the view model and picker control, adds the control to the
            // window grid, and marks that focus must be set.
            if (_ViewModel == null)
            {
                needToSetFocus = true;
                _ViewModel = new RuntimeViewModel(_mainState, Dispatcher,this);

                Root = new AppPickerControl();
                Root.ViewModel = _ViewModel;
                Root.Name = "Root";

                AddElementToGrid(Root, Grids.WindowGrid);
            }

            // Counts providers not marked for deletion; none, or a null list, shows the
            // empty-store view.
            if (Controller.State.Providers == null || Controller.State.Providers.Where(p => !Controller.IsProviderMarkedforDeletion(p)).ToList().Count <= 0)
            {
                ShowNoStoreView();
            }
            else
            {
                Config.ReInitAppConfigFlags();
                AppProtectionHelper.Configure();
                Tracer.UI.Trace("LoadNativeUI: No store: Set greenbubble UI");
                Root.setGreenBubbleBackground();
                Root.NewSearch.Visibility = Visibility.Visible;
            }

            if (needToSetFocus)
            {
                _ViewModel.ShowAppPicker();
                // Set focus to search box after loading completes and app is shown
                Root.NewSearch.Focus();
            }

            // The web root is hidden so only the native picker shows in the shared window grid.
            if (WebRoot != null)
            {
                WebRoot.Visibility = Visibility.Collapsed;
            }

            HideLoadWindow(LoadUIState.Hidden);

            Root.Visibility = Visibility.Visible;
            Controller.SetUIState(UIState.SelfServicePure);
        }

        private void ShowNoStoreView()
        {
            // With account config in self service, an empty store list starts the add-account
            // flow; otherwise Root and _ViewModel, created by LoadNativeUI, are switched to the
            // empty layout.
            if (Config.ConfigAccountFromSelfService)
            {
                Tracer.Misc.Trace("ConfigAccountFromSelfService is enabled. No Store: Set AddAccountFlow");
                webModulesController?.AccountConfig?.StartAddAccountFlow();
            }
            else
            {
                Tracer.UI.Trace("LoadNativeUI: No store: Set X1 UI");
                Root.setX1Background();
                _ViewModel.StoreAppListVisibility = Visibility.Collapsed;
                Root.NewSearch.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Static because the loading window is static; the given state is recorded as it is
        /// collapsed.
        /// </summary>
        private static void HideLoadWindow(LoadUIState loadState)
        {
            if (LoadIntermediateWindow != null)
            {
                LoadIntermediateWindow.Visibility = Visibility.Collapsed;
                LoadIntermediateWindow.LoadState = loadState;
            }
        }

        private void LoadWebUI()
        {
            Config.ReInitAppConfigFlags();
            AppProtectionHelper.Configure();
            SentryCrashReporting.AddBreadCrumb($"LoadWebUI function called : IsWebrootNull : {WebRoot == null} ; WebRootLoaded : {WebRoot?.WebControlLoaded}", "SelfService");

            // The web root is created once and added to the window grid; later calls ask the
            // existing one to switch back to its UI.
            if (WebRoot == null)
            {
                WebRoot = new Web.WebControl(this, _browserEnvironment);
                WebRoot.Name = "WebRoot";

                AddElementToGrid(WebRoot, Grids.WindowGrid);
            }
            else
            {
                WebRoot.SwitchToUI();
            }

            if (Root != null)
            {
                Root.Visibility = Visibility.Collapsed;
            }

            WebRoot.Visibility = Visibility.Visible;
            HideLoadWindow(LoadUIState.Hidden);
            Controller.SetUIState(UIState.SelfServicePure);
        }

        void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            Tracer.Misc.Trace("Mainwindow is being closed");

            // Unless the Deletion flag is set in DisableSharefile, WebRoot may veto the close;
            // when it does, closing is cancelled and nothing else runs.
            if (((Config.DisableSharefileFlags)Config.DisableSharefile & Config.DisableSharefileFlags.Deletion) != Config.DisableSharefileFlags.Deletion)
            {
                if (WebRoot != null)
                {
                    if (WebRoot.CancelCloseWindoW())
                    {
                        e.Cancel = true;
                        return;
                    }
                }
                else
                {
                    Tracer.Misc.Error(" MainWindow_Closing function : WebRoot is null cannot call cancelclosewindow");
                }
            }
            // In single-instance mode closing becomes hiding: activity tracking stops, closing is
            // cancelled, the window moves off screen without activation, the sign-in host is told
            // the login was cancelled and the loading window is hidden.
            if ((Config.SelfServiceFlags & SSInit.FSingleInstanceProcess) != 0)
            {
                userActivityMonitor.Stop();

                e.Cancel = true;

                SetWindowVisibility(new WindowVisibilityState() { IsOnScreen = false, ShouldActivate = false });
                webModulesController?.Aml?.HostWindowClosed("ERROR_CANCEL_LOGIN");
                HideLoadWindow(LoadUIState.None);
            }
        }

        internal void switchToUIForCloud()
        {
            // Only cloud accounts go back to the web UI here, with refresh status reset first.
            if (WebRoot != null && WebRoot.isCloudAccount())
            {
                Controller.State.CurrentProvider.LastRefreshStatus = LastRefreshStatus.Unknown;
                Controller.SafeWpfDispatcherInvoke(() =>
                {
                    WebRoot.SwitchToUI();
                });
            }
        }

        private void OnShowSignIn()
        {
            ShowSignIn();
        }

        public void PreserveViewBeforeAddAccount()
        {
            // The view is saved only when both a web root and a current provider exist, the same
            // condition HandleCloseOnAddAccount uses to restore it.
            if (WebRoot != null && Controller.State.CurrentProvider != null)
            {
                viewBefore = WebRoot.CurrentView;
            }
        }

        public void HandleCloseOnAddAccount()
        {
            if (WebRoot != null && Controller.State.CurrentProvider != null)
            {
                CurrentView = viewBefore;
                return;
            }
            // Without a web root or provider, closing add-account falls back to the native window
            // experience.
            CurrentView = View.WindowExperience;
        }

        public void BringGridToFront(Grids grid)
        {
            Tracer.UI.Trace("Bringing grid " + grid.ToString() + " to front");
            // Both maps are rebuilt on every call so they reflect the current controllers; a
            // controller that does not exist yields null browser entries.
            Dictionary<Grids, Grid> allGrids = new Dictionary<Grids, Grid>()
            {
                {Grids.AMLLoginGrid, AMLLoginPanel},
                {Grids.WindowGrid, WindowPanel},
                {Grids.WebModuleGrid, WebModulesPanel},
                {Grids.CustomPortalGrid, CustomPortalPanel},
            };

            Dictionary<Grids, IGalretiaWebBrowser[]> allWebview = new Dictionary<Grids, IGalretiaWebBrowser[]>
            {
                {Grids.AMLLoginGrid, new IGalretiaWebBrowser[] { webModulesController?.Aml?.AuthmanliteLoginView } },
                {Grids.WindowGrid, new IGalretiaWebBrowser[]{ WebRoot?.WebUIView, WebRoot?.SignInView, WebRoot?.LoadingView } },
                {Grids.WebModuleGrid, new IGalretiaWebBrowser[] { webModulesController?.AccountConfig?.AccountConfigView } },
                {Grids.CustomPortalGrid, new IGalretiaWebBrowser[]{ customPortalController?.mainView } }
            };

            var frontGrid = allGrids[grid];
            // Only the first browser of the chosen grid is the front view; for the window grid
            // that is WebUIView, so SignInView and LoadingView are neither shown nor collapsed
            // here.
            var frontView = allWebview[grid][0];

            Controller.SafeWpfDispatcherInvoke(() =>
            {
                // The custom portal address label is cleared whenever another grid comes forward.
                if (grid != Grids.CustomPortalGrid)
                    lbl_customPortalUrl.Content = "";

                foreach (var gridKvp in allGrids)
                {
                    if (gridKvp.Value != frontGrid)
                    {
                        var g = gridKvp.Value;
                        Panel.SetZIndex(g, 0);
                        g.Opacity = 0;
                    }
                }

                foreach (var viewKvp in allWebview)
                {
                    // Views of another grid are collapsed only when that grid's first entry
                    // exists; for example, if WebRoot has no WebUIView, its sign-in and loading
                    // views are left as they are.
                    if (viewKvp.Value[0] != null && viewKvp.Value[0] != frontView)
                    {
                        foreach (var view in viewKvp.Value)
                        {
                            if (view != null)
                            {
                                view._Visibility = Visibility.Collapsed;
                            }
                        }
                    }
                }

                // Restore bottom grids
                Panel.SetZIndex(frontGrid, 1);
                frontGrid.Opacity = 100;
                frontGrid.Visibility = Visibility.Visible;

                if (frontView != null)
                {
                    try
                    {
                        frontView._Visibility = Visibility.Visible;
                        // focusing frontview can throw "Element must be connected to a Browser to get the WebBrowserFocus."
                        // e.g. when a store is removed and the store URL cog is clicked
                        if (!ConfigureStores.IsOpen)
                        {
                            frontView.Focus();
                        }
                    }
                    catch (Exception e)
                    {
                        Tracer.UI.Trace("focusing frontview threw an excception " + e.Message);
                    }
                }
            });
        }

        public void AddElementToGrid(UIElement element, Grids grid)
        {
            // Window, sign-in and web module panels append; the custom portal panel is cleared
            // first so it holds one element. A Grids value not listed is ignored.
            switch (grid)
            {
                case Grids.WindowGrid:
                    WindowPanel.Children.Add(element);
                    break;
                case Grids.AMLLoginGrid:
                    AMLInnerPanel.Children.Add(element);
                    break;
                case Grids.WebModuleGrid:
                    WebModulesPanel.Children.Add(element);
                    break;
                case Grids.CustomPortalGrid:
                    CustomPortalInnerPanel.Children.Clear();
                    CustomPortalInnerPanel.Children.Add(element);
                    break;
            }
        }
        /// <summary>
        /// Removes every child of the chosen panel, not a single element.
        /// </summary>
        public void RemoveElementFromGrid(Grids grid)
        {
            switch (grid)
            {
                case Grids.WindowGrid:
                    WindowPanel.Children.Clear();
                    break;
                case Grids.AMLLoginGrid:
                    AMLInnerPanel.Children.Clear();
                    break;
                case Grids.WebModuleGrid:
                    WebModulesPanel.Children.Clear();
                    break;
                case Grids.CustomPortalGrid:
                    CustomPortalInnerPanel.Children.Clear();
                    break;
            }
        }

        /// <summary>
        ///  Event handler that handles the close of authmanlitelogin view.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // Closing the sign-in page reports a cancelled login, hides the offline banner and,
            // for web stores, cancels the pending auth prompt.
            webModulesController.Aml?.ExitLoginPage("ERROR_CANCEL_LOGIN", LoginPageAction.CloseButton);
            OfflinePanel.Visibility = Visibility.Collapsed;
            if ((WebRoot != null) && (WebRoot.Provider.StoreType == StoreType.WebStore))
            {
                WebRoot.HandleAuthPromptCancel();
            }
        }

        /// <summary>
        /// These jump list actions go to the web root and are dropped when it does not exist.
        /// </summary>
        internal void OpenRecentAction(string[] args)
        {
            WebRoot?.OpenRecentAction(args);
        }

        internal void OpenRecentFile(string[] args)
        {
            WebRoot?.OpenRecentFile(args);
        }

        internal void ViewAllResources(string[] args)
        {
            WebRoot?.ViewAllResources(args);
        }

        internal void OpenWindow(string url, string param, string callBackId)
        {
            // The window is opened with the shared browser environment and this window as its
            // host.
            WpfUtils.WpfHelper.OpenWindow(url, param, callBackId, _browserEnvironment, this);
        }

        #region CustomPortal

        private void GoBack_Click(object sender, RoutedEventArgs e)
        {
            // Navigation buttons do nothing when no custom portal controller exists.
            customPortalController?.mainView.GoBack();
        }

        private void GoForward_Click(object sender, RoutedEventArgs e)
        {
            customPortalController?.mainView.GoForward();
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            customPortalController?.mainView.Refresh();
        }

        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            CustomPortalMenu.showSettingsMenu();
        }

        #endregion

        /// <summary>
        /// This method restores windows to specific state . For now, used by Custom Portal only and can be used by any other stores as well
        /// </summary>
        /// <param name="onscreenProperty"></param>
        public void RestoreWindowToAppropriateState(bool onscreenProperty)
        {
            // Applies only outside self-service mode or when the launch is hidden; the new state
            // goes through the WindowVisibilityState setter, which moves the window.
            if (!Config.SelfServiceMode || Config.HideSSPLaunch)
            {
                WindowVisibilityState = new WindowVisibilityState() { IsOnScreen = onscreenProperty };
                Controller.SetUIState(UIState.OpenAppPicker);
            }
        }

        /// <summary>
        /// Event handler that handles try offline mode of Authmanlitelogin view.
        /// After taking action on this page , presses 'Try Again' button for cloud store or offline mode is not supported
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TryOfflineMode_Click(object sender, RoutedEventArgs e)
        {
            // The sign-in page is exited as cancelled; offline loading follows only for web
            // stores, after TryOfflineClicked is set on the current provider.
            webModulesController.Aml?.ExitLoginPage("ERROR_CANCEL_LOGIN", LoginPageAction.TryOfflineMode);

            if ((WebRoot != null) && (WebRoot.Provider.StoreType == StoreType.WebStore))
            {
                Controller.State.CurrentProvider.TryOfflineClicked = true;
                WebRoot.TryOfflineLoad();
                OfflinePanel.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        ///  Handle when the banner timer expires. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// 
        private void TryOfflineBannerTimer_Tick(object sender, EventArgs e)
        {
            // One-shot: the timer stops after its first tick. The banner shows only if offline
            // mode is available at that moment, and the provider records whether it is visible.
            if (Controller.State.CurrentProvider != null)
            {
                OfflinePanel.Visibility = LeaseWorkflowHelper.IsOfflineModeAvailable(Controller.State.CurrentProvider) ? Visibility.Visible : Visibility.Collapsed;
                Controller.State.CurrentProvider.IsTryOfflineVisible = OfflinePanel.Visibility == Visibility.Visible;
            }
            tryOfflineModeBannerTimer.Stop();
        }

        /// <summary>
        ///  Starts the timer after which the try offline banner is shown (40 seconds).
        /// </summary>
        public void StartTryOfflineBannerTimer()
        {
            // Each start clears TryOfflineClicked. A banner that was visible is kept only while
            // offline mode is still available; otherwise it is hidden.
            Controller.State.CurrentProvider.TryOfflineClicked = false;

            if (Controller.State.CurrentProvider.IsTryOfflineVisible)
            {
                Controller.State.CurrentProvider.IsTryOfflineVisible = LeaseWorkflowHelper.IsOfflineModeAvailable(Controller.State.CurrentProvider);
                OfflinePanel.Visibility = Controller.State.CurrentProvider.IsTryOfflineVisible ? Visibility.Visible : Visibility.Collapsed;
            }
            else
            {
                OfflinePanel.Visibility = Visibility.Collapsed;
            }

            // The timer is created once and reused until StopTryOfflineBannerTimer disposes it.
            if (tryOfflineModeBannerTimer == null)
            {
                tryOfflineModeBannerTimer = new System.Windows.Forms.Timer();
                tryOfflineModeBannerTimer.Tick += new EventHandler(TryOfflineBannerTimer_Tick);
                // set interval to 40 seconds
                tryOfflineModeBannerTimer.Interval = 40000;
            }

            // The 40-second wait starts only for cloud accounts whose banner is hidden. Worked
            // case: banner hidden, cloud account: the timer starts, and after 40000 ms the tick
            // shows the banner if offline mode is available, then stops.
            if (OfflinePanel.Visibility != Visibility.Visible && Controller.State.CurrentProvider.IsCloudAccount()==true)
            {
                tryOfflineModeBannerTimer.Start();
            }
        }
        
        public void StopTryOfflineBannerTimer()
        {
            // The handler is detached and the timer disposed and cleared, so the next start
            // creates a new one; with no timer the call does nothing.
            if (tryOfflineModeBannerTimer != null)
            {
                tryOfflineModeBannerTimer.Stop();
                tryOfflineModeBannerTimer.Tick -= new EventHandler(TryOfflineBannerTimer_Tick);
                tryOfflineModeBannerTimer.Dispose();
                tryOfflineModeBannerTimer = null;
            }
        }

        #endregion
    }
}
