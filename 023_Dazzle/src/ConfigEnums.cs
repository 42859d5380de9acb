namespace Dazzle
{
    /// <summary>
    /// Whether the client was installed for the machine or for one user (the InstallScope value).
    /// </summary>
    public enum InstallScope
    {
        Undetermined = 0,
        PerMachine,
        PerUser
    }

    /// <summary>
    /// The AllowSavePassword policy value, by name.
    /// </summary>
    public enum AllowSavePassword
    {
        UsePNAConfig = 0,
        Never,
        Always
    }

    /// <summary>
    /// The AllowAddStore policy value, by name: no stores may be added, only https ones, or any.
    /// </summary>
    public enum AllowAddStore
    {
        Never = 0,
        HttpsOnly,
        Always
    }

    /// <summary>
    /// When workspace control reconnects sessions (the WSCReconnectMode value, bit flags).
    /// Default (-1) is the unset mode, which has every bit on.
    /// </summary>
    [System.Flags]
    public enum WhenToReconnectEnum
    {
        Default = -1,
        None = 0,
        WhenToReconnectOnLogin = 1,
        WhenToReconnectOnLaunch = 2,
        WhenToReconnectOnRefresh = 4,
        WhenToReconnectOnWinUnlock = 8
    }

    /// <summary>
    /// How an ICA file is handed to the session engine. None means no engine component was found.
    /// </summary>
    public enum ICALaunchMethod
    {
        None = 0,
        CCMUrl,
        CCMNoUrl,
        Wfcrun,
        Wfica,
        StartObrotroICA
    }
}
