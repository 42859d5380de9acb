/*
 * Per-browser settings the factory hands to EdgeBrowser; every field defaults to null or false.
 */
using System.Collections.Generic;

namespace Dazzle.Browsers
{
	public class BrowserOptions
	{
		public Dictionary<string,string> CookiesForAllUrls = null;
		public Dictionary<string,string> additionalHeaders = null;
		public IcaFileDownloadCallback icaFileDownloadCallback = null;
		public bool allowWebResourceFilter = false;
		public bool openInSystemBrowser = false;
	}
}
