// Stands in for the self-service ConfigMgr (SCCM) client library. The ConfigMgr client is a Windows service
// (WMI namespace root\ccm) that is not installed here: it counts as installed only when its registry key,
// HKLM SOFTWARE\Microsoft\CCM, exists, and it then lists, installs and uninstalls nothing.
using Dazzle.Model;
using Microsoft.Win32;

namespace Obrotro.Receiver.SelfService.ConfigMgr.Communication
{
    /// <summary>
    /// The connection to the ConfigMgr client for one user.
    /// </summary>
    public interface IConfigMgrClient
    {
        string UserName { get; }
        string Domain { get; }
        bool IsInstalled { get; }
    }

    public static class ConfigMgrFactory
    {
        public static IConfigMgrClient Create(string userName, string domain)
        {
            return new ConfigMgrClient(userName, domain);
        }
    }

    internal class ConfigMgrClient : IConfigMgrClient
    {
        public ConfigMgrClient(string userName, string domain)
        {
            UserName = userName;
            Domain = domain;
        }

        public string UserName { get; }
        public string Domain { get; }

        public bool IsInstalled
        {
            get
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\CCM"))
                {
                    return key != null;
                }
            }
        }
    }

    /// <summary>
    /// The ConfigMgr applications offered to the user, kept with the program's state.
    /// </summary>
    public class ConfigMgr
    {
        private readonly IConfigMgrClient client;
        private readonly IWritableGlobalState state;

        public ConfigMgr(IConfigMgrClient client, IWritableGlobalState state)
        {
            this.client = client;
            this.state = state;
        }

        public bool IsConfigMgrInstalled
        {
            get { return client.IsInstalled; }
        }

        public void EnumerateAvailableAndInstalledApplications()
        {
        }

        public void InstallApplications()
        {
        }

        public void UninstallApplications()
        {
        }
    }
}
