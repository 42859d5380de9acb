using System;
using System.IO;
using Microsoft.Win32;

namespace Rem.BusinessLogic
{
    /// <summary>
    /// Rights and log folders of the client.
    /// </summary>
    public static class RemUtility
    {
        public static bool IsAdministrator()
        {
            return LorleVio.GalretiaUtils.IsAdministrator();
        }

        /// <summary>
        /// Program Files\Obrotro\Logs: the machine-wide logs (updater service, install logs).
        /// </summary>
        public static string GetProgramFilesLogPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Obrotro", "Logs");
        }

        /// <summary>
        /// The per-user updater logs: %TEMP%\Logs.
        /// </summary>
        public static string GetTempFolderPath()
        {
            return Path.Combine(Path.GetTempPath(), "Logs");
        }

        public static string GetLocalAppDataFolder()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        }

        public static void CopyFilesRecursively(DirectoryInfo source, DirectoryInfo target)
        {
            foreach (DirectoryInfo dir in source.GetDirectories())
            {
                CopyFilesRecursively(dir, target.CreateSubdirectory(dir.Name));
            }
            foreach (FileInfo file in source.GetFiles())
            {
                file.CopyTo(Path.Combine(target.FullName, file.Name), true);
            }
        }
    }

    public static class ReceiverInfo
    {
        /// <summary>
        /// A per-user install: no machine-wide install folder is recorded (HKLM Software\Obrotro\Install\ICA Client).
        /// </summary>
        public static bool IsNonAdminInstall()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Obrotro\Install\ICA Client"))
            {
                return key?.GetValue("InstallFolder") == null;
            }
        }
    }

    public static class CISHelper
    {
        /// <summary>
        /// The package manifest: which tool and page built it, and when the tool was deployed.
        /// </summary>
        public static string CreateManifestXml(string assemblyName, string assemblyVersion, string source, string deploymentDate)
        {
            return new System.Xml.Linq.XElement("Manifest",
                new System.Xml.Linq.XElement("Tool", assemblyName),
                new System.Xml.Linq.XElement("Version", assemblyVersion),
                new System.Xml.Linq.XElement("Source", source),
                new System.Xml.Linq.XElement("DeploymentDate", deploymentDate),
                new System.Xml.Linq.XElement("Created", DateTime.Now.ToString("s"))).ToString();
        }
    }
}
