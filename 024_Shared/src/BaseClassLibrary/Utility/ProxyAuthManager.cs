namespace Dazzle.BaseClassLibrary.Utility
{
    /// <summary>
    /// State of the proxy sign-in dialog.
    /// </summary>
    public static class ProxyAuthManager
    {
        /// <summary>
        /// The text the proxy sign-in dialog shows.
        /// </summary>
        public static string AuthDialogDescription { get; set; }
    }
}
