using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Navigation;
using Browsers;
using Dazzle.Browsers.CustomEventHandler;
using Cookie = Dazzle.BaseClassLibrary.Net.Cookie;
using static IENativeMethods;

namespace Dazzle.Browsers
{
    /// <summary>
    /// One browser view (Edge WebView2 or legacy IE) as the host, the sign-in library and the web
    /// modules see it.
    /// </summary>
    public interface IGalretiaWebBrowser
    {
        UIElement GetUIElement { get; }
        Visibility _Visibility { get; set; }
        string Address { get; set; }
        ICustomDoc Document { get; }
        nint SspHandle { get; set; }
        string ConfigUrl { get; set; }
        bool RecordNavigationUrls { get; set; }

        event EventHandler<CtxLoadingStateChangedEventArgs> LoadingStateChanged;
        event EventHandler<OidcAuthCompletedEventArgs> OnOIDCAuthCompleteEvent;
        event EventHandler<CtxDocumentTitleChangedEventArgs> OnTitleChangedEvent;

        void LoadURL(string url);
        void Refresh();
        void GoBack();
        void GoForward();
        void Focus();
        void CloseBrowser();
        double Height();
        double Width();
        void InvokeScript(string name, params object[] args);
        void InvokeScriptAsync(string name, params object[] args);
        void SetJavaScriptObjectRepository(object jsObjRepo, string bindingparam = "external", Boolean needsAsyncBinding = false);
        object GetJavaScriptObjectRepository();
        void LoadedEvent(RoutedEventHandler eventHandler);
        void Navigated(NavigatedEventHandler eventHandler);
        void TitleChanged(EventHandler<DependencyPropertyChangedEventArgs> eventHandler);
        void DeleteCookies();
        List<Cookie> GetCookies(string uri);
        void SetCookies(List<Cookie> cookies);
        SHDocVw.WebBrowser GetActiveXHandle();
    }

    /// <summary>
    /// Makes browser views and their shared environment.
    /// </summary>
    public interface ICTXBrowserFactory
    {
        IGalretiaWebBrowser GetBrowser(IBrowserEnvironment environment, string name, BrowserOptions options = null);

        IBrowserEnvironment GetBrowserEnvironment();
    }

    /// <summary>
    /// Calls functions of the page shown in a browser view.
    /// </summary>
    public interface ICallsToJavascript
    {
        void invokeScriptAsync(string name, params object[] args);

        void invokeScript(string name, params object[] args);
    }

    /// <summary>
    /// Receives the text of an intercepted .ica download and the address it came from.
    /// </summary>
    public delegate void IcaFileDownloadCallback(string content, string uri);
}
