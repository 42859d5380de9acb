namespace Dazzle.Model
{
    /// <summary>
    /// Changes to a resource's subscription state, also usable as extension methods.
    /// </summary>
    public static class ResourceSubscriptionStateUtils
    {
        public static void SetFlag(this IResource r, SubscriptionState flags)
        {
            r.State |= flags;
        }

        public static void ClearFlag(this IResource r, SubscriptionState flags)
        {
            r.State &= ~flags;
        }

        public static void MarkNotSubscribed(IResource r)
        {
            ClearFlag(r, SubscriptionState.Subscribed | SubscriptionState.Been_Subscribed_Local | SubscriptionState.IsSelected);
        }

        /// <summary>
        /// Ends a pending subscribe or unsubscribe.
        /// </summary>
        public static void MarkNotAddingOrRemoving(this IResource r)
        {
            ClearFlag(r, SubscriptionState.IsSelected | SubscriptionState.NeedsUninstall);
        }

        /// <summary>
        /// Notes that the subscription is being carried out locally.
        /// </summary>
        public static void MarkRequestedSubscriptionWithPlugin(this IResource r)
        {
            SetFlag(r, SubscriptionState.Been_Subscribed_Local);
        }

        /// <summary>
        /// The store requires the resource but it is not subscribed here.
        /// </summary>
        public static bool RequiresReinstall(this IResource r)
        {
            return r.State.HasAnyFlag(SubscriptionState.ForceInstall) && !r.State.IsLogicallySubscribed();
        }

        /// <summary>
        /// The local subscription and the store's disagree.
        /// </summary>
        public static bool IsStateOutOfSync(this IResource r)
        {
            return r.State.IsLogicallySubscribed() != ServerSubscriptionStateUtils.IsSubscribed(r.ServerState);
        }
    }
}
