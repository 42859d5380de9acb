using System.Linq;
using Dazzle.Launcher.WorkspaceBrowser;
using Dazzle.Model;
using Dazzle.Logger;
using Newtonsoft.Json;

namespace Dazzle.BrowserLauncher
{
    /// <summary>
    /// Status codes returned from a launch to the caller.
    /// </summary>
    public enum LaunchStatus
    {
        /// <summary>
        /// No values are given, so these run 0 to 3 in order; reordering changes what callers
        /// receive.
        /// </summary>
        LaunchedWithEnterpriseBrowser,
        LaunchedWithDefaultSystemBrowser,
        LaunchedWithAlreadyRunningEnterpriseBrowser,
        Failure
    }

}
