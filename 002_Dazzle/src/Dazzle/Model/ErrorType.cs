/*
 * Error kinds a failed store call can report. None is the first member, so a default ErrorType
 * value is None.
 */
namespace Dazzle.Model
{
    /// <summary>
    /// What a failed store call reported.
    /// </summary>
    public enum ErrorType
    {
        None,
        Unauthorized,
        NotFound,
        Malformed,
        Busy,
        PolicyRestricted,
        LossOfAuthentication,
        AppRemoved,
        UnavailableDesktop,
        ExceedSessionLimit,
        NotLicensed,
        CouldNotConnectToWorkstation,
        WorkInMaintainence,
        ServiceUnavailable,
        RequestTimeout,
        MetadataContentCorruption
    }
}
