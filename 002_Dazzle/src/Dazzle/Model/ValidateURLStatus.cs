namespace Dazzle.Model
{
    /// <summary>
    /// Result of checking a store URL.
    /// </summary>
    public enum ValidateURLStatus
    {
        OK,
        VerificationSuccessful,
        WarnOnSSLError,
        CantVerifyURL,
        InvalidURL,
        FORMAT_FAIL
    }
}
