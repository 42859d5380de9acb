/*
 * Event data carrying a store's config URL, passed to IProvider.InactivityLogOffOnStartCompleted
 * handlers.
 */
using System;

namespace Dazzle.Model
{
    public class InActivityLogOffStoreArgs : EventArgs
    {
        public string ConfigUrl { get; set; }
    }
}
