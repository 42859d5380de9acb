/*
 * GET for lease properties that asks for JSON. It sends the customer ID under two header names,
 * the instance and user IDs, and a new GUID transaction ID for each instance.
 */
namespace Dazzle.DeliveryServicesClient.DeliveryServices.Requests
{
    using DeliveryServicesClient.DeliveryServices.Requests;
    using System;

    public class LeasePropertiesRequest : DSWebRequest
    {
        public LeasePropertiesRequest(Uri leasePropertiesUrl,
                                      string customerId,
                                      string instanceId,
                                      string userId) : base(leasePropertiesUrl)
        {
            Method = HttpMethod.GET;
            ContentType = ContentType.Json;
            Headers.Add("Obrotro-CustomerId", customerId);
            Headers.Add("X-XD-CustomerId", customerId);
            Headers.Add("Obrotro-InstanceId", instanceId);
            Headers.Add("Obrotro-UserId", userId);
            // Because Equals compares headers, two requests built from the same inputs still
            // differ in this value and compare unequal.
            Headers.Add("Obrotro-TransactionId", Guid.NewGuid().ToString());
            Accept = (AcceptHeaderValue)ContentType.Json;
        }

        #region Methods (1) 

        // Public Methods (1) 

        public override string ToString()
        {
            return "LeasePropertiesRequest  (" + Uri?.ToString() + ")";
        }

        #endregion Methods 
    }
}
