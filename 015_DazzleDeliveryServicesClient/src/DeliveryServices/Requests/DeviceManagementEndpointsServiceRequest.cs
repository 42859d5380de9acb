/*
 * GET request for the device-management endpoints service. Its Accept header reuses the
 * push-events response type, the same one PushEventsEndpointsServiceRequest asks for, and its
 * ToString names the service.
 */
namespace Dazzle.DeliveryServicesClient.DeliveryServices.Requests
{
    using DeliveryServicesClient.DeliveryServices.Requests;
    using System;

    public class DeviceManagementEndpointsServiceRequest : DSWebRequest
    {
        #region Constructors (1) 

        public DeviceManagementEndpointsServiceRequest(Uri DeviceManagementEndpointsServiceUri) : base(DeviceManagementEndpointsServiceUri)
        {
            Method = HttpMethod.GET;
            Accept = (AcceptHeaderValue)ContentType.PushEventsServiceResponse;
        }

        #endregion Constructors 

        #region Methods (1) 

        // Public Methods (1) 

        public override string ToString()
        {
            return string.Format("Get {0} uri ({1})", "DeviceManagementEndpointsService", Uri);
        }

        #endregion Methods 
    }
}
