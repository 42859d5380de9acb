namespace Dazzle.Model
{
    /// <summary>
    /// Where a provider's resource list comes from in a refresh: both (network once, then memory), network, disk cache (falling back to network), disk cache only, or memory only (None).
    /// </summary>
    public enum RefreshMode
    {
        None,
        Local,
        Cached,
        Network,
        Both
    }
}
