using System;

namespace Dazzle.Model
{
    /// <summary>
    /// The local subscription state of a resource, as flags.
    /// </summary>
    [Flags]
    public enum SubscriptionState
    {
        None = 0,
        /// <summary>The user (or the store) has subscribed to the resource.</summary>
        Subscribed = 0x1,
        /// <summary>The subscription has been carried out locally (shortcuts, install).</summary>
        Been_Subscribed_Local = 0x2,
        /// <summary>The store reported the resource as subscribed.</summary>
        Been_Subscribed_Server = 0x4,
        /// <summary>Selected for subscribing; the subscription is in progress.</summary>
        IsSelected = 0x8,
        /// <summary>Marked for uninstall; the unsubscription is in progress.</summary>
        NeedsUninstall = 0x10,
        UpdateSelected = 0x20,
        /// <summary>A complete network enumeration no longer has the resource.</summary>
        ForceRefresh = 0x40,
        ForceInstall = 0x80,
        /// <summary>The resource's store is disabled.</summary>
        DisabledByAdmin = 0x100,
        /// <summary>The store lists the resource as disabled.</summary>
        Disabled = 0x200,
        LOCALLY_REVOKED = 0x400,
        UnsubscribedButInProvider = 0x800,
        OnDesktop = 0x1000,
        DiscoveredInvisible = 0x2000,
        ResourceEnabled = 0x4000,
        ConfigMgr_AlreadyInstalled = 0x8000
    }
}
