using System.IO;
using Dazzle.Logger;

namespace Dazzle.AppMonitor
{
    /// <summary>
    /// Writes what a store-browse switch asked for to a file.
    /// </summary>
    internal static class WriteToFile
    {
        /// <summary>
        /// Writes the details to outputPath, or to defaultFile when no path was given.
        /// </summary>
        public static void WriteDetailsToFile(string outputPath, string details, string defaultFile)
        {
            string path = string.IsNullOrEmpty(outputPath) ? defaultFile : outputPath;
            Tracer.StoreBrowse.Trace("Writing details to {0}", path);
            string folder = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(folder);
            File.WriteAllText(path, details ?? string.Empty);
        }
    }
}
