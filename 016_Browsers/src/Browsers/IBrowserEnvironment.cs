using System;

namespace Browsers
{
    /// <summary>
    /// The engine environment the browser views of one window share.
    /// </summary>
    public interface IBrowserEnvironment
    {
        void Initialize();

        void Dispose();

        void BrowserCrashed();

        void BrowserInitializationFailed(string msg);

        event EventHandler onBrowserRestartRequested;
        event EventHandler onBrowserProcessExited;
        event EventHandler<InitializationError> onBrowserInitializationFailed;
    }

    public enum WebviewType
    {
        Edge,
        IE
    }
}
