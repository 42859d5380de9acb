/*
 * Exercises the provider and resource base classes through TestProvider and TestResource. The
 * tests cover caching a store's resource list to XML and restoring it, merging a network refresh
 * into the shared resource collection, and failed refreshes. They also cover the icon file cache,
 * per-store registry state, local resources, display-order markers and prompt-mode parsing. The
 * constructor points the static Config cache settings at a fresh temporary folder, and Dispose
 * deletes that folder. The ResourceProvider collection keeps these classes from running in
 * parallel over that shared Config.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using Dazzle;
using Dazzle.Logger;
using Dazzle.BaseClassLibrary.Registry;
using Dazzle.Model;
using Microsoft.Win32;
using Dazzle.ResourceProvider;
using Xunit;

namespace Tests.ResourceProvider
{
    [Collection("ResourceProvider")]
    public class ResourceProviderTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each fact, so every fact gets its own folder.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "p002-" + Guid.NewGuid().ToString("N"));

        public ResourceProviderTests()
        {
            Directory.CreateDirectory(_dir);
            Config.CacheDirectory = _dir;
            Config.ImageCacheDir = Directory.CreateDirectory(Path.Combine(_dir, "img")).FullName;
            Config.EagerFetchIcons = false;
        }

        public void Dispose()
        {
            // The recursive delete also removes the img folder and any icon or cache files the
            // test left.
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void ResourceListIsCachedToItsFileAndRestored()
        {
            // The first provider writes the cache, and a second provider with the same ID reads it
            // back. This shows the file is found by provider ID, not by instance.
            var p1 = new TestProvider(TestProvider.State().Object, "Store1");
            var a = new TestResource(p1, "a", "Alpha") { ServerState = ServerSubscriptionState.Subscribed, DisplayOrder = new OrderMarker("5") };
            a.PublishedCategories.Add(@"Office\Text");
            p1.CacheResourceList(true, new IResource[] { a, new TestResource(p1, "b", "Beta") });
            // The cache file name is the provider ID followed by _Cache.xml, placed in the cache
            // directory.
            Assert.True(File.Exists(Path.Combine(_dir, "Store1_Cache.xml")));

            var resources = new ObservableCollection<IResource>();
            var p2 = new TestProvider(TestProvider.State(resources).Object, "Store1");
            // A Cached refresh returns false here and makes no network call, yet fills the state's
            // resource collection from the file.
            Assert.False(p2.RefreshResources(new List<IResource>(), RefreshMode.Cached, false, null, UserIntent.Automatic));

            Assert.Equal(0, p2.NetworkCalls);
            Assert.Equal(new[] { "Alpha", "Beta" }, resources.Select(r => r.FriendlyName));
            // Restored resources come from RestoreResourceFromXml, so their provider is the
            // reading provider p2. Their RID, server state and display order come from the XML.
            IResource restored = resources[0];
            Assert.Same(p2, restored.Provider);
            Assert.Equal(a.RID, restored.RID);
            Assert.Equal(ServerSubscriptionState.Subscribed, restored.ServerState);
            Assert.Equal("5", restored.DisplayOrder.Text);
            // Each parent of a published category path is listed too: Office\Text also yields
            // Office.
            Assert.Equal(new[] { "Office", @"Office\Text" }, p2.Categories);

            // InvalidateCacheFile deletes the cache file from disk.
            p2.InvalidateCacheFile();
            Assert.False(File.Exists(Path.Combine(_dir, "Store1_Cache.xml")));
        }

        [Fact]
        public void NetworkRefreshMergesNewChangedAndRemovedResourcesIntoTheState()
        {
            var resources = new ObservableCollection<IResource>();
            var p = new TestProvider(TestProvider.State(resources).Object, "S");
            var other = new TestProvider(TestProvider.State().Object, "Other");
            var aOld = new TestResource(p, "a", "A1");
            var bLocal = new TestResource(p, "b", "B") { State = SubscriptionState.Subscribed };
            var gone = new TestResource(p, "d", "D");
            var otherStore = new TestResource(other, "x", "X");
            foreach (var r in new IResource[] { aOld, bLocal, gone, otherStore })
                resources.Add(r);
            // The network returns a renamed a (A1 becomes A2) and a new c. b is absent but is
            // passed as a local resource, d is absent and not local, and x belongs to another
            // store.
            p.Network = new List<IResource> { new TestResource(p, "a", "A2"), new TestResource(p, "c", "C") };
            int callbacks = 0;

            Assert.True(p.RefreshResources(new List<IResource> { bLocal }, RefreshMode.Network, true, () => callbacks++, UserIntent.Refresh));

            Assert.Equal(1, callbacks);
            Assert.Equal(LastRefreshStatus.LastOK, p.LastRefreshStatus);
            // Existing entries keep their slots and objects but take the new data, so aOld now
            // reads A2. d is removed, x stays in place, and the new c is appended last.
            Assert.Equal(new[] { "A2", "B", "X", "C" }, resources.Select(r => r.FriendlyName));
            Assert.Same(aOld, resources[0]);
            // b survives only because it was local, and it is flagged ForceRefresh.
            Assert.True(bLocal.State.HasAnyFlag(SubscriptionState.ForceRefresh));
            Assert.Same(otherStore, resources[2]);
        }

        [Fact]
        public void FailedNetworkRefreshKeepsLocalResourcesAndRethrows()
        {
            var resources = new ObservableCollection<IResource>();
            var p = new TestProvider(TestProvider.State(resources).Object, "S");
            var local = new TestResource(p, "b", "B") { State = SubscriptionState.Subscribed };
            resources.Add(local);
            // An AccountRestricted credentials failure is what the refresh records as AccessDenied
            // below.
            p.NetworkError = new CommsError(p, "no", CredentialsFailure.AccountRestricted);

            // Both mode still reaches the network. The provider records the status and then lets
            // the CommsError reach the caller.
            var e = Assert.Throws<CommsError>(() => p.RefreshResources(new List<IResource> { local }, RefreshMode.Both, false, null, UserIntent.Refresh));

            Assert.Same(p, e.Site);
            Assert.Equal(LastRefreshStatus.AccessDenied, p.LastRefreshStatus);
            Assert.Same(local, Assert.Single(resources));
            // Unlike a successful network refresh, the failure leaves the local resource in place
            // without the ForceRefresh flag.
            Assert.False(local.State.HasAnyFlag(SubscriptionState.ForceRefresh));
        }

        [Fact]
        public void ImageCacheStoresAndFindsIconsBySize()
        {
            // The image cache is static, so it is flushed first to make the first fetch a real
            // miss.
            ImageFileCache.Flush();
            var p = new TestProvider(TestProvider.State().Object, "S");
            var first = new TestResource(p, "a", "A");

            // Provider_GetDetails only ever caches a 32x32 PNG. The cache must still produce a
            // 48-pixel-wide file for Icon48, separate from the 32 file.
            first.GetDetailsFromNetworkIfNecessary(Details.Icon48, false);

            Assert.Equal(1, first.IconFetches);
            string icon48 = first.ImageFile48;
            using (var bmp = new Bitmap(icon48))
                Assert.Equal(48, bmp.Width);
            Assert.NotEqual(first.ImageFile32, icon48);

            // A new resource with the same RID produces the same icon keys, so both sizes are
            // found in the cache and no fetch happens.
            var again = new TestResource(p, "a", "A");
            again.GetDetailsFromNetworkIfNecessary(Details.Icon48 | Details.Icon32, false);
            Assert.Equal(0, again.IconFetches);
            Assert.Equal(icon48, again.ImageFile48);
        }

        [Fact]
        public void StoreStateIsKeptInItsUserKeyAndDeleteRemovesTheStore()
        {
            // A unique key under the current user keeps runs apart, and the finally block removes
            // it even when an assertion fails.
            string path = @"Software\DazzleTests\" + Guid.NewGuid().ToString("N");
            var providers = TestProvider.State();
            try
            {
                var when = new DateTime(2024, 5, 6, 7, 8, 9);
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(path))
                {
                    // Settings written through p go into the wrapped key. The using block closes
                    // the key before it is opened again read-only below.
                    var p = new TestProvider(providers.Object, "S", LiveRegistryKey.Wrap(key));
                    p.LastRefreshTime = when;
                    p.OfflineWebStoreReady = true;
                    p.IsSubProviderOf = "Parent";
                }
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(path))
                {
                    // A new provider on the same key reads back the stored refresh time, offline
                    // flag and parent ID.
                    var again = new TestProvider(providers.Object, "S", LiveRegistryKey.Wrap(key));
                    Assert.Equal(when, again.LastRefreshTime);
                    Assert.True(again.OfflineWebStoreReady);
                    Assert.Equal("Parent", again.IsSubProviderOf);
                    Assert.True(again.MayChangeNameOrConfig);

                    providers.Object.Providers.Add(again);
                    providers.Object.Resources.Add(new TestResource(again, "a", "A"));
                    // Delete takes the provider and its resources out of the shared state and
                    // removes its registry key, as the three assertions check.
                    again.Delete();
                }
                Assert.Empty(providers.Object.Providers);
                Assert.Empty(providers.Object.Resources);
                Assert.Null(Registry.CurrentUser.OpenSubKey(path));
            }
            finally
            {
                // Passing false means no exception is thrown when Delete has already removed the
                // key.
                Registry.CurrentUser.DeleteSubKeyTree(path, false);
            }
        }

        [Fact]
        public void LocalResourceShowsACopyOfItsImageAndCannotBeUnsubscribed()
        {
            string image = Path.Combine(_dir, "app.png");
            // Only the bytes of the copy are compared later, so they need not form a decodable
            // image.
            File.WriteAllBytes(image, new byte[] { 1, 2, 3 });
            var p = new TestProvider(TestProvider.State().Object, "S");
            var local = new LocalResource(p, "S@@local", SubscriptionState.Subscribed, "Local", "", image, "7", @"Software\X",
                "app.exe", true, false, null, null, null, false, null, 0);

            Assert.Equal("7", local.DisplayOrder.Text);
            // The resource shows a copy of the image rather than the original path, and that one
            // copy serves as both its 32 and 16 pixel file.
            Assert.NotEqual(image, local.ImageFile32);
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(local.ImageFile32));
            Assert.Equal(local.ImageFile32, local.ImageFile16);
            // Unsubscribing a local resource throws CommsError.
            Assert.Throws<CommsError>(() => local.Unsubscribe(false));
            // Removes the copy the resource made.
            File.Delete(local.ImageFile32);
        }

        [Fact]
        public void DisplayOrderSortsAsOrderMarkerSays()
        {
            // The expected result matches ordinal string order: 51 falls between 5 and 6, and
            // Infinity, whose text is |, sorts after A.
            var markers = new[] { OrderMarker.Infinity, new OrderMarker("6"), new OrderMarker("51"), new OrderMarker("5"), new OrderMarker("A") }.ToList();
            markers.Sort();
            Assert.Equal(new[] { "5", "51", "6", "A", "|" }, markers.Select(m => m.Text));

            // Between must give a marker strictly between its bounds, and Next must give one
            // strictly after its own.
            OrderMarker between = OrderMarker.Between(new OrderMarker("5"), new OrderMarker("6"));
            Assert.True(between.CompareTo(new OrderMarker("5")) > 0 && between.CompareTo(new OrderMarker("6")) < 0);
            Assert.True(new OrderMarker("z").Next.CompareTo(new OrderMarker("z")) > 0);
        }

        [Fact]
        public void OnlinePromptModeParserReadsItsModes()
        {
            // Parsing is case-sensitive, so none gives null. With FreeTrial and None both present
            // FreeTrial is returned, and an empty array gives null.
            Assert.Equal(ObrotroOnlinePromptMode.PromptModeNone, ObrotroOnlinePromptModeParser.ParseFromDescriptionFieldProperty(new[] { "None" }, Tracer.DServices));
            Assert.Equal(ObrotroOnlinePromptMode.AccountTypeFreeTrial, ObrotroOnlinePromptModeParser.ParseFromDescriptionFieldProperty(new[] { "FreeTrial", "None" }, Tracer.DServices));
            Assert.Equal(ObrotroOnlinePromptMode.AccountTypeCorporate, ObrotroOnlinePromptModeParser.ParseFromDescriptionFieldProperty(new[] { "Corporate" }, Tracer.DServices));
            Assert.Null(ObrotroOnlinePromptModeParser.ParseFromDescriptionFieldProperty(new[] { "none" }, Tracer.DServices));
            Assert.Null(ObrotroOnlinePromptModeParser.ParseFromDescriptionFieldProperty(new string[0], Tracer.DServices));
        }
    }
}
