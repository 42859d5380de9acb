using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using System;

namespace Dazzle.DeliveryServicesClient.DeliveryServices
{
    /// <summary>
    /// this interface is declared to aid in testability. 
    /// this interface implementation worker class takes the pushevents well-known endpoing, fetch it at runtime, 
    /// and takes out the actual (customerid, instanceid)-specific endpoint for the currently logged in user to make a web request. 
    /// </summary>
    public interface IIWSDiscoveryAndDeviceManagement
    {
        // call to base push event endpoind (i.e. without the customer name or instance id) - 
        // response will have an entry corresponding to the current user.
        PushEventsEndpointsServiceResponse GetPushEventsEndpoints(bool allowCredUi, string displayName, Uri PushEventsEndpointService);

        // call to base device management endpoind (i.e. without the customer name or instance id) - 
        // response will have an entry corresponding to the current user.
        DeviceManagementEndpointsServiceResponse GetDeviceManagementEndpoints(bool allowCredUi, string displayName, Uri DeviceManagementEndpointsService);

        /// <summary>
        /// Sends requestBody to the device management URL for the endpoint that customerId,
        /// instanceId and userId identify.
        /// </summary>
        IDeviceManagementResponse IWSManageDevice(bool allowCredUi, Uri DeviceManagementUrl, string customerId, string instanceId, string userId, string requestBody);

        /// <summary>
        /// Deregisters the application named by applicationIdentifier and id for the endpoint that
        /// customerId, instanceId and userId identify.
        /// </summary>
        IApplicationDeregistrationResponse IWSDeregisterApplication(bool allowCredUi, Uri ApplicationDeregistrationUrl, string customerId, string instanceId, string userId, string applicationIdentifier, string id);
    }
}
