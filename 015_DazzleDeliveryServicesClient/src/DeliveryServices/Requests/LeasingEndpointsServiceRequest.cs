/*
 * GET for the leasing endpoints service that asks for the leasing-endpoints response type.
 */
namespace Dazzle.DeliveryServicesClient.DeliveryServices.Requests
{
    using DeliveryServicesClient.DeliveryServices.Requests;
    using System;

    public class LeasingEndpointsServiceRequest : DSWebRequest
    {
        public LeasingEndpointsServiceRequest(Uri LeasingEndpointsServiceUri) : base(LeasingEndpointsServiceUri)
        {
            Method = HttpMethod.GET;
            Accept = (AcceptHeaderValue)ContentType.LeasingEndpointsResponse;

            // A new GUID for each instance; because Equals compares headers, two instances for the
            // same URI are not equal.
            Headers.Add("Obrotro-TransactionId", Guid.NewGuid().ToString());
        }

        #region Methods (1) 

        // Public Methods (1) 

        public override string ToString()
        {
            return string.Format("Get {0} uri ({1})", "LeasingServiceEndpointsService", Uri);
        }

        #endregion Methods 
    }
}
