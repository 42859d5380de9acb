namespace Dazzle.Model
{
    /// <summary>
    /// Why a refresh or other store operation was started.
    /// </summary>
    public enum UserIntent
    {
        Automatic,
        Background,
        Manual,
        Explicit,
        ExplicitShowUI,
        UserInitiated,
        DirectUserInteracted,
        FirstRun,
        Logon,
        LogOnScreen,
        PasswordLess,
        AddAccount,
        EnableStore,
        ConfigStoreSelfService,
        Refresh,
        RefreshPoll,
        PokeToRefresh,
        RefreshAfterLaunch,
        RefreshUpdateGALRIZO,
        RefreshConfigMgrApps,
        ConfigMgrInstall,
        ConfigMgrUninstall,
        NetworkCycleStoreRefresh,
        ResourceRefreshAfterProviderAdd,
        ResourceRefreshRetrying,
        InternalOperation,
        KeepSubscriptions,
        NoAction,
        OfflineApps,
        ReloadApps,
        RelaunchDesktopsOnly,
        Launch,
        AppLaunch,
        ImplicitQuickDeploySessionLaunch,
        AppEnumeration
    }
}
