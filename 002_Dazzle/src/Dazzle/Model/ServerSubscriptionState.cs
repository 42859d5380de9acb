namespace Dazzle.Model
{
    /// <summary>
    /// What the store says about a user's subscription to a resource.
    /// </summary>
    public enum ServerSubscriptionState
    {
        Unknown,
        Unsubscribed,
        Subscribed,
        Pending,
        Startable,
        Approved,
        Denied,
        Revoked,
        RecommendedButNotSubscribed,
        SubscribedPendingAuthentication
    }
}
