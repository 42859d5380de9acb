using Browsers;
using Dazzle.BaseClassLibrary;
using Dazzle.Browsers;

namespace Dazzle.AppMonitor.WpfUi.CustomPortal
{
    /// <summary>
    /// Shows a custom portal store: one browser view in the host's custom-portal grid, on the
    /// portal's address.
    /// </summary>
    public class CustomPortalController
    {
        public IGalretiaWebBrowser mainView { get; private set; }

        public CustomPortalController(IHostIndexControls host, string url, IBrowserEnvironment environment, BrowserOptions options)
        {
            mainView = new GALRETIABrowserFactory().GetBrowser(environment, "CustomPortalView", options);
            host.AddElementToGrid(mainView.GetUIElement, Grids.CustomPortalGrid);
            mainView.LoadURL(url);
        }
    }
}
