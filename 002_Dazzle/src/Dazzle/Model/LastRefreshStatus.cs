namespace Dazzle.Model
{
    /// <summary>
    /// Outcome of a provider's last refresh.
    /// </summary>
    public enum LastRefreshStatus
    {
        Unknown,
        LastOK,
        Failed,
        AccessDenied,
        Cancelled,
        Preserved
    }
}
