using System;
using System.Linq;
using Dazzle.AppMonitor.Control;
using Dazzle.Logger;
using Dazzle.Model;

namespace Dazzle.AppMonitor
{
    /// <summary>
    /// Deletes configured stores (the store list in the registry) by name or by URL.
    /// </summary>
    internal static class DBController
    {
        /// <summary>
        /// Deletes the store whose site key or name is storeName. Without chooseNewCurrent the
        /// current store is left as it is. With no such store, the controller's pending delete
        /// task is completed (false) at once.
        /// </summary>
        public static void DeleteProvider(string storeName, bool chooseNewCurrent)
        {
            IProvider provider = Controller.State.Providers.FirstOrDefault(p =>
                string.Equals(p.ID, storeName, StringComparison.OrdinalIgnoreCase) || string.Equals(p.FriendlyName, storeName, StringComparison.OrdinalIgnoreCase));
            Delete(provider, chooseNewCurrent);
        }

        /// <summary>
        /// Deletes the first store (or every store, with deleteAll) configured with the URL.
        /// </summary>
        public static void DeleteProviderByStoreUrl(string storeUrl, bool chooseNewCurrent, bool deleteAll)
        {
            Controller.WaitUntilLoaded();
            var matches = Controller.State.Providers.Where(p => string.Equals(p.ConfigURL?.TrimEnd('/'), storeUrl?.TrimEnd('/'), StringComparison.OrdinalIgnoreCase)).ToList();
            foreach (IProvider provider in deleteAll ? matches : matches.Take(1).ToList())
            {
                Delete(provider, chooseNewCurrent);
            }
            if (matches.Count == 0)
            {
                Tracer.StoreBrowse.Trace("No store with URL {0}", storeUrl);
            }
        }

        private static void Delete(IProvider provider, bool chooseNewCurrent)
        {
            if (provider == null)
            {
                Controller.deleteProviderTaskCompletionSource?.TrySetResult(false);
                return;
            }
            Controller.DeleteProvider(provider, chooseNewCurrent ? (Action)null : () => { });
        }
    }
}
