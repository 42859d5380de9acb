/*
 * Sends lease-related requests through an authenticating web service and wraps each raw reply in a
 * typed response object. Both methods follow the same pattern: build a request from the endpoint
 * and the customer, instance and user identifiers. The request then goes to SendAndReceive with
 * the credential-UI flag, display name and store base URL.
 */
using System;
using Dazzle.DeliveryServicesClient.DeliveryServices.Requests;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using Dazzle.Logger;

namespace Dazzle.DeliveryServicesClient.DeliveryServices
{
    public class LeasingServiceClient : ILeasingServiceClient
    {
        private readonly IAuthenticatingDeliveryWebService webService;

        public LeasingServiceClient(IAuthenticatingDeliveryWebService webService)
        {
            this.webService = webService;
        }
        public CallHomeResponse GetCallHomeResponse(bool allowCredUi, string displayName, Uri CallHomeEndPoint, string jsonPayload, string customerId, string instanceId, string userId, string storeBaseUrl, bool isSilentLogin = false)
        {
            CallHomeRequest callHomeRequest = new CallHomeRequest(CallHomeEndPoint, jsonPayload, customerId, instanceId, userId);
            // Whatever SendAndReceive returns goes straight to the response constructor, so
            // interpreting a failed reply is left to CallHomeResponse.
            return new CallHomeResponse(this.webService.SendAndReceive(callHomeRequest, allowCredUi, displayName, storeBaseUrl));
        }

        public LeasePropertiesResponse GetLeasePropertiesResponse(bool allowCredUi, string displayName, Uri leasePropertiesUrl, string customerId, string instanceId, string userId, string storeBaseUrl)
        {
            var leasepropertiesRequest = new LeasePropertiesRequest(leasePropertiesUrl, customerId, instanceId, userId);
            return new LeasePropertiesResponse(this.webService.SendAndReceive(leasepropertiesRequest, allowCredUi, displayName, storeBaseUrl));
        }
    }
}
