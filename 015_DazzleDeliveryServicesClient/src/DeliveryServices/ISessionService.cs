using System;
using Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects.SessionParameters;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;

namespace Dazzle.DeliveryServicesClient.DeliveryServices
{
    /// <summary>
    /// declares the well known session service functions.
    /// implementations may add the NameValuPairs at a level above the service.
    /// </summary>
    public interface ISessionService
    {
        /// <summary>
        /// enumerates the sessions from the service.
        /// the return would appropriately be updated in the Response object - see below.
        /// </summary>
        /// <param name="allowCredUi">whether credential UI should be displayed if no credentials were given (s EInvalidCredentials).</param>
        /// <param name="sessionUri">the enumerated list resoure session url</param>
        /// <param name="sessionParameters">Additional/optional session parameters. May be null.</param>
        /// <returns></returns>
        SessionEnumerationResponse EnumerateSessions(bool allowCredUi, String displayName, Uri sessionUri, SessionParametersDto sessionParameters);
    }
}
