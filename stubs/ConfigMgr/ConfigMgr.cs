// Stands in for the self-service ConfigMgr (SCCM) client library. The ConfigMgr client is a Windows service
// (WMI namespace root\ccm) that is not installed here: it counts as installed only when its registry key,
// HKLM SOFTWARE\Microsoft\CCM, exists. The client's side is the file Obrotro/ConfigMgr/applications in the local
// application data, a line per app: "<state>\t<resource id>\t<name>"; enumeration writes the apps the library hands
// it as "available" or "installed", and a line's state set to "install" or "uninstall" asks for that action.
// The library picks the apps by 006's ConfigMgrHelper (built here) and installs and removes them through 009.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dazzle.AppMonitor.Helper;
using Dazzle.Install;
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
        void Report(IEnumerable<IResource> available, IEnumerable<IResource> installed);
        IEnumerable<string> Requested(string action);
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

        static string RecordFile => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Obrotro", "ConfigMgr", "applications");

        public void Report(IEnumerable<IResource> available, IEnumerable<IResource> installed)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(RecordFile));
            File.WriteAllLines(RecordFile, available.Select(a => "available\t" + a.RID + "\t" + a.FriendlyName)
                .Concat(installed.Select(a => "installed\t" + a.RID + "\t" + a.FriendlyName)));
        }

        public IEnumerable<string> Requested(string action)
        {
            return File.Exists(RecordFile) ? File.ReadAllLines(RecordFile).Select(l => l.Split('\t')).Where(f => f[0] == action).Select(f => f[1]).ToList() : new List<string>();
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
            var resources = state.Resources.ToList();
            client.Report(ConfigMgrHelper.FilterForConfigMgrApplicationsFromStore(resources), ConfigMgrHelper.FilterLocallyInstalledConfigMgrApplications(resources));
        }

        public void InstallApplications()
        {
            foreach (var app in Requested("install"))
            {
                InstallAPI.MarkConfigManagerInstall(app);
                app.Install(false, false);
                InstallAPI.UnMarkConfigManagerInstall(app);
            }
            EnumerateAvailableAndInstalledApplications();
        }

        public void UninstallApplications()
        {
            foreach (var app in Requested("uninstall"))
                InstallAPI.Uninstall(app, true);
            EnumerateAvailableAndInstalledApplications();
        }

        private List<IResource> Requested(string action)
        {
            return client.Requested(action).Select(state.GetResourceById).Where(a => a != null).ToList();
        }
    }
}
