namespace Dazzle.Model
{
    public static class ServerSubscriptionStateUtils
    {
        public static bool IsSubscribed(this ServerSubscriptionState s)
        {
            return s == ServerSubscriptionState.Subscribed || s == ServerSubscriptionState.Approved
                || s == ServerSubscriptionState.SubscribedPendingAuthentication;
        }

        public static bool IsApproved(ServerSubscriptionState s)
        {
            return s == ServerSubscriptionState.Approved;
        }

        /// <summary>
        /// The store's approval workflow has an answer or a request for the resource.
        /// </summary>
        public static bool IsApprovedPendingDeniedOrRevoked(this ServerSubscriptionState s)
        {
            return s == ServerSubscriptionState.Approved || s == ServerSubscriptionState.Pending
                || s == ServerSubscriptionState.Denied || s == ServerSubscriptionState.Revoked;
        }

        /// <summary>
        /// The user may ask to subscribe: not subscribed, not waiting, not refused.
        /// </summary>
        public static bool IsSubscribable(ServerSubscriptionState s)
        {
            return s == ServerSubscriptionState.Unknown || s == ServerSubscriptionState.Unsubscribed
                || s == ServerSubscriptionState.RecommendedButNotSubscribed || s == ServerSubscriptionState.Startable;
        }
    }
}
