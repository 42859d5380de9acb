using System.Collections.Generic;
using Dazzle.Logger;
using Dazzle.Model;

namespace Dazzle.AppMonitor.Control
{
    /// <summary>
    /// Brings the local subscriptions in line with the store's: a resource the store has
    /// subscribed is installed here, one it has not is removed here.
    /// </summary>
    public static class LocalSubscriptionsSync
    {
        public static void SyncLocalResourcesToBeLikeServer(IList<IResource> resources, IWritableGlobalState state)
        {
            foreach (IResource resource in resources)
            {
                if (!resource.IsStateOutOfSync())
                {
                    continue;
                }
                Tracer.Sync.Trace("Sync {0}: local {1}, store {2}", resource.RID, resource.State, resource.ServerState);
                if (resource.ServerState.IsSubscribed())
                {
                    SubscriptionsController.SubscribeLocallyInBackground(resource);
                }
                else
                {
                    SubscriptionsController.UnsubscribeLocallyInBackground(resource);
                }
            }
        }
    }
}
