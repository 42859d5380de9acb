/*
 * Defines the argument types passed through EventManager for application start, account adding,
 * login, URL navigation, workspace loading and store changes. Each subclass sets EventName to a
 * fixed string. For 14 of the 18 subclasses, that string matches a name PerformanceInstrumentation
 * registers for, and BaseLoginFlow stores timestamps under EventName. Renaming one therefore
 * changes which timing lookups find it. The timestamp is supplied by the caller rather than taken
 * at construction, and some types add a workspace URL, navigation id or flag.
 */
using System;

namespace Shared
{
    /// <summary>
    /// EventName stays empty unless a subclass sets it.
    /// </summary>
    public class BaseEventArgs : EventArgs
    {
        /// <summary>
        /// The flows subtract these values to get durations. DateTime subtraction ignores Kind, so
        /// every sender must supply times on the same basis, either all local or all UTC.
        /// </summary>
        public DateTime EventDateTime { get; set; }
        public string EventName { get; set; }

        public BaseEventArgs(DateTime eventDateTime)
        {
            EventDateTime = eventDateTime;
            EventName = String.Empty;
        }
    }

    public class OnApplicationStartEventArgs : BaseEventArgs
    {
        public OnApplicationStartEventArgs(DateTime eventDateTime) : base(eventDateTime)
        {
            // BaseLoginFlow subtracts from this timestamp for timeToShowAddAccountWindow and for
            // the RTU totals.
            EventName = "OnApplicationStart";
        }

    }

    public class AddAccountWindowDisplayedEventArgs : BaseEventArgs
    {
        public AddAccountWindowDisplayedEventArgs(DateTime eventDateTime) : base(eventDateTime)
        {
            EventName = "AddAccountWindowDisplayed";
        }
    }

    public class AddAccountFlowStartedEventArgs : BaseEventArgs
    {
        public AddAccountFlowStartedEventArgs(DateTime eventDateTime) : base(eventDateTime)
        {
            EventName = "AddAccountFlowStarted";
        }
    }

    public class AddAccountFlowFinishedEventArgs : BaseEventArgs
    {
        public AddAccountFlowFinishedEventArgs(DateTime eventDateTime) : base(eventDateTime)
        {
            EventName = "AddAccountFlowFinished";
        }
    }

    public class LoginStartedEventArgs : BaseEventArgs
    {
        /// <summary>
        /// BaseLoginFlow copies this into the workspace URL that is attached to the analytics
        /// payload.
        /// </summary>
        public string WorkspaceUrl { get; set; }

        public LoginStartedEventArgs(DateTime eventDateTime, string workspaceUrl) : base(eventDateTime)
        {
            WorkspaceUrl = workspaceUrl;
            EventName = "LoginStarted";
        }
    }

    public class LoginFinishedEventArgs : BaseEventArgs
    {
        public LoginFinishedEventArgs(DateTime eventDateTime) : base(eventDateTime)
        {
            EventName = "LoginFinished";
        }
    }

    public class LoginFailedEventArgs : BaseEventArgs
    {
        public LoginFailedEventArgs(DateTime eventDateTime) : base(eventDateTime)
        {
            EventName = "LoginFailed";
        }
    }

    public class WorkspaceLoadStartedEventArgs : BaseEventArgs
    {
        public WorkspaceLoadStartedEventArgs(DateTime eventDateTime) : base(eventDateTime)
        {
            EventName = "WorkspaceLoadStarted";
        }
    }

    public class WorkspaceLoadedEventArgs : BaseEventArgs
    {
        public string WorkspaceUrl { get; set; }
        public bool IsWebSaasAppEntitlement { get; set; }

        /// <summary>
        /// Time is the last parameter here, unlike LoginStartedEventArgs, where it comes first.
        /// </summary>
        public WorkspaceLoadedEventArgs(string workspaceUrl,bool isWebSaasAppEntitlement, DateTime eventDateTime) : base(eventDateTime)
        {
            WorkspaceUrl = workspaceUrl;
            IsWebSaasAppEntitlement = isWebSaasAppEntitlement;
            EventName = "WorkspaceLoaded";
            EventDateTime = eventDateTime; //For automation purpose
        }
    }

    public class WSUI_LoadedEventArgs : BaseEventArgs
    {
        public string WorkspaceUrl { get; set; }
        public bool IsWebSaasAppEntitlement { get; set; }

        public WSUI_LoadedEventArgs(string workspaceUrl, bool isWebSaasAppEntitlement, DateTime eventDateTime) : base(eventDateTime)
        {
            WorkspaceUrl = workspaceUrl;
            IsWebSaasAppEntitlement = isWebSaasAppEntitlement;
            EventName = "WSUI_loaded";//Not to be used in code instead "homeStoreLoadFinished". to be used only for sending events to automation team
            EventDateTime = eventDateTime; //For automation purpose
        }
    }

    public class LoginPageLoadStartedEventArgs : BaseEventArgs
    {
        public LoginPageLoadStartedEventArgs(DateTime eventDateTime) : base(eventDateTime)
        {
            EventName = "LoginPageLoadStarted";
        }
    }

    public class LoginPageLoadedEventArgs : BaseEventArgs
    {
        public LoginPageLoadedEventArgs(DateTime eventDateTime) : base(eventDateTime)
        {
            EventName = "LoginPageLoaded";
        }
    }

    /// <summary>
    /// NavigationId pairs a start with its finish in BaseLoginFlow, and Url keys the recorded
    /// timing.
    /// </summary>
    public class UrlNavigationStartedEventArgs : BaseEventArgs
    {
        public string Url { get; set; }
        public ulong NavigationId { get; set; }

        public UrlNavigationStartedEventArgs(DateTime eventDateTime, string url, ulong navigationId) : base(eventDateTime)
        {
            EventName = "UrlNavigationStarted";
            Url = url;
            NavigationId = navigationId;
        }
    }

    /// <summary>
    /// BaseLoginFlow counts a finish only when a start with the same id and the same URL has been
    /// seen.
    /// </summary>
    public class UrlNavigationFinishedEventArgs : BaseEventArgs
    {
        public string Url { get; set; }
        public ulong NavigationId { get; set; }

        public UrlNavigationFinishedEventArgs(DateTime eventDateTime, string url, ulong navigationId) : base(eventDateTime)
        {
            EventName = "UrlNavigationFinished";
            Url = url;
            NavigationId = navigationId;
        }
    }

    public class RefreshTokenFlowFinishedEventArgs : BaseEventArgs
    {
        public string WorkspaceUrl { get; set; }

        /// <summary>
        /// The workspace URL comes first and the time last.
        /// </summary>
        public RefreshTokenFlowFinishedEventArgs(string workspaceUrl, DateTime eventDateTime) : base(eventDateTime)
        {
            EventName = "RefreshTokenFlowFinished";
            WorkspaceUrl = workspaceUrl;
        }
    }

    /// <summary>
    /// StoreSwitch, StoreLogOff and StoreDeletion are not among the names
    /// PerformanceInstrumentation registers for.
    /// </summary>
    public class StoreSwitchEventArgs : BaseEventArgs
    {
        public bool IsWebSaasAppEntitlement { get; set; }
        public StoreSwitchEventArgs(bool isWebSaasAppEntitlement, DateTime eventDateTime) : base(eventDateTime)
        {
            IsWebSaasAppEntitlement = isWebSaasAppEntitlement;
            EventName = "StoreSwitch";
        }
    }

    public class StoreLogOffEventArgs : BaseEventArgs
    {
        public bool IsExplicitLogOff { get; set; }

        /// <summary>
        /// isExplicitLogOff defaults to false when omitted.
        /// </summary>
        public StoreLogOffEventArgs(DateTime eventDateTime, bool isExplicitLogOff = false) : base(eventDateTime)
        {
            EventName = "StoreLogOff";
            IsExplicitLogOff = isExplicitLogOff;
        }
    }

    public class StoreDeletionEventArgs : BaseEventArgs
    {
        public StoreDeletionEventArgs(DateTime eventDateTime) : base(eventDateTime)
        {
            EventName = "StoreDeletion";
        }
    }
}
