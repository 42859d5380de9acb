/*
 * Pairs two dependencies: a basic token-capable web service that does all sending, and an
 * auth-manager connection used for login status and trampoline URL generation. The send methods
 * can replace the request's ReferenceUri, then forward to the web service. They convert any
 * ConnectionException into a DSAuthException with AmAuthFail after noting the error with
 * ProblemReporter. Trampoline generation maps the credential-UI flag through the global
 * Config.DisableInteractiveLogon setting, so configuration can suppress interactive logon even
 * when a caller allows it. Both dependencies are set once in the constructor and shared by all
 * calls.
 */
using Obrotro.DeliveryServices.Clients.AuthManager;
using Dazzle.DeliveryServicesClient.DeliveryServices.Requests;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using Dazzle.Logger;
using Dazzle.Model.Authentication;
using System;
using System.Threading.Tasks;

namespace Dazzle.DeliveryServicesClient.DeliveryServices
{
    public class AuthenticatingAuthManDeliveryWebService : IAuthenticatingDeliveryWebService
    {
        /// <summary>
        /// Used only by IsLoggedOnToAuthService and GenerateTrampolineUrlForAuth; no request is
        /// sent through it.
        /// </summary>
        readonly IAuthManagerConnection _authManagerConnection;
        readonly IBasicDeliveryWebServiceWithToken _webService;

        public AuthenticatingAuthManDeliveryWebService(IAuthManagerConnection authManagerConnection,
            IBasicDeliveryWebServiceWithToken webService)
        {
            _authManagerConnection = authManagerConnection;
            _webService = webService;
        }

        public bool IsLoggedOnToAuthService(string authTokenServiceUrl)
        {
            // Has no try/catch, so any exception from the connection propagates to the caller
            // unchanged.
            return _authManagerConnection.IsLoggedOnToAuthService(authTokenServiceUrl);
        }

        public DSWebResponse SendAndReceive(DSWebRequest request, bool allowCredUi, string displayName, string strRefURL, bool isSilentLogin = false)
        {
            try
            {
                // Adding if condition to isolate altering ReferenceURI logic if the URI is not authorized.
                if (!String.IsNullOrEmpty(strRefURL))
                {
                    // A null or empty string keeps the request's current ReferenceUri. A malformed
                    // non-empty string throws UriFormatException, which escapes unwrapped because
                    // only ConnectionException is caught.
                    request.ReferenceUri = new Uri(strRefURL);
                }
                DSWebResponse response = null;
                try
                {
                    // The third argument is the constant false, so isSilentLogin has no effect on
                    // this path.
                    response = _webService.SendAndReceive(request, allowCredUi, false);
                }
                catch (System.Net.WebException e)
                {
                    var WebStatus = e.Status;
                }

                return response;
            }
            catch (ConnectionException authException)
            {
                // No need to do auth failure tracing in Dazzle layer
                ProblemReporter.NoteError();
                // The original connection error stays available as the inner exception.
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
                    // The await sits inside the try, so a ConnectionException raised by the task
                    // is converted by the outer handler like on the synchronous path.
                    response = await _webService.SendAndReceiveAsync(request, allowCredUi);
                }
                catch (System.Net.WebException e)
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
                    response = await _webService.SendAndReceiveAsync(request, allowCredUi);
                }
                catch (System.Net.WebException e)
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
            // Example: with allowCredUi true and Config.DisableInteractiveLogon true, this yields
            // NoUserInterface.
            AuthenticationFlags authenticationFlags = ConvertToAuthenticationFlags(allowCredUi);

            // outTrampolineUrl is passed by ref straight through, so the caller sees whatever the
            // connection leaves in it, even when this method returns false.
            AuthenticationResult authenticationResult =
                _authManagerConnection.GenerateTrampolineUrl(serviceUrl, authenticationFlags, optionalReferenceUrl,
                    ref outTrampolineUrl);

            // Only TrampolineUrlGenerated counts as success; every other result maps to false.
            if (authenticationResult == AuthenticationResult.TrampolineUrlGenerated)
            {
                return true;
            }

            return false;
        }

        public DSWebResponse SendAndReceiveWithTranslationOnly(DSWebRequest request)
        {
            try
            {
                // Uses the two-argument overload with allowCredUi fixed to false and does not
                // touch ReferenceUri.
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
                // Because secondaryToken is passed by ref, a value the wrapped service writes is
                // visible to the caller even if it then throws.
                return _webService.SendAndReceiveWithToken(request, allowCredUi, ref secondaryToken);
            }
            catch (ConnectionException authException)
            {
                // No need to do auth failure tracing in Dazzle layer
                ProblemReporter.NoteError();
                throw new DSAuthException(AuthenticationResult.AmAuthFail, authException);
            }
        }

        private static AuthenticationFlags ConvertToAuthenticationFlags(bool allowCredUi)
        {
            // Either condition suppresses UI. allowCredUi false gives NoUserInterface whatever the
            // config says. allowCredUi true gives AllowCredentialUserInterface only while
            // DisableInteractiveLogon is false.
            if (!allowCredUi || Config.DisableInteractiveLogon)
            {
                return AuthenticationFlags.NoUserInterface;
            }
            else
            {
                return AuthenticationFlags.AllowCredentialUserInterface;
            }
        }
    }
}
