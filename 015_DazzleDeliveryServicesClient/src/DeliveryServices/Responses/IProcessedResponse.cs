namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    /// <summary>
    /// a processed V-IWS response commmunicates two additional bits of information apart
    /// from what's in the http response.
    /// the status of the error. 
    /// whether the error should show up as "could not contact service".
    /// </summary>
    public enum ResponseStatus
    {
        // keep alignment with DSEnumerationStatus
        Success,
        /// <summary>
        /// The order matters: these values must stay aligned with DSEnumerationStatus, so any new
        /// value goes at the end in both.
        /// </summary>
        UserCancelled,    // user pressed cancel on an authentication box.
        GeneralError,
        CredentialsError,
        CertificateError, 
        NoContent,
        BadRequest,
        AppRemoved,
        UnavailableDesktop,
        SessionLimitExceeded,
        NotLicensed,
        CouldNotConnectToWorkstation,
        WorkstationInMaintenance,
        AuthDomainChanged,
        ServiceUnavailable,
        RequestTimeout
    }

    /// <summary>
    /// Every processed response exposes a Status together with the ShowAsCouldNotContactStore flag
    /// for how the error is shown.
    /// </summary>
    public interface IProcessedResponse
    {
        /// <summary>
        /// connected response status.
        /// </summary>
        ResponseStatus Status { get; }

        /// <summary>
        /// a gray-area category. 
        /// </summary>
        bool ShowAsCouldNotContactStore { get; }
    }
}
