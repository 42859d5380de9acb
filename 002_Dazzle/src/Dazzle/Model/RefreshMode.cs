namespace Dazzle.Model
{
    /// <summary>
    /// Where a provider's resource list comes from in a refresh: both (network once, then memory), network, disk cache (falling back to network), disk cache only, or memory only (None); then the kinds of refresh the controller runs.
    /// </summary>
    public enum RefreshMode
    {
        None,
        Local,
        Cached,
        Network,
        Both,
        // What the controller's refresh is asked to do (006): whole or partial refresh, its trigger and its UI.
        All,
        Background,
        CacheMode,
        CheckStaleness,
        Diagnostic,
        Explicit,
        ForceAll,
        ForegroundNetworkSSOPolicyCheck,
        Full,
        FullRefreshWithUI,
        GroupsOnly,
        IncludeNonNetscaler,
        LocalOnly,
        LocalWithSync,
        NetworkFirstAfterProvisioning,
        NetworkReloadProviders,
        NetworkSSOPolicyCheck,
        NoAccountRefresh,
        NoModeSet,
        Offline,
        OneNetworkLoad,
        OnlyWeb,
        Ordering,
        Passive,
        Prefs,
        PreviousStates,
        ProviderOnly,
        RefreshAll,
        SingleSoft,
        SubscriptionsOnly,
        TwoNetworkLoadsRandomOrder,
        UpdateSyncManager
    }
}
