/*
 * Reasons an operation started, passed to calls such as IProvider.RefreshResources.
 * UserIntentUtils sorts them into those a user waits on and background ones.
 */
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
        /// <summary>
        /// Refresh counts as foreground, while RefreshPoll, PokeToRefresh and the other refresh
        /// variants do not.
        /// </summary>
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
        /// <summary>
        /// Launch and AppLaunch are foreground; ImplicitQuickDeploySessionLaunch and
        /// RelaunchDesktopsOnly are not.
        /// </summary>
        Launch,
        AppLaunch,
        ImplicitQuickDeploySessionLaunch,
        AppEnumeration
    }
    public static class UserIntentUtils
    {
        /// <summary>
        /// Whether the user is waiting on the operation (so errors are shown to them).
        /// </summary>
        public static bool IsForeground(UserIntent intent)
        {
            // The listed intents are foreground. Everything else, including Automatic, Background,
            // FirstRun, RefreshPoll and RefreshAfterLaunch, falls to default and is background, so
            // a new member is background until it is added here.
            switch (intent)
            {
                case UserIntent.Manual:
                case UserIntent.Explicit:
                case UserIntent.ExplicitShowUI:
                case UserIntent.UserInitiated:
                case UserIntent.DirectUserInteracted:
                case UserIntent.Logon:
                case UserIntent.LogOnScreen:
                case UserIntent.AddAccount:
                case UserIntent.EnableStore:
                case UserIntent.ConfigStoreSelfService:
                case UserIntent.Refresh:
                case UserIntent.Launch:
                case UserIntent.AppLaunch:
                    return true;
                default:
                    return false;
            }
        }
    }
}
