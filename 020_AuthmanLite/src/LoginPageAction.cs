namespace AuthmanLite
{
    /// <summary>
    /// Why the login page closes: after a sign-in, or cancelled by the close button or the
    /// try-offline banner.
    /// </summary>
    public enum LoginPageAction
    {
        None,
        AuthSuccess,
        CloseButton,
        TryOfflineMode
    }
}
