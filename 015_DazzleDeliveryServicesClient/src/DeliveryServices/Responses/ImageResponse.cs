/*
 * Wraps a successful image reply in a RawImage when its content type is acceptable, and otherwise
 * downgrades the already-set success status to GeneralError; failures are only logged.
 */
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using Dazzle.Logger;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    public class ImageResponse : AbstractProcessedResponse
    {
        public RawImage RawImage { get; private set; }

        public ImageResponse(DSWebResponse response) 
            : base(response)
        {
        }

        protected override void ProcessSuccessResponse()
        {
            if (RawImage.Accepts(Response.ContentType))
            {
                this.RawImage = new RawImage(Response.Content, Response.ContentType);
            }
            else
            {
                // Overwrites the Success or NoContent status set by the base, so RawImage stays
                // null and callers see an error.
                Status = ResponseStatus.GeneralError;
                Tracer.DServices.Error("Unacceptable image format \"{0}\" returned from service at {1}", Response.ContentType, Response.RequestUri);
            }
        }

        protected override void ProcessFailureResponse()
        {
            Tracer.DServices.Error("Image request failed with HTTP code {0} from service at {1}", Response.Status, Response.RequestUri);
        }
    }
}
