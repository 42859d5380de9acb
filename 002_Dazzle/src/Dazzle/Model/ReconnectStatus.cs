/*
 * Values returned by IProvider.ReconnectUserSessions: whether sessions were reconnected, the user
 * cancelled, authentication failed, or a new launch took over.
 */
namespace Dazzle.Model
{
    /// <summary>
    /// Outcome of reconnecting a user's sessions.
    /// </summary>
    public enum ReconnectStatus
    {
        NoReconnect,
        Reconnected,
        RequestedAppReconnected,
        UserCancelled,
        AuthenticationError,
        NoWindow,
        NotInTail,
        FirstReconnectChoiceChecked,
        NewLaunchCanceled,
        NewLaunchExistingAppFoundHandled,
        SendFromAM___NoSessionsFound
    }
}
