namespace Dazzle.Model
{
    /// <summary>
    /// Why a store call failed on credentials, if it did.
    /// </summary>
    public enum CredentialsFailure
    {
        None,
        Unknown,
        Other,
        BadCredentials,
        StaleCredentials,
        AccountRestricted,
        InvalidDomain,
        InvalidClient,
        AuthDomainChanged,
        AnotherSourceAlreadyLoggedOn,
        InvalidSecureIdPin,
        MissingDetails,
        NoSmartCard,
        OnPremiseDomainMitmError,
        TimedOut,
        UserCancelled,
        Failed
    }
}
