using System;
using Obrotro.DeliveryServices.Clients.AuthManager;

namespace Dazzle.Model.Authentication
{
    /// <summary>
    /// A store request could not be authenticated; carries the sign-in service's result.
    /// </summary>
    public class DSAuthException : Exception
    {
        public AuthenticationResult AuthenticationResult { get; }

        public DSAuthException(AuthenticationResult authenticationResult, Exception innerException)
            : base("Authentication failed: " + authenticationResult, innerException)
        {
            AuthenticationResult = authenticationResult;
        }
    }
}
