/*
 * Static entry point that builds a WorkspaceBrowserManager around the given message handler. The
 * manager's constructor loads the registry configuration, so every call reads it again, and the
 * factory itself keeps no instance.
 */
using Dazzle.Model;
using Dazzle.Logger;
using Dazzle.BrowserLauncher;
using Dazzle.Launcher.WorkspaceBrowser;
using BrowserLauncher.WorkspaceBrowser;

namespace Dazzle.Launcher.WorkspaceBrowser
{
    /// <summary>
    /// Creates browsers based on a factory pattern.
    /// </summary>
    public class BrowserManagerFactory
    {
        /// <summary>
        /// Creates an instance of browser, and returns the instance.
        /// </summary>
        /// <returns></returns>
        public static WorkspaceBrowserManager CreateInstance(IBrowserMessageHandler browserMessageHandler)
        {
            return new WorkspaceBrowserManager(browserMessageHandler);
        }
    }
}
