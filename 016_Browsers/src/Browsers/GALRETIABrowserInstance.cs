/*
 * Picks the webview kind from configuration: Edge when Edge Chromium is enabled, otherwise IE.
 */
using Dazzle;

namespace Browsers
{
    public class GALRETIABrowserInstance
    {
        public WebviewType GetWebViewType()
        {
            if (Dazzle.Config.EdgeChromiumEnabled)
            {
                return WebviewType.Edge;
            }
            return WebviewType.IE;
        }
    }
}
