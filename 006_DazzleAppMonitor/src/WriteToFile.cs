using System.IO;
using Dazzle.Logger;

namespace Dazzle.AppMonitor
{
    /// <summary>
    /// Writes the store-browse answers (resources, stores) as JSON files.
    /// </summary>
    internal static class WriteToFile
    {
        /// <summary>
        /// Writes the details to fileName in the given folder, or in the user's store folder when
        /// no folder is given.
        /// </summary>
        public static void WriteDetailsToFile(string outputPath, string details, string fileName)
        {
            string folder = string.IsNullOrEmpty(outputPath) ? Config.AnthemStoreDirectory : outputPath;
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, fileName);
            File.WriteAllText(path, details ?? string.Empty);
            Tracer.StoreBrowse.Trace("StoreBrowse: details written to " + path);
        }
    }
}
