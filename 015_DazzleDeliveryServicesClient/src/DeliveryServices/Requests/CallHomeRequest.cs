/*
 * Builds a JSON POST that carries a caller-supplied payload to the call-home address. It adds an
 * authorization header only when configuration holds a token, plus the customer, instance and user
 * ID headers and a new transaction ID for each instance.
 */
namespace Dazzle.DeliveryServicesClient.DeliveryServices.Requests
{
    using DeliveryServicesClient.DeliveryServices.Requests;
    using System;

    internal class CallHomeRequest : DSWebRequest
    {
        public CallHomeRequest(Uri callHomeURI,
                               string jsonPayload,
                               string customerId,
                               string instanceId,
                               string userId) : base(callHomeURI)
        {
            Method = HttpMethod.POST;
            ContentType = ContentType.Json;
            var authToken = ShieldConfig.GetConfigValue<string>("dsAuthToken");
            // A null or empty token means no Authorization header is sent, rather than one with an
            // empty token.
            if (!String.IsNullOrEmpty(authToken))
            {
                Headers.Add("Authorization", "ObrotroAuth " + authToken);
            }

            Headers.Add("Obrotro-CustomerId", customerId);
            // The customer ID is sent under two header names.
            Headers.Add("X-XD-CustomerId", customerId);
            Headers.Add("Obrotro-InstanceId", instanceId);
            Headers.Add("Obrotro-UserId", userId);
            Headers.Add("Obrotro-TransactionId", Guid.NewGuid().ToString());
            Content = jsonPayload;
            Accept = (AcceptHeaderValue)ContentType.Json;
        }

        #region Methods (1) 

        // Public Methods (1) 

        public override string ToString()
        {
            return "CallHomeRequest  (" + Uri?.ToString() + ")";
        }

        #endregion Methods 
    }
}
