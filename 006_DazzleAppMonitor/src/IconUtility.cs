using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Dazzle.Model;

namespace Dazzle.AppMonitor
{
    /// <summary>
    /// Local icon files for shortcuts, jump-list links and the launch box: store icons are
    /// downloaded once into the Icons folder of the app data.
    /// </summary>
    public static class IconUtility
    {
        private static string IconFolder
        {
            get { return Path.Combine(Config.SelfServiceAppDataFolder, "Icons"); }
        }

        /// <summary>
        /// The local copy of the icon at the URL (named by a hash of the URL), fetched when missing.
        /// </summary>
        public static string GetIcon(string iconUrl, string fileExtension)
        {
            string name;
            using (var sha = SHA256.Create())
            {
                name = BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(iconUrl))).Replace("-", "").Substring(0, 32);
            }
            string path = Path.Combine(IconFolder, name + fileExtension);
            if (!File.Exists(path))
            {
                Directory.CreateDirectory(IconFolder);
                using (var client = new WebClient())
                {
                    client.DownloadFile(iconUrl, path);
                }
            }
            return path;
        }

        /// <summary>
        /// The resource's own icon file, the largest when large is set.
        /// </summary>
        public static string GetIconFromResource(IResource resource, bool large)
        {
            return large
                ? resource.ImageFile256 ?? resource.ImageFile48 ?? resource.ImageFile32 ?? resource.ImageFile16
                : resource.ImageFile32 ?? resource.ImageFile48 ?? resource.ImageFile16 ?? resource.ImageFile256;
        }

        /// <summary>
        /// Recent files open in this program, so their links show its icon.
        /// </summary>
        public static string IconPathForRecentFiles(string fileName)
        {
            return Config.AppPickerProg;
        }
    }
}
