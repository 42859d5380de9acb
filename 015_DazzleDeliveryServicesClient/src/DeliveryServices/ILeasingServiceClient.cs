/*
 * Contract for two leasing calls: a call-home request that carries a JSON payload, and a
 * lease-properties lookup; both take customer, instance and user ids plus a store base URL.
 */
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using System;

namespace Dazzle.DeliveryServicesClient.DeliveryServices
{
    public interface ILeasingServiceClient
    {
        /// <summary>
        /// Only this call offers isSilentLogin, which defaults to false when omitted.
        /// </summary>
        CallHomeResponse GetCallHomeResponse(bool allowCredUi, String displayName, Uri CallHomeEndPoint, string jsonPayload, 
            string customerId, string instanceId, string userId, string storeBaseUrl, bool isSilentLogin = false);

        LeasePropertiesResponse GetLeasePropertiesResponse(bool allowCredUi, String displayName, Uri leasePropertiesUrl,
            string customerId, string instanceId, string userId, string storeBaseUrl);
    }
}
