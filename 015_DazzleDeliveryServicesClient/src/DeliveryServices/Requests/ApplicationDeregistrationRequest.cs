/*
 * Builds a JSON DELETE request that deregisters an application. The constructor sets the customer,
 * instance and user ID headers, then rewrites the URL path with the given id and application
 * identifier.
 */
namespace Dazzle.DeliveryServicesClient.DeliveryServices.Requests
{
    using System;

    internal class ApplicationDeregistrationRequest : DSWebRequest
    {
        public ApplicationDeregistrationRequest(Uri ApplicationDeregistrationUrl,
                                 string customerId,
                                 string InstanceId,
                                 string UserId,
                                 string applicationIdentifier,
                                 string id) : base(ApplicationDeregistrationUrl)
        {
            Accept = (AcceptHeaderValue)ContentType.Json;
            ContentType = ContentType.Json;
            Headers.Add("Obrotro-CustomerId", customerId);
            Headers.Add("Obrotro-InstanceId", InstanceId);
            Headers.Add("Obrotro-UserId", UserId);
            Method = HttpMethod.DELETE;

            // AbsolutePath holds braces percent-encoded, so the template segments appear as
            // %7Bid%7D and %7BapplicationIdentifier%7D; with id 42, /apps/%7Bid%7D becomes
            // /apps/42.
            var url = Interpolate(ApplicationDeregistrationUrl.AbsolutePath, id, applicationIdentifier);

            // Resolving the rewritten absolute path against the original URL keeps its scheme,
            // host and port but drops its query string.
            Uri = new Uri(ApplicationDeregistrationUrl, url);
        }

        private string Interpolate(string absolutePath, string id, string applicationIdentifier)
        {
            // A null id or identifier replaces its placeholder with an empty string, leaving an
            // empty path segment.
            return absolutePath
                .Replace("%7Bid%7D", id ?? "")
                .Replace("%7BapplicationIdentifier%7D", applicationIdentifier ?? "");
        }

        public override string ToString()
        {
            return string.Format("IWS Deregister Application uri {0}", Uri);
        }
    }
}
