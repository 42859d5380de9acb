using Dazzle.DeliveryServicesClient.DeliveryServices.Requests;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using System.Threading.Tasks;

namespace Dazzle.DeliveryServicesClient.DeliveryServices
{
    /// <summary>
    /// Declares a class capable of authenticating against V-IWS authentication service,
    /// and then forming a sensible request to the V-IWS.
    /// </summary>
    public interface IAuthenticatingDeliveryWebService
    {
        /// <summary>
        /// Given a multistore-aware request, figures out the target service URI. 
        /// checks if the user has already authenticated against the target service, 
        /// if not runs authentication. then performs the request.
        /// </summary>
        /// <param name="strRefURL">referance URL used to generate the URL where to send enummeration requests to.</param>
        /// <param name="dwsRequest">input request constructed by the callee. URL parameter in the request is ignored and overwritten.
        /// if dwsRequest is of type IDSWebRequestMultiStoreAware, the url will be constructed based on the information within dwsRequest.
        /// else the url will be as per provider's ProvisionedServices collecton.</param>
        /// <param name="allowCredUi">True: display authentication dialog box if needed. false: do not display, return an error instead</param>
        /// <param name="displayName">string to use as displayname during authentication UI</param>
        /// <param name="isSilentLogin">True: silent login is required. else false.</param>
        /// <returns></returns>
        DSWebResponse SendAndReceive(DSWebRequest dwsRequest, bool allowCredUi, string displayName, string strRefURL, bool isSilentLogin = false);

        /// <summary>
        /// Same as SendAndReceive but asynchronous, and it has no isSilentLogin parameter.
        /// </summary>
        Task<DSWebResponse> SendAndReceiveAsync(DSWebRequest dwsRequest, bool allowCredUi, string displayName, string strRefURL);

        /// <summary>
        /// Asynchronous send that authenticates with a token instead of credential-based logon.
        /// </summary>
        Task<DSWebResponse> SendAndReceiveAsyncWithToken(DSWebRequest dwsRequest, bool allowCredUi, string displayName, string strRefURL);

        /// <summary>
        /// Only translates the request to its target URL and sends it; it makes no authentication
        /// attempt of its own.
        /// </summary>
        DSWebResponse SendAndReceiveWithTranslationOnly(DSWebRequest request); 

        // this api will authenticate to V-IWS with the token in request.
        // register with (default) V-IWS instance if the token is unknown to V-IWS.
        DSWebResponse SendAndReceiveWithToken(DSWebRequest request, bool allowCredUi, ref string secondaryToken);

        /// <summary>
        /// returns true if the current user is authenticated to the AuthenticationService, false otherwise.
        /// </summary>
        /// <param name="authTokenServiceUrl"></param>
        /// <returns></returns>
        bool IsLoggedOnToAuthService(string authTokenServiceUrl);

        /// <summary>
        /// given the url for the service for which an authorization token is desired, 
        /// determine the correct Http_Trampoline url, which is a combination of 
        /// AuthenticationServiceUrl and the desired trampoline to be browsed to.
        /// </summary>
        /// <param name="serviceUrl">the service Url for which an authorization token is sought. </param>
        /// <param name="allowCredUi">True: if user intervention should be allowed when the HTTP TRAMPOLINE is processed. false: no user interaction</param>
        /// <param name="optionalReferenceUrl">an optional reference url</param>
        /// <param name="outTrampolineUrl">will be the Http_Trampoline URL</param>
        /// <returns>true if valid NOT NULL trampolineUrl is found from the serviceUrl. false otherwise</returns>
        bool GenerateTrampolineUrlForAuth(string serviceUrl, bool allowCredUi, string optionalReferenceUrl, ref string outTrampolineUrl);
    }
}
