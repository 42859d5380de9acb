/*
 * Takes a snapshot of a web control's store when constructed: its provider, the store URL that
 * provider returns, and the offline cache's current site directory.
 */
using System;
using Dazzle.Model;

namespace Dazzle.AppMonitor.WpfUi.Web
{
    public class CurrentStoreInfo
    {
        public string CurrentSiteDirectory;

        public CurrentStoreInfo(WebControl web)
        {
            Provider = web.Provider;
            StoreUri = Provider.GetStoreURL();
            CurrentSiteDirectory = web?.OfflineCache?.CurrentSiteDirectory;
        }

        public Uri StoreUri
        {
            get;
            set;
        }
        public IProvider Provider
        {
            get;
            set;
        }
    }
}
