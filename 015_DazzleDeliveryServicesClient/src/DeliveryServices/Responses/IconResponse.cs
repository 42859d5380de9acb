/*
 * Exposes the body of a successful icon request as raw IconBytes; on failure it only logs, leaving
 * IconBytes null.
 */
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using Dazzle.Logger;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    public class IconResponse : AbstractProcessedResponse
    {
        public byte[] IconBytes { get; private set; }

        public IconResponse(DSWebResponse response) 
            : base(response)
        {
        }

        protected override void ProcessSuccessResponse()
        {
            // The bytes are stored as received, with no check of the content type.
            IconBytes = Response.Content;
        }

        protected override void ProcessFailureResponse()
        {
            Tracer.DServices.Error("Icon request failed with HTTP code {0} from service at {1}", Response.Status, Response.RequestUri);
        }
    }
}
