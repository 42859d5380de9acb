/*
 * Contract for one resource: its identity, what the store says about it, its local subscription
 * and launch state, and the calls to subscribe, unsubscribe, install and merge. ResourceBase
 * implements the shared part. There, PropertyChanged covers State, ServerState, DisplayOrder,
 * Progress and IsLaunching.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Dazzle.ResourceProvider;

namespace Dazzle.Model
{
    /// <summary>
    /// An app, desktop or content item offered by a store (provider), or installed on this machine.
    /// </summary>
    public interface IResource : INotifyPropertyChanged
    {
        /// <summary>
        /// The resource ID: the provider ID, a backslash, then the ID within that provider.
        /// </summary>
        string RID { get; }
        IProvider Provider { get; }
        /// <summary>
        /// A flag set, so test it with SubscriptionStateUtils rather than by equality, since
        /// several flags can be set at once.
        /// </summary>
        SubscriptionState State { get; set; }
        ServerSubscriptionState ServerState { get; set; }
        string FriendlyName { get; }
        string Description { get; }
        /// <summary>
        /// DisplayOrder is the order the user chose; SetServerDisplayOrder in ResourceBase copies
        /// it to ServerSideDisplayOrder.
        /// </summary>
        OrderMarker DisplayOrder { get; set; }
        OrderMarker ServerSideDisplayOrder { get; set; }
        RecommendedMode Recommended { get; }
        ResourceType ResourceType { get; }
        string Keywords { get; }
        IList<string> PublishedCategories { get; }
        string LaunchCommandLine { get; set; }
        string LocalRegistryKey { get; set; }
        string LocalThumbprint { get; set; }
        bool ShowOnDesktop { get; }
        bool ShowOnStartmenu { get; }
        string StartmenuFolder { get; }
        string ResourceKey { get; }
        string LaunchPreference { get; }
        bool LeaseSupported { get; }
        string LeaseType { get; }
        double LeaseVersion { get; }
        bool VPrefer { get; set; }
        string AppLimit { get; }
        string Path { get; }
        string CommandLineArgument { get; }
        string WorkingDirectory { get; }
        string ObrotroBrowserResourceID { get; set; }
        bool IsLocalLaunchSuccessfull { get; set; }
        bool IsLaunching { get; set; }
        bool IsPreLaunchResource { get; set; }
        bool IsFromWebCache { get; }
        bool HaveSuitableClient { get; }
        bool CanUnSubscribe { get; }
        bool SupportsServerSideSubscription { get; }
        bool SupportsOfflineUse { get; set; }
        bool SupportsFallbackFromOffline { get; }
        /// <summary>
        /// ResourceBase starts this at a shared null-object progress rather than null.
        /// </summary>
        IProgressInfo Progress { get; set; }
        string ExtensionClientTypes { get; }
        IEnumerable<string> FileExtensions { get; }
        string ImageFile16 { get; }
        string ImageFile32 { get; }
        string ImageFile48 { get; }
        string ImageFile256 { get; }
        string GetThumbprint();
        void Subscribe(ISubscriptionData workflowData, bool allowCredUi);
        void Unsubscribe(bool allowCredUi);
        InstallerJob.Status Install(bool isInitialSubscribe, bool allowCredUI);
        void SetServerDisplayOrder(bool allowCredUi);
        /// <summary>
        /// In ResourceBase only a newer ResourceBase is merged; other implementations are ignored,
        /// and the local state is kept.
        /// </summary>
        void MergeFromNewerVersion(IResource newVersion);
    }
}
