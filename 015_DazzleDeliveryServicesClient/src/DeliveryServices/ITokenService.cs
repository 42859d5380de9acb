using Dazzle.DeliveryServicesClient.DeliveryServices.Requests;
using System;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;

namespace Dazzle.DeliveryServicesClient.DeliveryServices
{
    /// <summary>
    /// declares the well known token-related functions.
    /// </summary>
    public interface ITokenService
    {
        /// <summary>
        /// returns information regarding a token, when passed a URI that knows how to interpret the token.
        /// </summary>
        /// <param name="allowCredUi">whether credential UI should be displayed if no credentials were given (see EInvalidCredentials).</param>
        /// <param name="tokenValidationServiceUrl">the URI where the token-validation service is.</param>
        /// <returns>ITokenValidationResponse, with appropriate member set.</returns>
        ITokenValidationResponse GetUserInfo(bool allowCredUi, String displayName, Uri tokenValidationServiceUrl);

        /// <summary>
        /// Sends a request with token created by Auth manager with out authentication. If it fails, authentication is done with user-interaction and request is sent again.
        /// </summary>    
        /// <param name="request">The input request was created with uri object from secondary token manager object.</param>
        /// <param name="allowCredUi">whether to allow prompt</param>
        /// <param name="secondaryToken">secondaryToken object is used to get newly aquired tokens. And also cached if newly request is sent from same thread 
        /// instead of passing authToken for every request</param>
        /// <returns></returns>
        DSWebResponse SendReceiveWithToken(DSWebRequest request, bool allowCredUi,ref string secondaryToken);
    } 
 
}
