/*
 * Minimal concrete subclasses of ProviderBase and ResourceImageCacheBase for the resource-provider
 * tests. TestProvider returns a copy of the public Network list as the store's resources, or
 * throws NetworkError, and counts every call. Each resource is cached as a resource element filled
 * by its own server-state serializer and restored as a TestResource, so saving and restoring run
 * through the base classes. TestResource builds its RID from the provider ID and answers every
 * detail request with a freshly drawn 32x32 PNG, counting each fetch. State builds a mocked
 * IGlobalState whose collections are the objects the tests inspect.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Xml;
using Dazzle.BaseClassLibrary.Registry;
using Dazzle.Logger;
using Dazzle.Model;
using Dazzle.ResourceProvider;
using Moq;

namespace Tests.ResourceProvider
{
    /// <summary>
    /// The smallest concrete store: its network list is whatever the test puts in Network.
    /// </summary>
    class TestProvider : ProviderBase
    {
        /// <summary>
        /// Tests set this to the list that a network refresh should see.
        /// </summary>
        public IList<IResource> Network = new List<IResource>();
        /// <summary>
        /// When set, every network fetch throws this and Network is never read.
        /// </summary>
        public Exception NetworkError;
        /// <summary>
        /// Counts GetResources calls so a test can show that a cached refresh never reached the
        /// network.
        /// </summary>
        public int NetworkCalls;

        public TestProvider(IGlobalState state, string id, IRegistryKey key = null) : base(state, key, Tracer.DServices)
        {
            _id = id;
        }

        /// <summary>
        /// The ID names the cache file and prefixes each resource RID, so two providers with the
        /// same ID share both.
        /// </summary>
        readonly string _id;
        public override string ID { get { return _id; } }

        protected override IList<IResource> GetResources(bool allowCredUi)
        {
            NetworkCalls++;
            if (NetworkError != null)
                throw NetworkError;
            // Returns a copy, so whatever the base class does to the result leaves Network
            // unchanged.
            return new List<IResource>(Network);
        }

        /// <summary>
        /// A constant, so files written and read within one run carry the same version string.
        /// </summary>
        protected override string CachingFileVersion() { return "test-1"; }

        protected override void CacheResourceToXml(XmlElement parent, IResource r)
        {
            // The element is attached first and then filled by SaveServerStateToXml. The cast
            // throws for any resource that is not a ResourceBase.
            XmlElement e = parent.OwnerDocument.CreateElement("resource");
            parent.AppendChild(e);
            ((ResourceBase)r).SaveServerStateToXml(e);
        }

        protected override IResource RestoreResourceFromXml(XmlElement el)
        {
            // The XML constructor reads the rid attribute that the saved server state carries.
            return new TestResource(this, el);
        }

        public override string FriendlyName { get; set; }
        public override string Description { get; set; }
        /// <summary>
        /// ServiceRecordId defaults to empty and EnabledByAdmin to true. The other overrides are
        /// plain auto-properties or no-ops.
        /// </summary>
        public override string ServiceRecordId { get; set; } = "";
        public override string UserName { get; set; }
        public override string UserGuid { get; set; }
        public override string StoreGuid { get; set; }
        public override string ConfigURL { get; set; }
        public override string SourceAddress { get; set; }
        public override bool IsDiscoveredByEmail { get; set; }
        public override bool EnabledByAdmin { get; set; } = true;
        public override bool? EnabledUserOverride { get; set; }
        public override string ConfiguredByAdministator { get; set; }
        public override bool UserEnabledDesktopShortcuts { get; set; }
        public override StoreConfigurationStatus StoreConfigurationStatus { get; set; }
        public override IProviderFactory Factory { get { return null; } }
        public override void FlushCredentials(bool keepUsername) { }
        public override void ShowReconnectionPrompt(int sessionCount) { }
        public override ReconnectStatus ReconnectUserSessions(bool allowCredUi, string appToLookFor,
            Func<string, string, string, string, bool?, uint> Show = null,
            Action<uint, string, uint, string> UpdateLaunchBox = null, bool isBackgroundSilentLaunch = false)
        {
            // Reconnection is never attempted.
            return ReconnectStatus.NoReconnect;
        }

        /// <summary>
        /// Each call gives a new mock, and tests pass resources when they need to watch that
        /// collection. Returns evaluates its value once, so every read of Providers or Resources
        /// yields the same collection, which the delete test relies on.
        /// </summary>
        public static Mock<IGlobalState> State(ObservableCollection<IResource> resources = null)
        {
            var state = new Mock<IGlobalState>();
            state.Setup(s => s.Resources).Returns(resources ?? new ObservableCollection<IResource>());
            state.Setup(s => s.Providers).Returns(new ObservableCollection<IProvider>());
            state.Setup(s => s.PassthroughHelper).Returns(Mock.Of<IPassthroughClientHelper>());
            return state;
        }
    }

    /// <summary>
    /// A store resource with image caching; the store hands out a 32x32 icon for any detail asked.
    /// </summary>
    class TestResource : ResourceImageCacheBase
    {
        readonly IProvider _provider;
        readonly string _rid;
        public int IconFetches;

        public TestResource(IProvider provider, string id, string name)
        {
            _provider = provider;
            // The RID is the provider ID, then the separator, then the local id. Two resources
            // with equal provider ID and id therefore share icon cache keys.
            _rid = provider.ID + ResourceUtils.RIDSeparator + id;
            FriendlyName = name;
        }

        public TestResource(IProvider provider, XmlElement e) : base(e)
        {
            _provider = provider;
            // A restored resource takes its RID from the XML, not from the provider.
            _rid = e.GetAttribute("rid");
        }

        public override string RID { get { return _rid; } }
        public override IProvider Provider { get { return _provider; } }
        public override bool HaveSuitableClient { get { return true; } }
        public override string ExtensionClientTypes { get { return null; } }
        public override IEnumerable<string> FileExtensions { get { return null; } }
        public override string GetThumbprint() { return null; }
        public override InstallerJob.Status Install(bool isInitialSubscribe, bool allowCredUI) { return InstallerJob.Status.NotNeeded; }

        /// <summary>
        /// The key combines RID and detail type, so each size of a resource gets its own key, and a
        /// later resource with the same RID finds the earlier icons.
        /// </summary>
        protected override string iconKey(Details type) { return ImageFileCache.GetKey(RID + type); }

        protected override void Provider_GetDetails(Details getFromNetwork, bool allowCredUI)
        {
            // Counted before drawing, so the count equals the number of network detail fetches,
            // whatever sizes were asked for.
            IconFetches++;
            using (var bmp = new Bitmap(32, 32))
            using (var ms = new MemoryStream())
            {
                bmp.Save(ms, ImageFormat.Png);
                // Only the 32 slot is filled, whatever getFromNetwork asked for. The image-cache
                // test checks that a 48-pixel file still results through the base class.
                CacheImage(Details.Icon32, ms.ToArray());
            }
        }
    }
}
