namespace Dazzle.Model
{
    /// <summary>
    /// Where a provider's resource list comes from in a refresh: both (network once, then memory), network, disk cache (falling back to network), disk cache only, or memory only (None).
    /// The other values are the refresh kinds the program asks for; a provider reads each from the source
    /// RefreshModeUtils.Source gives.
    /// </summary>
    public enum RefreshMode
    {
        None,
        Local,
        Cached,
        Network,
        Both,
        NoModeSet,
        CacheMode,
        LocalOnly,
        LocalWithSync,
        Offline,
        All,
        Full,
        RefreshAll,
        ForceAll,
        FullRefreshWithUI,
        OneNetworkLoad,
        TwoNetworkLoadsRandomOrder,
        NetworkReloadProviders,
        NetworkFirstAfterProvisioning,
        NetworkSSOPolicyCheck,
        ForegroundNetworkSSOPolicyCheck,
        IncludeNonNetscaler,
        NoAccountRefresh,
        OnlyWeb,
        SingleSoft,
        GroupsOnly,
        Prefs,
        Background,
        Explicit,
        Diagnostic,
        CheckStaleness,
        UpdateSyncManager,
        SubscriptionsOnly,
        ProviderOnly,
        Ordering,
        PreviousStates,
        Passive
    }

    public static class RefreshModeUtils
    {
        /// <summary>
        /// The source of a refresh kind: no mode reads memory only; the cache modes the disk cache (with or
        /// without falling back to the network); the offline and local-only kinds the disk cache only; the
        /// passive, ordering and state-only kinds memory; every other kind the network.
        /// </summary>
        public static RefreshMode Source(this RefreshMode mode)
        {
            switch (mode)
            {
                case RefreshMode.None:
                case RefreshMode.Local:
                case RefreshMode.Cached:
                case RefreshMode.Network:
                case RefreshMode.Both:
                    return mode;
                case RefreshMode.NoModeSet:
                case RefreshMode.Passive:
                case RefreshMode.Ordering:
                case RefreshMode.PreviousStates:
                    return RefreshMode.None;
                case RefreshMode.CacheMode:
                case RefreshMode.LocalWithSync:
                    return RefreshMode.Cached;
                case RefreshMode.LocalOnly:
                case RefreshMode.Offline:
                    return RefreshMode.Local;
                default:
                    return RefreshMode.Network;
            }
        }
    }
}
