/*
 * Wraps a token-capable basic delivery web service. Connection failures from its send methods
 * reach callers as DSAuthException with an AmAuthFail result, after ProblemReporter notes the
 * error. Before forwarding, the send methods can set the request's ReferenceUri from a string.
 * They then pass the request and the credential-UI flag to the wrapped service. Login status comes
 * from the AuthmanLite controller singleton instead of the wrapped service, and any exception from
 * that query is logged and reported as not logged on.
 */
using Dazzle.DeliveryServicesClient.DeliveryServices.Requests;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using Dazzle.Logger;
using Dazzle.Model.Authentication;
using System;
using System.Net;
using System.Threading.Tasks;
using Obrotro.DeliveryServices.Clients.AuthManager;
using AuthmanLite;

namespace Dazzle.DeliveryServicesClient.DeliveryServices
{
    public class AuthenticatingAMLDeliveryWebService : IAuthenticatingDeliveryWebService
    {
        /// <summary>
        /// The only field, set once by the constructor with no null check. A null here surfaces as
        /// NullReferenceException on the first send, which the ConnectionException handlers do not
        /// catch.
        /// </summary>
        readonly IBasicDeliveryWebServiceWithToken _webService;

        public AuthenticatingAMLDeliveryWebService(IBasicDeliveryWebServiceWithToken webService)
        {
            _webService = webService;
        }

        public bool IsLoggedOnToAuthService(string authTokenServiceUrl)
        {
            // Invoked before the try block, so anything it throws reaches the caller instead of
            // being logged and turned into false.
            BasicAMLDeliveryWebService.CheckForUiThreadCall();
            // This default is what callers get whenever the controller call throws.
            bool isLoggedOn = false;
            try
            {
                // The singleton is fetched on every call, and null is passed as the second
                // argument.
                isLoggedOn = AuthmanLiteController.GetInstance().IsLoggedOnToAuthService(authTokenServiceUrl, null);
            }
            catch(Exception e)
            {
                // The exception is not rethrown, so a failed query looks the same to callers as
                // being logged off.
                Tracer.AML.Error("Auth Delivery webservice error when getting login info" + e.Message);
            }
            return isLoggedOn;
        }

        public DSWebResponse SendAndReceive(DSWebRequest request, bool allowCredUi, string displayName, string strRefURL, bool isSilentLogin = false)
        {
            try
            {
                // Adding if condition to isolate altering ReferenceURI logic if the URI is not authorized.
                if (!String.IsNullOrEmpty(strRefURL))
                {
                    // A null or empty string leaves the request's existing ReferenceUri untouched.
                    // A malformed non-empty string makes the Uri constructor throw
                    // UriFormatException, which is not a ConnectionException and so reaches the
                    // caller unwrapped.
                    request.ReferenceUri = new Uri(strRefURL);
                }
                DSWebResponse response = null;
                try
                {
                    // isSilentLogin is forwarded unchanged, and callers that omit it get false.
                    response = _webService.SendAndReceive(request, allowCredUi, isSilentLogin);
                }
                catch (WebException e)
                {
                    var WebStatus = e.Status;
                }

                return response;
            }
            catch (ConnectionException authException)
            {
                // No need to do auth failure tracing in Dazzle layer
                ProblemReporter.NoteError();
                // The original connection error is kept as the inner exception, so callers can
                // still inspect it.
                throw new DSAuthException(AuthenticationResult.AmAuthFail, authException);
            }
        }

        public async Task<DSWebResponse> SendAndReceiveAsync(DSWebRequest request, bool allowCredUi, string displayName, string strRefURL)
        {
            try
            {
                if (!String.IsNullOrEmpty(strRefURL))
                {
                    request.ReferenceUri = new Uri(strRefURL);
                }
                DSWebResponse response = null;
                try
                {
                    // Because the task is awaited inside the try, a ConnectionException it faults
                    // with is converted by the outer handler just as on the synchronous path.
                    response = await _webService.SendAndReceiveAsync(request, allowCredUi);
                }
                catch (WebException e)
                {
                    var WebStatus = e.Status;
                }

                return response;
            }
            catch (ConnectionException authException)
            {
                // No need to do auth failure tracing in Dazzle layer
                ProblemReporter.NoteError();
                throw new DSAuthException(AuthenticationResult.AmAuthFail, authException);
            }
        }

        public async Task<DSWebResponse> SendAndReceiveAsyncWithToken(DSWebRequest request, bool allowCredUi, string displayName, string strRefURL)
        {
            try
            {
                if (!String.IsNullOrEmpty(strRefURL))
                {
                    request.ReferenceUri = new Uri(strRefURL);
                }
                DSWebResponse response = null;
                try
                {
                    // Same flow as SendAndReceiveAsync, but forwards to the wrapped service's
                    // token-aware async send.
                    response = await _webService.SendAndReceiveAsyncWithToken(request, allowCredUi);
                }
                catch (WebException e)
                {
                    var WebStatus = e.Status;
                }

                return response;
            }
            catch (ConnectionException authException)
            {
                // No need to do auth failure tracing in Dazzle layer
                ProblemReporter.NoteError();
                throw new DSAuthException(AuthenticationResult.AmAuthFail, authException);
            }
        }

        public bool GenerateTrampolineUrlForAuth(string serviceUrl, bool allowCredUi, string optionalReferenceUrl, ref string outTrampolineUrl)
        {
            return false;
        }
        
        public DSWebResponse SendAndReceiveWithTranslationOnly(DSWebRequest request)
        {
            try
            {
                // Uses the two-argument overload with allowCredUi fixed to false and leaves
                // ReferenceUri alone, so the request goes out exactly as built.
                return _webService.SendAndReceive(request, false);
            }
            catch (ConnectionException authException)
            {
                // No need to do auth failure tracing in Dazzle layer
                ProblemReporter.NoteError();
                throw new DSAuthException(AuthenticationResult.AmAuthFail, authException);
            }
        }

        public DSWebResponse SendAndReceiveWithToken(DSWebRequest request, bool allowCredUi, ref string secondaryToken)
        {
            try
            {
                // secondaryToken is passed by ref, so whatever the wrapped service assigns before
                // returning or throwing is visible to the caller.
                return _webService.SendAndReceiveWithToken(request, allowCredUi, ref secondaryToken);
            }
            catch (ConnectionException authException)
            {
                // No need to do auth failure tracing in Dazzle layer
                ProblemReporter.NoteError();
                throw new DSAuthException(AuthenticationResult.AmAuthFail, authException);
            }
        }
     }
}
