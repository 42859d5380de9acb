/*
 * Contract for reading cookies out of a settable web view grouped by domain, and for writing such
 * a grouped map back into it.
 */
using System;
using System.Collections.Generic;

using Dazzle.Browsers;
using Dazzle.BaseClassLibrary.Net;

namespace BrowserLauncherHelper
{
	public interface IIDPCookieTransporter
	{
		IGalretiaWebBrowser AuthWebView { get; set; }
		Dictionary<String, List<Cookie>> GetWebViewCookies(List<String> domains);
		void SetWebViewCookies(Dictionary<String, List<Cookie>> idpCookiesMap);
	}
}
