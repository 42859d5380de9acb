using System;
using System.Diagnostics;
using Dazzle.BaseClassLibrary.Utility;
using Dazzle.Logger;

namespace Dazzle.Browsers
{
    /// <summary>
    /// Sorts addresses by scheme and opens the ones that leave the app.
    /// </summary>
    public static class UrlHelper
    {
        /// <summary>
        /// Scheme of the endpoint-analysis requests the store page sends; the registered
        /// endpoint-analysis client handles them.
        /// </summary>
        public const string EPAScheme = "obrotroepa";

        public enum SchemeReturnValues
        {
            SCHEME_INVALID,
            SCHEME_HTTP,
            SCHEME_WHITELISTED_EPA,
            SCHEME_NOT_WHITELISTED
        }

        public static SchemeReturnValues ValidateUrlScheme(string url)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
            {
                return SchemeReturnValues.SCHEME_INVALID;
            }
            if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
            {
                return SchemeReturnValues.SCHEME_HTTP;
            }
            return string.Equals(uri.Scheme, EPAScheme, StringComparison.OrdinalIgnoreCase) ? SchemeReturnValues.SCHEME_WHITELISTED_EPA : SchemeReturnValues.SCHEME_NOT_WHITELISTED;
        }

        /// <summary>
        /// Whether a page may navigate to an address of this scheme: web addresses and
        /// endpoint-analysis requests.
        /// </summary>
        public static bool IsUrlAllowedForNavigation(SchemeReturnValues scheme)
        {
            return scheme == SchemeReturnValues.SCHEME_HTTP || scheme == SchemeReturnValues.SCHEME_WHITELISTED_EPA;
        }

        /// <summary>
        /// Whether a pop-up window may open this address: web addresses only.
        /// </summary>
        public static bool IsUrlAllowedForPopUp(string url)
        {
            return ValidateUrlScheme(url) == SchemeReturnValues.SCHEME_HTTP;
        }

        /// <summary>
        /// Opens an http or https address in the system browser; false for any other address.
        /// </summary>
        public static bool OpenUrlUsingProcessStart(string url)
        {
            return ValidateUrlScheme(url) == SchemeReturnValues.SCHEME_HTTP && StartShell(url);
        }

        /// <summary>
        /// Hands an endpoint-analysis request to the client registered for its scheme.
        /// </summary>
        public static void ProcessEPARequest(string url, nint sspHandle, string configUrl)
        {
            Tracer.Browsers.Trace("EPA request {0} for store {1}, window {2}", UrlHandler.GetUrlForLogs(url), configUrl, sspHandle);
            StartShell(url);
        }

        private static bool StartShell(string url)
        {
            try
            {
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
                return true;
            }
            catch (Exception ex)
            {
                Tracer.Browsers.Error(ex, "Could not open url");
                return false;
            }
        }
    }
}
