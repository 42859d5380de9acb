using System;
using Dazzle.DeliveryServicesClient.DeliveryServices.Requests;

namespace Dazzle.DeliveryServicesClient.DeliveryServices
{
    public class PingRequest : ResourceEnumerationRequest
    {
        public PingRequest(Uri uri)
            : base(uri)
        {
            // Test requests get a 10 second limit rather than the base request's timeout.
            Timeout = TimeSpan.FromSeconds(10); // shorter timeout for test requests that are still really read requests
        }
    }
}
