namespace Dazzle.DeliveryServicesClient.DeliveryServices.Requests
{
    using System;
    using Newtonsoft.Json;
    using Dazzle.DeliveryServicesClient.DeliveryServices.Requests;

    /// <summary>
    /// Request to get all the cookies that are issued to the user such as StaSessionId, AuthManagerToken, AvailableAuthMethod 
    /// </summary>
    public class GetCookiesRequest : DSWebRequest
    {
        #region Constructors (1) 

        /// <summary>
        /// POST variant of the cookie request; the header reports whether the endpoint URI uses
        /// HTTPS, comparing the scheme without regard to case.
        /// </summary>
        public GetCookiesRequest(Uri EndpointUri) : base(EndpointUri)
        {
            Method = HttpMethod.POST;

            var isUsingHttps =
                EndpointUri.Scheme.Equals("https", StringComparison.OrdinalIgnoreCase);
            Headers.Set("X-Obrotro-IsUsingHTTPS", isUsingHttps ? "Yes" : "No");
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
