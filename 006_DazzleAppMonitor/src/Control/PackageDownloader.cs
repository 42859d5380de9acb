using System.Collections.Generic;
using Dazzle.Model;

namespace Dazzle.AppMonitor.Control
{
    /// <summary>
    /// Keeps the packages of offline-use resources (streamed apps) in step with the stores.
    /// </summary>
    public interface IPackageDownloader
    {
        void Register(IWritableGlobalState state);
        void Refresh(RefreshMode incNetwork, bool allowCredUI, IList<IProvider> providersToRefresh);
        PackageStatus GetPackageStatusForLaunch(IResource resource);
    }

    public static class PackageDownloaderStatic
    {
        public static IPackageDownloader New_PackageDownloader()
        {
            return new PackageDownloader();
        }
    }

    /// <summary>
    /// A resource that supports offline use needs its package installed (registered locally)
    /// before it launches; any other resource needs none.
    /// </summary>
    internal class PackageDownloader : IPackageDownloader
    {
        private IWritableGlobalState state;

        public void Register(IWritableGlobalState state)
        {
            this.state = state;
        }

        /// <summary>
        /// The packages come down with the install of each subscribed resource; a refresh has
        /// nothing more to fetch.
        /// </summary>
        public void Refresh(RefreshMode incNetwork, bool allowCredUI, IList<IProvider> providersToRefresh)
        {
        }

        public PackageStatus GetPackageStatusForLaunch(IResource resource)
        {
            if (!resource.SupportsOfflineUse)
            {
                return PackageStatus.Installed;
            }
            return resource.LocalRegistryKey == null ? PackageStatus.NotInstalled : PackageStatus.Installed;
        }
    }
}
