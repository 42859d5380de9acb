using Dazzle.Model;

namespace Dazzle.AppMonitor.WpfUi
{
    /// <summary>
    /// How the native picker draws a resource tile.
    /// </summary>
    public enum ResourceUiState
    {
        Available,
        Subscribed,
        Pending,
        Denied,
        InProgress,
        Error,
        Disabled
    }

    /// <summary>
    /// Picks the tile state from the server's and the local subscription state and the download
    /// progress.
    /// </summary>
    public static class ResourceUiStateSelector
    {
        public static ResourceUiState Select(ServerSubscriptionState serverState, SubscriptionState state, bool isActive, ProgressErrorType errorType, bool isActionable)
        {
            if (SubscriptionStateUtils.IsDisabled(state) || !isActionable)
            {
                return ResourceUiState.Disabled;
            }
            if (serverState == ServerSubscriptionState.Denied)
            {
                return ResourceUiState.Denied;
            }
            if (serverState == ServerSubscriptionState.Pending)
            {
                return ResourceUiState.Pending;
            }
            if (state.IsSubscribing())
            {
                return isActive ? ResourceUiState.InProgress : (errorType == ProgressErrorType.Permanent ? ResourceUiState.Error : ResourceUiState.Pending);
            }
            return state.IsLogicallySubscribed() ? ResourceUiState.Subscribed : ResourceUiState.Available;
        }
    }
}
