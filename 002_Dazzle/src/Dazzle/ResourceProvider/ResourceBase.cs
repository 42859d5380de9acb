/*
 * Base for resources. It holds the properties of IResource, raises change notifications for the
 * five backed by fields, and round-trips the store-side state through an XmlElement.
 * SaveServerStateToXml writes attributes plus category children, and the XmlElement constructor
 * reads the same names back, so the two must change together. Subclasses supply identity,
 * provider, icons and install, while Subscribe, Unsubscribe and MergeFromNewerVersion give
 * overridable defaults. Properties outside the XML, such as LocalRegistryKey, VPrefer or Path,
 * restore as defaults.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Dazzle.Model;

namespace Dazzle.ResourceProvider
{
    /// <summary>
    /// Shared state of all IResource implementors. What the server says about a resource is kept
    /// here and can be saved to and restored from a provider's resource-list cache.
    /// </summary>
    public abstract class ResourceBase : ObservableBase, IResource
    {
        #region DATA

        /// <summary>
        /// Backs LocalRegistryKey; it is protected so subclasses can set it without going through
        /// the property.
        /// </summary>
        protected string localRegistryKey;
        /// <summary>
        /// Backs the virtual SupportsOfflineUse; an override can compute its own answer and still
        /// reach this value.
        /// </summary>
        protected bool supportsOfflineUseOverride;

        /// <summary>
        /// These fields back the properties that notify through SetProperty; the auto-properties
        /// further down notify nothing when assigned.
        /// </summary>
        SubscriptionState _state;
        ServerSubscriptionState _serverState;
        OrderMarker _displayOrder;
        /// <summary>
        /// Starts at the shared null-object progress, so Progress is non-null until someone assigns
        /// null.
        /// </summary>
        IProgressInfo _progress = NullProgressInfo.Singleton;
        bool _isLaunching;

        #endregion

        #region CTOR

        protected ResourceBase()
        {
            // The list exists before the XML constructor adds categories to it.
            PublishedCategories = new List<string>();
        }

        /// <summary>
        /// Restores what SaveServerStateToXml wrote. Missing attributes keep their defaults.
        /// </summary>
        protected ResourceBase(XmlElement e) : this()
        {
            // Attr gives null for an absent attribute, so these strings stay null rather than
            // empty.
            FriendlyName = Attr(e, "name");
            Description = Attr(e, "description");
            Keywords = Attr(e, "keywords");
            LaunchCommandLine = Attr(e, "launchCommandLine");
            StartmenuFolder = Attr(e, "startmenuFolder");
            ResourceKey = Attr(e, "resourceKey");
            LaunchPreference = Attr(e, "launchPreference");
            LeaseType = Attr(e, "leaseType");
            // Enum.TryParse accepts the names or number that SetAttr wrote. On failure, or when
            // the attribute is missing, it sets the default, zero. The fields are written
            // directly, so construction raises no notifications.
            Enum.TryParse(Attr(e, "state"), out _state);
            Enum.TryParse(Attr(e, "serverState"), out _serverState);
            RecommendedMode recommended;
            Enum.TryParse(Attr(e, "recommended"), out recommended);
            Recommended = recommended;
            ResourceType type;
            Enum.TryParse(Attr(e, "type"), out type);
            ResourceType = type;
            // Without the attribute the order keeps its default value.
            if (e.HasAttribute("displayOrder"))
                _displayOrder = new OrderMarker(e.GetAttribute("displayOrder"));
            if (e.HasAttribute("serverDisplayOrder"))
                ServerSideDisplayOrder = new OrderMarker(e.GetAttribute("serverDisplayOrder"));
            // Only the exact lower-case "true" counts, so a missing attribute or "True" reads as
            // false. SaveServerStateToXml always writes one of "true" or "false".
            ShowOnDesktop = e.GetAttribute("showOnDesktop") == "true";
            ShowOnStartmenu = e.GetAttribute("showOnStartmenu") == "true";
            LeaseSupported = e.GetAttribute("leaseSupported") == "true";
            double leaseVersion;
            // Invariant culture matches SetAttr, so 1.5 is written and read as "1.5" even where
            // the decimal separator is a comma. Text that is missing or does not parse leaves 0.
            if (double.TryParse(e.GetAttribute("leaseVersion"), NumberStyles.Float, CultureInfo.InvariantCulture, out leaseVersion))
                LeaseVersion = leaseVersion;
            // Only direct child elements named category are read, in document order.
            foreach (XmlNode n in e.SelectNodes("category"))
                PublishedCategories.Add(n.InnerText);
        }

        /// <summary>
        /// GetAttribute gives the empty string for an absent attribute; this helper instead tells
        /// absent (null) from empty.
        /// </summary>
        static string Attr(XmlElement e, string name)
        {
            return e.HasAttribute(name) ? e.GetAttribute(name) : null;
        }

        static void SetAttr(XmlElement e, string name, object value)
        {
            // Null values are skipped, and the constructor reads them back as null. IFormattable
            // values, enums and LeaseVersion among them, are written with invariant culture and
            // the general format; anything else uses ToString.
            if (value != null)
                e.SetAttribute(name, value is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : value.ToString());
        }

        /// <summary>
        /// Writes the server-side state of this resource as attributes (and category children) of e.
        /// </summary>
        public virtual void SaveServerStateToXml(XmlElement e)
        {
            // rid is written, but this class's constructor does not read it; RID is supplied by
            // the subclass.
            SetAttr(e, "rid", RID);
            SetAttr(e, "name", FriendlyName);
            SetAttr(e, "description", Description);
            SetAttr(e, "keywords", Keywords);
            SetAttr(e, "launchCommandLine", LaunchCommandLine);
            SetAttr(e, "startmenuFolder", StartmenuFolder);
            SetAttr(e, "resourceKey", ResourceKey);
            SetAttr(e, "launchPreference", LaunchPreference);
            SetAttr(e, "leaseType", LeaseType);
            // The local subscription flags are saved too, and the constructor restores them.
            SetAttr(e, "state", State);
            SetAttr(e, "serverState", ServerState);
            SetAttr(e, "recommended", Recommended);
            SetAttr(e, "type", ResourceType);
            SetAttr(e, "displayOrder", DisplayOrder);
            SetAttr(e, "serverDisplayOrder", ServerSideDisplayOrder);
            // Booleans are always written, so a reader sees an explicit false.
            e.SetAttribute("showOnDesktop", ShowOnDesktop ? "true" : "false");
            e.SetAttribute("showOnStartmenu", ShowOnStartmenu ? "true" : "false");
            e.SetAttribute("leaseSupported", LeaseSupported ? "true" : "false");
            SetAttr(e, "leaseVersion", LeaseVersion);
            // One category child per entry, in list order, which the constructor's SelectNodes
            // reads back.
            foreach (string c in PublishedCategories)
                Utils.AppendChild(e, "category").InnerText = c;
        }

        #endregion

        #region ABSTRACT

        public abstract string RID { get; }

        public abstract IProvider Provider { get; }

        public abstract bool HaveSuitableClient { get; }

        public abstract string ExtensionClientTypes { get; }

        public abstract IEnumerable<string> FileExtensions { get; }

        public abstract string ImageFile16 { get; protected set; }

        public abstract string ImageFile32 { get; protected set; }

        public abstract string ImageFile48 { get; protected set; }

        public abstract string ImageFile256 { get; protected set; }

        public abstract string GetThumbprint();

        public abstract InstallerJob.Status Install(bool isInitialSubscribe, bool allowCredUI);

        /// <summary>
        /// The display order the user chose becomes the one the store keeps.
        /// </summary>
        public virtual void SetServerDisplayOrder(bool allowCredUi)
        {
            // The base only copies the local order and ignores allowCredUi; overrides can do more.
            ServerSideDisplayOrder = DisplayOrder;
        }

        #endregion

        #region IResource

        /// <summary>
        /// Virtual, so a subclass can react to state changes or derive the state itself.
        /// </summary>
        public virtual SubscriptionState State
        {
            get { return _state; }
            set { SetProperty(ref _state, value, "State"); }
        }

        public ServerSubscriptionState ServerState
        {
            get { return _serverState; }
            set { SetProperty(ref _serverState, value, "ServerState"); }
        }

        public OrderMarker DisplayOrder
        {
            get { return _displayOrder; }
            set { SetProperty(ref _displayOrder, value, "DisplayOrder"); }
        }

        public IProgressInfo Progress
        {
            get { return _progress; }
            set { SetProperty(ref _progress, value, "Progress"); }
        }

        public bool IsLaunching
        {
            get { return _isLaunching; }
            set { SetProperty(ref _isLaunching, value, "IsLaunching"); }
        }

        public string FriendlyName { get; set; }
        public string Description { get; set; }
        public OrderMarker ServerSideDisplayOrder { get; set; }
        public RecommendedMode Recommended { get; set; }
        public ResourceType ResourceType { get; set; }
        public string Keywords { get; set; }
        public IList<string> PublishedCategories { get; protected set; }
        public string LaunchCommandLine { get; set; }
        public string LocalThumbprint { get; set; }
        public bool ShowOnDesktop { get; set; }
        public bool ShowOnStartmenu { get; set; }
        public string StartmenuFolder { get; set; }
        public string ResourceKey { get; set; }
        public string LaunchPreference { get; set; }
        public bool LeaseSupported { get; set; }
        public string LeaseType { get; set; }
        public double LeaseVersion { get; set; }
        public bool VPrefer { get; set; }
        public string AppLimit { get; set; }
        public string Path { get; set; }
        public string CommandLineArgument { get; set; }
        public string WorkingDirectory { get; set; }
        public string ObrotroBrowserResourceID { get; set; }
        public bool IsLocalLaunchSuccessfull { get; set; }
        public bool IsPreLaunchResource { get; set; }
        public bool IsFromWebCache { get; set; }
        public bool SupportsServerSideSubscription { get; set; }
        public bool SupportsFallbackFromOffline { get; set; }

        public string LocalRegistryKey
        {
            get { return localRegistryKey; }
            set { localRegistryKey = value; }
        }

        public virtual bool SupportsOfflineUse
        {
            get { return supportsOfflineUseOverride; }
            set { supportsOfflineUseOverride = value; }
        }

        /// <summary>
        /// Only a subscribed resource of a store that takes subscriptions can be unsubscribed.
        /// </summary>
        public virtual bool CanUnSubscribe
        {
            // False when Provider is null. Subscribed|LOCALLY_REVOKED also gives false, because
            // the revocation cancels the subscription.
            get { return Provider != null && Provider.SupportsSubscription && SubscriptionStateUtils.IsLogicallySubscribed(State); }
        }

        public virtual void Subscribe(ISubscriptionData workflowData, bool allowCredUi)
        {
            // Both flags are requested together: Subscribed marks the subscription and
            // Been_Subscribed_Local that it was carried out locally, so IsSubscribedButNoPlugin is
            // then false. The base ignores workflowData and allowCredUi.
            ResourceSubscriptionStateUtils.SetFlag(this, SubscriptionState.Subscribed | SubscriptionState.Been_Subscribed_Local);
        }

        public virtual void Unsubscribe(bool allowCredUi)
        {
            ResourceSubscriptionStateUtils.MarkNotSubscribed(this);
        }

        /// <summary>
        /// Takes over what the server says about the resource. The local subscription state,
        /// display order and local registration stay as they are.
        /// </summary>
        public virtual void MergeFromNewerVersion(IResource newVersion)
        {
            ResourceBase newer = newVersion as ResourceBase;
            // A newer version from another implementation is ignored, and nothing is copied.
            if (newer == null)
                return;
            FriendlyName = newer.FriendlyName;
            Description = newer.Description;
            Keywords = newer.Keywords;
            // ServerState goes through its setter and so raises its own notification.
            ServerState = newer.ServerState;
            ServerSideDisplayOrder = newer.ServerSideDisplayOrder;
            Recommended = newer.Recommended;
            ResourceType = newer.ResourceType;
            // The list object itself is taken, so this resource and newer share one list
            // afterwards.
            PublishedCategories = newer.PublishedCategories;
            // A null command line from the newer version keeps the current one; every other string
            // is copied even when it is null.
            LaunchCommandLine = newer.LaunchCommandLine ?? LaunchCommandLine;
            ShowOnDesktop = newer.ShowOnDesktop;
            ShowOnStartmenu = newer.ShowOnStartmenu;
            StartmenuFolder = newer.StartmenuFolder;
            ResourceKey = newer.ResourceKey;
            LaunchPreference = newer.LaunchPreference;
            LeaseSupported = newer.LeaseSupported;
            LeaseType = newer.LeaseType;
            LeaseVersion = newer.LeaseVersion;
            SupportsServerSideSubscription = newer.SupportsServerSideSubscription;
            // Only FriendlyName is announced explicitly; the other auto-properties changed above
            // raise no notification of their own.
            NotifyPropertyChanged("FriendlyName");
        }

        #endregion

        /// <summary>
        /// Diagnostic dump: appends the identity and both states as child elements, then lets the
        /// base add its part.
        /// </summary>
        public override void DbDumpSelf(XmlElement e, string options)
        {
            Utils.AppendChild(e, "RID").InnerText = RID;
            Utils.AppendChild(e, "FriendlyName").InnerText = FriendlyName;
            Utils.AppendChild(e, "State").InnerText = State.ToString();
            Utils.AppendChild(e, "ServerState").InnerText = ServerState.ToString();
            base.DbDumpSelf(e, options);
        }
    }
}
