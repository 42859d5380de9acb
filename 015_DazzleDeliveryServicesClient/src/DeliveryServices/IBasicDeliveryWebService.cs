using Dazzle.DeliveryServicesClient.DeliveryServices.Requests;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using System.Threading.Tasks;

namespace Dazzle.DeliveryServicesClient.DeliveryServices
{
    /// <summary>
    /// Declares a class which sends a V-IWS request and receives a response.
    /// it is assumed that request is already complete. no further attempts at authentication
    /// are made.
    /// </summary>
    public interface IBasicDeliveryWebService
    {
        /// <summary>
        /// sends a request as formed by the caller. does no further translation. 
        /// </summary>
        /// <param name="dwsRequest">the request to send to V-IWS (already formed).</param>
        /// <param name="allowCredUi">true: display authentication dialog box if needed. false: do not display, return an exception instead.</param>
        /// <param name="isSilentLogin">True: silent login is required. else false.</param>
        /// <returns></returns>
        DSWebResponse SendAndReceive(DSWebRequest dwsRequest, bool allowCredUi, bool isSilentLogin = false);
        /// <summary>
        /// Asynchronous form of SendAndReceive, with no isSilentLogin parameter.
        /// </summary>
        Task<DSWebResponse> SendAndReceiveAsync(DSWebRequest dwsRequest, bool allowCredUi);
    }

    /// <summary>
    /// Exactly the same as IBasicDeliveryWebService, 
    /// EXCEPT it adds token-based send and receive and the choice of authentication flags.
    /// </summary>
    public interface IBasicDeliveryWebServiceWithToken : IBasicDeliveryWebService
    {
        /// <summary>
        /// tokenVal is passed by ref so the implementation can hand back a token it obtained during
        /// the call.
        /// </summary>
        DSWebResponse SendAndReceiveWithToken(DSWebRequest dwsRequest, bool allowCredUi, ref string tokenVal);
        /// <summary>
        /// Asynchronous token-based send; it has no ref token parameter, so a token obtained during
        /// the call is not handed back.
        /// </summary>
        Task<DSWebResponse> SendAndReceiveAsyncWithToken(DSWebRequest dwsRequest, bool allowCredUi);

        /// <summary>
        /// Sets the authentication flags that later requests use, and returns AuthenticationFlags.
        /// </summary>
        Obrotro.DeliveryServices.Clients.AuthManager.AuthenticationFlags UseAuthenticationFlags(Obrotro.DeliveryServices.Clients.AuthManager.AuthenticationFlags authenticationFlags);
    }
}
