using System;

namespace Dazzle.Browsers.CustomEventHandler
{
    /// <summary>
    /// Raised when a view starts or stops loading a page.
    /// </summary>
    public class CtxLoadingStateChangedEventArgs : EventArgs
    {
        public CtxLoadingStateChangedEventArgs(bool isLoading)
        {
            IsLoading = isLoading;
        }

        public bool IsLoading { get; }
    }

    /// <summary>
    /// Carries the new title of the page in a view.
    /// </summary>
    public class CtxDocumentTitleChangedEventArgs : EventArgs
    {
        public CtxDocumentTitleChangedEventArgs(string newValue)
        {
            NewValue = newValue;
        }

        public string NewValue { get; }
    }

    /// <summary>
    /// Carries the redirect address that ends an OIDC sign-in.
    /// </summary>
    public class OidcAuthCompletedEventArgs : EventArgs
    {
        public OidcAuthCompletedEventArgs(string url, bool cancel)
        {
            Url = url;
            Cancel = cancel;
        }

        public string Url { get; }

        public bool Cancel { get; set; }
    }
}
