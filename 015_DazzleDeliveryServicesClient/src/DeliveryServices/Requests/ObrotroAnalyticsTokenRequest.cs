/*
 * POST for an analytics token that sends and accepts the CAS ticket response content type. Its
 * body stays the base default, an empty string, unless a caller sets Content.
 */
namespace Dazzle.DeliveryServicesClient.DeliveryServices.Requests
{
    using System;
    using Dazzle.DeliveryServicesClient.DeliveryServices.Requests;

    /// <summary>
    /// Request to get the Obrotro Analytics Token
    /// </summary>
    public class ObrotroAnalyticsTokenRequest : DSWebRequest
    {
        #region Constructors (1) 

        public ObrotroAnalyticsTokenRequest(Uri CASEndPointUri) : base(CASEndPointUri)
        {
            Method = HttpMethod.POST;
            ContentType = ContentType.CASTicketResponse;
            Accept = (AcceptHeaderValue)ContentType.CASTicketResponse;
        }

        #endregion Constructors 

        #region Methods (1) 

        public override string ToString()
        {
            return "Get anlytics token (" + Uri?.ToString() + ")";
        }

        #endregion Methods 
    }
}
