/*
 * Turns a configured store URL into a full store discovery URL and can check it by pinging the
 * server. TryCreateFullStoreUrl accepts only absolute http or https URLs. It fills in a default
 * store path when none is given and rewrites known service endings to "/discovery". The three
 * public methods share that step: one only checks the format, one returns the normalized string,
 * and one also pings and translates the ping status into a ValidateURLStatus.
 */
using System;
using System.Linq;
using Dazzle.BaseClassLibrary;
using Dazzle.DeliveryServicesClient.DeliveryServices;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using Dazzle.Logger;
using Dazzle.Model;

namespace Dazzle.DeliveryServicesClient
{
    public class ResourcesServiceUrlHelper : IResourcesServiceUrlHelper
    {
        private readonly IPingable _pingableService;

        public ResourcesServiceUrlHelper(IPingable pingableService)
        {
            _pingableService = pingableService;
        }

        public bool IsFormatValid(string stringUrl)
        {
            Uri fullStoreUri;
            return TryCreateFullStoreUrl(stringUrl, out fullStoreUri);
        }

        public string NormalizeUrl(string configUrl)
        {
            Uri fullUrl;
            if (!TryCreateFullStoreUrl(configUrl, out fullUrl))
            {
                return null;
            }
            return fullUrl.ToString();
        }

        /// <summary>
        /// For an invalid input, actualUrl gets the input unchanged. Otherwise it gets the
        /// normalized URL, even when the ping fails.
        /// </summary>
        public ValidateURLStatus ValidateUrlWithServerPing(string configUrl, out string actualUrl)
        {
            Uri fullStoreUrl;
            if (!TryCreateFullStoreUrl(configUrl, out fullStoreUrl))
            {
                actualUrl = configUrl;
                return ValidateURLStatus.InvalidURL;
            }
            var pingResult = TryPingServer(fullStoreUrl);
            actualUrl = fullStoreUrl.ToString();
            return TranslatePingResult(pingResult);
        }

        /// <summary>
        /// Pairs of old ending and new ending, at even and odd indexes, so the array must keep an
        /// even length. The first pair that matches wins. The empty ending matches every path, so
        /// it must stay last as the catch-all that appends "/discovery". The "/discovery" to
        /// "/discovery" pair keeps an existing discovery path from getting a second suffix.
        /// </summary>
        private static readonly string[] RewriteEndings = {
                                                           "/resources/v1",
                                                           "/discovery",
                                                           "/resources",
                                                           "/discovery",
                                                           "/resources/v2",
                                                           "/discovery",
                                                           "/resourceswithautoprovision",
                                                           "/discovery",
                                                           "/resourceswithautoprovision/v2",
                                                           "/discovery",
                                                           "/discovery",
                                                           "/discovery",
                                                           "/discovery/v1",
                                                           "/discovery",
                                                           "",
                                                           "/discovery"
                                                       };

        /// <summary>
        /// Compares schemes ignoring case, so "HTTPS" matches "https".
        /// </summary>
        private static bool IsSchemeAny(Uri uri, params string[] schemes)
        {
            return schemes.Any(scheme => scheme.Equals(uri.Scheme, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// ProblemReporter.CallComplete runs on both paths. Any exception from Ping is noted as an
        /// error and reported as GeneralError.
        /// </summary>
        private ResponseStatus TryPingServer(Uri fullUrlToTest)
        {
            using (Tracer.DServices.Block(TraceKind.Verbose, "Pinging " + fullUrlToTest))
            {
                try
                {
                    IPingResponse response = _pingableService.Ping(fullUrlToTest);
                    Tracer.DServices.Trace("Ping result = " + response.Status);
                    ProblemReporter.CallComplete();
                    return response.Status;
                }
                catch
                {
                    ProblemReporter.NoteError();
                    ProblemReporter.CallComplete();
                    return ResponseStatus.GeneralError;
                }
            }
        }

        /// <summary>
        /// Success maps to VerificationSuccessful and CertificateError to WarnOnSSLError. Every
        /// other status maps to CantVerifyURL.
        /// </summary>
        private static ValidateURLStatus TranslatePingResult(ResponseStatus pingResult)
        {
            if (pingResult == ResponseStatus.Success)
                return ValidateURLStatus.VerificationSuccessful;
            if (pingResult == ResponseStatus.CertificateError)
                return ValidateURLStatus.WarnOnSSLError;

            return ValidateURLStatus.CantVerifyURL;
        }

        /// <summary>
        /// Relative URLs and schemes other than http and https, such as ftp, return false with a
        /// null out value.
        /// </summary>
        private static bool TryCreateFullStoreUrl(string url, out Uri fullStoreUri)
        {
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                fullStoreUri = null;
                return false;
            }
            if (!IsSchemeAny(uri, "http", "https"))
            {
                fullStoreUri = null;
                return false;
            }
            fullStoreUri = AddDefaultStoreAndResoucesPathIfMissing(uri);
            return true;
        }

        private static Uri AddDefaultStoreAndResoucesPathIfMissing(Uri uri)
        {
            string localPath;
            if (string.IsNullOrEmpty(uri.AbsolutePath) || uri.AbsolutePath.Equals("/"))
            {
                localPath = string.Empty;
            }
            else
            {
                localPath = uri.AbsolutePath;
            }
            if (string.IsNullOrEmpty(localPath))
            {
                localPath = "/Obrotro/Store";
            }
            // A single trailing slash is dropped so the endings can match, e.g.
            // "/Obrotro/Store/resources/v1/" becomes "/Obrotro/Store/resources/v1" and then
            // "/Obrotro/Store/discovery".
            if (localPath[localPath.Length - 1] == '/')
            {
                // Only one trailing slash is removed, so a path ending in "//" keeps one.
                localPath = localPath.Substring(0, localPath.Length - 1);
            }

            for (int i = 0; i < RewriteEndings.Length; i += 2)
            {
                string oldEnding = RewriteEndings[i];
                string newEnding = RewriteEndings[i + 1];
                // The match ignores case, so "/Resources/V1" is rewritten too.
                if (localPath.EndsWith(oldEnding, StringComparison.OrdinalIgnoreCase))
                {
                    localPath = localPath.Substring(0, localPath.Length - oldEnding.Length) + newEnding;
                    break;
                }
            }
            // localPath starts with "/", so it replaces the whole path of the base URI while the
            // scheme, host and port are kept. The input's query and fragment are not carried over.
            return new Uri(uri, localPath);
        }
    }
}
