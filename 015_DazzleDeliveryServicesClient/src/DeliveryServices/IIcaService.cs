using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using System;

namespace Dazzle.DeliveryServicesClient.DeliveryServices
{
    /// <summary>
    /// declares the well known ICA service functions.
    /// implementations may add the NameValuPairs at a level above the service.
    /// </summary>
    public interface IIcaService
    {
        /// <summary>
        /// gets the ICA file from the service. 
        /// the return would appropriately be updated in the Response object - see below.
        /// </summary>
        /// <param name="allowCredUi">whether credential UI should be displayed if no credentials were given (s EInvalidCredentials).</param>
        /// <param name="launchUri">the resoure sso url</param>
        /// <param name="launchParameters">Additional/optional launch parameters. May be null.</param>
        /// <returns></returns>
        IIcaFileResponse GetIcaFile(bool allowCredUi, String displayName, string transactionId, Uri launchUri, ReceiverLaunchParametersDto.ReceiverLaunchParametersDto launchParameters);
    }

}
