/*
 * GET for the push-events endpoints service that asks for the push-events response type, with no
 * extra headers or body; DeviceManagementEndpointsServiceRequest asks for the same type.
 */
namespace Dazzle.DeliveryServicesClient.DeliveryServices.Requests
{
    using DeliveryServicesClient.DeliveryServices.Requests;
    using System;

    public class PushEventsEndpointsServiceRequest : DSWebRequest
    {
        #region Constructors (1) 

        public PushEventsEndpointsServiceRequest(Uri PushEventsEndpointsServiceUri) : base(PushEventsEndpointsServiceUri)
        {
            Method = HttpMethod.GET;
            Accept = (AcceptHeaderValue)ContentType.PushEventsServiceResponse;
        }

        #endregion Constructors 

        #region Methods (1) 

        // Public Methods (1) 

        public override string ToString()
        {
            return string.Format("Get {0} uri ({1})", "PushEventsEndpointsService", Uri);
        }

        #endregion Methods 
    }
}
