using System;

namespace Dazzle.AppMonitor.Helper
{
    /// <summary>
    /// Kinds of configured store URL.
    /// </summary>
    public static class RegistryProviderConfig
    {
        /// <summary>
        /// A gateway (AG) URL names only the gateway's host: it has no path to a store's
        /// discovery document.
        /// </summary>
        public static bool IsAGUrl(string url)
        {
            Uri uri;
            return Uri.TryCreate(url, UriKind.Absolute, out uri) && uri.AbsolutePath.Trim('/').Length == 0;
        }
    }
}
