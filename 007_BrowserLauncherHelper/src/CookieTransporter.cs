/*
 * Copies cookies in both directions between a per-domain map and the authentication web view it
 * wraps. GetWebViewCookies asks the view for each requested domain and keeps only domains that
 * returned cookies, while SetWebViewCookies pushes every list back without using the domain keys.
 * With no view set, both log an error: the getter returns null and the setter changes nothing.
 */
using System;
using System.Collections.Generic;

using Dazzle.Browsers;
using Dazzle.Logger;

namespace BrowserLauncherHelper
{
	public class CookieTransporter : IIDPCookieTransporter
	{
		public IGalretiaWebBrowser AuthWebView { get; set; }
		public CookieTransporter(IGalretiaWebBrowser webView)
		{
			AuthWebView = webView;
		}

		public void SetWebViewCookies(Dictionary<String, List<Dazzle.BaseClassLibrary.Net.Cookie>> idpCookiesMap)
		{
			if (null == AuthWebView)
			{
				Tracer.Launch.Error("GetWebViewCookies() WebView not set");
				return;
			}

			foreach (List<Dazzle.BaseClassLibrary.Net.Cookie> cookies in idpCookiesMap.Values)
			{
				AuthWebView.SetCookies(cookies);
			}
		}

		public Dictionary<String, List<Dazzle.BaseClassLibrary.Net.Cookie>> GetWebViewCookies(List<String> domains)
		{
			if (null == AuthWebView)
			{
				Tracer.Launch.Error("GetWebViewCookies() WebView not set");
				return null;
			}

			Dictionary<String, List<Dazzle.BaseClassLibrary.Net.Cookie>> idpCookiesMap =
				new Dictionary<String, List<Dazzle.BaseClassLibrary.Net.Cookie>>();
			foreach (String domain in domains)
			{
				List<Dazzle.BaseClassLibrary.Net.Cookie> dlCookies = AuthWebView.GetCookies(domain);
				if (dlCookies.Count > 0)
				{
					// Add throws if a domain appears twice in the list with cookies both times, so
					// callers should pass distinct domains.
					idpCookiesMap.Add(domain, dlCookies);
				}
			}
			return idpCookiesMap;
		}
	}
}
