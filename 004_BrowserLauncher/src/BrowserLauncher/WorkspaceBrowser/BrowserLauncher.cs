using System;
using Dazzle.Launcher.WorkspaceBrowser;
using Dazzle.Logger;
using Dazzle.Model;
using Newtonsoft.Json;

namespace BrowserLauncher.WorkspaceBrowser
{
    /// <summary>
    /// BrowserMessageType codes
    /// </summary>
    public enum BrowserMessageId
    {
        /// <summary>
        /// Values are numeric codes shared with the browser, so never renumber or reorder existing
        /// members; add new ones only at the end.
        /// </summary>
        Initialize = 0,
        Launch,
        Exit,
        /// <summary>
        /// Explicit values skip 3, 6 and 11, so members after each jump continue from the new base:
        /// SendNGSCookie is 5, SendIDPCookiesToBrowser is 10.
        /// </summary>
        GetNGSCookie = 4,
        SendNGSCookie,
        GetStandAloneParams = 7,
        SendStandAloneParams,
        SendIDPCookiesToClient,
        SendIDPCookiesToBrowser,
        /// <summary>
        /// From here numbering runs on from 12, so inserting a member would shift every later code,
        /// e.g. SetStoreOIDCTokenToGALRIZO is 30.
        /// </summary>
        ClientHelloRequest = 12,
        BrowserHelloResponse,
        GetPreInitDataFromBrowser,
        PreInitDataFromBrowser,
        StartAppProtectionService,
        AppPRunningStatus,
        GetReachability,
        SetReachability,
        GetStoreConfigDataFromGALRIZO,
        SetStoreConfigDataToBrowser,
        GetCachedPrimaryTokenFromGALRIZO,
        SetCachedPrimaryTokenToBrowser,
        SetStorePrimaryTokenToGALRIZO,
        GetCachedOIDCTokenFromGALRIZO,
        SetCachedOIDCTokenToBrowser,
        SetStoreOIDCTokenToGALRIZO,
    }

    /// <summary>
    /// Modes to launch the CWB
    /// </summary>
    public enum LaunchModeType
    {
        GALRIZO = 0,
        Standalone,
        PWA
    }

    /// <summary>
    /// Control whether the datatype is Bool, Int or String
    /// and retrieve the same while fetching policy parameters
    /// </summary>
    public enum PolicyDataType
    {
        Bool = 0,
        Int,
        String
    }

#region Constants
    // these constants are used to send reachablity info message to the workspace browser
    public enum StoreReachability
    {
        /// <summary>
        /// Unknown is zero, so an unset or default value reads as unknown reachability.
        /// </summary>
        Unknown = 0,
        Internal,
        External
    }
#endregion
}
