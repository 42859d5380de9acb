using System.Collections.Generic;
using Dazzle.ResourceProvider;

namespace Dazzle.Model
{
    /// <summary>
    /// What an installer needs to put a resource on this machine: the resource, its client types
    /// to try in turn, and the launcher command and registry values it builds.
    /// </summary>
    public class InstallerJob
    {
        public enum Status
        {
            Succeeded,
            NotNeeded,
            InProgress_TryNextInstaller,
            InProgress_PreLaunchRequired
        }

        public IResource Resource { get; set; }
        public string GalretiaId { get; set; }
        public ClientTypes ClientTypes { get; set; } = new ClientTypes();
        public string IDForICALaunch { get; set; }
        public string IDForRadeLaunch { get; set; }
        public bool StartVPN { get; set; }
        public string StorefrontAddress { get; set; }
        public string LauncherProgram { get; set; }
        public List<string> LauncherProgramArgs { get; } = new List<string>();
        public string regLauncherKey { get; set; }
        public string regLauncherValue { get; set; }
        public List<KeyValuePair<string, object>> RegPropertiesToAdd { get; } = new List<KeyValuePair<string, object>>();
        public string AddRemoveProgramsRegistryKey { get; set; }
    }
}
