/*
 * Adapts the WPF WebBrowser control to the program's browser interface. Navigation starts and
 * completions become LoadingStateChanged events. Address, visibility, navigation, focus, scripting
 * and disposal go to the control, several of them through its Dispatcher so that they can be
 * called from another thread. The cookie and title members do nothing or return empty results, and
 * the title and sign-in events are never raised here.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Dazzle.Browsers.CustomEventHandler;
using Dazzle.Logger;
using Cookie = Dazzle.BaseClassLibrary.Net.Cookie;
using static IENativeMethods;

namespace Dazzle.Browsers
{
    /// <summary>
    /// Legacy engine: the WPF WebBrowser (IE) control. It has no cookie store of its own and
    /// raises no title or sign-in events.
    /// </summary>
    public class IEBrowser : IGalretiaWebBrowser
    {
        private readonly WebBrowser ieWebView = new WebBrowser();

        public IEBrowser()
        {
            // Navigating raises true and LoadCompleted raises false, so listeners see a busy flag
            // around each page load.
            ieWebView.Navigating += (s, e) => LoadingStateChanged?.Invoke(this, new CtxLoadingStateChangedEventArgs(true));
            ieWebView.LoadCompleted += (s, e) => LoadingStateChanged?.Invoke(this, new CtxLoadingStateChangedEventArgs(false));
        }

        public UIElement GetUIElement => ieWebView;

        public Visibility _Visibility
        {
            get { return ieWebView.Visibility; }
            // Set through the Dispatcher, so another thread can show or hide the control; the
            // getter reads the control directly.
            set { ieWebView.Dispatcher.Invoke(() => ieWebView.Visibility = value); }
        }

        public string Address
        {
            get { return ieWebView.Source?.ToString(); }
            // Needs an absolute address; a relative or null string throws from the Uri
            // constructor.
            set { ieWebView.Source = new Uri(value); }
        }

        /// <summary>
        /// Null until a document has loaded, or when the current document does not implement
        /// ICustomDoc.
        /// </summary>
        public ICustomDoc Document => ieWebView.Document as ICustomDoc;

        public nint SspHandle { get; set; }

        public string ConfigUrl { get; set; }

        public bool RecordNavigationUrls { get; set; }

        public event EventHandler<CtxLoadingStateChangedEventArgs> LoadingStateChanged;
        public event EventHandler<OidcAuthCompletedEventArgs> OnOIDCAuthCompleteEvent;
        public event EventHandler<CtxDocumentTitleChangedEventArgs> OnTitleChangedEvent;

        public void LoadURL(string url)
        {
            // Dispatcher.Invoke waits until the UI thread has started the navigation.
            ieWebView.Dispatcher.Invoke(() => ieWebView.Navigate(url));
        }

        public void Refresh()
        {
            ieWebView.Refresh();
        }

        public void GoBack()
        {
            if (ieWebView.CanGoBack)
            {
                ieWebView.GoBack();
            }
        }

        public void GoForward()
        {
            if (ieWebView.CanGoForward)
            {
                ieWebView.GoForward();
            }
        }

        public void Focus()
        {
            ieWebView.Dispatcher.Invoke(() => ieWebView.Focus());
        }

        public void CloseBrowser()
        {
            ieWebView.Dispatcher.Invoke(() => ieWebView.Dispose());
        }

        public double Height()
        {
            return ieWebView.ActualHeight;
        }

        public double Width()
        {
            return ieWebView.ActualWidth;
        }

        public void InvokeScript(string name, params object[] args)
        {
            try
            {
                // Invoke blocks until the script call returns. The script's result is dropped, and
                // errors are only traced.
                ieWebView.Dispatcher.Invoke(() => ieWebView.InvokeScript(name, args));
            }
            catch (Exception e)
            {
                Tracer.Browsers.Trace("IEInvokeScript Exception " + e.Message);
            }
        }

        public void InvokeScriptAsync(string name, params object[] args)
        {
            // BeginInvoke queues the call and returns at once; errors are still traced by
            // InvokeScript on the UI thread.
            ieWebView.Dispatcher.BeginInvoke(new Action(() => InvokeScript(name, args)));
        }

        public void SetJavaScriptObjectRepository(object jsObjRepo, string bindingparam = "external", Boolean needsAsyncBinding = false)
        {
            // The binding name and async flag are ignored; the object becomes the page's
            // window.external.
            ieWebView.ObjectForScripting = jsObjRepo;
        }

        public object GetJavaScriptObjectRepository()
        {
            return ieWebView.ObjectForScripting;
        }

        public void LoadedEvent(RoutedEventHandler eventHandler)
        {
            ieWebView.Loaded += eventHandler;
        }

        public void Navigated(NavigatedEventHandler eventHandler)
        {
            ieWebView.Navigated += eventHandler;
        }

        /// <summary>
        /// This engine raises no title events, so the handler is not attached.
        /// </summary>
        public void TitleChanged(EventHandler<DependencyPropertyChangedEventArgs> eventHandler)
        {
        }

        public void DeleteCookies()
        {
        }

        public List<Cookie> GetCookies(string uri)
        {
            return new List<Cookie>();
        }

        public void SetCookies(List<Cookie> cookies)
        {
        }

        public SHDocVw.WebBrowser GetActiveXHandle()
        {
            // Reads the control's non-public ActiveXInstance property by reflection to reach the
            // underlying COM browser; the as cast yields null when the value is of another type.
            return typeof(WebBrowser).GetProperty("ActiveXInstance", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(ieWebView) as SHDocVw.WebBrowser;
        }
    }
}
