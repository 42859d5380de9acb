/*
 * Opens web-view windows at the web UI's request and calls back into its scripts, running both on
 * the WPF dispatcher through Controller.SafeWpfDispatcherInvoke. OpenWindow reads a JSON size and
 * shows a modeless WebViewWindow owned by the current window. It closes the browser when that
 * window closes and reports the window handle to ctxs_openWindow_complete through InvokeScript.
 * InvokeScript forwards calls to the shared callsToJs and logs any failure; a failed
 * ctxs_async_refresh also clears the shared refreshing flag.
 */
using Dazzle.AppMonitor.Control;
using Dazzle.AppMonitor.WpfUi.Web;
using Dazzle.AppMonitor.WpfUi.Windows;
using Dazzle.Browsers;
using Dazzle.Logger;
using System;
using System.Windows;
using System.Windows.Forms.Integration;
using System.Windows.Interop;
using System.Windows.Threading;
namespace Dazzle.AppMonitor.WpfUi.WpfUtils
{
    public class WpfHelper
    {
        /// <summary>
        /// This must be assigned before InvokeScript runs; it is used inside the try block, so if
        /// it is unset the call only produces a logged error.
        /// </summary>
        internal static ICallsToJavascript callsToJs;
        /// <summary>
        /// The flag starts true and is cleared only by InvokeScript, the first time a
        /// ctxs_async_refresh call fails.
        /// </summary>
        protected static bool refreshing = true;

        /// <summary>
        /// Used for both height and width when the JSON is null or cannot be parsed.
        /// </summary>
        private const int DEFAULT_DIMENSION = 500;

        public static void OpenWindow(string url, string JSParams, string callbackId, global::Browsers.IBrowserEnvironment _browserEnvironment, Window currentWindow)
        {
            Controller.SafeWpfDispatcherInvoke(() =>
            {
                try
                {
                    WindowSize jsParams = null;
                    try
                    {
                        // For example, {"height":600,"width":800} gives 600 by 800, while the JSON
                        // literal null yields null and falls back to 500 by 500. A malformed or
                        // null string throws and is handled by the catch below.
                        jsParams = Newtonsoft.Json.JsonConvert.DeserializeObject<WindowSize>(JSParams)
                            ?? new WindowSize { height = DEFAULT_DIMENSION, width = DEFAULT_DIMENSION };
                    }
                    catch (Exception ex)
                    {
                        Tracer.Web.Trace("Exception while deserializing the JSParams during openWindow : " + ex.Message + ", using default height and width instead");

                        jsParams = new WindowSize { height = DEFAULT_DIMENSION, width = DEFAULT_DIMENSION };
                    }
                    
                    Tracer.Web.Trace($"Call to open window for url : {url} window height : {jsParams.height} and width : {jsParams.width}");

                    WebViewWindow window = new WebViewWindow(_browserEnvironment, jsParams.height, jsParams.width);
                    window.webbrowser_navigate(url);
                    window.Owner = currentWindow;
                    window.Activate();
                    // This call must come before Show so that keyboard messages reach the modeless
                    // window.
                    ElementHost.EnableModelessKeyboardInterop(window);
                    window.Show();

                    window.Closed += (sender, e) => {
                        SentryCrashReportingHelper.SentryCrashReporting.AddBreadCrumb("CloseBrowser EventHandler called", "SelfService", SentryCrashReportingHelper.SentryCrashReporting.BreadcrumbLevel.Info);
                        window.webBrowser.CloseBrowser();
                    };
                    Tracer.Web.Trace($"Invoking ctxs_openWindow_complete callback to webUI with callbackID : {callbackId}");
                    // The handle is read after Show because the native window handle exists only
                    // once the window has been shown.
                    InvokeScript("ctxs_openWindow_complete", callbackId, new WindowInteropHelper(window).Handle.ToString());
                }
                catch (Exception ex)
                {
                    // If anything fails, no completion callback is sent; only the raw JSParams and
                    // the error message are logged.
                    Tracer.Web.Trace("Exception in openWindow call by webUIjson param received : " + JSParams?.ToString() + " ; exception : " + ex.Message);
                }
            });
        }

        public static void InvokeScript(string name, params object[] args)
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
                     // The name is matched case-insensitively, and the flag is cleared only once;
                     // every failure is still logged below.
                     if (string.Equals(name, "ctxs_async_refresh", StringComparison.OrdinalIgnoreCase) && refreshing)
                     {
                         Tracer.Web.Trace("Resetting refresh because refresh call failed!!!");
                         refreshing = false;
                     }
                     Tracer.Web.Error(ex, "Error calling web script Script Name: {0}", name);
                 }
             });
        }
    }


    /// <summary>
    /// JSON target for the window size; a field missing from the JSON stays 0.
    /// </summary>
    class WindowSize
    {
        public int height;
        public int width;
    }
}
