/*
 * Hosts a browser control in a caller-sized window that previews or pops up pages, and titles the
 * window from the loaded page or the preview resource when the page has none. The constructor gets
 * a browser for the given environment from a factory, adds its element to the grid and wires title
 * updates. Pages load through webbrowser_navigate, and OnBeforeNavigateHandler decides on each
 * navigation whether to show this window or hand the URL to an external process and close.
 */
using AccountConfig;
using mshtml;
using System;
using System.Windows;
using System.Windows.Controls;
using Dazzle.AppMonitor.WpfUi;
using Dazzle.Browsers;
using Dazzle.Logger;
using Browsers;

namespace Dazzle.AppMonitor.WpfUi.Web
{
    /// <summary>
    /// Interaction logic for WebViewWindow.xaml
    /// </summary>
    public partial class WebViewWindow : Window
    {
        private GALRETIABrowserFactory browserFactory;
        private bool popupAllowed;
        public IGalretiaWebBrowser webBrowser;

        public WebViewWindow(IBrowserEnvironment browserEnvironment, int dwHeight, int dwWidth)
        {
            InitializeComponent();
            Height = dwHeight;
            Width = dwWidth;
            browserFactory = new GALRETIABrowserFactory();
            webBrowser = browserFactory.GetBrowser(browserEnvironment, "popUpView", (BrowserOptions)null);
            BrowserGrid.Children.Add(webBrowser.GetUIElement);
            Title = AMResource.Title_Preview;

            webBrowser.OnTitleChangedEvent += OnTitleChangedEventArgs;
            SetWindowTitleWhenAvailable();
        }

        private void OnTitleChangedEventArgs(object sender, Dazzle.Browsers.CustomEventHandler.CtxDocumentTitleChangedEventArgs e)
        {
            string _tnfoTitle = e.NewValue.ToString();
            Title = (string.IsNullOrWhiteSpace(_tnfoTitle)) ? AMResource.Title_Preview : _tnfoTitle;
        }

        private void SetWindowTitleWhenAvailable()
        {
            // This is an exact type check, so a subclass of IEBrowser takes the TitleChanged
            // branch; the IE path instead reads the title from the MSHTML document after each
            // navigation.
            if (webBrowser.GetType() == typeof(IEBrowser))
            {
                webBrowser.Navigated((s, e) =>
                {
                    // Document is cast to the MSHTML interface, and a null document falls back to
                    // the preview title.
                    var doc = (IHTMLDocument2)(object)webBrowser.Document;
                    Title = (doc != null) ? doc.title : AMResource.Title_Preview;
                });
            }
            else
            {
                webBrowser.TitleChanged((s,e)=>
                {
                    string _tnfoTitle = e.NewValue.ToString();
                    Title = (string.IsNullOrWhiteSpace(_tnfoTitle)) ? AMResource.Title_Preview : _tnfoTitle;
                });
            }
        }

        public void WindowClosing(bool IsChildWindow, ref bool Cancel)
        {
            // Cancel is cleared and the window is closed whatever value IsChildWindow has.
            Cancel = false;
            Close();
        }

        public void webbrowser_navigate(string url)
        {
            if (!string.IsNullOrEmpty(url))
            {
                webBrowser.LoadURL(url);
            }
        }

        public void OnBeforeNavigateHandler(object pDisp, ref object URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers, ref bool Cancel)
        {
            // The URL is used exactly as given, so checks see the same text that is
            // later opened outside the app.
            string targetURL = URL.ToString();
            // Blank pages pass through without showing the window or changing popupAllowed.
            if (targetURL == "about:blank")
            {
                Cancel = false;
                return;
            }
            else
            {
                // Once an allowed URL, or any request with POST data, is accepted, popupAllowed
                // stays true, so a later URL that UrlHelper would reject is still let through.
                if (popupAllowed || PostData != null || UrlHelper.IsUrlAllowedForPopUp(targetURL))
                {
                    popupAllowed = true;
                    Cancel = false;
                    Show();
                }
                else
                {
                    // A rejected URL is handed to an external process; a failure is only traced,
                    // and the in-app navigation is cancelled either way.
                    if (!UrlHelper.OpenUrlUsingProcessStart(targetURL))
                    {
                        Tracer.Web.Trace("OnBeforeNavigateHandler:Blocking URL from opening as it is either invalid or unsafe.");
                    }

                    Cancel = true;
                    Close();
                }
            }

        }
    }

}
