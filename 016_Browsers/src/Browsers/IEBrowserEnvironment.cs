/*
 * Implements the browser environment interface with empty methods, so initialization, crashes and
 * failures cause no action, and this class never raises its events.
 */
using Dazzle;
using System;

namespace Browsers
{
    class IEBrowserEnvironment : IBrowserEnvironment
    {
        #region Public Methods 
        public void Dispose()
        {
        }

        public void Initialize()
        {
        }

        public void BrowserCrashed()
        {
        }

        public void BrowserInitializationFailed(string msg)
        {
        }
        #endregion

        #region Public Events
        public event EventHandler onBrowserRestartRequested;
        public event EventHandler onBrowserProcessExited;
        public event EventHandler<InitializationError> onBrowserInitializationFailed;
        #endregion
    }
}
