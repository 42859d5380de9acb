using System;
using System.Collections.Generic;
using System.Timers;
using Dazzle.BaseClassLibrary;
using Dazzle.BaseClassLibrary.Analytics;
using Dazzle.Model;

namespace Dazzle.AppMonitor.WpfUi.Web
{
    /// <summary>
    /// The web control as the provider-specific page controllers see it.
    /// </summary>
    public interface IWebControl
    {
        View CurrentView { get; set; }
        OfflineWebCache OfflineCache { get; set; }
        void InvokeNoteUsernameAction(string username);
        void InvokeRefresh(bool skipSessionReconnect = false);
        void NoteWebUIInSyncWithNativeRefresh();
        void ResetTimer();
        void GoOnlineComplete(string status);
        void BrowserNavigate(Uri uri);
        void ReloadWebPage();
    }

    /// <summary>
    /// Loads and keeps the store page of one kind of store (cloud or on-premises).
    /// </summary>
    public interface IProviderWebControl
    {
        IProvider Provider { get; set; }
        IWebControl web { get; set; }
        Uri PageUri { get; set; }
        void ReloadWebPage(bool cachedResourcesAvailable);
        void OnUnloadWebPage();
        string GoOnline();
        void pageReady();
        string HandleCommsError(CommsError err, bool cachedResourcesAvailable = false);
        string HandleGeneralException(Exception e);
        void VerifyRefreshStateAndUpdateCacheFile(IList<IProvider> providersRefreshed, RefreshMode mode, bool webWindowReady, bool webUIOutOfSync, bool explicitRefresh);
        void EnsureResourcesLoadOnOffline();
        void WatchDogloadScreenTimerHandler(object sender, ElapsedEventArgs e);
        bool TryOfflineLoad();
        void HandleAuthCancel();
        bool CanOfflineLoadContinue(bool cachedResourcesAvailable, GAEvents.OfflineBannerReason reason = GAEvents.OfflineBannerReason.NotSet, bool updateGoOnline = true);
        bool CanLoadAnthemdAndDazzlingMod(IProvider provider);
    }

    /// <summary>
    /// The settings the script host reads for local app discovery.
    /// </summary>
    public interface IScriptHostRegistryConfig
    {
        bool IsLocalAppDiscoveryToggleOn();
        string GetLocalAppWhitelist();
        bool IsEnableUserManageLocalApps();
        string[] GetLocalAppDiscoveryIncludedFileNamePatterns();
        string[] GetLocalAppDiscoveryExcludedFileNamePatterns();
    }

    /// <summary>
    /// The user's answer to the downloads-in-progress warning.
    /// </summary>
    public enum CancelOptions
    {
        Cancel,
        CloseWindow
    }

    /// <summary>
    /// The callbacks the store page reaches through window.external.
    /// </summary>
    public interface IWebUICallbacks
    {
    }
}
