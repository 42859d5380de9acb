namespace Dazzle.Launcher
{
    // Describes launch preference order for connection lease supported apps.
    // Only for non SelfService Apps.
    // ICA/SSON is default launch mode if No Preference is specified.
    public enum LaunchPreference
    {
        /// <summary>
        /// Each name gives the first mode to try, then the fallback, if any.
        /// </summary>
        IcaFallbackToLease,
        IcaOnly,
        LeaseFallbackToIca,
        LeaseOnly
    }
}
