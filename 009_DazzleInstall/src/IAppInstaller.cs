using System.Collections.Generic;
using Dazzle.Model;

namespace Dazzle.Install
{
    /// <summary>
    /// One link of the installer chain: InstallAPI offers each job to the installers in turn.
    /// </summary>
    public interface IAppInstaller
    {
        IList<InstalledAppData> GetInstalledAppData();

        InstalledAppData LoadAppFromRegKey(string regkey);

        InstallerJob.Status Install(InstallerJob template);

        bool Uninstall(IResource resource);

        bool CanInstall(IResource resource, IList<string> clientTypes);

        string ImpliedClientTypeFromKeywords(IEnumerable<string> keywords);
    }
}
