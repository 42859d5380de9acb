/*
 * Writable view of a delivery-services resource that extends IDeliveryServicesResource with
 * settable properties. The properties cover URLs, display text, launch and subscription settings,
 * desktop and start-menu placement, single sign-on data and leasing attributes. Each member is a
 * plain get/set pair with no ordering between them, so a resource can be filled in one property at
 * a time.
 */
using System;
using System.Collections.Generic;
using Dazzle.Model;
using Dazzle.DeliveryServicesClient.DeliveryServices.Uris;
using Dazzle.ResourceProvider;

namespace Dazzle.DeliveryServicesClient
{
    public interface IWriteableDeliveryServicesResource : IDeliveryServicesResource
    {
        Uri ResourceUrl { get; set; }
        ImageUri BaseImageUrl { get; set; }
        ImageUri IconUrl { get; set; }
        Uri IcaLaunchUrl { get; set; }
        Uri RadeLaunchUrl { get; set; }
        Uri RecordLaunchUrl { get; set; }
        /// <summary>
        /// A settable reference, so it may be null or replaced as a whole rather than only appended
        /// to.
        /// </summary>
        List<string> WhiteListUrlForDownload { get; set; }
        string FriendlyName { get; set; }
        string Description { get; set; }
        IList<FileType> FileTypes { get; set; }
        RecommendedMode Recommended { get; set;  }
        RadeLicenseType RadeLicenseType { get; set;  }
        RadeOfflineMode RadeOfflineMode { get; set; }
        ClientTypes ClientTypes { get; set; }
        string ContentAddress { get; set; }
        string ContentSSOAddress { get; set; }
        ResourceType ResourceType { get; set; }
        Uri SubscriptionUrl { get; set; }
        /// <summary>
        /// The owning provider is held on the resource itself, so the resource can reach its
        /// provider through this property.
        /// </summary>
        IDeliveryServicesProvider Provider { get; set; }
        string IdWithinFarm { get; set; }
        /// <summary>
        /// Nullable, so null stands for no prompt mode set, apart from every enum value.
        /// </summary>
        ObrotroOnlinePromptMode? ObrotroOnlinePromptMode { get; set; }
        string SubscriptionResponseReason{ get; set; }
        /// <summary>
        /// new hides an inherited WorkflowTypes member with a settable one; code typed as the base
        /// interface binds to the inherited member, so implementations must keep the two in step.
        /// </summary>
        new WorkflowTypes WorkflowTypes { get; set; }
        bool VPNLaunchHint { get; set; }
        string Keywords { get; set; }
        /// <summary>
        /// Nullable bool: null is distinct from false and means the value was never set.
        /// </summary>
        bool? AggregatedResource { get; set; }
        string PublisherResourceId{ get; set; }
        string PublisherName { get; set; }
        bool ShowOnDesktop { get; set; }
        bool ShowOnStartmenu { get; set; }
        string StartmenuFolder { get; set; }

        // attributes for desktops.
        bool vPrefer { get; set; }

        // attributes for All resources.
        string appLimit { get; set; }
        string path { get; set; }
        string commandLineArgument { get; set; }
        string workingDirectory { get; set; }

        // launch attributes (instead of new classes/interfaces, using this a flag).
        bool isLocalLaunchSuccessfull { get; set; }
        // Direct SSO variables for Apps
        string ssourl { get; set; }
        string ssodata { get; set; }

        string ResourceKey { get; set; }
        string LaunchPreference { get; set; }

        #region Leasing attributes
        bool LeaseSupported { get; set; }
        string LeaseType { get; set; }
        /// <summary>
        /// Held as a double, so version values can be fractional.
        /// </summary>
        double LeaseVersion { get; set; }
        #endregion
    }
}
