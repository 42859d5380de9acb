using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Threading;
using Microsoft.Win32;
using Dazzle.Logger;
using Dazzle.Model;

namespace Dazzle.ResourceProvider
{
    /// <summary>
    /// Helpers shared by the providers and their callers: the store list in the registry, RIDs,
    /// store URLs and resource image files.
    /// </summary>
    public static class ResourceUtils
    {
        /// <summary>
        /// Separates the provider ID from the ID within the provider in an RID.
        /// </summary>
        public const string RIDSeparator = "@@";

        /// <summary>
        /// The factories that make providers from store keys. The program registers them at start.
        /// </summary>
        public static readonly List<IProviderFactory> ProviderFactories = new List<IProviderFactory>();

        static readonly Regex s_resourcesUrl = new Regex(@"/(resources|resourceswithautoprovision)(/v\d+)?/?$", RegexOptions.IgnoreCase);

        /// <summary>
        /// Loads a provider for each store key under Config.RegistrySitesKey that a registered factory
        /// accepts. Disabled stores are left out unless includeDisabled, and stores whose URL no
        /// factory accepts unless includeInvalid.
        /// </summary>
        public static IList<IProvider> GetProviders(IGlobalState state, bool includeDisabled, bool includeInvalid = false)
        {
            var result = new List<IProvider>();
            using (RegistryKey sites = Registry.CurrentUser.OpenSubKey(Config.RegistrySitesKey))
            {
                if (sites == null)
                    return result;
                foreach (string name in sites.GetSubKeyNames())
                {
                    using (RegistryKey key = sites.OpenSubKey(name))
                    {
                        IProvider p = ProviderFactories.Select(f => f.Load(state, key)).FirstOrDefault(x => x != null);
                        if (p == null)
                        {
                            Tracer.Misc.Trace("No provider for store key {0}", name);
                            continue;
                        }
                        string adjusted = null;
                        if ((includeDisabled || p.Enabled) &&
                            (includeInvalid || ValidateURLForProvider(p.ConfigURL, ref adjusted, false) == ValidateURLStatus.OK))
                            result.Add(p);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Asks each factory in turn; the first that accepts the URL gives the answer and the
        /// adjusted URL. With no factory accepting it, the URL is InvalidURL.
        /// </summary>
        public static ValidateURLStatus ValidateURLForProvider(string url, ref string adjustedUrl, bool useNetwork)
        {
            foreach (IProviderFactory f in ProviderFactories)
            {
                if (string.IsNullOrEmpty(url) || !f.ValidateURLFormat(url))
                    continue;
                string actual;
                ValidateURLStatus status = f.ValidateURLEnteredByUser(url, out actual, useNetwork);
                adjustedUrl = actual ?? url;
                return status;
            }
            return ValidateURLStatus.InvalidURL;
        }

        public static string ProviderIdFromRID(string rid)
        {
            int ix = rid.IndexOf(RIDSeparator, StringComparison.Ordinal);
            return ix < 0 ? null : rid.Substring(0, ix);
        }

        public static string IdWithinProviderFromRID(string rid)
        {
            int ix = rid.IndexOf(RIDSeparator, StringComparison.Ordinal);
            return ix < 0 ? rid : rid.Substring(ix + RIDSeparator.Length);
        }

        /// <summary>
        /// True for a store's resources URL (.../resources[/vN] or
        /// .../resourceswithautoprovision[/vN]), which needs no discovery.
        /// </summary>
        public static bool IsResourcesURL(Uri url)
        {
            return s_resourcesUrl.IsMatch(url.AbsolutePath);
        }

        /// <summary>
        /// Copies an image file to a new temp file, so the original can change or go away while
        /// the copy is shown. Null when there is no file or it cannot be copied.
        /// </summary>
        public static string CopyToTempImageFile(string imageFile)
        {
            if (string.IsNullOrEmpty(imageFile) || !File.Exists(imageFile))
                return null;
            try
            {
                string temp = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N") + System.IO.Path.GetExtension(imageFile));
                File.Copy(imageFile, temp);
                return temp;
            }
            catch (Exception e)
            {
                Tracer.Icon.UninterestingError(e, "Cannot copy image file {0}", imageFile);
                return null;
            }
        }

        /// <summary>
        /// Clears the resource's launching mark after the delay, on the dispatcher's thread when one
        /// is given.
        /// </summary>
        public static void ClearLaunchAfterDelay(IResource resource, Dispatcher dispatcher, TimeSpan delay)
        {
            Task.Delay(delay).ContinueWith(t =>
            {
                Action clear = () => resource.IsLaunching = false;
                if (dispatcher == null)
                    clear();
                else
                    dispatcher.BeginInvoke(clear);
            });
        }
    }
}
