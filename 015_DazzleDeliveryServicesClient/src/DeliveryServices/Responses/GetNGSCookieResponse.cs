/*
 * Reads the NGS cookie from the headers of a successful reply. ngsCookie stays null when the
 * status is not 200 OK or no cookie is found in the headers, and both cases are only traced.
 * Failed replies are logged as errors with their status and request URI.
 */
using System.Collections.Generic;
using System.Linq;
using Dazzle.BaseClassLibrary.Utility;
using Dazzle.Logger;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    public class GetNGSCookieResponse : AbstractProcessedResponse
    {
        public string ngsCookie { get; private set; }

        public GetNGSCookieResponse(DSWebResponse response) : base(response) { }

        protected override void ProcessSuccessResponse()
        {
            // Only 200 OK is read here; any other status that reaches success processing leaves
            // ngsCookie null.
            if(this.Response.Status == System.Net.HttpStatusCode.OK)
            {
                IEnumerable<string> headers = this.Response.GetAllHeaders();
                ngsCookie = CookieHandler.ExtractNgsCookie(headers);
                if(ngsCookie == null)
                {
                    Tracer.Launch.Trace("StandAloneBrowser : Response for NGS Cookie request ok, but header response doesn't have cookie");
                    return;
                }
            }
            else
            {
                Tracer.Launch.Trace("StandAloneBrowser : Failed to get ngs cookie with statuc code {0}", this.Response.Status);
            }
        }

        protected override void ProcessFailureResponse()
        {
            Tracer.DServices.Error("NGS Cookie request for standalone browser launch failed with HTTP code {0} from service at {1}", this.Response.Status, this.Response.RequestUri);
        }
    }
}
