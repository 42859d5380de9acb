// Ignore Spelling: wpf

using AccountConfig;
using AuthmanLite;
using Browsers;
using Dazzle.BaseClassLibrary;
using Dazzle.Browsers;
using Dazzle.Logger;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System;
using Dazzle;

namespace WebModules
{
    // Hosts one embedded web browser view in a WPF grid and loads the web modules page into it,
    // passing start-up data in the URL. GetInstance creates the browser, a JavaScript bridge and,
    // depending on configuration flags, the two optional feature controllers, and passes them to
    // the private constructor. The constructor adds the view to the grid, gathers each
    // controller's init data plus diagnostics settings, and stores itself in a static field that
    // later GetInstance calls return. CloseWebModuleInstances removes the view, closes the
    // browser, disposes the sub-controllers and clears that field. OnNewBrowserVersionAvailable
    // only clears the field, so the next GetInstance call builds everything again.
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
#pragma warning disable CA1001 // Types that own disposable fields should be disposable
#pragma warning disable S4024 // Disposables should be mixed within types that implement IDisposable
    public class WebModulesController
#pragma warning restore S4024 // Disposables should be mixed within types that implement IDisposable
#pragma warning restore CA1001 // Types that own disposable fields should be disposable
    {
        public IGalretiaWebBrowser MainView { get; set; }
        public IAuthmanLiteController Aml { get; set; }
        public IAccountConfigController AccountConfig { get; set; }
        
        /// <summary>
        /// The grid host the view was added to, kept so that closing can remove it.
        /// </summary>
        private readonly IHostIndexControls _hostIndexControl;

        /// <summary>
        /// The cached controller. It is set at the end of the constructor and cleared on close or
        /// on a new browser version.
        /// </summary>
        private static WebModulesController _webModulesControllerInstance = null;
        private static Action? _newBrowserVersion = null;

        private WebModulesController(IHostIndexControls wpfRoot, IGalretiaWebBrowser mainView,
            IAuthmanLiteController? aml, IAccountConfigController? accountConfig, Dictionary<string, string> sentryInitData)
        {
            Tracer.WebModules.Trace("Initializing Controller for WebModules...");

            MainView = mainView;

            _hostIndexControl = wpfRoot;
            _hostIndexControl.InitialiseViewProperties(MainView.GetUIElement, Visibility.Visible, !Config.ConfigAccountFromSelfService);
            _hostIndexControl.AddElementToGrid(MainView.GetUIElement, Grids.UI);
            this.Aml = aml;
            this.AccountConfig = accountConfig;

            // Keys are included only for controllers that exist, so the page receives "aml" and
            // "accountConfig" only when those features were created. "sentry" is always present.
            var initDataDict = new Dictionary<string, Dictionary<string, string>>();
            if (Aml != null)
            {
                initDataDict.Add("aml", Aml.GetAMLInitData());
            }
            if (AccountConfig != null)
            {
                initDataDict.Add("accountConfig", AccountConfig?.GetAccountConfigInitData());
            }
            initDataDict.Add("sentry", sentryInitData);
            // The whole dictionary becomes one JSON object, such as {"aml":{...},"sentry":{...}}.
            // It is URL-encoded so that its quotes and braces survive as a single query parameter.
            var strInitData = WebUtility.UrlEncode(JsonConvert.SerializeObject(initDataDict));
            // The data is appended with "&", not "?", so it follows whatever query the configured
            // base URL already carries.
            var webModulesURL = Config.WebModulesURL + "&initData=" + strInitData;
            mainView.LoadURL(webModulesURL); 
            
            // Registered only after the page load has been started. If an earlier step throws,
            // nothing is cached and the next GetInstance call tries again from scratch.
            _webModulesControllerInstance = this;
        }

        // There is only one instance so there is no point of asking for parameters. If it is required to 
        // support multiple instances, the explicit call to remove from grid is to be removed and the function parameterised.
        public static void CloseWebModuleInstances()
        {
            Tracer.WebModules.Trace("Closing UI Instance for WebModules...");

            // Removes whatever sits in the UI grid slot, which is this controller's view because
            // only one instance exists.
            _webModulesControllerInstance._hostIndexControl.RemoveElementFromGrid(Grids.UI);
            _webModulesControllerInstance.MainView.CloseBrowser();
            _webModulesControllerInstance.AccountConfig?.Dispose();
            _webModulesControllerInstance.Aml?.Dispose();
            _webModulesControllerInstance = null;
        }

        /// <summary>
        /// When no instance is cached, this returns the newly constructed controller, and the
        /// constructor caches it for later calls.
        /// </summary>
        public static WebModulesController GetInstance(IHostIndexControls wpfRoot, IBrowserEnvironment browserEnvironment)
        {
            if (_webModulesControllerInstance == null)
            {
                IAuthmanLiteController aml = null;
                IAccountConfigController accountConfig = null;

                _newBrowserVersion = OnNewBrowserVersionAvailable;

                IGalretiaWebBrowser mainView = new GALRETIABrowserFactory().GetBrowser(browserEnvironment, "WebModulesView", null);
                // The same browser and JavaScript bridge are shared by both optional controllers,
                // so they all talk to one page.
                ICallsToJavascript callsToJS = new CallsToJavascript(mainView);

                if (Config.AuthmanLiteSupported)
                {
                    aml = new AuthmanLiteController(wpfRoot, mainView, callsToJS, browserEnvironment);
                }

                if (Config.ConfigAccountFromSelfService)
                {
                    accountConfig = new AccountConfigController(wpfRoot, mainView, callsToJS);
                }

                var sentryInitData = GetSentryInitData();

                return new WebModulesController(wpfRoot, mainView, aml, accountConfig, sentryInitData);
            }

            return _webModulesControllerInstance; 
        }

        /// <summary>
        /// Drops only the cached reference. The browser is not closed and the sub-controllers are
        /// not disposed here.
        /// </summary>
        private static void OnNewBrowserVersionAvailable()
        {
            Tracer.WebModules.Trace("Deleting web module Instance for WebModules...");

            _webModulesControllerInstance = null;
        }

        // Controller for Automated Functional Testing
        public static WebModulesController GetTestInstance(IHostIndexControls wpfRoot, IGalretiaWebBrowser mainView,
            IAuthmanLiteController? aml, IAccountConfigController? accountConfig, Dictionary<string, string> sentryInitData)
        {
                // Each flag is checked again, so a test cannot enable a feature that configuration
                // has switched off. Because this goes through the constructor, it also replaces
                // the cached instance.
                return new WebModulesController(wpfRoot, mainView, 
                Config.AuthmanLiteSupported ? aml : null, 
                Config.ConfigAccountFromSelfService ? accountConfig : null, sentryInitData);
        }

        /// <summary>
        /// Diagnostics settings for the page, all as strings. The process name comes from the entry
        /// assembly, so it names the hosting executable rather than this library.
        /// </summary>
        private static Dictionary<string, string> GetSentryInitData()
        {
            return new Dictionary<string, string>
            {
                { "sentrySupport", Config.SentrySupport.ToString() },
                { "environment", Config.SentryEnv},
                { "branch", Config.BranchName },
                { "version", Config.Version },
                { "processName", Assembly.GetEntryAssembly().GetName().Name },
                { "clientId", Config.ClientId }
            };
        }
    }
}
