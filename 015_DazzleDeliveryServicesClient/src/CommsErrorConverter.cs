/*
 * Turns failures from the delivery-services layer into CommsError exceptions bound to the provider
 * that met them. Three sources are handled: an authentication exception, a processed response
 * whose Status picks the error, and an AuthmanLite response whose numeric error code picks it.
 * Each path chooses a CredentialsFailure and, where it applies, an ErrorType or a "could not
 * contact store" flag. IcaProvider throws the result of the first two overloads directly.
 */
using System;
using Dazzle.DeliveryServicesClient.DeliveryServices;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using Dazzle.Model;
using Dazzle.Model.Authentication;
using Dazzle.BaseClassLibrary;
using Obrotro.DeliveryServices.Clients.AuthManager;

namespace Dazzle.DeliveryServicesClient
{
    public static class CommsErrorConverter
    {
        /// <summary>
        /// The failure is flagged as "could not contact store" only for ServerUnreachable and
        /// FAC_QUARANTINE_DEVICE. The message carries the result's name, and the original exception
        /// is handed to CommsError along with it.
        /// </summary>
        public static Exception Convert(DSAuthException authenticationException, IProvider parentProvider)
        {
            bool showAsCouldNotContactStore = authenticationException.AuthenticationResult == AuthenticationResult.ServerUnreachable ||
                                                authenticationException.AuthenticationResult == AuthenticationResult.FAC_QUARANTINE_DEVICE;
            return new CommsError(parentProvider, "Authentication failed: " + authenticationException.AuthenticationResult, ToCredentialsFailure(authenticationException.AuthenticationResult), authenticationException, showAsCouldNotContactStore);
        }

        //Map Authentication result to CredentialsFailure.
        private static CredentialsFailure ToCredentialsFailure(AuthenticationResult authenticationResult)
        {
            // Only GeneralError and UserCancelled get their own mapping. Every other result
            // becomes Unknown, including the two that set the contact-store flag in Convert.
            switch (authenticationResult)
            {
                case AuthenticationResult.GeneralError:
                    return CredentialsFailure.Other;
                case AuthenticationResult.UserCancelled:
                    return CredentialsFailure.UserCancelled;
                default:
                    return CredentialsFailure.Unknown;
            }
        }

        /// <summary>
        /// Success returns null, meaning there is no error. Any status without a case throws
        /// ArgumentOutOfRangeException instead of producing a CommsError, so a new ResponseStatus
        /// value needs a case here.
        /// </summary>
        public static Exception Convert(IProcessedResponse response, IProvider parentProvider)
        {
            switch (response.Status)
            {
                case ResponseStatus.Success:
                    return null;

                case ResponseStatus.UserCancelled:
                    return new CommsError(parentProvider, "Request failed: User Cancelled", CredentialsFailure.UserCancelled);

                case ResponseStatus.CertificateError:
                    return new CommsError(parentProvider, "Request failed: Certificate error", true);
                case ResponseStatus.GeneralError:
                    // The response's own ShowAsCouldNotContactStore is forwarded, so the flag
                    // decided when the response was processed reaches the error.
                    return new CommsError(parentProvider, "Request failed: General error", CredentialsFailure.Other, null, response.ShowAsCouldNotContactStore);

                case ResponseStatus.AppRemoved:
                    // The statuses from here down to RequestTimeout all report
                    // CredentialsFailure.Other and are told apart by their ErrorType.
                    return new CommsError(parentProvider, "Request failed:AppRemoved", CredentialsFailure.Other, ErrorType.AppRemoved);

                case ResponseStatus.UnavailableDesktop:
                    return new CommsError(parentProvider, "Request failed:UnavailableDesktop", CredentialsFailure.Other, ErrorType.UnavailableDesktop);

                case ResponseStatus.SessionLimitExceeded:
                    return new CommsError(parentProvider, "Request failed: Active session limit exceeded", CredentialsFailure.Other, ErrorType.ExceedSessionLimit);

                case ResponseStatus.NotLicensed:
                    return new CommsError(parentProvider, "Request failed: Active session limit exceeded", CredentialsFailure.Other, ErrorType.NotLicensed);

                case ResponseStatus.CouldNotConnectToWorkstation:
                    return new CommsError(parentProvider, "Request failed: Active session limit exceeded", CredentialsFailure.Other, ErrorType.CouldNotConnectToWorkstation);

                case ResponseStatus.WorkstationInMaintenance:
                    return new CommsError(parentProvider, "Request failed: Active session limit exceeded", CredentialsFailure.Other, ErrorType.WorkInMaintainence);

                case ResponseStatus.AuthDomainChanged:
                    return new CommsError(parentProvider, "Auth Domain has changed", CredentialsFailure.AuthDomainChanged);

                case ResponseStatus.CredentialsError:
                    return new CommsError(parentProvider, "Request failed: Unauthorized error", CredentialsFailure.BadCredentials);

                case ResponseStatus.ServiceUnavailable:
                    return new CommsError(parentProvider, "Request failed: ServiceUnavailable error", CredentialsFailure.Other, ErrorType.ServiceUnavailable);

                case ResponseStatus.RequestTimeout:
                    return new CommsError(parentProvider, "Request failed: RequestTimeout error", CredentialsFailure.Other, ErrorType.RequestTimeout);

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// The error code arrives as a string and is parsed before the switch. wasCancelled is only
        /// ever set to true, on the cancellation paths, and is otherwise left as the caller passed
        /// it.
        /// </summary>
        public static Exception ConvertAMLResponseToException(IBasicDeliveryWebServiceWithToken dws, AuthmanLite.IAMLResponse amlResponse, string url, ref bool wasCancelled)
        {
            int errorCode;
            // If parsing fails, for example on a null or non-numeric code, errorCode stays 0. That
            // falls to the default case and yields Unknown.
            int.TryParse(amlResponse.ErrorCode, out errorCode);
            switch (errorCode)
            {
                // Code 6 counts as a user cancel while a silent login is in progress. Otherwise it
                // counts as bad credentials.
                case 6:
                    if (AuthmanLite.AuthmanLiteController.GetInstance().IsSilentLoginInProgress)
                    {
                        wasCancelled = true;
                        return new CommsError(dws, amlResponse.ErrorMsg, CredentialsFailure.UserCancelled);
                    }
                    else
                        return new CommsError(dws, amlResponse.ErrorMsg, CredentialsFailure.BadCredentials);
                case 8:
                case 49:
                    wasCancelled = true;
                    return new CommsError(dws, amlResponse.ErrorMsg, CredentialsFailure.UserCancelled);
                case 46:
                    return new CommsError(dws, amlResponse.ErrorMsg, CredentialsFailure.AuthDomainChanged);
                case 1000:
                    // Code 1000 uses the overload that takes the raw error code string rather than
                    // a CredentialsFailure.
                    return new CommsError(dws, amlResponse.ErrorMsg, amlResponse.ErrorCode);
                default:
                    return new CommsError(dws, amlResponse.ErrorMsg, CredentialsFailure.Unknown);
            }
        }
    }
}
