using System.Collections.Generic;
using Dazzle.Model;
using Dazzle.ResourceProvider;

namespace Dazzle.Install
{
    /// <summary>
    /// Installs a resource whose launch the store gives as a launcher command line (content and web
    /// resources): shortcuts and file types start the app picker with that command line.
    /// </summary>
    public abstract class LaunchCommandLineInstaller : IAppInstaller
    {
        protected abstract bool Takes(IResource resource, IList<string> clientTypes);

        public IList<InstalledAppData> GetInstalledAppData()
        {
            return null;
        }

        public InstalledAppData LoadAppFromRegKey(string regkey)
        {
            return null;
        }

        public InstallerJob.Status Install(InstallerJob template)
        {
            if (!Takes(template.Resource, template.ClientTypes.GetRange(0, 1)) || string.IsNullOrEmpty(template.Resource.LaunchCommandLine))
                return InstallerJob.Status.InProgress_TryNextInstaller;
            template.LauncherProgram = Config.AppPickerProg;
            template.LauncherProgramArgs.AddRange(Utils.Tokenize(template.Resource.LaunchCommandLine));
            return Env.Installer.Install(template);
        }

        public bool Uninstall(IResource resource)
        {
            return false;
        }

        public bool CanInstall(IResource resource, IList<string> clientTypes)
        {
            return Takes(resource, clientTypes);
        }

        public string ImpliedClientTypeFromKeywords(IEnumerable<string> keywords)
        {
            return null;
        }
    }

    /// <summary>
    /// Web (SaaS) resources, which open a web page.
    /// </summary>
    public class LaunchWebPageInstaller : LaunchCommandLineInstaller
    {
        protected override bool Takes(IResource resource, IList<string> clientTypes)
        {
            return resource.ResourceType == ResourceType.SaasApplication;
        }
    }

    /// <summary>
    /// Content resources (client type "content"), which the shell opens.
    /// </summary>
    public class ContentInstaller : LaunchCommandLineInstaller
    {
        protected override bool Takes(IResource resource, IList<string> clientTypes)
        {
            return clientTypes.Contains(ClientTypes.Content);
        }
    }

    /// <summary>
    /// Resources for the XenClient runner (client type "xenclient"), installed only when the runner is.
    /// </summary>
    public class XenClientInstaller : LaunchCommandLineInstaller
    {
        public const string STR_ClientType_XenClient = "xenclient";

        protected override bool Takes(IResource resource, IList<string> clientTypes)
        {
            return clientTypes.Contains(STR_ClientType_XenClient) && !string.IsNullOrEmpty(Config.AnthemXenClientRunner);
        }
    }

    /// <summary>
    /// In kiosk mode nothing is put on the machine: every resource is launched from the store.
    /// </summary>
    public class KioskMode : IAppInstaller
    {
        public static readonly KioskMode Instance = new KioskMode();

        public IList<InstalledAppData> GetInstalledAppData()
        {
            return null;
        }

        public InstalledAppData LoadAppFromRegKey(string regkey)
        {
            return null;
        }

        public InstallerJob.Status Install(InstallerJob template)
        {
            return InstallerJob.Status.NotNeeded;
        }

        public bool Uninstall(IResource resource)
        {
            return false;
        }

        public bool CanInstall(IResource resource, IList<string> clientTypes)
        {
            return true;
        }

        public string ImpliedClientTypeFromKeywords(IEnumerable<string> keywords)
        {
            return null;
        }
    }

    /// <summary>
    /// Installer extensions: installers added to the chain (InstallAPI.AddInstaller) when a client
    /// is found. This build ships none, so a search finds nothing new.
    /// </summary>
    public class InstallerExtensionManager
    {
        public static readonly InstallerExtensionManager Instance = new InstallerExtensionManager();

        public bool SearchForExtensions()
        {
            return false;
        }
    }
}
