/*
 * Keeps the raw body bytes of a successful call home request and logs a failed one with its status
 * and request URI.
 */
using Dazzle.Logger;
using System.Linq;
using System.Net;


namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    public class CallHomeResponse : AbstractProcessedResponse
    {
        public byte[] ResponseBytes { get; private set; }

        public CallHomeResponse(DSWebResponse response)
            : base(response)
        {

        }

        protected override void ProcessFailureResponse()
        {
            Tracer.ConnectionLeasing.Error("CallHomeResponse failed with HTTP code {0} from service at {1}", Response.Status, Response.RequestUri);
        }

        protected override void ProcessSuccessResponse()
        {
            // A 204 has no body, so ResponseBytes stays null for it.
            if (Response.Status != HttpStatusCode.NoContent)
            {
                ResponseBytes = Response.Content;
            }
            Tracer.ConnectionLeasing.Error("CallHome API Response Succeded");

        }
    }
}
