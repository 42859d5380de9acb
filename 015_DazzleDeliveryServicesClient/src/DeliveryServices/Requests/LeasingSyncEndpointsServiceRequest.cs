/*
 * GET for the leasing sync endpoints service, built like LeasingEndpointsServiceRequest with the
 * same Accept type and a new GUID transaction ID header. Only the service name in its ToString
 * text differs.
 */
namespace Dazzle.DeliveryServicesClient.DeliveryServices.Requests
{
    using DeliveryServicesClient.DeliveryServices.Requests;
    using System;

    internal class LeasingSyncEndpointsServiceRequest : DSWebRequest
    {
        public LeasingSyncEndpointsServiceRequest(Uri leasingSyncEndpointsServiceUri) : base(leasingSyncEndpointsServiceUri)
        {
            Method = HttpMethod.GET;
            Accept = (AcceptHeaderValue)ContentType.LeasingEndpointsResponse;

            Headers.Add("Obrotro-TransactionId", Guid.NewGuid().ToString());
        }

        #region Methods (1) 

        // Public Methods (1) 

        public override string ToString()
        {
            return string.Format("Get {0} uri ({1})", "LeasingSyncServiceEndpointsService", Uri);
        }

        #endregion Methods 
    }
}
