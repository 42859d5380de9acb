using System;
using Browsers;
using Dazzle.BaseClassLibrary;
using Dazzle.Browsers;
using Dazzle.LaunchUtils;

namespace Dazzle.AppMonitor.WpfUi.CustomPortal
{
    /// <summary>
    /// Shows a custom portal store: one browser view in the host's custom-portal grid, on the
    /// portal's address. Launch files (.ica) the portal opens go to the session engine.
    /// </summary>
    public class CustomPortalController
    {
        public IGalretiaWebBrowser mainView { get; private set; }

        public CustomPortalController(IHostIndexControls host, string url, IBrowserEnvironment environment, BrowserOptions options)
        {
            // The view hands a launch file to the callback only while it filters web requests.
            options = options ?? new BrowserOptions();
            options.allowWebResourceFilter = true;
            options.icaFileDownloadCallback = options.icaFileDownloadCallback ?? ((content, uri) => LaunchIcaFile(content, url));
            mainView = new GALRETIABrowserFactory().GetBrowser(environment, "CustomPortalView", options);
            host.AddElementToGrid(mainView.GetUIElement, Grids.CustomPortalGrid);
            mainView.LoadURL(url);
        }

        private static void LaunchIcaFile(string content, string storeUrl)
        {
            IICALauncher launcher = ICALauncherFactory.GetICALauncher(ICALauncherFactory.ICALauncherType.IcaClientHandler);
            launcher.PrepareICA(new LauncherContext { Content = content, StoreURL = storeUrl, LaunchTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString() });
            launcher.Launch("CustomPortal", Guid.NewGuid().ToString());
        }
    }
}
