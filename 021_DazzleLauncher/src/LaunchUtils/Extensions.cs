using System;
using System.Diagnostics;
using System.Linq;
using Dazzle.CustomMessageBox;

namespace Dazzle.LaunchUtils
{
    /// <summary>
    /// The clients (plug-ins) a resource needs beyond the session engine.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Tells the user the resource cannot start for want of a client; unless only some of its
        /// clients are missing, the clients' downloads are opened.
        /// </summary>
        public static void WarnNoClient(bool onlySome, string clientTypes)
        {
            Logger.Tracer.Launch.Trace("No suitable client for {0} (only some: {1})", clientTypes, onlySome);
            MessageBoxProvider.Show(CommonResource.CouldNotStartApp);
            if (!onlySome)
                DownloadClient(clientTypes);
        }

        /// <summary>
        /// Opens, in the default browser, each download address among the client types.
        /// </summary>
        public static void DownloadClient(string clientTypes)
        {
            foreach (string type in Utils.Tokenize(clientTypes ?? "").Where(t => Uri.IsWellFormedUriString(t, UriKind.Absolute)))
            {
                Process.Start(type);
            }
        }
    }
}
