using System;

namespace Dazzle.Model
{
    /// <summary>
    /// A failed call to a store: why (credentials, error type, certificate, cancel) and which
    /// store it was.
    /// </summary>
    public class CommsError : Exception
    {
        public CommsError(object site, string message) : this(site, message, CredentialsFailure.None)
        {
        }

        public CommsError(object site, string message, CredentialsFailure credentialsProblem)
            : this(site, message, credentialsProblem, null, false)
        {
        }

        public CommsError(object site, string message, bool wasCertificateError) : this(site, message)
        {
            WasCertificateError = wasCertificateError;
        }

        public CommsError(object site, string message, string errorId) : this(site, message)
        {
            ErrorId = errorId;
        }

        public CommsError(object site, string message, CredentialsFailure credentialsProblem, ErrorType failureType)
            : this(site, message, credentialsProblem)
        {
            FailureType = failureType;
        }

        public CommsError(object site, string message, CredentialsFailure credentialsProblem, Exception inner,
            bool showAsCouldNotContactStore) : base(message, inner)
        {
            Site = site as IProvider;
            CredentialsProblem = credentialsProblem;
            ShowAsCouldNotContactStore = showAsCouldNotContactStore;
        }

        /// <summary>
        /// The store that failed, when the call was made through one.
        /// </summary>
        public IProvider Site { get; private set; }

        public CredentialsFailure CredentialsProblem { get; set; }

        public ErrorType FailureType { get; set; }

        public string ErrorId { get; set; }

        public bool WasCertificateError { get; private set; }

        public bool ShowAsCouldNotContactStore { get; private set; }

        public bool CausedByUserAbort { get; set; }

        /// <summary>
        /// The user cancelled the call (a prompt or the operation).
        /// </summary>
        public bool WasCancelled
        {
            get { return CausedByUserAbort || CredentialsProblem == CredentialsFailure.UserCancelled; }
        }
    }
}
