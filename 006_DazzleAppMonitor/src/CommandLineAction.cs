namespace Dazzle.AppMonitor
{
    /// <summary>
    /// What a command line asks the running program to do (see Program.ProcessCommandLine and
    /// MainForm.ProcessCommandLine).
    /// </summary>
    public enum CommandLineAction
    {
        None,
        ShowAppPicker,
        ShowAppPicker_AppsTab,
        ToastActivated,
        ShowConfigStores,
        AddAccount,
        ConfigureStoreThenProcessLiveInDesktop,
        DesktopLockWaitforSR,
        OpenRecentAction,
        OpenRecentFile,
        ViewAllResources,
        LaunchEdgeInspect,
        LaunchedFromBrowser,
        Poll,
        PeriodicPoll,
        InteractivePoll,
        LoadFromCacheOrInteractivePoll,
        StartedByCF,
        ReconnectAtLogon,
        EnumerateConfigMgrApplications,
        InstallConfigMgrApplications,
        UninstallConfigMgrApplications,
        Logon,
        FastConnectLogon,
        Logoff,
        LogoffSessions,
        LogoffNetwork,
        ClearAuthState,
        Signal,
        Launch,
        LaunchResource,
        RefreshAndLaunch,
        SilentLaunch
    }
}
