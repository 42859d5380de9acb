using Dazzle.Browsers;

namespace Dazzle.AppMonitor.CLSync
{
    public partial class CLSyncController
    {
        /// <summary>
        /// The hidden browser view that runs the lease sync engine's page.
        /// </summary>
        private IGalretiaWebBrowser clSyncWebView;
    }
}
