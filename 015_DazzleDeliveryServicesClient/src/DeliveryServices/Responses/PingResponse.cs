/*
 * Decides whether a ping reached the expected service by the rules in the summary, through the
 * IsSuccessfulResponse override, rather than by the status class. A ping failure whose status is
 * CredentialsError is reported as GeneralError.
 */
using System.Linq;
using System.Net;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    /// <summary>
    /// A ping succeeds on a 401 that carries a ObrotroAuth challenge, or on any reply whose
    /// Content-Type names a discovery type.
    /// </summary>
    public class PingResponse : AbstractProcessedResponse, IPingResponse
    {
        public PingResponse(DSWebResponse httpResponse) : base(httpResponse)
        {

        }

        protected override bool IsSuccessfulResponse()
        {
            // The auth test runs first and the Content-Type test is the fallback; e.g. a 200 with
            // a discovery Content-Type passes, while a 200 serving plain HTML fails.
            bool isValid = IsUnauthorized() && ContainsObrotroAuthHeader();
            if (!isValid)
                isValid = ContainsObrotroDiscoveryHeader();
            return isValid;
        }

        private bool ContainsObrotroDiscoveryHeader()
        {
            var headers = Response.GetHeaders(HttpResponseHeader.ContentType);
            // Any value that contains either discovery type as a substring counts, so extra
            // parameters such as a charset do not prevent a match.
            return headers != null && headers.Any(x => x.Contains(ContentType.Discovery.ToString()) || x.Contains(ContentType.OldDiscovery.ToString()));
        }

        private bool IsUnauthorized()
        {
            return Response.Status == HttpStatusCode.Unauthorized;
        }

        private bool ContainsObrotroAuthHeader()
        {
            var headers = Response.GetHeaders(HttpResponseHeader.WwwAuthenticate);
            return headers != null && headers.Any(x => x.Contains("ObrotroAuth"));
        }

        protected override void ProcessSuccessResponse()
        {
        }

        protected override void ProcessFailureResponse()
        {
            // A 401 that carries the ObrotroAuth challenge already counts as success, so a failed
            // ping is reported as a general error and not as a credentials problem.
            if (Status == ResponseStatus.CredentialsError)
                Status = ResponseStatus.GeneralError;
        }
    }
}
