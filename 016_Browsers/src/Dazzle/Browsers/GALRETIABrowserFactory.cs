using Browsers;

namespace Dazzle.Browsers
{
	/// <summary>
	/// Builds browsers and environments that match the configured webview type. GetBrowser passes
	/// options, environment and name only to EdgeBrowser; the IE path ignores them.
	/// </summary>
	public class GALRETIABrowserFactory : ICTXBrowserFactory
	{
		public IGalretiaWebBrowser GetBrowser(IBrowserEnvironment environment, string name, BrowserOptions options = null)
		{
			GALRETIABrowserInstance browserInstance = new GALRETIABrowserInstance();
			if(browserInstance.GetWebViewType() == WebviewType.Edge)
				return new EdgeBrowser(options, environment, name);
			
			return new IEBrowser();
		}

		public IBrowserEnvironment GetBrowserEnvironment()
		{
			// return whether factory gives Edge environment or IE environment.
			GALRETIABrowserInstance browserInstance = new GALRETIABrowserInstance();
			// The config is read on each comparison, so null is returned only if the setting
			// changes between the two reads.
			if (browserInstance.GetWebViewType() == WebviewType.Edge)
				return new EdgeBrowserEnvironment();
			else if(browserInstance.GetWebViewType() == WebviewType.IE)
				return new IEBrowserEnvironment();

			return null;
		}
	}
}
