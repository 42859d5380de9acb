/*
 * Collects every Set-Cookie header value of a successful reply into Cookies. If reading them
 * throws, Cookies is set to null and Status to GeneralError. A failed request is only logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    using Dazzle.Logger;

	public class GetCookiesResponse : AbstractProcessedResponse
    {
        /// <summary>
        /// Null unless the headers of a successful reply were read; otherwise holds one entry per
        /// Set-Cookie value.
        /// </summary>
        public IList<string> Cookies { get; private set; }

        public GetCookiesResponse(DSWebResponse response)
            : base(response)
        { }

        protected override void ProcessSuccessResponse()
        {
            try
            {
                Cookies = new List<string>(Response.GetHeaders(HttpResponseHeader.SetCookie));
            }
            catch (Exception ex)
            {
                Tracer.DServices.Error(ex, "Failed to get Cookies from service {0}", Response.RequestUri);
                SetFailureStatus();
                Status = ResponseStatus.GeneralError;
            }
        }

        protected override void ProcessFailureResponse()
        {
            Tracer.DServices.Error("GetCookies request failed with HTTP code {0} from service at {1}", Response.Status, Response.RequestUri);
        }

        private void SetFailureStatus()
        {
            Cookies = null;
        }
	}
}
