using System.Collections.Generic;
using System.IO;

namespace UpdaterServiceUtility
{
    public interface IUtility
    {
        void DeleteDirectory(string path);
        void CleanCommonDownloadedBinariesFolder();
    }

    public class Utility : IUtility
    {
        public void DeleteDirectory(string path)
        {
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
        }

        /// <summary>
        /// Deletes the downloaded binaries kept beside the updater binaries folder.
        /// </summary>
        public void CleanCommonDownloadedBinariesFolder()
        {
            string parent = Path.GetDirectoryName(new RegistryValues().GetUpdateBinariesFolderPath());
            DeleteDirectory(Path.Combine(parent, Constants.DownloadedBinariesFolder));
        }
    }

    public static class Constants
    {
        /// <summary>
        /// Folder, beside the updater binaries folder, that keeps downloaded installers between runs.
        /// </summary>
        public const string DownloadedBinariesFolder = "ObrotroReceiver";

        /// <summary>
        /// The updater's files: source in the Receiver folder, destination in the updater binaries folder.
        /// </summary>
        public static readonly Dictionary<string, string> AutoUpdateBinaries = new Dictionary<string, string>
        {
            { "TorteZo.exe", "TorteZo.exe" },
            { "RaldaRia.dll", "RaldaRia.dll" },
            { "UpdaterService.exe", "UpdaterService.exe" },
            { "NativeUpdaterHelper.dll", "NativeUpdaterHelper.dll" },
            { "Win32.dll", "Win32.dll" },
            { "Shared.dll", "Shared.dll" },
            { "Newtonsoft.Json.dll", "Newtonsoft.Json.dll" },
            { "libTorteZoHelper.so", "libTorteZoHelper.so" }
        };
    }
}
