using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Dazzle.DeliveryServicesClient.DeliveryServices.Uris;
using Dazzle.Install;
using Dazzle.Model;
using Dazzle.ResourceProvider;

namespace Dazzle.DeliveryServicesClient
{
    /// <summary>
    /// One resource (app, desktop or document) of a delivery services store, as the store describes
    /// it, with the links used to launch, subscribe to, record and draw it. Its id is the store's id
    /// followed by ResourceUtils.RIDSeparator and the resource's id within the store.
    /// </summary>
    public class Resource : ResourceImageCacheBase, IWriteableDeliveryServicesResource
    {
        public Resource()
        {
            FileTypes = new List<FileType>();
            WhiteListUrlForDownload = new List<string>();
            ClientTypes = new ClientTypes();
        }

        /// <summary>
        /// Restores a resource saved by SaveServerStateToXml in the provider's cache.
        /// </summary>
        public Resource(Provider provider, XmlElement e) : base(e)
        {
            FileTypes = new List<FileType>();
            WhiteListUrlForDownload = new List<string>();
            ClientTypes = new ClientTypes();
            this.provider = provider;
            IdWithinFarm = e.GetAttribute("id");
            ResourceUrl = UriAttr(e, "resourceUrl");
            IcaLaunchUrl = UriAttr(e, "icaLaunchUrl");
            RadeLaunchUrl = UriAttr(e, "radeLaunchUrl");
            RecordLaunchUrl = UriAttr(e, "recordLaunchUrl");
            SubscriptionUrl = UriAttr(e, "subscriptionUrl");
            ImageUri.TryCreate(e.GetAttribute("imageUrl"), out ImageUri image);
            BaseImageUrl = image;
            ImageUri.TryCreate(e.GetAttribute("iconUrl"), out ImageUri icon);
            IconUrl = icon;
            ContentAddress = e.GetAttribute("contentAddress");
            ContentSSOAddress = e.GetAttribute("contentSSOAddress");
            PublisherResourceId = e.GetAttribute("publisherResourceId");
        }

        /// <summary>
        /// Rebuilds a resource from the page's data (fromWebCache: the page's cached copy, not an
        /// enumeration) so that it can be launched.
        /// </summary>
        public Resource(ResourceModel data, Provider provider, bool fromWebCache) : this()
        {
            this.provider = provider;
            IdWithinFarm = data.id;
            ImageUri.TryCreate(data.iconurl, out ImageUri icon);
            IconUrl = icon;
            LaunchPreference = data.clmetadata?.launchpreference ?? string.Empty;
        }

        private static Uri UriAttr(XmlElement e, string name)
        {
            return Uri.TryCreate(e.GetAttribute(name), UriKind.Absolute, out Uri u) ? u : null;
        }

        public override void SaveServerStateToXml(XmlElement e)
        {
            base.SaveServerStateToXml(e);
            e.SetAttribute("id", IdWithinFarm ?? "");
            foreach (var (name, value) in new[] { ("resourceUrl", (object)ResourceUrl), ("icaLaunchUrl", IcaLaunchUrl), ("radeLaunchUrl", RadeLaunchUrl),
                ("recordLaunchUrl", RecordLaunchUrl), ("subscriptionUrl", SubscriptionUrl), ("imageUrl", BaseImageUrl), ("iconUrl", IconUrl),
                ("contentAddress", ContentAddress), ("contentSSOAddress", ContentSSOAddress), ("publisherResourceId", PublisherResourceId) })
            {
                if (value != null)
                    e.SetAttribute(name, value.ToString());
            }
        }

        #region IWriteableDeliveryServicesResource

        public Uri ResourceUrl { get; set; }
        public ImageUri BaseImageUrl { get; set; }
        public ImageUri IconUrl { get; set; }
        public Uri IcaLaunchUrl { get; set; }
        public Uri RadeLaunchUrl { get; set; }
        public Uri RecordLaunchUrl { get; set; }
        public List<string> WhiteListUrlForDownload { get; set; }
        public IList<FileType> FileTypes { get; set; }
        public RadeLicenseType RadeLicenseType { get; set; }
        public RadeOfflineMode RadeOfflineMode { get; set; }
        public ClientTypes ClientTypes { get; set; }
        public string ContentAddress { get; set; }
        public string ContentSSOAddress { get; set; }
        /// <summary>The store's subscription link; a resource with one is subscribed on the store's side.</summary>
        public Uri SubscriptionUrl
        {
            get => subscriptionUrl;
            set { subscriptionUrl = value; SupportsServerSideSubscription = value != null; }
        }
        IDeliveryServicesProvider IWriteableDeliveryServicesResource.Provider { get => provider; set => provider = value; }
        public string IdWithinFarm { get; set; }
        public ObrotroOnlinePromptMode? ObrotroOnlinePromptMode { get; set; }
        public string SubscriptionResponseReason { get; set; }
        public WorkflowTypes WorkflowTypes { get; set; }
        public bool VPNLaunchHint { get; set; }
        public bool? AggregatedResource { get; set; }
        public string PublisherResourceId { get; set; }
        public string PublisherName { get; set; }
        public bool vPrefer { get => VPrefer; set => VPrefer = value; }
        public string appLimit { get => AppLimit; set => AppLimit = value; }
        public string path { get => Path; set => Path = value; }
        public string commandLineArgument { get => CommandLineArgument; set => CommandLineArgument = value; }
        public string workingDirectory { get => WorkingDirectory; set => WorkingDirectory = value; }
        public bool isLocalLaunchSuccessfull { get => IsLocalLaunchSuccessfull; set => IsLocalLaunchSuccessfull = value; }
        public string ssourl { get; set; }
        public string ssodata { get; set; }

        #endregion

        /// <summary>The URLs the file-sync app may download from (same list as WhiteListUrlForDownload).</summary>
        public List<string> WhiteListURL => WhiteListUrlForDownload;

        private IDeliveryServicesProvider provider;
        private Uri subscriptionUrl;

        public override IProvider Provider => provider;

        public override string RID => (provider == null ? "" : provider.ID + ResourceUtils.RIDSeparator) + IdWithinFarm;

        public override bool HaveSuitableClient => ClientTypes == null || ClientTypes.Count == 0 || ClientTypes.Contains(Dazzle.ResourceProvider.ClientTypes.Ica)
            || ClientTypes.Contains(Dazzle.ResourceProvider.ClientTypes.Content) || ClientTypes.Contains(Dazzle.ResourceProvider.ClientTypes.Rade);

        public override string ExtensionClientTypes => ClientTypes?.ToExtensionClientTypes(SupportsOfflineUse) ?? "";

        public override IEnumerable<string> FileExtensions => FileTypes.SelectMany(t => t.Extensions.Select(x => x.Extension));

        public override string GetThumbprint() => BaseImageUrl?.Thumbprint ?? IconUrl?.Thumbprint ?? "";

        /// <summary>
        /// Puts the resource on this machine through the installer chain (shortcuts, uninstall entry, file types): the job
        /// carries its id, its client types as the installers take them and its launch links.
        /// </summary>
        public override InstallerJob.Status Install(bool isInitialSubscribe, bool allowCredUI)
        {
            var job = new InstallerJob
            {
                Resource = this, GalretiaId = RID, IDForICALaunch = IcaLaunchUrl?.AbsoluteUri, IDForRadeLaunch = RadeLaunchUrl?.AbsoluteUri,
                StartVPN = VPNLaunchHint, StorefrontAddress = provider?.ConfigURL
            };
            job.ClientTypes.AddRange(ClientTypes?.ToInstallerClientTypes(SupportsOfflineUse) ?? new List<string>());
            return InstallAPI.Install(job);
        }

        public byte[] GetIcon(bool allowCredUi) => provider?.GetIcon(this, allowCredUi);

        public void MergeFromServerVersion(IDeliveryServicesResource resource)
        {
            MergeFromNewerVersion(resource);
        }

        public override void Subscribe(ISubscriptionData workflowData, bool allowCredUi)
        {
            provider.Subscribe(this, workflowData, allowCredUi);
        }

        public override void Unsubscribe(bool allowCredUi)
        {
            provider.Unsubscribe(this, allowCredUi);
        }

        protected override string iconKey(Details type) => RID + "_" + GetThumbprint() + "_" + type;

        /// <summary>
        /// Fetches the requested icon sizes from the store: the image link at each size, or the
        /// resource's single icon for the legacy kind.
        /// </summary>
        protected override void Provider_GetDetails(Details getFromNetwork, bool allowCredUI)
        {
            foreach (var (detail, size) in new[] { (Details.Icon16, 16), (Details.Icon32, 32), (Details.Icon48, 48), (Details.Icon256, 256) })
            {
                if (IsSet(getFromNetwork, detail) && BaseImageUrl != null)
                {
                    byte[] png = provider?.GetImage(this, size);
                    if (png != null)
                        CacheImage(detail, png);
                }
            }
            if (IsSet(getFromNetwork, Details.LegacyIcon) && IconUrl != null)
            {
                byte[] icon = GetIcon(allowCredUI);
                if (icon != null)
                    CacheImage(Details.LegacyIcon, icon);
            }
        }
    }
}
