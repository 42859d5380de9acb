/*
 * Wraps the record-launch reply. Success keeps the body bytes unless the status is 204 No Content,
 * which leaves ResponseBytes null, and traces the status. Failure logs the status and request URI.
 */
using Dazzle.BaseClassLibrary.Utility;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    public class RecordLaunchResponse : AbstractProcessedResponse
    {
        public byte[] ResponseBytes { get; private set; }

        public RecordLaunchResponse(DSWebResponse response)
            : base( response)
        {
        }

        protected override void ProcessFailureResponse()
        {
            Logger.Tracer.DServices.Error("RecordLaunchResponse failed with HTTP code {0} from service at {1}", Response.Status, Response.RequestUri);
        }

        protected override void ProcessSuccessResponse()
        {
            if (Response.Status != System.Net.HttpStatusCode.NoContent)
                ResponseBytes = Response.Content;
            Logger.Tracer.DServices.Trace("RecordLaunchUrl succeeded with response status code : {0}", Response.Status);
        }
    }
}
