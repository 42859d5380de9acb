namespace Dazzle.DeliveryServicesClient.DeliveryServices.Requests
{
    using System;
    using Newtonsoft.Json;

    /// <summary>
    /// Request to get all the cookies that are issued to the user such as StaSessionId, AuthManagerToken, AvailableAuthMethod 
    /// </summary>
    public class GetNGSCookiesRequest : DSWebRequest
    {
        #region Constructors (1) 

        /// <summary>
        /// Fetches the cookies issued to the user with a plain GET, without the HTTPS header that
        /// the POST-based GetCookiesRequest sets.
        /// </summary>
        public GetNGSCookiesRequest(Uri EndpointUri) : base(EndpointUri)
        {
            Method = HttpMethod.GET;

        }

        #endregion Constructors 

        #region Methods (1) 

        public override string ToString()
        {
            return "Get cookies(" + Uri?.ToString() + ")";
        }

        #endregion Methods 
    }
}
