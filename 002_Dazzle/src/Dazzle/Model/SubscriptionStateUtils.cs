/*
 * Predicates over SubscriptionState flag sets, all built on HasAnyFlag. A state can carry several
 * flags at once, so the predicates combine tests for presence and absence. IsDisabled,
 * LocallyInstalled and UpdateIsSelected lack this and are called as plain static methods.
 */
namespace Dazzle.Model
{
    /// <summary>
    /// Questions about a SubscriptionState, also usable as extension methods.
    /// </summary>
    public static class SubscriptionStateUtils
    {
        public static bool HasAnyFlag(this SubscriptionState s, SubscriptionState flags)
        {
            // True when any requested flag is present. For example, Subscribed|IsSelected against
            // IsSelected|NeedsUninstall overlaps on IsSelected, so the result is true. Passing no
            // flags always gives false.
            return (s & flags) != 0;
        }

        public static bool IsLogicallySubscribed(this SubscriptionState s)
        {
            // A local revocation overrides the Subscribed flag.
            return s.HasAnyFlag(SubscriptionState.Subscribed) && !s.HasAnyFlag(SubscriptionState.LOCALLY_REVOKED);
        }

        public static bool IsSubscribing(this SubscriptionState s)
        {
            // Selected but not yet Subscribed, for example IsSelected alone, counts as a
            // subscription under way.
            return s.HasAnyFlag(SubscriptionState.IsSelected) && !s.HasAnyFlag(SubscriptionState.Subscribed);
        }

        public static bool IsLogicallySubscribedOrSubscribing(this SubscriptionState s)
        {
            return IsLogicallySubscribed(s) || IsSubscribing(s);
        }

        /// <summary>
        /// True while a subscription or an unsubscription is in progress.
        /// </summary>
        public static bool IsATranssitionState(this SubscriptionState s)
        {
            // Either flag makes it a transition, whatever else is set.
            return s.HasAnyFlag(SubscriptionState.IsSelected | SubscriptionState.NeedsUninstall);
        }

        public static bool IsDisabled(SubscriptionState s)
        {
            return s.HasAnyFlag(SubscriptionState.Disabled | SubscriptionState.DisabledByAdmin);
        }

        public static bool IsRemovedFromProvider(this SubscriptionState s)
        {
            // Either flag counts as removed from the provider.
            return s.HasAnyFlag(SubscriptionState.ForceRefresh | SubscriptionState.UnsubscribedButInProvider);
        }

        public static bool IsLogicallySubscribedAndRemovedFromProvider(this SubscriptionState s)
        {
            return IsLogicallySubscribed(s) && IsRemovedFromProvider(s);
        }

        /// <summary>
        /// Subscribed, but not yet carried out locally.
        /// </summary>
        public static bool IsSubscribedButNoPlugin(this SubscriptionState s)
        {
            // Example: Subscribed alone gives true; Subscribed|Been_Subscribed_Local gives false.
            return IsLogicallySubscribed(s) && !s.HasAnyFlag(SubscriptionState.Been_Subscribed_Local);
        }

        /// <summary>
        /// Not carried out locally (no shortcuts or install).
        /// </summary>
        public static bool HasNoPlugin(this SubscriptionState s)
        {
            return !s.HasAnyFlag(SubscriptionState.Been_Subscribed_Local);
        }

        public static bool LocallyInstalled(SubscriptionState s)
        {
            return IsLogicallySubscribed(s) && s.HasAnyFlag(SubscriptionState.Been_Subscribed_Local);
        }

        public static bool UpdateIsSelected(SubscriptionState s)
        {
            return s.HasAnyFlag(SubscriptionState.UpdateSelected);
        }

        public static bool UpdateAvailable(this SubscriptionState s)
        {
            // Gives exactly UpdateIsSelected, that is, whether the UpdateSelected flag is set.
            return UpdateIsSelected(s);
        }
    }
}
